// Stands in for the Unity engine's player loop: the host program and the tests call Step once a frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Runs the frames: Start, Update, Invokes, coroutines, LateUpdate, end-of-frame coroutines, then pending Destroys.</summary>
    public static class EngineLoop
    {
        internal static int sSuspend;
        static readonly List<GameObject> sObjects = new List<GameObject>();
        internal static readonly List<Coroutine> sCoroutines = new List<Coroutine>();
        internal static readonly List<InvokeEntry> sInvokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> sPendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly List<string> sLog = new List<string>();

        /// <summary>A pending Invoke/InvokeRepeating call.</summary>
        internal sealed class InvokeEntry
        {
            public readonly MonoBehaviour Owner;
            public readonly string Method;
            public float Due;
            public readonly float Repeat;

            public InvokeEntry(MonoBehaviour owner, string method, float due, float repeat)
            {
                Owner = owner;
                Method = method;
                Due = due;
                Repeat = repeat;
            }
        }

        /// <summary>Every line written through Debug since the last Reset, prefixed "Warning: "/"Error: " as fits.</summary>
        public static IReadOnlyList<string> Log
        {
            get { return sLog; }
        }

        internal static void AddLog(string line)
        {
            lock (sLog)
            {
                sLog.Add(line);
            }
        }

        internal static void Register(GameObject go)
        {
            sObjects.Add(go);
        }

        internal static void Unregister(GameObject go)
        {
            sObjects.Remove(go);
        }

        internal static GameObject[] AllGameObjects()
        {
            return sObjects.ToArray();
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            sPendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0f, delay)));
        }

        static List<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in sObjects.ToArray())
            {
                foreach (Component c in go.mComponents)
                {
                    MonoBehaviour b = c as MonoBehaviour;
                    if (b != null)
                    {
                        list.Add(b);
                    }
                }
            }
            return list;
        }

        static bool Live(MonoBehaviour b)
        {
            return !b.mDestroyed && b.mEnabled && b.mGameObject != null && b.mGameObject.activeInHierarchy;
        }

        /// <summary>Runs one frame of deltaSeconds (real time; game time is scaled by Time.timeScale).</summary>
        public static void Step(float deltaSeconds)
        {
            Time.Advance(deltaSeconds);

            foreach (MonoBehaviour b in Behaviours())
            {
                if (!b.mStarted && b.mAwoken && Live(b))
                {
                    b.RunStart();
                }
            }
            // This stub never sends FixedUpdate, unlike Unity, which calls it on fixed timesteps
            // before Update.
            foreach (MonoBehaviour b in Behaviours())
            {
                if (b.mStarted && Live(b))
                {
                    b.CallByName("Update");
                }
            }
            RunInvokes();
            RunCoroutines(false);
            foreach (MonoBehaviour b in Behaviours())
            {
                if (b.mStarted && Live(b))
                {
                    b.CallByName("LateUpdate");
                }
            }
            RunCoroutines(true);
            RunDestroys();
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry e in sInvokes.ToArray())
            {
                if (e.Due > Time.time || !sInvokes.Contains(e))
                {
                    continue;
                }
                if (e.Owner.mDestroyed)
                {
                    sInvokes.Remove(e);
                    continue;
                }
                if (e.Repeat > 0f)
                {
                    e.Due += e.Repeat;
                }
                else
                {
                    sInvokes.Remove(e);
                }
                e.Owner.CallByName(e.Method);
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in sCoroutines.ToArray())
            {
                if (c.mOwner.mDestroyed)
                {
                    c.Stop();
                }
                else if (c.Ready(endOfFrame))
                {
                    c.Advance();
                }
            }
        }

        static void RunDestroys()
        {
            foreach (KeyValuePair<Object, float> pair in sPendingDestroy.ToArray())
            {
                if (pair.Value <= Time.time)
                {
                    sPendingDestroy.Remove(pair);
                    Object.DestroyImmediate(pair.Key);
                }
            }
        }

        /// <summary>Destroys every object and resets Time, PlayerPrefs, the network state and the log (for test isolation).</summary>
        public static void Reset()
        {
            foreach (GameObject go in sObjects.ToArray())
            {
                if (go.transform.mParent == null)
                {
                    Object.DestroyImmediate(go);
                }
            }
            sObjects.Clear();
            sCoroutines.Clear();
            sInvokes.Clear();
            sPendingDestroy.Clear();
            Time.ResetClock();
            PlayerPrefs.DeleteAll();
            Input.ResetInput();
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            lock (sLog)
            {
                sLog.Clear();
            }
        }
    }
}
