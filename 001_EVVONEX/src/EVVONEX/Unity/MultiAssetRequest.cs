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
        private readonly List<string> mErrors = new List<string>();
        private readonly List<Action<MultiAssetRequest>> mWaiters = new List<Action<MultiAssetRequest>>();

        /// <summary>
        /// True when no request is still loading.
        /// </summary>
        public bool isDone { get { return mOutstanding == 0; } }

        /// <summary>
        /// The errors of the requests that failed.
        /// </summary>
        public List<string> errors { get { return mErrors; } }

        public void AddRequest()
        {
            mOutstanding++;
        }

        public void RequestFinished(string error)
        {
            mOutstanding--;
            if (!string.IsNullOrEmpty(error))
            {
                mErrors.Add(error);
            }

            if (isDone)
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
            if (isDone)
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
