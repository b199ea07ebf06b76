using System;
using System.Collections.Generic;

namespace EVVONEX.Unity
{
    /// <summary>
    /// The requests of one AssetRequestCache taken together: done when each has finished, whether it
    /// loaded or failed.
    /// </summary>
    public class MultiAssetRequest
    {
        private int mOutstanding;
        private readonly List<Action<MultiAssetRequest>> mWaiters = new List<Action<MultiAssetRequest>>();

        public void AddRequest()
        {
            mOutstanding++;
        }

        public void RequestFinished()
        {
            mOutstanding--;
            if (mOutstanding == 0)
            {
                NotifyWaiters();
            }
        }

        /// <summary>
        /// Calls back once every request has finished: at once when none is loading.
        /// </summary>
        public void Wait(Action<MultiAssetRequest> callback)
        {
            mWaiters.Add(callback);
            if (mOutstanding == 0)
            {
                NotifyWaiters();
            }
        }

        private void NotifyWaiters()
        {
            List<Action<MultiAssetRequest>> waiters = new List<Action<MultiAssetRequest>>(mWaiters);
            mWaiters.Clear();
            foreach (Action<MultiAssetRequest> waiter in waiters)
            {
                if (waiter != null)
                {
                    waiter(this);
                }
            }
        }
    }
}
