using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using EVVONEX.Core.Localization;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.UX;
using UnityEngine;

namespace EVVONEX.Core.Loader
{
    /// <summary>
    /// The behaviour the start scene holds: it brings the game up in stages, one a frame (the
    /// strings, the local proto data, the login, the town's session, the UX), logging each
    /// stage's label, and then keeps the town's clock on the real time every frame.
    /// </summary>
    public class RTSLoader : MonoBehaviour
    {
        /// <summary>
        /// The player id of a town made here: no account until the server logs the player in.
        /// </summary>
        private const long cLocalBfid = 0;

        private static RTSLoader sInstance;

        private bool mFinished;

        /// <summary>
        /// Runs the stages again from the start, as after a reset; nothing when no loader runs.
        /// </summary>
        public static void Restart()
        {
            if (sInstance == null)
            {
                return;
            }

            sInstance.StopAllCoroutines();
            sInstance.mFinished = false;
            sInstance.GameAwake();
            sInstance.StartCoroutine(sInstance.Load());
        }

        private void Awake()
        {
            sInstance = this;
            GameAwake();
        }

        private void Start()
        {
            StartCoroutine(Load());
        }

        private void Update()
        {
            if (mFinished && Anvil.Anvil.BuilderSim != null)
            {
                Anvil.Anvil.BuilderSim.Update(DateTime.UtcNow);
            }
        }

        private void OnDestroy()
        {
            if (sInstance == this)
            {
                sInstance = null;
            }
        }

        /// <summary>
        /// The strings the loading screen needs before any data, the player's language and the
        /// client's config.
        /// </summary>
        private void GameAwake()
        {
            BuiltInStrings.Initialize();
            LogStage(BuiltInStrings.Instance.GAMEAWAKE);

            LocalizedString.LocaleCultureInfo = new CultureInfo(LocalizationUtils.LocaleToCultureInfo(Anvil.Anvil.CurrentLocale));

            Dictionary<string, object> config = new Dictionary<string, object>();
            config["bundleVersion"] = typeof(RTSLoader).Assembly.GetName().Version.ToString();
            Anvil.Anvil.CurrentConfig = new Anvil.AnvilConfig(config);
        }

        private IEnumerator Load()
        {
            yield return null;

            LogStage(BuiltInStrings.Instance.LOCALPROTODATA);
            try
            {
                RTSData.Load();
            }
            catch (Exception e)
            {
                Anvil.Anvil.SendClientException(e);
                Debug.LogError(BuiltInStrings.Instance.SESSION_INIT_ERROR.ToString());
                yield break;
            }
            yield return null;

            LogStage(BuiltInStrings.Instance.LOGIN);
            DateTime now = DateTime.UtcNow;
            string sessionId = Guid.NewGuid().ToString("N");
            RTSBuilderSim builderSim = new RTSBuilderSim();
            builderSim.ResetPlayerData(now, now.Ticks, cLocalBfid, sessionId, ProtoMap.HomeworldMap, false);
            yield return null;

            LogStage(BuiltInStrings.Instance.POSTLOGIN);
            builderSim.StartSession(DateTime.UtcNow, sessionId);
            yield return null;

            LogStage(BuiltInStrings.Instance.PRELOADING);
            UxManager uxManager = GetComponent<UxManager>();
            if (uxManager == null)
            {
                uxManager = gameObject.AddComponent<UxManager>();
            }
            Anvil.Anvil.BuilderSim = builderSim;
            Anvil.Anvil.UxManager = uxManager;
            yield return null;

            LogStage(BuiltInStrings.Instance.FINISHED);
            mFinished = true;
        }

        private static void LogStage(LocalizedString stage)
        {
            Debug.Log(BuiltInStrings.Instance.LOADINGBARPREFIX.Format(stage).ToString());
        }
    }
}
