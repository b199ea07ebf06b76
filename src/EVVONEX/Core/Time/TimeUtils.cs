using System;
using EVVONEX.Core.Math;

namespace EVVONEX.Core.Time
{
    /// <summary>
    /// Conversions between sim seconds (FixedPointNumber), TimeSpan and Unix-epoch times.
    /// </summary>
    public static class TimeUtils
    {
        static readonly DateTime sUnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static TimeSpan ToTimeSpan(FixedPointNumber seconds)
        {
            return seconds.ToTimeSpan();
        }

        /// <summary>The span in seconds, truncated to the fixed-point step.</summary>
        public static FixedPointNumber ToFixedPointNumber(this TimeSpan span)
        {
            return FixedPointNumber.FromTimeSpan(span);
        }

        public static TimeSpan FromSeconds(int seconds)
        {
            return TimeSpan.FromTicks(seconds * TimeSpan.TicksPerSecond);
        }

        /// <summary>A UTC DateTime from milliseconds since 1970-01-01 UTC.</summary>
        public static DateTime FromMillisecondsSinceUnixEpoch(long milliseconds)
        {
            return sUnixEpoch.AddTicks(milliseconds * TimeSpan.TicksPerMillisecond);
        }

        /// <summary>
        /// The number of whole chunks of chunkSeconds since the Unix epoch, in the time zone
        /// offsetHours from UTC, so every time in one local chunk (day) gives the same number.
        /// </summary>
        public static long AbsoluteTimeChunkFromUnixEpoch(DateTime time, int chunkSeconds, int offsetHours)
        {
            long ticks = time.ToUniversalTime().Ticks - sUnixEpoch.Ticks + offsetHours * TimeSpan.TicksPerHour;
            long chunkTicks = chunkSeconds * TimeSpan.TicksPerSecond;
            long chunk = ticks / chunkTicks;
            if (ticks < 0 && ticks % chunkTicks != 0)
                chunk--;
            return chunk;
        }
    }
}
