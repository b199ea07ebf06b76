using System.Collections.Generic;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using UnityEngine;

namespace EVVONEX.UX.RTS
{
    /// <summary>
    /// The view side of a mode: the terrain it shows, its overlay dialog, the UX object kept for
    /// each sim object, its timers and input, and the music shared by every mode. The owner of a
    /// mode runs it once a frame while it is the active one.
    /// </summary>
    public partial class RTSBaseModeUX
    {
        /// <summary>
        /// A mode tests true while it exists, as the engine's objects do ("if (buildMode)").
        /// </summary>
        public static implicit operator bool(RTSBaseModeUX mode)
        {
            return !ReferenceEquals(mode, null);
        }

        #region Music

        /// <summary>
        /// States that are a short piece played once over the running loop, not a loop of their own.
        /// </summary>
        private static readonly HashSet<MusicState> cStingerStates = new HashSet<MusicState>
        {
            MusicState.BattleStart,
            MusicState.BattleStop,
            MusicState.PostBattleVictoryShort,
            MusicState.PostBattleLossShort,
        };

        private const float cMusicFadeTime = 1.0f;

        private static bool sMusicPaused;
        private static bool sUseRoomAmbientSounds;

        /// <summary>
        /// The loop on the music channel; None when no music runs.
        /// </summary>
        public static MusicState CurrentMusicState { get; private set; }

        /// <summary>
        /// The ambient loop of the room a screen shows (map, chest room); the screens start it.
        /// </summary>
        public static AudioObject mRoomAmbientSound;

        /// <summary>
        /// True while a screen with its own room sound is up: the town's ambient channel is stopped
        /// meanwhile, and turning it off stops the room sound and brings the town's back.
        /// </summary>
        public static bool UseRoomAmbientSounds
        {
            get { return sUseRoomAmbientSounds; }
            set
            {
                if (sUseRoomAmbientSounds == value)
                {
                    return;
                }

                sUseRoomAmbientSounds = value;
                if (value)
                {
                    BFAudioManager.StopSoundOnLoopingChannel(BFAudioManager.LoopingChannels.Ambient1, cMusicFadeTime);
                }
                else
                {
                    BFAudioManager.StopSound(mRoomAmbientSound);
                    mRoomAmbientSound = null;
                    BFAudioManager.SetLoopingChannelToPrevious(BFAudioManager.LoopingChannels.Ambient1, cMusicFadeTime);
                }
            }
        }

        /// <summary>
        /// Starts the music of a state. The running loop is kept when it already is that state,
        /// unless restart is asked; a paused loop of that state resumes where it stopped.
        /// </summary>
        public static void StartMusic(MusicState state, bool restart = false)
        {
            string clipName = GetMusicClipName(state);

            if (cStingerStates.Contains(state))
            {
                BFAudioManager.PlaySound(clipName);
                return;
            }

            if (state == MusicState.None)
            {
                StopMusic(cMusicFadeTime);
                return;
            }

            if (state == CurrentMusicState && !restart)
            {
                if (sMusicPaused)
                {
                    sMusicPaused = false;
                    BFAudioManager.SetLoopingChannelToPrevious(BFAudioManager.LoopingChannels.Music, cMusicFadeTime);
                }
                return;
            }

            if (state == CurrentMusicState && !sMusicPaused)
            {
                // The channel ignores the clip it already plays, so a restart clears it first.
                BFAudioManager.StopSoundOnLoopingChannel(BFAudioManager.LoopingChannels.Music, 0f);
            }

            CurrentMusicState = state;
            sMusicPaused = false;
            BFAudioManager.PlaySoundOnLoopingChannel(BFAudioManager.LoopingChannels.Music, clipName, cMusicFadeTime);
        }

        /// <summary>
        /// Fades the loop out, keeping its state and position so StartMusic of that state resumes it.
        /// </summary>
        public static void PauseMusic(float fadeTime)
        {
            if (CurrentMusicState == MusicState.None || sMusicPaused)
            {
                return;
            }

            sMusicPaused = true;
            BFAudioManager.StopSoundOnLoopingChannel(BFAudioManager.LoopingChannels.Music, fadeTime);
        }

        public static void StopMusic(float fadeTime)
        {
            if (CurrentMusicState != MusicState.None && !sMusicPaused)
            {
                BFAudioManager.StopSoundOnLoopingChannel(BFAudioManager.LoopingChannels.Music, fadeTime);
            }

            CurrentMusicState = MusicState.None;
            sMusicPaused = false;
        }

        public static bool IsMusicPlaying()
        {
            return CurrentMusicState != MusicState.None && !sMusicPaused;
        }

        /// <summary>
        /// The town plays its god's builder music; every other state plays "music_" and its name in
        /// snake case (ActiveBattle: "music_active_battle").
        /// </summary>
        private static string GetMusicClipName(MusicState state)
        {
            if (state == MusicState.Builder && EVVONEX.Anvil.Anvil.BuilderSim != null)
            {
                ProtoGod god = EVVONEX.Anvil.Anvil.BuilderSim.GetCurrentGod();
                if (god != null && !string.IsNullOrEmpty(god.BuilderMusic))
                {
                    return god.BuilderMusic;
                }
            }

            string name = state.ToString();
            System.Text.StringBuilder clip = new System.Text.StringBuilder("music");
            for (int i = 0; i < name.Length; i++)
            {
                if (char.IsUpper(name[i]))
                {
                    clip.Append('_');
                }
                clip.Append(char.ToLowerInvariant(name[i]));
            }
            return clip.ToString();
        }

        #endregion

        #region View

        /// <summary>
        /// Prefab of the floating text the screens push through the fly-off manager.
        /// </summary>
        public GameObject FlyoffPrefab;

        /// <summary>
        /// The simulation this mode shows.
        /// </summary>
        public RTSSimulation mSimulation;

        /// <summary>
        /// Delayed and next-frame calls of this mode's objects and screens, run by the mode each frame.
        /// </summary>
        public readonly UXTimerManager mTimers = new UXTimerManager();

        /// <summary>
        /// The UX object of each sim object shown, by the sim object's instance id.
        /// </summary>
        public readonly Dictionary<int, RTSBaseObjectUX> SimIDToUnityMap = new Dictionary<int, RTSBaseObjectUX>();

        /// <summary>
        /// The loaded FX components of this mode, by their proto.
        /// </summary>
        public readonly Dictionary<ProtoUxComponent, VisualUxComponent> VisualUxComponents = new Dictionary<ProtoUxComponent, VisualUxComponent>();

        /// <summary>
        /// The terrain (grid, cameras, lights) this mode is shown on.
        /// </summary>
        public BuilderTerrain TerrainVisual { get; protected set; }

        /// <summary>
        /// The mode's HUD dialog; it registers itself from its Setup.
        /// </summary>
        public DialogBase OverlayDialog { get; private set; }

        /// <summary>
        /// Where the overlay sends the touches on the world.
        /// </summary>
        public RTSBaseInput InputHandler { get; protected set; }

        public virtual void SetOverlayDialog(DialogBase overlay)
        {
            OverlayDialog = overlay;
        }

        public RTSBaseObjectUX GetUxObjectByInstanceID(int instanceId)
        {
            RTSBaseObjectUX objectUX;
            SimIDToUnityMap.TryGetValue(instanceId, out objectUX);
            return objectUX;
        }

        /// <summary>
        /// The UX object of a building; null when the id is unknown or not a building.
        /// </summary>
        public RTSBaseObjectUX GetBuildingByInstanceID(int instanceId)
        {
            RTSBaseObjectUX objectUX = GetUxObjectByInstanceID(instanceId);
            return (objectUX != null && objectUX.IsBuilding) ? objectUX : null;
        }

        /// <summary>
        /// The first shown object whose proto (or, failing that, game object) has the name the
        /// quest data gives; null when there is none.
        /// </summary>
        public RTSBaseObjectUX FindNamedObjectUX(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            foreach (RTSBaseObjectUX objectUX in SimIDToUnityMap.Values)
            {
                if (objectUX == null)
                {
                    continue;
                }

                RTSSimObject simObject = objectUX.SimObject;
                if (simObject != null && simObject.Proto != null && simObject.Proto.Name == name)
                {
                    return objectUX;
                }
            }

            foreach (RTSBaseObjectUX objectUX in SimIDToUnityMap.Values)
            {
                if (objectUX != null && objectUX.name == name)
                {
                    return objectUX;
                }
            }

            return null;
        }

        /// <summary>
        /// The first shown object whose unit carries the tag (a ProtoUnitTag index).
        /// </summary>
        public RTSBaseObjectUX FindFirstObjectUXByTag(int tag)
        {
            foreach (RTSBaseObjectUX objectUX in SimIDToUnityMap.Values)
            {
                if (objectUX == null)
                {
                    continue;
                }

                RTSSimObject simObject = objectUX.SimObject;
                if (simObject != null && simObject.ProtoUnit != null && simObject.ProtoUnit.Tags[tag])
                {
                    return objectUX;
                }
            }

            return null;
        }

        /// <summary>
        /// Lets each expansion price label of the town's overlay recheck whether it shows.
        /// </summary>
        public void UpdateExpansionIndicators(RTSBuildModeUX buildMode)
        {
            if (buildMode == null || buildMode.BuilderOverlay == null || buildMode.BuilderOverlay.ExpansionIndicators == null)
            {
                return;
            }

            ExpansionCostIndicator[] indicators = buildMode.BuilderOverlay.ExpansionIndicators.GetComponentsInChildren<ExpansionCostIndicator>(true);
            for (int i = 0; i < indicators.Length; i++)
            {
                indicators[i].PublicUpdate(buildMode);
            }
        }

        #endregion
    }
}
