// Stands in for the Unity engine: SystemInfo, what the game asks about the device it runs on.
namespace UnityEngine
{
    /// <summary>The device the game runs on: here a desktop machine.</summary>
    public static class SystemInfo
    {
        /// <summary>The device's model name; settable here to run as another device.</summary>
        public static string deviceModel { get; set; } = "PC";
    }
}
