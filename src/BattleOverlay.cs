/*
 * Drives the on-screen layer of an RTS battle in its scouting, live, replay, AI auto-battle and
 * sandbox variants. Setup reads the battle mode and simulation passed in SetupState, picks one
 * variant branch, builds the hand of cards plus the god power and flare buttons, and forwards
 * pointer input to the battle input handler. After that, simulation events (stars, cooldowns,
 * summons, deaths) and the per-frame Update keep the timer, destruction percentage, card states
 * and an auto-start countdown current. Scouting is detected by a pending start-battle command, and
 * the click chain StartBattle, EmptySlotsWarning, SharedCardCheck, DoBattle turns scouting into a
 * fight; Cleanup tears down the terrain and card objects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using TMPro;

using EVVONEX.Anvil;
using EVVONEX.Core;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Math;
using EVVONEX.Core.Time;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Stats;
using EVVONEX.UX.RTS;

/// <summary>
/// The pointer handlers live on the overlay itself, so presses that reach it rather than a button
/// are passed on as touch input to the battle mode's input handler and camera control.
/// </summary>
public class BattleOverlay : DialogBaseWithListener, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
    #region Inspector-assigned

    public BFFader PanelFader;
    public GameObject Clouds;
    public TextMeshProUGUI AttackedByName;
    public BFButton AttackInProgressButton;

    [Header("Sprites")]
    public GameObject ReplayBorder;
    public TextMeshProUGUI ReplayVsLabel;
    public BFButton BattleButton;
    public GameObject BattleLabel;
    public GameObject CooldownIndicators;
    public TextMeshProUGUI AvailableLootLabel;
    public CostText CostLabel;
    public TextMeshProUGUI Destruction;
    public Transform DooberPanel;
    public Image ExitButton;
    public TextMeshProUGUI ExitText;
    public PlayableCard Flare;
    public PlayableCard ConsumableCard;
    public GodPowerCard GodPower;
    public GodPowerCard GodPowerScouting;
    public PlayableCard SharedCardScouting;
    public Text FPSDisplay;
    public Transform CardPanelCenter;
    public BFButton InstaWinButton;
    public GameObject ManaContainer;
    public GameObject ManaRushFX;
    public GameObject ManaRushFX2;
    public GameObject ManaRushFX3;
    public BFSlider ManaRushSlider;
    public BFSlider EndingSoonSlider;
    public BFFader EndingSoonFader;
    public BF3DSlam EndingSoonSlam;
    public TextMeshProUGUI EndingSoonCounter;
    public TMP_ColorGradient Gold;
    public TMP_ColorGradient Red;
    public List<BFFader> ManaRushFaders;
    public GameObject ManaCountIcon;
    public GameObject ManaDooberPrefab;
    public ResourceWidgetAnvil ManaSlider;
    public GameObject MaterialDooberPrefab;
    public GameObject ScreenFx;
    public Transform StarIndicatorPanel;
    public Image BattleTrayBar;
    public Image BattleTrayCenter;
    public ResourceWidgetAnvil ManaBar;
    public Image FlareFrame;
    public Image GodDecorLeft;
    public Image GodDecorRight;
    public Image GodDecorNoFlare;
    public GameObject GodCircleGlow;
    public GameObject FlareCircleGlow;
    public GameObject TipsButton;
    public Image TipsImage;
    public Image TipsButtonImage;
    public TextMeshProUGUI TipsMessage;
    public BFSlider TipsSlider;
    public BFFadeIn TipsFader;
    public RectTransform MiniCardPanelTransform;
    /// <summary>
    /// Passed to Setup as setupData; mBaseMode must be an RTSBattleModeUX whose battle sim has a
    /// generated battle, or Setup asserts and returns before binding anything.
    /// </summary>
    public class SetupState
    {
        public RTSBaseModeUX mBaseMode;
        public bool FadeIn;
    }
    /// <summary>
    /// Becomes true the first time the tips slider is closed; from then on a press on the
    /// battlefield no longer closes the tips automatically.
    /// </summary>
    private bool notFirstOpen = false;
    public ContentSizeFitter FitterToDisable;

    #endregion

    private RTSBattleModeUX mBattleMode;
    public DateTime mLastBattleButtonUpdateTime;

    /// <summary>
    /// Card objects cached by hand slot index, so repeated PopulatePowerButtons calls reuse the
    /// same instances instead of instantiating new ones.
    /// </summary>
    private readonly Dictionary<int, GameObject> _cards = new Dictionary<int, GameObject>();
    /// <summary>
    /// Every bound card button, including the flare and the scouting shared card, mapped to its
    /// battle card data; cooldown refreshes, deck updates and selection clearing all iterate this
    /// map.
    /// </summary>
    private readonly Dictionary<PlayableCard, BattleCardData> _powerButtons = new Dictionary<PlayableCard, BattleCardData>();

    /// <summary>
    /// Number of stars awarded so far; its value before incrementing becomes the panel slot index
    /// of the next star.
    /// </summary>
    private int mStars;
    /// <summary>
    /// Write position in mDeltaTimeHistory; wraps to zero after the tenth sample, and the FPS
    /// readout is rebuilt at that moment.
    /// </summary>
    private int mDeltaTimeIndex;

    /// <summary>
    /// Invalid until OnBattleEndingDueToIdleUnits supplies the time at which the idle-units
    /// countdown ends; Update shows the countdown message only while it is valid.
    /// </summary>
    private TimeSpan mBattleEndTimeDueToIdleUnits = RTSSimulation.cInvalidGameTime;
    /// <summary>
    /// Last values written to the UI; starting at -1 (or negative one for mana) makes the first
    /// real value differ from the cache so it is always written once.
    /// </summary>
    private int mLastUpateDestructionPercentage = -1;
    private FixedPointNumber mLastUpdateManaRemaining = FixedPointNumber.NegativeOne;
    private int mLastUpdateTimeRemaining = -1;
    private int mLastUpdateTimeRemainingUntilIdleUnitsEnd = -1;

    /// <summary>
    /// Stopped and read at the start of each Update and restarted right after, so it measures the
    /// wall time between consecutive Update calls.
    /// </summary>
    private readonly Stopwatch mStopwatch = new Stopwatch();
    /// <summary>
    /// Ring buffer holding the last ten frame intervals in seconds.
    /// </summary>
    private readonly float[] mDeltaTimeHistory = new float[10];

	/// <summary>
	/// Star flags from the previous BattleStarGainedEvent, one per star condition; a star is
	/// awarded only where the new list differs from this one.
	/// </summary>
	private List<bool> StarsGained = new List<bool> { false, false, false, false, false };

    private BuilderTerrain mTerrainVisual;
    private Animator mTimeRemainingAnimator;

    /// <summary>
    /// _cardsToSpread holds every regular hand card; the NoConsumable list leaves consumables out
    /// and is what gets re-fanned after a consumable is played.
    /// </summary>
    private List<Transform> _cardsToSpread = new List<Transform>();
    private List<Transform> _cardsToSpreadNoConsumable = new List<Transform>();
    /// <summary>
    /// Attack-range objects of defender buildings, filled by SetOpponentBuildingAttackRanges and
    /// shown or hidden together with the scouting report panel.
    /// </summary>
    public List<GameObject> _buildingsRadius = new List<GameObject>();
    [Range(0, 10)] public float TweenedMessageFadeTime = 4f;
    /// <summary>
    /// Fan layout tuning for DealCards: XSpread is the horizontal spacing, yMaxMultiplier scales
    /// the arc height by half the card count, angleIncrements is the rotation step, and fanTween
    /// with tweenTime shape the deal animation.
    /// </summary>
    public float yMaxMultiplier = 25f;
    public float XSpread = 120f;

    public float angleIncrements = 7;
    public LeanTweenType fanTween = LeanTweenType.easeOutBack;
    public float tweenTime = .75f;

    #region Simulation Info

    public TextMeshProUGUI OpponentName;
    public TextMeshProUGUI OpponentNameVisit;
    public TextMeshProUGUI OpponentRankVisit;
    public TextMeshProUGUI OpponentTrophies;
    public TextMeshProUGUI OpponentTrophiesLoss;

    public GameObject Pause;
    public GameObject Play;
    public GameObject PlayButton;
    public HorizontalLayoutGroup CardsPanelGroup;
    public HorizontalLayoutGroup MiniCardsPanelGroup;
    public GameObject MiniDeck;
    public GameObject PowerGrid;
    public GameObject PlayableCardPrefab;
    public GameObject RedBorder;
    public Animator RedBorderAnimator;
    public TextMeshProUGUI SpeedText;
    public GameObject SpeedButton;
    public TextMeshProUGUI ReplayKeyText;
    public GameObject ScoutingPanel;
    public TextMeshProUGUI ScoutingLabel;
    public GameObject BattlePanel;
    public GameObject VisitPanel;
    public GameObject FindNewOpponentButton;
    public CostText WoodCostFindNewOpponent;
    public CostText GoldCostFindNewOpponent;

    public  Image Star;
    public Transform StarPanel;
    public TextMeshProUGUI TimeRemaining;

	public TextMeshProUGUI TweenedMessage;

    public TextMeshProUGUI SpellTitle;
    public TextMeshProUGUI SpellSubtitle;

    /// <summary>
    /// Seconds left on the auto-start countdown; set by SetupForScoutOrBattle and counted down in
    /// Update until it reaches zero and the battle is started.
    /// </summary>
    public float TimeUntilBattleStart;

    #endregion

    /// <summary>
    /// Seconds of queued star animation still to play. AddStar schedules each star after this delay
    /// and then extends it; Update counts it down, clamps it at zero, and keeps the timer and
    /// destruction updating while it is positive.
    /// </summary>
    public float UntilVictoryMessageFinished;
    public TextMeshProUGUI VictoryMessageText;
	[Range(0, 10)] public float VictoryStarFlyTime = 1f;

    /// <summary>
    /// Read from the UX manager on every access, so IsScouting reflects whatever command is pending
    /// at that moment.
    /// </summary>
    private BuilderUserCommand StartBattleCmd
    {
        get
        {
            return EVVONEX.Anvil.Anvil.UxManager.StartBattleCmd;
        }
    }
    /// <summary>
    /// True while a start-battle command is pending; most layout and click decisions in the overlay
    /// branch on it.
    /// </summary>
    public bool IsScouting
    {
        get
        {
            return StartBattleCmd != null;
        }
    }

    public RTSBattleInput BattleInput
    {
        get
        {
            // The cast assumes the mode's input handler is an RTSBattleInput; the property is null
            // while no battle mode is bound.
            return mBattleMode != null ? (RTSBattleInput)mBattleMode.InputHandler : null;
        }
    }

    private int flareHighlightTweenId = -1;
    private int flareBumpTweenId = -1;
    private bool isFlareHighlighted = false;
    private bool sharedCardAlreadySetup;
    private float cardPrefWidth;
    private float cardRatio;
    private SetupState _setupState;
    private bool _battleStarting;

    public void OnDrag(PointerEventData eventData)
    {
        if (mBattleMode != null)
        {
            mBattleMode.InputHandler.OnTouchMove(eventData.position);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Once the simulation has reached its end, any press on the overlay skips straight to the
        // results screen and nothing else in this handler runs.
        if (mBattleMode.mBattleSim.SimEndReached)
        {
            mBattleMode.SkipToResultsScreen();
            return;
        }

        UIManager.Instance.HideTooltips();

        // When tips open by default and the player has never closed them, the first press on the
        // battlefield closes the tips without logging stats.
        if (TipsSlider.gameObject.activeSelf)
        {
            if (RTSData.ProtoGlobals.ScoutTipsOnByDefault && !notFirstOpen)
            {
                OnTipsButtonClicked(false);
            }
        }

        if (mBattleMode != null)
        {
            // AllowPressThisFrame is called before OnTouchDown so camera control can accept the
            // press in the same frame the input handler receives it.
            mBattleMode.TerrainVisual.ActiveCameraControl.AllowPressThisFrame();
            mBattleMode.InputHandler.OnTouchDown(eventData.position);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        UIManager.Instance.HideTooltips();

        if (mBattleMode != null)
        {
            mBattleMode.InputHandler.OnTouchUp(eventData.position);
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // Cached once; SetTimeRemaining drives this animator together with the timer's own
        // animator.
        this.RedBorderAnimator = this.RedBorder.GetComponent<Animator>();
    }

    /// <summary>
    /// Order matters here: the simulation is bound first, opponent data and rewards are prepared
    /// before base.Setup, then the variant-specific layout runs, and only afterwards the
    /// IsScouting-based visibility toggles, which override what the variant branches set.
    /// </summary>
    public override void Setup(object setupData, Action callback)
    {
        base.transform.name = "BattleOverlayCanvas(Clone)";
        _setupState = setupData as SetupState;

        // A wrong setup type or a sim without a generated battle asserts and returns early,
        // leaving the overlay unbound.
        mBattleMode = _setupState.mBaseMode as RTSBattleModeUX;
        if (mBattleMode == null)
        {
            BFDebug.Assert("Invalid SetupState: {0} is not a BattleModeUX", _setupState.mBaseMode);
            return;
        }
        if (mBattleMode.mBattleSim == null || mBattleMode.mBattleSim.GeneratedBattle == null)
        {
            BFDebug.Assert("Invalid SetupState: BattleModeUX doesn't have a BattleSim or the sim has no GeneratedBattle");
            return;
        }

        RTSBattleSim battleSim = mBattleMode.mBattleSim;
        SetSimulation(battleSim);

        if (IsScouting && !battleSim.GeneratedBattle.ForBuilderInspectionOnly)
        {
            InitialShareCardSetup();
        }

		// Find-new-opponent is offered only while scouting a regular PvP target, meaning neither
		// inspect-only nor an avenge attack; every other case hides the button.
		if (IsScouting && battleSim.GeneratedBattle.IsPvp && !battleSim.GeneratedBattle.ForBuilderInspectionOnly && !battleSim.GeneratedBattle.IsAvenge)
        {
            SetupFindNewOpponentCost();
        }
        else
        {
	        this.FindNewOpponentButton.SetActive(false);
        }

		#region Game speeds
		// Replays use their own speed table; the label shows the display name of the entry
		// FindSpeedOrDefault returns for the current base time scale.
		ProtoGameSpeeds speedData = battleSim.IsReplay ? RTSData.ProtoGlobals.Battle.ReplayGameSpeeds : RTSData.ProtoGlobals.Battle.GameSpeeds;
		var speedInfo = speedData.FindSpeedOrDefault(Anvil.BaseTimeScale);
		this.SpeedText.SetText(speedInfo.Value.DisplayName);
		#endregion

		// Battle-mode error messages are routed to the fading TweenedMessage, which is cleared
		// here so nothing stale shows on open.
		mBattleMode.ShowErrorMessageCallback = OnBattleModeErrorMessage;
        TweenedMessage.SetText(string.Empty);
        mTerrainVisual = _setupState.mBaseMode.TerrainVisual;

        EndingSoonCounter.gameObject.SetActive(false);

        _setupState.mBaseMode.SetOverlayDialog(this);

        if (battleSim.GeneratedBattle.IsPvp)
        {
            SetupOpponentDataPvp(battleSim);
        }
        else
        {
            SetupOpponentDataPve(battleSim);
        }

        if (IsScouting)
        {
            this.ScoutingLabel.SetText(RTSData.LocString("Scouting"));
        }

        SetupRewards();

        // Starts at 0% until Update writes the first computed percentage.
        this.Destruction.SetText("0%");
        UpdateBattleButton();
        base.Setup(setupData, callback);

        HideCitizens();

        this.ReplayKeyText.gameObject.SetActive(false);

        // Exactly one variant branch runs: replay first, then AI auto-battle, then sandbox,
        // otherwise scouting or live battle, which only prepares the auto-start countdown.
        if (battleSim.IsReplay)
        {
            SetupForReplay();
        }
        else if (battleSim.GeneratedBattle.IsAIAutoBattle)
        {
            SetupForAIAutoBattle();
        }
        else if (battleSim.SandboxMode)
        {
            SetupForSandboxMode();
        }
        else
        {
            SetupForScoutOrBattle();
        }

        // During the first-time user flow the exit button is hidden whatever the variant.
        if (!Anvil.BuilderSim.QuestManager.IsFTUEComplete)
        {
            ExitButton.gameObject.SetActive(false);
        }

        // Must be fetched before SetTimeRemaining below, which uses this animator whenever the
        // timer label is active.
        mTimeRemainingAnimator = TimeRemaining.GetComponent<Animator>();

        // The label starts at the full battle length, e.g. a maximum duration of 180 seconds is
        // passed as 180.
        int displayTime = battleSim.MaxDuration.IntSeconds();
        SetTimeRemaining(displayTime);

        // Sandbox battles get no card buttons.
        if (!mBattleMode.mBattleSim.SandboxMode)
        {
            PopulatePowerButtons();
        }

        // These toggles run after the variant branch and override it, e.g. the mana container
        // hidden by SetupForAIAutoBattle is shown again whenever the overlay is not scouting.
        ManaContainer.SetActive(!IsScouting);
        MiniDeck.SetActive(IsScouting);
        StarPanel.gameObject.SetActive(!IsScouting);

        TimeRemaining.gameObject.transform.parent.gameObject.SetActive(!IsScouting);
        OpponentName.gameObject.SetActive(!IsScouting && battleSim.GeneratedBattle.IsPvp && !battleSim.IsReplay);
        SpellTitle.gameObject.SetActive(!IsScouting && !battleSim.IsReplay);
        SpellSubtitle.gameObject.SetActive(!IsScouting && !battleSim.IsReplay);

		// Set label
		this.ScoutingLabel.SetText(RTSData.LocStringFormat("Scouting_{0}", this.OpponentName.text));

		OpponentTrophies.gameObject.SetActive(battleSim.GeneratedBattle.IsPvp && IsScouting);
        OpponentTrophiesLoss.gameObject.SetActive(battleSim.GeneratedBattle.IsPvp && IsScouting);
        Destruction.gameObject.SetActive(!IsScouting);
        AvailableLootLabel.gameObject.SetActive(IsScouting);
        ReplayKeyText.gameObject.SetActive(false);

        if (battleSim.GeneratedBattle.IsPvp)
        {
            // Trophy preview: the highest star level with full damage gives the win delta, zero
            // stars with zero damage the loss delta; e.g. with three entries in WinStarPercents
            // the win is evaluated at star level 3.
            int starLevels = RTSData.ProtoGlobals.Battle.TrophyCalcData.WinStarPercents.Count;
            this.OpponentTrophies.SetText(battleSim.GeneratedBattle.OpponentData.GetAttackerTrophyDelta(starLevels, FixedPointNumber.One).ToString());
            this.OpponentTrophiesLoss.SetText(battleSim.GeneratedBattle.OpponentData.GetAttackerTrophyDelta(0, FixedPointNumber.Zero).ToString());
        }
        // The tips button needs both tip text on the map and a finished first-time flow; the tip
        // and button images are replaced only when the map names a sprite.
        TipsButton.SetGameObjectActive(!LocalizationHelpers.IsNullOrEmpty(battleSim.GeneratedBattle.OpponentData.Map.TipsText) && Anvil.BuilderSim.QuestManager.IsFTUEComplete);
        if (!battleSim.GeneratedBattle.OpponentData.Map.TipsImage.IsNullOrEmpty())
        {
            TipsImage.SetSprite(UIManager.GetUISpriteByName(battleSim.GeneratedBattle.OpponentData.Map.TipsImage));
        }
        if (!battleSim.GeneratedBattle.OpponentData.Map.TipsButtonImage.IsNullOrEmpty())
        {
            TipsButtonImage.SetSprite(UIManager.GetUISpriteByName(battleSim.GeneratedBattle.OpponentData.Map.TipsButtonImage));
        }

        // Only non-scouting battles get the god-coloured tray.
        if (!IsScouting)
        {
            SetupBattleTray();
        }

        SetOpponentBuildingAttackRanges();
    }

    /// <summary>
    /// Colours and decorates the battle tray from the current god's data; the flare card and the
    /// no-flare decor are mutually exclusive, chosen by the global flare flag.
    /// </summary>
    private void SetupBattleTray()
    {
        string recolor = Anvil.BuilderSim.GetCurrentGod().BattleTrayDecor;
        string trayColor = Anvil.BuilderSim.GetCurrentGod().BattleTrayColor;
        string frameColor = Anvil.BuilderSim.GetCurrentGod().FlareFrameColor;

        var newSprite = UIManager.GetUISpriteByName(recolor);
        this.BattleTrayBar.SetColor(UIHelpers.HexToColor(trayColor));
        this.BattleTrayCenter.SetColor(UIHelpers.HexToColor(trayColor));
        this.FlareFrame.SetColor(UIHelpers.HexToColor(frameColor));

        this.GodDecorLeft.SetSprite(newSprite);
        this.GodDecorRight.SetSprite(newSprite);
        this.GodDecorNoFlare.SetSprite(newSprite);

        this.Flare.SetGameObjectActive(RTSData.ProtoGlobals.FlareEnabled);
        this.GodDecorNoFlare.SetGameObjectActive(!RTSData.ProtoGlobals.FlareEnabled);
    }

    /// <summary>
    /// Visibility follows the global skip flag. The cost is free wood with gold hidden when there
    /// is no populated PvP node or the node has recorded a loss; otherwise both prices come from
    /// the current temple level.
    /// </summary>
    private void SetupFindNewOpponentCost()
    {
        this.FindNewOpponentButton.SetActive(RTSData.ProtoGlobals.SkipOpponentEnabled);

        ProtoTempleLevel level = Anvil.BuilderSim.GetProtoTempleLevel();
        RTSPvpNodeData currentPvPNode = Anvil.BuilderSim.PopulatedPVPNode;
        if (currentPvPNode == null || currentPvPNode.LossCount > 0)
        {
            this.WoodCostFindNewOpponent.Setup(RTSResource.wood, 0);
            this.GoldCostFindNewOpponent.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            this.GoldCostFindNewOpponent.transform.parent.gameObject.SetActive(true);
            this.WoodCostFindNewOpponent.Setup(RTSResource.wood, level.WoodCostRefreshOpponent);
            this.GoldCostFindNewOpponent.Setup(RTSResource.gold, level.GoldCostRefreshOpponent);
        }
    }

    /// <summary>
    /// The opponent name falls back to a placeholder when user data is absent; the insta-win button
    /// appears only when the InstaWinMode player pref is non-zero.
    /// </summary>
    private void SetupOpponentDataPvp(RTSBattleSim battleSim)
    {
	    if (battleSim.GeneratedBattle.OpponentData != null && battleSim.GeneratedBattle.OpponentData.User != null)
	    {
		    this.OpponentName.SetText(battleSim.GeneratedBattle.OpponentData.User.Name);
		    this.OpponentNameVisit.SetText(battleSim.GeneratedBattle.OpponentData.User.Name);
	    }
	    else
	    {
		    this.OpponentName.SetText("<Missing>");
	    }

	    int starLevels = RTSData.ProtoGlobals.Battle.TrophyCalcData.WinStarPercents.Count;
        this.OpponentTrophies.SetText(battleSim.GeneratedBattle.OpponentData.GetAttackerTrophyDelta(starLevels, FixedPointNumber.One).ToString());
        this.OpponentTrophiesLoss.SetText(battleSim.GeneratedBattle.OpponentData.GetAttackerTrophyDelta(0, FixedPointNumber.Zero).ToString());

        bool cheatMode = PlayerPrefs.GetInt("InstaWinMode", 0) != 0;
        this.InstaWinButton.gameObject.SetActive(cheatMode);
    }

    private void SetupOpponentDataPve(RTSBattleSim battleSim)
    {
        this.OpponentTrophies.gameObject.SetActive(false);
        if (battleSim.GeneratedBattle.OpponentData != null)
        {
            this.OpponentName.SetText(battleSim.GeneratedBattle.OpponentData.Map.FriendlyName);
        }
        else
        {
            this.OpponentName.SetText("<Missing>");
        }

        bool cheatMode = PlayerPrefs.GetInt("InstaWinMode", 0) != 0;
        this.InstaWinButton.gameObject.SetActive(cheatMode);
        this.InstaWinButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Replay layout: the exit button is relabelled, the play button stays hidden until
    /// UpdateReplayButtons first shows it, and a vs label is built from the current replay record
    /// when there is one, before the replay is started.
    /// </summary>
    private void SetupForReplay()
    {
        this.InstaWinButton.gameObject.SetActive(false);
        this.ScoutingPanel.SetActive(false);
        this.SpeedButton.SetActive(true);
        this.VisitPanel.SetActive(false);
        this.BattlePanel.SetActive(true);
        this.PlayButton.SetActive(false);
        this.ExitButton.color = UIManager.Instance.BlueButton;
        this.ExitText.SetText(RTSData.LocString("End_Replay"));

        BFButton btnPlay = this.PlayButton.GetComponent<BFButton>();
        // Each click flips the global replay pause flag and then refreshes which of Play or Pause
        // is visible.
        btnPlay.onClick.AddListener(() =>
        {
            Anvil.ReplayIsPaused = !Anvil.ReplayIsPaused;
            UpdateReplayButtons();
        });

        this.Play.SetActive(false);
        this.Pause.SetActive(false);

        this.ReplayBorder.SetActive(true);

        AttackRecord record = Anvil.BuilderSim.AttackRecordManager.CurrentReplayRecord;
        if (record != null)
        {
            this.ReplayVsLabel.SetText(string.Format("{0}\nvs\n{1}", record.AttackerInfo.Name, record.DefenderInfo.Name));
            this.ReplayVsLabel.gameObject.SetActive(true);
        }

        Anvil.TryToStartReplay();
    }

    private void SetupForAIAutoBattle()
    {
        this.ExitButton.gameObject.SetActive(false);
        this.PowerGrid.SetActive(false);
        this.StarPanel.gameObject.SetActive(false);
        this.ManaContainer.SetActive(false);
        this.Flare.gameObject.SetActive(false);
        this.ScoutingPanel.SetActive(false);
        this.SpeedButton.SetActive(true);
        this.VisitPanel.SetActive(false);
        this.BattlePanel.SetActive(true);
    }

    private void SetupForSandboxMode()
    {
        this.PowerGrid.SetActive(false);
        this.StarPanel.gameObject.SetActive(false);
        this.ManaContainer.SetActive(false);
        this.Flare.gameObject.SetActive(false);
        this.ScoutingPanel.SetActive(false);
        this.SpeedButton.SetActive(true);
        this.VisitPanel.SetActive(false);
        this.BattlePanel.SetActive(true);
    }

    /// <summary>
    /// Outside the first-time flow the countdown starts at the configured auto-start delay; inside
    /// it the value is zero, so Update starts the battle on its first eligible frame.
    /// </summary>
    private void SetupForScoutOrBattle()
    {
        if (Anvil.BuilderSim.QuestManager.IsFTUEComplete)
        {
            TimeUntilBattleStart = RTSData.ProtoGlobals.Battle.SecondsToAutoBattleStart.ToFloat();
        }
        else
        {
            TimeUntilBattleStart = 0f;
        }
    }

    /// <summary>
    /// Walks defender units and keeps the attack-range object of each building with a live visual;
    /// temples, units with instance id -1 and units without a UX mapping are skipped.
    /// SetBuildingRangeBattleMode runs before the range object is read, so what gets collected is
    /// the object it prepares.
    /// </summary>
    private void SetOpponentBuildingAttackRanges()
    {
        _buildingsRadius.Clear();

        foreach (RTSBattleObject battleObject in this.mBattleMode.mBattleSim.DefenderUnits)
        {
            if (!battleObject.IsBuilding || battleObject.ProtoBuilding.Family.Contains("temple") || battleObject.InstanceID == -1 || !mBattleMode.SimIDToUnityMap.ContainsKey(battleObject.InstanceID))
            {
                continue;
            }

            var objectUxInWorld = mBattleMode.SimIDToUnityMap[battleObject.InstanceID];
            if (objectUxInWorld.Visual == null)
            {
                continue;
            }

            objectUxInWorld.Visual.SetBuildingRangeBattleMode();
            if (objectUxInWorld.Visual.BuildingAttackRange == null)
            {
                continue;
            }

            _buildingsRadius.Add(objectUxInWorld.Visual.BuildingAttackRange);
        }
    }

    /// <summary>
    /// For every headquarters, deactivates children named citizen_1 through citizen_6; missing
    /// children are skipped, and a headquarters without a UX object asserts and the loop continues.
    /// </summary>
    private void HideCitizens()
    {
        foreach (RTSBattleObject battleObject in mBattleMode.mBattleSim.ActiveUnits)
        {
            if (battleObject.ProtoBuilding == null || !battleObject.ProtoUnit.Tags[ProtoUnitTag.Headquarters])
            {
                continue;
            }

            // Battle object is an HQ
            RTSBaseObjectUX hqUnitGameObject;
            if (!mBattleMode.SimIDToUnityMap.TryGetValue(battleObject.InstanceID, out hqUnitGameObject))
            {
                BFDebug.Assert("Failed to find UX for HQ: {0}", battleObject);
                continue;
            }

            for (int i = 0; i < 6; i++)
            {
                GameObject citizen = hqUnitGameObject.Visual.gameObject.GetNamedChild("citizen_" + (i + 1));
                if (citizen != null)
                {
                    citizen.SetActive(false);
                }
            }
        }
    }

    private void InitialShareCardSetup()
    {

    }

    /// <summary>
    /// Advances to the next entry of the speed table that fits the current mode, applies its
    /// multiplier as the global base time scale and shows its name; replays use their own table.
    /// </summary>
    public void ClickSpeedChange()
    {
        bool scout = mBattleMode.mBattleSim.IsReplay;
        ProtoGameSpeeds speedData = scout ? RTSData.ProtoGlobals.Battle.ReplayGameSpeeds : RTSData.ProtoGlobals.Battle.GameSpeeds;
        var speedInfo = speedData.FindNextSpeedOrDefault(Anvil.BaseTimeScale);

        float newSpeed = speedInfo.Value.Multiplier;

        Anvil.BaseTimeScale = newSpeed;
        this.SpeedText.SetText(speedInfo.Value.DisplayName);
    }

    /// <summary>
    /// Gathers possible loot into a list. PvP takes every defender building's reward table items.
    /// PvE first picks one table per reward slot: slot i takes the primary table when
    /// BestStarRatingBefore is at most i, otherwise the secondary one if it exists; e.g. a previous
    /// best of 2 with three slots gives secondary tables for slots 0 and 1 and the primary for slot
    /// 2.
    /// </summary>
    private void SetupRewards()
    {
        if (mBattleMode == null || mBattleMode.mBattleSim == null || mBattleMode.mBattleSim.GeneratedBattle == null)
        {
            return;
        }

        List<ProtoRandomItem> loot = new List<ProtoRandomItem>();

        if (mBattleMode.mBattleSim.GeneratedBattle.IsPvp)
        {
            if (this.mBattleMode.mBattleSim.GeneratedBattle.OpponentData == null)
            {
                return;
            }

            List<RTSBattleObject> battleObjects = mBattleMode.mBattleSim.Units;

            foreach (var o in battleObjects)
            {
                if (o != null && o.IsBuilding && o.Team == Team.Defender && o.ProtoBuilding.BuildingRewardId.IsNotNull)
                {
                    loot.AddRange(o.ProtoBuilding.BuildingRewardId.Proto.As<ProtoRandomTable>().mItems);
                }
            }
        }
        else
        {
            List<ProtoId> lootPool = new List<ProtoId>();
            //Loot table depending on stars achieved
            for (int i = 0; i < mBattleMode.mBattleSim.GeneratedBattle.OpponentData.Map.RewardTableIds.Count; i++)
            {
                if (mBattleMode.mBattleSim.GeneratedBattle.BestStarRatingBefore <= i)
                {
                    lootPool.Add(mBattleMode.mBattleSim.GeneratedBattle.OpponentData.Map.RewardTableIds[i]);
                }
                else
                {
                    if (mBattleMode.mBattleSim.GeneratedBattle.OpponentData.Map.SecondaryRewardTableIds.Count > i)
                    {
                        lootPool.Add(mBattleMode.mBattleSim.GeneratedBattle.OpponentData.Map.SecondaryRewardTableIds[i]);
                    }
                }
            }
            //Loot of the individual defender buildings
            if (mBattleMode.mBattleSim.GeneratedBattle.OpponentData != null &&
                mBattleMode.mBattleSim.GeneratedBattle.OpponentData.Map != null)
            {
                if (lootPool != null)
                {
                    if (lootPool != null)
                    {
                        List<RTSBattleObject> defenderUnits = mBattleMode.mBattleSim.Units;

                        foreach (var obj in defenderUnits)
                        {
                            if (obj != null && obj.IsBuilding && obj.Team == Team.Defender &&
                                obj.ProtoBuilding.BuildingRewardId.IsNotNull)
                            {
                                loot.AddRange(obj.ProtoBuilding.BuildingRewardId.Proto.As<ProtoRandomTable>().mItems);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Spawns one mana doober per point at a screen position, laid out in a row 40 units times
    /// scale apart; for manaAdded 3 and scale 1 the x offsets are -60, -20 and +20. Each grows to
    /// 4x after 0.75 s, settles to 1x, then from 1.55 s flies to the mana icon, is destroyed and
    /// plays the mana sound, while the icon pulses to 2x at 2.5 s.
    /// </summary>
    public void SpawnManaDoobers(Vector3 screenPos, int manaAdded, float scale = 1)
    {
        for (int i = 0; i < manaAdded; i++)
        {
            var doob = Instantiate(ManaDooberPrefab);
            doob.SetActive(true);
            Vector3 manaPos = ManaCountIcon.transform.position;
            doob.transform.SetParent(this.gameObject.transform, false);
            doob.transform.localScale = Vector3.zero;
            RectTransform rectTransform = doob.GetComponent<RectTransform>();
            rectTransform.position = new Vector3(screenPos.x + -40 * scale*(manaAdded / 2f) + i * scale*40, screenPos.y, screenPos.z);

            LeanTween.scale(doob.gameObject, new Vector3(4, 4, 4), 0.4f).setEase(LeanTweenType.easeInQuart).setOnComplete(() =>
            {
                LeanTween.scale(doob.gameObject, Vector3.one, 1f).setEase(LeanTweenType.easeOutBack);
            }).setDelay(0.75f);

            LeanTween.move(doob, manaPos, 1f).setDelay(1.55f).setOnComplete(() =>
            {
                Destroy(doob);
                BFAudioManager.PlaySound("ui_mana_bar");
            }).setEase(LeanTweenType.easeInQuart);

            // Cancelling first stops any earlier pulse, so repeated spawns don't stack scale
            // tweens on the icon.
            LeanTween.cancel(ManaCountIcon);
            LeanTween.scale(ManaCountIcon, new Vector3(2, 2, 2), 0.3f).setDelay(2.5f).setOnComplete(() =>
            {
                LeanTween.cancel(ManaCountIcon);
                LeanTween.scale(ManaCountIcon, new Vector3(1, 1, 1), 0.3f);
            });
        }

    }

    /// <summary>
    /// Same animation as the screen-position overload, but the start point is projected from the
    /// building's world position and no scale factor applies. Nothing spawns when there is no
    /// current god.
    /// </summary>
    public void SpawnManaDoobers(RTSBattleObjectUX building, int manaAdded)
    {
        if (Anvil.BuilderSim.GetCurrentGod() == null)
        {
            return;
        }
        for (int i = 0; i < manaAdded; i++)
        {
            var doob = Instantiate(ManaDooberPrefab);
            doob.SetActive(true);
            doob.transform.SetParent(this.transform);
            //Convert Building Location to Screen Percents
            Vector2 ViewportPosition = Anvil.ActiveUX.TerrainVisual.ActiveCamera.WorldToViewportPoint(building.GetVisualPosition());
            RectTransform canvasRect = this.transform.GetComponent<RectTransform>();
            ViewportPosition.x *= canvasRect.sizeDelta.x;
            ViewportPosition.y *= canvasRect.sizeDelta.y;
            ViewportPosition.x -= canvasRect.sizeDelta.x * canvasRect.pivot.x;
            ViewportPosition.y -= canvasRect.sizeDelta.y * canvasRect.pivot.y;
            Vector2 weirdScreenPosition = ViewportPosition;
            //Set Doob Position to Screen Position
            RectTransform rectTransform = doob.GetComponent<RectTransform>();
            rectTransform.anchoredPosition = new Vector3(weirdScreenPosition.x + -40 * (manaAdded / 2f) + i * 40,
                weirdScreenPosition.y, 0);
            //Fix Z offset
            rectTransform.localPosition = new Vector3(rectTransform.localPosition.x, rectTransform.localPosition.y, 0);
            Vector3 manaPos = ManaCountIcon.transform.position;
            doob.transform.localScale = Vector3.zero;
            LeanTween.scale(doob.gameObject, new Vector3(4, 4, 4), 0.4f).setEase(LeanTweenType.easeInQuart).setOnComplete(() =>
            {
                LeanTween.scale(doob.gameObject, Vector3.one, 1f).setEase(LeanTweenType.easeOutBack);
            }).setDelay(0.75f);

            LeanTween.move(doob, manaPos, 1f).setDelay(1.55f).setOnComplete(() =>
            {
                Destroy(doob);
                BFAudioManager.PlaySound("ui_mana_bar");
            }).setEase(LeanTweenType.easeInQuart);

            LeanTween.cancel(ManaCountIcon);
            LeanTween.scale(ManaCountIcon, new Vector3(2, 2, 2), 0.3f).setDelay(2.5f).setOnComplete(() =>
            {
                LeanTween.cancel(ManaCountIcon);
                LeanTween.scale(ManaCountIcon, new Vector3(1, 1, 1), 0.3f);
            });
        }
    }

    /// <summary>
    /// Pushes an image fly-off with no text from the building's Health_Offset child position, using
    /// the material prefab's sprite.
    /// </summary>
    public void SpawnMaterialDoober(RTSBattleObjectUX building)
    {
        UIManager.FlyOffInstance.PushFlyOff(this.DooberPanel.gameObject,
            new FlyOff.FlyOffObject()
            {
                type = FlyOff.FlyOffType.textimage,
                flySpeed = 3.0f,
                sizeOfFlyOff = 2f,
                DontDestroyWithParent = true,
                itemImage = MaterialDooberPrefab.GetComponent<Image>().sprite,
                worldLocation = building.Visual.transform.Find("Health_Offset").position,
                text = string.Empty,
            });
    }

    public void SpawnCardFlyoff(RTSBattleObjectUX building)
    {
    }

    /// <summary>
    /// Instantiates a material doober near the building with a random offset of 0 to 50 on x and y,
    /// scales it to 4x over one second and moves it over three seconds to the prefab's own
    /// position, destroying it on arrival.
    /// </summary>
    public void SpawnMaterialDooberVarient(RTSBattleObjectUX building)
    {
        var doob = GameObject.Instantiate(MaterialDooberPrefab);
        doob.gameObject.SetActive(true);

        doob.SetActive(true);
        doob.transform.SetParent(this.transform, false);
        var randomOffset = new Vector3(UnityEngine.Random.Range(0, 50.0f),
                                        UnityEngine.Random.Range(0, 50.0f),
                                        0);
        Vector3 screenPos = UIHelpers.PositionOffsetFromWorldObject(mTerrainVisual.ActiveCamera,building.Visual, this.transform, randomOffset);

        RectTransform rectTransform = doob.GetComponent<RectTransform>();
        rectTransform.position = screenPos;
        LeanTween.scale(doob, new Vector3(4, 4, 4), 1.0f);

        LeanTween.move(doob, MaterialDooberPrefab.transform.position, 3.0f).setEase(LeanTweenType.easeInBack).setOnComplete(() =>
        {
            UnityEngine.GameObject.Destroy(doob);
        });
    }

	/// <summary>
	/// The message becomes fully opaque at once and then fades out over TweenedMessageFadeTime
	/// seconds in scaled time, so a new message restarts the fade.
	/// </summary>
	private void OnBattleModeErrorMessage(LocalizedString errorMsg)
	{
		TweenedMessage.SetText(errorMsg);
		TweenedMessage.CrossFadeAlpha(1, 0, ignoreTimeScale:false);
		TweenedMessage.CrossFadeAlpha(0, TweenedMessageFadeTime, ignoreTimeScale:false);
	}
    /// <summary>
    /// Extra mana start and end only show or hide the first mana rush fader; all other UX events
    /// are handled by the base alone.
    /// </summary>
    protected override void HandleUXEvent(RTSBaseModeUX.RTSUXEvent uxEvent)
    {
        base.HandleUXEvent(uxEvent);

        switch (uxEvent.Type)
        {
            case RTSBaseModeUX.RTSUXEventType.ExtraManaStart:
                ManaRushFaders[0].Show();
                break;
            case RTSBaseModeUX.RTSUXEventType.ExtraManaEnd:
                ManaRushFaders[0].Hide();
                break;
        }
    }

	protected override void HandleSimEvent(RTSSimEvent simEvent)
    {
        // Builder-sim events are ignored; only battle simulation events reach the switch.
        if (simEvent as RTSBuilderSimEvent != null)
            return;

        switch (simEvent.Type)
        {
            case RTSEventType.BattleStarGained:
				// Each flag that changed since the last event awards a star: AddStar gets the
				// condition index and the running count, e.g. conditions 0 and 2 turning true with
				// no earlier stars call AddStar(0, 0) then AddStar(2, 1) and fire quest events
				// with 1 and 2.
				List<bool> stars = ((BattleStarGainedEvent)simEvent).StarList;
                for (int i = 0; i < stars.Count; i++)
                {
                    if (StarsGained[i] != stars[i])
                    {
                        AddStar(i, mStars++);
						SpawnCardFlyoff(mBattleMode.GetUxObjectByInstanceID(mBattleMode.LastBuildingDestroyed) as RTSBattleObjectUX);
                        Anvil.ActiveUX.QuestManager.FireEvent(new EventDescription("battle_star", mStars.ToString(), string.Empty, string.Empty)); 
                    }
                }
				// Kept by reference, so the next event is compared against this list.
				StarsGained = stars;
				break;

            case RTSEventType.UserActivatedAbilityResult:
                InvokeUserActivatedAbilityResponseEvent responseEvent = simEvent as InvokeUserActivatedAbilityResponseEvent;
                // Any result other than Success shows a localised failure message through the
                // fading message label.
                if (responseEvent.Result != InvokeUserActivatedAbilityResponseEvent.ResultCode.Success)
                {
					OnBattleModeErrorMessage(RTSData.LocString("Ability_failed_to_activate"));
                }
                break;
            case RTSEventType.CooldownStart:

                //set button state for god power and all cards in hand
                GodPower.RefreshCooldownStates();
                foreach (var button in _powerButtons.Keys)
                {
                    button.RefreshCooldownStates();
                }

                break;
            case RTSEventType.AbilityCast:
                AbilityCastEvent abilityCastEvent = simEvent as AbilityCastEvent;

                // Only the first button whose power index matches the cast is refreshed; the god
                // power is refreshed in every case.
                foreach (var button in _powerButtons.Keys)
                {
                    if (button.PowerIndex == abilityCastEvent.PowerCast)
                    {

                        button.RefreshCooldownStates();
                        break;
                    }
                }
                GodPower.RefreshCooldownStates();
                break;
            case RTSEventType.ManaRushAvailable:
                this.ActivateManaRush();
                break;
            case RTSEventType.AddCard:
                this.UpdateDeck();
                break;
            case RTSEventType.BattleEndingSoonCanBePredicted:
                foreach (var button in _powerButtons)
                {
                    button.Key.RefreshCooldownStates();
                }

                break;
            case RTSEventType.Attack:
                AttackEvent attack = (AttackEvent)simEvent;
                // Only attacks from units tied to an ability refresh the cards whose activatable
                // ability is that same ability.
                if (attack.Attacker.HasUnitId)
                {
                    foreach (var button in _powerButtons)
                    {
                        var ability = button.Key.ActivatableAbility;
                        if (ability == attack.Attacker.Ability) //abilities
                        {
                            button.Key.RefreshCooldownStates();
                        }
                    }
                }
                break;
            case RTSEventType.SummonUnit:
                SummonUnitEvent su = (SummonUnitEvent)simEvent;
                // When a summoned unit's group reaches its card's deploy limit, the selection is
                // cleared unless the card is a hero, and the card is bound to the group's first
                // unit; a limit of zero never triggers this.
                RTSUnitGroup grp = Anvil.BattleSim.InstanceTable.GetUnitByInstanceID(su.InstanceId).AssignedUnitGroup;

                if (grp != null)
                {
                    foreach (var button in _powerButtons)
                    {
                        var card = button.Value.Ability;
                        int limit = card.ProtoCard.DeployLimit;
                        if (card.Proto.Id == grp.CastAbilityId && limit > 0 && grp.UnitsActive >= limit)
                        {
                            if(!(button.Key.CardReference.ProtoUnit.Tags[ProtoUnitTag.Hero]))
                            {
                                this.ClearAbilitySelection();
                            }
                            button.Key.SetActiveGameObject(grp.Units[0]);
                        }
                    }
                }

                break;
            case RTSEventType.UnitDied:
                UnitDiedEvent ude = (UnitDiedEvent)simEvent;
                RTSBattleObject deadUnit = Anvil.BattleSim.InstanceTable.GetUnitByInstanceID(ude.TargetId);
                // For a dead attacker, the killing ability's buff FX, when its ability has a UX
                // proto, plays on the dead unit's own UX object offset two units up. Any card
                // whose unit type matches the dead unit then triggers a deck update, since
                // GetDeployCount only counts groups that still have active units.
                if (deadUnit != null && deadUnit.Team == Team.Attacker)
                {
                    RTSAbility ability = ude.Instigator.Ability;
                    if (ability != null)
                    {
                        ProtoAbilityUx proto = ability.Proto.UxId.Proto as ProtoAbilityUx;
                        if (proto != null)
                        {
                            RTSBattleObjectUX instigator = Anvil.ActiveUX.GetUxObjectByInstanceID(ude.TargetId) as RTSBattleObjectUX;
                            if (instigator != null)
                            {
                                string prefab = proto.BuffFx;
                                string atachPoint = proto.BuffFxAttach;
                                instigator.PlayFx(prefab, atachPoint, new Vector3(0, 2, 0));
                            }
                        }
                    }

                    if (deadUnit.Team == Team.Attacker)
                    {
                        foreach (var button in _powerButtons)
                        {
                            PlayableCard playableCard = button.Key;
                            ProtoUnit playableCardUnit = playableCard.CardData != null ? playableCard.CardData.GetAssociatedProtoUnit() : null;
                            if (playableCardUnit != null && playableCardUnit == deadUnit.ProtoUnit)
                            {
                                this.UpdateDeck();
                            }
                        }
                    }
                }

                break;
        }
    }

    /// <summary>
    /// Recomputes every card's deploy badge, darkening and flip, then the god power's state;
    /// skipped while scouting. For a card with limit 3 and one group deployed, deploysLeft is 2 and
    /// the badge reads x2; a limit of 0 means unlimited, deploysLeft is -1 and the badge is hidden.
    /// </summary>
    private void UpdateDeck()
    {
        if (IsScouting)
        {
            return;
        }

        RTSBattleSim sim = mBattleMode.mBattleSim;
        RTSArmy attackingArmy = sim.mAttackingArmy;
        foreach (var pair in _powerButtons)
        {
            int powerIdx = pair.Key.PowerIndex;

            int deployLimit = pair.Value.Card.CardProto.DeployLimit;
            int deploysLeft = deployLimit > 0
                ? deployLimit - GetDeployCount(attackingArmy.GetAbilityForIdx(powerIdx).Proto)
                : -1;

            if (pair.Key.CastsLeft != null)
            {
                if (deployLimit > 0 && deploysLeft > 0)
                {
                    pair.Key.CastsLeft.SetText(string.Format("x{0}", deploysLeft));
                    pair.Key.CastsLeft.gameObject.SetActive(true);
                    pair.Key.CastsLeftBanner.gameObject.SetActive(true);
                }
                else
                {
                    pair.Key.CastsLeft.SetText(string.Empty);
                    pair.Key.CastsLeft.gameObject.SetActive(false);
                    pair.Key.CastsLeftBanner.gameObject.SetActive(false);
                }
            }

            // A card darkens when its cost can't be paid, its positive deploy limit is used up, or
            // it is consumable and its lost durability has reached its starting durability.
            pair.Key.SetDarkened(!attackingArmy.CanPayAbilityCost(powerIdx) ||
                                 (deployLimit > 0 && deploysLeft <= 0) ||
                                 (pair.Value.Card.CardProto.IsConsumable &&
                                  pair.Value.DurabilityLost >= pair.Value.StartOfBattleDurability));

            ProtoUnit ta = pair.Key.CardReference.ProtoUnit;

            // Hero cards use their own flip; both kinds flip over only when a positive deploy
            // limit is exhausted and flip back otherwise.
            if(ta != null && ta.Tags[ProtoUnitTag.Hero])
            {
                if (deployLimit > 0 && deploysLeft <= 0)
                {
                    pair.Key.HeroFlip(true);
                }
                else
                {
                    pair.Key.HeroFlip(false);
                }
            }
            else
            {
                if (deployLimit > 0 && deploysLeft <= 0)
                {
                    pair.Key.Flip(true);
                }
                else
                {
                    pair.Key.Flip(false);
                }
            }
          pair.Key.RefreshCooldownStates();
        }

        // While the quest manager hides the god power button, its state is left untouched.
        if (EVVONEX.Anvil.Anvil.BuilderSim.QuestManager != null && EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.IsButtonHidden(GodPower.name))
        { }
        else
        {
            GodPower.SetDarkened(!attackingArmy.CanPayAbilityCost(GodPower.PowerIndex));
            var godpowerCooldown = attackingArmy.IsAbilityOnCooldown(GodPower.PowerIndex,sim.CurrentGameTime);
            // WasOnCooldown turns the cooldown level into edges: the godPowerCharged quest event
            // fires once with false on entering cooldown and once with true on leaving it,
            // together with the matching FX change.
            if (godpowerCooldown && !GodPower.WasOnCooldown)
            {
				GodPower.DisableOffCooldownFx();
				Anvil.ActiveUX.QuestManager.FireEvent(new EventDescription("godPowerCharged", "false", string.Empty, string.Empty));
				GodPower.WasOnCooldown = true;
            }
            else if(!godpowerCooldown && GodPower.WasOnCooldown)
            {
                GodPower.SpawnActivateOffCooldownFX(attackingArmy.BattleAbilities[0]);
                Anvil.ActiveUX.QuestManager.FireEvent(new EventDescription("godPowerCharged", "true", string.Empty, string.Empty));
                GodPower.WasOnCooldown = false;
            }
        }
    }

    /// <summary>
    /// Counts non-free unit groups with at least one active unit that were cast by the given
    /// ability; a group whose units have all died no longer counts toward the deploy limit.
    /// </summary>
    private int GetDeployCount(ProtoAbility ability)
    {
        int count = 0;
        foreach (RTSUnitGroup unit in Anvil.BattleSim.UnitGroups)
        {
            if (!unit.IsFree && unit.UnitsActive > 0 && unit.CastAbilityId == ability.Id)
            {
                ++count;
            }
        }
        return count;
    }

    /// <summary>
    /// Does nothing while the first-time flow is incomplete unless this battle is itself the
    /// first-time battle. Otherwise the slider hides three seconds after its show callback runs,
    /// every mana rush fader shows, and the timer turns bold yellow.
    /// </summary>
    public void ActivateManaRush()
    {
        if (Anvil.BuilderSim.QuestManager.IsFTUEComplete == false
            && Anvil.BattleSim.GeneratedBattle.IsFTUEBattle == false)
        {
            return;
        }

        this.ManaRushSlider.Show(
            () => LeanTween.delayedCall(3f, () => this.ManaRushSlider.Hide())
        );

        foreach (var fader in ManaRushFaders)
        {
            fader.Show();
        }

        ManaRushFX3.SetGameObjectActive(true);
        TimeRemaining.color = Color.yellow;
        TimeRemaining.fontStyle = FontStyles.Bold;
    }

    public void HighlightManaBar()
    {
        foreach (var fader in ManaRushFaders)
        {
            fader.Show();
        }
    }

    public void UnhighlightManaBar()
    {
        foreach (var fader in ManaRushFaders)
        {
            fader.Hide();
        }
    }

    /// <summary>
    /// One-shot per overlay through _endingSoonShown; the slider hides two seconds after its show
    /// callback, the fader shows, a sound plays and the timer turns bold red.
    /// </summary>
    private void ActivateEndingSoon()
    {
        this.EndingSoonSlider.Show(() => LeanTween.delayedCall(2f, () => this.EndingSoonSlider.Hide()));
        this.EndingSoonFader.Show();
        BFAudioManager.PlaySound("ui_ending_soon");
        TimeRemaining.color = Color.red;
        TimeRemaining.fontStyle = FontStyles.Bold;
        _endingSoonShown = true;
    }

    /// <summary>
    /// Destroys the terrain visual and every bound card object before the base cleanup;
    /// LeanTween.cancelAll then stops every tween in the scene, not only this overlay's.
    /// </summary>
    public override void Cleanup()
    {
        mTimeRemainingAnimator = null;
        if (mTerrainVisual != null)
        {
            mTerrainVisual.CleanUp();
            Destroy(mTerrainVisual.gameObject);
            mTerrainVisual = null;
        }

        foreach (PlayableCard uxObject in _powerButtons.Keys)
        {
            Destroy(uxObject.gameObject);
        }
        _powerButtons.Clear();

        base.Cleanup();
        LeanTween.cancelAll();
    }

    /// <summary>
    /// _lastEndingSoonTime keeps the countdown sound from repeating within the same second;
    /// _endingSoonShown makes ActivateEndingSoon run once.
    /// </summary>
    private int _lastEndingSoonTime = -1;
    private bool _endingSoonShown;

    /// <summary>
    /// Acts only when the label is active and the value changed. Above 10 seconds the EndingSoon
    /// animator flags are cleared; at 10 or fewer they are set when the animators are active, and a
    /// countdown sound plays once per distinct second. At 14 or fewer the ending-soon banner shows
    /// once; from 10 down to 1 the big counter slams in, gold above 3 and red at 3 or fewer, and at
    /// 0 it hides.
    /// </summary>
    public void SetTimeRemaining(int seconds, bool secondsAdded = false)
    {
        if (!TimeRemaining.isActiveAndEnabled)
        {
            return;
        }
        if (seconds != mLastUpdateTimeRemaining)
        {
            mLastUpdateTimeRemaining = seconds;
            // When time was added, the new value goes to both animators along with the
            // SecondsAdded trigger.
            if (secondsAdded && mTimeRemainingAnimator.isActiveAndEnabled)
            {
                mTimeRemainingAnimator.SetInteger("NewTime", seconds);
                mTimeRemainingAnimator.SetTrigger("SecondsAdded");

                if (RedBorderAnimator.isActiveAndEnabled)
                {
                    RedBorderAnimator.SetInteger("NewTime", seconds);
                    RedBorderAnimator.SetTrigger("SecondsAdded");
                }


            }
            if (seconds > 10)
            {
                if (mTimeRemainingAnimator.isActiveAndEnabled)
                {
                    mTimeRemainingAnimator.SetBool("EndingSoon", false);
                }
                if (RedBorderAnimator.isActiveAndEnabled)
                {
                    RedBorderAnimator.SetBool("EndingSoon", false);
                }
            }
            else
            {
                if (seconds < 20)
                {
                    if (mTimeRemainingAnimator.isActiveAndEnabled)
                    {
                        mTimeRemainingAnimator.SetBool("EndingSoon", true);
                        if (RedBorderAnimator.isActiveAndEnabled)
                        {
                            RedBorderAnimator.SetBool("EndingSoon", true);
                        }
                    }
                }
                else
                {
                    if (mTimeRemainingAnimator.isActiveAndEnabled)
                    {
                        mTimeRemainingAnimator.SetBool("EndingSoon", false);
                        if (RedBorderAnimator.isActiveAndEnabled)
                        {
                            RedBorderAnimator.SetBool("EndingSoon", false);
                        }
                    }
                }

                if (_lastEndingSoonTime != seconds)
                {
                    BFAudioManager.PlaySound("ui_ending_soon_countdown");
                }
                _lastEndingSoonTime = seconds;
            }
            this.TimeRemaining.SetText(UIHelpers.GetTimeRemaining(seconds));

            if (seconds <= 14)
            {
                if (!_endingSoonShown)
                {
                    ActivateEndingSoon();
                }
                if (seconds <= 0)
                {
                    EndingSoonCounter.gameObject.SetActive(false);
                }
                else if (seconds <= 10)
                {
                    EndingSoonCounter.SetText(seconds.ToString());
                    EndingSoonCounter.gameObject.SetActive(true);
                    EndingSoonSlam.Show(() => LeanTween.delayedCall(0.3f, () => this.EndingSoonSlam.Hide()));
                    EndingSoonCounter.colorGradientPreset = seconds <= 3 ? Red : Gold;
                }
            }
        }
    }

    /// <summary>
    /// Toggles the star-condition panel and shows or hides every collected building attack range to
    /// match, with an open or close sound.
    /// </summary>
    public void ClickShowScoutingReport()
    {
        StarIndicatorPanel.gameObject.SetActive(!StarIndicatorPanel.gameObject.activeSelf);
        ToggleBuildingsRange(this.StarIndicatorPanel.gameObject.activeSelf);
        BFAudioManager.PlaySound(StarIndicatorPanel.gameObject.activeSelf ? "ui_button_open" : "ui_button_close");
    }

    private void ToggleBuildingsRange(bool on)
    {
        foreach (var building in _buildingsRadius)
        {
            building.SetActive(on);
        }
    }

    /// <summary>
    /// Each frame measures and logs frame time, runs the auto-start countdown, drains the star
    /// animation queue, refreshes the FPS readout every ten frames, and, while the battle runs or
    /// stars still animate, updates timer, destruction and the idle-units warning.
    /// </summary>
    protected override void Update()
    {
        if (mBattleMode.mBattleSim == null)
        {
            return;
        }

        base.Update();

        // Stop, read, reset and start measures the interval since the previous Update; on the very
        // first frame the stopwatch was never started, so it reads 0.
        mStopwatch.Stop();
        mDeltaTimeHistory[mDeltaTimeIndex] = mStopwatch.ElapsedMilliseconds / 1000f;
        Anvil.Session.ClientMetrics.LogMetricHistogram(RTSData.ProtoGlobals.Battle.LogLevelForSharedUpdate, "BattleFrameTimeHist", mStopwatch.ElapsedMilliseconds, 5, 0, 60, mBattleMode.mBattleSim.IsBattleRunning ? "battle" : "non-battle", mBattleMode.mBattleSim.IsBattleRunning ? mBattleMode.mBattleSim.mSharedUpdateTimerSubType1 : null);
        Anvil.Session.ClientMetrics.LogMetric(RTSData.ProtoGlobals.Battle.LogLevelForSharedUpdate, "BattleFrameTime", mStopwatch.ElapsedMilliseconds, mBattleMode.mBattleSim.IsBattleRunning ? "battle" : "non-battle", mBattleMode.mBattleSim.IsBattleRunning ? mBattleMode.mBattleSim.mSharedUpdateTimerSubType1 : null);
        mStopwatch.Reset();
        mStopwatch.Start();

        // The countdown runs only in a live battle that is neither running nor ended, not already
        // starting, and only when the DontAutoStartBattle pref is 0.
        if (!Anvil.BattleSim.IsReplay
            && !IsScouting
            && _battleStarting == false
            && PlayerPrefs.GetInt("DontAutoStartBattle", 0) == 0
            && Anvil.BattleSim.mBattleRunning == false
            && Anvil.BattleSim.SimEndReached == false)
        {
            if (!SpellTitle.gameObject.activeInHierarchy)
            {
                SpellTitle.gameObject.SetActive(true);
                SpellSubtitle.gameObject.SetActive(true);

            }

            TimeUntilBattleStart -= Time.deltaTime;
            SpellTitle.SetText(RTSData.LocString("Battle Starts In"));
            // The remaining time is cut to whole seconds for display, e.g. 4.7 shows as 4.
            SpellSubtitle.SetText(UIHelpers.GetTimeRemaining((int)TimeUntilBattleStart));

            // At or below zero the prompts are cleared, a started message fades in and out, and
            // the auto-start command is sent to the simulation.
            if (TimeUntilBattleStart <= 0f)
            {
                SpellTitle.SetText(string.Empty);
                SpellSubtitle.SetText(string.Empty);
                OnBattleModeErrorMessage(RTSData.LocString("Battle_Started!"));
                RTSBattleSimExtensions.SimCommandBattleAutoStartCommand(Anvil.BattleSim);
            }
        }

        UntilVictoryMessageFinished -= Time.deltaTime;
        if (UntilVictoryMessageFinished < 0f)
        {
            UntilVictoryMessageFinished = 0f;
        }

        // After the tenth sample the index wraps and the readout is rebuilt: average FPS is sample
        // count divided by summed seconds, e.g. ten frames totalling 0.5 s read 20.0, followed by
        // the lowest and highest FPS as 1/max and 1/min. The text stays empty unless the FPSShow
        // pref is non-zero.
        if (++mDeltaTimeIndex >= mDeltaTimeHistory.Length)
        {
            mDeltaTimeIndex = 0;

            float averageDeltaTime = 0f;
            float minDeltaTime = mDeltaTimeHistory[0];
            float maxDeltaTime = mDeltaTimeHistory[0];
            for (int i = 0; i < mDeltaTimeHistory.Length; i++)
            {
                averageDeltaTime += mDeltaTimeHistory[i];
                minDeltaTime = Mathf.Min(minDeltaTime, mDeltaTimeHistory[i]);
                maxDeltaTime = Mathf.Max(maxDeltaTime, mDeltaTimeHistory[i]);
            }

            // Flooring the shortest interval at 0.00001 keeps 1/min finite when a sample reads
            // zero, such as the first frame.
            minDeltaTime = Mathf.Max(minDeltaTime, 0.00001f);
            string l_FPS = (PlayerPrefs.GetInt("FPSShow", 0) == 0) ? string.Empty : string.Format("{0:F1} ({1:F1},{2:F1})", mDeltaTimeHistory.Length / averageDeltaTime, 1 / maxDeltaTime, 1 / minDeltaTime);
            this.FPSDisplay.text = l_FPS;
        }

        if (mBattleMode.mBattleSim.mBattleRunning || UntilVictoryMessageFinished > 0)
        {
            int displayTime = mBattleMode.mBattleSim.BattleTimeRemaining.IntSeconds();

            if (mBattleMode.mBattleSim.BattleTimerEnabled)
            {
                SetTimeRemaining(displayTime);
            }
            else
            {
                this.TimeRemaining.SetText(string.Empty);
            }

            // Destruction is DamagePercent times one hundred as an integer, e.g. 0.47 becomes 47%;
            // with no initial buildings it stays 0. The label is rewritten only when the value
            // changes.
            int percent = 0;
            if(mBattleMode.mBattleSim.Summary.InitialBuildingCount > 0)
            {
                percent = (mBattleMode.mBattleSim.Summary.DamagePercent * FixedPointNumber.OneHundred).ToInt();
            }
            if (mLastUpateDestructionPercentage != percent)
            {
                mLastUpateDestructionPercentage = percent;
				this.Destruction.SetText(percent + "%");
            }

            if (mBattleMode.mBattleSim.mAttackingArmy.CurrentPowerPoints != mLastUpdateManaRemaining)
            {
                mLastUpdateManaRemaining = mBattleMode.mBattleSim.mAttackingArmy.CurrentPowerPoints;
            }

			// Once the idle-units end time is known, the warning appears only under 7 seconds and
			// only when the count drops, so 6, 5 and 4 each show once; an invalid end time resets
			// the tracker to -1.
			if (mBattleEndTimeDueToIdleUnits.GameTimerIsValid())
			{
				displayTime = (mBattleEndTimeDueToIdleUnits - mBattleMode.mBattleSim.CurrentGameTime).IntSeconds();

				if (displayTime < 7)
				{
	                if (mLastUpdateTimeRemainingUntilIdleUnitsEnd == -1 || displayTime < mLastUpdateTimeRemainingUntilIdleUnitsEnd)
	                {
	                    mLastUpdateTimeRemainingUntilIdleUnitsEnd = displayTime;

	                    mBattleMode.ShowErrorMessage(RTSData.LocStringFormat("Ending due to idle units", displayTime));
	                }
	            }
			}
            else
			{
                mLastUpdateTimeRemainingUntilIdleUnitsEnd = -1;
            }
        }
    }

    /// <summary>
    /// First display only: activates and initialises the terrain, starts the defender god's ambient
    /// loop, fires uiBattleLoaded, and prepares the tips slider. The panel fader shows for
    /// scouting, replays, AI battles, or when SkipScouting is set and the player BFID is -1.
    /// </summary>
    public override void Show()
    {
        if (!this.ShownBefore)
        {
            this.StarIndicatorPanel.gameObject.SetActive(false);
            mTerrainVisual.gameObject.SetActive(true);
            mTerrainVisual.Initialize();
            ProtoGod opponentGod = mBattleMode.mBattleSim.GeneratedBattle.DefenderGod;
            BFAudioManager.PlaySoundOnLoopingChannel(BFAudioManager.LoopingChannels.Ambient1, opponentGod.AmbientSound, 1.0f, 0);
            UIManager.Instance.DialogNameToPopLoadScreen = string.Empty;
            mBattleMode.QuestManager.FireEvent(new EventDescription("uiBattleLoaded", string.Empty,string.Empty, string.Empty));

            QuestMessage.ShowCurrentQuestMessaging(mBattleMode);

            if (IsScouting || mBattleMode.mBattleSim.IsReplay || mBattleMode.mBattleSim.GeneratedBattle.IsAIAutoBattle || (PlayerPrefs.GetInt("SkipScouting", 0) != 0 && Anvil.BuilderSim.Player.BFID == -1))
            {
                this.PanelFader.Show(null, true);
            }

            this.Clouds.SetActive(true);
            int displayTime = Anvil.BattleSim.MaxDuration.IntSeconds();
            SetTimeRemaining(displayTime);

            if (IsScouting)
            {
                UIManager.Instance.FinishTransitionMetric("Scout");
            }

            // The slider is moved once to x = -(x / 2) and y = 0, and the anchored position it
            // ends up at becomes its hide position, so Hide returns it there.
            this.TipsSlider.transform.position = new Vector3(-(this.TipsSlider.transform.position.x / 2), 0, this.TipsSlider.transform.position.z);
            this.TipsSlider.HidePos = ((RectTransform)this.TipsSlider.transform).anchoredPosition;

            if (TipsButton.activeSelf)
            {
                if (RTSData.ProtoGlobals.ScoutTipsOnByDefault)
                {
                    OnTipsButtonClicked(false);
                }
            }
        }

		base.Show();

        // Replays deal the full hand through a LeanTween delayed call one frame-length later,
        // after base.Show has run.
        if ( Anvil.BattleSim.IsReplay )
        {
            LeanTween.delayedCall( Time.deltaTime, () => DealCards( true ));
        }
	}

	/// <summary>
	/// If any active first-time quest defines a camera move on activation, both the HQ pan and the
	/// load-screen pop are left out. Otherwise scouting, replays and AI battles pan to the
	/// headquarters over half a second, and the load screen is popped with 0.5 passed as its
	/// argument.
	/// </summary>
	public void OnBattleEnterModeComplete()
	{
		RTSBaseObjectUX taggedHQ = Anvil.ActiveUX.FindFirstObjectUXByTag(ProtoUnitTag.Headquarters);
		bool foundCameraMove = false;

		if (taggedHQ != null && !Anvil.BuilderSim.QuestManager.IsFTUEComplete && Anvil.BuilderSim.QuestManager.GetFirstActiveFtueQuest() != null)
		{
			var ftues = new List<QuestInstance>();
			Anvil.BuilderSim.QuestManager.GetActiveFtueQuests(ref ftues);
			foreach (var ftue in ftues)
			{
				if (ftue.Proto.CameraMoveOnActivation != null)
				{
					foundCameraMove = true;
				}
			}
		}

		if (!foundCameraMove)
		{
			if (IsScouting || mBattleMode.mBattleSim.IsReplay || mBattleMode.mBattleSim.GeneratedBattle.IsAIAutoBattle)
			{
				//Uniform Tween time 
				Anvil.ActiveUX.TerrainVisual.ActiveCameraControl.PanToBuilding(taggedHQ, 0, focusOnObject:false, animateBelowTerrain:false, minDuration: 0.5f, tweenTime:0.5f);
			}

			UIManager.Instance.PopLoadScreen(0.5f);
		}
    }

    #region SPREADING CARDS
    /// <summary>
    /// Fans the hand around CardPanelCenter and animates each card to its new pose. SpreadOut sets
    /// the final poses first; the tween then starts from the first card's parent position and
    /// rotation when withConsumable is true, or from each card's previous position and rotation
    /// when false, re-fanning the remaining cards.
    /// </summary>
    public void DealCards( bool withConsumable = true )
    {
        var cardsToSpread = withConsumable ? _cardsToSpread : _cardsToSpreadNoConsumable;
        List<Vector3> startPosition = new List<Vector3>();
        foreach (var t in cardsToSpread)
        {
            startPosition.Add(t.position);
        }

        // Arc height scales with half the card count using integer division, e.g. 7 cards give 3
        // times yMaxMultiplier, which is 75 with the default 25.
        UIHelpers.SpreadOut(cardsToSpread, CardPanelCenter.position, XSpread, yMaxMultiplier * (cardsToSpread.Count/2), 0, angleIncrements, false);

        for (int i = 0; i < cardsToSpread.Count; i++)
        {
            bool special = withConsumable == false;
            var card = cardsToSpread[i];
            var startPos = special ? startPosition[i] : cardsToSpread[0].parent.transform.position;
            var endPos = card.position;

            var startRot = special ? card.localEulerAngles : cardsToSpread[0].localEulerAngles;
            var endRot = card.localEulerAngles;

            // A z angle above 180 is mapped to its negative equivalent so the rotation tween takes
            // the short way, e.g. 350 becomes -10 instead of sweeping back through 180.
            if (endRot.z > 180)
            {
                endRot = new Vector3(0, 0, endRot.z - 360);
            }
            if (startRot.z > 180)
            {
                startRot = new Vector3(0, 0, startRot.z - 360);
            }


            LeanTween.value(card.gameObject, (Action<Vector3>)(a => { card.position = a; }), startPos, endPos, tweenTime).setEase(fanTween);
            LeanTween.value(card.gameObject, (Action<Vector3>)(a => { card.localEulerAngles = a; }), startRot, endRot, tweenTime).setEase(fanTween);

        }

    }
    #endregion

    /// <summary>
    /// Leaving the overlay always restores normal time scale.
    /// </summary>
    public override void Hide()
    {
        base.Hide();

        //Reset Time Scale to normal
        Anvil.BaseTimeScale = 1.0f;
    }

    public void HideStuffHack()
    {
        // Hack for the visit screen which doesn't execute a power it just views the base
        // we need to hide all dialogs
        if (UIManager.Instance.IsDialogOnStack<InspectCardDialog>())
        {
            UIManager.Instance.PopDialog<InspectCardDialog>();
        }
        for (int i = 0; i < base.gameObject.transform.childCount; i++)
        {
            var child = base.gameObject.transform.GetChild(i);
            child.gameObject.SetActive(false);
        }
        this.ManaSlider.gameObject.SetActive(false);
        ManaContainer.SetActive(false);
        this.Flare.gameObject.SetActive(false);
        this.PowerGrid.SetActive(false);
        this.StarPanel.gameObject.SetActive(false);
        UIManager.Instance.HideTooltips();

        //Reset Time Scale to normal
        Anvil.BaseTimeScale = 1.0f;
        // need to hide healthindicators too because they are not children
        foreach (HealthIndicator healthIndicator in mBattleMode.HealthIndicators)
        {
            if (healthIndicator != null)
            {
                healthIndicator.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// On each regained focus while scouting outside sandbox, the hand is rebuilt from the builder
    /// army and the battle button refreshed; the _cards cache keeps the rebuild from duplicating
    /// card objects.
    /// </summary>
    public override void OnFocused()
    {
        base.OnFocused();
        mTerrainVisual.CameraGroundTransform.SetActive(true);

        if (IsScouting && !mBattleMode.mBattleSim.SandboxMode)
        {
            PopulatePowerButtons();
            this.ExitText.SetText(RTSData.LocString("Leave"));
            UpdateBattleButton();
        }
    }

    /// <summary>
    /// Without a pending start command (live battle or replay) a confirmation box appears. On
    /// confirm, a running battle with time left sends the exit-battle command and stops there; a
    /// battle not yet started or a replay goes through a load screen that pops this overlay and
    /// returns from scouting. While scouting before the game starts, that same return runs at once
    /// without a prompt.
    /// </summary>
    public override void OnExitButtonClicked()
    {
        if (StartBattleCmd == null)
        {
            ProtoPropertyBag data = RTSData.LoadedData.GetProtoObject<ProtoPropertyBag>("ui_load_screen_text", false);
            string loadingText = data.GetString("text", null);

            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckAndX,
                    mBattleMode.mBattleSim.IsReplay ? RTSData.LocString("leave_replay") : RTSData.LocString("leave_battle"),
                    mBattleMode.mBattleSim.IsReplay ? RTSData.LocString("leave_replay_message") : RTSData.LocString("leave_battle_message"),
                    () =>
                    {
                        if (StartBattleCmd == null && !mBattleMode.mBattleSim.SandboxMode)
                        {
                            if (!mBattleMode.mBattleSim.IsReplay)
                            {
                                if (mBattleMode.mBattleSim.mBattleRunning && !mBattleMode.mBattleSim.SimEndReached)
                                {
                                    if (mBattleMode.mBattleSim.BattleTimeRemaining.TotalSeconds > 0)
                                    {
                                        Anvil.BaseTimeScale = 1.0f;
                                        if ((mBattleMode.mBattleSim.SimEndReached == false)
                                            && (mBattleMode.mBattleSim.BattleTimeRemaining.TotalSeconds > 0))
                                        {
                                            mBattleMode.mBattleSim.SimCommandExitBattle();
                                        }
                                        return;
                                    }
                                }
                            }
                        }
                        if (!mBattleMode.mBattleSim.GameHasStarted || mBattleMode.mBattleSim.IsReplay)
                        {
                            Anvil.BaseTimeScale = 1.0f;
                            UIManager.Instance.PushLoadScreenWithCallback( () =>
                                                                           {
                                                                               UIManager.Instance.PopDialog<BattleOverlay>();

                                                                               mBattleMode.mBattleSim.ReturnFromScouting();
                                                                           }, loadingText );
                        }
                    }, null);
        }
        else if (!mBattleMode.mBattleSim.GameHasStarted)
        {
            ProtoPropertyBag data = RTSData.LoadedData.GetProtoObject<ProtoPropertyBag>("ui_load_screen_text", false);
            string loadingText = data.GetString("text", null);

            Anvil.BaseTimeScale = 1.0f;
            UIManager.Instance.PushLoadScreenWithCallback( () =>
                                                           {
                                                               UIManager.Instance.PopDialog<BattleOverlay>();

                                                               mBattleMode.mBattleSim.ReturnFromScouting();
                                                           }, loadingText );
        }
    }

    /// <summary>
    /// One line per condition, each ending with a newline, including the last.
    /// </summary>
    public static string GetStarConditionsText(List<ProtoMap.StarConditionData> conds)
    {
        StringBuilder sb = new StringBuilder();

        foreach (var cond in conds)
        {
            sb.Append(GetStarConditionString(cond));
            sb.AppendLine();
        }

        return sb.ToString();
    }

    /// <summary>
    /// Builds the localised text for a star condition; completed switches the wording to past
    /// tense. Kill conditions must name exactly one unit tag, whose first set bit picks the text,
    /// e.g. the Wall tag gives Destroy all Walls, or Destroyed all Walls! once completed. Any other
    /// bit count asserts and leaves the text empty.
    /// </summary>
    public static LocalizedString GetStarConditionString(ProtoMap.StarConditionData data, bool completed = false)
    {
        LocalizedString text = LocalizedString.Empty;
        switch (data.Type)
        {
            case ProtoMap.StarConditionType.Destruction:
                text = RTSData.LocStringFormat("% Destruction", data.ParamNumeric);
                break;
            case ProtoMap.StarConditionType.Quick:
                string pre = string.Empty;
                if (completed)
                {
                    pre += "Quick Victory! ";
                }
                // Quick conditions pass ParamNumeric into the format, with Quick Victory! in front
                // once completed.
                pre += "Victory in less than";

                text = RTSData.LocStringFormat(pre, data.ParamNumeric);
                break;
            case ProtoMap.StarConditionType.Kill:
                if (data.ParamBitVector.Cardinality != 1)
                {
                    BFDebug.Assert("data.ParamBitVector.Cardinality == 1");
                }
                else
                {
                    string destroyedOrKilled = completed ? "Destroyed" : "Destroy";
                    string killed = completed ? "Killed" : "Kill";
                    string killText = string.Empty;
                    int bitIdx = data.ParamBitVector.NextBitIndex(-1);
                    if (bitIdx == ProtoUnitTag.Building)
                    {
                        killText = destroyedOrKilled + " all Buildings";
                    }
                    else if (bitIdx == ProtoUnitTag.Wall)
                    {
                        killText = destroyedOrKilled + " all Walls";
                    }
                    else if (bitIdx == ProtoUnitTag.Defense)
                    {
                        killText = killed + " all Defense Units";
                    }
                    else if (bitIdx == ProtoUnitTag.Resource)
                    {
                        killText = destroyedOrKilled + " all Resource Buildings";
                    }
                    else if (bitIdx == ProtoUnitTag.Temple)
                    {
                        killText = destroyedOrKilled + " Temple";
                    }
                    else
                    {
                        killText = "Kill all UNKNOWN";
                    }

                    if (completed)
                    {
                        killText += "!";
                    }
                    text = RTSData.LocString(killText);
                    break;
                }
                break;
            default:
                text = RTSData.LocString("get star");
                break;
        }
        return text;
    }

    /// <summary>
    /// Sets button and panels per mode: the battle button is hidden for replays and AI battles; a
    /// live battle shows the battle panel, speed button and mana; scouting shows the battle button
    /// plus either the visit panel for inspect-only PvP or the scouting panel. Scouting a guild war
    /// throws.
    /// </summary>
    private void UpdateBattleButton()
    {
        AttackInProgressButton.gameObject.SetActive(false);

        if (mBattleMode.mBattleSim.IsReplay)
        {
            BattleButton.gameObject.SetActive(false);
        }
        else if (mBattleMode.mBattleSim.GeneratedBattle.IsAIAutoBattle)
        {
            BattleButton.gameObject.SetActive(false);
        }
        else if (IsScouting == false)
        {
            BattleButton.gameObject.SetActive(false);
            this.ScoutingPanel.SetActive(false);
            this.SpeedButton.SetActive(true);
            this.VisitPanel.SetActive(false);
            this.BattlePanel.SetActive(true);
            ManaContainer.gameObject.SetActive(true);
        }
        else
        {
            if (mBattleMode.mBattleSim.GeneratedBattle.IsGW)
            {
                throw new InvalidOperationException("Guild war is not currently supported.");
            }

            AttackInProgressButton.gameObject.SetActive(false);
            BattleButton.gameObject.SetActive(true);
            AttackInProgressButton.gameObject.SetActive(false);

            if (Anvil.BattleSim.GeneratedBattle.IsPvp && Anvil.BattleSim.GeneratedBattle.ForBuilderInspectionOnly)
            {
                this.ScoutingPanel.SetActive(false);
                this.SpeedButton.SetActive(true);
                this.VisitPanel.SetActive(true);
                this.OpponentRankVisit.SetText(RTSData.LocStringFormat("Level {0}", Anvil.BattleSim.GeneratedBattle.OpponentData.User.Level));
                this.BattlePanel.SetActive(false);
            }
            else
            {
                this.ScoutingPanel.SetActive(true);
                this.SpeedButton.SetActive(false);
                this.VisitPanel.SetActive(false);
                this.BattlePanel.SetActive(true);
            }

            // When the start command reports no costs, the battle label's anchored position is
            // reset to zero.
            BuilderResourceCost[] cost = StartBattleCmd.GetCosts(Anvil.BuilderSim);
            if (cost == null)
            {
                BattleLabel.transform.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
            }
        }
    }

	/// <summary>
	/// Also ignored once the overlay or its battle mode is gone. Turns the exit button green with
	/// End Battle unless an unpaused replay is running, then queues the star animation behind any
	/// still playing.
	/// </summary>
	private void AddStar(int starType, int index)
	{
        //Star Panel cannot be connected to FTUE battle
        if (Anvil.BattleSim.GeneratedBattle.IsFTUEBattle)
		{
			return;
		}

        if (this == null
            || ExitButton == null
            || ExitButton.gameObject == null
            || mBattleMode == null
            || mBattleMode.mBattleSim == null)
        {
            return;
        }

        if (ExitButton.gameObject.activeSelf)
        {
            if (!EVVONEX.Anvil.Anvil.IsReplaying || (EVVONEX.Anvil.Anvil.IsReplaying && EVVONEX.Anvil.Anvil.ReplayIsPaused))
            {
                ExitButton.color = new Color(0, 0.8039f, 0);
                ExitText.SetText(RTSData.LocString("End Battle"));
            }
        }

		LocalizedString StarGotText = GetStarConditionString(mBattleMode.mBattleSim.Map.StarConditions[starType], true);
       

        // Each star waits for the current queue and then extends it by fly time plus 0.25 s; with
        // VictoryStarFlyTime 1, three stars earned together start at 0, 1.25 and 2.5 seconds.
        LeanTween.delayedCall(UntilVictoryMessageFinished, () =>
        {
            // The delayed call can outlive the overlay, so it checks that the object still exists
            // before tweening.
            if (this == null || this.transform == null || this.gameObject == null)
            {
                return;
            }
            this.StarTween(index, StarGotText);
        });
        UntilVictoryMessageFinished += this.VictoryStarFlyTime + 0.25f;
    }

    /// <summary>
    /// CanExecute lists missing resources in resourcesLeft. If runnable, a load screen logs the
    /// skip and fetches a new opponent; if gold or wood is short, the gem dialog offers to cover
    /// the cost and runs the same load from its callback; any other failure does nothing.
    /// </summary>
    public void ClickFindNewOpponent()
    {
        FindPVPOpponentCommand cmd = new FindPVPOpponentCommand();
        List<string> resourcesLeft = new List<string>();
        if (cmd.CanExecute(Anvil.BuilderSim, resourcesLeft))
        {
            UIManager.Instance.PushLoadScreenWithCallback(() =>
                                                          {
                                                           	StatsTracking.LogBFEPVPSkip(Anvil.BattleSim.GeneratedBattle.OpponentData, null);
                                                              Anvil.UxManager.GetPvpOpponent();
                                                          }, RTSData.LocString("Finding new Opponent"));
        }
        else if (resourcesLeft.Contains("gold") || resourcesLeft.Contains("wood"))
        {
            GemUseDialog.SetupData data = new GemUseDialog.SetupData()
                                          {
                                              type = GemUseDialog.GemUseCases.NeedResources,
                                              // Just pass a garbage - data doesn't matter here
                                              ResourceType = RTSResource.cMaxResources,
                                              Costs = cmd.GetCosts(Anvil.BuilderSim),
                                              GetResourceFirst = true,
                                              callback = () =>
                                                         {
                                                             UIManager.Instance.PushLoadScreenWithCallback(() =>
                                                                                                           {
                                                                                                               StatsTracking.LogBFEPVPSkip(Anvil.BattleSim.GeneratedBattle.OpponentData, null);
                                                                                                               Anvil.UxManager.GetPvpOpponent();
                                                                                                           }, RTSData.LocString("Finding new Opponent"));
                                                          }
                                          };

            UIManager.Instance.PushDialog<GemUseDialog>(data);
        }
    }

    #region Victory Panel Tween

    /// <summary>
    /// tween for the star/message to go off the screen
    /// </summary>
    /// <param name="index">slot of the star panel the star flies to</param>
    /// <param name="message">text shown while the star flies</param>
    private void StarTween(int index, LocalizedString message)
    {
        // Slot indices above 3 reuse slot 3.
        if (index > 3)
        {
            index = 3;
        }

        VictoryMessageText.gameObject.SetActive(true);
        VictoryMessageText.SetText(message);
        Star.gameObject.SetActive(true);
        Star.transform.localPosition = new Vector3(-225.5f, 7f);
        // If a previous star is still flying, slot index - 1 receives its sprite at once and that
        // tween is cancelled before the new star starts.
        if (LeanTween.isTweening(Star.gameObject))
        {
            this.StarPanel.transform.GetChild(index - 1).GetComponent<Image>().sprite = Star.sprite;
            Star.transform.localPosition = new Vector3(-225.5f, 7f);
            LeanTween.cancel(Star.gameObject);
        }

        LeanTween.move(this.Star.gameObject, this.StarPanel.transform.GetChild(index).transform.position, VictoryStarFlyTime)
                 .setEase(LeanTweenType.easeInCirc)
                 .setOnComplete(() =>
                                {
                                    StarPanel.transform.GetChild(index).GetComponent<Image>().sprite = Star.sprite;
                                    // Star and message stay visible if another star began flying
                                    // in the meantime.
                                    if (!LeanTween.isTweening(Star.gameObject))
                                    {
                                        Star.gameObject.SetActive(false);
                                        VictoryMessageText.gameObject.SetActive(false);
                                    }

                                    Star.transform.localPosition = new Vector3(-225.5f, 7f);
                                });
    }

    #endregion 

    /// <summary>
    /// Hides the tooltip and asks the UX manager to run the start-battle command; the callback
    /// starts the battle music, sets _battleStarting, which blocks further battle clicks and the
    /// auto-start countdown, and refreshes the god power.
    /// </summary>
    private void DoBattle()
    {
        UIManager.Instance.Tooltip.Hide();

        BuilderUserCommand cmd = StartBattleCmd;
        Anvil.UxManager.StartBattleCommand(cmd, () =>
                                         {
                                             mBattleMode.StartBattleMusic();

                                             _battleStarting = true;
                                             GodPower.RefreshCooldownStates();
                                         });
    }

    /// <summary>
    /// Counts null entries among the first NumberOfCardsInDeck deck slots; with any empty, the
    /// warning dialog continues to SharedCardCheck through its callback, otherwise SharedCardCheck
    /// runs directly.
    /// </summary>
    private void EmptySlotsWarning()
    {
        int emptySlots = 0;
        for (int i = 0; i < Anvil.BuilderSim.Army.NumberOfCardsInDeck; i++)
        {
            if (Anvil.BuilderSim.Army.BattleDeck[i].IsNull)
            {
                emptySlots++;
            }
        }

        if (emptySlots > 0)
        {
            EmptyDeckSlotsDialog.SetupData d = new EmptyDeckSlotsDialog.SetupData()
                                               {
                                                   Callback = SharedCardCheck,
                                                   EmptySlots = emptySlots
                                               };
            UIManager.Instance.PushDialog<EmptyDeckSlotsDialog>(d);
        }
        else
        {
            SharedCardCheck();
        }
    }

    /// <summary>
    /// Goes straight to DoBattle when a shared card is already chosen or the player is below the
    /// unlock level; otherwise the shared-card dialog opens at the scouting slot's position and
    /// continues to DoBattle.
    /// </summary>
    private void SharedCardCheck()
    {
        if ((Anvil.BuilderSim.Army.SharedFriendData != null && Anvil.BuilderSim.Army.SharedFriendData.SharedCard.IsNotNull)
            || Anvil.BuilderSim.GetPlayerLevel() < RTSData.ProtoGlobals.LevelSharedCardUnlocksAt) 
        {
            DoBattle();
        }
        else
        {
            UIManager.Instance.PushDialog<SelectSharedCardDialog>( new SelectSharedCardDialog.SetupState {  Callback = DoBattle, SharedCardPosition = SharedCardScouting.transform.position });
        }
    }

    /// <summary>
    /// Evaluates the start command against the builder state: passing costs continue to the
    /// empty-slot check, failures beyond cost show every error message joined by newlines, and
    /// cost-only failures do nothing here.
    /// </summary>
    private void StartBattle()
    {
        BuilderUserCommand cmd = StartBattleCmd;
        BuilderUserCommand.EvalResult result = cmd.EvaluateExecute( Anvil.BuilderSim );

        if ( result.CostsPassed )
        {
            EmptySlotsWarning();
        }
        else if ( result.OnlyCostsFailed == false )
        {
            UIManager.Instance.ShowMessageBox( MessageBox.ButtonState.CheckOnly,
                                               RTSData.LocString("can't_battle"),
                                               result.GetJoinedErrorMessages("\n"),
                                               null,
                                               null );
        }
    }

    /// <summary>
    /// Returns if the overlay is gone; otherwise notifies the mode, clears the prompts, shows the
    /// star panel unless this is an AI auto-battle outside sandbox, and logs a PvP or PvE start for
    /// non-replays.
    /// </summary>
    public void OnBattleStarted()
    {
        if (this == null || gameObject == null || transform == null)
        {
            return;
        }
        mBattleMode.OnBattleStart();

        SpellTitle.SetText(string.Empty);
        SpellSubtitle.SetText(string.Empty);
        if (!mBattleMode.mBattleSim.GeneratedBattle.IsAIAutoBattle || mBattleMode.mBattleSim.SandboxMode)
        {
            StarPanel.gameObject.SetActive(true);
        }

        if (!mBattleMode.mBattleSim.IsReplay)
        {
            GeneratedBattle battle = mBattleMode.mBattleSim.GeneratedBattle;
            if (battle.IsPvp)
            {
                StatsTracking.LogBFEPVPStart(null, battle.OpponentData);
            }
            else if (battle.IsPvE)
            {
                StatsTracking.LogBFEPVEStart(null, false, battle.OpponentData.Map.Id);
            }
        }
    }

    public void OnBattleEndingDueToIdleUnits(TimeSpan countdownFinishTime)
    {
        mBattleEndTimeDueToIdleUnits = countdownFinishTime;
    }

    /// <summary>
    /// Ignored once a start is in progress; otherwise records a transition metric and begins the
    /// start chain.
    /// </summary>
    public void OnBattleClick()
    {
        if (_battleStarting)
        {
            return;
        }

        UIManager.Instance.StartTransitionMetric("Scout", "Battle");

        StartBattle();
    }

    /// <summary>
    /// Calls InstaKill on every defender unit.
    /// </summary>
    public void OnInstaWinClick()
    {
        foreach (RTSBattleObject unit in mBattleMode.mBattleSim.DefenderUnits)
        {
            unit.InstaKill();
        }
    }

    /// <summary>
    /// The hand must be rebuilt before UpdateDeck, which reads _powerButtons.
    /// </summary>
    private void PopulatePowerButtons()
    {
        UpdateCardsInHand();
        UpdateDeck();
    }

    /// <summary>
    /// Builds the hand from the builder army when scouting, otherwise from the attacking army.
    /// Pinned god cards go to the god power button, the shared card (scouting only) to its slot,
    /// flare cards to Flare, and every other card to the next hand slot through AddPower, so
    /// buttonIdx counts only regular cards while each card keeps its ability index i.
    /// </summary>
    private void UpdateCardsInHand()
    {
        IList<BattleCardData> abilities = IsScouting ? Anvil.BuilderSim.Army.BattleAbilities : mBattleMode.mBattleSim.mAttackingArmy.BattleAbilities;
        bool hasConsumable = false;
        int buttonIdx = 0;
        _cardsToSpread = new List<Transform>();
        _cardsToSpreadNoConsumable = new List<Transform>();
        for (int i = 0; i < abilities.Count; ++i)
        {
            BattleCardData ability = abilities[i];
            if (ability.Card.CardProto.IsPinnedGodCard)
            {
                //god power
                GodPowerCard cardToSetup = IsScouting ? GodPowerScouting : GodPower;
                BFButton gpButton = cardToSetup.GetComponent<BFButton>();
                // Copied into a local so each listener keeps its own value; a lambda capturing the
                // for variable would see its value at call time.
                int index = i;
                cardToSetup.PowerIndex = index;
                if (gpButton != null)
                {
                    // Listeners are removed first because this runs again on each focus while
                    // scouting.
                    gpButton.onClick.RemoveAllListeners();
                    gpButton.onClick.AddListener(() => GodButtonClicked(index));
                }

                cardToSetup.SetupForGodPower(ability);
                if (!IsScouting)
                {
                    GodPower.RefreshCooldownStates();
                }
                continue;
            }

            RTSBuilderSim.SharedFriendData sfd = Anvil.BuilderSim.Army.SharedFriendData;
            if (sfd != null && ability.Card.Equals(sfd.SharedCard) && IsScouting)
            {
                PlayableCard sharedCardSettingUp = SharedCardScouting;
                BFButton button = sharedCardSettingUp.GetComponent<BFButton>();
                int index = i;

                sharedCardSettingUp.PowerIndex = index;

                if (button != null)
                {
                    button.onClick.RemoveAllListeners();
                    button.onClick.AddListener(() => AbilityButtonClicked(index, sharedCardSettingUp));
                }

              if (_powerButtons.ContainsKey(sharedCardSettingUp))
              {
                  _powerButtons[sharedCardSettingUp] = abilities[i];
              }
              else
              {
                  _powerButtons.Add(sharedCardSettingUp, abilities[i]);
              }

                // The shared card is shrunk to 60% width once, keeping its aspect ratio, e.g. 100
                // by 150 becomes 60 by 90; the flag stops later rebuilds from shrinking it again.
                if (!sharedCardAlreadySetup)
                {
                    LayoutElement le = sharedCardSettingUp.GetComponent<LayoutElement>();
                    float ratio = le.preferredHeight / le.preferredWidth;
                    le.preferredWidth = le.preferredWidth * 0.6f;
                    le.preferredHeight = le.preferredWidth * ratio;
                    sharedCardAlreadySetup = true;
                }

                sharedCardSettingUp.Setup(new PlayableCard.SetupState
                                          {
                                              CardReference = ability.Card,
                                              Callback = (a) => AbilityButtonClicked(i, a),
                                              Mode = PlayableCard.Mode.ShareCard
                                          });
            }
            else if (ability.Card.CardProto.IsFlareCard)
            {
                BFButton button = Flare.GetComponent<BFButton>();
                int index = i;

                Flare.PowerIndex = index;

                if (button != null)
                {
                    button.onClick.RemoveAllListeners();
                    button.onClick.AddListener(() => AbilityButtonClicked(index, Flare));
                }

                if (_powerButtons.ContainsKey(Flare))
                {
                    _powerButtons[Flare] = abilities[i];
                }
                else
                {
                    _powerButtons.Add(Flare, abilities[i]);
                }
            }
            else
            {
                Transform go = AddPower(buttonIdx++, i, ability, IsScouting);

                _cardsToSpread.Add(go);
                if (!ability.Card.CardProto.IsConsumable)
                {
                    _cardsToSpreadNoConsumable.Add(go);
                }
            }
        }

        if (IsScouting)
        {
            // Scouting fills the rest of the mini deck with empty slots up to deck slots plus
            // consumable slots minus one, e.g. 8 and 1 slots with 5 cards placed add slots 5 to 7,
            // and hides any mini panel children past that count.
            int numMiniCards = Anvil.BuilderSim.Army.NumberOfCardsInDeck + Anvil.BuilderSim.Army.NumberOfConsumableCardsInDeck - 1;
            for (int i = buttonIdx; i < numMiniCards; i++)
            {
                AddPower(i, -1, null, scouting:true);
            }

            // With no shared card chosen, the slot becomes a picker that opens the shared-card
            // dialog once the player has reached the unlock level.
            if (Anvil.BuilderSim.Army.SharedFriendData == null || Anvil.BuilderSim.Army.SharedFriendData.SharedCard.IsNull)
            {
                if (!sharedCardAlreadySetup)
                {
                    LayoutElement le = SharedCardScouting.GetComponent<LayoutElement>();
                    float ratio = le.preferredHeight / le.preferredWidth;
                    le.preferredWidth = le.preferredWidth * 0.6f;
                    le.preferredHeight = le.preferredWidth * ratio;
                    sharedCardAlreadySetup = true;
                }

                SharedCardScouting.Setup(new PlayableCard.SetupState
                {
                    Mode = PlayableCard.Mode.ShareCard,
                    Callback = (card) => 
                    {
                        if (Anvil.BuilderSim.GetPlayerLevel() >= RTSData.ProtoGlobals.LevelSharedCardUnlocksAt)
                        {
                            UIManager.Instance.PushDialog<SelectSharedCardDialog>(
                                new SelectSharedCardDialog.SetupState
                                {
                                    SharedCardPosition = SharedCardScouting.transform.position
                                });
                        }
                    }
                });
            }

            for (int i = numMiniCards; i < MiniCardsPanelGroup.transform.childCount; i++)
            {
                MiniCardsPanelGroup.transform.GetChild(i).gameObject.SetActive(false);
            }
        }

        ConsumableCard.gameObject.SetActive(hasConsumable);

        if (!IsScouting)
        {
            // More than nine abilities tighten the side padding from 36 to 5.
            CardsPanelGroup.padding = abilities.Count > 9
                ? new RectOffset(5, 5, 0, 56)
                : new RectOffset(36, 36, 0, 56);
        }
    }

    /// <summary>
    /// Returns the card panel transform of hand slot buttonIdx, creating the card once and caching
    /// it in _cards. A null ability gives a low-info card, or while scouting an empty slot that
    /// opens deck editing. A real ability is set up, registered in _powerButtons, and sized from
    /// the last created card's width and ratio.
    /// </summary>
    private Transform AddPower(int buttonIdx, int powerIdx, BattleCardData ability, bool scouting)
    {

        GameObject button;

        button = _cards.GetOrCreate(buttonIdx, () =>
                                                     {
                                                         // First creation decides parent and size: scouting
                                                         // cards go to the mini panel at 60% width, battle
                                                         // cards to the main panel at 0.9 scale with a
                                                         // top-centre anchor; the aspect ratio is kept and
                                                         // stored in cardRatio and cardPrefWidth.
                                                         button = Instantiate(PlayableCardPrefab);
                                                         button.SetActive(true);
                                                         button.transform.SetParent( scouting ? MiniCardsPanelGroup.transform : CardsPanelGroup.transform, false );
                                                         LayoutElement le = button.GetComponent<LayoutElement>();
                                                         cardRatio = le.preferredHeight / le.preferredWidth;
                                                         if(scouting)
                                                         {
                                                             le.preferredWidth = le.preferredWidth * 0.6f;
                                                         }
                                                         else
                                                         {
                                                             button.transform.localScale = new Vector3(.9f, .9f, .9f);
                                                             button.GetComponent<RectTransform>().SetAnchor(ProtoDialog.AnchorPresets.TopCenter);
                                                         }
                                                         le.preferredHeight = le.preferredWidth * cardRatio;
                                                         cardPrefWidth = le.preferredWidth;


                                                         return button;
                                                     });

        button.gameObject.SetActive(true);

        LayoutElement preferredSize = button.GetComponent<LayoutElement>();
        PlayableCard card = button.GetComponent<PlayableCard>();
        if (ability != null)
        {
            var cardInstanceData = new RTSCardInstanceData(ability.Card);
            // The builder's own card instance is used unless replaying or the card is shared, in
            // which case a fresh instance built from the card is kept.
            if (!Anvil.BattleSim.IsReplay && !ability.IsShared)
            {
                cardInstanceData = Anvil.BuilderSim.CardManager.GetInstance(ability.Card.Id);
            }

            card.PowerIndex = powerIdx;
            card.Setup(new PlayableCard.SetupState
                       {
                           CardInstanceData = cardInstanceData,
                           CardReference = ability.Card,
                           Callback = (a) => AbilityButtonClicked(powerIdx, a),
                           Mode = PlayableCard.Mode.Battle
                       });

            // Consumables hide their mana badge and cost.
            if (ability.Card.CardProto.IsConsumable)
            {
                card.ManaOrTypeBadge.SetGameObjectActive(false);
                card.Cost.gameObject.SetActive(false);
            }

            if (_powerButtons.ContainsKey(card))
            {
                _powerButtons[card] = ability;
            }
            else
            {
                _powerButtons.Add(card, ability);
            }

            if (!IsScouting)
            {
                card.RefreshCooldownStates();
            }
            preferredSize.preferredWidth = cardPrefWidth;
            preferredSize.preferredHeight = preferredSize.preferredWidth * cardRatio;
        }
        else
        {
            PlayableCard.SetupState setupState = new PlayableCard.SetupState { Mode = PlayableCard.Mode.LowInfo };
            if (IsScouting)
            {
                setupState.Callback = (playableCard) => OnClickEditDeck();
                setupState.Mode = PlayableCard.Mode.EmptySlot;
                preferredSize.preferredWidth = ((RectTransform)card.EmptyCardSlot.transform).rect.width;
                preferredSize.preferredHeight = preferredSize.preferredWidth * cardRatio;
            }
            card.Setup(setupState);
        }

        return card.CardPanel.transform;
    }

    /// <summary>
    /// Resets the selection to none, unhighlights every card except the flare, then the god power
    /// and consumable, turns off both glows, clears grid cell states and empties the spell prompts.
    /// </summary>
    public void ClearAbilitySelection(bool updateGrid = true)
    {
        mBattleMode.SetSelectedCard(-1, updateGrid);
        foreach (PlayableCard button in _powerButtons.Keys)
        {
            if (button != Flare)
            {
                button.HighlightButton(false, true);
            }
        }
        GodPower.HighlightButton(false);
        this.GodCircleGlow.gameObject.SetActive(false);
        SetFlareGlow(Flare, false);
        ConsumableCard.HighlightButton(false, false);
        mBattleMode.TerrainVisual.Grid.ClearCellStates();
        SpellTitle.SetText(string.Empty);
        SpellSubtitle.SetText(string.Empty);
    }

    /// <summary>
    /// Replays ignore clicks; while scouting a click opens the shared-card picker or deck editing.
    /// In battle, clicking the selected card again deselects it, while another card clears the
    /// selection first, and persistent abilities stop right there.
    /// </summary>
    private void AbilityButtonClicked(int buttonIdx, PlayableCard card)
    {
        if (mBattleMode.mBattleSim.IsReplay)
        {
            return;
        }

        if (IsScouting)
        {
            if (card.CurrentMode == PlayableCard.Mode.ShareCard)
            {
                UIManager.Instance.PushDialog<SelectSharedCardDialog>( new SelectSharedCardDialog.SetupState
                                                                       {
                                                                           SharedCardPosition = SharedCardScouting.transform.position
                                                                       });
            }
            else
            {
                OnClickEditDeck();
            }
        }
        else
        {
            int oldIndex = mBattleMode.SelectedCardIndex;
            if (oldIndex != buttonIdx)
            {
                this.ClearAbilitySelection();

                BattleCardData ability = _powerButtons[card];
                if (ability.Ability.Proto.IsPersistant)
                {
                    return;
                }

                bool invokesOnClick = ability.Ability.ProtoCard.InvokeOnClick;

                mBattleMode.SetSelectedCard(buttonIdx, !invokesOnClick);
                // Invoke-on-click cards fire at once; the callback highlights the card and 0.4 s
                // later plays its consume FX and re-fans the hand without consumables. Other cards
                // stay selected, highlighted or flare-glowing, with their name and hint shown.
                if (invokesOnClick)
                {
                    mBattleMode.InvokeSelectedCard(()=> {
                    
                        card.HighlightButton(true,true, card.BattleSelectedGlow);
                        LeanTween.delayedCall(0.4f, () =>
                            {
                                card.PlayConsumeFX();
                                DealCards(false);
                        });
                    });
                }

                if (!invokesOnClick)
                {
                    if (card == Flare)
                    {
                        SetFlareGlow(card, true);
                    }
                    else
                    {
                        card.HighlightButton(true, true, card.BattleSelectedGlow);
                    }
                    ProtoCardUX cardInfo = (ProtoCardUX)ability.Ability.ProtoCard.UxId.Proto;
                    ShowSelectedCardText(cardInfo.FriendlyName, cardInfo.FriendlyHint);
                }
            }
            else
            {
                this.ClearAbilitySelection();
            }
            BFAudioManager.PlaySound("ui_button_default");
        }
    }

    /// <summary>
    /// A call that matches isFlareHighlighted does nothing. Otherwise running move and scale tweens
    /// are cancelled by id, the card moves 8 units up (or down) and gains (or loses) 0.2 scale over
    /// 0.25 s, and the circle glow follows.
    /// </summary>
    private void SetFlareGlow(PlayableCard flare, bool on)
    {
        if (isFlareHighlighted == on)
        {
            return;
        }

        LeanTween.cancel(flare.gameObject, flareHighlightTweenId);
        RectTransform rectTransform = flare.gameObject.GetComponent<RectTransform>();
        Vector2 originalPosition = rectTransform.anchoredPosition;
        Vector2 highlightOffset = new Vector2(0, 8);
        Vector2 hightlightedPosition = on ? originalPosition + highlightOffset : originalPosition - highlightOffset;
        flareHighlightTweenId = LeanTween.value(flare.gameObject, (Vector2 v2) => { rectTransform.anchoredPosition = v2; }, originalPosition, hightlightedPosition, 0.25f)
                                         .setEase(on ? LeanTweenType.easeOutBack : LeanTweenType.easeOutQuart)
                                         .id;

        Vector3 originalScale = flare.gameObject.transform.localScale;
        Vector3 bumpScaleOffset = new Vector3(0.2f, 0.2f, 0.2f);
        Vector3 bumpedScale = on ? originalScale + bumpScaleOffset : originalScale - bumpScaleOffset;
        LeanTween.cancel(flare.gameObject, flareBumpTweenId);
        flareBumpTweenId = LeanTween.value(flare.gameObject, (Vector3 v3) => { flare.gameObject.transform.localScale = v3; }, originalScale, bumpedScale, 0.25f)
                                     .setEase(on ? LeanTweenType.easeOutBack : LeanTweenType.easeOutQuart)
                                     .id;

        FlareCircleGlow.gameObject.SetActive(on);

        isFlareHighlighted = on;
    }

    /// <summary>
    /// Same toggle rules as card clicks, but the ability is always the attacking army's first
    /// battle ability; invoke-on-click powers fire without a highlight, others highlight the god
    /// power and show its text. Scouting opens deck editing.
    /// </summary>
    private void GodButtonClicked(int buttonIdx)
    {
        if (mBattleMode.mBattleSim.IsReplay)
        {
            return;
        }

        if (IsScouting)
        {
            OnClickEditDeck();
        }
        else
        {
            int oldIndex = mBattleMode.SelectedCardIndex;
            if (oldIndex != buttonIdx)
            {
                this.ClearAbilitySelection();
                BattleCardData ability = Anvil.BattleSim.AttackingArmy.BattleAbilities[0];
                if (ability.Ability.Proto.IsPersistant)
                {
                    return;
                }

                bool invokesOnClick = ability.Ability.ProtoCard.InvokeOnClick;

                mBattleMode.SetSelectedCard(buttonIdx, !invokesOnClick);

                if (invokesOnClick)
                {
                    //We don't want to highlight god power as we're About to exit battle
                    mBattleMode.InvokeSelectedCard(null);
                }

                if (!invokesOnClick)
                {

                    GodPower.HighlightButton(true);
                    GodCircleGlow.gameObject.SetActive(true);
                    ProtoCardUX cardInfo = (ProtoCardUX)ability.Ability.ProtoCard.UxId.Proto;
                    ShowSelectedCardText(cardInfo.FriendlyName, cardInfo.FriendlyHint);
                }
            }
            else
            {
                this.ClearAbilitySelection();
            }
            BFAudioManager.PlaySound("ui_button_default");
        }
    }

    public void OnClickEditDeck()
    {
        UIManager.Instance.StartTransitionMetric("Scout", "Edit Deck");
        UIManager.Instance.PushDialog<CardCollectionDialog>(new CardCollectionDialog.SetupState() { Mode = CardCollectionDialog.Mode.EditDeck });
    }

    /// <summary>
    /// Opening fills the tip text and shows the slider and fader; closing hides them, deactivates
    /// the slider once its hide finishes, and sets notFirstOpen. Stats are logged unless sendStats
    /// is false, as in the automatic open and close.
    /// </summary>
    public void OnTipsButtonClicked(bool sendStats = true)
    {
        var isActive = TipsSlider.gameObject.activeSelf;
        if (!isActive)
        {
            TipsMessage.SetText(mBattleMode.mBattleSim.GeneratedBattle.OpponentData.Map.TipsText);
            TipsSlider.SetGameObjectActive(!isActive);
            TipsSlider.Show();
            TipsFader.Show(false, -1f, null);
            if (sendStats)
            {
                StatsTracking.LogBFETipsButtonOpen(mBattleMode.mBattleSim.Map.Id, 0);
            }
        }
        else
        {
            TipsSlider.Hide(()=>
            {
                TipsSlider.SetGameObjectActive(!isActive);
            });
            TipsFader.Hide(false);
            notFirstOpen = true;
            if (sendStats)
            {
                StatsTracking.LogBFETipsButtonClose(mBattleMode.mBattleSim.Map.Id, 0);
            }
        }
    }

    /// <summary>
    /// Each label is activated and filled only if it is assigned.
    /// </summary>
    private void ShowSelectedCardText(string text, string hintText)
    {
        if (SpellTitle != null)
        {
            SpellTitle.gameObject.SetActive(true);
            SpellTitle.SetText(text);
        }
        if (SpellSubtitle != null)
        {
            SpellSubtitle.gameObject.SetActive(true);
            SpellSubtitle.SetText(hintText);
        }
    }

    /// <summary>
    /// Does nothing unless this overlay is on the dialog stack, and asserts outside replays; Play
    /// is visible while paused and Pause while running.
    /// </summary>
    public void UpdateReplayButtons()
    {
        if (!UIManager.Instance.IsDialogOnStack<BattleOverlay>())
        {
            return;
        }
        RTSBattleSim battleSim = mBattleMode.mBattleSim;
        if (battleSim.IsReplay == false)
        {
            BFDebug.Assert("Tried to use a replay control while not in a replay");
            return;
        }
        PlayButton.SetActive(true);
        this.Play.SetActive(Anvil.ReplayIsPaused);
        this.Pause.SetActive(!Anvil.ReplayIsPaused);
    }
}
