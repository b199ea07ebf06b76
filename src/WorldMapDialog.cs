/*
 * Shows one campaign's world map as pips placed on a foreground image, lines joining them, and a
 * scroll view that follows the selected pip. Setup or SetupFromData binds the builder sim and
 * campaign first; Show then loads the art, finds the current map as the first one with progress 0,
 * builds pips and lines, and opens that pip. Pip callbacks lead to OnMapPipClicked, which starts a
 * PvE battle behind a load screen and sets a return action that reopens the campaign menu and this
 * dialog, or to OnInstaClearClicked, which runs a debug win and rebuilds the pips. Update starts
 * the Odyssey music once its delay reaches zero.
 */
using EVVONEX.Anvil;
using EVVONEX.Core;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.UX.RTS;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// World Map
/// </summary>
public class WorldMapDialog : DialogBaseWithListener
{
    public Image MapBgImage;
    public Image MapFgImage;
    private RTSBuildModeUX mBuildMode;
    public TextMeshProUGUI CampaignName;
    public GameObject MapPipPrefab;
    public GameObject MapLinePrefab;
    public Transform LineContainer;
    public ScrollRect ScrollView;
    public RectTransform MapFitRectTransform;
    /// <summary>
    /// Set to null when Setup gets no data or SetupFromData gets empty extraData.
    /// </summary>
    private ProtoCampaign _campaign;  // campaign that was passed in 
    private ProtoCampaignUX _campaignUx;
    /// <summary>
    /// The one open pip; UpdateSelectedPip closes it before a different pip becomes current.
    /// </summary>
    private MapPip _currentPip;
    private bool mPlayedMusic;
    /// <summary>
    /// Update counts this down to zero, then starts music once and sets mPlayedMusic.
    /// </summary>
    private float mMusicDelayTime;

    /// <summary>
    /// Holds -1 when no map has progress 0; SetupLines then draws every line.
    /// </summary>
    private int _currentMapProgressIndex;  // index into _campaign maps of the current map
    /// <summary>
    /// Kept in the same order as _campaign.GetMaps(), so entry i is the pip for map i;
    /// RefreshMapPips depends on this.
    /// </summary>
    private List<MapPip> _mapPips;

    /// <summary>
    /// Called by Anvil when dialog is pushed
    /// </summary>
    public override void Setup(object setupData, Action callback)
    {
        // Explicit cast, so it throws InvalidCastException if the active UX is not the builder
        // mode.
        mBuildMode = (RTSBuildModeUX)EVVONEX.Anvil.Anvil.ActiveUX;
        SetSimulation(mBuildMode.mBuilderSim);

        if (setupData != null)
        {
            // actual campaign selected
            _campaign = (ProtoCampaign)setupData;
            // setupData must be a ProtoCampaign, or the cast above throws.
            _campaignUx = (ProtoCampaignUX)_campaign.UxId.Proto;
        }
        else
        {
            _campaign = null;
        }

        // Odyssey music keeps playing; any other music state is paused with 0.5f.
        if (RTSBaseModeUX.CurrentMusicState != MusicState.Odyssey)
        {
            RTSBaseModeUX.PauseMusic(0.5f);
        }

        if (callback != null)
        {
            // The callback runs synchronously once setup is done.
            callback();
        }
    }


    /// <summary>
    /// Manual setup for setup data function with extra data
    /// </summary>
    /// <param name="type"></param>
    /// <param name="extraData"></param>
    /// <param name="callback"></param>
    public override void SetupFromData(string type, string extraData, Action callback)
    {
        mBuildMode = (RTSBuildModeUX)EVVONEX.Anvil.Anvil.ActiveUX;
        SetSimulation(mBuildMode.mBuilderSim);

        if (!string.IsNullOrEmpty(extraData))
        {
            _campaign = RTSData.LoadedData.GetProtoObject<ProtoCampaign>(extraData, false);
            _campaignUx = (ProtoCampaignUX)_campaign.UxId.Proto;
        }
        else
        {
            _campaign = null;
        }

        // Unlike Setup, this pauses music whatever the current music state is.
        RTSBaseModeUX.PauseMusic(0.5f);

        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Called by Anvil when dialog is being removed 
    /// </summary>
    public override void Cleanup()
    {
        base.Cleanup();
        // Clears the builder music suppression flag after the base cleanup has run.
        RTSBuildModeUX.SuppressBuilderMusic = false;
    }

    /// <summary>
    /// Called by Anvil after it has focused the dialog
    /// </summary>
    public override void OnFocused()
    {
        EVVONEX.Anvil.Anvil.ActiveUX.OverlayDialog.gameObject.SetActive(false);

        // The XP command is tried only while this dialog is topmost, and processed only if
        // CanExecute passes against the builder sim.
        if (UIManager.Instance.IsDialogOnTop<WorldMapDialog>())
        {
            EVVONEX.PELMEVEL.RTS.ConsumePlayerXPCommand consumePlayerXPCommand = new EVVONEX.PELMEVEL.RTS.ConsumePlayerXPCommand();

            if (consumePlayerXPCommand.CanExecute(Anvil.BuilderSim))
            {
                EVVONEX.Anvil.Anvil.UxManager.ProcessBuilderCommand(consumePlayerXPCommand, null);
            }
        }
    }

    /// <summary>
    /// Populate world map info
    /// </summary>
    void InitializeWorldMap()
    {
        RTSBaseModeUX.UseRoomAmbientSounds = true;
        // Starts the ambient loop only when none is stored, so repeated Show calls do not start a
        // second loop.
        if (RTSBaseModeUX.mRoomAmbientSound == null)
        {
            RTSBaseModeUX.mRoomAmbientSound = BFAudioManager.PlaySound("ambient_loop_odyssey");
        }
        // Sprite names are MapImage plus a suffix: a MapImage of "isle" loads "isle_bg" and
        // "isle_fg".
        MapBgImage.sprite = UIManager.GetUISpriteByName(_campaignUx.MapImage + "_bg");
        MapFgImage.sprite = UIManager.GetUISpriteByName(_campaignUx.MapImage + "_fg");
        UIHelperExtensions.SetText(CampaignName, _campaignUx.FriendlyName);
    }

    void BackToBuilder()
    {
        UIManager.Instance.PopLoadScreen(0.5f);
    }

    void SetupMapPips()
    {
        // Unity overloads == so a destroyed object compares equal to null; returning here avoids
        // touching a destroyed dialog.
        if (this == null || this.gameObject == null || this.transform == null)
        {
            // We're about to blow up Unity, be sane about it
            return;
        }

        IList<ProtoMap> maps = _campaign.GetMaps();

        int slotCount = 0;
        // The foreground rect scales each map's normalized position into local coordinates.
        Rect fgRect = MapFgImage.GetComponent<RectTransform>().rect;

        // Size our list so that its the exact size of maps list
        _mapPips = new List<MapPip>(maps.Count);
        for (int mapIndex = 0; mapIndex < maps.Count; ++mapIndex)
        {
            ProtoMap map = maps[mapIndex];

            Vector3 worldMapPosition = map.WorldMapPosition.ToVector3();
            float x = worldMapPosition.x * fgRect.width;
            // WorldMapPosition is a fraction of the rect: x 0.25 on an 800-wide rect anchors the
            // pip at 200.
            float y = worldMapPosition.y * fgRect.height;

            // Make map pip
            GameObject mapPipGo = GameObject.Instantiate(MapPipPrefab);
            mapPipGo.name = "MapPip_01_" + map.PipSlot;
            // Parenting to the foreground image makes the anchored position relative to that
            // image.
            mapPipGo.transform.SetParent(MapFgImage.transform);

            mapPipGo.transform.localScale = new Vector3(0.65f, 0.65f, 0.65f);
            mapPipGo.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, y);

            MapPip mapPip = mapPipGo.GetComponent<MapPip>();

            // Setup map pip UX with the trigger type specific to scenario type
            mapPip.SetupForScenario(map, _campaignUx, (_currentMapProgressIndex == mapIndex), OnMapPipClicked, UpdateSelectedPip, OnInstaClearClicked);

            _mapPips.Add(mapPip);
            slotCount++;
        }

        // Lines are built after every pip exists, since each line links pip i to pip i + 1.
        SetupLines();
    }

    private void SetupLines()
    {
        for (int i = 0; i < _mapPips.Count - 1; ++i)
        {
            if (_currentMapProgressIndex != -1 && i >= _currentMapProgressIndex)
            {
                continue;
            }

            GameObject mapLineGo = GameObject.Instantiate(MapLinePrefab);
            mapLineGo.transform.SetParent(LineContainer);

            MapPip mapPip = _mapPips[i + 1];
            // The line runs between the two pips' Dot transforms in the campaign's pip colour.
            mapLineGo.GetComponent<MapLine>().Setup(_mapPips[i].Dot.transform, mapPip.Dot.transform, _campaignUx.PipColor);

            mapLineGo.SetActive(true);
        }
    }

    /// <summary>
    /// Passed to each pip as its selection callback; opening says whether the pip is opening or
    /// closing.
    /// </summary>
    void UpdateSelectedPip(MapPip pip, bool opening)
    {
        // Determine if we have to close the previously opened pip
        if (opening)
        {
            // If we selected a different pip, close the current pip
            if (_currentPip != null && _currentPip != pip)
            {
                _currentPip.Toggle(false);
            }

            // Update current pip
            _currentPip = pip;
        }
        else
        {
            // Close the pip just closed
            if (_currentPip != null)
            {
                _currentPip.Toggle(false);
            }

            // Reset current pip we are closing it
            _currentPip = null;
        }

        // Scroll along with the map clicking within a tiny lead over the scroll view

        if (ScrollView.enabled)
        {
            // Determine the value to scroll to
            float normalizedScrollValue = ScrollView.verticalNormalizedPosition;
            // ScrollRect treats 1 as the top, so a YPercent of 0.3 gives 1 - 0.4 = 0.6, a little
            // above the pip.
            float newScrollValue = 1.0f - (pip.YPercent + 0.1f);

            // Tweens from the current position to the target over 0.4 with easeOutQuart, writing
            // each value back to the scroll rect.
            LeanTween.value(ScrollView.gameObject, (f) => { ScrollView.verticalNormalizedPosition = f; }, normalizedScrollValue, newScrollValue, 0.4f)
                     .setEase(LeanTweenType.easeOutQuart);
        }
    }

    void OnMapPipClicked(MapPip pipClicked)
    {
        // The `AllMapsUnlockedMode` key lets QA & strategy builds open locked maps
        if (PlayerPrefs.GetInt("AllMapsUnlockedMode", 0) == 0 && Anvil.BuilderSim.IsMapLocked(pipClicked.Map))
        {
            ShowTooltip(pipClicked.gameObject, "Mission Locked",
                string.Format("Complete {0} to unlock", pipClicked.Map.RequiredUnlockMap.FriendlyName), false, TextAlignmentOptions.Center, false, null, false);
            BFAudioManager.PlaySound("ui_error");
        }
        else
        {
            BFAudioManager.PlaySound("ui_button_open");
            // Removes any EnemyDetailDialog before the battle load begins.
            UIManager.Instance.PopDialog<EnemyDetailDialog>();

            UIManager.Instance.StartTransitionMetric("Battle Selection", "Scout", null);

            PVEBattle(pipClicked.Map);
        }
    }

    public void OnInstaClearClicked(MapPip pipClicked)
    {
        // Without a builder sim the debug win cannot run, so it asserts and returns.
        var sim = Anvil.BuilderSim;
        if (sim == null)
        {
            BFDebug.Assert("BuilderSim is null when trying to debug unlock map");
            return;
        }

        EVVONEX.PELMEVEL.RTS.DebugInstantWinLocalBattle command = new EVVONEX.PELMEVEL.RTS.DebugInstantWinLocalBattle(pipClicked.Map);
        List<string> errors = new List<string>();
        bool canExecute = command.CanExecute(sim, errors);
        if (canExecute)
        {
            // The command is processed first so the refresh and celebration check below see the
            // cleared map.
            Anvil.UxManager.ProcessBuilderCommand(command, null);
            RefreshMapPips();
            CheckUnlockedCampaignProgress();
        }
        else
        {
            BFAudioManager.PlaySound("ui_error");
        }
    }

    private void RefreshMapPips()
    {
        // Unlock states are updated before the pips are set up again, so each pip reads fresh lock
        // data.
        Anvil.BuilderSim.UpdateUnlockedBattles();
        UpdateCurrentMapIndex();

        // _mapPips must hold at least as many entries as this list, since it is indexed by the
        // same mapIndex.
        List<ProtoMap> maps = _campaign.GetMaps();

        for (int mapIndex = 0; mapIndex < maps.Count; ++mapIndex)
        {
            ProtoMap map = maps[mapIndex];
            _mapPips[mapIndex].SetupForScenario(map, _campaignUx, (_currentMapProgressIndex == mapIndex), OnMapPipClicked, UpdateSelectedPip, OnInstaClearClicked);
        }

        SetupLines();

        if (_currentMapProgressIndex > -1)
        {
            // Opens the current pip again, as Show does.
            _mapPips[_currentMapProgressIndex].Clicked();
        }
    }

    public void OnMapClicked()
    {
        // Closes the open pip, if any, through UpdateSelectedPip with opening false.
        if (_currentPip != null)
        {
            UpdateSelectedPip(_currentPip, false);
        }
    }

    private void PVEBattle(ProtoMap map, bool warningCheck = true)
    {
        // set up return action - go back to Campaign
        // NOTE - do not change "name" (that's what tells Anvil where to go back to)
        EVVONEX.Anvil.Anvil.UxManager.ReturnAction = () =>
        {
            var stopwatchPVE = Stopwatch.StartNew();
            UIManager.Instance.DialogNameToPopLoadScreen = "WorldMapDialog";

            UIManager.Instance.PushDialog<CampaignMenu>(new CampaignMenu.SetupState() { DontShowUnlocks = true }, dialog =>
            {
                EVVONEX.Anvil.Anvil.Session.ClientMetrics.LogMetric(EVVONEX.Core.TimedMetricTracker.LogLevels.Minimal, "LeaveBattle", stopwatchPVE.ElapsedMilliseconds, "CampaignMenu", null, null);
                // Reset then Start restarts the stopwatch, so the second metric times only the
                // WorldMapDialog push.
                stopwatchPVE.Reset();
                stopwatchPVE.Start();
                UIManager.Instance.PushDialog<WorldMapDialog>((EVVONEX.PELMEVEL.RTS.ProtoData.ProtoCampaign)map.CampaignId.Proto, (m) =>
                {
                    EVVONEX.Anvil.Anvil.Session.ClientMetrics.LogMetric(EVVONEX.Core.TimedMetricTracker.LogLevels.Minimal, "LeaveBattle", stopwatchPVE.ElapsedMilliseconds, "WorldMapDialog", null, null);
                });
                // Set back to false inside the CampaignMenu callback, after the world map push has
                // been requested.
                dialog.CampaignMenuState.DontShowUnlocks = false;
            });
        };

        // Runs as the load screen callback, so the overlay pop and battle start happen behind the
        // load screen.
        Action startBattle = () =>
        {
            var sim = Anvil.BuilderSim;
            UIManager.Instance.PopDialog<BuilderOverlay>();

            // Mapflag progression can go up to 3 per map, reg or 2nd to increase the power of the enemy
            int mapProg = 0;
            // TryGetValue sets mapProg to 0 when the map has no progress entry.
            sim.MapProgress.TryGetValue(map.Id, out mapProg);

            // get opponent builder data from map - NOTE - this is necessary for fake enemy data, even if it's not sent to server
            OpponentBuilderData opponentData = OpponentBuilderData.CreateFromSim(RTSBuilderSim.CreateBuilderFromMap(map, new EVVONEX.Core.Random(), new EVVONEX.Core.Random(), false));

            // make a generated battle
            GeneratedBattle battle = GeneratedBattle.CreatePve(sim,
                opponentData,
                Anvil.BuilderSim.Army,
                sim.QuestManager.IsFTUEComplete,
                mapProg,
                true);

            // With SkipScouting set and a BFID of -1, a StartPveBattleCommand starts the battle
            // and the generated battle is not passed on.
            if (PlayerPrefs.GetInt("SkipScouting", 0) != 0
                && Anvil.BuilderSim.Player.BFID == -1)
            {
                StartPveBattleCommand battleCommand = new StartPveBattleCommand(map, null, null);
                Anvil.UxManager.StartBattleCommand(battleCommand, null);
            }
            else
            {
                // send it to UX
                Anvil.UxManager.StartBattle(battle, true, false);
            }
        };

        // Shows a localized "Loading Battle" screen with 0.5f and runs startBattle from it.
        UIManager.Instance.PushLoadScreenWithCallback(startBattle, RTSData.LocString("Loading Battle"), 0.5f);
    }

    /// <summary>
    /// Called by Anvil when user clicks back button (X)
    /// </summary>
    public override void OnExitButtonClicked()
    {
        base.OnExitButtonClicked();
    }

    /// <summary>
    /// Called by Anvil when it is finishing pushing the dialog
    /// </summary>
    public override void Show()
    {
        base.Show();

        InitializeWorldMap();
        // The index must be found before SetupMapPips, which reads it to mark the current pip.
        UpdateCurrentMapIndex();

        SetupMapPips();
        UIManager.Instance.PopLoadScreen(0.5f);
        var transform = (Transform)MapFitRectTransform;
        // Moves MapFitRectTransform to the content's old parent, keeping world positions, then
        // nests the old content under it and makes it the scroll content.
        transform.SetParent(ScrollView.content.transform.parent, true);
        ScrollView.content.transform.SetParent(MapFitRectTransform, true);
        ScrollView.content = MapFitRectTransform;
        // Pins the fitted rect to its parent's bottom edge with no inset while keeping its current
        // height.
        MapFitRectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, MapFitRectTransform.rect.height);

        // Check if we need to scroll at all
        if (MapFitRectTransform.rect.height < ScrollView.GetComponent<RectTransform>().rect.height)
        {
            ScrollView.enabled = false;
        }

        EVVONEX.Anvil.Anvil.ActiveUX.OverlayDialog.gameObject.SetActive(false);

        // Select current pip
        if (_currentMapProgressIndex > -1)
        {
            _mapPips[_currentMapProgressIndex].Clicked();
        }
        
        UIManager.Instance.FinishTransitionMetric("World Map");
    }

    void UpdateCurrentMapIndex()
    {
        // With a null campaign the index is left as it was, 0 on a new dialog.
        if (_campaign != null)
        {
            // Reset to -1 so a campaign with no map at progress 0 yields -1.
            _currentMapProgressIndex = -1;
            IList<ProtoMap> maps = _campaign.GetMaps();
            for (int i = 0; i < maps.Count; ++i)
            {
                ProtoMap map = maps[i];
                int progress = -1;
                // Picks the first map with an entry equal to 0; missing or nonzero entries are
                // skipped, so progress A:2, B:0, C:0 gives index 1.
                if (Anvil.BuilderSim.MapProgress.TryGetValue(map.Id, out progress))
                {
                    if (progress == 0)
                    {
                        _currentMapProgressIndex = i;
                        break;
                    }
                }
            }
        }
    }

    public void QuitToBuilder()
    {
        UIManager.Instance.PushLoadScreenWithCallback(() =>
        {
            ((BuilderOverlay)EVVONEX.Anvil.Anvil.ActiveUX.OverlayDialog).mFirstFocus = true;
            // Pops repeatedly so that every stacked WorldMapDialog is removed, not just the top
            // one.
            while (UIManager.Instance.IsDialogOnStack<WorldMapDialog>())
            {
                UIManager.Instance.PopDialog<WorldMapDialog>();
            }

            BackToBuilder();
            UIManager.Instance.PopDialog<CampaignMenu>();
        }, string.Empty, 0.25f);
        // Builder music is started right after the load screen is requested.
        RTSBaseModeUX.StartMusic(MusicState.Builder, false);
    }

    void CheckUnlockedCampaignProgress()
    {
        // Enumerates a copy of the keys, so changes to CampaignUnlockCelebrationProgress during
        // the loop cannot invalidate the enumerator.
        var unlockCampaignEnumerator = new List<ProtoId>(Anvil.BuilderSim.CampaignUnlockCelebrationProgress.Keys).GetEnumerator();
        while (unlockCampaignEnumerator.MoveNext())
        {
            ProtoId campaignId = unlockCampaignEnumerator.Current;

            // Needs the proto to be a campaign, its requiredGod to match the current god, and its
            // celebration progress to still be 0.
            if (campaignId.Proto as ProtoCampaign != null
                && ((ProtoCampaign)campaignId.Proto).requiredGod == Anvil.BuilderSim.GetCurrentGodName() 
                && Anvil.BuilderSim.CampaignUnlockCelebrationProgress[((ProtoCampaign)campaignId.Proto).Id] == 0)
            {
                // Display Unlock Post Celebration
                UIManager.Instance.PushDialog<CampaignUnlockDialog>(
                    new CampaignUnlockDialog.SetupState() { ProtoCampaign = ((ProtoCampaign)campaignId.Proto) },
                    null);

                // Set Unlock Celebration To Played
                var command = new UpdateCampaignCelebrationCommand(((ProtoCampaign)campaignId.Proto).Id, 1);
                if (command.CanExecute(Anvil.BuilderSim))
                {
                    Anvil.UxManager.ProcessBuilderCommand(command, null);
                }
                // Stops after the first match, so each call shows at most one unlock dialog.
                break;
            }
        }
    }


    protected override void Update()
    {
        base.Update();

        if (mMusicDelayTime > 0)
        {
            // Clamped at 0 so the exact equality check below can fire.
            mMusicDelayTime -= Time.deltaTime;
            if (mMusicDelayTime < 0)
                mMusicDelayTime = 0;
        }
        if (!mPlayedMusic && mMusicDelayTime == 0)
        {
            mPlayedMusic = true;
            // Starts Odyssey music only if nothing is playing or a different music state is
            // active.
            if (!RTSBaseModeUX.IsMusicPlaying() || RTSBaseModeUX.CurrentMusicState != MusicState.Odyssey)
            {
                RTSBaseModeUX.StartMusic(MusicState.Odyssey, false);
            }
        }
    }
}
