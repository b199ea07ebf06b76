/*
 * Builds the campaign selection dialog. Setup creates one slot per visible campaign, unfinished
 * campaigns first and completed ones after them, with a continue-campaign button in front. It also
 * sets up the PvP panel from quest, trophy and temple-level data. Slot buttons and their campaigns
 * are kept in two parallel lists, so RefreshCampaignButtons can re-run each button's Setup by
 * index on a later focus. Campaigns the sim reports as unlocked are queued and celebrated through
 * a builder command, and OnFocused then scrolls to each one in turn before its unlock animation
 * plays. Battles start inside a loading-screen callback, and the return action reopens this menu
 * and then the world map.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using TMPro;
using EVVONEX.Core;
using EVVONEX.UX.RTS;

public class CampaignMenu : DialogBase
{

	public GameObject CampaignSlotPrefab;
	public GameObject ContinueButtonPrefab;
	public Transform CampaignParent;
	public ScrollRect CampaignScrollRect;

	[Header("PvP")]
	public CampaignButton PvPButton;
    public Image PVPCostResourceImage;
    public TextMeshProUGUI PVPCostText;
    public BFButton PVPButton;
	public GameObject PVPUnlockedPanel;
	public Slider LeaderboardTierSlider;
	public TextMeshProUGUI TrophiesAmount;
	public TextMeshProUGUI PVPTierName;
	public Image PVPTierImage;
	public Image PVPSliderImage;
	public TextMeshProUGUI PVPHintText;

	/// <summary>
	/// Null when Setup receives anything other than a SetupState; OnFocused treats null as
	/// permission to play the unlock scrolls.
	/// </summary>
	public SetupState CampaignMenuState;
    /// <summary>
    /// Set when no unlock quest is configured, when the quest is completed, or while the FTUE is
    /// still running; during the FTUE, OnFindMatchClick starts the tutorial battle instead of PvP.
    /// </summary>
    private bool _pvpUnlocked;
    private EVVONEX.UX.RTS.RTSBuildModeUX mBuildMode = null;

    /// <summary>
    /// Setup clears this, so the first RefreshCampaignButtons call after Setup only arms the flag
    /// and later calls do the rebuild.
    /// </summary>
    private bool doRefresh = false;

    /// <summary>
    /// Holds buttons of campaigns the sim reports as unlocked; OnFocused empties it once their
    /// scroll tweens are scheduled.
    /// </summary>
    List<CampaignButton> _unlockedCampaignButtons;
    /// <summary>
    /// Parallel to _currentCampaign: both lists get an entry in the same step, so index i in one
    /// matches index i in the other.
    /// </summary>
    List<CampaignButton> _campaignButtons;
    private List<ProtoCampaign> _currentCampaign;

    /// <summary>
    /// Lets Show pop the loading screen only on the first Show of this instance.
    /// </summary>
    bool initial = true;

    /// <summary>
    /// Active only while the FTUE is incomplete; HideInFTUE holds the opposite set.
    /// </summary>
    public List<GameObject> ShowInFTUE;
    public List<GameObject> HideInFTUE;

    public override void Setup(object setupData, Action callback)
	{
		mBuildMode = EVVONEX.Anvil.Anvil.ActiveUX as EVVONEX.UX.RTS.RTSBuildModeUX;
		CampaignMenuState = setupData as SetupState;

		var existingCampaigns = RTSData.LoadedData.GetProtoInstances<ProtoCampaign>();
        // Capacities match the campaign count because each campaign passes at most one of the two
        // loops below, since progress below 1.0 and at least 1.0 exclude each other.
        _campaignButtons = new List<CampaignButton>(existingCampaigns.Count);
        _currentCampaign = new List<ProtoCampaign>(existingCampaigns.Count);
        _unlockedCampaignButtons = new List<CampaignButton>(existingCampaigns.Count);

        //do the campaign slots
        bool allMapsUnlockedMode = PlayerPrefs.GetInt("AllMapsUnlockedMode", 0) != 0;

        foreach (GameObject gameObject in ShowInFTUE)
        {            
            gameObject.SetActive(!EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.IsFTUEComplete);
        }

        foreach (GameObject gameObject in HideInFTUE)
        {
            gameObject.SetActive(EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.IsFTUEComplete);
        }

        // Running fade-in value, and each slot adds 0.12 before using it. With the continue button
        // shown, that button takes 0.24, the first campaign 0.36 and the next 0.48; without it,
        // the first campaign gets 0.24.
        float offset = 0.12f;

        //continue campaign button
        SetupContinueCampaign(ref offset);


        // The first pass places campaigns that are not yet complete, so they come before the
        // completed ones added by the second pass.
        for (var i = 0; i < existingCampaigns.Count; ++i) {
			ProtoCampaign campaign = (ProtoCampaign)existingCampaigns[i];
            var campaignConsts = (campaign.UxId.Proto as ProtoCampaignUX);
            bool visCampaign = campaign.visible;

            //if all maps unlocked is active, ignore all other logic
            if (allMapsUnlockedMode)
            {
                // This pref overrides the campaign flag and the god requirement, but the FTUE
                // filter below runs after it and can still hide the campaign.
                visCampaign = true;
            }
            else
            {
                //deal with campaigns having required deities
                if (!string.IsNullOrEmpty(campaign.requiredGod))
                {
                    // A campaign tied to a god is hidden unless the player's current god name
                    // matches it exactly.
                    if (EVVONEX.Anvil.Anvil.BuilderSim.GetCurrentGodName() != campaign.requiredGod)
                    {
                        visCampaign = false;
                    }
                }
            }

           if (!EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.IsFTUEComplete)
            {
                if (!campaignConsts.ftueVisible)
                {
                    visCampaign = false;
                }
            }

            //check if complete the campaign even if not unlocked
            if(visCampaign)
                visCampaign = campaign.GetCompletionProgress(mBuildMode.mBuilderSim) < 1.0;
            
            // A locked campaign still shows unless it is marked HideIfLocked; all-maps mode keeps
            // it visible either way.
            bool isUnlocked = campaign.IsUnlocked(mBuildMode.mBuilderSim);

            if (!isUnlocked && campaign.HideIfLocked && !allMapsUnlockedMode)
            {
                visCampaign = false;
            }

            if (visCampaign)
            {
                // Slots are parented in creation order, so the order of the two passes decides
                // their order under CampaignParent.
                GameObject instancePrefab = GameObject.Instantiate(CampaignSlotPrefab);
                instancePrefab.transform.SetParent(CampaignParent);

                var campaignButton = instancePrefab.GetComponent<CampaignButton>();
                if (campaignButton != null)
                {                    
                    campaignButton.Setup(campaign, offset += 0.12f);
                    campaignButton.name = string.Format("CampaignSlot_{0}", campaign.Name);

                    _campaignButtons.Add(campaignButton);
                    _currentCampaign.Add(campaign);
                }

                // Queued for the OnFocused scroll; the celebration command is sent only when
                // CanExecute accepts it for the current sim.
                if (mBuildMode.mBuilderSim.IsUnlockedCampaign(campaign))
                {
                    _unlockedCampaignButtons.Add(campaignButton);

                    var cmd = new UpdateCampaignCelebrationCommand(campaign.Id, (int)ProtoCampaign.Celebration.NewlyCompleted);
                    if (cmd.CanExecute(EVVONEX.Anvil.Anvil.BuilderSim))
                    {
                        EVVONEX.Anvil.Anvil.UxManager.ProcessBuilderCommand(cmd);
                    }

					
                }
            }
        }

        //need to do a second loop to put all the completed campaigns at the end
        for (var i = 0; i < existingCampaigns.Count; ++i) {
			// The second pass repeats the same filters but keeps only campaigns whose completion
			// progress is at least 1.0, and it does not apply the HideIfLocked check.
			ProtoCampaign campaign = (ProtoCampaign)existingCampaigns[i];
            var campaignConsts = (campaign.UxId.Proto as ProtoCampaignUX);
            bool visCampaign = campaign.visible;

            //if all maps unlocked is active, ignore all other logic
            if (allMapsUnlockedMode)
            {
                visCampaign = true;
            }
            else
            {
                //deal with campaigns having required deities
                if (!string.IsNullOrEmpty(campaign.requiredGod))
                {
                    if (EVVONEX.Anvil.Anvil.BuilderSim.GetCurrentGodName() != campaign.requiredGod)
                    {
                        visCampaign = false;
                    }
                }
            }


            if (!EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.IsFTUEComplete)
            {
                if (!campaignConsts.ftueVisible)
                {
                    visCampaign = false;
                }
            }

            //check if complete the campaign even if not unlocked
            if (visCampaign)
                visCampaign = campaign.GetCompletionProgress(mBuildMode.mBuilderSim) >= 1.0;

            if (visCampaign)
            {
                GameObject instancePrefab = GameObject.Instantiate(CampaignSlotPrefab);
                instancePrefab.transform.SetParent(CampaignParent);

                var campaignButton = instancePrefab.GetComponent<CampaignButton>();
                if (campaignButton != null)
                {
                    campaignButton.Setup(campaign, offset += 0.12f);
                    campaignButton.name = string.Format("CampaignSlot_{0}", campaign.Name);

                    _campaignButtons.Add(campaignButton);
                    _currentCampaign.Add(campaign);
                }

                if (EVVONEX.Anvil.Anvil.BuilderSim.IsUnlockedCampaign(campaign))
                {
                    _unlockedCampaignButtons.Add(campaignButton);

                    var cmd = new UpdateCampaignCelebrationCommand(campaign.Id, (int)ProtoCampaign.Celebration.NewlyCompleted);
                    if (cmd.CanExecute(EVVONEX.Anvil.Anvil.BuilderSim))
                    {
                        EVVONEX.Anvil.Anvil.UxManager.ProcessBuilderCommand(cmd);
                    }
                }
            }
        }

        //pvp unlock
        var sim = EVVONEX.Anvil.Anvil.BuilderSim;
        // A missing quest reference counts as unlocked, so the locked branch below only runs with
        // a quest whose description it can read.
        ProtoQuest pvpUnlockProtoQuest = RTSData.ProtoGlobals.PvpUnlockQuestId.Proto as ProtoQuest;

        if (pvpUnlockProtoQuest == null || sim.QuestManager.IsQuestCompleted(pvpUnlockProtoQuest.Id) || !sim.QuestManager.IsFTUEComplete)
        {
            _pvpUnlocked = true;            
        }

      	if (!_pvpUnlocked) {
	        PvPButton.lockedStuff.gameObject.SetActive (true);
	        PvPButton.lockedStuff.transform.GetChild (0).gameObject.AddTooltip (RTSData.LocString("Locked!"), RTSData.LocStringFormat("unlock_pvp", pvpUnlockProtoQuest.QuestDetails.Description));
            PVPCostText.gameObject.SetActive(false);
            PVPButton.interactable = false;
            PvPButton.ProgressLabel.SetText(RTSData.LocStringFormat("unlock_pvp", pvpUnlockProtoQuest.QuestDetails.Description));
        } else {
			// The tier icon is used for both the badge and the slider image.
			ProtoLeaderboardTier tier = EVVONEX.Anvil.Anvil.BuilderSim.GetProtoLeaderboardTier();
			PVPUnlockedPanel.SetGameObjectActive(true);
			PVPTierImage.SetSprite (UIManager.GetUISpriteByName (tier.Icon));
			PVPSliderImage.SetSprite (UIManager.GetUISpriteByName (tier.Icon));
			PVPTierName.SetText(tier.FriendlyName);


            var trophies = EVVONEX.Anvil.Anvil.BuilderSim.GetResourceAmount(RTSResource.trophies);
            // Zero trophies show a dash instead of 0.
            if (trophies.IsZero)
			    TrophiesAmount.SetText("-");
            else
                TrophiesAmount.SetText(trophies.ToString());
            // Trophies are truncated to int for the tier lookups; the count then lies between the
            // current tier's minimum and the next tier's minimum.
            var currentTier = ProtoLeaderboardTier.GetTierForTrophies((int)trophies);
            var nextTier = ProtoLeaderboardTier.ReturnNextTierForTrophies((int)trophies); 
            // At the top tier there is no next tier, and the slider keeps its previous value.
            if (nextTier != null)
            {
                var trophyRange = (nextTier.TrophyMin - currentTier.TrophyMin);
                // The division is done in floating point, so 150 trophies in a 100-to-200
                // range gives 0.5.
                var percentageTowardsTrophyMax = (float)(trophies - (long)currentTier.TrophyMin) / (float)trophyRange;
                LeaderboardTierSlider.value = percentageTowardsTrophyMax;
            }
		}
        PVPHintText.SetText(RTSData.LocString("pvp_hint_text"));
        
        //pvp cost
        var templeLevelConfig = mBuildMode.mBuilderSim.GetProtoTempleLevel();
        PVPCostResourceImage.sprite = UIManager.GetSpriteForResource(templeLevelConfig.AttackResource);
        PVPCostText.SetText(templeLevelConfig.AttackCost.ToString());
        // White only when PvP is unlocked and the cost is strictly below the amount held: a cost
        // of 100 with 100 held turns the text red.
        PVPCostText.color = _pvpUnlocked && templeLevelConfig.AttackCost < EVVONEX.Anvil.Anvil.BuilderSim.GetResourceAmount(templeLevelConfig.AttackResource) ? Color.white : UIManager.Instance.RedButton;

        PvPButton.FadeIn.Show(false, 0.12f);
        PvPButton.SetLocked(!_pvpUnlocked);

		PvPButton.ProgressLabel.gameObject.SetActive(!_pvpUnlocked);


        // The callback runs before doRefresh is cleared and before the music pause.
        if (callback != null)
			callback ();

        doRefresh = false;

        //stop the main menu music because we'll be coming back or fading out soon
        if (RTSBaseModeUX.CurrentMusicState != MusicState.Odyssey)
        {
            // Pauses over 0.5 seconds unless Odyssey music is the current state; Update later
            // starts Odyssey once.
            RTSBaseModeUX.PauseMusic(0.5f);
        }
    }   

    /// <summary>
    /// Activates the shared ContinueButtonPrefab object itself, not a copy, for the sim's
    /// ContinuePVEMap. It advances offset by 0.12 only when that button is actually set up.
    /// </summary>
    void SetupContinueCampaign(ref float offset)
    {
        //first check we've completed the FTUE
        if(!EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.IsFTUEComplete)
        {
            // Nothing is shown during the FTUE, so offset stays unchanged.
            return;
        }

        //find the highest unlocked level
        ProtoMap currMap = EVVONEX.Anvil.Anvil.BuilderSim.ContinuePVEMap;

        if (currMap != null)
        {
            // Reparented under CampaignParent before the campaign slots are instantiated in Setup,
            // so it sits ahead of them.
            ContinueButtonPrefab.SetGameObjectActive(true);
            ContinueButtonPrefab.transform.SetParent(CampaignParent);

            var continueButton = ContinueButtonPrefab.GetComponent<ContinueCampaignButton>();
            if (continueButton != null)
            {
                continueButton.Setup(new ContinueCampaignButton.SetupState{protoMap = currMap}, offset += 0.12f, 
                    delegate
                    {
                        //we can't use the transitionstarted from campaignmenu as we're already in it so this will do      
                        UIManager.Instance.StartTransitionMetric("Battle Selection", "Scout");

                        // Runs when the continue button is clicked, after the transition metric is
                        // started.
                        ContinuePVEBattle(currMap);
                    });


                continueButton.name = string.Format("ContinueButton_{0}", currMap.GetCampaign().Name);
            }
        }
    }

    /// <summary>
    /// Starts a PvE battle for the map behind a loading screen, and first installs a ReturnAction
    /// that reopens this menu and then the map's campaign on the world map.
    /// </summary>
    void ContinuePVEBattle(ProtoMap map)
    {
        
        //starting game so click here to exit back to this page rather than the map page
        EVVONEX.Anvil.Anvil.UxManager.ReturnAction = delegate
        {
            // Measures the time from the return until each dialog finishes pushing; it is
            // restarted after the first metric, so the second figure covers only the world map
            // push.
            Stopwatch stopwatchPVE = Stopwatch.StartNew();
            UIManager.Instance.DialogNameToPopLoadScreen = "WorldMapDialog";

            // Pushed with DontShowUnlocks set, and the flag is cleared after the world map is
            // pushed, so an OnFocused before that point skips the unlock scroll and later ones run
            // it.
            UIManager.Instance.PushDialog<CampaignMenu>(new SetupState { DontShowUnlocks = true }, delegate (CampaignMenu dialog)
            {
                EVVONEX.Anvil.Anvil.Session.ClientMetrics.LogMetric(TimedMetricTracker.LogLevels.Minimal, "LeaveBattle", stopwatchPVE.ElapsedMilliseconds, "CampaignMenu");
                stopwatchPVE.Reset();
                stopwatchPVE.Start();

                UIManager.Instance.PushDialog<WorldMapDialog>(map.CampaignId.Proto as ProtoCampaign, delegate (WorldMapDialog m)
                {
                    EVVONEX.Anvil.Anvil.Session.ClientMetrics.LogMetric(TimedMetricTracker.LogLevels.Minimal, "LeaveBattle", stopwatchPVE.ElapsedMilliseconds, "WorldMapDialog");
                });

                dialog.CampaignMenuState.DontShowUnlocks = false;

            });
        };

        UIManager.Instance.PushLoadScreenWithCallback(delegate
        {
            var sim = EVVONEX.Anvil.Anvil.BuilderSim;
            UIManager.Instance.PopDialog<BuilderOverlay>();

            //grab the level
            int level = 0;
            // Level stays 0 when the map has no progress entry.
            sim.MapProgress.TryGetValue(map.Id, out level);

            // The opponent base is generated from the map data with two fresh random sources.
            var opponent = OpponentBuilderData.CreateFromSim(RTSBuilderSim.CreateBuilderFromMap(map, new EVVONEX.Core.Random(), new EVVONEX.Core.Random()));
            var battle = GeneratedBattle.CreatePve(sim, opponent, EVVONEX.Anvil.Anvil.BuilderSim.Army, sim.QuestManager.IsFTUEComplete, level, true);

            // With the SkipScouting pref on and a player BFID of -1, the battle starts through a
            // command, and the generated battle is not used.
            if (PlayerPrefs.GetInt("SkipScouting", 0) != 0 && EVVONEX.Anvil.Anvil.BuilderSim.Player.BFID == -1)
            {
                EVVONEX.Anvil.Anvil.UxManager.StartBattleCommand(new StartPveBattleCommand(map, null), null);
            }
            else
            {
                EVVONEX.Anvil.Anvil.UxManager.StartBattle(battle);
            }

        }, RTSData.LocString("Loading Battle"), 0.5f);            
    }

    /// <summary>
    /// Re-runs Setup on the existing slot buttons instead of creating new ones, with the same
    /// offset sequence as Setup. Only the visible flag, the FTUE rule and the god rule are checked
    /// here; completion, HideIfLocked and all-maps mode are not.
    /// </summary>
    void RefreshCampaignButtons()
    {
        // The first call after Setup only arms the flag, since Setup has just built the buttons.
        if (doRefresh)
        {

            // Guards against a call before Setup has created the lists.
            if (_campaignButtons == null) { return; }                   

            //do the campaign slots            
            float offset = 0.12f;



            //continue campaign button
            SetupContinueCampaign(ref offset);



            for (var i = 0; i < _currentCampaign.Count; ++i)
            {
                ProtoCampaign campaign = _currentCampaign[i];
                var campaignConsts = (campaign.UxId.Proto as ProtoCampaignUX);
                bool visCampaign = campaign.visible;

                //ignore campaigns we arent meant to see in FTUE
                if (!EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.IsFTUEComplete)
                {
                    if (!campaignConsts.ftueVisible)
                    {
                        visCampaign = false;
                    }
                }

                //deal with campaigns having required deities
                if (!string.IsNullOrEmpty(campaign.requiredGod))
                {
                    if (EVVONEX.Anvil.Anvil.BuilderSim.GetCurrentGodName() != campaign.requiredGod)
                    {
                        visCampaign = false;
                    }
                }

                if (visCampaign)
                {
                    // Same index as _currentCampaign, since both lists were filled together.
                    var campaignButton = _campaignButtons[i];
                    if (campaignButton != null)
                    {
                        campaignButton.Setup(campaign, offset += 0.12f);
                        campaignButton.name = string.Format("CampaignSlot_{0}", campaign.Name);
                    }

                    if (EVVONEX.Anvil.Anvil.BuilderSim.IsUnlockedCampaign(campaign))
                    {
                        // Buttons are appended again on every refresh where the campaign is
                        // unlocked; OnFocused clears the list after scheduling the scrolls.
                        _unlockedCampaignButtons.Add(campaignButton);

                        var cmd = new UpdateCampaignCelebrationCommand(campaign.Id, (int)ProtoCampaign.Celebration.NewlyCompleted);
                        if (cmd.CanExecute(EVVONEX.Anvil.Anvil.BuilderSim))
                        {
                            EVVONEX.Anvil.Anvil.UxManager.ProcessBuilderCommand(cmd);
                        }                       
                    }
                }
            }
        }
        else
        {
            doRefresh = true;
        }
    }	


    /// <summary>
    /// Refreshes the slots, then schedules a scroll for each queued unlocked campaign unless the
    /// setup state suppresses it. When suppressed, the queue is kept for a later focus.
    /// </summary>
    public override void OnFocused()
	{
		base.OnFocused();

        RefreshCampaignButtons();

        if (_unlockedCampaignButtons.Count > 0)
        {

			if (CampaignMenuState == null || (!CampaignMenuState.DontShowUnlocks)) {

				for (int i = 0; i < _unlockedCampaignButtons.Count; i++) {
					ScrollToUnlockedCampaign (_unlockedCampaignButtons [i], i);
				}
				_unlockedCampaignButtons.Clear ();
			}
        }
	}

    /// <summary>
    /// Tweens the horizontal scroll position to the value that brings the button into view, over 1
    /// second, starting index seconds later: the second unlock starts at 1 s and the third at 2 s.
    /// The start value is read when the tween is created, so every tween from one OnFocused pass
    /// starts from the position the scroll had then.
    /// </summary>
    void ScrollToUnlockedCampaign(CampaignButton unlockedCampaign, int index)
    {
        //LeanTween.value doesn't have anywhere near the flexibility I'd like            
        LeanTween.value(
                CampaignScrollRect.gameObject,
                CampaignScrollRect.horizontalNormalizedPosition,
                CampaignScrollRect.GetTargetNormalizedPosition(unlockedCampaign.GetComponent<RectTransform>()).x,
                1.0f).setDelay(index *1.0f)
            .setEase(LeanTweenType.easeInOutCirc)
            .setOnUpdate(delegate(float normalized)
            {
                CampaignScrollRect.horizontalNormalizedPosition = normalized;
            })
        .setOnComplete(delegate
        {
            // The unlock animation plays only after the scroll has reached the button.
            unlockedCampaign.AnimateUnlock();
        });
    }

    /// <summary>
    /// After the FTUE, this runs the multiplayer tutorial once, then starts PvP behind a loading
    /// screen. During the FTUE, it starts the tutorial battle instead.
    /// </summary>
    public void OnFindMatchClick(bool WarningCheck = true)
    {
        if (EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.IsFTUEComplete)
        {
            if (!EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.HasDoneMultiplayerJitt)
            {
                // The first find-match after the FTUE runs the multiplayer tutorial and returns,
                // even when the command cannot execute.
                var runMultiJitt = new RunMultiplayerJittCommand();
                if (runMultiJitt.CanExecute(EVVONEX.Anvil.Anvil.BuilderSim))
                {
                    EVVONEX.Anvil.Anvil.UxManager.ProcessBuilderCommand(runMultiJitt);
                }

                return;
            }


            if (!_pvpUnlocked)
            {
                return;
            }

            // No battle starts without a session id.
            if (string.IsNullOrEmpty(EVVONEX.Anvil.Anvil.Session.SessionID))
            {
                return;
            }


            //we can't use the transitionstarted from campaignmenu as we're already in it so this will do 
            UIManager.Instance.StartTransitionMetric("Battle Selection", "Scout");
           

            UIManager.Instance.PushLoadScreenWithCallback(delegate
            {
                // A new opponent is fetched when none is cached or the cache has expired. With a
                // refresh time of 100 and a BattleRefreshTime of 30, a Now of 131 fetches again,
                // while 130 reuses the cached node.
                if (EVVONEX.Anvil.Anvil.BuilderSim.PopulatedPVPNode == null || 
                    (EVVONEX.Anvil.Anvil.BuilderSim.AutomaticPVPRefreshTime + RTSData.ProtoGlobals.BattleRefreshTime < EVVONEX.Anvil.Anvil.BuilderSim.Now))
                    
                {

                    EVVONEX.Anvil.Anvil.UxManager.GetPvpOpponent();

                }
                else
                {
                    var sim = EVVONEX.Anvil.Anvil.BuilderSim;
                    UIManager.Instance.PopDialog<BuilderOverlay>();
                    var node = sim.PopulatedPVPNode;
                    var opponent = new OpponentBuilderData(node.BuilderData);
                    // PvP uses a clone of the army, at level 0.
                    var battle = GeneratedBattle.CreatePvp(mBuildMode.mBuilderSim, node, opponent, EVVONEX.Anvil.Anvil.BuilderSim.Army.Clone(), 0, true, false);
                    EVVONEX.Anvil.Anvil.UxManager.StartBattle(battle);
                }
                
            }, RTSData.LocString("Loading Battle"), 0.5f);

        }
        else
        {
            // During the FTUE, the tutorial battle map starts directly, with no loading screen and
            // at level 0.
            var sim = EVVONEX.Anvil.Anvil.BuilderSim;
            UIManager.Instance.PopDialog<BuilderOverlay>();

            ProtoMap map = RTSData.LoadedData.GetProtoObject<ProtoMap>(sim.QuestManager.FTUEBattleMap);
            var opponent = OpponentBuilderData.CreateFromSim(RTSBuilderSim.CreateBuilderFromMap(map, new EVVONEX.Core.Random(), new EVVONEX.Core.Random()));
            var battle = GeneratedBattle.CreatePve(sim, opponent, sim.Army, sim.QuestManager.IsFTUEComplete, 0, true);

            EVVONEX.Anvil.Anvil.UxManager.StartBattle(battle);
        }
    }

    /// <summary>
    /// Closes the loading screen over 0.5 seconds, then shows a check-only error box.
    /// </summary>
    private void OnGetPVPOpponentFailure(EVVONEX.Session.Error error)
    {
        UIManager.Instance.PopLoadScreen(0.5f);
        UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString( "failed_finding_opponent"), RTSData.LocString( "couldn't_find_valid_opponent"));
    }


    public override void Show()
    {
        base.Show();

        if (initial)
        {
            UIManager.Instance.PopLoadScreen(0.5f);
            initial = false;
        }

        RTSBaseModeUX.UseRoomAmbientSounds = true;
        // The ambient loop is started only when no sound handle is stored.
        if (RTSBaseModeUX.mRoomAmbientSound == null)
        {
            RTSBaseModeUX.mRoomAmbientSound = BFAudioManager.PlaySound("ambient_loop_odyssey");
        }
    }

    /// <summary>
    /// Requires Setup to have run, since it walks _campaignButtons.
    /// </summary>
    public override void Hide()
	{        
        //just in case
        foreach(CampaignButton button in _campaignButtons)
        {
            button.Hide();
        }
		base.Hide ();
	}

    public override void OnExitButtonClicked()
    {
        UIManager.Instance.PopDialog(this);

        // Turns room ambience off and switches to Builder music after popping the dialog.
        RTSBaseModeUX.UseRoomAmbientSounds = false;
        RTSBaseModeUX.StartMusic(MusicState.Builder, false);
    }

    /// <summary>
    /// Countdown before Update starts the Odyssey music; it is clamped to 0 so the equality check
    /// below can fire.
    /// </summary>
    float mMusicDelayTime = 0.0f;
    protected override void Update()
    {
        base.Update();

        if (mMusicDelayTime > 0.0f)
        {
            mMusicDelayTime -= Time.deltaTime;
            if (mMusicDelayTime < 0.0f)
            {
                mMusicDelayTime = 0.0f;
            }
        }
        // Runs once per instance, and restarts music only when nothing is playing or the state is
        // not Odyssey.
        if (mPlayedMusic == false && mMusicDelayTime == 0.0f)
        {
            mPlayedMusic = true;
            if (RTSBaseModeUX.IsMusicPlaying() == false || RTSBaseModeUX.CurrentMusicState != MusicState.Odyssey)
            {
                RTSBaseModeUX.StartMusic(MusicState.Odyssey);
            }
        }


    }

    /// <summary>
    /// Set by the first Update whose delay has run out.
    /// </summary>
    bool mPlayedMusic = false;

    /// <summary>
    /// Passed to Setup; DontShowUnlocks suppresses the unlock scroll in OnFocused.
    /// </summary>
    public class SetupState
	{
		public bool DontShowUnlocks;
	}

}
