/*
 * Aggregates millisecond duration samples into statistics keyed by a type plus up to three subtype
 * strings, and exports them as JSON or CSV. Every sample reaches LogMetric by one of four routes:
 * a direct call, LogMetricHistogram (which derives the third subtype from a bucket range), a
 * TimedMetricSampler disposed at the end of a using block, or a MultiFrameMetric that stays
 * registered in the tracker until Finish. LogLevel filters the samples, and Pause/Resume stop and
 * restart the stopwatches of every registered multi-frame metric. Count, min, max and total cover
 * all samples, while percentiles come only from the most recent 1024.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EVVONEX.Core
{
    public class TimedMetricTracker
    {
        public enum LogLevels
        {
            None,
            Minimal,
            Normal,
            High,
            Verbose
        }

        private class TimedMetric
        {
            /// <summary>
            /// This caps the memory held for percentiles per metric. Older samples are overwritten
            /// once the cap is reached.
            /// </summary>
            const int MaxTimesMaintained = 1024;

            public string Type;
            public string Subtype1;
            public string Subtype2;
            public string Subtype3;
            public int Min = 0;
            public int Max = 0;
            public int Total = 0;
            public int Count = 0;
            /// <summary>
            /// A ring buffer of the most recent samples. Min, Max, Total and Count are kept
            /// separately so that they still cover every sample.
            /// </summary>
            public List<int> Times = new List<int>(16);
            public int Percentile90;
            public int Percentile95;
            public int Percentile99;

            public TimedMetric(string type_, string subtype1_, string subtype2_, string subtype3_)
            {
                Type = type_;
                Subtype1 = subtype1_;
                Subtype2 = subtype2_;
                Subtype3 = subtype3_;
            }

            public int Average
            {
                // Integer division truncates: a total of 10 over 4 samples averages to 2.
                get { return Count == 0 ? 0 : Total / Count; }
            }

            public void AddTime(long time_)
            {
                // Durations are narrowed from long to int before being stored.
                int millisec = (int)time_;

                if (Count == 0)
                {
                    Min = millisec;
                    Max = millisec;
                }
                else
                {
                    Min = Min < millisec ? Min : millisec;
                    Max = Max > millisec ? Max : millisec;
                }

                ++Count;
                if (Times.Count < MaxTimesMaintained)
                {
                    Times.Add(millisec);
                }
                else
                {
                    // Once the buffer is full, the slot index cycles. Sample 1025 has Count 1025
                    // and goes to slot 0, replacing the oldest; sample 1026 goes to slot 1.
                    Times[(Count - 1) % MaxTimesMaintained] = millisec;
                }
                Total += millisec;
            }

            /// <summary>
            /// Percentiles are recalculated on every report, so they reflect the buffer at the time
            /// of the call. Subtype strings are inserted into the JSON text as they are.
            /// </summary>
            public void Report(StringBuilder sb_)
            {
                if (sb_ != null)
                {
                    CalculatePercentiles();
                    sb_.Append(string.Format("{{ \"type\": \"{0}\", \"sub1\": \"{1}\", \"sub2\": \"{2}\", \"sub3\": \"{3}\", \"count\": {4}, \"min\": {5}, \"max\": {6}, \"avg\": {7}, \"p90\": {8}, \"p95\": {9}, \"p99\": {10} }}",
                        Type, Subtype1, Subtype2, Subtype3, Count, Min, Max, Average, Percentile90, Percentile95, Percentile99));
                }
            }

            public void CSV(Action<string> write_)
            {
                if (write_ != null)
                {
                    CalculatePercentiles();
                    write_(string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10}", Type, Subtype1, Subtype2, Subtype3, Count, Min, Max, Average, Percentile90, Percentile95, Percentile99));
                }
            }

            public static void CSVHeader(Action<string> write_)
            {
                if (write_ != null)
                {
                    write_(string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10}", "Type", "Subtype1", "Subtype2", "Subtype3", "Count", "Min", "Max", "Average", "Percentile90", "Percentile95", "Percentile99"));
                }
            }

            /// <summary>
            /// A copy is sorted so that the ring buffer keeps its insertion order for later
            /// overwrites.
            /// </summary>
            public void CalculatePercentiles()
            {
                // Copy and Sort our list
                var sortedTimes = new List<int>(Times);
                sortedTimes.Sort();

                Percentile90 = CalculatePercentile(0.9, sortedTimes);
                Percentile95 = CalculatePercentile(0.95, sortedTimes);
                Percentile99 = CalculatePercentile(0.99, sortedTimes);
            }

            /// <summary>
            /// Returns -1 for a metric with no retained samples.
            /// </summary>
            private static int CalculatePercentile(double percent_, List<int> sortedTimes_)
            {
                if (sortedTimes_ == null || sortedTimes_.Count == 0)
                {
                    return -1;
                }

                // Clamps the requested fraction to the range 0 to 1.
                percent_ = percent_ < 0.0 ? 0.0 : percent_ > 1.0 ? 1.0 : percent_;

                // 0.5 results in the element at index 50 of a 100 item list.
                int index = (int)(sortedTimes_.Count * percent_);
                // With 10 sorted samples, 0.9 picks index 9 (the largest) and 0.95 also picks
                // index 9 after truncation.
                return sortedTimes_[index];
            }
        }

        /// <summary>
        /// The four nesting levels are type, subtype1, subtype2 and subtype3, with one TimedMetric
        /// at each leaf. Missing subtypes are stored under empty-string keys.
        /// </summary>
        Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<string, TimedMetric>>>> _metrics = new Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<string, TimedMetric>>>>();
        /// <summary>
        /// Holds only multi-frame metrics that have been started and not yet finished, so Pause and
        /// Resume reach exactly those.
        /// </summary>
        HashSet<MultiFrameMetric> _multiFrameMetrics = new HashSet<MultiFrameMetric>();

        public string SessionID { get; set; }

        public LogLevels LogLevel { get; set; }

        /// <summary>
        /// Uses the same rule as LogMetric, so callers can skip building expensive subtype strings
        /// when nothing would be recorded.
        /// </summary>
        public bool WouldLog(LogLevels level_)
        {
            return (LogLevel >= level_);
        }

        /// <summary>
        /// Buckets the duration into ranges of groupSize starting at min, with the last bucket
        /// open-ended. For min 0, max 1000 and groupSize 100: 50 gives "&lt;100", 250 gives
        /// "200:299", and 1500 is clamped to bucket 10 and gives "1000+".
        /// </summary>
        public void LogMetricHistogram(LogLevels logLevel_, string type_, long totalMilliseconds_, long groupSize, long min, long max, string subtype1_ = null, string subtype2_ = null)
        {
            if (totalMilliseconds_ < 0)
            {
                return;
            }

            // Integer division gives the bucket number, and maxIdx is the index of the open-ended
            // top bucket.
            long idx = (totalMilliseconds_ - min) / groupSize;
            long maxIdx = (max - min) / groupSize;

            if (idx > maxIdx)
            {
                idx = maxIdx;
            }

            string subtype3;

            if (idx == 0)
            {
                subtype3 = string.Format("<{0}", groupSize + min);
            }
            else if (idx == maxIdx)
            {
                subtype3 = string.Format("{0}+", idx * groupSize + min);
            }
            else
            {
                subtype3 = string.Format("{0}:{1}", idx * groupSize + min, (idx + 1) * groupSize + min - 1);
            }

            LogMetric(logLevel_, type_, totalMilliseconds_, subtype1_, subtype2_, subtype3);
        }

        public void LogMetric(LogLevels logLevel_, string type_, long totalMilliseconds_, string subtype1_ = null, string subtype2_ = null, string subtype3_ = null)
        {
            // The level passed in must not exceed the tracker's level. With LogLevel Normal,
            // Minimal samples are recorded and High samples are dropped; None records only None
            // samples.
            if (logLevel_ > LogLevel)
            {
                return;
            }

            if (type_ == null)
            {
                return;
            }

            if (totalMilliseconds_ < 0)
            {
                return;
            }

            // Null subtypes become empty strings, because Dictionary keys cannot be null and the
            // same empty key then groups all unspecified samples.
            subtype1_ = subtype1_ ?? string.Empty;
            subtype2_ = subtype2_ ?? string.Empty;
            subtype3_ = subtype3_ ?? string.Empty;

            // Each level is created on first use. The TimedMetric constructor runs only when the
            // leaf is new, and the sample is always added to that leaf.
            _metrics
                .GetOrCreate(type_)
                .GetOrCreate(subtype1_)
                .GetOrCreate(subtype2_)
                .GetOrCreate(subtype3_, () => new TimedMetric(type_, subtype1_, subtype2_, subtype3_))
                .AddTime(totalMilliseconds_)
                ;
        }

        /// <summary>
        /// The returned metric is already timing. It is recorded only when Finish is called, and
        /// Pause/Resume on this tracker affect it until then.
        /// </summary>
        public MultiFrameMetric StartMultiFrameMetric(LogLevels logLevel_, string type_, string subtype1_ = null, string subtype2_ = null, string subtype3_ = null)
        {
            MultiFrameMetric result = new MultiFrameMetric(logLevel_, type_, subtype1_, subtype2_, subtype3_, this);
            _multiFrameMetrics.Add(result);

            return result;
        }

        public void LogMultiFrameMetric(MultiFrameMetric mfm_)
        {
            if (_multiFrameMetrics != null)
            {
                // Remove returns false for a metric that was already logged or never registered,
                // which keeps a sample from being logged twice.
                if (_multiFrameMetrics.Remove(mfm_))
                {
                    LogMetric(mfm_.LogLevel, mfm_.Type, mfm_.ElapsedMilliseconds, mfm_.Subtype1, mfm_.Subtype2, mfm_.Subtype3);
                }
            }
        }

        /// <summary>
        /// Meant for a using block: timing starts here and the sample is logged when the sampler is
        /// disposed. Samplers are not registered, so Pause and Resume do not affect them.
        /// </summary>
        public TimedMetricSampler UseSample(LogLevels logLevel_, string type_, string subtype1_, string subtype2_, string subtype3_)
        {
            return new TimedMetricSampler(logLevel_, type_, subtype1_, subtype2_, subtype3_, this);
        }

        public void Pause()
        {
            if (_multiFrameMetrics != null)
            {
                foreach (var mfm in _multiFrameMetrics)
                {
                    mfm.Pause();
                }
            }
        }

        public void Resume()
        {
            if (_multiFrameMetrics != null)
            {
                foreach (var mfm in _multiFrameMetrics)
                {
                    mfm.Resume();
                }
            }
        }

        /// <summary>
        /// Returns null when no metric has been recorded, rather than an empty list.
        /// </summary>
        public string Report()
        {
            if (_metrics == null)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder();

            bool has_report_items = false;

            sb.Append("{ \"list\": [");
            foreach (var g1 in _metrics.Values)
            {
                foreach (var g2 in g1.Values)
                {
                    foreach (var g3 in g2.Values)
                    {
                        foreach (var v in g3.Values)
                        {
                            v.Report(sb);
                            sb.Append(", ");

                            has_report_items = true;
                        }
                    }
                }
            }

            if (has_report_items)
            {
                // Removes the trailing ", " left after the last item.
                sb.Remove(sb.Length - 2, 2);
            }

            sb.Append("] }");

            return (has_report_items) ? sb.ToString() : null;
        }

        /// <summary>
        /// Writes a header line, then one row per metric in the same traversal order as Report.
        /// </summary>
        public void CSV(Action<string> write_)
        {
            if (write_ != null)
            {
                TimedMetric.CSVHeader(write_);

                foreach (var g1 in _metrics.Values)
                {
                    foreach (var g2 in g1.Values)
                    {
                        foreach (var g3 in g2.Values)
                        {
                            foreach (var v in g3.Values)
                            {
                                v.CSV(write_);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends matching metrics as comma-separated JSON objects with no enclosing brackets. An
        /// unknown type appends nothing.
        /// </summary>
        public void GetMetric(string type, string subtype1, string subtype2, string subtype3, StringBuilder sb)
        {
            var firstone = true;

            // a null or unknown subtype means all entries at that level are included
            if (_metrics.ContainsKey(type))
            {
                var dict1 = _metrics[type];
                var merged1 = dict1.Values.ToList();
                if (subtype1 != null && dict1.ContainsKey(subtype1))
                {
                    merged1.Clear();
                    merged1.Add(dict1[subtype1]);
                }
                foreach (var v1 in merged1)
                {
                    var merged2 = v1.Values.ToList();
                    if (subtype2 != null && v1.ContainsKey(subtype2))
                    {
                        merged2.Clear();
                        merged2.Add(v1[subtype2]);
                    }
                    foreach (var v2 in merged2)
                    {
                        var merged3 = v2.Values.ToList();
                        if (subtype3 != null && v2.ContainsKey(subtype3))
                        {
                            merged3.Clear();
                            merged3.Add(v2[subtype3]);
                        }
                        foreach (var v3 in merged3)
                        {
                            // The comma goes before every object except the first, so the output
                            // never ends with a separator.
                            if (!firstone)
                            {
                                sb.Append(",");
                            }
                            v3.Report(sb);
                            firstone = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Because this is a struct, default(TimedMetricSampler) has no tracker or stopwatch, and
        /// disposing it does nothing.
        /// </summary>
        public struct TimedMetricSampler : IDisposable
        {
            System.Diagnostics.Stopwatch _sw;
            public LogLevels LogLevel;
            public string Type;
            public string Subtype1;
            public string Subtype2;
            public string Subtype3;
            TimedMetricTracker _tracker;

            public TimedMetricSampler(LogLevels logLevel_, string type_, string subtype1_, string subtype2_, string subtype3_, TimedMetricTracker tracker_)
            {
                LogLevel = logLevel_;
                Type = type_;
                Subtype1 = subtype1_;
                Subtype2 = subtype2_;
                Subtype3 = subtype3_;
                _tracker = tracker_;

                _sw = new System.Diagnostics.Stopwatch();
                _sw.Start();
            }

            /// <summary>
            /// Logs the elapsed time since construction through the tracker's LogMetric, which also
            /// applies the level filter.
            /// </summary>
            public void Dispose()
            {
                if (_tracker != null)
                {
                    _tracker.LogMetric(LogLevel, Type, _sw.ElapsedMilliseconds, Subtype1, Subtype2, Subtype3);
                    // Clearing the tracker turns a repeated Dispose on the same value into a
                    // no-op.
                    _tracker = null;
                }
            }
        }

        /// <summary>
        /// Measures a span that can cover several frames. Its stopwatch can be stopped and
        /// restarted through the owning tracker, so paused time is not counted.
        /// </summary>
        public class MultiFrameMetric
        {
            System.Diagnostics.Stopwatch _sw;
            public LogLevels LogLevel;
            public string Type;
            public string Subtype1;
            public string Subtype2;
            public string Subtype3;
            TimedMetricTracker _tracker;

            public MultiFrameMetric(LogLevels logLevel_, string type_, string subtype1_, string subtype2_, string subtype3_, TimedMetricTracker tracker_)
            {
                LogLevel = logLevel_;
                Type = type_;
                Subtype1 = subtype1_;
                Subtype2 = subtype2_;
                Subtype3 = subtype3_;
                _tracker = tracker_;

                _sw = new System.Diagnostics.Stopwatch();
                _sw.Start();
            }

            /// <summary>
            /// Reading this does not stop the stopwatch, so the value keeps growing until Finish
            /// logs it.
            /// </summary>
            public long ElapsedMilliseconds { get { return _sw.ElapsedMilliseconds; } }

            public void Pause()
            {
                _sw.Stop();
            }

            public void Resume()
            {
                _sw.Start();
            }

            public void Finish()
            {
                if (_tracker != null)
                {
                    _tracker.LogMultiFrameMetric(this);
                    // Later Finish calls do nothing, and the metric no longer refers to its
                    // tracker.
                    _tracker = null;
                }
            }
        }
    }
}
