/*
 * Runs server requests one at a time through a static queue, with a separate list of requests that
 * run in parallel outside the queue. Update picks up a lost connection again, cancels the current
 * request once it passes the timeout, and then pumps the queue. PumpQueue starts the head request
 * as a coroutine, and RequestComplete decides whether to retry it, wait for a connection, reset on
 * a closed service, or dequeue it and deliver the response. A request leaves the queue only on
 * that final branch, so retries reuse the same entry. Initialize must run first, because the
 * component's constructor creates the shared collections.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

using EVVONEX;
using EVVONEX.Session;
using EVVONEX.UX;

using MiniJSON;

namespace EVVONEX.Server
{
    public class RequestManager : MonoBehaviour
    {
        /// <summary>
        /// Element 0 is never used as a delay, because ErrorCount is incremented before it indexes
        /// the list. With these values the retries wait 0.1, 2 and 5 seconds, which gives three
        /// retries in all.
        /// </summary>
        static List<float> RetryDelays = new List<float>() { 0.0f, 0.1f, 2.0f, 5.0f };
        /// <summary>
        /// Seconds a started request may run before Update cancels it, measured from the StartTime
        /// that PumpQueue sets.
        /// </summary>
        static float RequestTimeoutDelay = 70.0f;

        const string GAME_OBJECT_NAME = "_RequestManager_Instance_";
        static RequestManager _instance_ = null;

        class RequestCallback
        {
            public Request Request;
            public Action<Response> Callback;
            public int ErrorCount;
            public float StartTime;
        }

        /// <summary>
        /// The queue head while its coroutine is running, or null when the queue is free to start
        /// the next request.
        /// </summary>
        static RequestCallback _current;
        static Queue<RequestCallback> _requests;
        static List<RequestCallback> _nonQueuedRequests;

        /// <summary>
        /// One less than the number of delays, since the first entry is skipped. The default list
        /// gives 3.
        /// </summary>
        static int MaxRetries { get { return RetryDelays.Count - 1; } }
        
        public static int RequestCount
        {
            get { return _requests.Count; }
        }

        public static bool PauseRequestQueue { get; set; }

        static bool sIsWaitingForActiveConnection = false;
        static DateTime sIsWaitingForActiveConnectionStartTime = DateTime.MinValue;
        public static bool IsWaitingForActiveConnection
        {
            get { return sIsWaitingForActiveConnection; }

            // Recording the start time only when the flag changes keeps
            // TimeSpentWaitingForActiveConnection measuring from when waiting first began.
            private set
            {
                if (sIsWaitingForActiveConnection == value)
                {
                    return;
                }

                if (value)
                {
                    sIsWaitingForActiveConnectionStartTime = DateTime.UtcNow;
                }
                else
                {
                    sIsWaitingForActiveConnectionStartTime = DateTime.MinValue;
                }

                sIsWaitingForActiveConnection = value;
            }
        }

        public static TimeSpan TimeSpentWaitingForActiveConnection
        {
            get
            {
                if (sIsWaitingForActiveConnection)
                {
                    return DateTime.UtcNow - sIsWaitingForActiveConnectionStartTime;
                }

                return TimeSpan.Zero;
            }
        }

        public static bool IsDelayingRequestQueue
        {
            // Retries push the head's StartTime into the future. Until that time passes, PumpQueue
            // holds the head back.
            get { return _current == null && _requests.Count > 0 && _requests.Peek().StartTime > Time.realtimeSinceStartup; }
        }

        public static Action<Response, Exception> ResponseExceptionHandler
        {
            get;
            set;
        }

        /// <summary>
        /// The shared static collections are created here, so each new instance of this component
        /// replaces them.
        /// </summary>
        public RequestManager()
        {
            _requests = new Queue<RequestCallback>();
            _nonQueuedRequests = new List<RequestCallback>();
        }

        public static void SetRequestParameters(IEnumerable<float> retryDelays, float requestTimeout)
        {
            // Delays are accepted only if the list is non-empty and has no negative values. The
            // timeout is accepted only if it is above 1. An invalid value keeps the previous
            // setting and raises an assert.
            if (retryDelays != null && retryDelays.Count() > 0 && retryDelays.All(v => v >= 0))
            {
                RetryDelays = new List<float>(retryDelays);
            }
            else
            {
                BFDebug.Assert("retryDelays");
            }

            if (requestTimeout > 1)
            {
                RequestTimeoutDelay = requestTimeout;
            }
            else
            {
                BFDebug.Assert("requestTimeout");
            }
        }

        public static void Initialize()
        {
            if (_instance_ == null)
            {
                // Reuses an existing named object or component if there is one, so calling this
                // twice does not create a second manager.
                GameObject mGameObject = GameObject.Find(GAME_OBJECT_NAME) ?? new GameObject(GAME_OBJECT_NAME);
                _instance_ = mGameObject.GetComponent<RequestManager>();
                if (_instance_ == null)
                {
                    _instance_ = mGameObject.AddComponent<RequestManager>();
                }
            }
        }

        public static void ClearRequestQueue()
        {
            if (_current != null)
            {
                // Callbacks are set to null as well as aborted, so a coroutine that still
                // completes delivers nothing.
                _current.Request.Abort();
                _current.Callback = null;
                _current = null;
            }

            _requests.Clear();

            if (_nonQueuedRequests != null)
            {
                foreach (RequestCallback rc in _nonQueuedRequests)
                {
                    rc.Request.Abort();
                    rc.Callback = null;
                }

                _nonQueuedRequests.Clear();
            }

            // Stops every running request coroutine on the manager, both queued and non-queued.
            _instance_.StopAllCoroutines();
        }

        public static void StartNonQueuedRequest(Request req, Action<Response> callback)
        {
            // Only a request still in its Pending state is started. For any other state the call
            // does nothing and the callback never runs.
            if (req.CurrentState == Request.State.Pending)
            {
                RequestCallback rc = new RequestCallback();
                rc.Request = req;
                rc.Callback = callback;
                rc.StartTime = Time.realtimeSinceStartup;

                _nonQueuedRequests.Add(rc);

                _instance_.StartCoroutine(req.Start((Response res) =>
                {
                    if (res.JSONObject != null && res.JSONObject.ContainsKey("session_data"))
                    {
                        BFDebug.Assert("NON QUEUED REQUEST {0} RECIEVED SESSION DATA, SHOULD PROBABLY BE QUEUED", res.Request.URL);
                    }

                    _nonQueuedRequests.Remove(rc);

                    if (rc.Callback != null)
                    {
                        // The callback is cleared before it is invoked, so it runs at most once,
                        // and not at all after ClearRequestQueue has cleared it.
                        Action<Response> localCallback = rc.Callback;
                        rc.Callback = null;
						localCallback(res);
                    }
                }));
            }
        }
        
        public static void QueueRequest(Request req, Action<Response> callback)
        {
            // The request only waits here; it starts on a later Update through PumpQueue.
            _requests.Enqueue(new RequestCallback { Request = req, Callback = callback });
        }

        static void RequestComplete(Response res)
        {            
            // Also treated as a connection problem whenever the device reports no reachability,
            // whatever the response says.
            if (res.Error == Response.ErrorType.Connection || Application.internetReachability == NetworkReachability.NotReachable)
            {
                // Example with the default delays: the first failure sets ErrorCount to 1 and
                // retries after 0.1s, then after 2s, then after 5s. The fourth failure resets the
                // count and waits for connectivity instead.
                if (_current.ErrorCount < MaxRetries)
                {
                    _current.ErrorCount++;
                    _current.StartTime = Time.realtimeSinceStartup + RetryDelays[_current.ErrorCount];
                    Debug.Log("RequestManager is waiting for a connection. The current request will be retried.");
                }
                else
                {
                    _current.ErrorCount = 0;
                    IsWaitingForActiveConnection = true;
                }

                // The request stays at the head of the queue, so clearing _current lets PumpQueue
                // start it again later.
                _current = null;
            }
            else if (res.IsError && IsServiceClosed(res.ErrorResponseCode))
            {
                // A 410 status triggers a full reset with the built-in migration header and
                // message.
                Anvil.Anvil.Reset(
                    BuiltInStrings.Instance.MYTHIC_RIVALS_MIGRATION_HEADER,
                    BuiltInStrings.Instance.MYTHIC_RIVALS_MIGRATION,
                    ignoreQueue : true,
                    performSyncSave : true);
            }
            else if (res.Error == Response.ErrorType.Transport && !res.Request.Cancelled && _current.ErrorCount < MaxRetries && IsRetryCode(res.ErrorResponseCode))
            {
                // Transport errors are retried only for status 408 or 500–504, only for requests
                // not cancelled, and only while retries remain.
                Debug.Log(String.Format("RequestManager.RequestComplete({0}) -- Retry Queued in {1}s\n{2}", res.Request.URL, RetryDelays[_current.ErrorCount], res.ErrorMessage));
                _current.ErrorCount++;
                _current.StartTime = Time.realtimeSinceStartup + RetryDelays[_current.ErrorCount];
                _current = null;
            }
            else
            {
                Debug.Log("RequestManager.RequestComplete(" + res.Request.URL + ")");

                RequestCallback local = _current;
                _current = null;
                // Dequeue removes the same entry that PumpQueue peeked, because only the head is
                // ever started.
                _requests.Dequeue();

                if (local.Callback != null)
                {
                    // An exception thrown by the callback is passed to ResponseExceptionHandler
                    // when one is set, and otherwise discarded, so the queue keeps running.
                    try
                    {
                        local.Callback(res);
                    }
                    catch (Exception e)
                    {
                        if (ResponseExceptionHandler != null)
                        {
                            ResponseExceptionHandler(res, e);
                        }
                    }
                }
            }
        }
        
        static void PumpQueue()
        {
            // Nothing starts while a request is in flight, while offline, during a retry delay, or
            // while the queue is paused.
            if (_current != null ||
                IsWaitingForActiveConnection ||
                IsDelayingRequestQueue ||
                PauseRequestQueue)
            {
                return;
            }

            if (_requests.Count > 0 && _instance_.gameObject != null)
            {
                _current = _requests.Peek();
                // This StartTime is the timeout reference. It overwrites the future time that a
                // retry set earlier.
                _current.StartTime = Time.realtimeSinceStartup;
                _instance_.StartCoroutine(_current.Request.Start(RequestComplete));
            }
        }        

        void Update()
        {
            // If we are currently waiting for a connection, determine if we've gained one.
            if (IsWaitingForActiveConnection)
            {
                // The flag clears as soon as reachability is anything other than NotReachable.
                IsWaitingForActiveConnection = Application.internetReachability == NetworkReachability.NotReachable;
            }

            // Check to see if the current request has exceeded its timeout.
            if (_current != null && ((_current.StartTime + RequestTimeoutDelay) < Time.realtimeSinceStartup))
            {
                // Cancelling ends the request, and its response still reaches RequestComplete
                // through the coroutine.
                _current.Request.Cancel();
            }

            PumpQueue();
        }

        static bool IsRetryCode(int code)
        {
            return (code >= 500 && code <= 504) || code == 408;
        }

        static bool IsServiceClosed(int code)
        {
            return code == 410;
        }
    }
}
