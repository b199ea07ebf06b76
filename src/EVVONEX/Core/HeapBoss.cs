using System;
using System.Diagnostics;
using EVVONEX.Core;


namespace EVVONEX.Core
{
    internal static class HeapBoss
    {


        private const string DLLImportName = "mono";

        private static bool gHeapBossEntryPointsNotFound = false;

        static void heap_boss_handle_custom_event(String text) { }

        static void heap_boss_handle_new_frame() { }



#pragma warning disable 168
        /// <summary>
        /// Sets the flag that stops the Try methods from calling again and logs the exception once
        /// to the Unity console.
        /// </summary>
        private static void HeapBossEntryPointNotFound(Exception ex)
        {
            gHeapBossEntryPointsNotFound = true;
            UnityEngine.Debug.LogException(ex);
        }
#pragma warning restore 168

        /// <summary>
        /// These entry points are stripped unless BF_USE_HEAP_BOSS is defined.
        /// </summary>
        [Conditional("BF_USE_HEAP_BOSS")]
        static void TryLogCustomEvent(String text)
        {
            // Once an entry point failed, later calls are skipped to avoid repeating the exception
            // on every frame.
            if (gHeapBossEntryPointsNotFound)
                return;
            heap_boss_handle_custom_event(text);
        }

        [Conditional("BF_USE_HEAP_BOSS")]
        static void TryLogNewFrame()
        {
            if (gHeapBossEntryPointsNotFound)
                return;
            heap_boss_handle_new_frame();
        }

        /// <summary>
        /// Adds a text entry to the HeapBoss timeline signalling a custom mark was created
        /// </summary>
        [Conditional("BF_USE_HEAP_BOSS")]
        public static void LogCustomEvent(String text)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HeapBossEntryPointNotFound(ex);
            }
        }

        /// <summary>
        /// Adds a timeline entry in the HeapBoss that signals a new frame has been rendered
        /// </summary>
        [Conditional("BF_USE_HEAP_BOSS")]
        public static void LogNewFrame()
        {
            try
            {
            }
            catch (Exception ex)
            {
                HeapBossEntryPointNotFound(ex);
            }
        }

        // experimental hack
        [Conditional("BF_USE_HEAP_BOSS")]
        public static void GarbageCollectForMainMenuShown()
        {
            // Forces a full collection; only compiled in when BF_USE_HEAP_BOSS is defined.
            System.GC.Collect();
        }

    } // static class HeapBoss
}
