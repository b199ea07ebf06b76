using EVVONEX.Core.Math;

namespace EVVONEX.Core
{
    /// <summary>
    /// A seeded, deterministic random sequence (SplitMix64), the same on every machine.
    /// CurrentSeed is the state: a Random made from it continues the same sequence.
    /// </summary>
    public class Random
    {
        ulong mState;

        public Random(long seed)
        {
            mState = (ulong)seed;
        }

        /// <summary>
        /// A sequence seeded from the clock, for client-side choices that need not repeat.
        /// </summary>
        public Random() : this(System.DateTime.UtcNow.Ticks)
        {
        }

        public long CurrentSeed { get { return (long)mState; } }

        ulong Next()
        {
            mState += 0x9E3779B97F4A7C15UL;
            ulong z = mState;
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
            return z ^ (z >> 31);
        }

        /// <summary>An int in [min, max); min when the range is empty.</summary>
        public int Range(int min, int max)
        {
            if (max <= min)
                return min;
            ulong span = (ulong)((long)max - min);
            return (int)(min + (long)(Next() % span));
        }

        /// <summary>A FixedPointNumber in [0, 1), in steps of the fixed-point resolution.</summary>
        public FixedPointNumber NextFPN
        {
            get { return FixedPointNumber.Create((long)(Next() >> 48)) / 65536; }
        }
    }
}
