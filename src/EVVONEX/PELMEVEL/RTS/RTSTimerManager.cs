using EVVONEX.Core.Collections;
using System;
using System.Collections.Generic;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Time wise if there are only a few timers this doesn't matter, but as more and more timers get added this gets slower and slower.
    /// Additionally if X timers are added every frame that also pushes up time whereas if we had some other management we would be fine
    /// It would also be easy to extend this class to have timers be per interval to avoid the exact float/fixed comparison issues where they get missed 
    /// if they dont exactly equal the float or fixed. 
    /// </summary>
    public sealed class RTSTimerManager
    {
        /// <summary>
        /// Ids only ever grow, so an id is never handed out twice even when list slots are reused.
        /// </summary>
        int mNextTimerId = 0;

        List<RTSTimerBase> mTimers = new List<RTSTimerBase>();
        /// <summary>
        /// A set bit marks a free slot in mTimers; a cleared bit marks a slot in use.
        /// </summary>
        BitSet mFreeTimerIndices = new BitSet();
        RTSSimulation mSimulation;

        public RTSTimerManager(RTSSimulation sim)
        {
            mSimulation = sim;
        }

        public void StopAll()
        {
            for (int i = 0; i < mTimers.Count; i++)
            {
                if (mTimers[i] != null)
                    mTimers[i].TimerListIndex = -1;
            }
            mTimers.Clear();
            // A new BitSet resets both the free count and the length so that they match the now
            // empty list.
            mFreeTimerIndices = new BitSet();
        }

        public RTSTimer<T> ScheduleCallback<T>(TimeSpan invokeTime, Action<T> callback, T userData)
        {
            RTSTimer<T> retVal = new RTSTimer<T>(this, invokeTime, callback, userData);
            AddTimer(retVal);
            return retVal;
        }

        /// <summary>
        /// The due time is taken from the current game time; a delay of zero fires on this frame's
        /// Update.
        /// </summary>
        public RTSTimer<T> DelayedCallback<T>(TimeSpan delay, Action<T> callback, T userData)
        {
            TimeSpan timerTime = mSimulation.CurrentGameTime;
            timerTime += delay;
            return ScheduleCallback(timerTime, callback, userData);
        }

        public RTSTimer<T> DoThisFrame<T>(Action<T> callback, T userData)
        {
            return ScheduleCallback(mSimulation.CurrentGameTime, callback, userData);
        }

        /// <summary>
        /// Adds one game time delta, so the timer is due on the following simulation step.
        /// </summary>
        public RTSTimer<T> DoNextFrame<T>(Action<T> callback, T userData)
        {
            TimeSpan timerTime = mSimulation.CurrentGameTime + mSimulation.GameTimeDelta;
            return ScheduleCallback(timerTime, callback, userData);
        }

        int AddTimer(RTSTimerBase timer)
        {
            int timerListIndex = -1;

            //There were no free spots available in the bitset so expand the list to fit
            if (mFreeTimerIndices.Cardinality == 0)
            {
                timerListIndex = mTimers.Count;
                mTimers.Add(timer);
                // Growing the length adds a cleared bit, so the new slot counts as in use.
                mFreeTimerIndices.Length = mTimers.Count;
            }
            else //Get the next free spot into the timer list
            {
                timerListIndex = mFreeTimerIndices.NextSetBitIndex(0);

                if (timerListIndex == -1)
                {
                    BFDebug.Assert("timerListIndex != -1");
                    return -1;
                }

                timer.TimerListIndex = timerListIndex;
                mTimers[timerListIndex] = timer;
                mFreeTimerIndices[timerListIndex] = false;
            }

            timer.TimerListIndex = timerListIndex;
            timer.Id = (mNextTimerId++);
            return timerListIndex;
        }

        public void RemoveTimer(RTSTimerBase timer)
        {
            if (timer == null || timer.TimerListIndex == -1)
                return;

            mTimers[timer.TimerListIndex] = null;
            mFreeTimerIndices[timer.TimerListIndex] = true;
            timer.TimerListIndex = -1;
        }

        public void Update()
        {
            TimeSpan curGameTime = mSimulation.CurrentGameTime;
            // Cleared bits count the live timers, so the loop can stop once it has seen that many
            // instead of scanning the whole list.
            int numTimersThisFrame = mFreeTimerIndices.CardinalityZeros; //Bitset is a bit flipped.

            //Iterate through the timer array looking for timers that need to be invoked on this frame
            for (int i = 0, t = 0; t < numTimersThisFrame && i < mTimers.Count; i++)
            {
                RTSTimerBase curTimer = mTimers[i];
                if (curTimer == null)
                    continue;

                t++; //Found a valid timer, increment the found count so we know how many have been iterated through.

                // A timer fires once the game time has reached or passed its due time, so it
                // cannot be missed by skipping over an exact value.
                if (curTimer.InvokeTime > curGameTime)
                    continue;

                curTimer.InvokeCallback();
                // The timer is removed after its callback runs, so each timer fires once; a timer
                // the callback removes itself leaves TimerListIndex at -1 and the second removal
                // does nothing.
                RemoveTimer(curTimer);
            }
        }

        public bool Contains(RTSTimerBase timer)
        {
            // A reference check against its slot makes a stale timer false once another timer has
            // reused that slot.
            return timer != null
                   && timer.TimerListIndex >= 0
                   && timer.TimerListIndex < mTimers.Count
                   && timer == mTimers[timer.TimerListIndex];
        }
    }
}
