using System;
using System.Globalization;
using EVVONEX.Core.Loader;
using EVVONEX.Core.Localization;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.UX;
using UnityEngine;

namespace EVVONEX.Anvil
{
    /// <summary>
    /// The client's facade: the running town and battle, the UX driver that sends their commands,
    /// the client's config and language, and the client-exception reports. The loader fills it.
    /// </summary>
    public static partial class Anvil
    {
        /// <summary>
        /// PlayerPrefs key of the chosen language (its two-letter prefix).
        /// </summary>
        private const string cLocaleKey = "Locale";

        private static float sBaseTimeScale = 1.0f;

        /// <summary>
        /// The player's town, set by the loader once the session has started.
        /// </summary>
        public static RTSBuilderSim BuilderSim { get; set; }

        /// <summary>
        /// The battle being fought or replayed, null in the town.
        /// </summary>
        public static RTSBattleSim BattleSim { get; set; }

        /// <summary>
        /// The driver through which the screens send their commands.
        /// </summary>
        public static UxManager UxManager { get; set; }

        /// <summary>
        /// The client's settings (the "bundleVersion" shown on the title and in the settings).
        /// </summary>
        public static AnvilConfig CurrentConfig { get; set; }

        /// <summary>
        /// Game speed that the battle speed buttons choose; the engine's time scale follows it.
        /// </summary>
        public static float BaseTimeScale
        {
            get { return sBaseTimeScale; }
            set
            {
                sBaseTimeScale = value;
                Time.timeScale = value;
            }
        }

        /// <summary>
        /// The language chosen in the language dialog, else the system's (English when unknown).
        /// </summary>
        public static BFLocale CurrentLocale
        {
            get
            {
                string prefix = PlayerPrefs.GetString(cLocaleKey, CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
                return LocalizationUtils.PrefixToLocale(prefix);
            }
        }

        /// <summary>
        /// Keeps the language for the next start and restarts the game in it.
        /// </summary>
        public static void SwitchLanguage(BFLocale locale)
        {
            if (locale == CurrentLocale)
            {
                return;
            }

            PlayerPrefs.SetString(cLocaleKey, LocalizationUtils.LocaleToPrefix(locale));
            PlayerPrefs.Save();
            Reset(BuiltInStrings.Instance.ERROR, BuiltInStrings.Instance.RESTART_LANGUAGUE_CHANGED);
        }

        /// <summary>
        /// Tells the player why (title and message, to the log here) and restarts the game: the
        /// town, battle and UX are dropped and the loader runs its stages again. ignoreQueue and
        /// performSyncSave concern the server's request queue and save, which belong to the
        /// session: with no session joined there is neither to wait for.
        /// </summary>
        public static void Reset(LocalizedString title, LocalizedString message, bool ignoreQueue = false, bool performSyncSave = false)
        {
            Debug.LogWarning(string.Format("{0}: {1}", title, message));

            BuilderSim = null;
            BattleSim = null;
            UxManager = null;
            BaseTimeScale = 1.0f;
            RTSLoader.Restart();
        }

        /// <summary>
        /// Reports an exception the client caught.
        /// </summary>
        public static void SendClientException(Exception exception)
        {
            Debug.LogException(exception);
        }

        /// <summary>
        /// Reports a fault the player is not told about.
        /// </summary>
        public static void SendSilentClientException(string message)
        {
            Debug.LogWarning("Client exception: " + message);
        }
    }
}
