using UnityEngine;

namespace EVVONEX.UX.RTS
{
    /// <summary>
    /// The town's touches: a press released where it started (a tap, not a camera drag) goes to
    /// the build mode as a tap on the map.
    /// </summary>
    public class RTSBuildInput : RTSBaseInput
    {
        /// <summary>
        /// How far (in screen pixels) a press may move and still count as a tap.
        /// </summary>
        private const float cTapMoveLimit = 10f;

        private readonly RTSBuildModeUX mBuildMode;
        private Vector3 mDownPosition;
        private bool mMoved;

        public RTSBuildInput(RTSBuildModeUX buildMode)
        {
            mBuildMode = buildMode;
            ModeUX = buildMode;
        }

        public override void OnTouchDown(Vector3 position)
        {
            base.OnTouchDown(position);
            mDownPosition = position;
            mMoved = false;
        }

        public override void OnTouchMove(Vector3 position)
        {
            if (PointerDown && (position - mDownPosition).magnitude > cTapMoveLimit)
            {
                mMoved = true;
            }
        }

        public override void OnTouchUp(Vector3 position)
        {
            bool tap = PointerDown && !mMoved && (position - mDownPosition).magnitude <= cTapMoveLimit;
            base.OnTouchUp(position);

            if (tap)
            {
                mBuildMode.HandleTap(position);
            }
        }
    }
}
