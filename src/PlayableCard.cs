/*
 * Drives one card widget in the UI. Setup takes a SetupState, resolves the card's proto, instance
 * data and reference, and fills in frame, art, colors, badges, cost and deploy counts. It then
 * calls SetMode, which turns child objects on or off for the chosen presentation, and ends with
 * ApplyInfrastructureHack for temple and storage cards in stack views. Setup also attaches the
 * widget to the builder simulation; its events are queued and handled in Update, which raises
 * UpgradeGlowReady when this card is upgraded. In battle, SetActiveGameObject,
 * RefreshCooldownStates and OnClickActivatedAbility link the card to a unit's user-activated
 * ability, and LeanTween animations handle highlight, bump, pop, flip and the looping upgrade
 * arrows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ExtendedTMPro;
using Object = UnityEngine.Object;
using EVVONEX;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core;

/// <summary>
/// MonoBehaviour whose public fields are scene references wired in the inspector; most methods
/// toggle or tint them, so a missing reference surfaces as an exception in whichever mode or path
/// uses it.
/// </summary>
public class PlayableCard : MonoBehaviour
{
    /// <summary>
    /// Serialized proto name; the CardId getter uses it only as a lookup key when no id has been
    /// assigned, and the CardId setter keeps it in step with the assigned id.
    /// </summary>
    [SerializeField]
    string _cardName = string.Empty;

    public BF3DSlam Slam;

    public ParticleSystem SelectedFX;
    public ParticleSystem ConsumeFX;
    public Animator      CardAnimator;
    public GameObject    LittleStack;
    public Image         BigStack;
    public Sprite        BigStack1;
    public Sprite        BigStack2;
    static bool          mUseBigStack2;
    public GameObject    CountBacker;
    public TextMeshProUGUI CardCountText;
    /// <summary>
    /// Cached result of the CardId getter; it is only meaningful while _cardIdSet is true.
    /// </summary>
    private ProtoId _cardId = ProtoId.Null;
    public Image         Socket;
    public GameObject    ConsumableOverlay;
    public GameObject    EmptyCardSlot;
    public Image         SocketLock;
    public GameObject    Shadow;
    public TextMeshProUGUI SocketLockHint;
    public CanvasGroup   CardPanel;
    public Image         CardFrameL;
    public Image         CardFrameLDeco;
    public Image         CardFrameR;
    public Image         CardFrameRDeco;
    public Image         CardBack;
    public Image         CardFrameGift;
    public Image         HeroCardBack;
    public TextMeshProUGUI LockedLeagueText;
    public Image         LockedLeagueIcon;
    public GameObject    LockedBacker;
    public GameObject    ShareCardFrame;
    public GameObject    ShareCardClasp;
    public GameObject    ShareCardLeftWing;
    public GameObject    ShareCardRightWing;
    public GameObject    ShareLock;
    public TextMeshProUGUI ShareUnlockRank;
    public RectTransform CardImageTransform;
    public RectTransform BuildingImageTransform;
    public GameObject    FlippinPanel;
    public Image         CardGlowL;
    public Image         CardGlowR;
    public Sprite        BuildingGlowSprite;
    public Sprite        RegularGlowSprite;
    public Image         NamePlate;
    public TextMeshProUGUI SellText;
    public GameObject    UpgradeArrowsPanel;
    public List<CanvasGroup> UpgradeArrows;

    /// <summary>
    /// Original image size and anchors, captured the first time Setup sees CardImageTransform so
    /// non-building cards can be restored after a building card swapped in BuildingImageTransform's
    /// layout.
    /// </summary>
    private Vector2? _cardOriginalSizeDelta;
    private Vector2? _cardOriginalAnchorMax;
    private Vector2? _cardOriginalAnchorMin;

    public RuntimeCardReference CardReference;

    private ProtoAbility _ability;

    public GameObject CheckImage;
    public GameObject XImage;
    public GameObject MultiSelling;
    public TextMeshProUGUI SellingCount;
    public TextMeshProUGUI Cost;
    public RectTransform FadeImage;
    public GameObject FavoritedImage;
    public Image GodExclusiveBadge;
    public Image RarityBadge;
    public GameObject Plus;
    public Image BattleMaskImage;

    /// <summary>
    /// When true, the next ClickCard call is swallowed and the flag is cleared, so one click after
    /// a long tap does not reach the callback.
    /// </summary>
    bool _longTapClicked;
    float _starWidth;

    bool _suppressInspect;

    /// <summary>
    /// Separates "not resolved yet" from "resolved to Null", so a failed name lookup is cached
    /// instead of repeated on every CardId read.
    /// </summary>
    bool _cardIdSet = false;

    public Mask BattleMask;
    public RectMask2D NonBattleMask;

    public GameObject InDeckImage;
    public TextMeshProUGUI InDeckText;

    public GameObject InUsePanel;

    public List<Image> ImagesToGray;
    public List<Image> PromotionColorImages;
    public Image ItemImage;
    /// <summary>
    /// Battle instance id of the unit whose user-activated ability this card controls; -1 means no
    /// unit is linked.
    /// </summary>
    private int _unitIdForUserActivatedAbility;
    private bool _isHighlighted = false; 
    private bool _isBumped = false;
    private bool _flipped = false;
    /// <summary>
    /// True while HighlightButton's slide tween runs; the tween's completion clears it, and
    /// HighlightButton ignores calls until then.
    /// </summary>
    private bool highlighting = false;
    /// <summary>
    /// Last state applied by NewCardGlow, which returns early when asked for the same state again.
    /// </summary>
    private bool _glowing = false;
    private int _highlightTweenId;
    private int _bumpTweenId;
    private int _bumpTweenSlideId;
    /// <summary>
    /// CardPanel's scale, captured lazily by the first Bump or Pop so later animations grow from
    /// and return to the same base instead of drifting.
    /// </summary>
    private Vector3? _originalScale;
    /// <summary>
    /// Added to or subtracted from the original scale by Bump, e.g. a panel at scale 1 bumps up to
    /// 1.065.
    /// </summary>
    private Vector3 _bumpAmount = new Vector3(.065f, .065f, .065f);
    /// <summary>
    /// Width and height offsets used by HighlightButton: preferredWidth grows by 55 and CardPanel
    /// slides 40 units when highlighting, and both are reversed when unhighlighting.
    /// </summary>
    private float _widthIncrease = 55f;
    private float _goUpAmount = 40f;
    /// <summary>
    /// LeanTween ids for the highlight slide and glow; -1 means no tween has been started yet.
    /// </summary>
    private int _goUpTween = -1;
    private int _glowTween = -1;
public Button AbilityReadyButton;
    public Image AbilityReadyIcon;
    public GameObject CardBackDarkenImage;
    public Image CooldownPowerIcon;
    /// <summary>
    /// Set by SetActiveGameObject to the linked unit's first ability that responds to
    /// OnUserActivatedAbility, and cleared when no unit is linked or the unit can no longer be
    /// found.
    /// </summary>
    public EVVONEX.PELMEVEL.RTS.RTSAbility ActivatableAbility {get; private set;}
    public Image ManaOrTypeBadge;
    public ExtendedTextMeshProUGUI Name;
    /// <summary>
    /// Prefab path read from the card's UX proto by SpawnActivateOffCooldownFX and used in its
    /// asynchronous load callback.
    /// </summary>
    private string offCooldownFXPath = string.Empty;
    public TextMeshProUGUI CastsLeft;
    public GameObject CastsLeftBanner;
    /// <summary>
    /// Starts true; SpawnActivateOffCooldownFX sets it false when the ability comes off cooldown
    /// and DisableOffCooldownFx sets it back to true when it destroys the effect.
    /// </summary>
    public bool WasOnCooldown = true;
    public Color SelectedGlow;
    public Color BattleSelectedGlow;
    public Color ShadowColor;

    /// <summary>
    /// The proto lives in the current SetupState, so it reads null before Setup and the private
    /// setter does nothing until a setup state exists.
    /// </summary>
    public ProtoCard CardProto
    {
        get
        {
            if (_setupState != null)
            {
                return _setupState.ProtoCard;
            }

            return null;
        }

        private set
        {
            if (_setupState != null)
            {
                _setupState.ProtoCard = value;
            }
        }
    }

    /// <summary>
    /// Colors recorded by Setup for the frame halves, promotion-colored images and nameplate, so
    /// SetGrayscale(false) can restore them after gray tinting.
    /// </summary>
    private Dictionary<Image, Color> _originalGrayImageColors = new Dictionary<Image, Color>();


    public ProtoId CardId
    {
        // Lazily resolves the id from _cardName the first time it is read and caches it. If no
        // proto matches the name, Null is cached, so later reads do not repeat the lookup.
        get
        {
            if (_cardIdSet)
            {
                return _cardId;
            }

            ProtoCard card = RTSData.LoadedData.GetProtoObject<ProtoCard>(_cardName, false);
            if (card == null)
            {
                _cardId = ProtoId.Null;
                _cardIdSet = true;
                return _cardId;
            }

            _cardId = card.Id;
            _cardIdSet = true;
            return _cardId;
        }
        // Assigning an id also rewrites _cardName (empty for Null), so the serialized name and the
        // cached id cannot disagree.
        set
        {
            _cardId = value;
            _cardIdSet = true;
            if (value.IsNull)
            {
                _cardName = string.Empty;
            }
            else
            {
                _cardName = value.Name;
            }
        }
    }


    public Transform CardLevelPanel;
    public List<Image> Stars;
    public TextMeshProUGUI CardCategoryText;

    /// <summary>
    /// Presentation variants passed to SetMode. Mini, StackTopTemple and StackTopStorage have no
    /// case there, so for them only the share-card pieces and FlippinPanel are touched; Setup
    /// separately skips the cost block for Mini and excludes several modes from the share-card
    /// promotion.
    /// </summary>
    public enum Mode
    {
        Mini,
        NoInfo,
        SocketOnly,
        EmptySlot,
        LowInfo,
        Buy,
        BattleReward,
        Battle,
        Normal,
        StackTop,
        StackTopTemple,
        StackTopStorage,
        ShareCard,
        Gift,
        GiftReward,
    }

    /// <summary>
    /// Index into the attacking army's BattleAbilities that RefreshCooldownStates uses to read this
    /// card's power slot cooldown.
    /// </summary>
    public int PowerIndex
    {
        get; set;
    }

    /// <summary>
    /// Input bundle for Setup. Setup keeps the object itself and may write a resolved ProtoCard and
    /// a promoted Mode back into it, so the caller's instance changes after the call.
    /// </summary>
    public class SetupState
    {

        public Mode Mode = Mode.Normal;
        public ProtoCard ProtoCard;
        public RuntimeCardReference CardReference;
        public RTSCardInstanceData CardInstanceData;
        public System.Action<PlayableCard> Callback;
        public RTSBuilderSim.SharedFriendData ShareFriendData;
        public string NameSuffix = string.Empty;
        public string LockReason = string.Empty;
        public bool IsNew;
        public bool SuppressInspect;

        public override bool Equals(object obj)
        {
            SetupState other = obj as SetupState;
            return other != null && Equals(other);
        }

        public override int GetHashCode()
        {
            return this.ProtoCard.GetHashCode() * this.CardReference.GetHashCode() * this.Mode.GetHashCode() * this.CardInstanceData.GetHashCode() * this.ShareFriendData.GetHashCode();
        }

        /// <summary>
        /// Two states are equal when proto and card reference are equal, the modes match, and
        /// instance data and share data are the same references. Callback, NameSuffix, LockReason,
        /// IsNew and SuppressInspect are not compared.
        /// </summary>
        public bool Equals(SetupState other)
        {
            return this.ProtoCard.Equals(other.ProtoCard) &&
                   this.CardReference.Equals(other.CardReference) &&
                   this.Mode == other.Mode &&
                   this.CardInstanceData == other.CardInstanceData &&
                   this.ShareFriendData == other.ShareFriendData;
        }
    }

    public GameObject CardLevelElement;
    public GameObject CardLevelCircle;
    public TextMeshProUGUI CardLevelText;
    public BFSlider NameTextSlider;
    public BFSlider NamePlateSlider;
    public GameObject CardLevelGlow;

    public Slider CardCountSlider;
    public Image CardCountSliderImage;
    public GameObject CardCountInfoObject;
    public TextMeshProUGUI CountText;

    public GameObject NewCardText;
    public GameObject NewCardTextFX;
    private List<string> pendingAssets;
    public GameObject OffCooldownFX;
    public GameObject HeroAbilityFX;

    /// <summary>
    /// Raised by HandleSimEvent when this card's proto is upgraded; ShowUpgradeGlow and
    /// StopUpgradeGlow lower it again.
    /// </summary>
    public bool UpgradeGlowReady { get; private set; }
    /// <summary>
    /// Reads the stored setup state, so it needs Setup to have run first. A gift override applied
    /// through SetMode inside Setup is not reflected here.
    /// </summary>
    public Mode CurrentMode { get { return _setupState.Mode; } }

    public RuntimeCardReference SharedCard
    {
        get { return _setupState != null && _setupState.ShareFriendData != null ? _setupState.ShareFriendData.SharedCard : RuntimeCardReference.Null; }
        
    }

    public SetupState SetupData => _setupState;

    protected RTSSimulation mSimulation;

    private List<RTSSimEvent>   mSimEventQueue = new List<RTSSimEvent>();

    private SetupState _setupState;

    private RTSCardInstanceData _cardData;

    public EVVONEX.PELMEVEL.RTS.RTSCardInstanceData CardData
    {
        // When no instance is cached but an id resolves, fetches the instance from the builder's
        // CardManager, caches it and copies its proto into the setup state. Once cached, the
        // stored instance is returned without checking the current id.
        get
        {
            if (_cardData == null &&
                CardId.IsNotNull)
            {
                _cardData = EVVONEX.Anvil.Anvil.BuilderSim.CardManager.GetInstance(CardId);
                if (_setupState != null)
                {
                    _setupState.ProtoCard = _cardData.Proto;
                }
                return _cardData;
            }

            

            return _cardData;
        }
        // Keeps CardId in step with the instance: a null instance sets CardId to Null, which also
        // empties _cardName through the CardId setter.
        private set
        {
            _cardData = value;
            if (_cardData == null)
            {
                CardId = ProtoId.Null;
            }
            else
            {
                CardId = _cardData.CardId;
            }
            
        }
    }

    /// <summary>
    /// Unsubscribes from the previous simulation before subscribing to the new one, so repeated
    /// Setup calls with the same builder simulation never register the handler twice. Queued events
    /// are kept when the same simulation is assigned again and dropped when it changes, including
    /// when null is passed from OnDestroy.
    /// </summary>
    private void SetSimulation(RTSSimulation sim)
    {
        if (mSimulation != null)
        {
            mSimulation.OnSimEvent -= QueueSimEvent;

            if (object.ReferenceEquals(mSimulation, sim) == false)
            {
                mSimEventQueue.Clear();
            }
        }

        mSimulation = sim;

        if (mSimulation != null)
        {
            mSimulation.OnSimEvent += QueueSimEvent;
        }
    }

    /// <summary>
    /// The simulation handler only records the event; the events are handled later in Update.
    /// </summary>
    private void QueueSimEvent(RTSSimEvent simEvent)
    {
        mSimEventQueue.Add(simEvent);
    }

    /// <summary>
    /// Handles every queued event in arrival order and then clears the queue. With no simulation
    /// attached the queue is left as it is.
    /// </summary>
    private void ProcessEvents()
    {
        if (mSimulation != null)
        {

            foreach (RTSSimEvent simEvent in mSimEventQueue)
            {
                HandleSimEvent(simEvent);
            }

            mSimEventQueue.Clear();
        }
    }

    /// <summary>
    /// Only builder events whose ProtoId matches this card's proto are considered, and the only
    /// type acted on is CardUpgraded, which sets UpgradeGlowReady. Subclasses can override to react
    /// to more event types.
    /// </summary>
    protected virtual void HandleSimEvent(RTSSimEvent simEvent)
    {
        RTSBuilderSimEvent builderSimEvent = simEvent as RTSBuilderSimEvent;

        if (CardProto != null && builderSimEvent != null && builderSimEvent.ProtoId == CardProto.Id)
        {
            switch (simEvent.Type)
            {
                case (int)RTSBuilderEvents.BuilderEvents.CardUpgraded:
                    {
                        UpgradeGlowReady = true;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Drains the event queue once per frame.
    /// </summary>
    private void Update()
    {
        this.ProcessEvents();
    }

    /// <summary>
    /// Disables the InspectCardHandler on both frame halves and attaches the same tooltip to each,
    /// so a tap on the frame opens the tooltip rather than the inspect handler.
    /// </summary>
    public void AddTooltip(string title, string message)
    {
        InspectCardHandler left = CardFrameL.GetComponent<InspectCardHandler>();
        InspectCardHandler right = CardFrameR.GetComponent<InspectCardHandler>();
        left.enabled = false;
        right.enabled = false;
        CardFrameL.AddTooltip(title, message);
        CardFrameR.AddTooltip(title, message);
    }

    /// <summary>
    /// Only StackTop presentations are adjusted; any other mode hides the infrastructure backer and
    /// title. In StackTop, temple cards get a title and the first sibling slot, storage cards get a
    /// title and the count slider, and every other card keeps only the slider.
    /// </summary>
    public void ApplyInfrastructureHack()
    {
        if (SetupData.Mode != Mode.StackTop || InfrastructureBacker == null)
        {
            InfrastructureBacker.SetGameObjectActive(false);
            InfrastructureTitle.SetGameObjectActive(false);
            return;
        }

        CountBacker.SetGameObjectActive(false);
        if (SetupData.ProtoCard.IsTemple)
        {
            InfrastructureBacker.SetGameObjectActive(true);
            InfrastructureTitle.SetGameObjectActive(true);
            InfrastructureTitle.SetText(RTSData.LocString("Temple"));

            InDeckImage.SetGameObjectActive(false);
            InDeckText.SetGameObjectActive(false);
            CountBacker.SetGameObjectActive(false);
            CardCountText.SetGameObjectActive(false);
            // Index 0 puts the temple card first among its siblings, so it heads the parent's
            // layout.
            transform.SetSiblingIndex(0);
            CardCountSlider.SetGameObjectActive(false);

        }
        else if (SetupData.ProtoCard.IsGoldStorage)
        {
            InfrastructureBacker.SetGameObjectActive(false);

            InDeckImage.SetGameObjectActive(false);
            InDeckText.SetGameObjectActive(false);
            InfrastructureTitle.SetGameObjectActive(true);
            InfrastructureTitle.SetText(RTSData.LocString("Storage"));
            CardCountText.SetGameObjectActive(false);
            CardCountSlider.SetGameObjectActive(true);
        }
        else if (SetupData.ProtoCard.IsWoodStorage)
        {
            InfrastructureBacker.SetGameObjectActive(false);
            InUsePanel.SetGameObjectActive(false);

            InDeckImage.SetGameObjectActive(false);
            InDeckText.SetGameObjectActive(false);
            InfrastructureTitle.SetGameObjectActive(true);
            InfrastructureTitle.SetText(RTSData.LocString("Storage"));
            CardCountText.SetGameObjectActive(false);
            CardCountSlider.SetGameObjectActive(true);
        }
        else
        {
            InfrastructureBacker.SetGameObjectActive(false);
            InfrastructureTitle.SetGameObjectActive(false);
            CardCountText.SetGameObjectActive(false);
            CardCountSlider.SetGameObjectActive(true);
        }
    }

    /// <summary>
    /// Fills the token progress bar from the instance data. For example, 7 tokens with 10 needed
    /// for the current stars shows "7/10" at value 0.7 in blue; at 10 or more the bar turns the
    /// green button color, the level glow shows and the upgrade arrows loop. At max stars only the
    /// count is shown, with a full blue bar.
    /// </summary>
    public void UpdateSliderText()
    {
        if (CardData == null)
        {
            return;
        }

        if (CardCountSlider != null)
        {
            CardCountSlider.SetGameObjectActive(true);
            if (CardData.IsMaxStars())
            {
                CountText.SetText($"{CardData.TokenCount}");
                CardCountSlider.value = 1f;
                CardCountSliderImage.SetColor(UIManager.Instance.Blue);
            }
            else
            {
                CountText.SetText($"{CardData.TokenCount}/{CardData.Proto.GetTokensForLevel(CardData.Stars)}");
                int maxTokens = CardData.Proto.GetTokensForLevel(CardData.Stars);
                bool canUpgrade = CardData.TokenCount >= maxTokens;
                CardCountSlider.value = (float)CardData.TokenCount / maxTokens;
                CardCountSliderImage.SetColor(canUpgrade ? UIManager.Instance.GreenButton : UIManager.Instance.Blue);
                CardLevelGlow.SetGameObjectActive(canUpgrade);
                if (canUpgrade)
                {
                    PlayUpgradeArrows();
                }
            }
        }

        // For temple cards the glow instead follows the builder simulation's storage-level check,
        // which overrides the token-based glow set above and stops the glow when the temple cannot
        // be upgraded.
        if (CardData.IsTemple)
        {
            int woodLevel;
            int goldLevel;
            bool canUpgradeTemple = false;
            EVVONEX.Anvil.Anvil.BuilderSim.GetRequiredStorageLevelsForTemple(out woodLevel, out goldLevel, out canUpgradeTemple);
            if (canUpgradeTemple)
            {
                CardLevelGlow.SetGameObjectActive(true);
                PlayUpgradeArrows();
            }
            else
            {
                CardLevelGlow.SetGameObjectActive(false);
                StopUpgradeGlow();
            }
        }
    }
/// <summary>
/// Ids of every tween started by PlayUpgradeArrows, including the fade-outs added later and the
/// looping delayed call, so one cancelAll stops the whole cycle.
/// </summary>
private List<int> _upgradeTweens;
    public Image InfrastructureBacker;
    public TextMeshProUGUI InfrastructureTitle;

    [Header("Pagination")]
    public BFScrollPanel CardListPanel;

    /// <summary>
    /// True only when the UX proto names a mana or type icon and that sprite resolves; SetMode and
    /// the flip methods read it to decide whether the badge may show.
    /// </summary>
    private bool _hasBadge;

    /// <summary>
    /// Rebuilds the whole card from setupState. It resets state left by a previous call, resolves
    /// the proto, promotes the shared card to ShareCard mode, and returns early after SetMode when
    /// no proto is found. Otherwise it assigns instance and reference, styles frame, decor, rarity,
    /// promotion and nameplate colors, calls SetMode, applies the gift override and new-card glow,
    /// fills cost and deploy counts, sizes the art for buildings and finishes with
    /// ApplyInfrastructureHack.
    /// </summary>
    public void Setup(SetupState setupState)
    {
        // Attaches to the builder simulation so upgrade events for this card reach HandleSimEvent.
        this.SetSimulation(EVVONEX.Anvil.Anvil.BuilderSim);
        // Clears identity and state from any previous Setup call, so a reused widget does not keep
        // an old card's data.
        this.CardReference = RuntimeCardReference.Null;
        this.CardData = null;
        // Resetting the cached grayscale state forces the next SetGrayscale call to apply fully,
        // because SetGrayscale returns early when the requested value matches the cached one.
        _grayScale = null;
        _hasBadge = false;
        _setupState = setupState;
        LeanTween.cancelAll(_upgradeTweens);

        InfrastructureBacker.SetGameObjectActive(false);
        InfrastructureTitle.SetGameObjectActive(false);


        // When the caller gives no proto, it is taken from the instance data first and from the
        // card reference second.
        if (_setupState.ProtoCard == null)
        {
            if (_setupState.CardInstanceData != null)
            {
                _setupState.ProtoCard = _setupState.CardInstanceData.Proto;
            }
            else if (_setupState.CardReference.IsNotNull)
            {
                _setupState.ProtoCard = _setupState.CardReference.CardProto;
            }
        }

        // The instance currently set as the builder's shared card is shown as a ShareCard, except
        // in StackTop, Battle, Mini and LowInfo views. The promoted mode is written back into the
        // caller's setup state.
        if (_setupState.Mode != Mode.StackTop
            && _setupState.Mode != Mode.Battle
            && _setupState.Mode != Mode.Mini
            && _setupState.Mode != Mode.LowInfo
            && _setupState.CardInstanceData != null
            && _setupState.CardInstanceData.CardId == EVVONEX.Anvil.Anvil.BuilderSim.SharedCard)
        {
            _setupState.Mode = Mode.ShareCard;
        }

        string costString = string.Empty;

        ProtoCard card = _setupState.ProtoCard;

        // Without a proto only the mode is applied. A SocketOnly slot with a lock reason also
        // shows the lock icon and the reason text.
        if (card == null)
        {
            this.SetMode(_setupState.Mode);
           if (_setupState.Mode == Mode.SocketOnly && !string.IsNullOrEmpty(_setupState.LockReason))
            {
                SocketLock.SetGameObjectActive(true);
                SocketLockHint.SetGameObjectActive(true);
                SocketLockHint.SetText(_setupState.LockReason);
            }
            return;
        }

        this.Name.SetGameObjectActive(false);
        InDeckImage.SetGameObjectActive(false);  
        InDeckText.SetGameObjectActive(false);
        FavoritedImage.SetGameObjectActive(false);
        CardFrameGift.SetGameObjectActive(false);
        CardLevelGlow.SetGameObjectActive(false);

        // Renames both frame halves after the proto, which makes them identifiable in the
        // hierarchy.
        if (CardFrameL != null && CardFrameR != null)
        {
            CardFrameL.name = _setupState.ProtoCard.Name;
            CardFrameR.name = _setupState.ProtoCard.Name;
        }

        // The CardData setter also rewrites CardId. When an instance exists, its own card
        // reference replaces the one passed in the setup state.
        CardData = _setupState.CardInstanceData;
        CardReference = _setupState.CardReference;

        if (CardData != null)
        {
            this.CardId = CardData.CardId;
            CardReference = CardData.CardReference;
        }
        else
        {
            this.CardId = ProtoId.Null;
        }

        #region Temple Beta Pass 3 stuff

        // Hides the count text and backer, then lets UpdateSliderText show the progress bar when
        // instance data exists.
        if (CardCountText != null)
            CardCountText.SetGameObjectActive(false);
        if (CountBacker != null)
            CountBacker.SetGameObjectActive(false);
        this.UpdateSliderText();
        
        // A StackTop card that is in the battle deck shows the in-deck marker and has its new-card
        // glow turned off.
        if (_setupState.Mode == PlayableCard.Mode.StackTop)
        {
            if (this.InDeck)
            {
                InDeckImage.SetGameObjectActive(true);
                InDeckText.SetGameObjectActive(true);
                this.NewCardGlow(false);
            }

            
        }

        if (CountBacker != null)
            CountBacker.SetGameObjectActive(false);
        if (CardCountText != null)
            CardCountText.SetGameObjectActive(false);
        #endregion

        // Frame, decor, art, name and badge all come from the UX proto; when it is missing these
        // elements keep whatever they showed before.
        var proto = _setupState.ProtoCard.UxId.Proto as ProtoCardUX;
        if (proto != null)
        {
            string hexCode = ((ProtoCardRarity)CardProto.Rarity.Proto).ColorHexcode;
            string frameIconString = proto.CardFrameIcon;
            // Decor icon priority: the instance's value, then the reference's, then the proto's
            // default.
            string decorIconString = _setupState.CardInstanceData != null ? _setupState.CardInstanceData.DecorIcon : (CardReference.IsNotNull ? CardReference.DecorIcon : _setupState.ProtoCard.DecorIcon);
            Sprite frameSprite = UIManager.GetUISpriteByName(frameIconString);
            CardFrameL.SetSprite(frameSprite);
            CardFrameR.SetSprite(frameSprite);

            Sprite decorSprite = UIManager.GetUISpriteByName(decorIconString);
            if (decorSprite != null)
            {
                CardFrameLDeco.SetSprite(decorSprite);
                CardFrameRDeco.SetSprite(decorSprite);
            }

            // Decor halves are hidden whenever the sprite lookup fails, so an unknown icon name
            // shows no decoration instead of a blank image.
            CardFrameLDeco.SetGameObjectActive(decorSprite != null);
            CardFrameRDeco.SetGameObjectActive(decorSprite != null);

            Color rarityColor = UIHelpers.HexToColor(hexCode);
            CardFrameL.SetColor(rarityColor);
            CardFrameR.SetColor(rarityColor);

            // Records the rarity-tinted frame colors so SetGrayscale(false) can bring them back.
            if (CardFrameL != null && CardFrameR != null)
            {
                _originalGrayImageColors[CardFrameL] = CardFrameL.color;
                _originalGrayImageColors[CardFrameR] = CardFrameR.color;
            }

            Sprite sprite = UIManager.GetUISpriteByName(proto.Icon);
            ItemImage.sprite = sprite;
            this.Name.SetText(proto.FriendlyName);

            if (!string.IsNullOrEmpty(proto.CardManaOrTypeIcon))
            {
                Sprite badgeSprite = UIManager.GetUISpriteByName(proto.CardManaOrTypeIcon);
                this.ManaOrTypeBadge.SetSprite(badgeSprite);
                _hasBadge = badgeSprite != null;
            }
            this.ManaOrTypeBadge.SetGameObjectActive(_hasBadge);
        }

        // Progression step priority: the instance's step, then the reference's, then the proto's
        // minimum. The resulting level supplies the promotion and nameplate colors.
        var progression = RTSData.ProtoGlobals.GetProgressionLevel(
            CardData != null ? CardData.ProgressionStep : 
            (CardReference.IsNotNull ? CardReference.ProgressionStep : CardProto.MinProgressionStep));

        string promotionHex = progression.DecorationColor;

        // Null entries in PromotionColorImages are skipped; each tinted image's color is recorded
        // for grayscale restore.
        foreach (Image i in PromotionColorImages)
        {
            if (i == null) continue;
            i.SetColor(UIHelpers.HexToColor(promotionHex));
            _originalGrayImageColors[i] = i.color;
        }

        if (NamePlate != null)
        {
            this.NamePlate.SetColor(UIHelpers.HexToColor(progression.NameplateColor));
            _originalGrayImageColors[NamePlate] = NamePlate.color;
        }

        if (CardProto.Rarity.IsNotNull)
        {
            this.RarityBadge.SetSprite(UIManager.GetUISpriteByName(((ProtoCardRarity) CardProto.Rarity.Proto).BadgeIcon));
        }

        this.SellText.SetGameObjectActive(false);
        UpgradeArrowsPanel.SetGameObjectActive(false);

        // Star level from the instance, else the reference, else 0. It is shown later as
        // CardLevelText, and only when above 0.
        int level = 0;
        if (CardData != null)
        {
            if (_setupState.Mode == Mode.StackTop)
            {
                FavoritedImage.SetGameObjectActive(CardData.Favorited);
                if (this.InDeck)
                {
                    InDeckImage.SetGameObjectActive(true);
                    InDeckText.SetGameObjectActive(true);
                    this.NewCardGlow(false);
                }

            }
            FadeImage.SetGameObjectActive(false);

            level = CardData.Stars;
        }
        else if (CardReference.IsNotNull)
        {
            level = CardReference.Stars;
        }

        // God-exclusive cards show the owning god's badge; for other cards the badge is hidden.
        if (card.IsGodExclusive)
        {
            if (GodExclusiveBadge != null)
            {
                ProtoGod god = RTSData.LoadedData.GetProtoObject<ProtoGod>(card.GodExclusiveTo, false);
                GodExclusiveBadge.sprite = UIManager.GetUISpriteByName(god.ExclusiveCardBadge);
                GodExclusiveBadge.SetGameObjectActive(true);
            }
        }
        else
        {
            GodExclusiveBadge.SetGameObjectActive(false);
        }

        // The level-1 ability decides which cost branch applies below: ability cards read mana
        // cost from the instance, spell or unit; cards without an ability fall through to the
        // building, resource or myth checks.
        _ability = CardProto.TryGetAbilityForLevel(1);

        // SetMode runs before the gift override and the new-card glow, so both build on the mode's
        // visibility choices. Buy mode grays the card here, and NewCardGlow then refuses to glow.
        this.SetMode(_setupState.Mode);

        
        if (CardData == null)
        {
            CardCountInfoObject.SetGameObjectActive(false);
        }

        // Gift cards switch to Gift, or to GiftReward when shown as a battle reward, through
        // SetMode only. The stored setup mode keeps its original value.
        if (card.IsGift)
        {
            this.SetMode((_setupState.Mode == Mode.BattleReward) ? Mode.GiftReward : Mode.Gift);
        }

        // Runs after SetMode so NewCardGlow's checks for Buy mode and grayscale see the final
        // state.
        this.NewCardGlow(_setupState.IsNew);

        // Mini cards skip cost and deploy count entirely. For the rest CastsLeft is cleared first,
        // so it only shows if a branch below writes into it.
        if (_setupState.Mode != Mode.Mini)
        {
            CastsLeft.SetText(string.Empty);
            // Mana costs are stored per god, so the cost is read for the attacking god while a
            // battle simulation exists and for the builder's current god otherwise.
            ProtoGod god = EVVONEX.Anvil.Anvil.BattleSim != null ? EVVONEX.Anvil.Anvil.BattleSim.GeneratedBattle.AttackerGod : EVVONEX.Anvil.Anvil.BuilderSim.GetCurrentGod();

            if (_ability != null)
            {
                if (this.CardData != null)
                {
                    int manaCost = this.CardData.GetManaCost(god);
                    // A cost of -1 leaves the string empty, which hides the Cost element further
                    // down.
                    costString = manaCost == -1 ? string.Empty : manaCost.ToString();

                    // A positive deploy limit shows as a banner, e.g. a limit of 3 reads "x3", and
                    // the badge is forced on even when _hasBadge is false.
                    if ((this.CardData.Proto.DeployLimit) > 0)
                    {
                        CastsLeft.SetText($"x{this.CardData.Proto.DeployLimit}");
                        CastsLeft.SetGameObjectActive(true);
                        CastsLeftBanner.SetGameObjectActive(true);
                        this.ManaOrTypeBadge.SetGameObjectActive(true);
                    }
                }
                else if (CardProto.IsSpellCard)
                {
                    ProtoSpell spell = CardProto.TryGetSpellForLevel(1);
                    int manaCost = spell.GodManaCost[god.Id];
                    costString = manaCost == -1 ? string.Empty : manaCost.ToString();
                }
                else if (CardProto.IsUnitCard)
                {
                    ProtoUnit unit = CardProto.TryGetUnitForLevel(1);
                    int manaCost = unit.GodManaCost[god.Id];
                    costString = manaCost == -1 ? string.Empty : manaCost.ToString();

                    if (CardProto.DeployLimit > 0)
                    {
                        CastsLeft.SetText($"x{CardProto.DeployLimit}");
                        CastsLeft.SetGameObjectActive(true);
                        CastsLeftBanner.SetGameObjectActive(true);
                    }
                }
                else
                {
                    costString = string.Empty;
                }

            }
            else if (card.TagBits[(int)ProtoCard.Tags.building] || card.IsFakeCard)
            {
                costString = string.Empty;
                // Remaining builds are the limit for the current temple level minus the number
                // already built, e.g. a limit of 4 with 3 built shows "1".
                if (!card.IsFakeCard && !card.IsTemple && !card.IsGoldStorage && !card.IsWoodStorage && !((ProtoBuilding)card.GetProtoForLvl(1)).IsWall)
                {
                    ProtoBuildLimits limit = card.IndividualBuildLimit.Proto as ProtoBuildLimits;
                    int templeLevel = EVVONEX.Anvil.Anvil.BuilderSim.CardManager.mSimulation.GetTempleLevel();
                    if (limit != null && RTSData.ProtoGlobals.ShowBuildingDeployCounts)
                    {

                        int challengLimit = limit.BuildingLimitForLevel(templeLevel);
                        int castsLeft = EVVONEX.Anvil.Anvil.BuilderSim.GetNumBuildingsOfProto(card);
                        CastsLeft.SetText((challengLimit - castsLeft).ToString());
                        CastsLeft.SetGameObjectActive(true);
                        CastsLeftBanner.SetGameObjectActive(true);
                    }

                    this.ManaOrTypeBadge.SetGameObjectActive(true);

                    int manaCost = CardData != null ? this.CardData.GetManaCost(god) : ((ProtoBuilding)CardProto.GetProtoForLvl(1)).GodManaCost[god.Id];
                    costString = manaCost == -1 ? string.Empty : manaCost.ToString();
                }
            }
            else if (card.TagBits[(int)ProtoCard.Tags.resource])
            {
                costString = string.Empty;
                Name.SetGameObjectActive(true);
            }
            else if (card.TagBits[(int)ProtoCard.Tags.myth] || card.IsStarCard)
            {
                costString = string.Empty;
                Name.SetGameObjectActive(true);
                FavoritedImage.SetGameObjectActive(false);
                CardLevelPanel.SetGameObjectActive(card.IsStarCard);
            }

            // Consumables never show a cost or level. For other cards SetStars is called with 0,
            // but SetStars replaces that argument with the instance's or reference's stars when
            // either exists.
            if (card.IsConsumable)
            {
                costString = string.Empty;
                CardLevelPanel.SetGameObjectActive(false);
            }
            else
            {
                this.SetStars(0);
            }

            // Visibility follows the text: an empty cost string or CastsLeft text hides the
            // element and its banner.
            this.Cost.SetGameObjectActive(!string.IsNullOrEmpty(costString));
            this.Cost.SetText(costString);
            this.CardLevelText.SetGameObjectActive(level > 0);
            this.CardLevelText.SetText(level.ToString());
            this.CastsLeft.SetGameObjectActive(CastsLeft != null && !string.IsNullOrEmpty(CastsLeft.text));
            this.CastsLeftBanner.SetGameObjectActive(CastsLeft != null && !string.IsNullOrEmpty(CastsLeft.text));
        }



        
        // The GameObject name combines the proto name with the caller's suffix, so several copies
        // of one card can be told apart.
        this.name = this.CardProto.Name + "_card" + _setupState.NameSuffix;

        BFQuestUIElement questUIElement = this.GetComponent<BFQuestUIElement>();
        if (questUIElement != null)
        {
            questUIElement.HideIfNeeded();
        }

        if (this.Socket != null)
        {
            this.Socket.SetGameObjectActive(false);
        }

        this.CardPanel.SetGameObjectActive(true);

        // Building art uses BuildingImageTransform's size and anchors; other cards get the
        // captured originals back, so a widget reused after a building card looks normal again.
        // FadeImage is resized with the art.
        if (CardImageTransform != null)
        {
            if (_cardOriginalSizeDelta == null)
            {
                _cardOriginalSizeDelta = CardImageTransform.sizeDelta;
                _cardOriginalAnchorMax = CardImageTransform.anchorMax;
                _cardOriginalAnchorMin = CardImageTransform.anchorMin;
            }

            var sizeDelta = _setupState.ProtoCard.TagBits[(int) ProtoCard.Tags.building] ? BuildingImageTransform.sizeDelta : _cardOriginalSizeDelta.Value;
            FadeImage.sizeDelta = sizeDelta;
            CardImageTransform.sizeDelta = sizeDelta;

            CardImageTransform.anchorMax = _setupState.ProtoCard.TagBits[(int) ProtoCard.Tags.building] ? BuildingImageTransform.anchorMax : _cardOriginalAnchorMax.Value;
            CardImageTransform.anchorMin = _setupState.ProtoCard.TagBits[(int) ProtoCard.Tags.building] ? BuildingImageTransform.anchorMin : _cardOriginalAnchorMin.Value;
        }

        // Copied from the setup state and exposed through SuppressInspect.
        _suppressInspect = _setupState.SuppressInspect;
        
        // Runs last so the StackTop adjustments for temple and storage cards override the
        // visibility set above.
        this.ApplyInfrastructureHack();
    }

    /// <summary>
    /// Links the card to a battle unit's user-activated ability. Null clears the link. Otherwise it
    /// stores the unit's id, takes the first ability that responds to OnUserActivatedAbility, gives
    /// hero units that ability's first skill icon on the ready button, darken overlay and cooldown
    /// icon, and then refreshes the cooldown display.
    /// </summary>
    public void SetActiveGameObject(RTSBattleObject bo)
    {
        if (bo == null)
        {
            _unitIdForUserActivatedAbility = -1;
            ActivatableAbility = null;
            return;
        }


        _unitIdForUserActivatedAbility = bo.InstanceID;
        foreach (RTSAbility powerAbility in bo.Abilities)
        {
            if (powerAbility.RespondsToTrigger(ProtoAbility.AbilityTrigger.OnUserActivatedAbility))
            {
                ActivatableAbility = powerAbility;
                break;
            }
        }

        // Icons are only replaced for hero units whose ability has a card and whose first skill
        // has an icon; other cards keep their existing images.
        ProtoUnit protoUnit = this.CardReference.ProtoUnit;
        if (protoUnit != null)
        {

            if (protoUnit.Tags[ProtoUnitTag.Hero])
            {
                if (ActivatableAbility != null && ActivatableAbility.ProtoCard != null)
                {
                    ProtoSkill skill = ActivatableAbility.ProtoCard.Skills[0].Proto as ProtoSkill;
                    if (skill != null && !string.IsNullOrEmpty(skill.Icon))
                    {
                        Sprite icon = UIManager.GetUISpriteByName(skill.Icon);
                        AbilityReadyIcon.SetSprite(icon);
                        CardBackDarkenImage.GetComponent<Image>().SetSprite(icon);
                        CooldownPowerIcon.SetSprite(icon);
                    }
                }
            }
        }
 
        this.RefreshCooldownStates();
        
    }

    /// <summary>
    /// Hides the ready button, darken overlay and hero effect, but only while an activatable
    /// ability is linked.
    /// </summary>
    void HideActiveAbility()
    {
        if (ActivatableAbility != null)
        {
            AbilityReadyButton.SetGameObjectActive(false);
            CardBackDarkenImage.SetGameObjectActive(false);
            HeroAbilityFX.SetGameObjectActive(false);
        }
    }

    /// <summary>
    /// Opens the inspect dialog with this card's instance, proto and reference, passing this
    /// GameObject as the source.
    /// </summary>
    public void ClickViewCard()
    {

        UIManager.Instance.PushDialog<InspectCardDialog>(
            new InspectCardDialog.SetupState
            {
                CardInstance = CardData,
                CardProto = CardProto,
                CardReference = CardReference,
                SourceObj = this.gameObject
            });
    }

    /// <summary>
    /// Updates both cooldown displays. The power slot part fills InUsePanel with the remaining
    /// fraction, e.g. 5 s left of a 20 s cooldown gives 0.25 and tweens to 0 over those 5 s; warmup
    /// replaces cooldown as the divisor before the first cast. Before the game starts the fill is
    /// set without a tween. The hero ability part then either shows the ready button or starts a
    /// cooldown tween on the icon.
    /// </summary>
    public void RefreshCooldownStates()
    {
        EVVONEX.PELMEVEL.RTS.RTSBattleSim sim = EVVONEX.Anvil.Anvil.BattleSim;

        float normalizedCooldown = 0f;
        if (sim.mAttackingArmy.IsAbilityOnCooldown(this.PowerIndex, sim.CurrentGameTime))
        {
            EVVONEX.PELMEVEL.RTS.BattleCardData cardData = sim.AttackingArmy.BattleAbilities[this.PowerIndex];
            EVVONEX.PELMEVEL.RTS.RTSAbility ability = cardData.Ability;
            normalizedCooldown = Mathf.Max(normalizedCooldown, (float)(ability.ReadyTime - sim.CurrentGameTime).TotalSeconds / (float)(cardData.TimesCast > 0 ? ability.CooldownTimeSpan.TotalSeconds : ability.WarmupTimeSpan.TotalSeconds));

            InUsePanel.SetGameObjectActive(true);
            if (EVVONEX.Anvil.Anvil.BattleSim.GameHasStarted)
            {
                LeanTween.value(InUsePanel.gameObject, (float a) => { InUsePanel.GetComponent<Image>().fillAmount = a; }, normalizedCooldown, 0f, (float)(ability.ReadyTime - sim.CurrentGameTime).TotalSeconds);
            }
            else
            {
                InUsePanel.GetComponent<Image>().fillAmount = normalizedCooldown;
            }
        }

        if (ActivatableAbility != null)
        {
            RTSBattleObject unit = sim.InstanceTable.GetUnitByInstanceID(_unitIdForUserActivatedAbility);
            if (unit != null)
            {
                // Ready means the ability is off cooldown and the unit has no ability queued
                // (DesiredAbilityIndex of -1); only then are the button and effects shown.
                if (ActivatableAbility.IsAbilityReady(unit, sim) && unit.CurrentAbilityUsage.DesiredAbilityIndex == -1)
                {
                    CardBackDarkenImage.SetGameObjectActive(false);
                    AbilityReadyButton.SetGameObjectActive(true);
                    HeroAbilityFX.SetGameObjectActive(true);
                    SpawnActivateOffCooldownFX();
                }
                else if (CardBackDarkenImage != null)
                {
                    this.InUsePanel.SetGameObjectActive(false);
                    CardBackDarkenImage.SetGameObjectActive(true);
                    HeroAbilityFX.SetGameObjectActive(false);
                    AbilityReadyButton.SetGameObjectActive(false);

                    // The divisor adds the ability's duration to its cooldown, e.g. 20 s left with
                    // a 30 s cooldown and a 10 s duration gives a fill of 0.5 that drains to 0
                    // over 20 s, after which the ready button returns if the ability is still
                    // linked.
                    normalizedCooldown = (float)(ActivatableAbility.ReadyTime - sim.CurrentGameTime).TotalSeconds / ((float)ActivatableAbility.GetCooldownTimeSpan(unit).TotalSeconds + ActivatableAbility.Proto.Duration.ToFloat());
                    float abilityCooldown = (float)(ActivatableAbility.ReadyTime - sim.CurrentGameTime).TotalSeconds;
                    LeanTween.value(CardBackDarkenImage.gameObject, (float a) =>
                    {
                        CooldownPowerIcon.fillAmount = a;
                    }, normalizedCooldown, 0f, abilityCooldown).setOnComplete(() =>
                    {
                        CardBackDarkenImage.SetGameObjectActive(false);
                        HeroAbilityFX.SetGameObjectActive(true);
                        if (ActivatableAbility != null)
                        {
                            AbilityReadyButton.SetGameObjectActive(true);
                        }
                    });

                    DisableOffCooldownFx();
                }
            }
            else
            {
                // The linked unit no longer exists in the battle, so the link is dropped and later
                // refreshes skip this part.
                this.ActivatableAbility = null;
                _unitIdForUserActivatedAbility = -1;
            }
        }
    }

    /// <summary>
    /// Null means grayscale has not been applied since the last Setup, so the next SetGrayscale
    /// call always runs.
    /// </summary>
    private bool? _grayScale;

    /// <summary>
    /// Gray swaps each listed image to a grayscale material (the normal or the 2D-rect variant,
    /// chosen by useNormal) and tints it to 60% gray. Non-gray restores the card material, except
    /// the art and in-deck images, which get none. A repeated call with the same value returns
    /// early, so the league text and the text colors below are only updated on a change.
    /// </summary>
    public void SetGrayscale(bool grayScale, bool useNormal = false)
    {
        if (_grayScale != null && _grayScale.Value == grayScale)
        {
            return;
        }
        _grayScale = grayScale;
        foreach (Image image in ImagesToGray)
        {
            if (image == null)
            {
                continue;
            }

            image.material = grayScale ? useNormal ? UIManager.Instance.UiGrayscaleMaterial : UIManager.Instance.UiGrayscaleMaterial2DRect : (image == ItemImage || image.gameObject == InDeckImage ? null : UIManager.Instance.UiCardMaterial);
            if (grayScale)
            {
                image.color = new Color(.6f, .6f, .6f);
            }
            else
            {
                if (_originalGrayImageColors.ContainsKey(image))
                {
                    // Recorded colors are only restored on images that use the card material;
                    // images with no material become white.
                    image.color = image.material == UIManager.Instance.UiCardMaterial ? _originalGrayImageColors[image] : Color.white;
                }
                else if (image.material == UIManager.Instance.UiCardMaterial)
                {
                    image.color = new Color(.6f, .6f, .6f);
                }
                else
                {
                    image.color = Color.white;
                }
            }
        }

        // Gray hides the level circle and shows the locked backer.
        if (CardLevelCircle != null)
        {
            CardLevelCircle.SetActive(!grayScale);
        }
        

        if (LockedBacker != null)
        {
            LockedBacker.SetActive(grayScale);

        }
        // The league hint is neutral ("Find in Chests") when the card has no unlock tier, or when
        // the player's tier is at least the unlock tier or in the same league. Otherwise it shows
        // the unlocking league's name in that league's color, with its icon.
        ProtoLeaderboardTier tier = this.CardProto == null ? null : this.CardProto.UnlockedAtLeaderboardTier.Proto as ProtoLeaderboardTier;

        bool whiteCard;
        if (tier == null)
        {
            whiteCard = true;
        }
        else
        {
            ProtoLeaderboardTier myTier = EVVONEX.Anvil.Anvil.BuilderSim.GetProtoLeaderboardTier();
            var myLeague = myTier.GetLeague();
            var leagueToTest = tier.GetLeague();
            if (myTier.Tier >= tier.Tier || myLeague == leagueToTest)
            {
                whiteCard = true;
            }
            else
            {
                whiteCard = false;
            }
        }

        if (whiteCard)
        {
            LockedLeagueText.SetText(RTSData.LocString("Find in Chests"));
            LockedLeagueText.SetColor(new Color(.79f, .79f, .79f));
            LockedLeagueIcon.SetGameObjectActive(false);
        }
        else
        {
            LockedLeagueText.SetGameObjectActive(true);
            ProtoLeaderboardLeague league = tier.GetLeague();

            LockedLeagueText.SetText(league.FriendlyName);
            Color color = UIHelpers.HexToColor(league.Color);
            LockedLeagueText.SetColor(color);
            LockedLeagueIcon.SetGameObjectActive(true);
        }

        // The cost, name and deploy count texts follow the same 60% gray tint.
        Cost.SetColor(grayScale ? new Color(.6f, .6f, .6f) : Color.white);
        Name.SetColor(grayScale ? new Color(.6f, .6f, .6f) : Color.white);
        CastsLeft.SetColor(grayScale ? new Color(.6f, .6f, .6f) : Color.white);
    }

    /// <summary>
    /// Star count comes from the instance, then the reference, and the argument is used only when
    /// neither exists. With 5 star images, 3 stars show 3 silver and 2 off; 7 stars show the first
    /// 2 as "On" and the remaining 3 as silver, so counts above the image count upgrade stars from
    /// the left.
    /// </summary>
    public void SetStars(int stars = 0)
    {
        if (CardLevelPanel == null)
        {
            return;
        }

        if (CardData != null)
        {
            stars = CardData.Stars;
        }
        else if (CardReference.IsNotNull)
        {
            stars = CardReference.Stars;
        }
        
        for (int i = 0; i < Stars.Count; i++)
        {
            Stars[i].SetSprite(UIManager.GetUISpriteByName(
                i < stars ? (i + Stars.Count < stars ? "CardStar_On" : "CardStar_Silver") : "CardStar_Off"));
        }
    }

    /// <summary>
    /// Forwards the click to the setup state's callback unless a long tap has just been handled.
    /// </summary>
    public void ClickCard()
    {
        if (_longTapClicked)
        {
            _longTapClicked = false;
            return;
        }

        if (ClickCallback != null)
        {
            ClickCallback(this);
        }
    }

    /// <summary>
    /// Ignored when no ability is linked or the battle is a replay. Otherwise, if the unit still
    /// exists and the ability is off cooldown, a user-activated-ability command naming the unit as
    /// source and the ability's handle goes to the battle simulation.
    /// </summary>
    public void OnClickActivatedAbility()
    {
        if (ActivatableAbility == null)
        {
            return;
        }

        EVVONEX.PELMEVEL.RTS.RTSBattleSim sim = EVVONEX.Anvil.Anvil.BattleSim;
        if (sim.IsReplay)
        {
            return;
        }

        RTSBattleObject unit = sim.InstanceTable.GetUnitByInstanceID(_unitIdForUserActivatedAbility);
        if (unit != null && !ActivatableAbility.IsAbilityOnCooldown(sim.CurrentGameTime))
        {
            RTSEffectArgs args = RTSEffectArgs.Empty;
            args.SourceId = unit.InstanceID;
            args.SourceAbilityHandle = ActivatableAbility.Handle;
            sim.SimCommandInvokeUserActivatedAbility(args);
        }
    }

    public void SetSelected(bool selected)
    {
        CheckImage.SetGameObjectActive(selected);
    }

    public void SetDarkened(bool darkened)
    {
        FadeImage.SetGameObjectActive(darkened);
    }

    /// <summary>
    /// Comes from the setup state, so clicks do nothing before Setup or when no callback was given.
    /// </summary>
    private Action<PlayableCard> ClickCallback
    {
        get 
        {
            return _setupState != null ? _setupState.Callback : null;
        }

    }

    public RTSBuilderSim.SharedFriendData ShareFriendData
    {
        get { return _setupState != null ? _setupState.ShareFriendData : null; }
    }

    public bool SuppressInspect => this._suppressInspect;

    /// <summary>
    /// True when the battle deck holds this card's id, or when the instance has any associated
    /// instance ids.
    /// </summary>
    public bool InDeck
    {
        get { return EVVONEX.Anvil.Anvil.BuilderSim.Army.BattleDeck.Contains(this.CardId) || (CardData != null && CardData.AssociatedInstanceIds.Count > 0); }
    }

    /// <summary>
    /// Starts a staggered fade loop over the arrows. With 3 arrows the fade-ins start at 0, 0.5 and
    /// 1.0 s; each fades in over 0.5 s, waits 0.5 s and fades out over 0.5 s, and the whole loop
    /// restarts at 2.5 s. Earlier tweens are cancelled first, so repeated calls never stack two
    /// loops.
    /// </summary>
    public void PlayUpgradeArrows()
    {
        float delay = 0f;
        LeanTween.cancelAll(_upgradeTweens);
        _upgradeTweens = new List<int>();
        for (int i = 0; i < UpgradeArrows.Count; i++)
        {
            var arrow = UpgradeArrows[i];
            arrow.alpha = 0f;
            
            _upgradeTweens.Add(LeanTween.value(arrow.gameObject, (float f) => {arrow.alpha = f;}, 0f, 1f, .5f).setDelay(delay).setOnComplete(() => 
            {
                // wait and then fade out
                _upgradeTweens.Add(LeanTween.value(arrow.gameObject, (float f) => { arrow.alpha = f; }, 1f, 0f, .5f).setDelay(0.5f).id);
            }).id);
            delay += 0.5f;
        }

        UpgradeArrowsPanel.SetGameObjectActive(true);

        // looping
        _upgradeTweens.Add(LeanTween.delayedCall(delay + 1f, () =>
        {
            // Unity's overloaded comparison makes a destroyed component equal null, so the loop
            // ends once the card is destroyed.
            if (this == null)
            {
                return;
            }

            PlayUpgradeArrows();
        }).id);
    }

    /// <summary>
    /// Detaches from the simulation and stops the arrow loop, so no event handler or delayed call
    /// refers to the destroyed card.
    /// </summary>
    void OnDestroy()
    {
        SetSimulation(null);
        LeanTween.cancelAll(_upgradeTweens);
    }

    /// <summary>
    /// Cancels every tween on this GameObject, including highlight and bump tweens, then snaps to
    /// the start values and tweens position over 0.6 s and scale over 0.8 s. The callback fires at
    /// 0.6 s plus the delay, when the position arrives while the scale is still settling. The
    /// returned id list is always created inside this method.
    /// </summary>
    public List<int> SlideTo(Vector3 fromPos, Vector3 toPos, Vector3 fromScale, Vector3 toScale, float delay = 0f, Action callback = null,
        List<int> tweenList = null)
    {
        tweenList = new List<int>();
        LeanTween.cancel(this.gameObject);
        this.transform.localScale = fromScale;
        this.transform.position = fromPos;
        int tween = LeanTween.value(this.gameObject, (Vector3 v) => { this.transform.position = v; }, fromPos, toPos, 0.6f)
                      .setEase(LeanTweenType.easeOutQuart)
                      .setDelay(delay).id;
        tweenList.Add(tween);

        tween = LeanTween.value(this.gameObject, (Vector3 v) => { this.transform.localScale = v; }, fromScale, toScale, 0.8f)
                  .setEase(LeanTweenType.easeOutQuint)
                  .setDelay(delay)
                  .id;

        tweenList.Add(tween);

        if (callback != null)
        {
            tween = LeanTween.delayedCall(0.6f + delay, callback).id;
            tweenList.Add(tween);
        }
        
        return tweenList;
    }



    /// <summary>
    /// Glow color priority: the explicit color, else SelectedGlow when glowing, else ShadowColor.
    /// Building cards use the building glow sprite. The selection particles take the same color,
    /// and the panel is bumped unless bump is false.
    /// </summary>
    public void SetGlowing(bool glowing, Color? color = null, bool bump = true, bool slideUp = false)
    {
        CardGlowL.SetGameObjectActive(glowing);
        CardGlowR.SetGameObjectActive(glowing);

        if (color != null)
        {
            CardGlowL.color = CardGlowR.color = color.Value;
        }
        else
        {
            CardGlowL.color = CardGlowR.color = glowing ? SelectedGlow : ShadowColor;
        }

        CardGlowL.sprite = CardGlowR.sprite = _setupState.ProtoCard != null && _setupState.ProtoCard.TagBits[(int)ProtoCard.Tags.building] ? BuildingGlowSprite : RegularGlowSprite;

        SelectedFX.SetGameObjectActive(glowing);
        var main = SelectedFX.main;
        main.startColor = new ParticleSystem.MinMaxGradient(CardGlowL.color);

        if (bump)
        {
            Bump(glowing, slideUp);
        }
    }

    /// <summary>
    /// Plays the upgrade glow and lowers UpgradeGlowReady, so the glow is not requested again while
    /// the upgrade is in progress.
    /// </summary>
    public void ShowUpgradeGlow()
    {
        // don't keep showing glow while in the process of upgrading
        this.UpgradeGlowReady = false;
        if (CardAnimator != null)
        {
            CardAnimator.SetTrigger("UpgradeGlow");
        }
    }

    public void StopUpgradeGlow()
    {
        this.UpgradeGlowReady = false;
        if (CardAnimator != null)
        {
            CardAnimator.SetTrigger("UpgradeGlowOff");
        }
    }

    public void PermanentUpgradeGlow()
    {
        if (CardAnimator != null)
        {
            CardAnimator.SetTrigger("UpgradableFavoriteGlow");
        }
    }

    /// <summary>
    /// Glow is forced off when the instance is in the deck or not removable, in Buy mode, or while
    /// grayscale is applied; &amp;&amp; binds tighter than ||, so the instance test only applies
    /// when CardData exists. The stored state is the effective value, so a request that gets
    /// suppressed still records "not glowing".
    /// </summary>
    public void NewCardGlow(bool glow)
    {
        if (_glowing == glow)
        {
            return;
        }

        if (
            this.CardData != null &&
            (this.InDeck || !this.CardData.Proto.Removable) ||
            (this._setupState.Mode == PlayableCard.Mode.Buy) ||
            (this._grayScale != null && this._grayScale.Value == true))
        {
            glow = false;
        }

        
        NewCardText.SetGameObjectActive(glow);
        NewCardTextFX.SetGameObjectActive(glow);
        if (CardAnimator != null)
        {
            if (glow)
            {
                if (this.CardData != null && this.CardData.Proto != null)
                    Debug.Log(this.CardData.Proto.Name + " now glowing");
                CardAnimator.SetTrigger("NewCardGlow");
                
            }
            else
            {
                if (this.CardData != null && this.CardData.Proto != null)
                    Debug.Log(this.CardData.Proto.Name + " STOPPING GLOWING");
                StopGlow();
            }
        }
        _glowing = glow;
    }

    public void StopGlow()
    {
        if (CardAnimator != null)
        {
            CardAnimator.SetTrigger("StopGlow");
        }
        _glowing = false;
    }

    /// <summary>
    /// Ignored when the requested state is already applied or a previous highlight is still
    /// animating. Widens the layout element by 55 and slides CardPanel 40 units, and the reverse
    /// call subtracts the same amounts. Both are relative, e.g. a width of 200 goes to 255 and
    /// back, so calls have to alternate on and off to return to the start; SetGlowing then handles
    /// glow and bump.
    /// </summary>
    public void HighlightButton(bool on, bool slideUp = false, Color? glowColor = null)
    {
        if (_isHighlighted == on)
        {
            return;
        }

        if (highlighting)
        {
            return;
        }

        LeanTween.cancel(this.gameObject, _highlightTweenId);
        GameObject slideTarget = CardPanel.gameObject;
        LeanTween.cancel(slideTarget, _goUpTween);
        LeanTween.cancel(slideTarget, _glowTween);

        highlighting = true;
        LayoutElement layoutElement = this.GetComponent <LayoutElement>();


        float currentWidth = layoutElement.preferredWidth;
        float widthIncrease = _widthIncrease;

        float endWidth = on? currentWidth + widthIncrease : currentWidth - widthIncrease;

        float goUpAmount = _goUpAmount;
        float goUpDir = on ? goUpAmount : -1 * goUpAmount;

        RectTransform rectTrans = slideTarget.transform.GetComponent<RectTransform>();

        Vector2 initialPos = rectTrans.anchoredPosition;
        // Translating relative to the panel's own transform moves it along its local axis; the
        // resulting anchored position is kept as the target and the panel is put back before
        // tweening.
        slideTarget.transform.Translate(new Vector3(0, goUpDir, 0), slideTarget.transform);
        Vector2 endPos = rectTrans.anchoredPosition;
        rectTrans.anchoredPosition = initialPos;

        _highlightTweenId = LeanTween.value(this.gameObject, 
        (float width) =>
        {
            layoutElement.preferredWidth = width;
        }, 
        currentWidth, endWidth, 0.25f)
        .setEase(LeanTweenType.easeOutQuart)
        .id;

        _goUpTween = LeanTween.value(slideTarget, 
            (Vector2 pos) => 
            {
                rectTrans.anchoredPosition = pos;
            }, 
            initialPos, endPos, 0.25f)
            .setEase(LeanTweenType.easeOutQuart)
            .setOnComplete(() => {highlighting = false;})
            .id;

        this.CardGlowL.SetGameObjectActive(on);
        this.CardGlowR.SetGameObjectActive(on);

        this.SetGlowing(on, glowColor, true, slideUp);

        _isHighlighted = on;
    }

    /// <summary>
    /// Scales CardPanel relative to the first scale captured, never the current one, so interrupted
    /// bumps do not drift. Up tweens from original to original plus 0.065 (e.g. 1 to 1.065); down
    /// starts at original minus 0.065 (0.935) and eases back to 1. slideUp also moves the panel 75
    /// units up or down.
    /// </summary>
    public void Bump(bool up, bool slideUp = false)
    {
        if (_isBumped == up)
        {
            return;
        }

        RectTransform panelTransform = CardPanel.GetComponent<RectTransform>();
        if(_originalScale == null)
        {
        _originalScale = panelTransform.localScale;
        }
        Vector3 _newScale = (up? _originalScale + _bumpAmount: _originalScale - _bumpAmount).Value;

        LeanTween.cancel(this.gameObject,_bumpTweenId);
        if (slideUp)
        {
            LeanTween.cancel(this.gameObject,_bumpTweenSlideId);
        }
        if (up)
        {
            _bumpTweenId = LeanTween.value(this.gameObject,
            (Vector3 a) =>
            {
                panelTransform.localScale = a;
            },
            _originalScale.Value, _newScale, 0.25f)
                .setEase(up ? LeanTweenType.easeOutBack : LeanTweenType.easeOutQuart)
            .id;

            if (slideUp)
            {
                // 75 pixels higher, naive jank
                _bumpTweenSlideId = LeanTween.value(this.gameObject,
                (Vector2 v) =>
                {
                    panelTransform.anchoredPosition = v;
                },
            panelTransform.anchoredPosition, new Vector2(panelTransform.anchoredPosition.x, panelTransform.anchoredPosition.y + 75f), 0.25f)
                    .setEase(up ? LeanTweenType.easeOutBack : LeanTweenType.easeOutQuart)
                .id;
            }
        }
        else
        {
            _bumpTweenId = LeanTween.value(this.gameObject,
            (Vector3 a) =>
            {
                panelTransform.localScale = a;
            },
            _newScale, _originalScale.Value, 0.25f)
            .setEase(up ? LeanTweenType.easeOutBack : LeanTweenType.easeOutQuart)
            .id;

            if (slideUp)
            {
                _bumpTweenSlideId = LeanTween.value(this.gameObject,
                (Vector2 v) =>
                {
                    panelTransform.anchoredPosition = v;
                },
            panelTransform.anchoredPosition, new Vector2(panelTransform.anchoredPosition.x, panelTransform.anchoredPosition.y - 75f), 0.25f)
                    .setEase(up ? LeanTweenType.easeOutBack : LeanTweenType.easeOutQuart)
                .id;
            }
        }
        _isBumped = up;
    }

    /// <summary>
    /// Grows the panel by 0.2 over 0.09 s, then springs back to the original scale over 0.25 s. A
    /// hidden CardPanel is reactivated on the first tween frame, so the pop also reveals it.
    /// </summary>
    public void Pop(float delay = 0f)
    {
        RectTransform panelTransform = CardPanel.GetComponent<RectTransform>();
        if (_originalScale == null)
        {
            _originalScale = panelTransform.localScale;
        }
        Vector3 endScale = _originalScale.Value + new Vector3(.2f, .2f, .2f);

        LeanTween.value(this.gameObject,
            (Vector3 a) =>
            {
                if (!this.CardPanel.gameObject.activeInHierarchy)
                {
                    this.CardPanel.SetGameObjectActive(true);
                }
                panelTransform.localScale = a;
            },
            _originalScale.Value, endScale, .09f)
            .setDelay(delay)
            .setOnComplete(() =>
            {

                LeanTween.value(this.gameObject,
                (Vector3 a) =>
                {
                    panelTransform.localScale = a;
                },
                endScale, _originalScale.Value, .25f)
                .setEase(LeanTweenType.easeOutBack);
            });
    }

    /// <summary>
    /// Turns the panel edge-on (0 to 90 degrees) and swaps front and back elements while it is
    /// invisible, then eases to 180 for the back or 0 for the front. The state flag is set
    /// immediately, not when the tween ends, and unflipping drops the ability link and hides the
    /// ability UI at once.
    /// </summary>
    public void Flip(bool flipped)
    {
        if (_flipped == flipped)
        {
            return;
        }

        // Z rotation is reset to 0 first because the tween writes only y.
        FlippinPanel.transform.localEulerAngles = new Vector3(FlippinPanel.transform.localEulerAngles.x, FlippinPanel.transform.localEulerAngles.y, 0);

        LeanTween.value(FlippinPanel,
                (float a) =>
                {
                    FlippinPanel.transform.localEulerAngles = new Vector3(0f, a, 0f);
                },
                0, 90, .25f)
        .setOnComplete(() =>
        {
            this.ManaOrTypeBadge.SetGameObjectActive(!flipped && _hasBadge);
            this.CastsLeft.SetGameObjectActive(!flipped);
            this.Cost.SetGameObjectActive(!flipped);
            if (!string.IsNullOrEmpty(CastsLeft.text))
            {
                this.CastsLeftBanner.SetGameObjectActive(!flipped);
            }

            this.AbilityReadyButton.SetGameObjectActive(flipped && ActivatableAbility != null);
            this.RarityBadge.SetGameObjectActive(!flipped);
            if (CardProto.IsGodExclusive)
            {
                this.GodExclusiveBadge.SetGameObjectActive(!flipped);
            }
            this.CardBack.SetGameObjectActive(flipped);
            float curEulers = FlippinPanel.transform.localEulerAngles.y;
            LeanTween.value(FlippinPanel,
                (float a) =>
                {
                    FlippinPanel.transform.localEulerAngles = new Vector3(0f, a, 0f);
                },
                curEulers, flipped ? 180 : 0, .3f).setEase(LeanTweenType.easeOutBack);
        });


        
        if (!flipped)
        {
            _unitIdForUserActivatedAbility = -1;
            HideActiveAbility();
        }
        _flipped = flipped;
    }


    /// <summary>
    /// Same midpoint swap as Flip, with a slower 0.5 s first half and the hero back and ready icon
    /// in place of the card back. The panel also lifts 100 units and grows by 0.2, then settles
    /// back, and both return tweens start from the values reached at completion.
    /// </summary>
    public void HeroFlip(bool flipped)
    {
        if (_flipped == flipped)
        {
            return;
        }

        FlippinPanel.transform.localEulerAngles = new Vector3(FlippinPanel.transform.localEulerAngles.x, FlippinPanel.transform.localEulerAngles.y, 0);

        LeanTween.value(FlippinPanel,
                (float a) =>
                {
                    FlippinPanel.transform.localEulerAngles = new Vector3(0f, a, 0f);
                },
                0, 90, .5f)
        .setOnComplete(() =>
        {
            this.ManaOrTypeBadge.SetGameObjectActive(!flipped && _hasBadge);
            this.CastsLeft.SetGameObjectActive(!flipped);
            this.Cost.SetGameObjectActive(!flipped);
            if (!string.IsNullOrEmpty(CastsLeft.text))
            {
                this.CastsLeftBanner.SetGameObjectActive(!flipped);
            }

            this.AbilityReadyButton.SetGameObjectActive(flipped && ActivatableAbility != null);
            this.AbilityReadyIcon.SetGameObjectActive(flipped && ActivatableAbility != null);
            this.RarityBadge.SetGameObjectActive(!flipped);
            if (CardProto.IsGodExclusive)
            {
                this.GodExclusiveBadge.SetGameObjectActive(!flipped);
            }

            this.HeroCardBack.SetGameObjectActive(flipped);

            float curEulers = FlippinPanel.transform.localEulerAngles.y;
            LeanTween.value(FlippinPanel,
                (float a) =>
                {
                    FlippinPanel.transform.localEulerAngles = new Vector3(0f, a, 0f);
                },
                curEulers, flipped ? 180 : 0, .3f).setEase(LeanTweenType.easeOutBack);
        });

        RectTransform rectTransform = FlippinPanel.GetComponent<RectTransform>();
        Vector2 startingPos = rectTransform.anchoredPosition;
        Vector2 offsetPos = new Vector2(0, 100);
        Vector2 endPos = startingPos + offsetPos;
        LeanTween.value(FlippinPanel,
        (Vector2 a) =>
        {
            rectTransform.anchoredPosition = a;
        },
        startingPos, endPos, .5f)
        .setEase(LeanTweenType.easeOutBack).setOnComplete(
        () =>
        {
            startingPos = rectTransform.anchoredPosition;
            endPos = startingPos - offsetPos;
            LeanTween.value(FlippinPanel,
            (Vector2 a) =>
            {
                rectTransform.anchoredPosition = a;
            },
            startingPos, endPos, .3f)
            .setEase(LeanTweenType.easeOutQuart);
        });
        Vector3 startingScale = FlippinPanel.transform.localScale;
        Vector3 scaleOffset = new Vector3(.2f, .2f, .2f);
        Vector3 endScale = startingScale + scaleOffset;
        LeanTween.value(FlippinPanel,
        (Vector3 a) =>
        {
            FlippinPanel.transform.localScale = a;
        },
        startingScale, endScale, .5f)
        .setEase(LeanTweenType.easeOutBack).setOnComplete(
        () =>
        {
            startingScale = FlippinPanel.transform.localScale;
            endScale = startingScale - scaleOffset;
            LeanTween.value(FlippinPanel,
            (Vector3 a) =>
            {
                FlippinPanel.transform.localScale = a;
            },
            startingScale, endScale, .3f)
            .setEase(LeanTweenType.easeOutQuart);
        });

        if (!flipped)
        {
            _unitIdForUserActivatedAbility = -1;
            HideActiveAbility();
        }
        _flipped = flipped;
    }

    /// <summary>
    /// Plays the consume effect and hides the card panel; nothing here turns the panel back on.
    /// </summary>
    public void PlayConsumeFX()
    {
        this.ConsumeFX.SetGameObjectActive(true);

        this.CardPanel.SetGameObjectActive(false);

    }

    /// <summary>
    /// Loads the ready effect from the UX proto's prefab path only when none exists, and parents it
    /// under the ability ready button. The load is asynchronous and WasOnCooldown is cleared before
    /// it completes. With no UX proto, an empty path or a missing button it returns before clearing
    /// WasOnCooldown.
    /// </summary>
    public void SpawnActivateOffCooldownFX()
    {
        pendingAssets = new List<string>();
        var bindGO = this.AbilityReadyButton.gameObject;

        ProtoCard card = this.CardProto;
        ProtoCardUX ux = card.UxId.Proto as ProtoCardUX;
        if (ux != null)
        {


            offCooldownFXPath = ux.IconReadyFXPrefab;
            if (OffCooldownFX == null)
            {
                if (string.IsNullOrEmpty(offCooldownFXPath))
                {
                    return;
                }


                if (bindGO == null || offCooldownFXPath == null)
                {
                    return;
                }

                UxManager.DefaultAssetCache.LoadAsset<GameObject>(offCooldownFXPath, (GameObject asset) =>
                {
                    // The card may have been destroyed while the asset was loading; Unity's null
                    // comparison catches that.
                    if (asset == null || this == null)
                    {
                        return;
                    }

                    pendingAssets.Add(offCooldownFXPath);
                    this.OffCooldownFX = GameObject.Instantiate(asset);
                    this.OffCooldownFX.transform.SetParent(bindGO.transform, false);
                    this.OffCooldownFX.SetActive(true);
                });
            }

            WasOnCooldown = false;
        }
    }

    /// <summary>
    /// Destroys the ready effect so the next SpawnActivateOffCooldownFX call loads a fresh one, and
    /// marks the ability as on cooldown.
    /// </summary>
    public void DisableOffCooldownFx()
    {
        if (OffCooldownFX != null)
        {
            OffCooldownFX.SetActive(false);
            Destroy(OffCooldownFX);
            WasOnCooldown = true;
            
        }
    }

    /// <summary>
    /// The share frame, clasp and wings appear only in ShareCard mode, and FlippinPanel is turned
    /// on before the switch. The empty ShareCard slot is the only case that hides it again.
    /// </summary>
    public void SetMode(Mode mode)
    {
        ShareCardFrame.SetGameObjectActive(mode == Mode.ShareCard);
        ShareCardClasp.SetGameObjectActive(mode == Mode.ShareCard);
        ShareCardRightWing.SetGameObjectActive(mode == Mode.ShareCard);
        ShareCardLeftWing.SetGameObjectActive(mode == Mode.ShareCard);

        FlippinPanel.SetGameObjectActive(true);

        switch (mode)
        {
            // Hides markers, badges, level and name, leaving only the art and frame.
            case Mode.NoInfo:
                XImage.SetGameObjectActive(false);
                MultiSelling.SetGameObjectActive(false);
                FavoritedImage.SetGameObjectActive(false);
                InDeckImage.SetGameObjectActive(false);
                InDeckText.SetGameObjectActive(false);
                GodExclusiveBadge.SetGameObjectActive(false);
                CardLevelPanel.SetGameObjectActive(false);
                Name.SetGameObjectActive(false);
                EmptyCardSlot.SetGameObjectActive(false);
                break;
            // Replaces the normal frame with the gift frame and hides frame, badge, cost, level
            // and rarity. The count appears only for Gift, not GiftReward, and the name sliders
            // are set out.
            case Mode.Gift:
            case Mode.GiftReward:
                CardLevelElement.SetGameObjectActive(false);
                CardFrameLDeco.SetGameObjectActive(false);
                CardFrameRDeco.SetGameObjectActive(false);
                CardFrameR.SetGameObjectActive(false);
                CardFrameL.SetGameObjectActive(false);
                ManaOrTypeBadge.SetGameObjectActive(false);
                Cost.SetGameObjectActive(false);
                CardLevelPanel.SetGameObjectActive(false);
                RarityBadge.SetGameObjectActive(false);
                EmptyCardSlot.SetGameObjectActive(false);

                CardFrameGift.SetGameObjectActive(true);
                CardCountText.SetGameObjectActive(mode == Mode.Gift);
                CountBacker.SetGameObjectActive(mode == Mode.Gift);
                if (NamePlateSlider != null)
                {
                    NamePlateSlider.SetOut();
                }
                if (NameTextSlider != null)
                {
                    NameTextSlider.SetOut();
                }
                break;
            // Full presentation: all overlays are reset, the badge follows _hasBadge, cost and
            // deploy count show only when their text is set, grayscale is removed and the name
            // sliders are set in.
            case Mode.Normal:
            case Mode.StackTop:
                CardFrameGift.SetGameObjectActive(false);
                InUsePanel.SetGameObjectActive(false);
                RarityBadge.SetGameObjectActive(true);
                FadeImage.SetGameObjectActive(false);
                CardCategoryText.SetGameObjectActive(false);
                SocketLock.SetGameObjectActive(false);
                CardLevelPanel.SetGameObjectActive(true);
                CardCountInfoObject.SetGameObjectActive(true);
                XImage.SetGameObjectActive(false);
                MultiSelling.SetGameObjectActive(false);
                Plus.SetGameObjectActive(false);
                ManaOrTypeBadge.SetGameObjectActive(_hasBadge);
                Cost.SetGameObjectActive(this.Cost != null && !string.IsNullOrEmpty(this.Cost.text));
                this.CastsLeft.SetGameObjectActive(this.CastsLeft != null && !string.IsNullOrEmpty(this.CastsLeft.text));
                CastsLeftBanner.SetGameObjectActive(this.CastsLeft != null && !string.IsNullOrEmpty(this.CastsLeft.text));
                EmptyCardSlot.SetGameObjectActive(false);
                Name.SetGameObjectActive(true);
                NamePlate.SetGameObjectActive(true);
                this.SetGrayscale(false);

                if (NamePlateSlider != null)
                {
                    NamePlateSlider.SetIn();
                }
                if (NameTextSlider != null)
                {
                    NameTextSlider.SetIn();
                }
                break;
            // Shop presentation: faded, grayed and showing the cost, with level and deploy counts
            // hidden.
            case Mode.Buy:
                this.Plus.SetGameObjectActive(false);
                NamePlate.SetGameObjectActive(true);
                Name.SetGameObjectActive(true);
                this.FadeImage.SetGameObjectActive(true);
                CardLevelPanel.SetGameObjectActive(false);
                InDeckImage.SetGameObjectActive(false);
                InDeckText.SetGameObjectActive(false);
                FavoritedImage.SetGameObjectActive(false);
                this.Cost.SetGameObjectActive(true);
                ManaOrTypeBadge.SetGameObjectActive(_hasBadge);
                CastsLeft.SetGameObjectActive(false);
                CastsLeftBanner.SetGameObjectActive(false);
                this.SetGrayscale(true);
                EmptyCardSlot.SetGameObjectActive(false);
                break;
            // Shows only the socket and clears the card's id, instance and reference, so later
            // reads of CardId and CardData see no card even when Setup was given one.
            case Mode.SocketOnly:
                CheckImage.SetGameObjectActive(false);
                XImage.SetGameObjectActive(false);
                MultiSelling.SetGameObjectActive(false);
                FavoritedImage.SetGameObjectActive(false);
                InDeckImage.SetGameObjectActive(false);
                InDeckText.SetGameObjectActive(false);
                GodExclusiveBadge.SetGameObjectActive(false);
                CardLevelPanel.SetGameObjectActive(false);
                CardPanel.SetGameObjectActive(false);
                SocketLock.SetGameObjectActive(false);
                Socket.SetGameObjectActive(true);
                this.CardId = ProtoId.Null;
                this.Cost.SetGameObjectActive(false);
                this.Name.SetGameObjectActive(false);
                EmptyCardSlot.SetGameObjectActive(false);

                this.CardData = null;
                this.CardReference = RuntimeCardReference.Null;
                break;
            // Like SocketOnly, but shows the empty-slot graphic instead of the socket.
            case Mode.EmptySlot:
                CheckImage.SetGameObjectActive(false);
                XImage.SetGameObjectActive(false);
                MultiSelling.SetGameObjectActive(false);
                FavoritedImage.SetGameObjectActive(false);
                InDeckImage.SetGameObjectActive(false);
                InDeckText.SetGameObjectActive(false);
                GodExclusiveBadge.SetGameObjectActive(false);
                CardLevelPanel.SetGameObjectActive(false);
                CardPanel.SetGameObjectActive(false);
                SocketLock.SetGameObjectActive(false);
                Socket.SetGameObjectActive(false);
                this.CardId = ProtoId.Null;
                this.Cost.SetGameObjectActive(false);
                this.Name.SetGameObjectActive(false);
                EmptyCardSlot.SetGameObjectActive(true);

                this.CardData = null;
                this.CardReference = RuntimeCardReference.Null;
                break;
            // Without a card reference the slot is empty: only CardPanel shows, and it is grayed
            // with a lock tooltip while the player's level is below the shared-card unlock level.
            // With a reference the card gets the full presentation without shadow or lock.
            case Mode.ShareCard:
                
                if (CardReference.IsNull)
                {
                    this.CardPanel.SetGameObjectActive(true);
                    this.FlippinPanel.SetGameObjectActive(false);

                    bool locked = EVVONEX.Anvil.Anvil.BuilderSim.GetPlayerLevel() < RTSData.ProtoGlobals.LevelSharedCardUnlocksAt;

                    this.ShareLock.SetGameObjectActive(locked);
                    if (locked)
                    {
                        
                        ShareLock.AddTooltip(RTSData.LocString("sharing_locked"), RTSData.LocStringFormat("sharing_locked_msg", RTSData.ProtoGlobals.LevelSharedCardUnlocksAt));
                    }
                    else
                    {
                        ShareLock.DisableTooltip();
                    }

                    ShareUnlockRank.SetText(RTSData.ProtoGlobals.LevelSharedCardUnlocksAt.ToString());

                    
                    SetGrayscale(locked);
                }
                else
                {
                    this.ShareLock.SetGameObjectActive(false);
                    SetGrayscale(false);
                    this.Shadow.SetGameObjectActive(false);
                    this.InUsePanel.SetGameObjectActive(false);
                    RarityBadge.SetGameObjectActive(true);
                    FadeImage.SetGameObjectActive(false);
                    CardCategoryText.SetGameObjectActive(false);
                    SocketLock.SetGameObjectActive(false);
                    CardLevelPanel.SetGameObjectActive(true);
                    CardCountInfoObject.SetGameObjectActive(true);
                    XImage.SetGameObjectActive(false);
                    MultiSelling.SetGameObjectActive(false);
                    Plus.SetGameObjectActive(false);
                    ManaOrTypeBadge.SetGameObjectActive(_hasBadge);
                    this.Cost.SetGameObjectActive(!string.IsNullOrEmpty(this.Cost.text));
                    this.CastsLeft.SetGameObjectActive(!string.IsNullOrEmpty(this.CastsLeft.text));
                    CastsLeftBanner.SetGameObjectActive(!string.IsNullOrEmpty(this.CastsLeft.text));
                    Name.SetGameObjectActive(true);
                    NamePlate.SetGameObjectActive(true);
                    this.SetGrayscale(false);
                    
                    this.EmptyCardSlot.SetGameObjectActive(false);
                }
                
                break;
            // Compact view: level stars stay visible while name, nameplate, count info and rarity
            // are hidden.
            case Mode.LowInfo:
                CheckImage.SetGameObjectActive(false);
                XImage.SetGameObjectActive(false);
                MultiSelling.SetGameObjectActive(false);
                FavoritedImage.SetGameObjectActive(false);
                InDeckImage.SetGameObjectActive(false);
                InDeckText.SetGameObjectActive(false);
                GodExclusiveBadge.SetGameObjectActive(false);
                this.Name.SetGameObjectActive(false);
                CastsLeftBanner.SetGameObjectActive(false);
                NamePlate.SetGameObjectActive(false);

                CardLevelPanel.SetGameObjectActive(true);
                CardCountInfoObject.SetGameObjectActive(false);
                RarityBadge.SetGameObjectActive(false);

                this.EmptyCardSlot.SetGameObjectActive(false);
                break;
            // Switches from the rect mask to the battle mask and shows name and nameplate without
            // the level panel.
            case Mode.BattleReward:
                CheckImage.SetGameObjectActive(false);
                XImage.SetGameObjectActive(false);
                MultiSelling.SetGameObjectActive(false);
                FavoritedImage.SetGameObjectActive(false);
                InDeckImage.SetGameObjectActive(false);
                GodExclusiveBadge.SetGameObjectActive(false);
                
                BattleMaskImage.enabled = true;
                NonBattleMask.enabled = false;
                BattleMask.enabled = true;
                SetGrayscale(false);
                FadeImage.SetGameObjectActive(false);
                Name.SetGameObjectActive(true);
                NamePlate.SetGameObjectActive(true);
                CardLevelPanel.SetGameObjectActive(false);
                
                this.EmptyCardSlot.SetGameObjectActive(false);
                break;
            // Copies the art sprite into the battle mask image so the mask clips to the card art;
            // cost and level stay visible while name and nameplate are hidden.
            case Mode.Battle:
                CheckImage.SetGameObjectActive(false);
                XImage.SetGameObjectActive(false);
                MultiSelling.SetGameObjectActive(false);
                FavoritedImage.SetGameObjectActive(false);
                InDeckImage.SetGameObjectActive(false);
                InDeckText.SetGameObjectActive(false);
                GodExclusiveBadge.SetGameObjectActive(false);
                CardLevelPanel.SetGameObjectActive(true);
                CardCountInfoObject.SetGameObjectActive(false);
                BattleMaskImage.sprite = ItemImage.sprite;
                BattleMaskImage.enabled = true;
                NonBattleMask.enabled = false;
                BattleMask.enabled = true;
                Name.SetGameObjectActive(false);
                Cost.SetGameObjectActive(true);
                NamePlate.SetGameObjectActive(false);
                this.EmptyCardSlot.SetGameObjectActive(false);
                break;
                
        }

        
    }
}
