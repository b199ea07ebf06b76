/*
 * Shows one card in a full-screen inspection dialog. Setup receives a SetupState, fills in a
 * missing proto, and calls ToggleGameObjects to choose the card or temple panel set. It then
 * routes to SetupStatsTemple for temple cards and to SetupStats for all others. The same
 * SetupState object stays in _setupState, and later steps change it in place: paging (FetchCard),
 * upgrading (ClickUpgrade) and focus refreshes. When FilteredCards holds at least two protos,
 * arrows and swipes page through them with a two-stage LeanTween slide that calls Setup again
 * halfway through. The upgrade button builds a FuseCardCommand whose costs SetupCostPrefab
 * displays. ClickUpgrade evaluates that command and ends in a celebration, a gem dialog or a
 * message box.
 */
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.UX.RTS;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using EVVONEX;
using EVVONEX.Anvil;
using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.Core.Localization;

/// <summary>
/// Inspector-assigned references serve two layouts, a regular card layout and a temple/god layout;
/// ToggleGameObjects decides which set is visible before either stat builder runs.
/// </summary>
public class InspectCardDialog : DialogBase
{
    /// <summary>
    /// Side the incoming card enters from. FetchCard picks FromRight for positive steps and
    /// FromLeft otherwise, and AnimateSlide sends the outgoing card toward the opposite side.
    /// </summary>
    public enum SlideDirection { FromLeft = 0, FromRight = 1 };
    public Image BG;
    public BFFader BGFader;
    /// <summary>
    /// Input to Setup. Setup fills a null CardProto from CardInstance first and otherwise from
    /// CardReference, so at least one of the three must be provided.
    /// </summary>
    public class SetupState
	{
        public RTSCardInstanceData CardInstance;
        public ProtoCard CardProto;
        /// allows inspecting protos that are not located in the inventory
        public bool InspectProtoOnly;
        /// <summary>
        /// SetupStats overwrites this with CardInstance.CardReference when refresh is true, and
        /// FetchCard reassigns it. The non-temple stat code reads its ProtoSpell and ProtoUnit on
        /// every path.
        /// </summary>
        public RuntimeCardReference CardReference { get; set; }
        public GameObject SourceObj;
        public Camera SourceCamera;
        /// <summary>
        /// Zero means no building position. A non-zero value is matched against emulated defender
        /// positions to add element buff skills, and it is passed on to the unit stat setup.
        /// </summary>
        public FVector2 BuildingPos = FVector2.Zero;
        /// <summary>
        /// Selects the upgrade variant of SetupStats: cost widgets, a from/to stat comparison and
        /// ungreyed images instead of greyscale.
        /// </summary>
        public bool Upgrading = false;
        /// <summary>
        /// Star level the comparison starts from. Stats and skills compare StarsFrom with StarsFrom
        /// + 1, and ClickUpgrade overwrites it with the instance's stars after a successful fuse.
        /// </summary>
        public int StarsFrom = 0;
        /// <summary>
        /// InitializePaging looks up the shown proto's index in this list, and FetchCard wraps
        /// around at both ends.
        /// </summary>
        public List<ProtoCard> FilteredCards = null; // if filling this, CardInstance and/or CardReference should be one of these objs
        public Action CloseCallback = null;
        public bool IsNew = false;
	}

    private enum ViewType { Card, Temple }

    /// <summary>
    /// Holds the very object passed to Setup, so every mutation made by paging and upgrading is
    /// also visible to whoever built it.
    /// </summary>
    private InspectCardDialog.SetupState _setupState;
    /// <summary>
    /// Together with _resolution_4_3, this guards a one-time computation. The enlarged reference
    /// resolution is derived once from the scaler's first value times 1.5, so repeated Setup calls
    /// reapply the same value instead of compounding it. For example, 1920x1080 becomes 2880x1620
    /// on every call.
    /// </summary>
    private bool _resolutionSetup = false;
    private Vector2 _resolution_4_3 = new Vector2(1440, 960);

    [Header("CardInfo")]
    public PlayableCard SelectedCard;
    public Transform CardTagContainer;
    public GameObject CardTag;
    public TextMeshProUGUI CardDescription;
    public GameObject UnitStatsContainerGO;
    public Transform StatsContainer;
    public GameObject StatsObject;
    public GameObject SkillsPanel;
    public GameObject SkillSlider;
    public GameObject BottomPanelCard;
    public GameObject DescriptionPanel;
    public GameObject DescriptionLabel;
    public GameObject ManaCost;
    public GameObject ResourceObject;
    public Slider ResourceSlider;
    public Image ResourceImage;
    public TextMeshProUGUI ResourceValue;

    [Header("GodInfo")]
    public GodPowerCard GodPower;
    public TextMeshProUGUI GodPowerLabel;
    public Transform GodPowerStatsContainer;
    public GameObject GodPowerStatsObject;
    public GameObject GodStatsScroller;
    public GameObject BottomPanelGod;
    public GameObject GodBottomButtons;
    public GameObject GodSkillsPanel;
    public GameObject GodStatsObject;
    public Transform GodStatsContainer;
    public UnitInfoStatObject HealthStatObject;
    public GameObject GodSkillSlider;
    public GameObject GodDescriptionPanel;
    public GameObject GodDescriptionLabel;
    public TextMeshProUGUI GodCardDescription;

    [Header("BigInfo")]
    public Image FavoriteButtonImage;
    public Sprite FilledHeart;
    public Sprite EmptyHeart;
    public PlayableCard Card;
    public RectTransform CardRect;
    public RectTransform ScreenRect;
    public TextMeshProUGUI Name;
    public TextMeshProUGUI BigDescription;
    public GameObject RarityElement;
    public TextMeshProUGUI Rarity;
    public TextMeshProUGUI Tags;
    public Transform DamageTypesPanel;
    public GameObject DamageTypePrefab;
    public GameObject RemoveFromTownButton;
    public GameObject CardPanel;
    public GameObject GodPanel;


    [Header("Pagination")]
    public GameObject LeftArrow;
	public GameObject RightArrow;
	/// <summary>
	/// Index of the shown proto in FilteredCards. List.IndexOf gives -1 when the proto is absent,
	/// and a step of +1 from there then lands on index 0.
	/// </summary>
	int CurrentPosition = 0;
    public SwipePageHandler SwipeHandler;
    public GameObject SlidingCard;
    public GameObject CardCenter;
    public GameObject OffScreenLeft;
    public GameObject OffScreenRight;
    /// <summary>
    /// Ids of the tweens started by the latest AnimateSlide; the list is replaced each time a slide
    /// begins.
    /// </summary>
    List<int> _mergeTweens;
    /// <summary>
    /// Translate moves relative to the current position, and every paged Setup calls
    /// InitializePaging again. This flag limits the off-screen anchor shift to the first call.
    /// </summary>
    bool _paginationInit = false;

    [Header("Upgrading")]
    public List<UpgradeButtonSetup> UpgradeStats;
    /// <summary>
    /// The single UpgradeButtonSetup left visible by SetupCostPrefab, chosen from the number of
    /// displayed costs.
    /// </summary>
    private UpgradeButtonSetup _activeUpgradeSetup;
    public BFResourceButton UpgradeButton;
    public TextMeshProUGUI UpgradeHelpText;
    public TextMeshProUGUI UpgradeText;
    public TextMeshProUGUI ResourceAmount;
    public Image ResourceIcon;
    public GameObject BaseResourceCostGO;

    public List<UpgradeButtonSetup> GodUpgradeStats;
    public BFResourceButton GodUpgradeButton;
    public TextMeshProUGUI GodUpgradeHelpText;
    public TextMeshProUGUI GodUpgradeText;
    public TextMeshProUGUI GodResourceAmount;
    public Image GodResourceIcon;
    public GameObject GodBaseResourceCostGO;

    public GameObject CardGlow;
    /// <summary>
    /// SetupUpgradeUI builds this command to read costs, and ClickUpgrade reuses it; ClickUpgrade
    /// creates one only if none exists yet.
    /// </summary>
    private FuseCardCommand UpgradeCmd;

    [Header("Locking/Blocking")]
    public Material Greyscale;
    public Image[] GreyWhenLocked;
    public Image[] GreyNoUpgrade;
    public Color OriginalButtonColor;
    public Color GreyColor;
    public GameObject UpgradeGlowBG;
    public GameObject GodUpgradeGlowBG;
    public Image LockIcon;

    /// <summary>
    /// Copied from SetupState on every Setup, including paged ones, and invoked by Cleanup.
    /// </summary>
    [Header("Callback")]
    private Action CloseCallback;

    /// <summary>
    /// Order matters here. The canvas scaler is adjusted first, CardProto is resolved before
    /// anything reads IsTemple, and paging is initialised before the stat builders run. base.Setup
    /// is called last, after all content is filled. AnimateSlide also calls this method with the
    /// mutated state while the card is off screen.
    /// </summary>
    public override void Setup(object state, Action callback = null)
    {
        // state must be an InspectCardDialog.SetupState. The as-cast yields null for anything
        // else, and the member reads that follow depend on it.
        _setupState = state as SetupState;

		AspectRatioAdjust();

        if(_setupState.CardProto == null)
		{
            // When both an instance and a reference exist, the instance's proto wins.
            _setupState.CardProto = _setupState.CardInstance != null ? _setupState.CardInstance.Proto : _setupState.CardReference.CardProto;
		}

        RemoveFromTownButton.SetActive(false);
        CloseCallback = _setupState.CloseCallback;
       
        InitializePaging();
        if(_setupState.CardProto.IsTemple)
        {
            ToggleGameObjects(ViewType.Temple);
            SetupStatsTemple();
        }
        else
        {
            ToggleGameObjects(ViewType.Card);
            SetupStats(refresh: true, IsNew: _setupState.IsNew);
        }

        // While QuestManager.IsFTUEComplete is false, both arrows are hidden whatever
        // FilteredCards holds.
        if (!EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.IsFTUEComplete)
        {
            LeftArrow.gameObject.SetActive(false);
            RightArrow.gameObject.SetActive(false);
        }

        // Gift cards get no rarity line.
        if (_setupState.CardProto.IsGift)
        {
            RarityElement.SetGameObjectActive(false);
        }

        base.Setup(state, callback);
    }

    /// <summary>
    /// Runs the close callback captured during the last Setup, if any.
    /// </summary>
    public override void Cleanup()
    {
        if (CloseCallback != null)
        {
            CloseCallback();
        }
    }

    /// <summary>
    /// With no list, or fewer than two filtered cards, both arrows are hidden and no swipe
    /// callbacks are bound. Otherwise the method records the current index and binds the swipes,
    /// with the handler's first action paging right and the second paging left. On first use it
    /// also pushes the two anchors out from centre.
    /// </summary>
    private void InitializePaging()
	{
        if (_setupState.FilteredCards == null || _setupState.FilteredCards.Count < 2)
		{
            LeftArrow.SetGameObjectActive(false);
            RightArrow.SetGameObjectActive(false);
            return;
		}

        // The instance's proto takes precedence, matching the order FetchCard and Setup use to
        // resolve CardProto.
        ProtoCard cardProto = _setupState.CardInstance != null ? _setupState.CardInstance.Proto : _setupState.CardProto;
        CurrentPosition = _setupState.FilteredCards.IndexOf(cardProto);

        if (SwipeHandler != null)
        {
            SwipeHandler.Setup(() => { this.PageRight(); }, () => { this.PageLeft(); });
        }

        if(!_paginationInit)
		{
            // Each anchor shifts by half the screen width plus half the card width, so a card
            // centred there sits just outside the screen. Example: a screen 1080 wide and a card
            // 400 wide give 540 + 200 = 740. Screen.width / 2 is integer division, so a width of
            // 1081 gives 540.
            OffScreenRight.transform.Translate(new Vector3((Screen.width / 2) + (SlidingCard.transform as RectTransform).rect.width / 2, 0, 0));
            OffScreenLeft.transform.Translate(new Vector3(-(Screen.width / 2) - (SlidingCard.transform as RectTransform).rect.width / 2, 0, 0));

            _paginationInit = true;
		}

	}

    /// <summary>
    /// Enlarges the CanvasScaler reference resolution by 1.5 only for width/height ratios strictly
    /// between 1.1 and 1.5. A 4:3 screen (1.33) qualifies, while 16:9 (1.78) leaves the scaler as
    /// it is.
    /// </summary>
    private void AspectRatioAdjust()
    {
        float ratio = (float)Screen.width / (float)Screen.height;
        if (ratio > 1.1 && ratio < 1.5) //3:2 or less
        {
            var scaler = this.GetComponent<CanvasScaler>();
            if (scaler != null)
            {
                if (!_resolutionSetup)
                {
                    // Computed from the scaler's current value only the first time, so an already
                    // enlarged value is never scaled again.
                    _resolution_4_3 = new Vector2(scaler.referenceResolution.x * 1.5f, scaler.referenceResolution.y * 1.5f);
                    _resolutionSetup = true;
                }

                scaler.referenceResolution = _resolution_4_3;
            }
        }
    }

    /// <summary>
    /// Applies the greyscale material to the locked-state images, but only when one is assigned;
    /// otherwise their materials stay as they are.
    /// </summary>
    private void SetupLocked()
    {
        if (Greyscale != null)
        {
            foreach (var image in GreyWhenLocked)
            {
                image.material = Greyscale;
            }
        }
    }

    /// <summary>
    /// Clears the material on the same images unconditionally, undoing SetupLocked.
    /// </summary>
    private void SetupUnlocked()
    {
        foreach (var image in GreyWhenLocked)
        {
            image.material = null;
        }
    }


    /// <summary>
    /// Disables the given upgrade button, tints it GreyColor, and hides its cost group, its glow
    /// background and the shared card glow.
    /// </summary>
    private void BlockUpgradeUI(BFResourceButton button, GameObject baseCostGO, GameObject glowBG)
    {
        button.interactable = false;
        var img = button.GetComponent<Image>();
        if (img != null)
        {
            img.color = GreyColor;
        }

        glowBG.SetGameObjectActive(false);
        baseCostGO.SetGameObjectActive(false);
        CardGlow.SetGameObjectActive(false);
    }

    /// <summary>
    /// Decides the upgrade button state in order. Maxed stars block it. A non-temple card short of
    /// tokens is blocked with the missing count. Otherwise a help text may explain a temple or
    /// storage limit, but the button is enabled, costs are shown and the glows turn on. Both help
    /// texts are cleared first because the card and temple layouts share this method.
    /// </summary>
    private void SetupUpgradeUI(BFResourceButton button, TextMeshProUGUI upgradeText, GameObject baseCostGO, GameObject glowBG, List<UpgradeButtonSetup> upgradeStats)
    {
        UpgradeHelpText.SetText(string.Empty);
        GodUpgradeHelpText.SetText(string.Empty);

        UpgradeHelpText.SetGameObjectActive(false);
        GodUpgradeHelpText.SetGameObjectActive(false);

        if (Card.CardData.IsMaxStars())
		{
            BlockUpgradeUI(button, baseCostGO, glowBG);

            upgradeText.SetText(EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("maxed_on_upgrade"));
            return;
        }

        // Temples skip the token check entirely.
        if (!Card.CardData.IsTemple && Card.CardData.TokenCount < Card.CardData.Proto.GetTokensForLevel(Card.CardData.Stars))
		{
            BlockUpgradeUI(button, baseCostGO, glowBG);

            // Example: 10 tokens needed at the current stars and 7 owned gives diff 3 and the
            // plural message with 3; with 9 owned, diff is 1 and the singular text is used.
            int diff = Card.CardData.Proto.GetTokensForLevel(Card.CardData.Stars) - Card.CardData.TokenCount;
            if (diff == 1)
            {
                upgradeText.SetText(EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("not_enough_tokens_singular"));
            }
            else
            {
                upgradeText.SetText(EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocStringFormat("not_enough_tokens_plural", diff));
            }

            return;
        }

        // The associated proto supplies the temple level requirement and the upgrade resource
        // costs read below.
        var assocObj = Card.CardData.GetAssociatedProto() as IProtoAssociatedWithCard;
        // A temple level that is too low only produces a help text. Execution continues, so the
        // button still ends up enabled.
        if (!Card.CardData.IsTemple && assocObj.TempleLevelToUpgrade > EVVONEX.Anvil.Anvil.BuilderSim.GetTempleLevel())
        {
            UpgradeHelpText.SetGameObjectActive(true);
            UpgradeHelpText.SetText(EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocStringFormat("temple_too_low_upgrade", assocObj.TempleLevelToUpgrade));
        }
        else if (Card.CardData.IsTemple)
        {
            // The storage hint appears only when some cost exceeds its resource cap and some cost
            // also exceeds the amount held. The two checks need not concern the same resource.
            if (assocObj.UpgradeResource1Cost > Anvil.BuilderSim.GetResourceCap(assocObj.UpgradeResource1.ResourceType) ||
                assocObj.UpgradeResource2Cost > Anvil.BuilderSim.GetResourceCap(assocObj.UpgradeResource2.ResourceType))
            {
                if (assocObj.UpgradeResource1Cost > Anvil.BuilderSim.GetResourceAmount(assocObj.UpgradeResource1.ResourceType) ||
                    assocObj.UpgradeResource2Cost > Anvil.BuilderSim.GetResourceAmount(assocObj.UpgradeResource2.ResourceType))
                {
                    int goldLevel;
                    int woodLevel;

                    // Both levels come from walking the storage cards' upgrade chains and feed the
                    // two format arguments.
                    GetRequiredStorageLevels(out goldLevel, out woodLevel);
                    GodUpgradeHelpText.SetGameObjectActive(true);
                    GodUpgradeHelpText.SetText(EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocStringFormat("storage_too_low_upgrade", goldLevel, woodLevel));
                }
            }
        }
        

        upgradeText.SetText(EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("card_upgrade_label"));

        if(Card.CardData != null)
		{
            // Rebuilt on every refresh so the displayed costs follow the current card id.
            UpgradeCmd = new FuseCardCommand(Card.CardData.CardId);
            var builderResourceCosts = UpgradeCmd.GetCosts(Anvil.BuilderSim);
            if(builderResourceCosts != null && builderResourceCosts.Length > 0)
			{
                var builderResourceCostsList = builderResourceCosts.ToList();
                if (builderResourceCostsList != null)
                {
                    // Glory and zero-amount entries are not displayed. The number left picks the
                    // widget slot, and their order maps to that widget's amount and icon arrays.
                    builderResourceCostsList.RemoveAll(BR => (BR.Resource == RTSResource.glory || BR.Amount == 0));
                    SetupCostPrefab(builderResourceCostsList, upgradeStats);
                }
                    
            }
		}

        // Reached whenever neither block branch returned, even after a warning help text.
        button.interactable = true;
        var bimg = button.GetComponent<Image>();
        if (bimg != null)
        {
            bimg.color = OriginalButtonColor;
        }

        glowBG.SetGameObjectActive(true);
        CardGlow.SetGameObjectActive(true);
    }

    /// <summary>
    /// Leaves visible only the widget whose index equals costs.Count - 1: one cost uses slot 0 and
    /// two costs use slot 1. It then writes each cost's amount and icon by position and colours the
    /// amount red or white. With an empty list lastIndex is -1, every widget is hidden and
    /// _activeUpgradeSetup keeps whatever it held before.
    /// </summary>
    private void SetupCostPrefab(List<BuilderResourceCost> costs, List<UpgradeButtonSetup> upgradeStats)
    {
        /// Deactivate all prefabs except last
        var lastIndex = costs.Count - 1;
        for(var i = 0; i < upgradeStats.Count; i++)
		{
            if(i == lastIndex)
			{
                upgradeStats[i].SetGameObjectActive(true);
                _activeUpgradeSetup = upgradeStats[i];
                continue;
			}

            upgradeStats[i].SetGameObjectActive(false);
        }

        var upgradeSetup = _activeUpgradeSetup;
        upgradeSetup.ResourceCostGO.SetGameObjectActive(true);

        upgradeSetup.UpgradeText.SetText(EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("card_upgrade_label"));

        for (var i = 0; i < costs.Count; i++)
        {
            // ResourceAmount and ResourceIcon are indexed by cost position, so the active widget
            // needs at least costs.Count entries in each.
            upgradeSetup.ResourceAmount[i].SetText(costs[i].Amount.ToString());
            upgradeSetup.ResourceIcon[i].sprite = UIManager.GetSpriteForResource(costs[i].Resource);

            var resourceAmount = Anvil.BuilderSim.GetResourceAmount(costs[i].Resource);
            // Example: a cost of 500 against 300 held turns that amount red; 300 against 500 held
            // turns it white.
            if (costs[i].Amount > resourceAmount)
            {
                upgradeSetup.ResourceAmount[i].SetColor(Color.red);
                continue;
            }
            else
            {
                upgradeSetup.ResourceAmount[i].SetColor(Color.white);
            }
        }
    }

    /// <summary>
    /// Builds the temple layout. Both card views go to BattleReward mode, the name and god
    /// description are set, and the god power card is shown unless a battle sim exists. The current
    /// god's visible abilities follow, sorted by required temple level. Then comes the upgrade UI,
    /// and finally the health and temple stats, either as a star comparison or at a single level.
    /// </summary>
    private void SetupStatsTemple()
    {
        var cardSetup = new PlayableCard.SetupState()
        {
            CardInstanceData = _setupState.CardInstance,
            CardReference = _setupState.CardReference,
            Mode = PlayableCard.Mode.BattleReward
        };
        Card.Setup(cardSetup);
        SelectedCard.Setup(cardSetup);

        // As in InitializePaging, an instance's proto wins over CardProto.
        var protoCard = _setupState.CardInstance != null ? _setupState.CardInstance.Proto : _setupState.CardProto;
        var cardUX = protoCard.UxId.Proto as ProtoCardUX;

        Name.SetText(cardUX?.FriendlyName);
        GodCardDescription.SetText(cardUX.FriendlyDesc);

        var currentGod = EVVONEX.Anvil.Anvil.BuilderSim.GetCurrentGod();
        // A non-null BattleSim counts as an active duel; the god power widgets are hidden and
        // their upgrade stats skipped.
        var activeDuel = EVVONEX.Anvil.Anvil.BattleSim != null;
        // BattleDeck[0] is looked up for the god power card before the duel check, but it is only
        // used on paths where no duel is active.
        var godPowerCardInstance = EVVONEX.Anvil.Anvil.BuilderSim.CardManager.GetInstance(EVVONEX.Anvil.Anvil.BuilderSim.Army.BattleDeck[0]);
        if (activeDuel)
        {
            GodPower.gameObject.SetActive(false);
            GodPowerLabel.gameObject.SetActive(false);
            BottomPanelGod.SetActive(false);
        }
        else
        {
            GodPower.Setup(godPowerCardInstance);
            GodPowerLabel.SetText(godPowerCardInstance.ProtoUX.FriendlyName);
        }

        // Offense abilities are concatenated before defense ones and abilities whose UX is Hidden
        // are dropped. OrderBy is a stable sort, so abilities with equal required temple levels
        // keep offense-before-defense order.
        var abilProto = currentGod.OffenseAbilities.Concat(currentGod.DefenseAbilities)
                                                   .Where(a => !(a.Proto as ProtoAbility).UxId.Proto.As<ProtoAbilityUx>().Hidden)
                                                   .OrderBy(a => (a.Proto as ProtoAbility).RequiredTempleLevel)
                                                   .ToList();

        // One SkillXPSlider per ability, set up against the current god, with its level label
        // hidden and a tooltip taken from the ability UX.
        UIHelpers.SetupContainer<SkillXPSlider, ProtoId>(GodSkillSlider, GodSkillsPanel, abilProto, (skillSlider, protoId) =>
        {
            var abil = protoId.Proto as ProtoAbility;
            skillSlider.Setup(abil, currentGod);
            skillSlider.Level.SetGameObjectActive(false);

            var friendlyInfo = abil.UxId.Proto as ProtoAbilityUx;
            skillSlider.AddTooltip(friendlyInfo.FriendlyName, friendlyInfo.FriendlyDescription);
        });


        GodUpgradeButton.SetGameObjectActive(true);
        // Without card data, the upgrade widgets of both layouts and the card glow are hidden and
        // the locked images greyed.
        if (Card != null && Card.CardData != null)
        {
            SetupUpgradeUI(GodUpgradeButton, GodUpgradeText, GodBaseResourceCostGO, GodUpgradeGlowBG, GodUpgradeStats);
        }
        else
        {
            UpgradeButton.SetGameObjectActive(false);
            UpgradeHelpText.SetGameObjectActive(false);

            GodUpgradeButton.SetGameObjectActive(false);
            GodUpgradeHelpText.SetGameObjectActive(false);

            CardGlow.SetGameObjectActive(false);


            SetupLocked();
        }

        // A temple instance at zero stars counts as locked and gets no upgrade button. Below max
        // stars, stats compare StarsFrom with StarsFrom + 1. At max stars or without an instance,
        // single-level stats come from CardReference.
        if (_setupState.CardInstance != null && _setupState.CardInstance.Stars == 0)
        {
            GodUpgradeButton.SetGameObjectActive(false);
            SetupLocked();
        }
        else if (_setupState.CardInstance != null && _setupState.CardProto.MaxStars > _setupState.CardInstance.Stars)
        {
            // Example: StarsFrom 2 builds references at 2 and 3 stars for the same card id.
            var cardReferenceFrom = new RuntimeCardReference(_setupState.CardReference.Id, _setupState.StarsFrom);
            var cardReferenceTo = new RuntimeCardReference(_setupState.CardReference.Id, _setupState.StarsFrom + 1);

            /// god card
            var healthStats = UIHelpers.GetUnitCardReferenceStats(cardReferenceFrom, cardReferenceTo, FVector2.Zero);
            // The first stat row from the unit stat helper feeds the dedicated health widget; the
            // remaining temple stats go into the container below.
            UIHelpers.OnShowUnitInfoStatObject(HealthStatObject, healthStats[0]);
            HealthStatObject.SetGameObjectActive(true);
            UIHelpers.SetupContainer<UnitInfoStatObject, UIHelpers.StatData>(GodStatsObject, GodStatsContainer.gameObject, UIHelpers.GetTempleStats(cardReferenceFrom, cardReferenceTo),
               (statObject, statData) => { UIHelpers.OnShowUnitInfoStatObject(statObject, statData); });

            /// god power card
            if (!activeDuel)
            {
                // The god power card is compared across the same star step as the temple itself.
                var godPowerCardReferenceFrom = new RuntimeCardReference(godPowerCardInstance.CardReference.Id, _setupState.StarsFrom);
                var godPowerCardReferenceTo = new RuntimeCardReference(godPowerCardInstance.CardReference.Id, _setupState.StarsFrom + 1);

                UIHelpers.SetupStatsForSpellCardUpgrade(godPowerCardReferenceFrom, GodPowerStatsContainer, GodPowerStatsObject, godPowerCardReferenceTo);
                GodStatsContainer.gameObject.SetActive(true);
            }
        }
        else
		{
            // RuntimeCardReference.Null as the second reference asks for plain stats with no
            // comparison.
            var healthStats = UIHelpers.GetUnitCardReferenceStats(_setupState.CardReference, RuntimeCardReference.Null, FVector2.Zero);
            UIHelpers.OnShowUnitInfoStatObject(HealthStatObject, healthStats[0]);
            HealthStatObject.SetGameObjectActive(true);
            UIHelpers.SetupContainer<UnitInfoStatObject, UIHelpers.StatData>(GodStatsObject, GodStatsContainer.gameObject, UIHelpers.GetTempleStats(_setupState.CardReference, RuntimeCardReference.Null),
               (statObject, statData) => { UIHelpers.OnShowUnitInfoStatObject(statObject, statData); });

            /// god power card
            if (!activeDuel)
            {
                UIHelpers.SetupStatsForSpellCardUpgrade(godPowerCardInstance.CardReference, GodPowerStatsContainer, GodPowerStatsObject, RuntimeCardReference.Null);
            }
            else
                GodPowerStatsObject.SetGameObjectActive(false);
        }


        /// rarity
        Rarity.SetText(EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocStringFormat("{0} Card", "Temple"));

        // The big card's count, name text and name plate are hidden because the dialog shows the
        // name in its own label.
        Card.CardCountInfoObject.SetGameObjectActive(false);
        Card.Name.SetGameObjectActive(false);
        Card.NamePlate.SetGameObjectActive(false);
    }

    /// <summary>
    /// Builds the regular card layout. refresh re-syncs CardReference from the instance, which
    /// ClickFavorite skips. It feeds both card views, the texts and tags, the upgrade or plain
    /// stats, the storage slider, the favourite and lock icons, the skill sliders and the rarity.
    /// </summary>
    private void SetupStats(bool refresh = false, bool IsNew = false)
    {
        if (refresh && _setupState.CardInstance != null)
        {
            _setupState.CardReference = _setupState.CardInstance.CardReference;
        }

        var cardSetup = new PlayableCard.SetupState();

        // Chooses the data source by priority: an owned instance (Normal mode, with the New flag),
        // a non-null reference without an instance, or the bare proto in LowInfo mode.
        if (_setupState.CardInstance != null)
        {
            cardSetup.CardInstanceData = _setupState.CardInstance;
            cardSetup.Mode = PlayableCard.Mode.Normal;
            cardSetup.IsNew = IsNew;
        }
        else if (_setupState.CardReference.IsNotNull)
        {
            cardSetup.CardReference = _setupState.CardReference;
        }
        else
        {
            cardSetup.ProtoCard = _setupState.CardProto;
            cardSetup.Mode = PlayableCard.Mode.LowInfo;
        }

        Card.Setup(cardSetup);
        SelectedCard.Setup(cardSetup);

        // The UX comes from the instance's proto when one is owned, and from CardProto.ProtoUx
        // otherwise.
        var cardUX = (_setupState.CardInstance != null ? _setupState.CardInstance.Proto.UxId.Proto : _setupState.CardProto.ProtoUx) as ProtoCardUX;
        Name.SetText(cardUX?.FriendlyName);
        BigDescription.SetText(cardUX.FriendlyDesc);
        CardDescription.SetText(cardUX.FriendlyDesc);

        // Each tag entry re-activates its parent object, shows the tag name and adds a tooltip
        // with the tag description.
        UIHelpers.SetupContainer<TextMeshProUGUI, ProtoId>(CardTag, CardTagContainer.gameObject, cardUX.CardTags, (text, id) =>
        {
            text.transform.parent.SetGameObjectActive(true);
            var tagUX = id.Proto as ProtoTagUX;

            text.SetText(tagUX.FriendlyName);
            text.AddTooltip(tagUX.FriendlyName, tagUX.FriendlyDesc);
        });

        // The tag container is hidden when the list is empty or its first id is null.
        CardTagContainer.gameObject.SetActive(cardUX.CardTags.Count > 0 && !cardUX.CardTags[0].IsNull);

        // The upgrade path needs both the Upgrading flag and card data on the big card; otherwise
        // the plain stats path runs and the images are greyed.
        if(_setupState.Upgrading && Card.CardData != null)
		{
            UpgradeButton.SetGameObjectActive(true);
            SetupUpgradeUI(UpgradeButton, UpgradeText, BaseResourceCostGO, UpgradeGlowBG, UpgradeStats);

            // Example: StarsFrom 2 compares 2-star stats with 3-star stats for the same id.
            var cardReferenceFrom = new RuntimeCardReference(_setupState.CardReference.Id, _setupState.StarsFrom);
            var cardReferenceTo = new RuntimeCardReference(_setupState.CardReference.Id, _setupState.StarsFrom + 1);
            // Spell references get spell stats, unit references get unit stats with damage types
            // and building position, and anything else hides the stats block.
            if (_setupState.CardReference.ProtoSpell != null)
            {
                UIHelpers.SetupStatsForSpellCardUpgrade(cardReferenceFrom, StatsContainer, StatsObject, cardReferenceTo, null, false, 0, 0, false);
                UnitStatsContainerGO.gameObject.SetActive(true);
            }
            else if (_setupState.CardReference.ProtoUnit != null)
            {
                UIHelpers.SetupStatsForCardUpgrade(cardReferenceFrom, StatsContainer, StatsObject, cardReferenceTo, _setupState.BuildingPos,
                    null, false, 0, 0, true, DamageTypesPanel, DamageTypePrefab, false);
                UnitStatsContainerGO.gameObject.SetActive(true);
            }
            else
            {
                UnitStatsContainerGO.gameObject.SetActive(false);
            }
            SetupUnlocked();
        }
        else
		{
            // In the plain path, stats are shown for CardReference alone with no upgrade target.
            UpgradeButton.SetGameObjectActive(false);
            UpgradeHelpText.SetGameObjectActive(false);

            if (_setupState.CardReference.ProtoSpell != null)
            {
                UIHelpers.SetupStatsForSpellCardUpgrade(_setupState.CardReference, StatsContainer, StatsObject);
                UnitStatsContainerGO.gameObject.SetActive(true);
            }
            else if (_setupState.CardReference.ProtoUnit != null)
            {
                UIHelpers.SetupStatsForCardUpgrade(_setupState.CardReference, StatsContainer, StatsObject, RuntimeCardReference.Null, _setupState.BuildingPos,
                    null, false, 0, 0, true, DamageTypesPanel, DamageTypePrefab, true);
                UnitStatsContainerGO.gameObject.SetActive(true);
            }
            else
            {
                UnitStatsContainerGO.gameObject.SetActive(false);
            }

            CardGlow.SetGameObjectActive(false);

            SetupLocked();
        }

        //environment builder card 
        if(Card.CardProto.IsGoldStorage || Card.CardProto.IsWoodStorage)
		{
            // The storage fill bar appears only for owned gold or wood storage cards. An unowned
            // storage card leaves ResourceObject in its previous state, while non-storage cards
            // always hide it.
            if (_setupState.CardInstance != null)
            {
                ResourceObject.SetGameObjectActive(true);
                SetupResourceSlider(Card.CardProto);
            }
                
        }
        else
		{
            ResourceObject.SetGameObjectActive(false);
        }

        Card.Name.SetGameObjectActive(false);
        Card.NamePlate.SetGameObjectActive(false);

        var cardData = SelectedCard.CardData;
        // The heart shows only for owned non-consumable cards. The lock icon shows only when
        // nothing is owned and the heart is hidden. The heart's sprite reflects SelectedCard's
        // favourite flag.
        FavoriteButtonImage.gameObject.SetActive(cardSetup.CardInstanceData != null && !_setupState.CardProto.IsConsumable);
        LockIcon.gameObject.SetActive(cardSetup.CardInstanceData == null && !FavoriteButtonImage.gameObject.activeSelf);
        FavoriteButtonImage.sprite = cardData != null && cardData.Favorited ? FilledHeart : EmptyHeart;

        // This list gathers the proto's skills for display; entries are removed and added below
        // before the sliders are built.
        List<ProtoId> skills = _setupState.CardProto.Skills.CopyOrNew();
        // Iterating from the end keeps RemoveAt from shifting entries that are not yet visited.
        for (int i = skills.Count - 1; i >= 0; i--)
        {
            if (skills[i].Proto.As<ProtoSkill>().IsNotShown)
            {
                skills.RemoveAt(i);
            }
        }
               
        // Add unit buff icon
        if (_setupState.BuildingPos != FVector2.Zero)
        {
            // Finds the emulated defender standing at BuildingPos and stops at the first match,
            // whether or not a buff skill is added.
            foreach (var existingUnit in Anvil.UxManager.EmulatedBattleSim.DefenderUnits)
            {
                if (existingUnit.Position == _setupState.BuildingPos)
                {
                    var unit = existingUnit;
                    // Only a unit with a modified ApplyElementChance gets an extra buff skill,
                    // picked by the first matching tag in the order fire, freeze, lightning.
                    if (unit.StatModifiers.IsModified(unit, UnitStatType.ApplyElementChance))
                    {
                        if (unit.ProtoUnit.Tags[ProtoUnitTag.Fire])
                        {
                            ProtoSkill protoSkillOnFire = RTSData.LoadedData.GetProtoObject<ProtoSkill>("buffed_fire", false);
                            skills.Add(protoSkillOnFire.Id);
                        }
                        else if (unit.ProtoUnit.Tags[ProtoUnitTag.Freeze])
                        {
                            ProtoSkill protoSkillOnIce = RTSData.LoadedData.GetProtoObject<ProtoSkill>("buffed_ice", false);
                            skills.Add(protoSkillOnIce.Id);
                        }
                        else if (unit.ProtoUnit.Tags[ProtoUnitTag.Lightning])
                        {
                            ProtoSkill protoSkillOnLightning = RTSData.LoadedData.GetProtoObject<ProtoSkill>("buffed_lightning", false);
                            skills.Add(protoSkillOnLightning.Id);
                        }
                    }
                    break;
                }
            }
        }
        // The whole skills section is hidden when no skills remain after filtering.
        SkillsPanel.transform.parent.SetGameObjectActive(skills.Count > 0);

        UIHelpers.SetupContainer<SkillXPSlider, ProtoId>(SkillSlider, SkillsPanel, skills, (skillSlider, protoId) =>
        {
            var skill = protoId.Proto as ProtoSkill;
            // Example: StarsFrom 2 reads the skill levels at 2 and 3 stars. If the 3-star level is
            // higher, the slider shows that level flagged as modified; otherwise it shows the
            // 2-star level. Each slider's scale then grows by 0.3 per axis, for example from 1 to
            // 1.3.
            int fromSkillLevel = skill.GetSkillLevel(_setupState.StarsFrom);

            int toSkillLevel = skill.GetSkillLevel(_setupState.StarsFrom + 1);
            bool modified = toSkillLevel > fromSkillLevel;

            if (modified)
            {
                skillSlider.Setup(skill, toSkillLevel, _setupState.StarsFrom + 1, _setupState.CardReference.CardProto, modified, true);
            }
            else
            {
                skillSlider.Setup(skill, fromSkillLevel, _setupState.StarsFrom + 1, _setupState.CardReference.CardProto, modified, false);
            }

            /// increase skill slider size
            skillSlider.transform.localScale += new Vector3(0.3f, 0.3f, 0.3f);
        });

        /// Rarity
        Rarity.SetText(EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocStringFormat("{0} Card", (Card.CardProto.Rarity.Proto as ProtoCardRarity).RarityName));
    }

    /// <summary>
    /// Fills the storage bar as the held amount divided by the cap. For example, 2,500 wood against
    /// a cap of 10,000 gives 0.25. The held amount is printed with format N0.
    /// </summary>
    private void SetupResourceSlider(ProtoCard cardProto)
    {
        RTSBuilderSim sim = EVVONEX.Anvil.Anvil.BuilderSim;
        if (cardProto.IsWoodStorage)
        {
            FixedPointNumber currentAmnt = sim.GetResourceAmount(RTSResource.wood);
            FixedPointNumber maxAmnt = sim.GetResourceCap(RTSResource.wood);
            float sliderVal = (float)(currentAmnt / maxAmnt);

            ResourceImage.sprite = UIManager.GetSpriteForResource(RTSResource.wood);
            ResourceValue.SetText(currentAmnt.ToString("N0"));
            ResourceSlider.value = sliderVal;
        }
        else if (cardProto.IsGoldStorage)
        {
            FixedPointNumber currentAmnt = sim.GetResourceAmount(RTSResource.gold);
            FixedPointNumber maxAmnt = sim.GetResourceCap(RTSResource.gold);
            float sliderVal = (float)(currentAmnt / maxAmnt);

            ResourceImage.sprite = UIManager.GetSpriteForResource(RTSResource.gold);
            ResourceValue.SetText(currentAmnt.ToString("N0"));
            ResourceSlider.value = sliderVal;
        }
    }

    /// <summary>
    /// The Card view turns on the card bottom panel, unit stats, upgrade button, tags, description,
    /// mana cost and heart, and the Temple view turns on their god counterparts instead. Both
    /// description labels are always hidden.
    /// </summary>
    private void ToggleGameObjects(ViewType card_type)
	{
        /// toggle
        bool toggle = card_type == ViewType.Card ? true : false;
        /// panels
        BottomPanelCard.SetGameObjectActive(toggle);
        BottomPanelGod.SetGameObjectActive(!toggle);
        /// stats containers
        UnitStatsContainerGO.SetGameObjectActive(toggle);
        GodStatsScroller.SetGameObjectActive(!toggle);
        /// buttons
        UpgradeButton.SetGameObjectActive(toggle);
        GodBottomButtons.SetGameObjectActive(!toggle);

        CardTagContainer.SetGameObjectActive(toggle);
        DescriptionPanel.SetGameObjectActive(toggle);
        GodDescriptionPanel.SetGameObjectActive(!toggle);
        DescriptionLabel.SetGameObjectActive(false);
        GodDescriptionLabel.SetGameObjectActive(false);
        ManaCost.SetGameObjectActive(toggle);

        FavoriteButtonImage.SetGameObjectActive(toggle);
    }

    /// <summary>
    /// Runs the favourite command only if CanExecute passes, then rebuilds the layout without
    /// refresh so CardReference is left as it is.
    /// </summary>
    public void ClickFavorite()
    {
        var cardData = SelectedCard.CardData;
        FavoriteCardCommand cmd = new FavoriteCardCommand(cardData.CardId);
        if (cmd.CanExecute(Anvil.BuilderSim))
        {
            Anvil.UxManager.ProcessBuilderCommand(cmd);

            SetupStats();
        }
    }

    /// <summary>
    /// Pops this dialog, blocks input on a collection dialog if one is on top, and pushes the
    /// upgrade animation dialog with the old and new levels. Its finish callback picks between
    /// returning to the builder view with a camera pan and calling PopDialog(this).
    /// </summary>
    private void UpgradeCelebration(int fromLevel, int toLevel)
    {
        UIManager.Instance.PopDialog(this); // get out of this overlay so we can see the card being placed.

        var collectionDialog = UIManager.Instance.GetTopDialog<CardCollectionDialog>();
        if(collectionDialog != null)
		{
            collectionDialog.ShowInteractionBlocker(true);
		}

        UIManager.Instance.PushDialog<CardUpgradeDialog>(new CardUpgradeDialog.SetupState()
        {
            CardInstance = _setupState.CardInstance,
            UpgradeFromLevel = fromLevel,
            UpgradeToLevel = toLevel,
            OnFinished = (() =>
            {
                // Temples always skip the ordinary close and go back to the builder.
                bool skipPanning = false;
                if (_setupState.CardInstance.IsTemple)
                {
                    skipPanning = true;
                }
                else if (_setupState.CardProto.Type == ProtoCard.CardProtoType.Building)
                {
                    var currentCardRef = new RuntimeCardReference(_setupState.CardInstance.CardReference.Id, fromLevel);
                    var newCardRef = new RuntimeCardReference(_setupState.CardInstance.CardReference.Id, toLevel);
                    // A building qualifies when its decor prefab differs between the old and new
                    // level and it already has placed instances.
                    if (currentCardRef.DecorPrefab != newCardRef.DecorPrefab && _setupState.CardInstance.AssociatedInstanceIds.Count > 0) // building placed.
                    {
                        skipPanning = true;
                    }
                }

                if (skipPanning)
                {
                    // Any card placement overlay is exited before unwinding to the builder
                    // overlay.
                    var overlay = UIManager.Instance.GetTopDialog<PlaceCardOverlay>();
                    if (overlay != null)
                    {
                        overlay.OnExitButtonClicked();
                    }

                    UIManager.Instance.PopToDialog<BuilderOverlay>();
                    Anvil.ActiveUX.TerrainVisual.CameraGroundTransform.SetActive(true);
                    Anvil.ActiveUX.OverlayDialog.gameObject.SetActive(true);

                    var topDialog = UIManager.Instance.GetTopDialog<BuilderOverlay>();
                    // The camera pans to the first associated building only when the builder
                    // overlay is on top and an instance exists.
                    var instanceIds = _setupState.CardInstance.AssociatedInstanceIds;
                    if (topDialog != null && instanceIds.Count > 0)
                    {
                        var buildingInstance = Anvil.ActiveUX.GetBuildingByInstanceID(instanceIds[0]);
                        topDialog.mCameraCtrl.PanToBuilding(buildingInstance, 1, useRTSBuilderCenterOffset: false, preserveScale: false, time: .5f, panOffsetPercentY: .3f);
                    }

                    return;
                }
                UIManager.Instance.PopDialog(this); 
            })
        });
    }

    /// <summary>
    /// Walks the upgrade chain of each gold or wood storage card in the inventory. Each level whose
    /// storage does not exceed UpgradeResource1Cost adds a step. At the first level that exceeds
    /// it, the card's Stars are added and the walk stops. A level is examined only while it still
    /// has a next upgrade. Example: levels holding 1000, 2000 and 5000 against a cost of 3000, with
    /// a 2-star card, give 1 + 1 + 2 = 4.
    /// </summary>
    private void GetRequiredStorageLevels(out int goldStorageLevel, out int woodStorageLevel)
    {

        var cardProto = Card.CardData.GetAssociatedProto() as IProtoAssociatedWithCard;
        // Both outputs start at zero and add up across every storage card of the same kind.
        goldStorageLevel = 0;
        woodStorageLevel = 0;
        foreach (var cardItr in Anvil.BuilderSim.CardManager.CardInventory)
		{
            if (cardItr.Value.IsGoldStorage)
			{
                var goldStorageProto = cardItr.Value.GetAssociatedProto() as ProtoBuilding;
                while (goldStorageProto.UpgradeToId != ProtoId.Null)
                {
                    if (goldStorageProto.ResourceStorage[RTSResource.gold] > cardProto.UpgradeResource1Cost)
                    {
                        goldStorageLevel += cardItr.Value.Stars;
                        break;
                    }
                    else
                    {
                        goldStorageLevel++;
                        goldStorageProto = goldStorageProto.UpgradeToId.Proto as ProtoBuilding;
                    }
                }
            }
            else if (cardItr.Value.IsWoodStorage)
			{
                var woodStorageProto = cardItr.Value.GetAssociatedProto() as ProtoBuilding;
                while (woodStorageProto.UpgradeToId != ProtoId.Null)
                {
                    if (woodStorageProto.ResourceStorage[RTSResource.wood] > cardProto.UpgradeResource1Cost)
                    {
                        woodStorageLevel += cardItr.Value.Stars;
                        break;
                    }
                    else
                    {
                        woodStorageLevel++;
                        woodStorageProto = woodStorageProto.UpgradeToId.Proto as ProtoBuilding;
                    }
                }
            }
		}

    }

    /// <summary>
    /// Evaluates the fuse command and branches on the outcome. A pass performs the upgrade and
    /// celebrates. A cost-only failure leads to a message, a gem dialog or a storage warning. The
    /// temple-level error offers a jump to the temple. Anything else lists the joined error
    /// messages.
    /// </summary>
    public void ClickUpgrade()
    {
        // Normally SetupUpgradeUI has already built the command; this covers a click before that
        // happened.
        if(UpgradeCmd == null)
		{
            UpgradeCmd = new FuseCardCommand(Card.CardData.CardId);
        }

        var results = UpgradeCmd.EvaluateExecute(Anvil.BuilderSim);
        if (results.Passed)
        {
            BFAudioManager.PlaySound("ui_button_buy");
            Anvil.UxManager.ProcessBuilderCommand(UpgradeCmd); // performing and updating the data.
            // The old StarsFrom is captured before being replaced by the instance's stars after
            // the command. Example: 2 becomes 3 and the celebration receives 2 and 3.
            var currentStarLevel = _setupState.StarsFrom;
            _setupState.StarsFrom = _setupState.CardInstance.Stars;
            UpgradeCelebration(currentStarLevel, _setupState.StarsFrom); // happy card plays as it cuts back to the card in the collection room
        }
        else if (results.OnlyCostsFailed)
        {
            BFAudioManager.PlaySound("ui_error");
            bool stopAndPushAether = false;
            BuilderResourceCost failedResourceCost = null;
            BuilderResourceCost failedUpgradeResourceCost = null;

            // Aether or gem shortfalls set the flag, and the last such entry names the resource in
            // the message. Any other shortfall is recorded separately.
            for(int i = 0; i < results.FailedCostCount; i++)
			{
                if(results.FailedCosts[i].Resource == RTSResource.aether ||
                   results.FailedCosts[i].Resource == RTSResource.gems)
				{
                    stopAndPushAether = true;
                    failedUpgradeResourceCost = results.FailedCosts[i];
                }
                else
				{
                    failedResourceCost = results.FailedCosts[i];
				}
            }

            if(stopAndPushAether)
			{
                UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("can't_upgrade"), EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocStringFormat("not_enough_resource_format", failedUpgradeResourceCost.Resource.ToString()), null, null);
			}
            else
			{
                int goldLevel = 0;
                int woodLevel = 0;
                
                // Starts true, so non-temple cards always go to the gem dialog; only temples ask
                // the sim whether the storage itself is too small.
                bool upgradedStorageTooLow = true;
                if (Card.CardData.IsTemple)
                {
                    Anvil.BuilderSim.GetRequiredStorageLevelsForTemple(out goldLevel, out woodLevel, out upgradedStorageTooLow);
                }

                if (upgradedStorageTooLow)
                {
                    UIManager.Instance.PushDialog<GemUseDialog>(new GemUseDialog.SetupData()
                    {
                        type = GemUseDialog.GemUseCases.NeedResources,
                        ResourceType = RTSResource.cMaxResources,
                        CommandToExecute = UpgradeCmd,
                        GetResourceFirst = true,
                        callback = (() =>
                        {
                            var currentStarLevel = _setupState.StarsFrom;
                            _setupState.StarsFrom = _setupState.CardInstance.Stars;
                            UpgradeCelebration(currentStarLevel, _setupState.StarsFrom); // happy card plays as it cuts back to the card in the collection room
                        })
                    });
                }
                else
                {

                    UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnlyExitClick, EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("attention"), EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocStringFormat("Resource limits aren't high enough", goldLevel, woodLevel),
                    () =>
                    {
                        // The callback avoids pushing a second collection dialog when one is
                        // already on the stack.
                        if (UIManager.Instance.IsDialogOnStack<CardCollectionDialog>())
                        {
                            return;
                        }

                        UIManager.Instance.PushDialog<CardCollectionDialog>(); // if science / blacksmith just unlocked will show that standing still.
                    }, null);
                }
            }
        }
        else if (results.ErrorMessages.Contains("Need to increase temple level first"))
        {
            // This branch triggers on an exact error string from the evaluation; changing that
            // text elsewhere would route the case to the generic message instead.
            BFAudioManager.PlaySound("ui_error");
            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnlyExitClick, EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("can't_upgrade"), EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("temple_level_too_low"),
            (LocalizedString)"Go to Temple", () =>
            {

                // Closes this dialog first, then opens a fresh inspection of the headquarters'
                // card in upgrading mode, starting from its current stars.
                OnExitButtonClicked();
                var cardId = Anvil.BuilderSim.GetHeadquarters().AssociatedCard;
                var cardInstanceData = Anvil.BuilderSim.CardManager.GetInstance(cardId);
                var inspectSetupState = new InspectCardDialog.SetupState()
                {
                    CardInstance = cardInstanceData,
                    CardProto = cardInstanceData.Proto,
                    CardReference = cardInstanceData.CardReference,
                    StarsFrom = cardInstanceData.Stars,
                    Upgrading = true,
                };

                UIManager.Instance.PushDialog<InspectCardDialog>(inspectSetupState);
            }, null);
        }
        else
        {
            BFAudioManager.PlaySound("ui_error");
            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("can't_upgrade"), (LocalizedString)results.GetJoinedErrorMessages(), null, null);
        }
    }

	/// <summary>
	/// Fades in the background and plays the zoom-in sound after the base show.
	/// </summary>
	public override void Show()
	{
		base.Show();
        BGFader.Show();
        BFAudioManager.PlaySound("ui_card_zoom_in");
	}

    /// <summary>
    /// Rebuilds the current layout whenever the dialog regains focus, for example after a dialog
    /// pushed above it closes, and turns swiping back on.
    /// </summary>
    public override void OnFocused()
    {
        base.OnFocused();

        if(_setupState.CardProto.IsTemple)
        {
            SetupStatsTemple();
        }
        else
        {
            SetupStats(refresh: true);
        }
        SwipeHandler.enabled = true;
    }

    /// <summary>
    /// Swipes are disabled while another dialog has focus.
    /// </summary>
    public override void OnUnFocused()
    {
        base.OnUnFocused();
        SwipeHandler.enabled = false;
    }

    /// <summary>
    /// The sound always plays, but the card moves only while the arrow is visible. This also blocks
    /// paging during a slide, because AnimateSlide hides both arrows until it finishes.
    /// </summary>
    public void PageLeft()
    {
        BFAudioManager.PlaySound("ui_button_card");
        if(LeftArrow.activeSelf)
            FetchCard(relative: -1);
    }

    public void PageRight()
    {
        BFAudioManager.PlaySound("ui_button_card");
        if(RightArrow.activeSelf)
            FetchCard(relative: 1);
    }

    /// <summary>
    /// Moves relative to CurrentPosition with wrap-around, rebuilds the SetupState for the target
    /// proto and starts the slide. InspectProtoOnly skips the inventory lookup so unowned protos
    /// display as reference-only.
    /// </summary>
    private void FetchCard(int relative)
    {
        // C# % keeps the sign of the dividend, so negative results are wrapped by hand. Example:
        // with 5 cards, position 0 and step -1 give -1, then 4; position 4 and step +1 give 0.
        int fetch = (CurrentPosition + relative) % _setupState.FilteredCards.Count;
        if (fetch < 0)
        {
            fetch = _setupState.FilteredCards.Count + fetch;
        }

        ProtoCard protoCard = _setupState.FilteredCards[fetch];
        RTSCardInstanceData cardInstance = null;
        if (!_setupState.InspectProtoOnly)
        {
            cardInstance = EVVONEX.Anvil.Anvil.BuilderSim.CardManager.GetInstance(protoCard.Id);
        }

        _setupState.CardInstance = cardInstance;
        _setupState.CardProto = protoCard;
        // Without an instance, the reference is built at 1 star while StarsFrom is set to 0.
        _setupState.CardReference = cardInstance != null ? cardInstance.CardReference : new RuntimeCardReference(protoCard.Id, 1);
        _setupState.StarsFrom = cardInstance != null ? cardInstance.Stars : 0;
        // Setup re-runs InitializePaging on this state, which recomputes CurrentPosition from the
        // new proto.
        AnimateSlide(_setupState, (relative > 0 ? SlideDirection.FromRight : SlideDirection.FromLeft));
	}

    /// <summary>
    /// Slides the current card from centre to the opposite off-screen anchor over 0.15 s. Then
    /// Setup runs with the new state, the card jumps to the entry side, and it slides back to
    /// centre over another 0.15 s. Example: FromRight sends the old card left and brings the new
    /// one in from the right.
    /// </summary>
    private void AnimateSlide(InspectCardDialog.SetupState new_state, InspectCardDialog.SlideDirection dir)
    {
        // The arrows stay hidden for both stages, which stops PageLeft and PageRight from starting
        // an overlapping slide.
        _mergeTweens = new List<int>();
        LeftArrow.SetGameObjectActive(false);
        RightArrow.SetGameObjectActive(false);
        /// animate current card
        _mergeTweens.Add(LeanTween.value(SlidingCard.gameObject, (float p) =>
        {
            // Only x is tweened; y and z keep their current values on every frame.
            SlidingCard.transform.position = new Vector3(p, SlidingCard.transform.position.y, SlidingCard.transform.position.z);
        }, CardCenter.transform.position.x,
        dir == SlideDirection.FromLeft ? OffScreenRight.transform.position.x : OffScreenLeft.transform.position.x, 0.15f)
            /// on animate complete, update card inspected, reset position of card to center and hide, animate new card
            .setOnComplete(() =>
            {
                /// change setup state of card
                Setup(new_state);
                /// reset position of running clip
                SlidingCard.transform.position = dir == SlideDirection.FromLeft ? new Vector3(((SlidingCard.transform as RectTransform).rect.width / 2 + OffScreenLeft.transform.position.x), SlidingCard.transform.position.y, 0) : new Vector3(OffScreenRight.transform.position.x - (SlidingCard.transform as RectTransform).rect.width / 2, SlidingCard.transform.position.y, 0);

                /// animate new card
                _mergeTweens.Add(LeanTween.value(SlidingCard.gameObject, (float p) =>
				{
					// The start x is the entry anchor offset inward by half the card width,
					// matching the position the card was reset to just before.
					SlidingCard.transform.position = new Vector3(p, SlidingCard.transform.position.y, SlidingCard.transform.position.z);
				}, dir == SlideDirection.FromLeft ? (OffScreenLeft.transform.position.x + (SlidingCard.transform as RectTransform).rect.width / 2) : OffScreenRight.transform.position.x - (SlidingCard.transform as RectTransform).rect.width / 2, CardCenter.transform.position.x, 0.15f)
                .setOnComplete(() => 
                { 
                    // Both arrows come back after the slide.
                    LeftArrow.SetGameObjectActive(true);
                    RightArrow.SetGameObjectActive(true);
                }).id);
            }).id);
    }

    public override void OnExitButtonClicked()
    {
        base.OnExitButtonClicked();
        var ftueComplete = EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.IsFTUEComplete;
        // Before the FTUE flag is set, leaving this dialog also exits the collection dialog on top
        // of the stack.
        if (!ftueComplete) //OnExitButtonClicked gets called on the back button press from the callback to the hardwarebackbutton.
        {
            CardCollectionDialog cardCollect = UIManager.Instance.GetTopDialog<CardCollectionDialog>();
            if (cardCollect != null)
            {
                cardCollect.Exit();
            }
        }
    }

}
