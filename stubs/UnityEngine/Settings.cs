// Stands in for the Unity engine: PlayerPrefs, Screen, Input and Resources (placeholder prefabs from
// the Resources folder beside the program).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Saved settings, kept in memory: read at the start from the file Save writes in
    /// Application.persistentDataPath, so that they last from one run to the next as on a device.
    /// </summary>
    public static class PlayerPrefs
    {
        const string cFileName = "playerprefs.txt";

        static readonly Dictionary<string, object> sValues = new Dictionary<string, object>();

        static PlayerPrefs()
        {
            string file = Path.Combine(Application.persistentDataPath, cFileName);
            if (!File.Exists(file))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(file))
            {
                int equals = line.IndexOf('=');
                string key = line.Substring(0, equals);
                string value = Uri.UnescapeDataString(line.Substring(equals + 2));
                switch (line[equals + 1])
                {
                    case 'i': sValues[key] = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case 'f': sValues[key] = float.Parse(value, CultureInfo.InvariantCulture); break;
                    default: sValues[key] = value; break;
                }
            }
        }

        public static void SetInt(string key, int value)
        {
            sValues[key] = value;
        }

        public static void SetFloat(string key, float value)
        {
            sValues[key] = value;
        }

        public static void SetString(string key, string value)
        {
            sValues[key] = value;
        }

        public static int GetInt(string key, int defaultValue)
        {
            object v;
            return sValues.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
        }

        public static string GetString(string key, string defaultValue)
        {
            object v;
            return sValues.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
        }

        public static void DeleteAll()
        {
            sValues.Clear();
        }

        /// <summary>
        /// Writes the settings as "key=" lines, each value after its type (i, f or s), escaped, to
        /// the file read at the next start.
        /// </summary>
        public static void Save()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in sValues)
            {
                char type = pair.Value is int ? 'i' : pair.Value is float ? 'f' : 's';
                sb.Append(pair.Key).Append('=').Append(type).Append(Uri.EscapeDataString(Convert.ToString(pair.Value, CultureInfo.InvariantCulture))).Append('\n');
            }
            string dir = Application.persistentDataPath;
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, cFileName), sb.ToString());
        }
    }

    /// <summary>The screen: a fixed 1920x1080 window.</summary>
    public static class Screen
    {
        public static int width { get; set; } = 1920;

        public static int height { get; set; } = 1080;

        /// <summary>The part not covered by notches or rounded corners: all of this screen.</summary>
        public static Rect safeArea
        {
            get { return new Rect(0f, 0f, width, height); }
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52,
        Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Delete = 127,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        Mouse0 = 323,
        Mouse1 = 324
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    /// <summary>One finger on the screen.</summary>
    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>Keyboard, mouse and touch: nothing pressed unless a test or host sets it.</summary>
    public static class Input
    {
        static readonly List<Touch> sTouches = new List<Touch>();

        public static Vector3 mousePosition { get; set; }

        public static bool touchSupported
        {
            get { return false; }
        }

        public static int touchCount
        {
            get { return sTouches.Count; }
        }

        public static Touch[] touches
        {
            get { return sTouches.ToArray(); }
        }

        public static Touch GetTouch(int index)
        {
            return sTouches[index];
        }

        public static bool GetKey(KeyCode key)
        {
            return false;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return false;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return false;
        }

        internal static void ResetInput()
        {
            sTouches.Clear();
            mousePosition = Vector3.zero;
        }
    }

    /// <summary>
    /// Assets loaded by path from the Resources folder in the program's base directory. Only prefabs
    /// ship there, as blank placeholder files Resources/&lt;path&gt;.prefab: each loads as a GameObject with
    /// only its Transform, named after the path's last part, made once per path and kept. Anything
    /// else returns null, as Unity does for a missing asset.
    /// </summary>
    public static class Resources
    {
        static readonly Dictionary<string, GameObject> sPrefabs = new Dictionary<string, GameObject>();

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path) || (systemTypeInstance != typeof(GameObject) && systemTypeInstance != typeof(Object)))
            {
                return null;
            }
            GameObject prefab;
            if (!sPrefabs.TryGetValue(path, out prefab))
            {
                if (!File.Exists(Path.Combine(AppContext.BaseDirectory, "Resources", path + ".prefab")))
                {
                    return null;
                }
                prefab = GameObject.CreateAsset(path.Substring(path.LastIndexOf('/') + 1));
                sPrefabs[path] = prefab;
            }
            return prefab;
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }
    }
}
