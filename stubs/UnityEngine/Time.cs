// Stands in for the Unity engine: Time, Debug and Application.
using System;

namespace UnityEngine
{
    /// <summary>Frame time, advanced by EngineLoop.Step.</summary>
    public static class Time
    {
        static float sTimeScale = 1f;

        public static float time { get; private set; }

        public static float deltaTime { get; private set; }

        public static float unscaledTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        /// <summary>Seconds since the start, counted in frame time so runs repeat exactly.</summary>
        public static float realtimeSinceStartup
        {
            // Unity reads a real clock here, so its value grows between frames; this stub's value
            // moves only when Advance runs.
            get { return unscaledTime; }
        }

        public static int frameCount { get; private set; }

        public static float timeScale
        {
            get { return sTimeScale; }
            set { sTimeScale = Math.Max(0f, value); }
        }

        internal static void Advance(float seconds)
        {
            frameCount++;
            unscaledDeltaTime = seconds;
            unscaledTime += seconds;
            deltaTime = seconds * sTimeScale;
            time += deltaTime;
        }

        internal static void ResetClock()
        {
            time = 0f;
            deltaTime = 0f;
            unscaledTime = 0f;
            unscaledDeltaTime = 0f;
            frameCount = 0;
            sTimeScale = 1f;
        }
    }

    internal enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    /// <summary>Writes to the console and to EngineLoop.Log.</summary>
    public static class Debug
    {
        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            string line = type == LogType.Log ? text : (type == LogType.Warning ? "Warning: " : "Error: ") + text;
            Console.WriteLine(line);
            EngineLoop.AddLog(line);
        }

        public static void Log(object message)
        {
            Write(LogType.Log, message);
        }

        /// <summary>
        /// The context is ignored here and in the other overloads that take one, while Unity uses
        /// it to point at that object in the editor.
        /// </summary>
        public static void Log(object message, Object context)
        {
            Write(LogType.Log, message);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message);
        }

        public static void LogWarningFormat(Object context, string format, params object[] args)
        {
            Write(LogType.Warning, string.Format(format, args));
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message);
        }

        public static void LogError(object message, Object context)
        {
            Write(LogType.Error, message);
        }

        public static void LogErrorFormat(Object context, string format, params object[] args)
        {
            Write(LogType.Error, string.Format(format, args));
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception);
        }
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7,
        Danish = 8, Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15,
        Greek = 16, Hebrew = 17, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23,
        Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29, Russian = 30,
        SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36, Turkish = 37,
        Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42, Hungarian = 18
    }

    /// <summary>The running application: a desktop player that is online.</summary>
    public static class Application
    {
        /// <summary>
        /// This is settable and fixed to the local-network value here, while Unity's is read-only
        /// and comes from the device.
        /// </summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static bool isEditor
        {
            get { return false; }
        }

        /// <summary>The program's own data folder, beside it (a device keeps one per installed game).</summary>
        public static string persistentDataPath
        {
            get { return System.IO.Path.Combine(AppContext.BaseDirectory, "PersistentData"); }
        }

        /// <summary>True once Quit was called; the host ends its loop on it.</summary>
        public static bool quitRequested { get; private set; }

        /// <summary>
        /// This only sets the flag here, while Unity's Quit shuts the player down.
        /// </summary>
        public static void Quit()
        {
            quitRequested = true;
        }
    }
}
