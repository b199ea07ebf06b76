/*
 * Runs the post-battle results screen as a chain of animated steps: victory stars and destruction
 * percent, the chest reward, stolen gold and wood, the XP bar, and the trophy and league bar.
 * After those steps it returns to the city, and from there the player can start another battle,
 * retry or watch a replay. Setup resets the widgets, keeps the BattleCompletedEvent and calls
 * ProgressResults. ProgressResults advances _currentProgress by one and runs the matching step.
 * Each step calls ProgressResults again from a tween, roll or dialog callback. Skip cancels the
 * tween ids kept in _tweenIds and jumps the state forward.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using EVVONEX;
using EVVONEX.Anvil;
using EVVONEX.Core;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.Stats;
using EVVONEX.UX.RTS;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;


/// <summary>
/// Its public fields are scene references set in the editor. The private fields hold per-showing
/// state, some of which Setup resets before each run.
/// </summary>
public class BattleResultsDialog : MonoBehaviour
{
    /// <summary>
    /// Member order is load-bearing. ProgressResults moves forward with += 1, and Skip tests ranges
    /// with &lt; and &lt;=. Inserting or reordering values changes which step runs next and which
    /// skip branch is taken.
    /// </summary>
    public enum ResultsProgress
    {
        Initial,
        ChestSlamin,
        ResourceRollup,
        XPBarUp,
        LevelUpDialog,
        TrophiesUp,
        LeagueUp,
        EndFlow,
        ShowButtons,
        End,
    }

    /// <summary>
    /// Setup sets every fader out, and EndFlow(true) shows them again. The one on ThankButton is
    /// skipped if Setup left that button inactive.
    /// </summary>
    public List<BFFader> ButtonFaders;
    public GameObject VictoryFrame;
    public GameObject DefeatFrame;

    // General Stuff
    public BFFadeIn FadeIn;
    public BF3DSlam VictorySlam;
    public TextMeshProUGUI CompletionTime;
    public Image[] VictoryStars;
    public TextRoll GoldAwarded;
    public TextRoll WoodAwarded;

    // Fortune Portion [Trophies]
    [FormerlySerializedAs("TrophyResourceStolen")]
    public TextRoll TrophiesAwarded;
    public TextMeshProUGUI TrophiesAmount;

    // Fame Portion [Xp + Leveling]
    public TextRoll XPAwarded;
    public TextRoll DestructionPercent;
    public TextMeshProUGUI PlayerRank;
    public Slider XPProgressSlider;
    public Slider LeaderboardTierSlider;

    // Chest related :)
    public TextMeshProUGUI ChestText;
    public TextMeshProUGUI ChestName;
    public GameObject OverflowChestWarning;
    public Image ChestImage;
    public BF3DSlam ChestSlam;
    public ParticleSystem ChestSlamFX;
    public ParticleSystem ChestSlamFXRays;
    public GameObject ChestRewardedPanel;
    public TextMeshProUGUI NoChestHint;
    public Sprite NoChestSprite;
    public GameObject PVPPanel;
    public CampaignButton PVEPanel;

    public TextMeshProUGUI TierName;
    public Image TierImage;

    /// <summary>
    /// Pool of CardRarityPrefab clones keyed by description-line index. SetupDetailedText reuses it
    /// across showings, so rows are created once and later only relabelled, shown or hidden.
    /// </summary>
    private readonly Dictionary<int, GameObject> _chestContentDetails = new Dictionary<int, GameObject>();
    public GameObject CardRarityPrefab;
    public TextMeshProUGUI CardCount;
    public TextMeshProUGUI GoldCount;
    public TextMeshProUGUI WoodCount;

    public GridLayoutGroup RewardGridLayout;

    public GameObject SharedCardPanel;
    public Color RewardColor;
    public Color OverflowRewardColor;

    public GameObject InteractBlocker;
    public GameObject CardRewardPrefab;
    public BFButton ShareButton;
    public BFButton ThankButton;
    public BFButton ContinueButton;
    public BFButton CityButton;
    public BFButton RetryButton;

    public TextMeshProUGUI ThankButtonText;
    public TextMeshProUGUI SharedCardUsedText;
    public TextMeshProUGUI NoSharedCardUsedText;

    public PlayableCard FriendCard;


    /// <summary>
    /// Looping counter sound for the XP and destruction rolls. It is non-null only while playing,
    /// and OnXpRewardRollComplete or Cleanup fades it.
    /// </summary>
    private AudioObject mXpRewardCounterAudioObject;
    /// <summary>
    /// Looping counter sound shared by the gold and wood rolls. Whichever roll starts first creates
    /// it, and the other reuses it.
    /// </summary>
    private AudioObject mResourceRewardCounterAudioObject;

    /// <summary>
    /// Set by the cast in Setup. Every later step reads it without a null check, so none of them
    /// may run before Setup.
    /// </summary>
    private BattleCompletedEvent _battleData;
    private List<PlayableCard> _collectedCards;

    // current chest stuff
    private ProtoChest _uxChest;
    /// <summary>
    /// Trail effect created in OnHomeButtonClicked and parented to the flying chest, so it moves
    /// and is destroyed with that object.
    /// </summary>
    private GameObject chestTrailFXObj;
    private const string chestTrailFXPath = "Cards/FX/FX_Chest_Obtained_Sparkles";

    private const string DefaultAnimChestPath = "Cards/FX/FX_Chest_Animated_Popup_01";
    private List<string> pendingAssets;

    /// <summary>
    /// Timer manager advanced once per frame from Update.
    /// </summary>
    private UXTimerManager mTimers = new UXTimerManager();

    // card rewards
    private readonly List<RandomItemResult> _cardRewards = new List<RandomItemResult>();

    // animated chest
    private string _animatedChestPath;
    /// <summary>
    /// Popup chest instance that RequestAnimatedChest loads under ChestImage. It stays inactive
    /// until OnHomeButtonClicked reparents it and flies it to the city overlay.
    /// </summary>
    private GameObject AnimatedChest;

    // attack record
    private AttackRecord _record;

    // Animating!
    private ResultsProgress _currentProgress;

    // Clicking on things and going places!
    private bool _thanked;
    /// <summary>
    /// Ids of the tweens and delayed calls this dialog starts, so that Skip can cancel just those.
    /// Skip clears the list after cancelling.
    /// </summary>
    List<int> _tweenIds = new List<int>();

    /// <summary>
    /// Trophy count read from the builder by SetupTrophies. The code treats it as already including
    /// this battle's delta.
    /// </summary>
    private FixedPointNumber _currentTrophies;
    /// <summary>
    /// Pre-battle trophy count, worked out as the current count minus the delta. The tier lookups
    /// for stolen resources and the league bar use it.
    /// </summary>
    private FixedPointNumber _beforeTrophies;

    /// <summary>
    /// True when no chest is shown. It suppresses the chest stamp sound and particles in
    /// ChestSlamIn and SkipToEndOfResources.
    /// </summary>
    private bool mChestHidden;

    /// <summary>
    /// Entry point for each showing. It resets state, configures the buttons and shared-card panel,
    /// gathers card rewards and trophies, and starts the first animation step. The callback is
    /// invoked only after that first step has been kicked off.
    /// </summary>
    public void Setup(object setupData, Action callback)
    {
        // Resetting these lets the same dialog instance be reused for another battle without
        // leftover progress, replay record or thank state.
        _currentProgress = ResultsProgress.Initial;
        _record = null;
        _thanked = false;

        // Buttons start hidden. EndFlow(true) fades them in after the return to the city.
        ResetButtonFaders();
        WoodAwarded.Reset();
        GoldAwarded.Reset();
        XPAwarded.Reset();
        TrophiesAwarded.Reset();
        DestructionPercent.Reset();

        ThankButton.SetAvailable(true);
        ThankButtonText.SetText(RTSData.LoadedData.GetLocString("Thank"));

        OverflowChestWarning.SetGameObjectActive(false);

        RewardGridLayout.SetGameObjectActive(false);

        // setupData must be a BattleCompletedEvent. Any other type makes the cast yield null, and
        // the member access on the next line would then throw.
        _battleData = setupData as BattleCompletedEvent;
        // Retry appears only after a lost PvE battle, and only when the global ShowRetryButton
        // flag is set. The City button turns blue in exactly that case and green otherwise.
        RetryButton.SetGameObjectActive(!_battleData.BattleSummary.AttackerWins && _battleData.GeneratedBattle
            .IsPvE && RTSData.ProtoGlobals.ShowRetryButton);
        CityButton.image.color = !_battleData.BattleSummary.AttackerWins && _battleData.GeneratedBattle.IsPvE &&
                                 RTSData.ProtoGlobals.ShowRetryButton
            ? UIManager.Instance.BlueButton
            : UIManager.Instance.GreenButton;
        InteractBlocker.SetGameObjectActive(true);
        // Sharing is hidden during the tutorial, for replays and for avenge battles. Its
        // availability is decided separately, from the session, further down.
        if (!Anvil.BuilderSim.QuestManager.IsFTUEComplete || Anvil.BattleSim.IsReplay ||
            Anvil.BattleSim.GeneratedBattle.IsAvenge)
        {
            ShareButton.gameObject.SetActive(false);
        }
        else
        {
            ShareButton.SetGameObjectActive(true);
        }

        var battle = Anvil.BattleSim;

        // The friend card panel is filled only when the attacking army carried a shared card.
        if (battle.AttackingArmy.SharedFriendData != null && battle.AttackingArmy.SharedFriendData.SharedCard.IsNotNull)
        {
            FriendCard.SetGameObjectActive(true);
            FriendCard.Setup(new PlayableCard.SetupState
            {
                CardReference = Anvil.BattleSim.AttackingArmy.SharedFriendData.SharedCard,
                ShareFriendData = Anvil.BattleSim.AttackingArmy.SharedFriendData,
                Mode = PlayableCard.Mode.ShareCard,
                SuppressInspect = true
            });
            
            var used = false;
            // The card counts as used if any ability in the final army matches it and was cast at
            // least once. The loop stops at the first match, so scanning from the end does not
            // change the result.
            for (var i = _battleData.BattleSummary.EndArmy.BattleAbilities.Count - 1; i >= 0; i--)
            {
                var card = _battleData.BattleSummary.EndArmy.BattleAbilities[i];
                if (card.Card.Equals(battle.AttackingArmy.SharedFriendData.SharedCard) && card.TimesCast > 0)
                {
                    used = true;
                    break;
                }
            }

            // The thank button stays visible only when the shared card was actually cast.
            ThankButton.SetGameObjectActive(used);

            NoSharedCardUsedText.SetGameObjectActive(false);
            SharedCardUsedText.SetGameObjectActive(true);
            if (used)
            {
                SharedCardUsedText.SetText(RTSData.LocStringFormat("You used a shared card!", battle.AttackingArmy.SharedFriendData.PlayerName));
            }
            else
            {
                ThankButton.SetGameObjectActive(false);
                SharedCardUsedText.SetText(RTSData.LocStringFormat("You did not use shared card", battle.AttackingArmy.SharedFriendData.PlayerName));
            }
            if (used)
            {
                var data = new RTSCardInstanceData(Anvil.BattleSim.AttackingArmy.SharedFriendData.SharedCard);
            }
        }
        else
        {
            ThankButton.SetGameObjectActive(false);
            ThankButton.SetGameObjectActive(false);
            SharedCardUsedText.SetGameObjectActive(false);
            NoSharedCardUsedText.SetGameObjectActive(true);
            FriendCard.SetGameObjectActive(false);
        }
        // Depends only on player level. For example, with the unlock level at 5, a level 4 player
        // never sees the shared-card panel.
        SharedCardPanel.SetGameObjectActive(Anvil.BuilderSim.GetPlayerLevel() >= RTSData.ProtoGlobals.LevelSharedCardUnlocksAt);
        ChestSlam.SetGameObjectActive(false);
        ChestSlamFXRays.SetGameObjectActive(false);

        ContinueButton.gameObject.SetActive(false);
        CityButton.gameObject.SetActive(true);

        foreach (var star in VictoryStars)
        {
            star.gameObject.SetActive(false);
        }

        // Neither frame shows for a replay. Otherwise exactly one of them shows, according to
        // Victorious.
        VictoryFrame.SetActive(_battleData.Victorious && !Anvil.BattleSim.IsReplay);
        DefeatFrame.SetActive(!_battleData.Victorious && !Anvil.BattleSim.IsReplay);

        // Share can be pressed only when a session exists and has an ID.
        ShareButton.SetAvailable(Anvil.Session != null && Anvil.Session.SessionID != null);

        // The list is cleared first so a second Setup does not add to the last battle's rewards.
        // Loot ids missing from LootMap are skipped. Only card-type rewards are kept, and their
        // count decides whether a PvE battle can show the card-reward chest.
        _cardRewards.Clear();
        foreach (var lootId in Anvil.BattleSim.ClaimedLootIds)
        {
            // Loot Map is a mapping of key, list<reward>
            if (_battleData.GeneratedBattle.LootMap.TryGetValue(lootId, out var rewardList))
            {
                // For each reward in the list
                foreach (var reward in rewardList)
                {
                    // If it's a card reward, add it to the card rewards list
                    if (reward.Type == ProtoRandomItem.ItemType.card)
                    {
                        _cardRewards.Add(reward);
                    }
                }
            }
        }

        // Victory or loss music is chosen from the live simulation's summary rather than from
        // _battleData.
        if (Anvil.BattleSim.Summary.IsAttackerVictorious)
        {
            RTSBaseModeUX.StartMusic(MusicState.PostBattleVictory, true);
        }
        else
        {
            RTSBaseModeUX.StartMusic(MusicState.PostBattleLoss, true);
        }
        // Runs before the first step so that _beforeTrophies and _currentTrophies exist when
        // SpinResources and PlayTrophyDelta read them.
        SetupTrophies(_battleData.BattleSummary, Anvil.BattleSim.GeneratedBattle.OpponentData);
        // State is Initial here, so this call moves it to ChestSlamin and runs PlayRewards.
        ProgressResults();
        callback?.Invoke();
    }

    /// <summary>
    /// Sends the thank-you when the builder records the friend card as used and the command can
    /// execute. It then greys the button and sets _thanked, so leaving the screen does not also log
    /// a declined thank.
    /// </summary>
    public void ClickThank()
    {
        if (!Anvil.BuilderSim.FriendCardUsed) return;
        var thankCommand = new SendThankYouCommand(Anvil.BuilderSim.Army.SharedFriendData.BFID, true);

        if (!thankCommand.CanExecute(Anvil.BuilderSim)) return;
        StatsTracking.LogBFESharedCardThankYes(Anvil.BuilderSim.Army.SharedFriendData);
        Anvil.UxManager.ProcessBuilderCommand(thankCommand, null);

        ThankButton.SetAvailable(false);
        ThankButtonText.SetText(RTSData.LocString("Thanks Sent"));
        _thanked = true;
    }

    /// <summary>
    /// Retries the same PvE map. It rebuilds an opponent from the map and starts the battle behind
    /// a loading screen, after installing a ReturnAction that reopens the campaign menu and world
    /// map.
    /// </summary>
    public void OnRetryButtonClicked()
    {
        ProtoMap map = _battleData.GeneratedBattle.OpponentData.Map;
        // The return action pushes CampaignMenu with unlocks suppressed, then WorldMapDialog for
        // the map's campaign, logging elapsed time after each. The stopwatch is reset between
        // them, so the second metric covers only the world map push. The menu's DontShowUnlocks is
        // switched back off after the world map is pushed.
        Anvil.UxManager.ReturnAction = () =>
        {
            Stopwatch stopwatchPVE = Stopwatch.StartNew();
            UIManager.Instance.DialogNameToPopLoadScreen = "WorldMapDialog";
            UIManager.Instance.PushDialog<CampaignMenu>(new CampaignMenu.SetupState { DontShowUnlocks = true }, dialog =>
            {
                Anvil.Session.ClientMetrics.LogMetric(TimedMetricTracker.LogLevels.Minimal, "LeaveBattle", stopwatchPVE.ElapsedMilliseconds, "CampaignMenu");
                stopwatchPVE.Reset();
                stopwatchPVE.Start();
                UIManager.Instance.PushDialog<WorldMapDialog>(map.CampaignId.Proto as ProtoCampaign, m =>
                {
                    Anvil.Session.ClientMetrics.LogMetric(TimedMetricTracker.LogLevels.Minimal, "LeaveBattle", stopwatchPVE.ElapsedMilliseconds, "WorldMapDialog");
                });
                dialog.CampaignMenuState.DontShowUnlocks = false;
            });
        };
        // This dialog and the current loading screen are hidden before the new loading screen is
        // pushed.
        gameObject.SetGameObjectActive(false);
        UIManager.Instance.LoadingScreen.gameObject.SetActive(false);
        UIManager.Instance.PushLoadScreenWithCallback(
            () =>
            {
                var builderSim = Anvil.BuilderSim;
                var mapProgressOut = 0;
                // TryGetValue leaves the progress at 0 when the player has no entry for this map,
                // so a first attempt is generated with progress 0.
                builderSim.MapProgress.TryGetValue(map.Id, out mapProgressOut);
                // The opponent town is rebuilt from the map with fresh Random instances. The
                // generated battle uses the player's current army and tutorial state.
                var opponent =
                    OpponentBuilderData.CreateFromSim(RTSBuilderSim.CreateBuilderFromMap(map, new EVVONEX.Core.Random(), new EVVONEX.Core.Random(), false));
                var generatedBattle =
                    GeneratedBattle.CreatePve(builderSim, opponent, Anvil.BuilderSim.Army, builderSim.QuestManager.IsFTUEComplete,mapProgressOut, true);

                // When the SkipScouting preference is nonzero and the player BFID is -1, the
                // battle goes through StartPveBattleCommand. Otherwise the locally generated
                // battle is started directly.
                if (PlayerPrefs.GetInt("SkipScouting", 0) != 0 && Anvil.BuilderSim.Player.BFID == -1)
                {
                    Anvil.UxManager.StartBattleCommand(new StartPveBattleCommand(map), null);
                }
                else
                {
                    Anvil.UxManager.StartBattle(generatedBattle, true, false);
                }
            },
            RTSData.LocString("Loading Battle"), 0.5f);
    }

    /// <summary>
    /// Both the XP roll and the destruction roll call this. The shared counter sound fades only
    /// once both report Finished. Nulling it stops a later call from fading it a second time.
    /// </summary>
    void OnXpRewardRollComplete()
    {
        if (XPAwarded.Finished && DestructionPercent.Finished && mXpRewardCounterAudioObject != null)
            {
            mXpRewardCounterAudioObject.FadeOut(0.5f);
            mXpRewardCounterAudioObject = null;
        }
    }

    /// <summary>
    /// Gold and wood rolls both call this. On a victory the flow advances once both rolls are
    /// finished and the counter sound exists. On a defeat, any call that does not meet that test
    /// sets the state to EndFlow and runs it, which skips the XP and trophy steps.
    /// </summary>
    void OnResourceRewardRollComplete()
    {
        if (GoldAwarded.Finished && WoodAwarded.Finished && mResourceRewardCounterAudioObject != null)
        {
            mResourceRewardCounterAudioObject.FadeOut(0.5f);

            ProgressResults();
        }
        else if (!_battleData.Victorious)
        {
            _currentProgress = ResultsProgress.EndFlow;
            ProgressResults();
        }
    }

    /// <summary>
    /// Each case bumps the state before running its step, so a callback from that step re-enters at
    /// the next case. For example, from Initial the state becomes ChestSlamin and PlayRewards runs.
    /// Its delayed call then moves to ResourceRollup and runs ChestSlamIn. After EndFlow the state
    /// rests at ShowButtons, where further calls do nothing.
    /// </summary>
    public void ProgressResults()
    {
        switch (_currentProgress)
        {
            case ResultsProgress.Initial:
                _currentProgress += 1;
                PlayRewards();
                break;
            case ResultsProgress.ChestSlamin:
                _currentProgress += 1;
                ChestSlamIn();
                break;
            case ResultsProgress.ResourceRollup:
                _currentProgress += 1;
                SpinResources();
                break;
            case ResultsProgress.XPBarUp:
                _currentProgress += 1;
                StartXPSlidin();
                break;
            case ResultsProgress.LevelUpDialog:
                _currentProgress += 1;
                StartXPSlidin();

                break;
            case ResultsProgress.TrophiesUp:
                _currentProgress += 1;
                PlayTrophyDelta();
                break;
            case ResultsProgress.LeagueUp:
                _currentProgress += 1;
                PlayTrophyDelta();
                break;
            case ResultsProgress.EndFlow:
                _currentProgress += 1;
                EndFlow();
                break;
            case ResultsProgress.ShowButtons:
                break;
            case ResultsProgress.End:
            default:
                break;
        }
    }

    /// <summary>
    /// Jumps to the end of the current phase. It does nothing once EndFlow is reached, or while a
    /// level-up or tier-upgrade dialog is on the stack. Tracked tweens are cancelled in reverse
    /// order. The null check covers ids whose tween has already ended.
    /// </summary>
    public void Skip()
    {
        if (_currentProgress < ResultsProgress.EndFlow &&
            (!UIManager.Instance.IsDialogOnStack<PlayerLevelUpDialog>() &&
             !UIManager.Instance.IsDialogOnStack<PvPTierUpgradeDialog>()))
        {
            for (var i = _tweenIds.Count - 1; i >= 0; i--)
            {
                var descr = LeanTween.description(_tweenIds[i]);
                descr?.cancel();
            }

            _tweenIds.Clear();
        }
        else
        {
            return;
        }

        // Up to XPBarUp, resources are snapped and the state is set to XPBarUp, so ProgressResults
        // still animates the XP bar. At LevelUpDialog only the XP bar is snapped. At TrophiesUp or
        // LeagueUp only the trophies are snapped.
        if (_currentProgress <= ResultsProgress.XPBarUp)
        {
            SkipToEndOfResources();
            _currentProgress = ResultsProgress.XPBarUp;
            ProgressResults();
        }
        else if (_currentProgress <= ResultsProgress.LevelUpDialog)
        {
            SkipToEndOfXPBar();
        }
        else if (_currentProgress <= ResultsProgress.LeagueUp)
        {
            SkipToEndOfTrophies();
        }
    }

    /// <summary>
    /// Non-animated counterpart of PlayRewards. It also puts the chest and the gold and wood
    /// counters in their final state, which ChestSlamIn and SpinResources would otherwise animate.
    /// </summary>
    public void SkipToEndOfResources()
    {
        var generatedBattle = Anvil.BattleSim.GeneratedBattle;

        // XP and Level Bar
        var beforeXp = Anvil.BuilderSim.PlayerXp;
        var beforeRank = RTSData.LoadedData.GetPlayerRankForXp(beforeXp);
        var rankSlider = UIHelpers.GetRankSliderValue(Anvil.BuilderSim, Anvil.BuilderSim.PlayerXp);

        var afterXp = beforeXp + _battleData.BattleSummary.XpEarned.ToInt();
        var afterRank = RTSData.LoadedData.GetPlayerRankForXp(afterXp);
        var levelUp = afterRank.Level > beforeRank.Level;
        PlayerRank.SetText(RTSData.LocStringFormat("Lvl {0}", beforeRank.Level));

        // When the earned XP crosses into a higher rank, the bar starts empty instead of at the
        // current rank fraction.
        if (levelUp)
        {
            rankSlider = 0f;
        }
        mChestHidden = false;
        XPProgressSlider.value = rankSlider;
        XPAwarded.ResourceValue.SetText(beforeXp.ToString());

        // Victory Portion
        if (_battleData.Victorious)
        {
            BFAudioManager.PlaySound("ui_rewards_banner_drop_victory");
            var earnedVp = _battleData.BattleSummary.EarnedVictoryPoints;
            VictorySlam.SetIn();
            // Lights at most as many stars as the array holds. The assert reports when the summary
            // claims more victory points than there are stars.
            DebugUtils.Assert(earnedVp <= VictoryStars.Length);
            for (var i = 0; i < earnedVp && i < VictoryStars.Length; i++)
            {
                var star = VictoryStars[i];
                var scale = star.transform.localScale;
                // Stars are set straight to the fixed scale, rather than tweening up to their
                // prefab scale as in PlayRewards.
                star.rectTransform.localScale = new Vector3(1.697959f, 1.697959f, 1.697959f);
                if (!star.gameObject.activeInHierarchy) star.gameObject.SetActive(true);
            }

            // Shown time is the battle's allotted duration minus the summary's Duration. For
            // example, 180 and 95 give 85, which GetTimeRemaining formats.
            var timeToCompleteSeconds = generatedBattle.BattleDuration - _battleData.BattleSummary.Duration;

            CompletionTime.SetText(UIHelpers.GetTimeRemaining(timeToCompleteSeconds));
        }
        else
        {
            CompletionTime.SetText("0:00");
            XPAwarded.gameObject.SetActive(false);
        
            BFAudioManager.PlaySound("ui_rewards_banner_drop_defeat");
        }
        // DamagePercent is a fraction, so 0.5 shows as 50.
        DestructionPercent.SetFinished((_battleData.BattleSummary.DamagePercent * 100).ToInt());
        
        GoldAwarded.transform.localScale = Vector3.zero;
        WoodAwarded.transform.localScale = Vector3.zero;

        // Chest choice order is: the slot named by LastProtoChestRewarded, then the overflow PvP
        // chest, then, for PvE with card rewards, the PvE overflow chest, and otherwise none.
        _uxChest = null;
        var activeChest = default(RewardChest);
        if (Anvil.BuilderSim.LastProtoChestRewarded != -1)
        {
            var slotRewarded = Anvil.BuilderSim.LastProtoChestRewarded;
            var rewardChest = Anvil.BuilderSim.mRewardChestManager.RewardChestSlots[slotRewarded];

            if (rewardChest != null)
            {
                _uxChest = rewardChest.Chest;
                activeChest = rewardChest;
            }

            if (IsPvE(generatedBattle))
            {
                SetChestText("new_chest_format");
            }
            else
            {
                SetChestText("new_chest_format");
            }
        }
        else if (Anvil.BuilderSim.mRewardChestManager.OverflowPVPChest != null)
        {
            // The overflow chest is shown with the overflow warning turned on.
            _uxChest = Anvil.BuilderSim.mRewardChestManager.OverflowPVPChest.Chest;
            activeChest = Anvil.BuilderSim.mRewardChestManager.OverflowPVPChest;
            SetChestText("new_chest_format");
            OverflowChestWarning.SetGameObjectActive(true);
        }
        else if (IsPvE(generatedBattle) && _cardRewards.Count > 0)
        {
            // Each index below EarnedVictoryPoints assigns the same overflow chest, so a chest is
            // chosen exactly when both the list and the victory points are above zero. For
            // example, 3 listed chests and 2 points assign it twice, while 0 points assign
            // nothing.
            for (var i = 0; i < _battleData.GeneratedBattle.PossibleChestsToUseForUX.Count; i++)
            {
                if (_battleData.BattleSummary.EarnedVictoryPoints > i)
                {
                    _uxChest = Anvil.BuilderSim.mRewardChestManager.UXChestForPVEOverflow.Chest;
                    activeChest = new RewardChest(_uxChest,
                        Anvil.BuilderSim.mRewardChestManager.UXChestForPVEOverflow.Rewards, Anvil.BuilderSim);
                }
            }
            
            if (_uxChest != null) SetChestText("new_chest_format");
            else ChestText.SetGameObjectActive(false);
        }
        else
        {
            ChestText.SetGameObjectActive(false);
        }


        // With a chest, the panel shows its icon, starts loading the animated popup, and fills the
        // content rows and the card, gold and wood totals.
        if (_uxChest != null)
        {
            ChestRewardedPanel.SetGameObjectActive(true);
            NoChestHint.SetGameObjectActive(false);
            ChestImage.SetSprite(UIManager.GetUISpriteByName(_uxChest.ChestIcon));
            RequestAnimatedChest();            
            RewardGridLayout.SetGameObjectActive(true);
            var details = _uxChest.ChestContentDetails.Proto as ProtoShopItemDescription;
            SetupDetailedText(details);

            var totalCards = activeChest.GetTotalCardCount();
            var totalGold = activeChest.GetTotalGoldCount();
            var totalWood = activeChest.GetTotalWoodCount();

            // The n0 format adds the current culture's group separators and no decimals. For
            // example, 1500 becomes x1,500 under an English culture.
            CardCount.SetText($"x{totalCards:n0}");
            GoldCount.SetText($"x{totalGold:n0}");
            WoodCount.SetText($"x{totalWood:n0}");
        }
        else
        {
            // Without a chest, a hint replaces the panel. A PvE win gets a random win hint, a PvE
            // loss gets the map's description, and any PvP result gets a random entry from the PvP
            // loss hints.
            mChestHidden = true;
            ChestRewardedPanel.SetGameObjectActive(false);
            NoChestHint.SetGameObjectActive(true);
            System.Random random = new System.Random();
            if (_battleData.GeneratedBattle.IsPvE)
            {
                if (_battleData.Victorious)
                {
                    NoChestHint.SetText(RTSData.ProtoGlobals.NoChestWinHints[random.Next(0, RTSData.ProtoGlobals.NoChestWinHints.Count)]);
                }
                else
                {
                    NoChestHint.SetText(((ProtoMap)_battleData.MapId.Proto).FriendlyDescription);
                }
            }
            else
            {
                NoChestHint.SetText(RTSData.ProtoGlobals.NoChestPVPLossHints[random.Next(0, RTSData.ProtoGlobals.NoChestPVPLossHints.Count)]);
            }
        }

        // Recomputes trophy text, colours and before/after counts from the summary, the same as
        // Setup does.
        SetupTrophies(_battleData.BattleSummary, Anvil.BattleSim.GeneratedBattle.OpponentData);

        // SetIn places the slam at its final pose. Disabling the component keeps it from animating
        // again.
        ChestSlam.SetGameObjectActive(true);
        ChestSlam.SetIn();
        ChestSlam.enabled = false;
        if (!mChestHidden)
        {
            BFAudioManager.PlaySound("ui_rewards_stamp_chest");
            ChestSlamFX.SetGameObjectActive(true);
            ChestSlamFX.Play();
            ChestSlamFXRays.SetGameObjectActive(true);
            ChestSlamFXRays.Play();
        }

        // The tier comes from pre-battle trophies and feeds the stolen-resource calculation.
        // CeilToInt rounds any fraction up, so 12.2 shows as 13.
        var tierBeforeBattle = ProtoLeaderboardTier.GetTierForTrophies(_beforeTrophies.ToInt());
        GoldAwarded.transform.localScale = Vector3.one;
        GoldAwarded.SetFinished(
            FixedPointNumber.CeilToInt(
                RTSBuilderSim.GetInstantResourceStolen(tierBeforeBattle, Anvil.BattleSim.ResourcesStolenByAttacker.Gold,
                    RTSResource.gold, Anvil.BattleSim.GeneratedBattle.IsPvE)));
        WoodAwarded.transform.localScale = Vector3.one;
        WoodAwarded.SetFinished(
            FixedPointNumber.CeilToInt(
                RTSBuilderSim.GetInstantResourceStolen(tierBeforeBattle, Anvil.BattleSim.ResourcesStolenByAttacker.Wood,
                    RTSResource.wood, Anvil.BattleSim.GeneratedBattle.IsPvE)));
    }

    /// <summary>
    /// Snaps the XP bar to its end value. It then consumes pending XP just as AnimateXpBar's
    /// completion does, and decides whether to wait for a level-up, run another bar pass, or go on
    /// to trophies.
    /// </summary>
    public void SkipToEndOfXPBar()
    {
        var beforeXp = Anvil.BuilderSim.PlayerXp;

        var afterXp = beforeXp + _battleData.BattleSummary.XpEarned.ToInt();
        var rankSlider = UIHelpers.GetRankSliderValue(Anvil.BuilderSim, afterXp);

        var sliderValue = rankSlider;
        XPProgressSlider.value = sliderValue;

        // level up!
        if (Anvil.BuilderSim.XPGained > 0)
        {
            var beforeRank = RTSData.LoadedData.GetPlayerRankForXp(Anvil.BuilderSim.PlayerXp);

            // The rank is read before and after consuming XP, so the label shows the rank reached
            // and a rank change can be detected.
            var consumeXPCmd = new ConsumePlayerXPCommand();
            if (consumeXPCmd.CanExecute(Anvil.BuilderSim))
            {
                Anvil.UxManager.ProcessBuilderCommand(consumeXPCmd, null);
            }

            var afterRank = RTSData.LoadedData.GetPlayerRankForXp(Anvil.BuilderSim.PlayerXp);
            PlayerRank.SetText(RTSData.LocStringFormat("Lvl {0}", afterRank.Level));

            // On a rank change the state is left at LevelUpDialog and nothing advances. The flow
            // continues only when ProgressResults is called again.
            if (beforeRank.Level != afterRank.Level)
            {
                _currentProgress = ResultsProgress.LevelUpDialog;
                return;
            }
            QuestManagerUX.Instance.FireEvent(new EventDescription("battleResultsFinished"));
            _currentProgress = ResultsProgress.TrophiesUp;
            ProgressResults();
            return;
        }
        else
        {
            // A full bar with a next rank still available means the bar restarts from empty for
            // the next rank. It animates without delay from the XPBarUp state.
            if (XPProgressSlider.value == 1.0f)
            {
                var rank = RTSData.LoadedData.GetNextPlayerRankForXp(Anvil.BuilderSim.PlayerXp);
                if (rank == null)
                {
                    QuestManagerUX.Instance.FireEvent(new EventDescription("battleResultsFinished"));
                    _currentProgress = ResultsProgress.TrophiesUp;
                    ProgressResults();
                }
                else
                {
                    var rankSliderAdjusted = UIHelpers.GetRankSliderValue(Anvil.BuilderSim, Anvil.BuilderSim.PlayerXp);
                    _currentProgress = ResultsProgress.XPBarUp;
                    AnimateXpBar(0, rankSliderAdjusted, 0.0f);
                }
            }
            else
            {
                QuestManagerUX.Instance.FireEvent(new EventDescription("battleResultsFinished"));
                _currentProgress = ResultsProgress.TrophiesUp;
                ProgressResults();
            }
        }

        // Reached only when no XP was pending, because the XPGained branch always returns first.
        XPAwarded.gameObject.SetActive(true);
        XPAwarded.SetFinished(Mathf.RoundToInt(_battleData.BattleSummary.XpEarned.ToFloat()));
    }

    /// <summary>
    /// For PvE it goes straight to EndFlow. For PvP it snaps the league bar and trophy count to
    /// their post-battle values, and opens the tier-upgrade dialog when a league boundary was
    /// crossed.
    /// </summary>
    public void SkipToEndOfTrophies()
    {
        if (_battleData.GeneratedBattle.IsPvE)
        {
            _currentProgress = ResultsProgress.EndFlow;
            ProgressResults();
            return;
        }

        var currentTier = ProtoLeaderboardTier.GetTierForTrophies(_beforeTrophies.ToInt());
        var newTier = ProtoLeaderboardTier.ReturnNextTierForTrophies(_beforeTrophies.ToInt());
        if (newTier != null)
        {
            var trophiesBetweenTiers = newTier.TrophyMin - currentTier.TrophyMin;
            // The bar fraction is (current - tier minimum) / (next minimum - tier minimum). For
            // example, tier minimum 400, next 600 and 620 trophies give 220 / 200 = 1.1.
            var currentPercent = (float)((_currentTrophies - currentTier.TrophyMin) / (long)trophiesBetweenTiers);
            LeaderboardTierSlider.value = currentPercent;
            TrophiesAmount.SetText(((int)_currentTrophies).ToString());

            // The upgrade dialog needs a higher next tier in a different league and a fraction of
            // at least 1. The dialog's close callback then runs EndFlow.
            if (newTier.Tier > currentTier.Tier && newTier.GetLeague() != currentTier.GetLeague() && currentPercent >= 1.0f)
            {
                List<ProtoCard> cardRewards = new List<ProtoCard>();
                // Reward cards are those unlocked at the new tier, excluding hidden cards and
                // duplicates.
                foreach (ProtoBase cardBase in RTSData.LoadedData.GetProtoInstances<ProtoCard>())
                {
                    ProtoCard card = cardBase as ProtoCard;
                    if (card.UnlockedAtLeaderboardTier == newTier.Id)
                    {
                        if (!card.Hidden && !cardRewards.Contains(card))
                        {
                            cardRewards.Add(card);
                        }
                    }
                }
                
                UIManager.Instance.PushDialog<PvPTierUpgradeDialog>(new PvPTierUpgradeDialog.SetupState
                {
                    CurrentTier = currentTier,
                    NewTier = newTier,
                    CardRewards = cardRewards,
                    CloseCallback = () =>
                    {
                        _currentProgress = ResultsProgress.EndFlow;
                        ProgressResults();
                    },
                });
            }
            else
            {
                _currentProgress = ResultsProgress.EndFlow;
                ProgressResults();
            }
        }
        else
        {
            // With no next tier the bar is shown empty. The current state is advanced by one
            // instead of jumping to EndFlow.
            LeaderboardTierSlider.value = 0;
            ProgressResults();
        }
    }

    /// <summary>
    /// Enables and plays the chest slam. Its completion disables the component again and advances
    /// to the resource step. When a chest exists, the stamp sound and both particle systems start
    /// 0.2 seconds in.
    /// </summary>
    public void ChestSlamIn()
    {
        ChestSlam.SetGameObjectActive(true);
        ChestSlam.enabled = true;
        ChestSlam.Show(() =>
        {
            ChestSlam.enabled = false;
            ProgressResults();
        });
        if(!mChestHidden)
        {
            LeanTween.delayedCall(0.2f, () =>
            {
                BFAudioManager.PlaySound("ui_rewards_stamp_chest");
                ChestSlamFX.SetGameObjectActive(true);
                ChestSlamFX.Play();
                ChestSlamFXRays.SetGameObjectActive(true);
                ChestSlamFXRays.Play();
            });
        }
    }


    /// <summary>
    /// First animated step. It sets up the XP label and bar, tweens in the earned stars, starts the
    /// destruction roll, picks and fills the chest panel, refreshes trophies, and half a second
    /// later advances to the chest slam.
    /// </summary>
    void PlayRewards()
        {
            var generatedBattle = Anvil.BattleSim.GeneratedBattle;

            // XP and Level Bar
            var beforeXp = Anvil.BuilderSim.PlayerXp;
            var beforeRank = RTSData.LoadedData.GetPlayerRankForXp(beforeXp);
            var rankSliderValue = UIHelpers.GetRankSliderValue(Anvil.BuilderSim, Anvil.BuilderSim.PlayerXp);

            var afterXp = beforeXp + _battleData.BattleSummary.XpEarned.ToInt();
            var afterRank = RTSData.LoadedData.GetPlayerRankForXp(afterXp);
            var levelUp = afterRank.Level > beforeRank.Level;
            PlayerRank.SetText(RTSData.LocStringFormat("Lvl {0}", beforeRank.Level));


            if (levelUp)
            {
                // The bar starts empty when the earned XP reaches a higher rank. StartXPSlidin
                // later computes its own start value.
                rankSliderValue = 0.0f;
            }

            mChestHidden = false;
            XPProgressSlider.value = rankSliderValue;
            XPAwarded.ResourceValue.SetText(beforeXp.ToString());

            // Victory Portion
            if (_battleData.Victorious)
            {
                BFAudioManager.PlaySound("ui_rewards_banner_drop_victory");
                var earnedVp = _battleData.BattleSummary.EarnedVictoryPoints;
                VictorySlam.Show();
                DebugUtils.Assert(earnedVp <= VictoryStars.Length);
                // Star i starts scaling at 0.65 + 0.35 * i seconds and takes 0.35 seconds. For
                // example, three stars begin at 0.65, 1.0 and 1.35, and each stamp sound fires at
                // the same delay as its star.
                var popInTime = 0.65f;
                var scaleUpTime = 0.35f;
                var timeBetweenStars = 0.35f;
                for (var i = 0; i < earnedVp && i < VictoryStars.Length; i++)
                {
                    var star = VictoryStars[i];
                    var scale = star.transform.localScale;
                    // Stars start at zero scale and are activated inside the tween, so they stay
                    // invisible until their delay ends.
                    star.rectTransform.localScale = Vector3.zero;
                    _tweenIds.Add(LeanTween.value(star.gameObject, v =>
                    {
                        if (!star.gameObject.activeInHierarchy)
                            star.gameObject.SetActive(true);

                        star.rectTransform.localScale = v;
                    }, Vector3.zero, scale, scaleUpTime).setDelay(popInTime + timeBetweenStars * i).setEase(LeanTweenType.easeOutBack).id); 
                    _tweenIds.Add(LeanTween.delayedCall(popInTime + timeBetweenStars * i, () => { BFAudioManager.PlaySound("ui_rewards_stamp_star"); }).id);
                }

                var timeToCompleteSeconds = generatedBattle.BattleDuration - _battleData.BattleSummary.Duration;

                CompletionTime.SetText(UIHelpers.GetTimeRemaining(timeToCompleteSeconds));
            }
            else
            {
                CompletionTime.SetText("0:00");
                XPAwarded.gameObject.SetActive(false);

                BFAudioManager.PlaySound("ui_rewards_banner_drop_defeat");
            }

            // The destruction roll reports to the same handler as the XP roll, and that handler
            // fades the XP counter sound once both have finished.
            DestructionPercent.StartRoll(0, (_battleData.BattleSummary.DamagePercent * 100).ToInt(),() => OnXpRewardRollComplete());
            GoldAwarded.transform.localScale = Vector3.zero;
            WoodAwarded.transform.localScale = Vector3.zero;

            _uxChest = null;
            RewardChest activeChest = null;
            if (Anvil.BuilderSim.LastProtoChestRewarded != -1)
            {
                var slotRewarded = Anvil.BuilderSim.LastProtoChestRewarded;
                var rewardChest = Anvil.BuilderSim.mRewardChestManager.RewardChestSlots[slotRewarded];

                if (rewardChest != null)
                {
                    _uxChest = rewardChest.Chest;
                    activeChest = rewardChest;
                }

                if (IsPvE(generatedBattle))
                {
                    SetChestText("new_chest_format");
                }
                else
                {
                    SetChestText("new_chest_format");
                }
            }
            else if (Anvil.BuilderSim.mRewardChestManager.OverflowPVPChest != null)
            {
                _uxChest = Anvil.BuilderSim.mRewardChestManager.OverflowPVPChest.Chest;
                activeChest = Anvil.BuilderSim.mRewardChestManager.OverflowPVPChest;
                SetChestText("new_chest_format");
                OverflowChestWarning.SetGameObjectActive(true);
            }
            else if (IsPvE(generatedBattle) && _cardRewards.Count > 0)
            {
                // The continue skips indices at or above EarnedVictoryPoints. That gives the same
                // result as the matching loop in SkipToEndOfResources.
                for (var i = 0; i < _battleData.GeneratedBattle.PossibleChestsToUseForUX.Count; i++)
                {
                    if (_battleData.BattleSummary.EarnedVictoryPoints <= i) continue;
                    _uxChest = Anvil.BuilderSim.mRewardChestManager.UXChestForPVEOverflow.Chest;
                    activeChest = new RewardChest(_uxChest,
                        Anvil.BuilderSim.mRewardChestManager.UXChestForPVEOverflow.Rewards, Anvil.BuilderSim);
                }

                if (_uxChest != null) SetChestText("new_chest_format");
                else ChestText.SetGameObjectActive(false);
            }
            else
            {
                ChestText.SetGameObjectActive(false);
            }
        
            if (_uxChest != null)
            {
                ChestRewardedPanel.SetGameObjectActive(true);
                NoChestHint.SetGameObjectActive(false);
                ChestImage.SetSprite(UIManager.GetUISpriteByName(_uxChest.ChestIcon));
                RequestAnimatedChest();
                RewardGridLayout.SetGameObjectActive(true);
                var details = _uxChest.ChestContentDetails.Proto as ProtoShopItemDescription;
                SetupDetailedText(details);

                var totalCards = activeChest.GetTotalCardCount();
                var totalGold = activeChest.GetTotalGoldCount();
                var totalWood = activeChest.GetTotalWoodCount();

                CardCount.SetText($"x{totalCards:n0}");
                GoldCount.SetText($"x{totalGold:n0}");
                WoodCount.SetText($"x{totalWood:n0}");
            }
            else
            {
                mChestHidden = true;
                ChestRewardedPanel.SetGameObjectActive(false);
                NoChestHint.SetGameObjectActive(true);
                System.Random random = new System.Random();
                if (_battleData.GeneratedBattle.IsPvE)
                {
                    if (_battleData.Victorious)
                    {
                        NoChestHint.SetText(RTSData.ProtoGlobals.NoChestWinHints[random.Next(0, RTSData.ProtoGlobals.NoChestWinHints.Count)]);
                    }
                    else
                    {
                        NoChestHint.SetText(((ProtoMap)_battleData.MapId.Proto).FriendlyDescription);
                    }
                }
                else
                {
                    NoChestHint.SetText(RTSData.ProtoGlobals.NoChestPVPLossHints[random.Next(0, RTSData.ProtoGlobals.NoChestPVPLossHints.Count)]);
                }
        }

            SetupTrophies(_battleData.BattleSummary, Anvil.BattleSim.GeneratedBattle.OpponentData);
        
            // Tracked in _tweenIds so that Skip cancels this hand-off to the chest slam.
            _tweenIds.Add(LeanTween.delayedCall(0.5f, () =>
            {
                ProgressResults();
            }).id);
        }

        /// <summary>
        /// Animates the bar from the current XP fraction to the fraction for current plus earned
        /// XP, after a 1 second delay. The XP counter is hidden until that delay ends and then
        /// rolls from 0 to the rounded earned XP.
        /// </summary>
        public void StartXPSlidin()
        {
            var beforeXp = Anvil.BuilderSim.PlayerXp;
            var startSliderValue = UIHelpers.GetRankSliderValue(Anvil.BuilderSim, Anvil.BuilderSim.PlayerXp);

            var afterXp = beforeXp + _battleData.BattleSummary.XpEarned.ToInt();
            var endSliderValue = UIHelpers.GetRankSliderValue(Anvil.BuilderSim, afterXp);

            AnimateXpBar(startSliderValue, endSliderValue, 1f);


            XPAwarded.gameObject.SetActive(false);
            _tweenIds.Add(LeanTween.delayedCall(1f, () =>
            {
                if (mXpRewardCounterAudioObject == null)
                {
                    mXpRewardCounterAudioObject = BFAudioManager.PlaySound("ui_rewards_counter_loop_xp");
                }

                XPAwarded.gameObject.SetActive(true);
                XPAwarded.StartRoll(0, Mathf.RoundToInt(_battleData.BattleSummary.XpEarned.ToFloat()), () => OnXpRewardRollComplete());
            }).id);
        }

        /// <summary>
        /// Scales in the gold counter after 0.1 seconds and the wood counter after 0.35 seconds.
        /// Each counter starts rolling when its own scale-in ends, and both rolls report to
        /// OnResourceRewardRollComplete.
        /// </summary>
        public void SpinResources()
        {
            var tierBeforeBattle = ProtoLeaderboardTier.GetTierForTrophies(_beforeTrophies.ToInt());
            _tweenIds.Add(LeanTween.scale(GoldAwarded.transform.gameObject, Vector3.one, 0.25f).setDelay(0.1f).setEase(LeanTweenType.easeInOutBack).setOnComplete(() =>
            {
                if (mResourceRewardCounterAudioObject == null)
                {
                    mResourceRewardCounterAudioObject = BFAudioManager.PlaySound("ui_rewards_counter_loop_xp");
                }

                GoldAwarded.StartRoll(0, FixedPointNumber.CeilToInt(
                    RTSBuilderSim.GetInstantResourceStolen(tierBeforeBattle, Anvil.BattleSim.ResourcesStolenByAttacker.Gold,
                        RTSResource.gold, Anvil.BattleSim.GeneratedBattle.IsPvE)), () => OnResourceRewardRollComplete());
            }).id);
            WoodAwarded.transform.localScale = Vector3.zero;
            _tweenIds.Add(LeanTween.scale(WoodAwarded.transform.gameObject, Vector3.one, 0.25f).setDelay(0.35f).setEase(LeanTweenType.easeInOutBack).setOnComplete(() =>
            {
                if (mResourceRewardCounterAudioObject == null)
                {
                    mResourceRewardCounterAudioObject = BFAudioManager.PlaySound("ui_rewards_counter_loop_xp");
                }

                WoodAwarded.StartRoll(0, FixedPointNumber.CeilToInt(
                    RTSBuilderSim.GetInstantResourceStolen(tierBeforeBattle, Anvil.BattleSim.ResourcesStolenByAttacker.Wood,
                        RTSResource.wood, Anvil.BattleSim.GeneratedBattle.IsPvE)), () => OnResourceRewardRollComplete());
            }).id);
        }

        /// <summary>
        /// Rows are pooled by index and reused on later calls. Rows beyond the current line count
        /// are hidden, and every row in use is switched back on.
        /// </summary>
        private void SetupDetailedText(ProtoShopItemDescription protoItemDesc)
        {
            // The loop leaves iterator equal to the line count. The code after the loop uses it to
            // decide which pooled rows to hide. A null description or line list returns early and
            // leaves earlier rows as they were.
            var iterator = 0;
            if (protoItemDesc == null || protoItemDesc.DescriptionLines == null)
            {
                return;
            }

            for (iterator = 0; iterator < protoItemDesc.DescriptionLines.Count; iterator++)
            {
                var itemDesc = protoItemDesc.DescriptionLines[iterator];
                // Clones are parented under the prefab's own parent at its scale, so they join the
                // same layout as the template.
                var cardRarity = _chestContentDetails.GetOrCreate(iterator, () =>
                {
                    var go = Instantiate(CardRarityPrefab);
                    go.SetGameObjectActive(true);
                    go.transform.SetParent(CardRarityPrefab.transform.parent);
                    go.transform.localScale = CardRarityPrefab.transform.localScale;
                    return go;
                });

                cardRarity.GetComponentInChildren<Image>().SetSprite(UIManager.GetUISpriteByName(itemDesc.Icon));
                cardRarity.GetComponentInChildren<TextMeshProUGUI>().SetText(itemDesc.Text);
                cardRarity.SetGameObjectActive(true);
            }

            // For example, with 4 pooled rows and 2 lines, rows 2 and 3 are hidden.
            if (iterator < _chestContentDetails.Count)
            {
                for (var i = iterator; i < _chestContentDetails.Count; i++)
                {
                    _chestContentDetails[i].SetGameObjectActive(false);
                }
            }
            else
            {
                for (var i = 0; i < iterator; i++)
                {
                    _chestContentDetails[i].SetGameObjectActive(true);
                }
            }
        }


        /// <summary>
        /// Tweens the XP bar from start to end over 1 second after the given delay. The completion
        /// handler consumes pending XP and picks the next state. A full bar with another rank ahead
        /// calls this method again from 0, so several ranks play out as successive passes.
        /// </summary>
        private void AnimateXpBar(float start, float end, float delay)
        {
            Action completedHandler = () =>
            {
                if (Anvil.BuilderSim.XPGained > 0)
                {
                    var beforeRank = RTSData.LoadedData.GetPlayerRankForXp(Anvil.BuilderSim.PlayerXp).Level;

                    var consumeXPCmd = new ConsumePlayerXPCommand();
                    if (consumeXPCmd.CanExecute(Anvil.BuilderSim))
                    {
                        Anvil.UxManager.ProcessBuilderCommand(consumeXPCmd, null);
                    }

                    var afterRankProto = RTSData.LoadedData.GetPlayerRankForXp(Anvil.BuilderSim.PlayerXp);
                    PlayerRank.SetText(RTSData.LocStringFormat("Lvl {0}", afterRankProto.Level));

                    // A rank change parks the state at LevelUpDialog and returns without
                    // advancing.
                    if (beforeRank != afterRankProto.Level)
                    {
                        _currentProgress = ResultsProgress.LevelUpDialog;
                        return;
                    }

                    QuestManagerUX.Instance.FireEvent(new EventDescription("battleResultsFinished"));
                    _currentProgress = ResultsProgress.TrophiesUp;
                    ProgressResults();
                }
                else
                {
                    if (XPProgressSlider.value == 1.0f)
                    {
                        var rank = RTSData.LoadedData.GetNextPlayerRankForXp(Anvil.BuilderSim.PlayerXp);
                        if (rank == null)
                        {
                            QuestManagerUX.Instance.FireEvent(new EventDescription("battleResultsFinished"));
                            _currentProgress = ResultsProgress.TrophiesUp;
                            ProgressResults();
                            return;
                        }

                        var rankSlider = UIHelpers.GetRankSliderValue(Anvil.BuilderSim, Anvil.BuilderSim.PlayerXp);

                        _currentProgress = ResultsProgress.XPBarUp;
                        AnimateXpBar(0, rankSlider, 0.0f);
                    }
                    else
                    {
                        QuestManagerUX.Instance.FireEvent(new EventDescription("battleResultsFinished"));
                        _currentProgress = ResultsProgress.TrophiesUp;
                        ProgressResults();
                    }
                }
            };

            // Equal values skip the tween, and the handler runs synchronously within this call.
            if (start == end)
            {
                XPProgressSlider.value = start;
                completedHandler.Invoke();
                return;
            }

            _tweenIds.Add(LeanTween.value(XPProgressSlider.gameObject, f => XPProgressSlider.value = f, start, end, 1.0f)
                .setDelay(delay)
                .setEase(LeanTweenType.easeOutQuart)
                .setOnComplete(completedHandler).id);
        }

        /// <summary>
        /// Prepares the trophy delta text, colours and the league bar's starting fraction. It also
        /// records the before and current trophy counts that the later trophy steps rely on.
        /// </summary>
        private void SetupTrophies(BattleSummary summary, OpponentBuilderData obd)
        {
            // Trophies are shown when the defender has a real id or the opponent is an autotown.
            // Otherwise the trophy line is hidden and the trophy fields keep their old values.
            if (summary.Defender.BFID != -1 || summary.OpponentData.IsAutotown)
            {
                int trophies;
                trophies = obd.GetAttackerTrophyDelta(_battleData.BattleSummary.Stars, _battleData.BattleSummary.DamagePercent);

                // During the tutorial a configured override, anything but -1, replaces the
                // computed delta.
                if (!Anvil.BuilderSim.QuestManager.IsFTUEComplete &&
                    Anvil.BuilderSim.QuestManager.TrophiesAwardedOverride != -1)
                {
                    trophies = Anvil.BuilderSim.QuestManager.TrophiesAwardedOverride;
                }

                // Positive deltas get a plus sign and white text. Zero and negative deltas get no
                // added sign and the red button colour. For example, 12 shows +12, -8 shows -8 and
                // 0 shows 0.
                TrophiesAwarded.ResourceValue.SetText($"{(trophies > 0 ? "+" : string.Empty)}{trophies}");
                TrophiesAwarded.ResourceValue.SetColor(trophies > 0 ? Color.white : UIManager.Instance.RedButton);
                TrophiesAmount.SetColor(trophies > 0 ? Color.white : UIManager.Instance.RedButton);

                // The count shown first is the pre-battle one. For example, 520 current trophies
                // with a delta of 20 give 500.
                _currentTrophies = Anvil.BuilderSim.GetResourceAmount(RTSResource.trophies);
                TrophiesAmount.SetText((_currentTrophies - trophies).ToString());
                _beforeTrophies = _currentTrophies - trophies;
                var currentTier = ProtoLeaderboardTier.GetTierForTrophies(_beforeTrophies.ToInt());
                var newTier = ProtoLeaderboardTier.ReturnNextTierForTrophies(_beforeTrophies.ToInt());

                // With no next tier above the pre-battle count, the bar keeps whatever value it
                // had.
                if (newTier != null)
                {
                    var trophiesBetweenTiers = newTier.TrophyMin - currentTier.TrophyMin;
                    float currentPercent = (float)((_beforeTrophies - currentTier.TrophyMin) / (long)trophiesBetweenTiers);
                    LeaderboardTierSlider.value = currentPercent;
                }

                TrophiesAwarded.gameObject.SetActive(true);
            }
            else
            {
                TrophiesAwarded.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// For PvE it simply advances the state. For PvP it animates the league bar and trophy
        /// counter from the before count to the current count. When that ends, it opens the
        /// tier-upgrade dialog on a league crossing, or otherwise jumps to EndFlow.
        /// </summary>
        private void PlayTrophyDelta()
        {
            if (_battleData.GeneratedBattle.IsPvE)
            {
                ProgressResults();
                return;
            }
            var currentTier = ProtoLeaderboardTier.GetTierForTrophies(_beforeTrophies.ToInt());
            var newTier = ProtoLeaderboardTier.ReturnNextTierForTrophies(_beforeTrophies.ToInt());
            if (newTier != null)
            {
                // For example, tier minimum 400, next 600, 450 before and 520 after give 50 / 200
                // = 0.25 rising to 120 / 200 = 0.6.
                var trophiesBetweenTiers = newTier.TrophyMin - currentTier.TrophyMin;
                //((current trophies - trophyMin) / (nextTier.trophyMin - trophyMin))
                float beforePercent = (float)((_beforeTrophies - currentTier.TrophyMin) / (long)trophiesBetweenTiers);
                float afterPercent = (float)((_currentTrophies - currentTier.TrophyMin) / (long)trophiesBetweenTiers);
                AnimateLeaderboardSlider(beforePercent, afterPercent, (int)_beforeTrophies, (int)_currentTrophies, () =>
                {
                    // The dialog opens only when the after fraction reaches 1 and the next tier is
                    // in another league. Its close callback runs EndFlow.
                    if (newTier.Tier > currentTier.Tier && newTier.GetLeague() != currentTier.GetLeague() && afterPercent >= 1.0f)
                    {
                        List<ProtoCard> cardRewards = new List<ProtoCard>();
                        foreach (ProtoBase cardBase in RTSData.LoadedData.GetProtoInstances<ProtoCard>())
                        {
                            ProtoCard card = cardBase as ProtoCard;
                            if (card.UnlockedAtLeaderboardTier == newTier.Id)
                            {
                                if (!card.Hidden && !cardRewards.Contains(card))
                                {
                                    cardRewards.Add(card);
                                }
                            }
                        }

                        UIManager.Instance.PushDialog<PvPTierUpgradeDialog>(new PvPTierUpgradeDialog.SetupState
                        {
                            CurrentTier = currentTier,
                            NewTier = newTier,
                            CardRewards = cardRewards,
                            CloseCallback = () =>
                            {
                                _currentProgress = ResultsProgress.EndFlow;
                                ProgressResults();
                            },
                        });
                    }
                    else
                    {
                        _currentProgress = ResultsProgress.EndFlow;
                        ProgressResults();
                    }
                });
            }
            else
            {
                // With no next tier the bar shows empty and the state advances one step, which
                // ends in EndFlow after a second pass.
                LeaderboardTierSlider.value = 0;
                ProgressResults();
            }
        }

        /// <summary>
        /// Runs two 1 second tweens in parallel after a 1 second delay, one for the bar fraction
        /// and one for the trophy label. Only the label tween carries finishedCallback.
        /// </summary>
        private void AnimateLeaderboardSlider(float startPercent, float endPercent, int startTrophies, int endTrophies, Action finishedCallback)
        {
            LeaderboardTierSlider.value = startPercent;
            _tweenIds.Add(LeanTween.value(LeaderboardTierSlider.gameObject, f => LeaderboardTierSlider.value = f, startPercent, endPercent, 1.0f)
                .setDelay(1.0f)
                .setEase(LeanTweenType.easeOutQuart).id);
            
            _tweenIds.Add(LeanTween.value(LeaderboardTierSlider.gameObject, f => TrophiesAmount.SetText(((int)f).ToString()), startTrophies, endTrophies, 1.0f)
                .setDelay(1.0f)
                .setEase(LeanTweenType.easeOutQuart).setOnComplete(finishedCallback).id);
        }

        /// <summary>
        /// cancelAll stops every LeanTween tween, not only the ids in _tweenIds. Both counter
        /// sounds fade out and are forgotten.
        /// </summary>
        public void Cleanup()
        {
            LeanTween.cancelAll(false);

            if (mXpRewardCounterAudioObject != null)
            {
                mXpRewardCounterAudioObject.FadeOut(0.5f);
            }

            if (mResourceRewardCounterAudioObject != null)
            {
                mResourceRewardCounterAudioObject.FadeOut(0.5f);
            }

            mXpRewardCounterAudioObject = null;
            mResourceRewardCounterAudioObject = null;
        }

        /// <summary>
        /// Looks up the most recent attack record and requests its replay. When there is no record
        /// manager or no matching record, it returns silently.
        /// </summary>
        public void OnClickViewReplay()
        {
            var recMan = Anvil.BuilderSim.AttackRecordManager;
            var lastRecord = recMan?.LastRecordCreated ?? -1L;

            if (recMan == null || !recMan.AttackRecords.TryGetValue(lastRecord, out AttackRecord currentRecord))
            {
                return;
            }

            UIManager.Instance.ShowConnectingPopup();
            // The record is kept so the success handler can mark it as the current replay, and the
            // error handler can flag that it has no replay.
            _record = currentRecord;
            Anvil.Session.GetReplay(currentRecord, OnGetReplaySuccess, OnGetReplayError);
        }
    
        /// <summary>
        /// Rejects an empty key or a replay of the wrong type through the error path. Otherwise it
        /// hides the results dialog inside the loading screen and starts the replay, with a
        /// ReturnAction that shows the dialog again.
        /// </summary>
        private void OnGetReplaySuccess(string replayKey, SimulationReplay replay)
        {
            UIManager.Instance.HideConnectingPopup();
            var battleReplay = replay as BattleSimReplay;
            if (string.IsNullOrEmpty(replayKey) || battleReplay == null)
            {
                OnGetReplayError();
                return;
            }

            UIManager.Instance.LoadingScreen.ScreenImage.CrossFadeAlpha(1, 0.1f, false);
            UIManager.Instance.LoadingScreen.BattleResultsDialog.SetGameObjectActive(false);
            UIManager.Instance.PushLoadScreenWithCallback(
                () =>
                {
                    Anvil.UxManager.ReturnAction = () =>
                    {
                        UIManager.Instance.DialogNameToPopLoadScreen = "DONTPOP";

                        UIManager.Instance.LoadingScreen.SetGameObjectActive(true);
                        UIManager.Instance.LoadingScreen.ScreenImage.CrossFadeAlpha(0, 0.1f, false);
                        UIManager.Instance.LoadingScreen.BattleResultsDialog.SetGameObjectActive(true);
                    };
                    Anvil.BuilderSim.AttackRecordManager.CurrentReplayRecord = _record;
                    Anvil.UxManager.StartBattleReplay(battleReplay, replayKey, false);
                },
                RTSData.LocString("Loading Replay"), 0.1f);
        }

        /// <summary>
        /// Any passed error text is replaced by the localized message. The stored record is marked
        /// as having no replay.
        /// </summary>
        private void OnGetReplayError(string error = null)
        {
            UIManager.Instance.HideConnectingPopup();
            error = RTSData.LocString("replay_no_longer_available");
            _record.HasReplay = false;
            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly,
                                                                             RTSData.LocString("can't_view_replay"),
                                                                             error,
                                                                             null);
        }

        /// <summary>
        /// Fades the dialog in and hides parts of the battle overlay. It then shows the PvE
        /// campaign panel or the PvP tier panel to match the battle type.
        /// </summary>
        public void Show()
        {
            FadeIn.Show(false);

            if (Anvil.ActiveUX != null && Anvil.ActiveUX.OverlayDialog is BattleOverlay)
            {
                (Anvil.ActiveUX.OverlayDialog as BattleOverlay).HideStuffHack();
            }
            else
            {
                BFDebug.Assert("Active UX not a BattleUX or is Null");
            }

            if (Anvil.BattleSim.GeneratedBattle.IsPvE)
            {
                PVPPanel.SetGameObjectActive(false);
                PVEPanel.SetGameObjectActive(true);

                // A PvE map without a campaign hides the campaign panel entirely.
                if (Anvil.BattleSim.Map.CampaignId.Proto == null)
                {
                    PVEPanel.SetGameObjectActive(false);
                }
                else
                {
                    PVEPanel.Setup(Anvil.BattleSim.Map.CampaignId.Proto as ProtoCampaign, 0f);
                }
            }
            else
            {
                PVPPanel.SetGameObjectActive(true);
                PVEPanel.SetGameObjectActive(false);
                // The PvP panel shows the builder's current tier, which already reflects this
                // battle.
                var profTRC = Anvil.BuilderSim.GetProtoLeaderboardTier();
                TierName.SetText(profTRC.FriendlyName);
                TierImage.SetSprite(UIManager.GetUISpriteByName(profTRC.Icon));
            }
        }

        public void OnFocused()
        {
        }

        /// <summary>
        /// Called with false at the end of the animation chain, which leads to NavigateHome. Called
        /// with true from the ReturnAction once the city is loaded. It then fades out the loading
        /// screen text and shows the buttons.
        /// </summary>
        private void EndFlow(bool showButtons = false)
        {
            InteractBlocker.SetGameObjectActive(false);
            gameObject.SetGameObjectActive(true);
            UIManager.Instance.LoadingScreen.SetGameObjectActive(true);

            if (showButtons)
            {
                // The first non-avenge defense record ready to view, if any, is handed to the
                // build mode so it can set up the town after the attack.
                var someTownRecord = FindFirstNonAvengeRecord();

                if (someTownRecord != null)
                {
                    if (Anvil.ActiveUX is RTSBuildModeUX bmux)
                    {
                        bmux.SetTownPostAttack(someTownRecord);
                    }
                }

                UIManager.Instance.LoadingScreen.ScreenImage.CrossFadeAlpha(0, 0.2f, false);
                UIManager.Instance.LoadingScreen.LoadingText.CrossFadeAlpha(0, 0.2f, false);
                UIManager.Instance.LoadingScreen.BattleResultsLoadingText.SetGameObjectActive(false);

                foreach (var button in ButtonFaders)
                {
                    if (button.gameObject == ThankButton.gameObject && !button.gameObject.activeSelf) continue;
                    button.Show();
                }
            }
            else
            {
                NavigateHome();
            }
        }

        /// <summary>
        /// Puts every button fader into its hidden state. The parameter is not read.
        /// </summary>
        private void ResetButtonFaders(bool actuallyShowButtons = false)
        {
            foreach (var button in ButtonFaders)
            {
                button.SetOut();
            }
        }

        /// <summary>
        /// Advances mTimers once per frame.
        /// </summary>
        protected void Update()
        {
            mTimers.Update();
        }

        public void OnExitButtonClicked()
        {
        }

        /// <summary>
        /// Routes through HandleNavigate, which currently calls the action directly.
        /// </summary>
        public void OnResultDialogClicked()
        {
            HandleNavigate(NavigateResultsDialog);
        }

        /// <summary>
        /// Leaves the results screen for the next battle. After PvP it fetches or reuses a scouted
        /// opponent behind a second loading screen. After PvE it returns to the builder. If the
        /// shared card was not thanked, a declined thank is logged.
        /// </summary>
        private void NavigateResultsDialog()
        {
            var stopwatchORDC = Stopwatch.StartNew();
            var loadingScreenText = RTSData.LoadedData.GetProtoObject<ProtoPropertyBag>("ui_load_screen_text", false);
            var returnString = loadingScreenText.GetString("text", null);
            if (Anvil.BattleSim.GeneratedBattle.IsPvp)
            {
                UIManager.Instance.StartTransitionMetric("Battle Results", "Scout");
            }
            else
            {
                UIManager.Instance.StartTransitionMetric("Battle Results", "World Map");
            }

            UIManager.Instance.PushLoadScreenWithCallback(
                () =>
                {
                    if (Anvil.BattleSim.GeneratedBattle.IsPvp)
                    {
                        UIManager.Instance.PushLoadScreenWithCallback(
                            () =>
                            {
                                // A new opponent is fetched when none is cached or the refresh
                                // window has passed. For example, refresh time 1000 plus a window
                                // of 300 is 1300, which is below a current time of 1400, so a new
                                // opponent is requested.
                                if (Anvil.BuilderSim.PopulatedPVPNode == null ||
                                    (Anvil.BuilderSim.AutomaticPVPRefreshTime +
                                     RTSData.ProtoGlobals.BattleRefreshTime) <
                                    Anvil.BuilderSim.Now)
                                {
                                    Anvil.UxManager.GetPvpOpponent();
                                }
                                else
                                {
                                    // The cached opponent node is turned into a PvP battle against
                                    // a clone of the player's army and started directly.
                                    UIManager.Instance.PopDialog<BuilderOverlay>();
                                    var opponentNode = Anvil.BuilderSim.PopulatedPVPNode;
                                    var generatedBattle
                                        = GeneratedBattle.CreatePvp(Anvil.BuilderSim, opponentNode,
                                            new OpponentBuilderData(opponentNode.BuilderData),
                                            Anvil.BuilderSim.Army.Clone(), 0);
                                    Anvil.UxManager.StartBattle(generatedBattle, true, false);
                                }
                            },
                            RTSData.LocString("Loading Battle"), 0.5f);
                    }
                    else
                    {
                        UIManager.Instance.PopDialog<BattleOverlay>();
                        Anvil.Session.ClientMetrics.LogMetric(TimedMetricTracker.LogLevels.Minimal, "LeaveBattle",
                            stopwatchORDC.ElapsedMilliseconds, "Step1");

                        Anvil.UxManager.ReturnToBuilderAfterBattle();
                    }
                }, returnString, 0.5f);

            // Runs right after the loading screen request is issued, whenever a shared card was
            // present and no thanks were sent.
            if (!_thanked && Anvil.BattleSim.AttackingArmy.SharedFriendData != null && Anvil.BattleSim.AttackingArmy.SharedFriendData.SharedCard.IsNotNull)
            {
                StatsTracking.LogBFESharedCardThankNo(Anvil.BattleSim.AttackingArmy.SharedFriendData, Anvil.BuilderSim.FriendCardUsed);
            }
        }

        /// <summary>
        /// On the way back to the city, it thanks for a used friend card or clears an unused one.
        /// It flies the animated chest into the overlay's chest icon and may open the chest dialog.
        /// It then fades this dialog, pops the loading screen and respawns the town.
        /// </summary>
        public void OnHomeButtonClicked()
        {
            if (Anvil.BuilderSim.FriendCardUsed)
            {
                // Sends the thank-you with the flag set to false, unlike ClickThank, which sets it
                // to true.
                var thankCommand = new SendThankYouCommand(Anvil.BuilderSim.Army.SharedFriendData.BFID, false);

                if (thankCommand.CanExecute(Anvil.BuilderSim))
                    Anvil.UxManager.ProcessBuilderCommand(thankCommand, null);
            }
            else if (Anvil.BuilderSim.Army.SharedFriendData != null && Anvil.BuilderSim.Army.SharedFriendData.SharedCard.IsNotNull)
            {
                // An unused shared card is replaced by placeholder friend data with BFID -1 and a
                // null card.
                var setFriendCard = new SetFriendCardCommand(new RTSBuilderSim.SharedFriendData()
                {
                    BFID = -1,
                    SharedCard = RuntimeCardReference.Null,
                    PlayerName = "No Cards",
                });

                if (setFriendCard.CanExecute(Anvil.BuilderSim))
                    Anvil.UxManager.ProcessBuilderCommand(setFriendCard, null);
            }

            var overlay = UIManager.Instance.GetTopDialog<BuilderOverlay>();
            if (overlay != null)
            {
                // Only do a chest animation if we actually got a chest.
                if (_uxChest != null && ChestImage != null && AnimatedChest != null)
                {
                    // The copy becomes the overlay's chest icon. Its BF3DSlam is destroyed so the
                    // copy does not replay the slam.
                    var dupeChestImage = Instantiate(ChestImage);

                    var dim = dupeChestImage.GetComponent<BF3DSlam>();
                    if (dim != null)
                    {
                        Destroy(dim);
                    }

                    overlay.ChestIcon = dupeChestImage.gameObject;

                    var dupeChest = AnimatedChest;
                    // The load is asynchronous, so the callback checks that the asset, this dialog
                    // and the flying chest still exist before attaching the trail.
                    UxManager.DefaultAssetCache.LoadAsset<GameObject>(chestTrailFXPath, (asset) =>
                    {
                        if (asset == null || this == null || dupeChest == null || dupeChest.transform == null) return;
                        chestTrailFXObj = Instantiate(asset);
                        chestTrailFXObj.transform.SetParent(dupeChest.transform, false);
                        chestTrailFXObj.SetActive(true);
                    });
                    // SetParent with true keeps the world position. The x scale of -1 mirrors the
                    // chest horizontally.
                    dupeChest.transform.SetParent(UIManager.Instance.Tooltip.transform.parent, true);
                    dupeChest.transform.localScale = new Vector3(-1f, 1f, 1f);

                    // The parent gets deactivated after the tooltip is off,
                    // and we need to keep it awake, or the tweens won't work.
                    UIHelperExtensions.SetGameObjectActive(UIManager.Instance.Tooltip.transform.parent, true);

                    var canvas = UIManager.Instance.Tooltip.GetComponentInParent<Canvas>();
                    if (canvas != null && UIManager.Instance.LoadingScreen != null)
                    {
                        // Raising the canvas one step above the loading screen keeps the flying
                        // chest visible over it.
                        canvas.sortingOrder = UIManager.Instance.LoadingScreen.ScreenCanvas.sortingOrder + 1;
                    }

                    dupeChest.transform.position = ChestImage.transform.position;
                    dupeChest.SetActive(true);

                    // LeanTween reads the four points as start, end control, start control and
                    // end. The curve therefore leaves the chest image bowing left and up, and
                    // lands 70 units above the overlay's ellipse panel.
                    var offset = new Vector3(0, 70, 0);
                    var path = new LTBezierPath(new[]
                    {
                        dupeChest.transform.position, overlay.EllipsePanel.position + offset + new Vector3(30, 120, 0),
                        dupeChest.transform.position + new Vector3(-175, 80, 0),
                        overlay.EllipsePanel.position + offset
                    });

                    _tweenIds.Add(LeanTween.move(dupeChest, path.pts, 0.75f).setDelay(.1f).setEase(LeanTweenType.linear).id);
                    var rt = dupeChest.transform as RectTransform;
                    if (rt != null)
                    {
                        BFAudioManager.PlaySound("ui_chest_appear_03");

                        // The chest shrinks to zero size over the same 0.75 seconds as the move.
                        // On completion it hands off to the chest-obtained dialog if one is on
                        // top, or else opens the chest from the overlay.
                        _tweenIds.Add(LeanTween.value(dupeChest, scale =>
                        {
                            rt.sizeDelta = scale;
                        }, rt.sizeDelta, Vector2.zero, 0.75f).setDelay(.1f)
                            .setEase(LeanTweenType.easeInBack)
                            .setOnComplete(() =>
                            {
                                var cod = UIManager.Instance.GetTopDialog<ChestObtainedDialog>();
                                if (cod != null)
                                {
                                    // Pretty hacky, I boost the size to 1,1 adjust the size delta and then use
                                    // the converted position. Does that again to follow the ChestObtainedImage Transform.
                                    overlay.ChestIcon.transform.position = rt.position;
                                    overlay.ChestIcon.transform.localScale = Vector3.one;
                                    ((RectTransform)overlay.ChestIcon.transform).sizeDelta = Vector2.zero;

                                    Destroy(rt.gameObject);
                                    rt = overlay.ChestIcon.transform as RectTransform;
                                    rt.SetParent(cod.transform, true);

                                    dupeChest = overlay.ChestIcon;

                                    // Move it to the middle of the screen.
                                    _tweenIds.Add(LeanTween.value(dupeChest, pos =>
                                        {
                                            dupeChest.transform.position = pos;
                                        }, dupeChest.transform.position, cod.ChestTransform.position, 0.75f)
                                        .setEase(LeanTweenType.easeInOutQuart).id);

                                    // animate opened chest into place
                                    _tweenIds.Add(LeanTween.value(dupeChest, scale =>
                                    {
                                        rt.sizeDelta = scale;
                                    }, rt.sizeDelta, cod.ChestTransform.sizeDelta, 0.75f)
                                    .setEase(LeanTweenType.easeInOutQuart)
                                    .setOnComplete(() =>
                                    {
                                        cod.ShowButtonFaders(() =>
                                        {
                                            rt.SetParent(cod.ButtonFaders[0].transform, true);
                                        });
                                    }).id);
                                }
                                else
                                {
                                    // With no chest-obtained dialog, the flying chest is destroyed
                                    // and the overlay opens its chest without animation.
                                    Destroy(rt.gameObject);
                                    overlay.OnChestClick(false);
                                }
                            }).id);
                    }
                }

                overlay.ContentCanvasGroup.alpha = 1.0f;
                overlay.OnFocused();

                // The overlay opens its chest automatically after a loss, or after a win with a
                // previous best star above 0 when some chest is ready, or when none is unlocking
                // and at least one slot is full. Pending tutorial blockers suppress this.
                if (!_battleData.BattleSummary.AttackerWins ||
                    (_battleData.BattleSummary.PreviousBestStar != 0 &&
                     (Anvil.BuilderSim.mRewardChestManager.IsAnyChestReadyToOpen(Anvil.BuilderSim.Now) ||
                      (!Anvil.BuilderSim.mRewardChestManager.IsAnyChestUnlocking(Anvil.BuilderSim.Now) &&
                       Anvil.BuilderSim.mRewardChestManager.NumSlotsFull() > 0))))
                {
                    if (!Anvil.BuilderSim.QuestManager.AnyJitFTUEBlockers)
                    {
                        overlay.OnChestClick(false);
                    }
                }

                // Clearing DialogNameToPopLoadScreen before popping keeps the pop from being tied
                // to a named dialog.
                FadeIn.Hide(false, -1f, null, Vector3.zero);
                UIManager.Instance.DialogNameToPopLoadScreen = string.Empty;

                UIManager.Instance.PopLoadScreen(0.5f);
            }

            // Runs whether or not a builder overlay was found.
            var rtsBuilderMode = Anvil.ActiveUX as RTSBuildModeUX;
            if(rtsBuilderMode != null)
            { 
                rtsBuilderMode.SetTownRespawn();
            }
        }

        /// <summary>
        /// Chooses the chest's popup prefab, or the default path when there is no chest, and loads
        /// it asynchronously. The instance is parented under ChestImage and kept inactive.
        /// </summary>
        private void RequestAnimatedChest()
        {
            if(_uxChest != null)
            {
                _animatedChestPath = _uxChest.ChestPopupAnimPrefabName;
            }
            else
            {
                _animatedChestPath = DefaultAnimChestPath;
            }
        
            
            UxManager.DefaultAssetCache.LoadAsset<GameObject>(_animatedChestPath, (asset) =>
            {
                // The this == null test uses Unity's destroyed-object comparison, so a load that
                // finishes after the dialog is destroyed does nothing.
                if (asset == null || this == null) return;
                AnimatedChest = Instantiate(asset);
                AnimatedChest.transform.SetParent(ChestImage.transform, false);
                AnimatedChest.SetActive(false);
            });
        }

        /// <summary>
        /// Pushes the return-home loading screen and installs a ReturnAction that calls
        /// EndFlow(true). For non-self battles that action also logs how long EndFlow took. It logs
        /// a declined thank under the same condition as NavigateResultsDialog.
        /// </summary>
        private void NavigateHome()
        {
            UIManager.Instance.StartTransitionMetric("Battle Results", "City");
            UIManager.Instance.PushLoadScreenWithCallback(
                () =>
                {
                    UIManager.Instance.PopDialog<BattleOverlay>();
                    UIManager.Instance.DialogNameToPopLoadScreen = "DontPop";
                    if (Anvil.BattleSim.GeneratedBattle.IsSelfBattle)
                    {
                        Anvil.UxManager.ReturnAction = () => EndFlow(true);
                    }
                    else
                    {
                        Anvil.UxManager.ReturnAction = () =>
                        {
                            Stopwatch stopwatch = Stopwatch.StartNew();
                            EndFlow(true);
                            Anvil.Session.ClientMetrics.LogMetric(TimedMetricTracker.LogLevels.Minimal, "LeaveBattle",
                                stopwatch.ElapsedMilliseconds, "SocialHomeDialog");
                        };
                    }

                    Anvil.UxManager.ReturnToBuilderAfterBattle();
                }, RTSData.LocString("Returning Home"), 0.5f);

            if (!_thanked && Anvil.BattleSim.AttackingArmy.SharedFriendData != null && Anvil.BattleSim.AttackingArmy.SharedFriendData.SharedCard.IsNotNull)
            {
                StatsTracking.LogBFESharedCardThankNo(Anvil.BattleSim.AttackingArmy.SharedFriendData, Anvil.BuilderSim.FriendCardUsed);
            }
        }

        /// <summary>
        /// Shortcut that skips the animation chain and goes straight home.
        /// </summary>
        public void DebugExit()
        {
            NavigateHome();
        }

        /// <summary>
        /// Single point through which result-screen navigation passes. It runs the action
        /// immediately.
        /// </summary>
        private void HandleNavigate(Action onNavigate)
        {
            onNavigate();
        }

        // converted localized strings
        private void SetChestText(string locKey)
        {
            // Shows the chest caption formatted from the localization key and _uxChest.ChestName,
            // so _uxChest must be set before this call. With no caption widget it does nothing.
            if (ChestText != null)
            {
                ChestText.gameObject.SetActive(true);
                ChestText.text = RTSData.LocStringFormat(locKey, _uxChest.ChestName);
            }
        }

        /// <summary>
        /// PvE battles still in the tutorial count as not PvE here, so they never reach the
        /// card-reward chest branch.
        /// </summary>
        private bool IsPvE(GeneratedBattle battle)
        {
            return battle.IsPvE && Anvil.BuilderSim.QuestManager.IsFTUEComplete;
        }

        /// <summary>
        /// Returns the first defense record ready to view that is not an avenge, or null when there
        /// are none or the list is null.
        /// </summary>
        private AttackRecord FindFirstNonAvengeRecord()
        {
            var relevantRecords = Anvil.BuilderSim.AttackRecordManager.DefenseRecordsReadyToView();
            if (relevantRecords != null)
            {
                AttackRecord search = null;
                foreach (var record in relevantRecords)
                {
                    if (!record.IsAvenge)
                    {
                        search = record;
                        break;
                    }
                }

                return search;
            }

            return null;
        }
}
