using System;

namespace EVVONEX.UX.RTS
{
    /// <summary>
    /// One call waiting in a UXTimerManager: the seconds left before it runs and what it runs. The
    /// callback gets the timer itself, so it can schedule itself again.
    /// </summary>
    public class UXTimer
    {
        public UXTimer(float seconds, Action<UXTimer> callback)
        {
            TimeRemaining = seconds;
            Callback = callback;
        }

        /// <summary>
        /// Seconds of frame time left; the timer fires on the first update that brings it to zero or below.
        /// </summary>
        public float TimeRemaining { get; internal set; }

        public Action<UXTimer> Callback { get; private set; }
    }
}
