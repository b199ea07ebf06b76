/*
 * Tracks whether a touch pointer is held: press and release set the flag, and move is an empty
 * hook for subclasses.
 */
using UnityEngine;

namespace EVVONEX.UX.RTS
{
    public class RTSBaseInput
    {
        public RTSBaseModeUX ModeUX;

        public bool PointerDown;
        /// <summary>
        /// Zeroed on both press and release, but nothing here advances it.
        /// </summary>
        public float TimePointerDown;

        public virtual void OnTouchDown(Vector3 position)
        {
            PointerDown = true;
            TimePointerDown = 0f;
        }

        public virtual void OnTouchUp(Vector3 position)
        {
            PointerDown = false;
            TimePointerDown = 0f;
        }

        public virtual void OnTouchMove(Vector3 position)
        {
        }

    }
}
