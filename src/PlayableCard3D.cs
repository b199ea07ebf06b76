/*
 * Drives one 3D card shown by the chest reward and chest open dialogs, from face-down setup to
 * flip reveal and dissolve. Setup or SetupForRewards fills the card's proto, stars, icon and
 * hidden name first. SetFrame then loads the frame, decor, rarity badge and reveal effect
 * asynchronously and stores the colours that SetCardFrameColor and DisintegrateCard apply later.
 * ClickFlipReward chains LeanTween steps that turn the card over, reveal name, mana cost, badges
 * and token progress at the midpoint, and report the reveal to the dialog and the quest manager.
 * The rarity string chosen in SetFrame also picks the trail and the flip timing.
 */
using System.Collections.Generic;
using System.Linq;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using EVVONEX.UX.RTS;

/// <summary>
/// The pointer handlers only record whether the card is pressed; Update measures how long that
/// press lasts.
/// </summary>
public class PlayableCard3D : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    #region Parameters
    #region Card Settings
    [Header("Card Settings")]
    public GameObject Card3dObject;
    public Renderer CardRender;
    public Renderer FrameBackRender;
    public GameObject CardShadow;
    public GameObject CardBackShadow;
    public Animator FrameAnim;
    /// <summary>
    /// Set by SetCardIcon and reused by DisintegrateCard, whose fresh property block must carry the
    /// icon texture again or the card face would lose it during the dissolve.
    /// </summary>
    private Sprite Icon;

    /// <summary>
    /// Holds only the icon texture. Setting it replaces any block already on CardRender.
    /// </summary>
    private MaterialPropertyBlock cardMatBlock;
    #endregion

    #region NameParameters
    [Header("Card Name")]
    public GameObject NameContainer;
    public TMPro.TextMeshPro Name;
    public Renderer NamePlate;
    /// <summary>
    /// SetContainerPositions uses this pair: the consumable position when CardProto.IsConsumable is
    /// true, the non-consumable one otherwise.
    /// </summary>
    public Vector3 NameNonConsumablePos;
    public Vector3 NameConsumablePos;
    #endregion

    #region Level
    [Header("Level")] 
    public int FrameMaxStars;
    public GameObject SilverStar;
    public GameObject GoldStar;
    public Transform StarsPanel;
    public Transform LevelUpgradeBackground;
    public Transform LevelUpgradeParticles;
    #endregion

    #region Badge Containers Parameters
    [Header("Badge Containers")]
    public Transform RarityBadgeContainer;
    public Vector3 RarityNonConsumablePos;
    public Vector3 RarityConsumablePos;
    public TMPro.TextMeshPro ManaCost;
    public SpriteRenderer GodExclusiveBadge;
    #endregion

    #region  Data Driven Assets
    [Header("Data Driven Assets")]
    public GameObject Frame3D;
    public GameObject FrameDecor;
    public GameObject RarityBadge;
    public GameObject RarityFx;
    public TMPro.TextMeshPro LevelText;
    public TMPro.TextMeshPro RarityText;
    public GameObject RarityParticles;
    public TMPro.TextMeshPro RarityNewText;
    public GameObject RarityNewParticles;
    public TMPro.TextMeshPro NewText;
    public GameObject NewParticles;
    public GameObject ManaGem;
    public GameObject HeroGem;
    public TMPro.TextMeshPro DuplicatesText;
    /// <summary>
    /// Rebuilt on each SetFrame call, so WaitForAssetRequests waits only for the paths requested by
    /// that call.
    /// </summary>
    private List<string> pendingAssets;
    #endregion

    #region Rarity Trails
    /// <summary>
    /// Parent of the five rarity trails. SetRarityTrail keeps exactly one child trail active.
    /// </summary>
    public GameObject RarityTrail;
    public GameObject CommonRarityTrail;
    public GameObject UncommonRarityTrail;
    public GameObject RareRarityTrail;
    public GameObject HeroicRarityTrail;
    public GameObject LegendaryRarityTrail;
    #endregion

    public Slider CardCountSlider;
    public Image CardCountSliderImage;
    public TMPro.TextMeshProUGUI CountText;

    /// <summary>
    /// False after either setup method. It becomes true at the midpoint of the flip, which sends
    /// later clicks to the inspect path instead of flipping again.
    /// </summary>
    private bool _flipped;
    public bool Revealed => _flipped;

    /// <summary>
    /// The cached asset paths let SetFrame skip reloading a frame or decor whose path has not
    /// changed since the last call.
    /// </summary>
    string frameBasePath = string.Empty;
    string frameDecorPath = string.Empty;
    string rarityBadgePath = string.Empty;
    string rarityFxPath = string.Empty;
    /// <summary>
    /// Empty until SetFrame copies the rarity name into it. SetRarityTrail and the flip timing in
    /// ClickFlipReward branch on this value, so an empty string gets the Common trail and the
    /// default timing.
    /// </summary>
    public string rarity = string.Empty;
    [HideInInspector]
    string RarityColor;
    string ProgressionColor;
    string NamePlateColor;
    public RuntimeCardReference CardReference;
    private RTSCardInstanceData mCardData;
    /// <summary>
    /// The getter loads the instance from the builder's CardManager only when nothing is cached and
    /// mCardId is set, and then overwrites CardProto as a side effect. The setter only stores the
    /// value, and CardProto is left unchanged.
    /// </summary>
    public RTSCardInstanceData CardData { get { if (mCardData == null && mCardId.IsNotNull) { mCardData = EVVONEX.Anvil.Anvil.BuilderSim.CardManager.GetInstance(mCardId); CardProto = mCardData.Proto; return mCardData;} return mCardData; } set => mCardData = value; }

    [HideInInspector]
    public ProtoId mCardId = ProtoId.Null;
    public ProtoCard CardProto;
    public ProtoAbility CardProtoAbility;
    public ProtoProgressionLevel ProgressionLvl;
    [HideInInspector]
    public bool PointerDown;
    /// <summary>
    /// Hold time added up in Update while PointerDown is set.
    /// </summary>
    float _timePointerDown;

    /// <summary>
    /// Captured at setup. The flip and inspect paths read the camera and the dialog name from
    /// whichever of the two is not null.
    /// </summary>
    ChestRewardDialog _dialog;
    ChestOpenDialog _chestDialog;

    readonly string cardFlipSound = "ui_card_pack_flip";

    #endregion
    #region Shaders valiables
    /// <summary>
    /// Animator trigger fired by DisintegrateCard on FrameAnim.
    /// </summary>
    readonly int dissolveTriggerId = BFAnimatorUtils.StringToHash("Dissolve");

    /// <summary>
    /// -1 means the shader property id has not been looked up yet. The first read caches the id
    /// from Shader.PropertyToID, and the four properties below follow the same pattern for their
    /// own property names.
    /// </summary>
    static int _getTexId = -1;

    static int texId
    {
        get
        {
            if (_getTexId == -1)
            {
                _getTexId = Shader.PropertyToID("_MainTex");
            }
            return _getTexId;
        }
    }

    static int _getBaseColorId = -1;

    static int baseColorId
    {
        get
        {
            if (_getBaseColorId == -1)
            {
                _getBaseColorId = Shader.PropertyToID("_BaseColor");
            }
            return _getBaseColorId;
        }
    }

    static int _getDecorColorId = -1;

    static int decorColorId
    {
        get
        {
            if (_getDecorColorId == -1)
            {
                _getDecorColorId = Shader.PropertyToID("_DecorColor");
            }
            return _getDecorColorId;
        }
    }

    static int _getNamePlateColorId = -1;

    static int namePlateColorId
    {
        get
        {
            if (_getNamePlateColorId == -1)
            {
                _getNamePlateColorId = Shader.PropertyToID("_PlateColor");
            }
            return _getNamePlateColorId;
        }
    }

    static int _getDissolveId = -1;

    static int dissolveId
    {
        get
        {
            if (_getDissolveId == -1)
            {
                _getDissolveId = Shader.PropertyToID("_Dissolve");
            }
            return _getDissolveId;
        }
    }

    #endregion
    #region Setup Functions

    /// <summary>
    /// Prepares a face-down card from a runtime reference. It resets the flip state and hides the
    /// duplicate count, god badge and mana cost, because the flip reveals them later.
    /// </summary>
    public void Setup(RuntimeCardReference card)
    {
        _dialog = UIManager.Instance.GetTopDialog<ChestRewardDialog>();
        _chestDialog = UIManager.Instance.GetTopDialog<ChestOpenDialog>();
        CardReference = card;
        CardProto = card.CardProto;
        _flipped = false;

        // Only the number on LevelText is written here. Star visibility is handled by ShowLevel
        // after the flip.
        SetStars(CardReference.Stars);

        if (DuplicatesText != null)
            DuplicatesText.gameObject.SetActive(false);
        if (GodExclusiveBadge != null)
            GodExclusiveBadge.gameObject.SetActive(false);
        if (ManaCost != null)
            ManaCost.gameObject.SetActive(false);

        CardProtoAbility = card.ProtoAbility;

        var cardUxItem = (ProtoCardUX)CardProto.UxId.Proto;
        if (cardUxItem != null)
        {
            SetCardIcon(cardUxItem);
            
            Name.SetText(cardUxItem?.FriendlyName);

            // The name text is filled in now but stays hidden until the flip midpoint turns it on.
            Name.gameObject.SetActive(false);
        }
        // The GameObject takes the proto name, which later serves as the card identifier in the
        // rewardCardFlip quest event.
        name = CardProto.Name;
    }

    /// <summary>
    /// Reward variant of Setup that takes either a proto or instance data, plus the number of
    /// copies the reward granted.
    /// </summary>
    public void SetupForRewards(ProtoCard protoCard = null, RTSCardInstanceData cardData = null, int countAdded = 0, int stars = 1)
    {
        _dialog = UIManager.Instance.GetTopDialog<ChestRewardDialog>();
        _chestDialog = UIManager.Instance.GetTopDialog<ChestOpenDialog>();

        _flipped = false;

        CardData = cardData;
        // CountAdded and the owned instance's TokenCount drive the token bar and the "New!" check
        // during the flip.
        CountAdded = countAdded;
        // Cleared here so that the flip decides whether the card is new.
        IsNewCard = false;

        if (protoCard == null && cardData != null)
            protoCard = cardData.Proto;

        // Looks up the player's owned instance by proto id. protoCard must be non-null at this
        // point, either passed in or taken from cardData.
        var cardInstanceData = EVVONEX.Anvil.Anvil.BuilderSim.CardManager.GetInstance(protoCard.Id);
       
        // Stars come first from cardData, then from the owned instance, then from the parameter.
        // Example: with no cardData, an owned instance at 3 stars and stars=1 passed in, the card
        // shows 3.
        stars = cardData != null ? cardData.Stars : cardInstanceData != null ? cardInstanceData.Stars : stars;

        if (cardData != null)
        {
            CardReference = new RuntimeCardReference(cardData);
        }
        else
        {
            CardReference = new RuntimeCardReference(protoCard.Id, stars);            
        }

        if (cardData != null)
        {
            mCardId = cardData.CardId;
        }
        else
        {
            // When no card data is passed, mCardId is cleared, so the lazy CardData getter does
            // not load an earlier setup's card.
            mCardId = ProtoId.Null;
        }

        if (cardData != null)
        {
            CardProto = cardData.Proto;
            SetStars(cardData.Stars);
        }
        else
        {
            CardProto = protoCard;
            SetStars(stars);
        }

        if (DuplicatesText != null)
            DuplicatesText.gameObject.SetActive(false);
        if (GodExclusiveBadge != null)
            GodExclusiveBadge.gameObject.SetActive(false);
        if (ManaCost != null)
            ManaCost.gameObject.SetActive(false);

        // The ability is always taken at level 1, whatever the star count.
        CardProtoAbility = CardProto.TryGetAbilityForLevel(1);

        var cardUxItem = (ProtoCardUX)protoCard.UxId.Proto;
        if (cardUxItem != null)
        {
            SetCardIcon(cardUxItem);

            Name.SetText(cardUxItem?.FriendlyName);

            Name.gameObject.SetActive(false);
        }
        name = CardProto.Name;

        // The text is written here, but SetDuplicatesCount controls whether it is shown.
        DuplicatesText.SetText($"x{countAdded}");
    }

    /// <summary>
    /// Shows the mana cost for non-consumable, non-fake cards that have an ability or are
    /// buildings. Any other card leaves the label in its current state.
    /// </summary>
    public void SetManaCost()
    {
        if (CardProto.IsConsumable || CardProto.IsFakeCard)
        {
            ManaCost.gameObject.SetActive(false);
            return;
        }

        if (CardProtoAbility != null || CardProto.IsBuildingCard)
        {
            // During a battle the attacker's god is used, otherwise the builder's current god.
            // Costs are per god.
            var god = EVVONEX.Anvil.Anvil.BattleSim != null ? EVVONEX.Anvil.Anvil.BattleSim.GeneratedBattle.AttackerGod : EVVONEX.Anvil.Anvil.BuilderSim.GetCurrentGod();
            int manaCost = -1;

            // Reads the mCardData field rather than the CardData property, so no lazy load happens
            // here. Without instance data, the cost comes from the proto's level data at the
            // reference's star count, indexed by god id.
            if (mCardData != null)
            {
                manaCost = mCardData.GetManaCost(god);
            }
            else if (CardProto.IsSpellCard)
            {
                manaCost = CardProto.TryGetSpellForLevel(CardReference.Stars).GodManaCost[god.Id];
            }
            else if (CardProto.IsUnitCard)
            {
                manaCost = CardProto.TryGetUnitForLevel(CardReference.Stars).GodManaCost[god.Id];
            }
            else if (CardProto.IsBuildingCard)
            {
                manaCost = CardProto.TryGetBuildingForLevel(CardReference.Stars).GodManaCost[god.Id];
            }

            // -1 means none of the card-type branches matched. The label then stays hidden.
            if (manaCost == -1)
            {
                return;
            }
                
            ManaCost.SetText(manaCost.ToString());

            ManaCost.gameObject.SetActive(true);
        }
    }

    public void SetStars(int stars)
    {
        LevelText.SetText(stars.ToString());
    }

    /// <summary>
    /// Turns every trail off and then exactly one on. Any rarity not listed, including an empty
    /// string, falls back to the Common trail.
    /// </summary>
    public void SetRarityTrail()
    {
        if (!RarityTrail.gameObject.activeSelf)
        {
            RarityTrail.gameObject.SetActive(true);
        }

        CommonRarityTrail.gameObject.SetActive(false);
        UncommonRarityTrail.gameObject.SetActive(false);
        RareRarityTrail.gameObject.SetActive(false);
        HeroicRarityTrail.gameObject.SetActive(false);
        LegendaryRarityTrail.gameObject.SetActive(false);

        switch (rarity)
        {
            case "Common":
                CommonRarityTrail.gameObject.SetActive(true);
                break;
            case "Uncommon":
                UncommonRarityTrail.gameObject.SetActive(true);
                break;
            case "Rare":
                RareRarityTrail.gameObject.SetActive(true);
                break;
            case "Heroic":
                HeroicRarityTrail.gameObject.SetActive(true);
                break;
            case "Legendary":
                LegendaryRarityTrail.gameObject.SetActive(true);
                break;
            default:
                CommonRarityTrail.gameObject.SetActive(true);
                break;
        }
    }

    public void ShowLevel()
    {
        if (StarsPanel == null)
        {
            return;
        }

        // Consumables never show the level panel.
        if (CardProto.IsConsumable)
        {
            StarsPanel.gameObject.SetActive(false);
            return;
        }

        StarsPanel.gameObject.SetActive(true);

        // StarsPanel was just activated, so activeSelf is true here and LevelText is turned on.
        if (StarsPanel.gameObject.activeSelf)
        {
            LevelText.gameObject.SetActive(true);
        }
        else
        {
            LevelText.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Resolves the icon sprite by name and puts its texture on the card face renderer. If the
    /// sprite or the renderer is missing, the face is left as it is.
    /// </summary>
    public void SetCardIcon(EVVONEX.PELMEVEL.RTS.ProtoData.ProtoCardUX ux)
    {
        Icon = UIManager.GetUISpriteByName(ux.Icon);
        if (Icon == null || CardRender == null)
        {
            return;
        }
        
        cardMatBlock = new MaterialPropertyBlock();
        cardMatBlock.SetTexture(texId, Icon.texture);
        CardRender.SetPropertyBlock(cardMatBlock);
    }

    /// <summary>
    /// Shows a god-exclusive card's badge using the sprite named by that god's proto. If the god
    /// cannot be loaded, the badge stays as it was, which after setup means hidden.
    /// </summary>
    public void SetGodBadge()
    {
        if (GodExclusiveBadge == null)
            return;
        
        if (!CardProto.IsGodExclusive)
        {
            GodExclusiveBadge.gameObject.SetActive(false);
        }
        else
        {
            ProtoGod protoAsset = EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LoadedData.GetProtoObject<ProtoGod>(CardProto.GodExclusiveTo, false);

            if (protoAsset == null) 
                return;

            GodExclusiveBadge.sprite = UIManager.GetUISpriteByName(protoAsset.ExclusiveCardBadge);
            GodExclusiveBadge.gameObject.SetActive(true); 
        }
    }

    /// <summary>
    /// Toggles visibility only. A count of zero or less hides the label.
    /// </summary>
    public void SetDuplicatesCount(int countAdded)
    {
        if (DuplicatesText == null)
        {
            return;
        }

        if (countAdded < 1)
        {
            DuplicatesText.gameObject.SetActive(false);
        }
        else
        {
            DuplicatesText.gameObject.SetActive(true);
        }

    }

    /// <summary>
    /// This loads the frame, decor, rarity badge and reveal effect through the asset cache, and
    /// replaces an instance only when its path or rarity changed. An empty frame or reveal effect
    /// path returns immediately, which skips every later step and also skips actionOnComplete.
    /// An empty decor or badge path only skips loading that asset.
    /// </summary>
    public void SetFrame(System.Action actionOnComplete)
    {
        pendingAssets = new List<string>();
        // Positions depend only on CardProto, so they are set before any asset is requested.
        SetContainerPositions();

        var baseUxItem = (ProtoCardUX)CardProto.UxId.Proto;
        var rarityUxItem = (ProtoCardRarity)CardProto.Rarity.Proto;
        // The progression step comes first from CardData (which may lazily load the instance),
        // then from the card reference, then from the proto's minimum step. If no level exists for
        // that step, level 1 is used.
        ProgressionLvl = RTSData.ProtoGlobals.GetProgressionLevel(CardData != null ? CardData.ProgressionStep : CardReference.IsNotNull ? CardReference.ProgressionStep : CardProto.MinProgressionStep);

        if (ProgressionLvl == null)
        {
            ProgressionLvl = RTSData.ProtoGlobals.GetProgressionLevel(1);
        }

        // Only stored here. The frame instances do not exist until their load callbacks run, so
        // the colours are applied later by SetCardFrameColor.
        RarityColor = rarityUxItem.ColorHexcode;

        ProgressionColor = ProgressionLvl.DecorationColor;

        NamePlateColor = ProgressionLvl.NameplateColor;

        // Reloads when the path differs from the cached one or when no instance exists. The old
        // instance is destroyed first, and the new one is assigned inside the callback.
        if (!baseUxItem.CardFrameIcon3d.Equals(frameBasePath) || Frame3D == null)
        {
            if (Frame3D != null)
                Destroy(Frame3D);

            frameBasePath = baseUxItem.CardFrameIcon3d;

            if (string.IsNullOrEmpty(frameBasePath))
            {
                return;
            }

            pendingAssets.Add(frameBasePath);
            UxManager.DefaultAssetCache.LoadAsset<GameObject>(frameBasePath, asset =>
            {
                // The callback can run after this component or the card root has been destroyed.
                // Unity's overloaded null test on this catches that case, and the loaded asset is
                // then discarded.
                if (asset == null || this == null || Card3dObject == null)
                {
                    return;
                }

                Frame3D = Instantiate(asset);
                // Passing false keeps the prefab's local transform relative to the card root.
                Frame3D.transform.SetParent(Card3dObject.transform, false);
            });
        }

        if (!CardProto.DecorPrefab.Equals(frameDecorPath) || FrameDecor == null)
        {
            if (FrameDecor != null)
                Destroy(FrameDecor);

            frameDecorPath = CardProto.DecorPrefab;

            if (!string.IsNullOrEmpty(frameDecorPath))
            {
                pendingAssets.Add(frameDecorPath);
                UxManager.DefaultAssetCache.LoadAsset<GameObject>(frameDecorPath, asset =>
                {
                    if (asset == null || this == null || Card3dObject == null)
                    {
                        return;
                    }

                    FrameDecor = Instantiate(asset);
                    FrameDecor.transform.SetParent(Card3dObject.transform, false);
                    // The decor stays hidden until the flip midpoint activates it.
                    FrameDecor.SetActive(false);
                });
            }
        }

        // The badge is reloaded only when the rarity name changes or no badge exists. The rarity
        // field is updated before loading, so later calls compare against the new name.
        if (!rarity.Equals((string)rarityUxItem.RarityName) || RarityBadge == null)
        {
            rarity = (string)rarityUxItem.RarityName;

            if (RarityBadge != null)
                Destroy(RarityBadge);

            rarityBadgePath = rarityUxItem.Badge3D;

            if (!string.IsNullOrEmpty(rarityBadgePath))
            {
                pendingAssets.Add(rarityBadgePath);
                UxManager.DefaultAssetCache.LoadAsset<GameObject>(rarityBadgePath, asset =>
                {
                    if (asset == null || this == null || Card3dObject == null)
                    {
                        return;
                    }

                    RarityBadge = Instantiate(asset);
                    RarityBadge.transform.SetParent(RarityBadgeContainer, false);
                });
            }
        }

        // Heroic cards show the hero gem and the "HERO" rarity text. Other rarities show the mana
        // gem, and their RarityText is not changed here.
        if ((string)rarityUxItem.RarityName == "Heroic")
        {
            RarityText.SetText("HERO");
            RarityParticles.gameObject.SetActive(true);
            ManaGem.gameObject.SetActive(false);
            HeroGem.gameObject.SetActive(true);
        }
        else
        {
            ManaGem.gameObject.SetActive(true);
            HeroGem.gameObject.SetActive(false);
        }

        SetRarityTrail();

        // Unlike the other assets, the reveal effect has no cached-path comparison, so it is
        // requested on every call.
        rarityFxPath = rarityUxItem.RevealFX;

        if (string.IsNullOrEmpty(rarityFxPath))
        {
            return;
        }

        pendingAssets.Add(rarityFxPath);
        UxManager.DefaultAssetCache.LoadAsset<GameObject>(rarityFxPath, asset =>
        {
            if (asset == null || this == null || Card3dObject == null)
            {
                return;
            }

            RarityFx = Instantiate(asset);
            RarityFx.transform.SetParent(Card3dObject.transform, false);
            // Kept inactive until the flip midpoint.
            RarityFx.SetActive(false);
        });

        // pendingAssets is filled before each load starts. It holds every path requested above,
        // whether or not it has finished loading by the time this line runs.
        UxManager.DefaultAssetCache.WaitForAssetRequests(pendingAssets.ToArray(), () =>
        {
            actionOnComplete?.Invoke();
        });       
    }

    /// <summary>
    /// Moves the rarity badge and name containers to the consumable or non-consumable layout.
    /// </summary>
    public void SetContainerPositions()
    {
        if (CardProto.IsConsumable)
        {
            RarityBadgeContainer.transform.localPosition = RarityConsumablePos;
            NameContainer.transform.localPosition = NameConsumablePos;
        }
        else
        {
            RarityBadgeContainer.transform.localPosition = RarityNonConsumablePos;
            NameContainer.transform.localPosition = NameNonConsumablePos;
        }
    }

    /// <summary>
    /// Tints the first Renderer found on the object or its children. The new block replaces any
    /// earlier block on that renderer, which drops properties such as a previously set texture.
    /// </summary>
    public void SetMatColor(GameObject Obj, int Id, string HexColor)
    {
        Renderer rend = Obj.GetComponentInChildren<Renderer>();
        //just use a material property block to set the properties
        MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
        propertyBlock.SetColor(Id, UIHelpers.HexToColor(HexColor));
        if (rend == null)
            return;

        rend.SetPropertyBlock(propertyBlock);
    }

    public void SetMatColor(Renderer Render, int Id, string HexColor)
    {
        //just use a material property block to set the properties
        MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
        propertyBlock.SetColor(Id, UIHelpers.HexToColor(HexColor));
        if (Render == null)
            return;

        Render.SetPropertyBlock(propertyBlock);
    }

    /// <summary>
    /// Applies the stored colours: rarity colour to the frame, progression colour to the decor,
    /// nameplate colour to the plate. Targets not yet created are skipped, so this only has full
    /// effect after SetFrame's loads have finished.
    /// </summary>
    public void SetCardFrameColor()
    {
        if (Frame3D != null)
        {
            SetMatColor(Frame3D, baseColorId, RarityColor);
        }

        if (FrameDecor != null)
        {
            SetMatColor(FrameDecor, decorColorId, ProgressionColor);
        }

        if (NamePlate != null)
        {
            SetMatColor(NamePlate, namePlateColorId, NamePlateColor);
        }
    }
    #endregion
    #region Animations
    /// <summary>
    /// Copies added by the reward, set in SetupForRewards. It is 0 for cards set up with Setup.
    /// </summary>
    int CountAdded;

    /// <summary>
    /// The first click plays the flip sound and flips the card. Once flipped, a click opens the
    /// inspect dialog when the tutorial is complete or long tap is allowed. Otherwise, while the
    /// tutorial runs, the click is forwarded to the dialog's rewards panel and nothing more
    /// happens.
    /// </summary>
    public void ClickFlipReward()
    {
        // Runs on every click so the frame tint is in place before the face is seen.
        SetCardFrameColor();

        if (!_flipped)
        {
            BFAudioManager.PlaySound(cardFlipSound);
        }
        else
        {
            var questManager = EVVONEX.Anvil.Anvil.BuilderSim.QuestManager;
            if (questManager.IsFTUEComplete || !questManager.LongTapDisabled)
            {
                var camera = _dialog != null ? _dialog.Camera : _chestDialog.Camera;
                // Pushes the inspect dialog only if one is not already open, passing the card, its
                // owned instance and the camera to animate from.
                if (!UIManager.Instance.IsDialogOnStack<InspectCardDialog>()) 
                    UIManager.Instance.PushDialog<InspectCardDialog>(new InspectCardDialog.SetupState() {CardProto = CardProto, CardReference = CardReference, CardInstance = EVVONEX.Anvil.Anvil.BuilderSim.CardManager.GetFirstInstanceofProtoID(CardReference.CardProto.Id), SourceObj = gameObject, SourceCamera = camera});
            }
            else if (questManager.LongTapDisabled)
            {
                if (!questManager.IsFTUEComplete)
                {
                    if (_dialog != null)
                    {
                        _dialog.ClickRewardsPanel();                        
                    }
                    else if (_chestDialog != null)
                    {
                        _chestDialog.ClickRewardsPanel();                        
                    }
                }            
                return;
            }
        }

        // A flipped card ends at 0 degrees, so this guard blocks a second flip. It also blocks a
        // flip while one is still running on Card3dObject.
        var currAngle = Card3dObject.transform.localEulerAngles.y;

        if (currAngle != 0 && !LeanTween.isTweening(Card3dObject))
        {
            var _originalScale = Card3dObject.transform.localScale;

            var flipTime = 0f;
            var camShake = false;
            var shakeTime = 0f;
            var shakeMag = 0f;

            // First step: pull the card 70 units toward the camera in 0.25 s, then turn it over
            // when that finishes.
            LTDescr moveOut = LeanTween.moveLocalZ(Card3dObject, -70f, 0.25f);
            moveOut.setEase(LeanTweenType.easeInOutQuart);

            // Total turn time and camera shake per rarity: Rare 0.45 s with a 0.25 s shake of
            // magnitude 3, Heroic 0.5 s with a 0.4 s shake of magnitude 6, and every other rarity
            // 0.2 s with no shake. Each half of the turn takes flipTime/2, for example 0.225 s for
            // Rare.
            switch (rarity)
            {
                case "Rare":
                    {
                        flipTime = 0.45f;
                        camShake = true;
                        shakeTime = 0.25f;
                        shakeMag = 3f;
                        break;
                    }
                case "Heroic":
                    {
                        flipTime = 0.5f;
                        camShake = true;
                        shakeTime = 0.4f;
                        shakeMag = 6f;
                        break;
                    }
                default:
                    {
                        flipTime = 0.2f;
                        break;
                    }
            }

            // The card is scaled up by 1.5 times while it moves out, and scaled back after the
            // turn.
            LeanTween.scale(Card3dObject, _originalScale * 1.5f, 0.15f);

            // Looked up once so every later callback uses the same owned instance. It is null when
            // the player owns none, which skips the token bar and the new and upgrade markers.
            var currCard = EVVONEX.Anvil.Anvil.BuilderSim.CardManager.GetFirstInstanceofProtoID(CardProto.Id);

            moveOut.setOnComplete(() => 
            {
                // First half: rotate from 180 to 110 degrees. The face content is revealed at this
                // point, before the card faces the camera.
                LeanTween.value(Card3dObject, a =>
                {
                    Card3dObject.transform.localEulerAngles = new Vector3(0f, a, 0f);
                }, 180f, 110f, flipTime / 2).setOnComplete(() =>
                {
                    if (RarityFx != null)
                    {
                        RarityFx.SetActive(true);
                    }

                    if (FrameDecor != null)
                    {
                        FrameDecor.SetActive(true);
                    }

                    SetManaCost();
                    SetGodBadge();

                    Name.gameObject.SetActive(true);

                    // The second half starts from the angle the first half reached.
                    currAngle = Card3dObject.transform.localEulerAngles.y;

                    // These label updates run only while no tween is active on the card's own root
                    // object, which is a different object from Card3dObject.
                    if (!LeanTween.isTweening(gameObject))
                    {
                        SetDuplicatesCount(CountAdded);
                    }
                    // Second half: rotate from the current angle to 0. This callback runs on every
                    // tween update.
                    LeanTween.value(Card3dObject, a =>
                    {
                        Card3dObject.transform.localEulerAngles = new Vector3(0f, a, 0f);

                        if (currCard != null && currCard.TokenCount > 0)
                        {
                            // At max stars the bar is shown full and blue, and the count rises
                            // from the pre-reward amount over 0.75 s. Example: TokenCount 12 with
                            // CountAdded 5 counts from 7 to 12.
                            if (currCard.IsMaxStars())
                            {
                                var current = currCard.TokenCount - CountAdded;

                                if (!LeanTween.isTweening(gameObject))
                                {
                                    CountText.SetText($"{current}");
                                }

                                LeanTween.value(CardCountSlider.gameObject, f =>
                                {
                                    CountText.SetText($"{(int)f}");
                                }, current, currCard.TokenCount, 0.75f);

                                CardCountSlider.value = 1f;

                                CardCountSliderImage.SetColor(UIManager.Instance.Blue);
                            }
                            else
                            {
                                // Below max stars the bar starts at the pre-reward fraction of the
                                // tokens needed for the current level. Example: 8 tokens, 3 added,
                                // 10 needed starts at 0.5 and tweens to 0.8. It turns green once
                                // the value reaches 1.
                                CardCountSlider.value = (float)(currCard.TokenCount - CountAdded) / (float)currCard.Proto.GetTokensForLevel(currCard.Stars);

                                CardCountSliderImage.SetColor(CardCountSlider.value < 1 ? UIManager.Instance.Blue : UIManager.Instance.GreenButton);

                                var current = currCard.TokenCount - CountAdded;

                                if (!LeanTween.isTweening(gameObject))
                                {
                                    CountText.SetText($"{currCard.TokenCount - CountAdded}/{currCard.Proto.GetTokensForLevel(currCard.Stars)}");
                                }

                                CardCountSlider.SetGameObjectActive(true);

                                LeanTween.value(CardCountSlider.gameObject, f =>
                                {
                                    CardCountSlider.value = f / currCard.Proto.GetTokensForLevel(currCard.Stars);

                                    if (!LeanTween.isTweening(gameObject))
                                    {
                                        CountText.SetText($"{(int)f}/{currCard.Proto.GetTokensForLevel(currCard.Stars)}");
                                    }

                                    CardCountSliderImage.SetColor(CardCountSlider.value < 1 ? UIManager.Instance.Blue : UIManager.Instance.GreenButton);
                                }, current, currCard.TokenCount, 0.75f);

                                if (!LeanTween.isTweening(gameObject))
                                {
                                    SetDuplicatesCount(CountAdded);
                                }
                            } 
                        }
                    }, currAngle, 0f, flipTime / 2).setOnComplete(() =>
                    {
                        // After a 0.2 s pause the card shrinks back to its original scale and
                        // returns to z = 0 over 0.15 s. The reveal extras run once it has landed.
                        LTDescr scaleUp = LeanTween.scale(Card3dObject, _originalScale, 0.15f);
                        scaleUp.setDelay(0.2f);

                        LTDescr moveOut2 = LeanTween.moveLocalZ(Card3dObject, 0f, 0.15f);
                        moveOut2.setDelay(0.2f);
                        moveOut2.setOnComplete(() =>
                        {
                            if (camShake)
                            {
                                ShakeCamera(shakeTime, shakeMag, 0f, 0.1f, 0.1f);
                            }

                            if (RarityText != null)
                            {
                                RarityText.gameObject.SetActive(true);
                            }

                            if (RarityNewText != null)
                            {
                                RarityNewText.gameObject.SetActive(true);
                            }

                            if (NewText != null)
                            {
                                NewText.gameObject.SetActive(true);
                            }

                            // Star cards skip the new and upgrade markers.
                            if (currCard != null && !currCard.Proto.IsStarCard)
                            {
                                // A card counts as new when it is at 1 star and every token it
                                // holds came from this reward. Example: TokenCount 5 with
                                // CountAdded 5.
                                if (currCard.Stars == 1 && CountAdded == currCard.TokenCount)
                                {
                                    IsNewCard = true;
                                }

                                if (IsNewCard)
                                {
                                    // "New!" goes beside the rarity text when that text is
                                    // non-empty (such as "HERO"), otherwise on the standalone
                                    // label.
                                    if (RarityText.text != string.Empty)
                                    {
                                        RarityNewText.SetText("New!");

                                        RarityNewParticles.gameObject.SetActive(true);
                                    }
                                    else
                                    {
                                        NewText.SetText("New!");

                                        NewParticles.gameObject.SetActive(true);
                                    }
                                }

                                // The upgrade highlight shows once the held tokens reach the
                                // amount needed for the current level.
                                if ((float)currCard.TokenCount >= currCard.Proto.GetTokensForLevel(currCard.Stars))
                                {
                                    LevelUpgradeBackground.gameObject.SetActive(true);
                                    LevelUpgradeParticles.gameObject.SetActive(true);
                                }
                                else
                                {
                                    LevelUpgradeBackground.gameObject.SetActive(false);
                                    LevelUpgradeParticles.gameObject.SetActive(false);
                                }

                                if (!LeanTween.isTweening(gameObject))
                                {
                                    ShowLevel();
                                }
                            }
                        });

                    });

                    // The card's button stops playing its click sound once the card has flipped.
                    var button = gameObject.GetComponent<BFButton>();
                    if (button != null)
                    {
                        button.ButtonSound = BFButton.ButtonTypes.None;
                    }

                    // Set at the midpoint, so a click during the rest of the animation already
                    // takes the flipped path.
                    _flipped = true;

                    // Each dialog whose rewards panel is visible is told that this card's reveal
                    // has ended.
                    if (_dialog != null && _dialog.RewardsPanel.activeInHierarchy)
                    {
                        _dialog.EndCardRowReveal();                        
                    }
                    
                    if (_chestDialog != null && _chestDialog.RewardsPanel.activeInHierarchy)
                    {
                        _chestDialog.EndCardRowReveal();                        
                    }

                    // The event carries the dialog's name and the card object's name. This needs
                    // at least one of the two dialogs to be set.
                    var containerId = _dialog != null ? _dialog.name : _chestDialog.name;
                    EVVONEX.Anvil.Anvil.ActiveUX.QuestManager.FireEvent(new EventDescription("rewardCardFlip", containerId, name, string.Empty));
                });
            });
        }
    }

    /// <summary>
    /// Fires the animator dissolve, hides labels, effects and shadows, and dissolves each card
    /// renderer over Duration. It uses the instances and colours that SetFrame and SetCardIcon set
    /// up.
    /// </summary>
    public void DisintegrateCard(float Duration)
    {
        FrameAnim.SetTrigger(dissolveTriggerId);      
        
        Name.gameObject.SetActive(false);
        StarsPanel.gameObject.SetActive(false);
        RarityText.gameObject.SetActive(false);
        RarityParticles.gameObject.SetActive(false);
        RarityNewText.gameObject.SetActive(false);
        RarityNewParticles.gameObject.SetActive(false);
        NewText.gameObject.SetActive(false);
        NewParticles.gameObject.SetActive(false);
        RarityFx.gameObject.SetActive(false);
        CardShadow.SetActive(false);
        CardBackShadow.SetActive(false);

        var NamePlateRender = NamePlate.GetComponentInChildren<Renderer>();
        if (NamePlateRender != null)
        {
            // The colour and icon variants put the tint or texture into the dissolve block. Each
            // frame sets the whole block, so without this the plate, frame, decor and face would
            // lose their look during the dissolve.
            DisintegrateItem(NamePlateRender, namePlateColorId, NamePlateColor, Duration);
        }

        var FrameRender = Frame3D.GetComponentInChildren<Renderer>();
        if (FrameRender != null)
        {
            DisintegrateItem(FrameRender, baseColorId, RarityColor, Duration);
        }

        var FrameDecorRender = FrameDecor.GetComponentInChildren<Renderer>();
        if (FrameDecorRender != null)
        {
            DisintegrateItem(FrameDecorRender, decorColorId, ProgressionColor, Duration);
        }

        var RarityRenders = RarityBadge.GetComponentInChildren<Renderer>();
        if (RarityRenders != null)
        {
            DisintegrateItem(RarityRenders, Duration);
        }

        if (CardRender != null)
        {
            DisintegrateItem(CardRender, texId, Icon, Duration);
        }

        if (FrameBackRender != null)
        {
            DisintegrateItem(FrameBackRender, Duration);
        }
    }

    /// <summary>
    /// Tweens the shader's _Dissolve value from 0 to 1 over Duration, then disables the renderer.
    /// Renderers whose material lacks that property are left untouched.
    /// </summary>
    public void DisintegrateItem(Renderer Renderer, float Duration)
    {
        // One block is reused for the whole tween, and only the dissolve value changes between
        // frames.
        MaterialPropertyBlock _MatBlock = new MaterialPropertyBlock();

        if (!Renderer.material.HasProperty(dissolveId))
        {
            return;
        }

        LTDescr dissolveItem = LeanTween.value(Renderer.gameObject, 0f, 1f, Duration).setOnUpdate((float _dissolve) =>
        {
            _MatBlock.SetFloat(dissolveId, _dissolve);
            Renderer.SetPropertyBlock(_MatBlock);

        });
        dissolveItem.setOnComplete(() =>
        {
            // The renderer can be destroyed before the tween ends, and then it is left as it is.
            if (Renderer == null)
            {
                return;
            }

            Renderer.enabled = false;
        });
    }

    /// <summary>
    /// Same dissolve, with the given hex colour kept on the block throughout.
    /// </summary>
    public void DisintegrateItem(Renderer Renderer, int Id, string HexColor, float Duration)
    {
        MaterialPropertyBlock _MatBlock = new MaterialPropertyBlock();

        if (!Renderer.material.HasProperty(dissolveId))
        {
            return;
        }

        _MatBlock.SetColor(Id, UIHelpers.HexToColor(HexColor));

        LTDescr dissolveItem = LeanTween.value(Renderer.gameObject, 0f, 1f, Duration).setOnUpdate((float _dissolve) =>
        {
            _MatBlock.SetFloat(dissolveId, _dissolve);
            Renderer.SetPropertyBlock(_MatBlock);

        });
        dissolveItem.setOnComplete(() =>
        {
            if (Renderer == null)
            {
                return;
            }

            Renderer.enabled = false;
        });
    }

    /// <summary>
    /// Same dissolve, with the sprite's texture kept on the block so the card face keeps its icon.
    /// </summary>
    public void DisintegrateItem(Renderer Renderer, int Id, Sprite Icon, float Duration)
    {
        MaterialPropertyBlock _MatBlock = new MaterialPropertyBlock();

        if (!Renderer.material.HasProperty(dissolveId))
        {
            return;
        }

        _MatBlock.SetTexture(Id, Icon.texture);

        LTDescr dissolveItem = LeanTween.value(Renderer.gameObject, 0f, 1f, Duration).setOnUpdate((float _dissolve) =>
        {
            _MatBlock.SetFloat(dissolveId, _dissolve);
            Renderer.SetPropertyBlock(_MatBlock);

        });
        dissolveItem.setOnComplete(() =>
        {
            if (Renderer == null)
            {
                return;
            }

            Renderer.enabled = false;
        });
    }

    #endregion
    #region Hold Detection
    public void OnPointerDown(PointerEventData eventData)
    {
        PointerDown = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        PointerDown = false;
    }

    /// <summary>
    /// Set during the flip when the new-card rule holds, and also forced true by nothing else in
    /// this class.
    /// </summary>
    bool IsNewCard;

    /// <summary>
    /// Counts hold time while the card is pressed. After 0.3 s on a flipped card it clears both the
    /// press and the timer. The timer is only cleared there, so shorter presses add up across
    /// presses.
    /// </summary>
    void Update()
    {
        if (PointerDown)
        {
            _timePointerDown += Time.deltaTime;
            if (_timePointerDown > 0.3f && _flipped)
            {
                PointerDown = false;

                _timePointerDown = 0f;

                if (_dialog == null && _chestDialog)
                {
                    return;
                }
            }
        }
    }
    #endregion
    #region Events 

    /// <summary>
    /// Forwards the shake to the top ChestRewardDialog. When there is none, no shake happens.
    /// </summary>
    private void ShakeCamera(float duration, float magnitude, float delay, float rampIn, float rampOut)
    {
        var RTSBUM = EVVONEX.Anvil.Anvil.ActiveUX as EVVONEX.UX.RTS.RTSBuildModeUX;
        if (RTSBUM == null && RTSBUM)
        {
            return;
        }

        var topDialog = UIManager.Instance.GetTopDialog<ChestRewardDialog>();

        if (topDialog != null)
        {
            topDialog.ShakeCamera(duration, magnitude, delay, rampIn, rampOut);
        }
    }

    #endregion
}
