/*
 * Times named server-side phases with stopwatches held in one static dictionary keyed by string
 * and shared by all callers. Every method carries [Conditional("SERVER_TIME_LOGGER")], so builds
 * without that symbol drop both the calls and the evaluation of their arguments. A key is opened
 * by Start, or lazily by Snapshot. Snapshot logs and restarts it, Pause and Unpause suspend it,
 * and Free removes it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;

namespace EVVONEX.Core
{
    public class BFServerTimeLogger
    {
        private static Dictionary<string, Stopwatch> sStopwatches = new Dictionary<string, Stopwatch>();
        public BFServerTimeLogger()
        {
        }

        [Conditional("SERVER_TIME_LOGGER")]
        public static void Start(string key)
        {
            Stopwatch sw = Stopwatch.StartNew();
            // Dictionary.Add throws on a key that is already present, so a key needs Free before
            // Start can be called on it again.
            sStopwatches.Add(key, sw);
        }

        [Conditional("SERVER_TIME_LOGGER")]
        public static void Snapshot(string key, string formatString)
        {
            Stopwatch sw;
            if (!sStopwatches.TryGetValue(key, out sw))
            {
                // An unknown key gets a fresh stopwatch here, so its first snapshot prints roughly
                // 0.
                sw = Stopwatch.StartNew();
                sStopwatches.Add(key, sw);
            }
            System.Console.WriteLine(key + " " + string.Format(formatString, sw.ElapsedMilliseconds));
            // Reset then Start makes each snapshot report the time since the previous one. For
            // example, key "load" with format "took {0} ms" prints "load took 12 ms".
            sw.Reset();
            sw.Start();
        }

        [Conditional("SERVER_TIME_LOGGER")]
        public static void Free(string key)
        {
            sStopwatches.Remove(key);
        }

        [Conditional("SERVER_TIME_LOGGER")]
        public static void SnapshotAndFree(string key, string formatString)
        {
        }

        [Conditional("SERVER_TIME_LOGGER")]
        public static void Pause(string key)
        {
            Stopwatch sw;
            // Pause and Unpause ignore keys that were never started or were already freed.
            if (sStopwatches.TryGetValue(key, out sw))
            {
                sw.Stop();
            }
        }

        [Conditional("SERVER_TIME_LOGGER")]
        public static void Unpause(string key)
        {
            Stopwatch sw;
            if (sStopwatches.TryGetValue(key, out sw))
            {
                sw.Start();
            }
        }
    }
}
