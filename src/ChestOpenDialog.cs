/*
 * Runs a 3D chest-opening reward screen. Setup adds resource rewards into gold, gems and wood
 * widget totals and merges duplicate card rewards into token counts. It then shuffles the cards,
 * builds column anchors and the background scene, and loads the chest, buckle and card prefabs
 * asynchronously. StartShowRewards runs once the assets have loaded and the dialog is showing,
 * started by whichever of the load callback or Show happens last. It fades in, plays the chest
 * animation, flies resource doobers to the widgets and deals the cards. Each row is flipped by
 * clicks, then animated into the collection, and SetupNextRewards promotes the next row until none
 * remain and the dialog exits. LeanTween ids are kept so Cleanup can cancel pending tweens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EVVONEX;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Unity;
using EVVONEX.UX.RTS;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class ChestOpenDialog : DialogBaseWorld
{
    /// <summary>
    /// Passed to Setup as an untyped object. Setup rewrites CurRewards in place into merged card
    /// rewards only. A null Chest selects the default prefab paths. ExitDialog invokes callback.
    /// </summary>
    [Serializable]
    public class SetupData
    {
        public List<RandomItemResult> CurRewards;
        public List<RandomItemResult> NewRewards;
        public ProtoChest Chest;
        
        public bool FTUEStarterQuest;
        /// <summary>
        /// When non-null, Setup reads the gold, gems and wood entries, so all three keys must be
        /// present.
        /// </summary>
        public Dictionary<RTSResource, EVVONEX.Core.Math.FixedPointNumber> ResourceBefore;

        public Action callback;
    }

    #region UI
    [Header("UI")]
    public CanvasGroup ScreenFade;
    public CanvasGroup ResourcePanel;
    public ResourceWidgetAnvil GoldWidget;
    public ResourceWidgetAnvil WoodWidget;
    public ResourceWidgetAnvil GemsWidget;
    /// <summary>
    /// The Added fields are summed from resource rewards in Setup. The Actual fields are the sim's
    /// current amounts, and ShowResourceRewards animates the widgets to them.
    /// </summary>
    private int goldAdded;
    private int goldActual;
    private int gemsAdded;
    private int gemsActual;
    private int woodAdded;
    private int woodActual;
    #endregion UI

    #region Scene
    [Header("Scene")]
    public Color AmbientColor = Color.gray;
    public GameObject BackgroundPrefab;
    private GameObject background;
    private Camera backgroundCamera;
    private Animator backgroundAnim;
    private GameObject chestContainer;
    private GameObject dooberSpawnPoint;
    private GameObject chest;
    private GameObject buckle;
    private Animator chestAnim;
    /// <summary>
    /// Captured in Setup before SetupLight overwrites RenderSettings, so that RestoreLight can put
    /// the scene lighting back.
    /// </summary>
    private AmbientMode prevAmbientMode;
    private Color prevAmbientColor;
    #endregion Scene

    #region AnimationTrigger
    /// <summary>
    /// Animator trigger hashes computed once per instance, so that SetTrigger calls avoid string
    /// lookups.
    /// </summary>
    private readonly int readyTriggerId = BFAnimatorUtils.StringToHash("Ready");
    private readonly int openTriggerId = BFAnimatorUtils.StringToHash("Open");
    private readonly int chestLandTriggerId = BFAnimatorUtils.StringToHash("ChestLand");
    private readonly int moveCamId = BFAnimatorUtils.StringToHash("LookAtCards");
    #endregion

    #region RewardsPanel
    [Header("Rewards Panel")]
    private List<RandomItemResult> packRewards;
    [Range(1, 10)] public int CardsPerRow = 5;
    /// <summary>
    /// Filled in Setup. For example, 12 rewards at 5 per row give TotalRows 3 and QueuedCards 7.
    /// QueuedCards goes negative when fewer cards than one row exist.
    /// </summary>
    public int TotalRewards = -1;
    public int TotalRows = 1;
    public int QueuedCards = -1;
    /// <summary>
    /// Transforms of the current row's cards after SetupPlayableCard prepares them. Clicks, reveal
    /// checks and the add-to-collection animation all iterate this list.
    /// </summary>
    public List<Transform> ActiveCards;
    public Vector3 ColumnSpacing = new Vector3(150f, 55f, 200f);
    public float ColumnRotation = 5f;
    private List<Transform> cardColumns;
    public Vector3 RowBaseSpacing = new Vector3(0f, 0f, -125f);
    public Vector3 RowIncrSpacing = new Vector3(0f, 20f, 10f);
    public Vector3 OneCardSpacing = new Vector3(0f, -5f, -200f);
    public Vector3 ThreeCardSpacing = new Vector3(0f, -5f, -200f);
    public GameObject RewardsPanel;
    public RectTransform Center;
    public Transform DealingPos;  
    public RectTransform CardsContainer;
    [Range(0f, 2f)] public float RowDelay;
    [Range(0f, 2f)] public float ColumnDelay;
    public int CurrentRow;
    #endregion // end : RewardsPanel
    
    #region Assets
    public const string DefaultChestPath = "Cards/Chest/Chest_01";
    public const string DefaultBucklePath = "Cards/Chest/Chest_01_Buckle";
    public string CardPath;
    #endregion;

    #region InternalState
    /// <summary>
    /// Every instantiated card object in reward order. Index i matches packRewards[i] until rows
    /// are removed from both.
    /// </summary>
    private List<GameObject> cards;
    /// <summary>
    /// Ids of scheduled tweens. Cleanup cancels any that are still running.
    /// </summary>
    private List<int> mLeanTweenList = new List<int>();
    #endregion

    #region Sounds
    private readonly string cardPackOpenSound = "ui_chest_open";
    private readonly string cardSpreadSound = "ui_card_pack_drone";
    private readonly string addToCollectionSound = "ui_card_pack_add_to_collection";
    private readonly string addToCollectionFXSound = "ui_card_pack_add_to_collection_02";
    private AudioObject fanCardSound;
    #endregion

    #region StateFlags
    /// <summary>
    /// DoNotContinue is true while the current row still needs flipping. CardsDealing is true
    /// during dealing and during the add-to-collection animation, and while it is set
    /// ClickRewardsPanel ignores clicks.
    /// </summary>
    public bool DoNotContinue;
    public bool CardsDealing;
    public bool pendingShowCards;
    public bool mFTUEStarterQuest;
    /// <summary>
    /// These two flags let either the asset-load callback or Show start the reveal, and guarantee
    /// it starts only once.
    /// </summary>
    private bool assetRequestsComplete;
    private bool sequenceStarted;
    #endregion
    
    #region LocalizationKeys
    private readonly string MultipleCardsAddedText = "Cards Added to Collection";
    private readonly string OneCardAddedText = "Card Added to Collection";
    #endregion

    // Doober data
    public GameObject AddCollectionFx;
    public TextMeshProUGUI ContinueText;
    public string SoundToPlayOnDooberCompletion = "ui_chest_gold"; // the sound that will be triggered once each doober animation completes.

    /// <summary>
    /// Layout positions and rotations of the first row, recorded in DealCardRow before the cards
    /// are moved to the dealing spot. MoveActiveRow tweens every later row back into these same
    /// slots.
    /// </summary>
    private List<Vector3> ActivePositions;
    private List<Vector3> ActiveRotations;

    // UITextData
    public TextMeshProUGUI CardsAddedText;

    // runtime data
    private SetupData mySetup;

    #region BaseOverrides
    /// <summary>
    /// The base receives a null callback; the caller's callback is instead run after all assets
    /// finish loading.
    /// </summary>
    public override void Setup(object setupData, Action callback)
    {
        base.Setup(setupData, null);

        mySetup = (SetupData)setupData;

        // Maps a card ProtoId to its index in prunedRewards, so repeated rewards for the same card
        // collapse into one entry.
        Dictionary<ProtoId, int> uniqueRewards = new Dictionary<ProtoId, int>();
        List<RandomItemResult> prunedRewards = new List<RandomItemResult>();

        var sim = Anvil.BuilderSim;
        ResourcePanel.gameObject.SetActive(false);
        GoldWidget.gameObject.SetActive(false);
        GemsWidget.gameObject.SetActive(false);
        WoodWidget.gameObject.SetActive(false);

        goldActual = sim.GetResourceAmount(RTSResource.gold).ToInt();
        gemsActual = sim.GetResourceAmount(RTSResource.gems).ToInt();
        woodActual = sim.GetResourceAmount(RTSResource.wood).ToInt();

        // Walks the rewards backwards. The resulting prunedRewards order does not matter because
        // ShuffleRewards reorders it.
        for (int i = mySetup.CurRewards.Count - 1; i >= 0; i--)
        {
            if (mySetup.CurRewards[i].Type == ProtoRandomItem.ItemType.resource)
            {
                ProtoResource protoResource = mySetup.CurRewards[i].ProtoAsResource;
                switch (protoResource.ResourceType)
                {
                    case RTSResource.gold:
                        goldAdded += mySetup.CurRewards[i].ItemQty;
                        GoldWidget.SetGameObjectActive(true);
                        break;
                    
                    case RTSResource.gems:
                        gemsAdded += mySetup.CurRewards[i].ItemQty;
                        GemsWidget.SetGameObjectActive(true);
                        break;
                    
                    case RTSResource.wood:
                        woodAdded += mySetup.CurRewards[i].ItemQty;
                        WoodWidget.SetGameObjectActive(true);
                        break;
                }
            }
            else if (mySetup.CurRewards[i].Type == ProtoRandomItem.ItemType.card)
            {                
                // A duplicate card adds its tokens (quantity times GetTokensToGrantForLevel for
                // its star) onto the first entry. For example, two rewards of quantity 1 worth 10
                // tokens each end as one entry with ItemQty 20.
                if (uniqueRewards.ContainsKey(mySetup.CurRewards[i].ProtoId))
                {
                    prunedRewards[uniqueRewards[mySetup.CurRewards[i].ProtoId]].ItemQty += mySetup.CurRewards[i].ItemQty * mySetup.CurRewards[i].ProtoAsCard.GetTokensToGrantForLevel(mySetup.CurRewards[i].Star);
                }
                else
                {
                    // The first occurrence has its ItemQty overwritten in place with the token
                    // count, so the shared RandomItemResult object changes meaning from copies to
                    // tokens.
                    mySetup.CurRewards[i].ItemQty = mySetup.CurRewards[i].ItemQty * mySetup.CurRewards[i].ProtoAsCard.GetTokensToGrantForLevel(mySetup.CurRewards[i].Star);
                    prunedRewards.Add(mySetup.CurRewards[i]);
                    uniqueRewards.Add(mySetup.CurRewards[i].ProtoId, prunedRewards.Count - 1);
                }
            }
        }
            
        // Widgets start at the pre-reward amounts, either as given or derived by subtraction.
        if (mySetup.ResourceBefore != null)
        {
            GoldWidget.UpdateValue(mySetup.ResourceBefore[RTSResource.gold].ToInt(), true);
            GemsWidget.UpdateValue(mySetup.ResourceBefore[RTSResource.gems].ToInt(), true);
            WoodWidget.UpdateValue(mySetup.ResourceBefore[RTSResource.wood].ToInt(), true);
        }
        else
        {
            // For example, 1200 gold now and 200 added makes the widget start at 1000.
            GoldWidget.UpdateValue(goldActual - goldAdded, true);
            GemsWidget.UpdateValue(gemsActual - gemsAdded, true);
            WoodWidget.UpdateValue(woodActual - woodAdded, true);
        }
        // From here CurRewards holds only merged card rewards; resource rewards are dropped from
        // it.
        mySetup.CurRewards = prunedRewards;
        
        RTSBuildModeUX overworldUX = Anvil.ActiveUX as RTSBuildModeUX;
        if (overworldUX != null)
        {
            overworldUX.CanPlaceBuildingDirty = true;
        }
        
        Anvil.ActiveUX.OverlayDialog.gameObject.SetActive(false);
        if (UIManager.Instance.GetTopDialog<PlaceCardOverlay>() != null)
        {
            UIManager.Instance.GetTopDialog<PlaceCardOverlay>().gameObject.SetActive(false);
        }

        // ShuffleRewards must run before the counts below and before SetCardColumns, because both
        // read packRewards.
        ShuffleRewards();
        mFTUEStarterQuest = mySetup.FTUEStarterQuest;        

        TotalRewards = packRewards.Count;
        TotalRows = Mathf.CeilToInt((float)TotalRewards / (float)CardsPerRow);
        QueuedCards = TotalRewards - CardsPerRow;

        // The card asset callback in RequestAssets parents cards under these columns, so the
        // columns must exist first.
        SetCardColumns();

        // Captured before Show calls SetupLight.
        prevAmbientMode = RenderSettings.ambientMode;
        prevAmbientColor = RenderSettings.ambientLight;
        
        SetupBackground();
        
        // When loading completes, the reveal starts here only if Show has already run; otherwise
        // Show starts it.
        RequestAssets(() =>
        {
            if (!sequenceStarted && IsShowing)
            {
                StartShowRewards();
            }
            if (callback != null) {
                callback();
            }
        });
        cards = new List<GameObject>();
        ActiveCards = new List<Transform>();
        ActivePositions = new List<Vector3>();
        ActiveRotations = new List<Vector3>();
    }
    #endregion
    
    #region Init
    /// <summary>
    /// Builds the background scene inactive and caches its animator, camera and anchor children.
    /// Show activates it and Cleanup destroys it.
    /// </summary>
    private void SetupBackground()
    {
        background = Instantiate(BackgroundPrefab);
        backgroundAnim = background.GetComponent<Animator>();
        backgroundCamera = background.GetComponentInChildren<Camera>();
        chestContainer = background.GetNamedChild("ChestContainer");
        dooberSpawnPoint = background.GetNamedChild("DooberSpawnPoint");
        background.SetActive(false);
    }

    /// <summary>
    /// Keeps only card rewards and shuffles them, which randomises both row membership and deal
    /// order.
    /// </summary>
    private void ShuffleRewards()
    {
        packRewards = new List<RandomItemResult>();
        foreach (RandomItemResult reward in mySetup.CurRewards)
        {
            if (reward.Type == ProtoRandomItem.ItemType.card)
            {
                packRewards.Add(reward);
            }
        }

        packRewards.Shuffle();
    }

    /// <summary>
    /// A proto of type Card is swapped for its AssociatedProto before display. The quantity passed
    /// is the token count computed in Setup.
    /// </summary>
    private void SetupCardProtoData(RandomItemResult reward, PlayableCard3D cardButton)
    {
        ProtoCard card = (ProtoCard)reward.ProtoId.Proto;

        if (card.Type == ProtoCard.CardProtoType.Card)
        {
            card = (ProtoCard)card.AssociatedProto;
        }

        cardButton.SetupForRewards(card, null, reward.ItemQty, 1);

    }
    
    /// <summary>
    /// Drops the row just shown. With 12 rewards at 5 per row, the lists go from 12 to 7 to 2, and
    /// then both are cleared, which makes SetupNextRewards end the reveal.
    /// </summary>
    private void UpdateQueuedRewards() // used to update the queud rewards and remove the current row. 
    {
        if (packRewards.Count <= CardsPerRow)
        {
            packRewards.Clear();
            cards.Clear();
        }
        else
        {
            QueuedCards -= CardsPerRow;
            cards.RemoveRange(0, CardsPerRow);
            packRewards.RemoveRange(0, CardsPerRow);
        }
    }

    /// <summary>
    /// Skips objects without a PlayableCard3D and indexes past the remaining rewards, so short
    /// final rows stay unset.
    /// </summary>
    private void SetupPlayableCard(GameObject card, int index)
    {
        PlayableCard3D cardComp = card.GetComponent<PlayableCard3D>();

        if (cardComp == null || index >= packRewards.Count) { return; }
        SetupCardProtoData(packRewards[index], cardComp);
        SetCardInteractable(card, true);
        cardComp.SetFrame(null);
        ActiveCards.Add(card.transform);
    }

    /// <summary>
    /// Clicking is toggled through the Image's raycastTarget.
    /// </summary>
    private void SetCardInteractable(GameObject card, bool interactable)
    {
        Image cardImage = card.GetComponent<Image>();
        if (cardImage == null) { return; }
        cardImage.raycastTarget = interactable;
    }
    
    /// <summary>
    /// Stops the looping deal sound started in StartChestOpen. Clearing the reference makes repeat
    /// calls do nothing.
    /// </summary>
    public void StopCardSound()
    {
        if (fanCardSound != null)
        {
            BFAudioManager.StopSound(fanCardSound);
            fanCardSound = null;
        }
    }

    private void SetupLight()
    {
        RenderSettings.ambientMode = AmbientMode.Flat;
        RenderSettings.ambientLight = AmbientColor;
    }

    private void RestoreLight()
    {
        RenderSettings.ambientMode = prevAmbientMode;
        RenderSettings.ambientLight = prevAmbientColor;
    }
    
    /// <summary>
    /// Issues the chest, buckle and card requests on one cache and marks completion in its
    /// WaitForRequests callback. A request whose error is non-empty leaves its object unset.
    /// </summary>
    private void RequestAssets(Action callback)
    {
        string chestPath = string.Empty;
        string bucklePath = string.Empty;

        if (mySetup.Chest != null)
        {
            chestPath = mySetup.Chest.Chest3DPrefabName;
            bucklePath = mySetup.Chest.ChestBuckle3DPrefabName;
        }
        else
        {
            chestPath = DefaultChestPath;
            bucklePath = DefaultBucklePath;
        }
        AssetRequestCache cache = new AssetRequestCache();
        cache.RequestAsset<GameObject>(chestPath, req =>
        {
            if (string.IsNullOrEmpty(req.error))
            {
                chest = Instantiate(req.asset, chestContainer.transform, false);
                chestAnim = chest.GetComponentInChildren<Animator>(true);
                chest.SetActive(false);
                chest.transform.localScale = Vector3.one;
                chest.transform.localPosition = Vector3.zero;
            }
        });

        cache.RequestAsset<GameObject>(bucklePath, req =>
        {
            if (string.IsNullOrEmpty(req.error))
            {
                // The buckle is parented under the chest child named "lock", so it depends on the
                // chest object having been instantiated.
                buckle = Instantiate(req.asset, ELSANIA_Prefab.FindDeepChild(chest.transform, "lock"), false);
                buckle.SetActive(true);
                buckle.transform.localScale = Vector3.one;
                buckle.transform.localPosition = Vector3.zero;
            }
        });

        cache.RequestAsset<GameObject>(CardPath, req =>
        {
            if (string.IsNullOrEmpty(req.error))
            {
                // One card object per reward; InitCard parents, positions and registers each.
                for (int i = 0; i < TotalRewards; i++)
                {
                    var newCard = Instantiate(req.asset);
                    InitCard(newCard, i);
                }
            }
        });
        
        cache.WaitForRequests(complete =>
        {
            assetRequestsComplete = true;
            if (callback != null)
            {
                callback();
            }
        });
    }
    #endregion Init
            
    #region Events
    /// <summary>
    /// The exit button advances the reveal through the click handler instead of closing the dialog.
    /// </summary>
    public override void OnExitButtonClicked() { 
        ClickRewardsPanel();
    }

    /// <summary>
    /// Runs the setup callback before the base exit logic.
    /// </summary>
    public void ExitDialog()
    {
        if (mySetup.callback != null)
        {
            mySetup.callback();
        }
        base.OnExitButtonClicked();
    }

    /// <summary>
    /// In the starter-quest flow, a load screen is pushed that the dialog named BattleOverlay is
    /// set to pop.
    /// </summary>
    public void EndRewardsReveal()
    {
        RewardsPanel.SetActive(false);

        if (mFTUEStarterQuest)
        {
            UIManager.Instance.PushLoadScreen(string.Empty, 0f);
            UIManager.Instance.DialogNameToPopLoadScreen = "BattleOverlay";
        }

        packRewards.Clear();
        ExitDialog();
    }
    
    /// <summary>
    /// Handles two click states. While the row is unrevealed, a click flips every unrevealed card.
    /// Only when every card was already revealed before this click does it start the add sequence.
    /// Once EndCardRowReveal has cleared DoNotContinue, a click starts the add sequence directly.
    /// </summary>
    public void ClickRewardsPanel()
    {
        if (DoNotContinue && !CardsDealing)
        {
            int cardsRevealed = 0;
            for (int i = 0; i < ActiveCards.Count; i++)
            {
                GameObject card = ActiveCards[i].gameObject;
                // A destroyed card object aborts the whole click.
                if (card == null)
                {
                    return;
                }

                PlayableCard3D cardComp = card.GetComponent<PlayableCard3D>();
                if (cardComp.Revealed)
                {
                    cardsRevealed++;
                }

                if (cardComp != null && !cardComp.Revealed)
                {
                    cardComp.ClickFlipReward();
                }
            }

            if (cardsRevealed == ActiveCards.Count)
            {
                StartAddCardsSequence();
            }
        }
        else if (!DoNotContinue && !CardsDealing)
        {
            StartAddCardsSequence();
        }
    }
    #endregion

    #region IDialog
    /// <summary>
    /// Undoes what Show changed: lighting, chest, background and terrain visibility.
    /// </summary>
    public override void Hide()
    {
        base.Hide();
        RestoreLight();

        if (chest != null)
        {
            chest.gameObject.SetActive(false);
        }

        if (background != null)
        {
            background.gameObject.SetActive(false);
        }
        
        if (Anvil.ActiveUX != null && Anvil.ActiveUX.TerrainVisual != null && Anvil.ActiveUX.TerrainVisual.CameraGroundTransform != null)
        {
            Anvil.ActiveUX.TerrainVisual.gameObject.SetActive(true);
            Anvil.ActiveUX.TerrainVisual.CameraGroundTransform.SetActive(true);
        }
    }

    /// <summary>
    /// Sets the dialog camera's field of view to 30 degrees.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        Camera.fieldOfView = 30.0f;
    }
    
    /// <summary>
    /// Swaps the world view for the chest scene. The screen fade starts fully opaque until
    /// StartShowRewards fades it out.
    /// </summary>
    public override void Show()
    {
        base.Show();
        Anvil.ActiveUX.TerrainVisual.CameraGroundTransform.SetActive(false);
        Anvil.ActiveUX.TerrainVisual.gameObject.SetActive(false);
        background.SetActive(true);
        ScreenFade.gameObject.SetActive(true);

        ScreenFade.alpha = 1;
        SetupLight();
        UIManager.Instance.PopLoadScreen(0.5f);
        // World map dialogs are hidden if one is on top; otherwise the build-mode overlay is
        // hidden.
        if (UIManager.Instance.GetTopDialog<WorldMapDialog>())
        {
            List<WorldMapDialog> dialogs = UIManager.Instance.GetAllDialog<WorldMapDialog>();
            if (dialogs.Count > 0)
            {
                for(int i = 0; i < dialogs.Count; i++)
                    dialogs[i].gameObject.SetActive(false);
            }
        }
        else
        {
            Anvil.ActiveUX.OverlayDialog.gameObject.SetActive(false);
        }
        if (UIManager.Instance.IsDialogOnStack<CampaignMenu>())
        {
            UIManager.Instance.GetTopDialog<CampaignMenu>().gameObject.SetActive(false);
        }
        if (UIManager.Instance.IsDialogOnStack<ShareDialog>())
        {
            UIManager.Instance.GetTopDialog<ShareDialog>().gameObject.SetActive(false);
        }
        
        RTSBaseModeUX.UseRoomAmbientSounds = true;

        // Starts the reveal here when the assets finished loading before the dialog was shown.
        if (!sequenceStarted && assetRequestsComplete)
        {
            StartShowRewards();
        }
    }
    /// <summary>
    /// Re-hides the world map or overlay when focus returns to this dialog.
    /// </summary>
    public override void OnFocused()
    {
        base.OnFocused();
        if (UIManager.Instance.GetTopDialog<WorldMapDialog>() != null)
        {
            UIManager.Instance.GetTopDialog<WorldMapDialog>().gameObject.SetActive(false);
        }
        else
        {
            Anvil.ActiveUX.OverlayDialog.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Destroys the background, which also removes doobers parented to it. It cancels registered
    /// tweens that are still active and stops the deal sound.
    /// </summary>
    public override void Cleanup()
    {
        base.Cleanup();
        RestoreLight();

        if (background != null)
        {
            Destroy(background.gameObject);
        }
        
        // A null description means the tween no longer exists; only toggled ones are cancelled.
        foreach (int lTween in mLeanTweenList)
        {
            LTDescr desc = LeanTween.description(lTween);
            if (desc != null && desc.toggle)
            {
                desc.cancel();
            }
        }

        if (!UIManager.Instance.IsDialogOnStack<ShopDialog>()) //prevents the isometric camera from returning when opening rewards via Chest Shop
        {
            RTSBaseModeUX.UseRoomAmbientSounds = false;
        }

        // While the FTUE is incomplete, the shop and reward chest dialogs are popped as well.
        if (!Anvil.BuilderSim.QuestManager.IsFTUEComplete)
        {
            if (UIManager.Instance.IsDialogOnStack<ShopDialog>())
            {
                UIManager.Instance.PopDialog<ShopDialog>();
            }
            if (UIManager.Instance.IsDialogOnStack<RewardChestDialog>())
            {
                UIManager.Instance.PopDialog<RewardChestDialog>();
            }
        }

        StopCardSound();
    }
    #endregion
    
    #region Anims
    public void MoveCamera()
    {
        backgroundAnim.SetTrigger(moveCamId);
    }

    /// <summary>
    /// Spreads count doober spawns evenly over duration seconds, with count clamped to at least 1.
    /// For example, 10 doobers over 1 second spawn every 0.1 s. Count still drops when
    /// backgroundCamera is missing, so the coroutine always finishes.
    /// </summary>
    private IEnumerator ResourceDooberSequence(int count, float duration, ResourceWidgetAnvil resourceWidget, string dooberPrefabName)
    {
        Vector3 dooberStartPoint = dooberSpawnPoint.transform.position; 
        GameObject dooberPrefab = Resources.Load<GameObject>(dooberPrefabName);

        count = Mathf.Max(count, 1);
        float delay = duration / count;

        float spawnTimer = delay;

        WaitForEndOfFrame waitFrame = new WaitForEndOfFrame();
        // Each offset is a random point in the unit sphere scaled per axis, giving a flat
        // ellipsoid around the spawn point.
        Vector3 spawnRange = new Vector3(0.5f, 0.07f, 0.25f); //with the current setup, the x should be half of the width and y/z doesn't matter

        if (dooberPrefab != null)
        {
            while (count > 0)
            {
                delay -= Time.deltaTime;

                // Catches up after long frames. With a 0.1 s interval and a 0.25 s first frame,
                // delay goes 0.1 to -0.15, so two doobers spawn and delay ends at 0.05.
                while (delay <= 0)
                {
                    Vector3 spawnOffset = UnityEngine.Random.insideUnitSphere;
                    spawnOffset.Scale(spawnRange);
                    
                    if (backgroundCamera != null)
                    {
                        Doober doober = Doober.Spawn(dooberPrefab, dooberStartPoint + spawnOffset, resourceWidget, Camera, UnityEngine.Random.Range(0.5f, 0.8f), backgroundCamera, 4.0f, SoundToPlayOnDooberCompletion);
                        if (doober != null)
                        {
                            // Parented to the background so that destroying the background in
                            // Cleanup removes it.
                            doober.transform.SetParent(background.transform, true);
                        }
                    }

                    count--;
                    delay += spawnTimer;
                }
                yield return waitFrame;
            }
        }
    }
    #endregion
    
    #region RewardsPanel
    /// <summary>
    /// Guarded by sequenceStarted so it runs once. It fires the openCardPack quest event, and with
    /// no cards it exits straight away. Otherwise it fades the screen out over 0.5 s, then lands
    /// and opens the chest. Resource rewards show at 1.85 s and the camera moves at 2.2 s after the
    /// fade.
    /// </summary>
    public void StartShowRewards()
    {
        if (sequenceStarted) { return; }
        
        sequenceStarted = true;
        RTSBuildModeUX overworldUX = Anvil.ActiveUX as RTSBuildModeUX;
        if (overworldUX != null)
        {
            overworldUX.QuestManager.FireEvent(new EventDescription("openCardPack", string.Empty, string.Empty, string.Empty));
        }
        
        if (packRewards.Count == 0)
        {
            ScreenFade.gameObject.SetActive(false);
            EndRewardsReveal();
            return;
        }

        CardsDealing = true;

        ProtoPropertyBag textProps = RTSData.LoadedData.GetProtoObject<ProtoPropertyBag>("ui_reward_screen_text", false);
        ContinueText.SetText(textProps.GetString("newCardsText"));

        BFAudioManager.PlaySound(cardPackOpenSound);

        LTDescr lTween = LeanTween.value(ScreenFade.gameObject, val => { ScreenFade.alpha = val; }, 1f, 0f, 0.5f);

        lTween.setOnComplete(() =>
        {
            ScreenFade.gameObject.SetActive(false);
            RewardsPanel.SetActive(true);
            bool isNewPlayer = !Anvil.BuilderSim.QuestManager.IsFTUEComplete;
            
            chest.SetActive(true); 
            chestAnim.SetTrigger(readyTriggerId); 
		    // The background's land trigger follows the chest's ready trigger by 0.3667 s.
		    LeanTween.delayedCall(0.3667f, () => backgroundAnim.SetTrigger(chestLandTriggerId));

            // Set for players who have not finished the FTUE.
            if (isNewPlayer) { pendingShowCards = true; }
            StartChestOpen();
           
            mLeanTweenList.Add(LeanTween.delayedCall(1.85f, ShowResourceRewards).id);
            mLeanTweenList.Add(LeanTween.delayedCall(2.2f, MoveCamera).id);
        });
        mLeanTweenList.Add(lTween.id);
    }
    
    /// <summary>
    /// Runs after each add-to-collection sequence. It drops the shown row, destroys its objects,
    /// prepares the next CardsPerRow cards from the front of cards and tweens them into the first
    /// row's slots.
    /// </summary>
    public void SetupNextRewards()
    {
        UpdateQueuedRewards();

        if (packRewards.Count == 0)
        {
           EndRewardsReveal();
           return;
        }

        ProtoPropertyBag textProps = RTSData.LoadedData.GetProtoObject<ProtoPropertyBag>("ui_reward_screen_text", false);
        ContinueText.SetText(textProps.GetString("newCardsText"));
        ContinueText.gameObject.SetActive(true);

        // These objects were already removed from cards by UpdateQueuedRewards, so only
        // ActiveCards still references them.
        for (int i = 0; i < ActiveCards.Count; i++)
        {
            if (ActiveCards[i].gameObject != null)
            {
                Destroy(ActiveCards[i].gameObject);
            }
        }
        ActiveCards.Clear();

        // The last row may be shorter than CardsPerRow.
        int totalActive = Mathf.Min(packRewards.Count, CardsPerRow);
        for (int i = 0; i < totalActive; i++)
        {
            GameObject card = cards[i].gameObject;
            if (card == null)
            {
                return;
            }
            SetupPlayableCard(card, i);
        }
        MoveActiveRow();
    }

    /// <summary>
    /// Triggers the chest open animation and starts the looping deal sound. Cards are dealt 1.9 s
    /// later.
    /// </summary>
    private void StartChestOpen()
    {
        ProtoPropertyBag textProps = RTSData.LoadedData.GetProtoObject<ProtoPropertyBag>("ui_reward_screen_text", false);
        ContinueText.SetText(textProps.GetString("newCardsText"));

        fanCardSound = BFAudioManager.PlaySound(cardSpreadSound);

        if (chestAnim != null)
        {
            chestAnim.SetTrigger(openTriggerId);
        }

        mLeanTweenList.Add(LeanTween.delayedCall(1.9f, DealCards).id);
    }

    /// <summary>
    /// Deals rows from last to first. For example, RowDelay 0.2, 3 rows, ColumnDelay 0.1 and 5 per
    /// row give 0.4 + 0.4 = 0.8 s before EndDealCards enables clicks. The front row slides into
    /// place at 1.5 s.
    /// </summary>
    private void DealCards()
    {
        for (int i = TotalRows; i > 0; i--)
        {
            DealCardRow(i - 1);
        }

        float totalDelay = (RowDelay * (TotalRows - 1)) + (ColumnDelay * (CardsPerRow - 1));
        LTDescr lTweenEnd = LeanTween.delayedCall(totalDelay, EndDealCards);
        mLeanTweenList.Add(lTweenEnd.id);
        mLeanTweenList.Add(LeanTween.delayedCall(1.5f, MoveActiveRow).id);
    }

    /// <summary>
    /// Moves each card of a row to a dealing spot at DealingPos height and depth, with x divided by
    /// CardsPerRow, and adds a tilt of j+1 degrees about y. Only row 0 is made playable and has its
    /// layout recorded; other rows are made non-clickable. Stops at the end of cards.
    /// </summary>
    private void DealCardRow(int row)
    {
        for (int j = 0; j < CardsPerRow; j++)
        {
            int index = (CardsPerRow * row) + j;
            if (index >= cards.Count || index < 0) { return; }
            GameObject card = cards[index].gameObject;

            if (card == null)
            {
                return;
            }

            Vector3 startPos = card.transform.localPosition;
            Vector3 startRot = card.transform.localEulerAngles;

            Vector3 hidePos = new Vector3(card.transform.position.x / CardsPerRow, DealingPos.position.y, DealingPos.position.z);
            Vector3 rotOffset = new Vector3(0f, j + 1f, 0f);

            if (row != 0)
            {
                SetCardInteractable(card, false);
            }
            else
            {   
                SetupPlayableCard(card, index);
                ActivePositions.Add(startPos);
                ActiveRotations.Add(startRot);
            }

            card.transform.position = hidePos;
            card.transform.localEulerAngles = card.transform.localEulerAngles + rotOffset;
            card.SetActive(true);
        }
    }

    /// <summary>
    /// Tweens the first CardsPerRow entries of cards into the recorded slots, with times growing by
    /// column. With ColumnDelay 0.1 the cards take 0.1, 0.2 … 0.5 s.
    /// </summary>
    public void MoveActiveRow()
    {
        for (int i = 0; i < CardsPerRow; i++)
        {
            int index = i;
            if (index >= cards.Count || index < 0) { return; }
            GameObject card = cards[index].gameObject;

            if (card == null)
            {
                return;
            }

            float moveTime = ColumnDelay * (i + 1);
            UIHelpers.MoveRotateCard(card, ActiveRotations[index], ActivePositions[index], moveTime, moveTime, 0f, LeanTweenType.easeInOutExpo, LeanTweenType.easeInBack);
        }
    }

    /// <summary>
    /// Dealing is over: the continue text shows and clicks now flip cards.
    /// </summary>
    public void EndDealCards()
    {
        ContinueText.gameObject.SetActive(true);
        DoNotContinue = true;
        CardsDealing = false;
    }

    /// <summary>
    /// Returns while any visible active card is still face down. After the last flip it switches to
    /// the continue text and clears DoNotContinue so that the next click adds the row.
    /// </summary>
    public void EndCardRowReveal()
    {
        for (int i = 0; i < ActiveCards.Count; i++)
        {
            PlayableCard3D cardComp = ActiveCards[i].GetComponent<PlayableCard3D>();
            if (cardComp.gameObject.activeInHierarchy && !cardComp.Revealed)
            {
                return;
            }
        }

        ProtoPropertyBag textProps = RTSData.LoadedData.GetProtoObject<ProtoPropertyBag>("ui_reward_screen_text", false);
        ContinueText.SetText(textProps.GetString("continueText"));

        DoNotContinue = false; // revealed all cards, go to add card flow
    }

    /// <summary>
    /// Flies the current row into the collection. With several cards they gather for 0.75 s; a
    /// single card goes straight to hiding. The text flyoff and effect start at 0.75 + 0.65 × 0.35
    /// = 0.9775 s (0.2275 s for one card), and EndAddCardsSequence follows 1.5 s later.
    /// </summary>
    public void StartAddCardsSequence()
    {
        StopCardSound();
        BFAudioManager.PlaySound(addToCollectionSound);
        if (ActiveCards == null)
        {
            return;
        }

        if (ActiveCards.Count <= 0)
        {
            return;
        }

        CardsDealing = true; // go back into cards dealing within sequence

        ContinueText.gameObject.SetActive(false);

        AddCollectionFx.SetActive(false);

        CardsAddedText.SetText(RTSData.LocString(OneCardAddedText));

        float cardInHandsTime = 0f;
        if (ActiveCards.Count > 1)
        {
            CardsAddedText.SetText(RTSData.LocString(MultipleCardsAddedText));
            cardInHandsTime = 0.75f;
        }

        float hideCardTime = 0.65f;

        // animate each active card.

        int middle = ActiveCards.Count / 2;
        int residue = ActiveCards.Count % 2;

        for (int i = 0; i < ActiveCards.Count; i++)
        {
            AddCard(cardInHandsTime, hideCardTime, middle, residue, i);
        }

        float totalTweenTime = cardInHandsTime + (hideCardTime * 0.35f);
        LTDescr lTweenEnd = LeanTween.delayedCall(totalTweenTime, () =>
        {
            // The flyoff travels 350 units on the last row and 170 otherwise.
            if (CurrentRow + 1 == TotalRows)
            {
                ShowTextFlyoff(CardsAddedText, 350f, 1.45f);
            }
            else
            {
                ShowTextFlyoff(CardsAddedText, 170, 1.45f);
            }

            AddCollectionFx.SetActive(true);
            BFAudioManager.PlaySound(addToCollectionFXSound);
            LTDescr lTweenText = LeanTween.delayedCall(1.5f, EndAddCardsSequence);
            mLeanTweenList.Add(lTweenText.id);
        });
        mLeanTweenList.Add(lTweenEnd.id);
    }

    /// <summary>
    /// Hides the card's labels and reparents it, keeping its world pose, then fans it by index. For
    /// 5 cards, (affX, affY) come out as (-2,3), (-1,1), (0,0), (1,2), (2,4); for 4 cards as
    /// (-2,2), (-1,0), (1,1), (2,3).
    /// </summary>
    private void AddCard(float moveTime, float hideTime, int middle, int residue, int index)
    {
        float affX = 0f, affY = 0f;
        float curNum = ActiveCards.Count;
        GameObject _card = ActiveCards[index].gameObject;
        _card.transform.SetParent(CardsContainer, true);

        PlayableCard3D playableCard = _card.GetComponent<PlayableCard3D>();
        if (playableCard != null)
        {
            playableCard.RarityText.gameObject.SetActive(false);
            playableCard.RarityNewText.gameObject.SetActive(false);
            playableCard.RarityTrail.gameObject.SetActive(false);
            playableCard.NewText.gameObject.SetActive(false);
            playableCard.CountText.gameObject.SetActive(false);
            playableCard.LevelText.gameObject.SetActive(false);
            playableCard.DuplicatesText.gameObject.SetActive(false);

            // A card with this tag bit set disintegrates over moveTime instead of flying off.
            if (playableCard.CardReference.CardProto.TagBits[6])
            {
                playableCard.DisintegrateCard(moveTime);
                return;
            }
        }

        if (index < middle)
        {
            affX = index - middle;
            affY = curNum - ((index + 1) * 2);
        }
        else
        {
            if (residue != 0)
            {
                affX = index - middle;
                affY = (index - middle) * 2;
            }
            else
            {
                affX = (index % 2) + 1;
                affY = ((index - middle) * 2) + 1;
            }
        }

        // The value in destManualX becomes the destination's y. With affY 3, RowBaseSpacing.z -125
        // and 5 per row, the destination is y 90 and z 60 - 125 - 100 = -165.
        float destManualX = 30f * affY;
        float destManualZ = (20f * affY) + RowBaseSpacing.z + (-20 * CardsPerRow);
        Vector3 destination = new Vector3(Center.position.x, destManualX, destManualZ);
        Vector3 _hidePos = new Vector3(Center.position.x, -550f, destManualZ);
        Vector3 _hideRot = new Vector3(10f * affY - 75f, 0f, 0f);

        _card.transform.Rotate(Vector3.up, 25f * affX);
        _card.transform.Rotate(Vector3.forward, -7f * affX);
        _card.transform.localPosition += new Vector3(0, 0, -20f);

        // A lone card skips the gather and shrink, and only tweens to the hide pose after moveTime
        // + 0.1 s.
        if (curNum > 1f)
        {
            LTDescr lTweenScale = LeanTween.scale(_card, _card.transform.localScale * 0.85f, moveTime);
            mLeanTweenList.Add(lTweenScale.id);
            UIHelpers.MoveRotateCard(_card, Vector3.zero, destination, moveTime * 0.55f, moveTime, 0f, LeanTweenType.easeInOutExpo, LeanTweenType.easeInBack);
        }

        LTDescr lTweenDelay = LeanTween.delayedCall(moveTime + 0.1f, () =>
        {
            UIHelpers.MoveRotateCard(_card, _hideRot, _hidePos, hideTime * 0.65f, hideTime, 0f, LeanTweenType.easeInOutExpo, LeanTweenType.easeInBack);
        });
        mLeanTweenList.Add(lTweenDelay.id);
    }

    /// <summary>
    /// Re-arms flipping for the next row. CurrentRow feeds the flyoff distance check in
    /// StartAddCardsSequence.
    /// </summary>
    public void EndAddCardsSequence()
    {
        DoNotContinue = true;
        CardsDealing = false;

        CurrentRow++;

        SetupNextRewards();
    }

    /// <summary>
    /// Moves the text up by moveY over 80% of duration while fading in over 30%. After the move it
    /// fades out over 20%, then hides the text and restores its position so it can be reused. With
    /// 1.45 s these are 1.16, 0.435 and 0.29 s.
    /// </summary>
    public void ShowTextFlyoff(TextMeshProUGUI text, float moveY, float duration)
    {
        text.alpha = 0;
        text.gameObject.SetActive(true);

        Vector3 originalPos = text.rectTransform.localPosition;
        Vector3 endPos = originalPos + new Vector3(0f, moveY, 0f);

        LTDescr lTweenMove = LeanTween.moveLocal(text.gameObject, endPos, duration * 0.8f);
        lTweenMove.setEase(LeanTweenType.easeInOutQuart);
        mLeanTweenList.Add(lTweenMove.id);

        LTDescr lTweenFade = LeanTween.value(text.gameObject, 0f, 1f, duration * 0.3f);
        lTweenFade.setEase(LeanTweenType.easeInBack);
        mLeanTweenList.Add(lTweenFade.id);
        lTweenFade.setOnUpdate((alpha) =>
        {
            if (text == null) { return; } 
            text.alpha = alpha;
        });

        lTweenMove.setOnComplete(() =>
        {
            LTDescr outFadeTween = LeanTween.value(text.gameObject, 1f, 0f, duration * 0.2f);
            mLeanTweenList.Add(outFadeTween.id);
            outFadeTween.setEase(LeanTweenType.easeOutBack);
            outFadeTween.setOnUpdate((alpha) =>
            {
                if (text == null) { return; } 
                text.alpha = alpha;
            });
            outFadeTween.setOnComplete(() =>
            {
                text.gameObject.SetActive(false);
                text.rectTransform.localPosition = originalPos;
            });
        });
    }

    /// <summary>
    /// Registers a new face-down card under a column. The trailing cards of a partial last row go
    /// to centre columns, filling 2, 1, 3, 0 counting back from the last card. For example, with 7
    /// rewards at 5 per row, index 6 goes to column 2 and index 5 to column 1. Only four trailing
    /// cards are mapped.
    /// </summary>
    private void InitCard(GameObject newCard, int index)
    {
        newCard.SetActive(false);
        newCard.SetLayer("UI", true);

        int cardOffset = index / CardsPerRow;
        int column = index % CardsPerRow;
        //offset last un-even cards to the center.
        int residue = TotalRewards % CardsPerRow;
        int start = TotalRewards - residue; // difference between cards in a pack and cards to pick from

        if (TotalRewards > CardsPerRow && index > start - 1)
        {
            switch (TotalRewards - 1 - index)
            {
                case 0:
                    newCard.transform.SetParent(cardColumns[2], false);
                    break;
                case 1:
                    newCard.transform.SetParent(cardColumns[1], false);
                    break;
                case 2:
                    newCard.transform.SetParent(cardColumns[3], false);
                    break;
                case 3:
                    newCard.transform.SetParent(cardColumns[0], false);
                    break;
            }
        }
        else
        {
            newCard.transform.SetParent(cardColumns[column], false);
        }

        // With more than three rewards, x and z step per row while y stays fixed. Base (0,0,-125)
        // with step (0,20,10) puts row 0 at (0,20,-125) and row 1 at (0,20,-115).
        if (TotalRewards > 3)
        {
            float offsetX = RowBaseSpacing.x + RowIncrSpacing.x * cardOffset;
            float offsetY = RowBaseSpacing.y + RowIncrSpacing.y * 1f;
            float offsetZ = RowBaseSpacing.z + RowIncrSpacing.z * cardOffset;
            newCard.transform.localPosition = new Vector3(offsetX, offsetY, offsetZ);
        }
        else if (TotalRewards > 1)
        {
            newCard.transform.localPosition = ThreeCardSpacing;
        }
        else if (TotalRewards == 1)
        {
            newCard.transform.localPosition = OneCardSpacing;
        }

        cards.Add(newCard);

        PlayableCard3D card = newCard.GetComponent<PlayableCard3D>();
        if (card != null)
        {
            //Flip around so it's face down on create.
            card.Card3dObject.transform.localEulerAngles = new Vector3(0, 180, 0);
            if (card.ManaCost != null)
                card.ManaCost.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Creates one column per card in the first row (min of card count and CardsPerRow; 7 cards at
    /// 5 per row give 5 columns) and spreads them around Center with ColumnSpacing and
    /// ColumnRotation.
    /// </summary>
    private void SetCardColumns()
    {
        cardColumns = new List<Transform>();
        int totalColumns = Mathf.Min(packRewards.Count, CardsPerRow);
        for (int i = 0; i < totalColumns; i++)
        {
            GameObject newColumn = new GameObject();
            RectTransform col = newColumn.AddComponent<RectTransform>(); //<summary> adds rectTransform to column object </summary>
            newColumn.transform.SetParent(CardsContainer);
            newColumn.name = "Column_" + i;
            newColumn.SetLayer("UI", true);
            newColumn.transform.localScale = Vector3.one;
            newColumn.transform.localPosition = Vector3.zero;
            cardColumns.Add(newColumn.transform);
        }

        UIHelpers.SpreadOut(cardColumns, Center.position, ColumnSpacing.x, ColumnSpacing.z, ColumnSpacing.y, ColumnRotation); // column positions
    }
    #endregion // end : RewardsPanel
    
    #region ResourcePanel
    /// <summary>
    /// Fades the panel in over 0.5 s and runs one doober coroutine per resource gained. The widgets
    /// move to the actual totals at 0.7 s, and the panel fades out starting at 2 s.
    /// </summary>
    private void ShowResourceRewards()
    {
        ResourcePanel.alpha = 0f;
        ResourcePanel.gameObject.SetActive(true);
        LTDescr lTweenValue = LeanTween.value(ResourcePanel.gameObject, val => { ResourcePanel.alpha = val; }, 0f, 1f, 0.5f);
        if (goldAdded > 0)
        {
            // Gold and wood doober counts scale with the amount gained relative to the resource
            // cap, multiplied by DoobersForMaxResources, with the same minimum.
            StartCoroutine(ResourceDooberSequence(
                Math.Max(RTSData.ProtoGlobals.DoobersForMinResources, ((long)goldAdded / Anvil.BuilderSim.GetResourceCap(RTSResource.gold) * (long)RTSData.ProtoGlobals.DoobersForMaxResources).ToInt()),
                1f,
                GoldWidget,
                "Doobers/Gold_01"
                ));
        }
        if (gemsAdded > 0)
        {
            // One gem doober per 25 gems, but never fewer than DoobersForMinResources. For
            // example, 200 gems give 8 unless that minimum is larger.
            StartCoroutine(ResourceDooberSequence(Math.Max(RTSData.ProtoGlobals.DoobersForMinResources, gemsAdded / 25),
                1f,
                GemsWidget,
                "Doobers/Gems_01"
                ));
        }
        if (woodAdded > 0)
        {
            StartCoroutine(ResourceDooberSequence(Math.Max(RTSData.ProtoGlobals.DoobersForMinResources, ((long)woodAdded / Anvil.BuilderSim.GetResourceCap(RTSResource.wood) * (long)RTSData.ProtoGlobals.DoobersForMaxResources).ToInt()),
                1f,
                WoodWidget,
                "Doobers/Wood_01"
                ));
        }
        mLeanTweenList.Add(lTweenValue.id);
        LTDescr lTweenMove = LeanTween.delayedCall(0.7f, () =>
        {
            GoldWidget.UpdateValue(goldActual, false);
            GemsWidget.UpdateValue(gemsActual, false);
            WoodWidget.UpdateValue(woodActual, false);
        });
        mLeanTweenList.Add(lTweenMove.id);
        LTDescr lTweenDelay = LeanTween.delayedCall(2f, () =>
        {
            LTDescr lTweenOut = LeanTween.value(ResourcePanel.gameObject, val => { ResourcePanel.alpha = val; }, 1f, 0f, 0.5f);
            lTweenOut.setOnComplete(() => { ResourcePanel.gameObject.SetActive(false); });
            mLeanTweenList.Add(lTweenOut.id);
        });
        mLeanTweenList.Add(lTweenDelay.id);
    }
    #endregion
}
