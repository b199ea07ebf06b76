using System.Diagnostics;
using UnityEngine;

namespace EVVONEX.Core
{
    /// <summary>
    /// Begin/end sampling API with a using() helper; samples are no-ops in this build.
    /// </summary>
    public static class BFProfiler
    {
        /// <summary>
        /// Dispose always calls EndSample, so every UseSample must be disposed exactly once to keep
        /// begins and ends paired.
        /// </summary>
        public struct SampleDisposer : System.IDisposable
        {
            public void Dispose()
            {
                EndSample();
            }
        }

        [Conditional("ENABLE_BF_PROFILER")]
        public static void BeginSample(string name)
        {
        }

        /// <summary>
        /// Returns a struct, so a using block adds no heap allocation.
        /// </summary>
        public static SampleDisposer UseSample(string name)
        {
            BeginSample(name);
            return new SampleDisposer();
        }

        [Conditional("ENABLE_BF_PROFILER")]
        public static void EndSample()
        {
        }
    }
}
