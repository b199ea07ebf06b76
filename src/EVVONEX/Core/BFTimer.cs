using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;

using Console = UnityEngine.Debug;
using Profiler = UnityEngine.Profiling.Profiler;

namespace EVVONEX.Core
{
    /// <summary>
    /// Wraps `System.Diagnostics.Stopwatch` in a C# using() dispose pattern, and a simple `Profiler.BeginSample()/EndSample()` API.
    /// Example using Timers:  `using(BFTimers.Use("TimerName", true)){ /* code you want to time */ }`
    /// Example using Profiler:  `BFProfiler.BeginSample("Profiler Name1"); /* code you want to time */ ; BFProfiler.EndSample();
    /// </summary>
    [SuppressMessage("ReSharper", "IdentifierTypo")]
    public static class BFTimers
    {
        /// <summary>
        /// A static instance of a BFTimer instance that is in the `EVVONEX.Core` namespace.
        /// </summary>
        static BFTimer _timer_ = new BFTimer();

        /// <summary>
        /// Times the given statement(s) with a stopwatch for the scope of a using() block.
        /// </summary>
        public static BFTimer.TimerDisposer Use(string name_, bool log_ = false)
        {
            // All callers share this one instance, so equal names from different systems add to
            // the same timer.
            return _timer_.Use(name_, log_);
        }

        /// <summary>
        /// Starts measuring performance against a tag for timing last.  A tag can be measured multiple times.
        /// </summary>
        /// <param name="name_">The tag for measurement up that you will later retreive.</param>
        [Conditional("ENABLE_BF_PROFILER")]
        public static void Start(string name_)
        {
            _timer_.Start(name_);
        }

        [Conditional("ENABLE_BF_PROFILER")]
        public static void Stop(string name_, bool log_ = false)
        {
            _timer_.Stop(name_, log_);
        }

        [Conditional("ENABLE_BF_PROFILER")]
        public static void Log(string name_)
        {
            _timer_.Log(name_);
        }

        /// <summary>
        /// For a given tag, collect the time elapsed in seconds.  
        /// </summary>
        [Conditional("ENABLE_BF_PROFILER")]
        public static void Elapsed(string name_, ref double elapsed_)
        {
            _timer_.Elapsed(name_, ref elapsed_);
        }

        /// <summary>
        /// This function fills a given Dictionary with all currently timed tag names, and the the amount of time
        /// they've been running. The provided dictionary must be null or an error is thrown.
        /// </summary>
        [Conditional("ENABLE_BF_PROFILER")]
        public static void Elapsed(ref Dictionary<string, double> elapsed_)
        {
            _timer_.Elapsed(ref elapsed_);
        }

        /// <summary>
        /// Removes all timers.
        /// </summary>
        [Conditional("ENABLE_BF_PROFILER")]
        public static void Clear()
        {
            _timer_.Clear();
        }
    }

    /// <summary>
    /// Named stopwatch timers, available while the `ENABLE_BF_PROFILER` compilation symbol is enabled.
    /// </summary>
    [SuppressMessage("ReSharper", "IdentifierTypo")]
    public class BFTimer
    {
        class Timer
        {
            public int count;
            public readonly Stopwatch stopwatch = new Stopwatch();
        }

        readonly Dictionary<string, Timer> _timers = new Dictionary<string, Timer>();

        /// <summary>
        /// Times the given statement(s) with a stopwatch for the scope of a using() block.
        /// </summary>
        public TimerDisposer Use(string name_, bool log_ = false)
        {
            return new TimerDisposer(this, name_, log_);
        }

        [Conditional("ENABLE_BF_PROFILER")]
        public void Start(string name_)
        {
            // GetOrCreate makes an unknown name on first use. Reading or stopping a name that was
            // never started also creates a timer.
            var t = _timers.GetOrCreate(name_);
            // Calls nest by reference count; only the first Start runs the stopwatch, so nested or
            // recursive sections are not counted twice.
            if (t.count++ == 0)
            {
                t.stopwatch.Start();
            }
        }
        
        [Conditional("ENABLE_BF_PROFILER")]
        public void Stop(string name_, bool log_ = false)
        {
            var t = _timers.GetOrCreate(name_);
            // Stops only when the count returns to zero. An unmatched Stop drives the count
            // negative, and later Starts will not restart the stopwatch.
            if (--t.count == 0)
            {
                // The stopwatch is never reset, so elapsed time adds up across every start/stop
                // cycle until Clear.
                t.stopwatch.Stop();
                if (log_)
                {
                    Console.Log($"{name_}: {t.stopwatch.Elapsed.TotalSeconds}s");
                }
            }
        }
        
        [Conditional("ENABLE_BF_PROFILER")]
        public void Log(string name_)
        {
            Console.Log($"{name_}: {_timers.GetOrCreate(name_).stopwatch.Elapsed.TotalSeconds}s");
        }
        
        [Conditional("ENABLE_BF_PROFILER")]
        public void Elapsed(string name_, ref double elapsed_)
        {
            elapsed_ = _timers.GetOrCreate(name_).stopwatch.Elapsed.TotalSeconds;
        }

        [Conditional("ENABLE_BF_PROFILER")]
        public void Elapsed(ref Dictionary<string, double> elapsed_)
        {
            if (elapsed_ != null)
            {
                // A non-null dictionary is rejected rather than merged into; pass null to receive
                // a new one.
                throw new ArgumentException("elapsed_ != null");
            }
            elapsed_ = new Dictionary<string, double>(_timers.Count);
            foreach (var timer in _timers)
            {
                elapsed_.Add(timer.Key, timer.Value.stopwatch.Elapsed.TotalSeconds);
            }
        }
        
        [Conditional("ENABLE_BF_PROFILER")]
        public void Clear()
        {
            _timers.Clear();
        }
        
        /// <summary>
        /// Start runs in the constructor and Stop in Dispose; a default-constructed value has a
        /// null timer, and disposing it throws.
        /// </summary>
        public struct TimerDisposer : IDisposable
        {
            readonly BFTimer _timer;
            readonly string _name;
            readonly bool _log;
            
            public TimerDisposer(BFTimer timer_, string name_, bool log_)
            {
                _timer = timer_;
                _name = name_;
                _log = log_;
                _timer.Start(_name);
            }
            
            public void Dispose()
            {
                _timer.Stop(_name, _log);
            }
        }
    }
}
