using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using EVVONEX.Core.Localization;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Server;
using EVVONEX.Session;
using EVVONEX.UX;
using EVVONEX.UX.RTS;
using UnityEngine;

namespace EVVONEX.Core.Loader
{
    /// <summary>
    /// The behaviour the start scene holds: it brings the game up in stages, one a frame (the
    /// strings, the local proto data, the log in to the server and the player's town, the town's
    /// session, the display, the UX), logging each stage's label, and then keeps the town's clock
    /// on the real time and its view (the build mode, made with the screens' manager in the scene)
    /// going every frame.
    /// </summary>
    public class RTSLoader : MonoBehaviour
    {
        private static RTSLoader sInstance;

        private bool mFinished;

        /// <summary>The town's view, made at the last stage.</summary>
        private RTSBuildModeUX mTownView;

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

            RTSBuildModeUX buildMode = Anvil.Anvil.ActiveUX as RTSBuildModeUX;
            if (mFinished && buildMode != null)
            {
                buildMode.Update();
            }
            else if (mFinished && mTownView != null)
            {
                mTownView.HandleRewardSimEvents();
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
            RTSSession session = Anvil.Anvil.Session;
            if (session == null)
            {
                session = new RTSSession();
                Anvil.Anvil.Session = session;
            }

            // A server that can't be reached never answers here: RequestManager retries and then
            // waits for the connection, so the game stays on this stage until the server is up.
            Response login = null;
            session.LogIn(res => login = res);
            while (login == null)
            {
                yield return null;
            }

            if (login.IsError)
            {
                Debug.LogError(BuiltInStrings.Instance.CONNECT_FAILED + " (" + login.ErrorMessage + ")");
                yield break;
            }

            RTSBuilderSim builderSim;
            string savedTown = SavedTown(login);
            if (savedTown != null)
            {
                try
                {
                    builderSim = LoadTown(savedTown);
                }
                catch (Exception e)
                {
                    Anvil.Anvil.SendClientException(e);
                    Debug.LogError(BuiltInStrings.Instance.SESSION_INIT_ERROR.ToString());
                    yield break;
                }
            }
            else
            {
                builderSim = NewTown(session);
            }
            session.Sim = builderSim;
            yield return null;

            LogStage(BuiltInStrings.Instance.POSTLOGIN);
            builderSim.StartSession(session.Now, session.SessionID);
            yield return null;

            LogStage(BuiltInStrings.Instance.PRELOADING);
            SetUpDisplay();
            UxManager uxManager = GetComponent<UxManager>();
            if (uxManager == null)
            {
                uxManager = gameObject.AddComponent<UxManager>();
            }
            Anvil.Anvil.BuilderSim = builderSim;
            Anvil.Anvil.UxManager = uxManager;
            if (UIManager.Instance == null)
            {
                new GameObject("UIManager").AddComponent<UIManager>();
            }
            mTownView = new RTSBuildModeUX(builderSim, new GameObject("BuilderTerrain").AddComponent<BuilderTerrain>());
            mTownView.Show();
            yield return null;

            LogStage(BuiltInStrings.Instance.FINISHED);
            mFinished = true;
        }

        /// <summary>
        /// The data's display settings for this device model as BFCamera's defaults (a model the
        /// data doesn't list keeps them), the lighting manager, and the cameras of the render mode.
        /// </summary>
        private static void SetUpDisplay()
        {
            ProtoDeviceDisplaySettings display;
            if (RTSData.ProtoGlobals.Render.DisplaySettings.TryGetValue(SystemInfo.deviceModel, out display))
            {
                BFCamera.DefaultMaxRenderTargetWidth = display.BFCameraMaxRenderTargetWidth;
                BFCamera.DefaultMaxRenderTargetHeight = display.BFCameraMaxRenderTargetHeight;
                BFCamera.DefaultFrameBufferRenderRatio = display.BFCameraFrameBufferRenderRatio;
                BFCamera.DefaultLightBufferRenderRatio = display.BFCameraLightBufferRenderRatio;
            }

            if (FindObjectOfType<BFLightingManager>() == null)
            {
                new GameObject("Lighting").AddComponent<BFLightingManager>();
            }

            try
            {
                BFRenderMode.Setup();
            }
            catch (ArgumentException e)
            {
                // Instantiate throws for a camera prefab missing from Resources.
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// The town the server kept for the player (base-64), or null for a new player.
        /// </summary>
        private static string SavedTown(Response login)
        {
            object town;
            if (login.JSONObject == null || !login.JSONObject.TryGetValue("town", out town))
            {
                return null;
            }

            string saved = town as string;
            return string.IsNullOrEmpty(saved) ? null : saved;
        }

        /// <summary>
        /// Reads the town as the sim serialized it (RTSBuilderSim.SerializeToBase64).
        /// </summary>
        private static RTSBuilderSim LoadTown(string savedTown)
        {
            RTSBuilderSim town = SimSerializationTypeRegistry.Instance.Base64DecodeAndDeserialize(savedTown, (registry, reader) => registry.Read<RTSSimulation>(reader)) as RTSBuilderSim;
            if (town == null)
            {
                throw new InvalidOperationException("The saved town is not a builder sim.");
            }

            return town;
        }

        /// <summary>
        /// A new player's town from the home map under the server's player id, saved to the
        /// server so that the next log in gets it back.
        /// </summary>
        private static RTSBuilderSim NewTown(RTSSession session)
        {
            DateTime now = session.Now;
            RTSBuilderSim town = new RTSBuilderSim();
            town.ResetPlayerData(now, now.Ticks, session.BFID, session.SessionID, ProtoMap.HomeworldMap, false);
            session.SaveTown(town.SerializeToBase64(), town.GetResourceAmount(RTSResource.trophies).ToInt(), null);
            return town;
        }

        private static void LogStage(LocalizedString stage)
        {
            Debug.Log(BuiltInStrings.Instance.LOADINGBARPREFIX.Format(stage).ToString());
        }
    }
}
