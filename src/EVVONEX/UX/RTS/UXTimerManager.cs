using System;
using System.Collections.Generic;
using UnityEngine;

namespace EVVONEX.UX.RTS
{
    /// <summary>
    /// Delayed calls of a screen or view mode, run by its owner's Update with the frame time. A call
    /// scheduled from inside a callback waits for the next update.
    /// </summary>
    public class UXTimerManager
    {
        private readonly List<UXTimer> mTimers = new List<UXTimer>();
        private readonly List<UXTimer> mDue = new List<UXTimer>();

        /// <summary>
        /// Runs callback once seconds of frame time have passed.
        /// </summary>
        public UXTimer DelayedCall(float seconds, Action<UXTimer> callback)
        {
            var timer = new UXTimer(seconds, callback);
            mTimers.Add(timer);
            return timer;
        }

        /// <summary>
        /// Runs callback on the next update.
        /// </summary>
        public UXTimer DoNextFrame(Action<UXTimer> callback)
        {
            return DelayedCall(0.0f, callback);
        }

        /// <summary>
        /// Counts the frame time off every waiting timer and runs those that are due, in the order
        /// they were scheduled.
        /// </summary>
        public void Update()
        {
            float delta = Time.deltaTime;
            mDue.Clear();
            for (int i = 0; i < mTimers.Count; ++i)
            {
                UXTimer timer = mTimers[i];
                timer.TimeRemaining -= delta;
                if (timer.TimeRemaining <= 0.0f)
                {
                    mDue.Add(timer);
                }
            }

            if (mDue.Count == 0)
            {
                return;
            }

            // Due timers leave the list before any callback runs, so a callback that schedules
            // again adds a fresh timer for the next update.
            mTimers.RemoveAll(t => t.TimeRemaining <= 0.0f);
            var due = mDue.ToArray();
            mDue.Clear();
            foreach (UXTimer timer in due)
            {
                if (timer.Callback != null)
                {
                    timer.Callback(timer);
                }
            }
        }
    }
}
