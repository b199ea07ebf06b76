/*
 * Runs the full-screen reveal of card rewards from a chest or card pack. Setup merges duplicate
 * card rewards into token counts, shuffles them and loads the pack and card prefabs. When the pack
 * request completes, SetupCurrentRewards starts the reveal. Cards are laid out in rows of
 * CardsPerRow: only the front row is active and the back rows wait stacked, while two flags drive
 * taps (CardsDealing blocks them, DoNotContinue makes a tap flip cards rather than add them).
 * After each add-to-collection animation, EndAddCardsSequence moves to the next row through
 * SetupNextRewards until packRewards is empty, then EndRewardsReveal restores lighting and exits;
 * tween ids are kept in mLeanTweenList so Cleanup can cancel pending ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.UX.RTS;
using EVVONEX.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChestRewardDialog : DialogBaseWorld
{
    /// <summary>
    /// Input passed to Setup; Setup rewrites CurRewards to the merged, card-only list.
    /// </summary>
    public class SetupData
    {
        public List<RandomItemResult> CurRewards;
        public List<RandomItemResult> NewRewards;
        /// <summary>
        /// When null, DefaultCardPackPath and DefaultBucklePath are loaded instead of the chest's
        /// own prefabs.
        /// </summary>
        public ProtoChest Chest;
        /// <summary>
        /// Copied to mFTUEStarterQuest; when set, EndRewardsReveal pushes a load screen that the
        /// BattleOverlay dialog is flagged to pop.
        /// </summary>
        public bool FTUEStarterQuest;
        /// <summary>
        /// Invoked by ExitDialog before the base exit runs.
        /// </summary>
        public Action callback;
    }

    /// <summary>
    /// Row size for layout and batching; Setup derives TotalRows and QueuedCards from it, and
    /// UpdateQueuedRewards, DealCardRow and MoveActiveRow all step by it, so it must not change
    /// after Setup.
    /// </summary>
    [Range(1, 10)]
    public int CardsPerRow = 5;
    /// <summary>
    /// Set in Setup to the number of card rewards; -1 until then.
    /// </summary>
    public int TotalRewards = -1;
    /// <summary>
    /// Ceiling of TotalRewards / CardsPerRow, e.g. 12 rewards at 5 per row gives 3 rows; compared
    /// with CurrentRow + 1 to detect the last batch.
    /// </summary>
    public int TotalRows = 1;
    /// <summary>
    /// Cards beyond the front row, e.g. 12 - 5 = 7; UpdateQueuedRewards subtracts CardsPerRow per
    /// batch, and for packs of fewer than CardsPerRow cards it starts negative.
    /// </summary>
    public int QueuedCards = -1;

    /// <summary>
    /// Passed to UIHelpers.SpreadOut in the order x, z, then y, together with ColumnRotation.
    /// </summary>
    public Vector3 ColumnSpacing = new Vector3(150, 55, 200);
    public float ColumnRotation = 5;
    /// <summary>
    /// Row layout for more than three cards: x and z grow by RowIncrSpacing per row, while y uses a
    /// single increment for every row. RowBaseSpacing.z is also the base depth in AddCard.
    /// </summary>
    public Vector3 RowBaseSpacing = new Vector3(0, 0, -125);
    public Vector3 RowIncrSpacing = new Vector3(0, 20, 10);
    /// <summary>
    /// Fixed local positions InitCard uses for exactly one card and for two or three cards.
    /// </summary>
    public Vector3 OneCardSpacing = new Vector3(0, -5.0f, -200f);
    public Vector3 ThreeCardSpacing = new Vector3(0f, -5.0f, -200f);

    #region SOUND
    private readonly string cardPackOpenSound = "ui_card_pack_open";
    private readonly string cardSpreadSound = "ui_card_pack_drone";
    private readonly string addToCollectionSound = "ui_card_pack_add_to_collection";
    private readonly string addToCollectionFXSound = "ui_card_pack_add_to_collection_02";
    #endregion

    #region ANIMATION
    /// <summary>
    /// Animator hashes: Ready and Open triggers drive the pack prefab, and the bool drives the
    /// scene light's animator while the dialog's lighting is on.
    /// </summary>
    private readonly int readyTriggerId = BFAnimatorUtils.StringToHash("Ready");
    private readonly int openTriggerId = BFAnimatorUtils.StringToHash("Open");
    private readonly int lightBoolId = BFAnimatorUtils.StringToHash("ChestRewardDialog");
    #endregion

    /// <summary>
    /// Localization keys passed through RTSData.LocString; the singular one is used when only one
    /// active card is added.
    /// </summary>
    private readonly string MultipleCardsAddedText = "Cards Added to Collection";
    private readonly string OneCardAddedText = "Card Added to Collection";

    [Header("Rewards")]
    private List<RandomItemResult> packRewards = null;
    /// <summary>
    /// Transforms of the front-row cards now shown and clickable; destroyed and cleared between
    /// batches.
    /// </summary>
    public List<Transform> ActiveCards = null;

    /// <summary>
    /// Ids of tweens started here, so Cleanup can cancel the ones still running when the dialog
    /// closes.
    /// </summary>
    private List<int> mLeanTweenList = new List<int>();

    /// <summary>
    /// One holder per column, built by SetCardColumns; InitCard parents every card under one of
    /// them, so cards of different rows in the same column share a holder.
    /// </summary>
    private List<Transform> cardColumns = null;

    public GameObject RewardsPanel;
    public RectTransform Center;
    public Transform DealingPos;
    public RectTransform CardsContainer;
    public GameObject CardPackContainer;
    public GameObject ChestContainer;

    private ChestRewardDialog.SetupData mySetup;

    private Canvas TopCanvas;

    /// <summary>
    /// Stagger between rows and columns; DealCards uses both to time the end of dealing, and
    /// MoveActiveRow uses ColumnDelay per card.
    /// </summary>
    [Range(0.0f, 2.0f)]
    public float RowDelay = 0.0f;

    [Range(0.0f, 2.0f)]
    public float ColumnDelay = 0.0f;

    /// <summary>
    /// Index of the batch being shown; EndAddCardsSequence increments it after each add sequence.
    /// </summary>
    public int CurrentRow = 0;

    /// <summary>
    /// Prefab paths: CardPath for every card, and the defaults for pack and buckle when no chest is
    /// given.
    /// </summary>
    public string CardPath;
    public string DefaultCardPackPath;
    public string DefaultBucklePath;

    /// <summary>
    /// All instantiated card objects in reward order, filled by InitCard.
    /// </summary>
    private List<GameObject> cards = null;
    /// <summary>
    /// The running shake, kept so a new ShakeCamera call can stop it first.
    /// </summary>
    private Coroutine shakeCamCoroutine = null;

    private GameObject cardPack;
    private GameObject cardPackBuckle;

    /// <summary>
    /// Handle of the spread sound started in StartDealCards and stopped by StopCardSound.
    /// </summary>
    private AudioObject fanCardSound;

    /// <summary>
    /// Scene lighting captured by GetLight so SetLight(false) can put it back after the dialog's
    /// preset lighting.
    /// </summary>
    private Light activeLight;
    private Animator lightAnim;
    private Color ambientColor;

    private Light fillLight;
    private Color fillLightColor;
    private float fillLightIntensity;

    private Vector3 fillLightPosition;
    private Vector3 fillLightEulerAngles;
    private Vector3 fillLightScale;

    /// <summary>
    /// Tap state: while CardsDealing is true taps are ignored; otherwise DoNotContinue true makes a
    /// tap flip cards, and false makes it add them to the collection.
    /// </summary>
    public bool DoNotContinue;
    public bool CardsDealing;
    public bool DoneWithRewards;

    /// <summary>
    /// Set in Setup; when true the pack or chest is shown and opened before dealing, when false
    /// DealCards runs right away.
    /// </summary>
    public bool ShowCardPack;
    /// <summary>
    /// Read by OpenChest, which deals only if it is set and then clears it.
    /// </summary>
    public bool pendingShowCards = false;
    public bool mFTUEStarterQuest = false;
    /// <summary>
    /// True when the pack prefab name contains "CardPack"; selects the container, buckle loading,
    /// timings and which shakes play.
    /// </summary>
    private bool _isCardpack = false;

    public GameObject AddCollectionFx;

    /// <summary>
    /// Local target position and rotation of each front-row slot, recorded once when row 0 is dealt
    /// and reused by MoveActiveRow for every later batch.
    /// </summary>
    private List<Vector3> ActivePositions = null;
    private List<Vector3> ActiveRotations = null;

    private Animator cardPackAnim;

    /// <summary>
    /// ContinueText prompts the player; CardsAddedText is the flyoff shown during the add sequence.
    /// </summary>
    public TextMeshProUGUI ContinueText;
    public TextMeshProUGUI CardsAddedText;

    #region INITIALIZATION

    public override void Setup(object setupData, Action callback)
    {
        base.Setup(setupData, callback);

        // store reference to setup data
        mySetup = (ChestRewardDialog.SetupData)setupData;

        // Merge duplicate cards
        var sortDict = new Dictionary<ProtoId, int>();
        // Walk the rewards from the end: the first entry met for a ProtoId (the last in the
        // original list) becomes the merge target, its ItemQty turned into tokens via
        // GetTokensToGrantForLevel(Star), and each later match adds its own qty times its own
        // star's tokens. Example: two entries of one card with qty 2 and 3 at 1 token each merge
        // to 5. Non-card rewards never reach parsedRandom, so they are dropped.
        var parsedRandom = new List<RandomItemResult>();
        for (int i = mySetup.CurRewards.Count - 1; i >= 0; i--)
        {
            if (mySetup.CurRewards[i].Type != ProtoRandomItem.ItemType.card)
            {
                continue;
            }
            else
            {
                if (sortDict.ContainsKey(mySetup.CurRewards[i].ProtoId))
                {
                    // do for all cards unconditionally
                    parsedRandom[sortDict[mySetup.CurRewards[i].ProtoId]].ItemQty += mySetup.CurRewards[i].ItemQty * mySetup.CurRewards[i].ProtoAsCard.GetTokensToGrantForLevel(mySetup.CurRewards[i].Star);
                }
                else
                {
                    mySetup.CurRewards[i].ItemQty = mySetup.CurRewards[i].ItemQty * mySetup.CurRewards[i].ProtoAsCard.GetTokensToGrantForLevel(mySetup.CurRewards[i].Star);
                    parsedRandom.Add(mySetup.CurRewards[i]);
                    sortDict.Add(mySetup.CurRewards[i].ProtoId, parsedRandom.Count - 1);
                }
            }
        }
        // From here CurRewards holds only merged card entries, which ShuffleRewards reads.
        mySetup.CurRewards = parsedRandom;
      
        RTSBuildModeUX buildMode = EVVONEX.Anvil.Anvil.ActiveUX as RTSBuildModeUX;
        
        if (buildMode != null)
        {
            buildMode.CanPlaceBuildingDirty = true;
        }

        // temp hide
        EVVONEX.Anvil.Anvil.ActiveUX.OverlayDialog.gameObject.SetActive(false);

        if (UIManager.Instance.GetTopDialog<PlaceCardOverlay>() != null)
        { 
            UIManager.Instance.GetTopDialog<PlaceCardOverlay>().gameObject.SetActive(false);
        }

        // Must run before the counts below, which read packRewards.
        ShuffleRewards();

        mFTUEStarterQuest = mySetup.FTUEStarterQuest;

        TotalRewards = packRewards.Count;
        // Example: 7 rewards at 5 per row gives 2 rows and 2 queued cards.
        TotalRows = Mathf.CeilToInt((float)TotalRewards / (float)CardsPerRow);
        QueuedCards = TotalRewards - CardsPerRow;

        // Center cards horizontally
        SetCardColumns();
        // The same callback goes to both requests, and each invokes it after its own requests
        // finish; the pack request's completion also calls SetupCurrentRewards, which starts the
        // reveal.
        RequestCardPackAssets(callback);
        RequestCardAssets(callback);

        // Capture the scene lighting before SetLight(true) overwrites it.
        GetLight();
        SetLight(true);

        ShowCardPack = true;

        // Working lists for the dealing pass; DealCardRow fills ActivePositions and
        // ActiveRotations for the front row.
        cards = new List<GameObject>();
        ActiveCards = new List<Transform>();

        ActivePositions = new List<Vector3>();
        ActiveRotations = new List<Vector3>();
    }


    /// <summary>
    /// Copies only card entries from CurRewards and shuffles them, so the reveal order is random
    /// while CurRewards keeps the merged order.
    /// </summary>
    private void ShuffleRewards()
    {
        packRewards = new List<RandomItemResult>();
        foreach (var rand in mySetup.CurRewards)
        {
            if (rand.Type == ProtoRandomItem.ItemType.card)
            {
                packRewards.Add(rand);
            }
        }
        packRewards.Shuffle();
    }
    #endregion

    #region CARD SETUP
    private void SetupCardProtoData(RandomItemResult reward, PlayableCard3D cardButton)
    {
        // Level-1 card protos are swapped for their AssociatedProto before display; other proto
        // types are shown as they are. The quantity shown is the merged token count from Setup.
        ProtoCard protoCard = (ProtoCard)reward.ProtoId.Proto;

        // If this card we have is a level 1, use "Unstarred" art.
        if (protoCard.Type == ProtoCard.CardProtoType.Card)
        {
            protoCard = (ProtoCard)protoCard.AssociatedProto;
        }

        cardButton.SetupForRewards(protoCard, null, reward.ItemQty, 1);
    }
    #endregion

    /// <summary>
    /// Narrows the dialog camera's field of view to 30 when Show runs; with no camera nothing
    /// changes.
    /// </summary>
    private void SetupCamera()
    {
        // Setup the camera
        Camera cam = Camera;
        if (cam != null)
        {
            cam.fieldOfView = 30;
        }
    }

    /// <summary>
    /// Drops the batch just shown. With at most CardsPerRow rewards left both lists are emptied;
    /// otherwise the first CardsPerRow entries go from cards and packRewards together, keeping
    /// index i of each aligned. Example: 12 left become 7, then 2, then none.
    /// </summary>
    private void UpdateQueuedRewards()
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
    /// Binds packRewards[index] to the card and adds it to ActiveCards; cards without
    /// PlayableCard3D or beyond the remaining rewards are skipped and stay out of ActiveCards.
    /// </summary>
    private void SetupPlayableCard(GameObject card, int index)
    {
        PlayableCard3D playableCard = card.GetComponent<PlayableCard3D>();

        if (playableCard == null || index >= packRewards.Count)
            return;

        SetupCardProtoData(packRewards[index], playableCard);
        SetCardInteractable(card, true);

        playableCard.SetFrame(null);
        ActiveCards.Add(card.transform);
    }

    /// <summary>
    /// Toggles raycast hits on the card's Image, so back-row cards ignore taps while front-row
    /// cards take them; cards without an Image are left as they are.
    /// </summary>
    private void SetCardInteractable(GameObject card, bool interactable)
    {
        Image img = card.GetComponent<UnityEngine.UI.Image>();

        if (img == null)
        {
            return;
        }

        img.raycastTarget = interactable;
    }

    /// <summary>
    /// Clears the handle after stopping, so repeated calls do nothing.
    /// </summary>
    public void StopCardSound()
    {
        if (fanCardSound != null)
        {
            BFAudioManager.StopSound(fanCardSound);
            fanCardSound = null;
        }
    }

    /// <summary>
    /// Reads the terrain's active light, its animator and the fill light, storing the fill light's
    /// transform, color and intensity. Returns early when there is no fill light, leaving fillLight
    /// unset so SetLight skips it.
    /// </summary>
    private void GetLight()
    {
        activeLight = EVVONEX.Anvil.Anvil.ActiveUX.TerrainVisual.ActiveLight;
        ambientColor = RenderSettings.ambientLight;

        if (activeLight != null)
        {
            lightAnim = activeLight.GetComponent<Animator>();
        }

        GameObject fillLightObj = EVVONEX.Anvil.Anvil.ActiveUX.TerrainVisual.FillLight;
        if (fillLightObj == null)
            return;

        fillLight = EVVONEX.Anvil.Anvil.ActiveUX.TerrainVisual.FillLight.GetComponent<Light>();
        if (fillLight == null)
            return;

        fillLightPosition = fillLight.transform.localPosition;
        fillLightEulerAngles = fillLight.transform.localEulerAngles;
        fillLightScale = fillLight.transform.localScale;

        fillLightColor = fillLight.color;
        fillLightIntensity = fillLight.intensity;
    }

    /// <summary>
    /// on applies the reward-screen preset: the animator bool, a fixed gray ambient light when an
    /// active light exists, and a reddish fill light with a fixed pose. off restores what GetLight
    /// stored; Hide and EndRewardsReveal call it.
    /// </summary>
    private void SetLight(bool on)
    {
        if (lightAnim != null)
        {
            lightAnim.SetBool(lightBoolId, on);
        }

        if (activeLight != null)
        {
            if (on)
            {
                RenderSettings.ambientLight = new Color(0.65f, 0.65f, 0.65f);
            }
            else
            {
                RenderSettings.ambientLight = ambientColor;
            }
        }

        if (fillLight != null)
        {
            if (on)
            {
                fillLight.transform.localPosition = new Vector3(0f, 3f, 0f);
                fillLight.transform.localEulerAngles = new Vector3(304.9744f, 57.41149f, 332.9326f);
                fillLight.transform.localScale = Vector3.one;
                fillLight.color = new Color(0.6f, 0.24f, 0.24f);
                fillLight.intensity = 0.35f;
            }
            else
            {
                fillLight.transform.localPosition = fillLightPosition;
                fillLight.transform.localEulerAngles = fillLightEulerAngles;
                fillLight.transform.localScale = fillLightScale;
                fillLight.color = fillLightColor;
                fillLight.intensity = fillLightIntensity;
            }
        }
    }


    private void RequestCardPackAssets(Action callback)
    {
        string packToRequest = string.Empty;
        string buckleToRequest = string.Empty;
        
        // Chest prefab names take priority; a null chest falls back to the inspector defaults.
        if (mySetup.Chest != null)
        {
            packToRequest = mySetup.Chest.Chest3DPrefabName;
            buckleToRequest = mySetup.Chest.ChestBuckle3DPrefabName;
        }
        else
        {
            packToRequest = DefaultCardPackPath;
            buckleToRequest = DefaultBucklePath;
        }

        // Only the pack name decides the path: a name containing "CardPack" loads a buckle and
        // uses CardPackContainer, any other name uses ChestContainer.
        if (packToRequest.Contains("CardPack"))
        {
            _isCardpack = true;
        }

        AssetRequestCache cacheRequest = new AssetRequestCache();

        cacheRequest.RequestAsset<GameObject>(packToRequest, (req) =>
        {
            // Both branches instantiate the pack inactive under their container and take the first
            // Animator in its children, inactive ones included; a failed request leaves cardPack
            // null.
            if (_isCardpack)
            {
                if (string.IsNullOrEmpty(req.error))
                {
                    cardPack = UnityEngine.Object.Instantiate(req.asset);
                    InitAssetTransforms(cardPack, CardPackContainer.transform);

                    // Setup the card pack
                    cardPackAnim = cardPack.gameObject.GetComponentInChildren<Animator>(true);
                }
            }
            else
            {
                if (string.IsNullOrEmpty(req.error))
                {
                    cardPack = UnityEngine.Object.Instantiate(req.asset);
                    InitAssetTransforms(cardPack, ChestContainer.transform);

                    // Setup the card pack
                    cardPackAnim = cardPack.gameObject.GetComponentInChildren<Animator>(true);
                }
            }
        });

        // CardPacks have a Buckle asset that we must request and attach to the CardPack on the shield transform
        if (_isCardpack)
        {
            cacheRequest.RequestAsset<GameObject>(buckleToRequest, (reqB) =>
            {
                // Setup the card pack buckle
                if (string.IsNullOrEmpty(reqB.error))
                {
                    cardPackBuckle = UnityEngine.Object.Instantiate(reqB.asset);
                }
            });
        }


        // wait for requests
        cacheRequest.WaitForRequests((f) =>
        {
            // A missing pack, or a missing buckle for a card pack, closes the dialog without
            // showing rewards.
            if (cardPack == null || (_isCardpack && cardPackBuckle == null))
            {
                BFDebug.Assert("Tried to request {0} and {1} and one of these requests failed", packToRequest, buckleToRequest);

                UIManager.Instance.PopDialog(this);
                return;
            }

            if (_isCardpack)
            {
                // The buckle goes on a child named "shield" found at any depth, or on the pack
                // root when there is none.
                Transform shieldTransform = ELSANIA_Prefab.FindDeepChild(cardPack.transform, "shield");
                if (shieldTransform == null)
                {
                    shieldTransform = cardPack.transform;
                }

                // attach the buckle onto the cardpack's shield attachPoint
                InitAssetTransforms(cardPackBuckle, shieldTransform);
            }

            // Setup all cards with proto data
            SetupCurrentRewards();

            if (callback != null)
            {
                callback();
            }
        });
    }

    /// <summary>
    /// Instantiates one card prefab per reward and lays each out with InitCard, using TotalRewards
    /// and cardColumns from Setup. When the request reports an error no cards are made, but the
    /// nested wait still invokes the callback.
    /// </summary>
    private void RequestCardAssets(Action callback)
    {
        AssetRequestCache cacheRequest = new AssetRequestCache();
        cacheRequest.RequestAsset<GameObject>(CardPath, (req) =>
        {
            if (string.IsNullOrEmpty(req.error))
            {
                for (int i = 0; i < TotalRewards; i++)
                {
                    GameObject newCard = UnityEngine.Object.Instantiate(req.asset);

                    // Size and place it into the column we choose
                    InitCard(newCard, i);
                }
            }

            // wait for requests
            cacheRequest.WaitForRequests((f) =>
            {
                if (callback != null)
                {
                    callback();
                }
            });
        });
    }
    #region FTUE_STARTER_QUEST

    // Called from animation event after the card pack placement animation
    public void OpenChest()
    {
        // Deals only if a deal was flagged as pending, then clears the flag so later animation
        // events do not deal again.
        if(pendingShowCards)
        {
            StartDealCards();
            pendingShowCards = false;
        }
    }

    #endregion
    #region CLICK_EVENTS
    /// <summary>
    /// The exit button acts like a screen tap, so it advances the reveal rather than closing at
    /// once.
    /// </summary>
    public override void OnExitButtonClicked()
    {
        ClickRewardsPanel();
    }

    // Extends dialog exit to include the ChestRewardDialog callback
    public void ExitDialog()
    {
        // Run the callback if we have one
        if (mySetup.callback != null)
        {
            mySetup.callback();
        }

        // Now finish up the close dialog chain
        base.OnExitButtonClicked();
    }

    /// <summary>
    /// Final step once packRewards is empty: hides the panel, restores lighting and exits through
    /// ExitDialog.
    /// </summary>
    public void EndRewardsReveal()
    {
        RewardsPanel.SetActive(false);

        // In the starter quest, a load screen is pushed and flagged to be popped by the dialog
        // named BattleOverlay.
        if (mFTUEStarterQuest)
        {
            UIManager.Instance.PushLoadScreen(string.Empty);

            UIManager.Instance.DialogNameToPopLoadScreen = "BattleOverlay";
        }

        SetLight(false);
        packRewards.Clear();
        ExitDialog();
    }

    // Called to handle all screen touch events
    public void ClickRewardsPanel()
    {
        // Only when not dealing: with DoNotContinue set, the tap flips every unrevealed active
        // card, and the add sequence starts only if all were already revealed before this tap.
        // Example: 5 cards with 2 revealed flips 3 and stops (2 is not 5); the next tap counts 5
        // and adds them.
        if (DoNotContinue && !CardsDealing)
        {
            int numRevealed = 0;
            for (int i = 0; i < ActiveCards.Count; ++i)
            {
                GameObject card = ActiveCards[i].gameObject;

                if (card == null)
                    return;

                PlayableCard3D playableCard = card.GetComponent<PlayableCard3D>();

                if (playableCard.Revealed)
                {
                    ++numRevealed;
                }

                if (playableCard != null && !playableCard.Revealed)
                {
                    playableCard.ClickFlipReward();
                }
            }

            if (numRevealed == ActiveCards.Count)
            {
                StartAddCardsSequence();
            }
        }
        else if (!DoNotContinue && !CardsDealing)
        {
            // After EndCardRowReveal clears DoNotContinue, one tap goes straight to the add
            // sequence.
            StartAddCardsSequence();
        }
    }
    #endregion

    /// <summary>
    /// Restores scene lighting whenever the dialog is hidden.
    /// </summary>
    public override void Hide()
    {
        base.Hide();

        SetLight(false);
    }

    public override void Show()
    {
        this.GetComponent<RectMask2D>().enabled = false;

        base.Show();

        // Clears any pending pop target, then pops the current load screen over 0.5 seconds.
        UIManager.Instance.DialogNameToPopLoadScreen = string.Empty;
        UIManager.Instance.PopLoadScreen(0.5f);

        SetupCamera();

        // When a world map is on top, every WorldMapDialog is hidden; otherwise the active UX
        // overlay is hidden instead.
        if (UIManager.Instance.GetTopDialog<WorldMapDialog>())
        {
            List<WorldMapDialog> worldMaps = UIManager.Instance.GetAllDialog<WorldMapDialog>();

            if (worldMaps.Count > 0)
            {
                for (var i = 0; i < worldMaps.Count; i++)
                {
                    worldMaps[i].gameObject.SetActive(false);
                }
            }
        }
        else
        {
            EVVONEX.Anvil.Anvil.ActiveUX.OverlayDialog.gameObject.SetActive(false);
        }

        if (UIManager.Instance.IsDialogOnStack<CampaignMenu>())
        {
            UIManager.Instance.GetTopDialog<CampaignMenu>().gameObject.SetActive(false);
        }

        if (UIManager.Instance.IsDialogOnStack<ShareDialog>())
        {
            UIManager.Instance.GetTopDialog<ShareDialog>().gameObject.SetActive(false);
        }

        // Turned back off in Cleanup unless a ShopDialog is on the stack.
        RTSBaseModeUX.UseRoomAmbientSounds = true;
    }

    /// <summary>
    /// Repeats the hiding done in Show each time the dialog regains focus.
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
            EVVONEX.Anvil.Anvil.ActiveUX.OverlayDialog.gameObject.SetActive(false);
        }
    }
    public override void Cleanup()
    {
        base.Cleanup();

        // Cancel tracked tweens still running so their delayed callbacks do not act after cleanup;
        // ids that no longer resolve, or whose tween is inactive, are skipped.
        foreach (int lt in mLeanTweenList)
        {
            LTDescr lt2 = LeanTween.description(lt);

            if ((lt2 == null) || !lt2.toggle)
                continue;

            lt2.cancel();
        }

        if (!UIManager.Instance.IsDialogOnStack<ShopDialog>())
        {
            RTSBaseModeUX.UseRoomAmbientSounds = false;
        }

        // While the tutorial is incomplete, the shop and reward chest dialogs are popped as well.
        if (!EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.IsFTUEComplete )
        {
            if ( UIManager.Instance.IsDialogOnStack<ShopDialog>() )
            {
                UIManager.Instance.PopDialog<ShopDialog>();
            }

            if ( UIManager.Instance.IsDialogOnStack<RewardChestDialog>() )
            {
                UIManager.Instance.PopDialog<RewardChestDialog>();
            }
        }

        StopCardSound();
    }

    // Called from StartDialog (after loading) or EndAddCardsSequence (next batch if necessary)
    public void SetupCurrentRewards()
    {
        // Runs once the pack assets are loaded; in build mode each call fires the quest event
        // "openCardPack".
        RTSBuildModeUX modeToUse = EVVONEX.Anvil.Anvil.ActiveUX as RTSBuildModeUX;

        if (modeToUse != null)
        {
            modeToUse.QuestManager.FireEvent(new EVVONEX.PELMEVEL.RTS.EventDescription("openCardPack", string.Empty, string.Empty, string.Empty));
        }

        // if we're empty, lets bail out
        if (packRewards.Count == 0)
        {
            this.EndRewardsReveal();
            return;
        }

        // Blocks taps until EndDealCards.
        CardsDealing = true;

        ProtoPropertyBag ppbText = RTSData.LoadedData.GetProtoObject<ProtoPropertyBag>("ui_reward_screen_text", false);
        ContinueText.SetText(ppbText.GetString("newCardsText", null));

        RewardsPanel.SetActive(true);

        bool inFTUE = !EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.IsFTUEComplete;

        // The pack has stayed inactive since InitAssetTransforms. If it has no Animator the method
        // returns here, so no cards are dealt in that case.
        if (ShowCardPack)
        {
            if (_isCardpack)
            {
                cardPack.SetActive(true);
                cardPackBuckle.SetActive(true);
            }
            else
            {
                cardPack.SetActive(true);
            }


            // Have to wait for request to callback to be complete before performing any animations
            if (cardPackAnim == null)
                return;

            // Start pack animation
            cardPackAnim.SetTrigger(readyTriggerId);
        }

        // Both branches deal now; the tutorial branch only skips the open sound and clears
        // pendingShowCards, so a later OpenChest call does not deal again.
        if (inFTUE)
        {
            pendingShowCards = false;
            StartDealCards();
        }
        else
        {
            BFAudioManager.PlaySound(cardPackOpenSound);
            StartDealCards();
        }
    }

    // Called from ClearRewardChest to continue with next set if there are any remaining
    public void SetupNextRewards()
    {
        // We've dismissed the last batch, check if there's more to grab
        UpdateQueuedRewards();

        // if we're empty, lets bail out
        if (packRewards.Count == 0)
        {
            this.EndRewardsReveal();
            return;
        }

        // adjust text
        ProtoPropertyBag ppbText = RTSData.LoadedData.GetProtoObject<ProtoPropertyBag>("ui_reward_screen_text", false);
        ContinueText.SetText(ppbText.GetString("newCardsText", null));
        ContinueText.gameObject.SetActive(true);

        // Remove the existing active cards from the scene
        for (int i = 0; i < ActiveCards.Count; ++i)
        {
            // Shown cards are destroyed; UpdateQueuedRewards has already taken them out of cards,
            // which holds only cards not yet shown.
            if (ActiveCards[i].gameObject != null) Destroy(ActiveCards[i].gameObject);
        }
        ActiveCards.Clear();

        // while updating the parent position, we now need to replace the boosterpack card art with the new reward card art we got from the server.
        // Move the 5 cards in the active pack to the default card art position.
        int curBatchCount = Mathf.Min(packRewards.Count, CardsPerRow);
        // UpdateQueuedRewards removed the last batch from the front of both lists, so indexes 0 to
        // curBatchCount - 1 are the next batch. Example: with 12 rewards the second batch has 5
        // cards and the third has 2.
        for (int i = 0; i < curBatchCount; ++i)
        {
            GameObject card = cards[i].gameObject;

            if (card == null)
                return;

            SetupPlayableCard(card, i);
        }

        // Move the active row into position
        MoveActiveRow();
    }

    /// <summary>
    /// Starts the spread sound and, when ShowCardPack is set, plays the open sequence before
    /// DealCards: a shake at 1.1 seconds, the Open trigger now, and the container slid to local y
    /// -27.96 over 0.2 seconds after a 1.9-second delay, whose completion deals. Chests add an
    /// earlier shake at 0.3 seconds and raise the later shake's ramp-out from 0.4 to 0.6.
    /// </summary>
    private void StartDealCards()
    {
        ProtoPropertyBag ppbText = RTSData.LoadedData.GetProtoObject<ProtoPropertyBag>("ui_reward_screen_text", false);
        ContinueText.SetText(ppbText.GetString("newCardsText", null));

        float dealVanimationDelay = 1.1f;
        float openShakeDuration = 0.4f;

        fanCardSound = BFAudioManager.PlaySound(cardSpreadSound);

        if (!ShowCardPack)
        {
            DealCards();
        }
        else
        {
            // chest version doesnt have boom shake apparently
            if (!_isCardpack)
            {
                mLeanTweenList.Add(LeanTween.delayedCall(0.3f, () =>
                {
                    ShakeCamera(0.65f, 7.5f, 0f, 0.1f, 0.3f);
                }).id);

                dealVanimationDelay = 1.1f;
                openShakeDuration = 0.6f;
            }

            mLeanTweenList.Add(LeanTween.delayedCall(dealVanimationDelay, () =>
            {
                ShakeCamera(0.65f, 7.5f, 0f, 0.1f, openShakeDuration);
            }).id);

            if (cardPackAnim != null)
            {
                cardPackAnim.SetTrigger(openTriggerId);
            }

            LTDescr tmpDesc = LeanTween.moveLocalY(CardPackContainer, -27.96f, 0.2f);
            mLeanTweenList.Add(tmpDesc.id);

            tmpDesc.setDelay(1.9f).setOnComplete(() =>
            {
                DealCards();
            });
        }
    }

    private void DealCards()
    {
        // Dealing cards has to be from the "back" row to the "front"
        // so we can window stuff properly
        for (int i = TotalRows; i > 0; --i)
        {
            // DealCardRow takes a zero-based row, so rows TotalRows - 1 down to 0 are dealt and
            // the front row 0 comes last.
            DealCardRow(i - 1);
        }

        // Time for the last row's last column. Example: RowDelay 0.1 and ColumnDelay 0.05 with 3
        // rows of 5 give 0.2 + 0.2 = 0.4 seconds; with both at their default 0, EndDealCards is
        // scheduled with no delay.
        float totalDelay = (RowDelay * (TotalRows - 1)) + (ColumnDelay * (CardsPerRow - 1));

        //End dealing sequence
        LTDescr tmpDesc = LeanTween.delayedCall(totalDelay, EndDealCards);
        mLeanTweenList.Add(tmpDesc.id);

        // Move up active cards
        if (_isCardpack)
        {
            // The front row slides into place after 0.5 seconds for card packs and after 1.5 for
            // chests.
            mLeanTweenList.Add(LeanTween.delayedCall(0.5f, MoveActiveRow).id);
        }
        else
        {
            mLeanTweenList.Add(LeanTween.delayedCall(1.5f, MoveActiveRow).id);
        }
    }

    /// <summary>
    /// Places one row: cards are read at CardsPerRow * row + i, and the row stops at the first
    /// index out of range or missing card, which is how a short last row ends.
    /// </summary>
    private void DealCardRow(int row)
    {
        // Find our starting position
        for (int i = 0; i < CardsPerRow; ++i)
        {
            int index = CardsPerRow * row + i;

            if (index >= cards.Count || index < 0)
                return;

            GameObject card = cards[index].gameObject;

            if (card == null)
                return;

            // Where we want to go
            Vector3 newPos = card.transform.localPosition;
            Vector3 newRot = card.transform.localEulerAngles;

            // Where we're starting from
            Vector3 start = new Vector3(card.transform.position.x / CardsPerRow, DealingPos.position.y, DealingPos.position.z);
            // Where we're starting from
            Vector3 startRot = new Vector3(0, i + 1, 0);

            // Put the card in its starting position if it's in the back
            if (row != 0)
            {
                // Back-row cards are parked at DealingPos height and depth, with x divided by
                // CardsPerRow, and kept non-interactive until a later batch sets them up.
                SetCardInteractable(card, false);
                card.transform.position = start;
            }
            else
            {
                // this one is the active row
                SetupPlayableCard(card, index);
                // The front row's laid-out local pose is recorded before the card is moved away,
                // so MoveActiveRow can tween it back there.
                ActivePositions.Add(newPos);
                ActiveRotations.Add(newRot);

                // Put the card in its starting position
                card.transform.position = card.transform.localPosition + new Vector3(100, 300, 0);
            }

            // Each card gets an extra turn of i + 1 degrees about Y, e.g. 1 to 5 degrees across a
            // row of five.
            card.transform.localEulerAngles += startRot;

            // Show the each card in the row
            card.SetActive(true);
        }
    }

    /// <summary>
    /// Tweens the first CardsPerRow entries of cards to the slot poses recorded by DealCardRow,
    /// staggered by ColumnDelay * (i + 1). ActivePositions holds one entry per card of the first
    /// row, and no later batch is larger, so every index used here exists.
    /// </summary>
    public void MoveActiveRow()
    {
        // Find our starting position
        for (int i = 0; i < CardsPerRow; ++i)
        {
            int index = i;

            if (index >= cards.Count || index < 0)
                return;

            GameObject card = cards[index].gameObject;

            if (card == null)
                return;

            // Move the active row up
            // Animate the new cards themselves into grab position while we pull the other ones away
            float delayTime = ColumnDelay * (i + 1);
            UIHelpers.MoveRotateCard(card, ActiveRotations[index], ActivePositions[index], delayTime, delayTime, 0f, 
                LeanTweenType.easeInOutExpo, LeanTweenType.easeInBack, null);
        }
    }

    /// <summary>
    /// Dealing is done: taps are accepted, and the first tap flips cards.
    /// </summary>
    public void EndDealCards()
    {
        ContinueText.gameObject.SetActive(true);
        DoNotContinue = true;
        CardsDealing = false;
    }

    /// <summary>
    /// Returns with nothing changed while any active card that is active in the hierarchy is
    /// unrevealed. Once all are revealed, the prompt switches to continueText and DoNotContinue is
    /// cleared, so the next tap adds the cards to the collection.
    /// </summary>
    public void EndCardRowReveal()
    {
        foreach(Transform active in ActiveCards)
        {
            PlayableCard3D card = active.GetComponent<PlayableCard3D>();

            if (card.gameObject.activeInHierarchy && !card.Revealed)
            { 
                return;
            }
        }

        ProtoPropertyBag ppbText = RTSData.LoadedData.GetProtoObject<ProtoPropertyBag>("ui_reward_screen_text", false);
        ContinueText.SetText(ppbText.GetString("continueText", null));

        DoNotContinue = false;
    }

    public void StartAddCardsSequence()
    {
        StopCardSound();
        BFAudioManager.PlaySound(addToCollectionSound);

        // Check for edge case to ensure no null refs
        if (ActiveCards == null || ActiveCards.Count <= 0)
        {
            // The add sound has already played by the time this early return is taken.
            return;
        }

        // Blocks taps until EndAddCardsSequence.
        CardsDealing = true;

        ContinueText.gameObject.SetActive(false);
        AddCollectionFx.SetActive(false);

        CardsAddedText.SetText((string)RTSData.LocString(OneCardAddedText));

        // A single card skips the gather move (moveTime 0) and only flies off.
        float moveTime = 0f;
        if (ActiveCards.Count > 1)
        {
            CardsAddedText.SetText((string)RTSData.LocString(MultipleCardsAddedText));
            moveTime = 0.75f;
        }

        // This is how quickly the cards will fly away
        float hideTime = 0.65f;

        // Find the middle index and the odd card out if any
        int middle = ActiveCards.Count / 2;
        // middle and residue choose each card's fan branch in AddCard; e.g. 5 cards give middle 2
        // and residue 1.
        int residue = ActiveCards.Count % 2;

        for (int i = 0; i < ActiveCards.Count; ++i)
        {
            AddCard(moveTime, hideTime, middle, residue, i);
        }

        // This function call in lwc time sets the flyoff text and the spawns the plup vfx
        LTDescr tmpDesc = LeanTween.delayedCall(moveTime + (hideTime * 0.35f), () =>
        {
            // Fires at moveTime + 0.35 * hideTime, e.g. 0.75 + 0.2275 = 0.9775 seconds for several
            // cards. The text rises 350 units after the last batch and 170 otherwise, and
            // EndAddCardsSequence follows 1.5 seconds later.
            if (CurrentRow + 1 == TotalRows)
            {
                ShowTextFlyoff(CardsAddedText, 350f, 1.45f);
            }
            else
            {
                ShowTextFlyoff(CardsAddedText, 170f, 1.45f);
            }
            
            AddCollectionFx.SetActive(true);
            BFAudioManager.PlaySound(addToCollectionFXSound);

            LTDescr addDelay2 = LeanTween.delayedCall(1.5f, EndAddCardsSequence);

            mLeanTweenList.Add(addDelay2.id);
        });

        mLeanTweenList.Add(tmpDesc.id);
    }

    /// <summary>
    /// Gathers one card into a fan at Center, then flies it off screen. Cards whose proto has tag
    /// bit 6 set disintegrate over moveTime and skip both the fan and the fly-off.
    /// </summary>
    private void AddCard(float moveTime, float hideTime, int middle, int residue, int index)
    {
        float fanMultiplyer = 0;
        float rotationMultyplyer = 0;

        float activeCardsCount = ActiveCards.Count;

        // Pull the card card from the collection
        GameObject _card = ActiveCards[index].gameObject;
        // Reparented keeping world position, so the card leaves its column holder without jumping.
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

            if (playableCard.CardReference.CardProto.TagBits[6] == true)
            {
                playableCard.DisintegrateCard(moveTime);
                return;
            }
        }

        // Fan and depth multipliers. With 5 cards (middle 2, residue 1): index 0 gets fan -2 and
        // rotation 3, 1 gets -1 and 1, 2 gets 0 and 0, 3 gets 1 and 2, 4 gets 2 and 4. With 4
        // cards (middle 2, residue 0), indexes 2 and 3 take the last branch: fan 1 and 2, rotation
        // 1 and 3.
        if (index < middle)
        {
            fanMultiplyer = index - middle;
            rotationMultyplyer = activeCardsCount - ((index + 1) * 2);
        }
        // Handle residue disparity
        else if (residue != 0)
        {
            fanMultiplyer = index - middle;
            rotationMultyplyer = (index - middle) * 2;
        }
        // Simple case
        else
        {
            fanMultiplyer = (index % 2) + 1;
            rotationMultyplyer = ((index - middle) * 2) + 1;
        }

        // y rises 30 per step, and z adds 20 per step to RowBaseSpacing.z - 20 * CardsPerRow.
        // Example with defaults and rotation 3: y is 90 and z is 60 - 125 - 100 = -165.
        float yValue = 30f * rotationMultyplyer;
        float zValue = 20f * rotationMultyplyer + RowBaseSpacing.z + -20 * CardsPerRow;

        // Where the cards will finally move to before flying off screen
        Vector3 newPos = new Vector3(Center.position.x, yValue, zValue);

        // This is where the cards will start flying off to
        Vector3 _hidePos = new Vector3(Center.position.x, -550f, zValue);
        // The fly-off tilts about X by 10 per step minus 75 degrees, e.g. -45 at step 3, and drops
        // to y -550 at the same depth.
        Vector3 _hideRot = new Vector3(10f * rotationMultyplyer - 75, 0f, 0f);

        // Fan out by spreading rotation
        _card.transform.Rotate(Vector3.up, 25 * fanMultiplyer);
        _card.transform.Rotate(Vector3.forward, -7 * fanMultiplyer);

        // Bring the card in front of the other cards
        _card.transform.localPosition += new Vector3(0, 0, -20);

        // Only with several cards does the card shrink to 85% and gather at newPos; a lone card
        // flies straight off.
        if (activeCardsCount > 1f)
        {
            LTDescr tmpDesc = LeanTween.scale(_card, _card.transform.localScale * 0.85f, moveTime);
            mLeanTweenList.Add(tmpDesc.id);

            // Move card from active to ready position
            UIHelpers.MoveRotateCard(_card, Vector3.zero, newPos, moveTime * 0.55f, moveTime, 0f,
                LeanTweenType.easeInOutExpo, LeanTweenType.easeInBack, null);
        }

        // The fly-off starts 0.1 seconds after the gather ends.
        LTDescr addDelay = LeanTween.delayedCall(moveTime + 0.1f, () =>
        {
            // Animate card rotating and moving off screen
            UIHelpers.MoveRotateCard(_card, _hideRot, _hidePos, hideTime * 0.65f, hideTime, 0f,
                LeanTweenType.easeInOutExpo, LeanTweenType.easeInBack, null);
        });

        mLeanTweenList.Add(addDelay.id);
    }

    /// <summary>
    /// Resets the flags so taps flip the next batch once it is shown, advances CurrentRow, and
    /// moves on to the next batch or the end.
    /// </summary>
    public void EndAddCardsSequence()
    {
        DoNotContinue = true;
        CardsDealing = false;

        ++CurrentRow;

        SetupNextRewards();
    }

    #region TEXT_FLYOFF
    /// <summary>
    /// Fades the text in over 30% of duration while it rises moveY over 80%, then fades it out over
    /// 20% and puts it back, hidden, at its starting position so it can be reused. Example with
    /// duration 1.45: rise 1.16 s, fade in 0.435 s, fade out 0.29 s.
    /// </summary>
    public void ShowTextFlyoff(TextMeshProUGUI text, float moveY, float duration)
    {
        text.alpha = 0f;
        text.gameObject.SetActive(true);

        Vector3 originalPos = text.rectTransform.localPosition;
        Vector3 newPos = originalPos + new Vector3(0, moveY, 0);

        LTDescr moveText = LeanTween.moveLocal(text.gameObject, newPos, duration * 0.8f);
        moveText.setEase(LeanTweenType.easeInOutQuart);

        mLeanTweenList.Add(moveText.id);

        LTDescr ltDescr = LeanTween.value(text.gameObject, 0f, 1f, duration * 0.3f);
        ltDescr.setEase(LeanTweenType.easeInBack);
        mLeanTweenList.Add(ltDescr.id);

        ltDescr.setOnUpdate((alpha) =>
        {
            // Skips the update if the text was destroyed before the tween finished.
            if (text == null)
            {
                return;
            }

            text.alpha = alpha;
        });

        moveText.setOnComplete(() =>
        {
            LTDescr ltDescr2 = LeanTween.value(text.gameObject, 1f, 0f, duration * 0.2f);
            mLeanTweenList.Add(ltDescr2.id);
            ltDescr2.setEase(LeanTweenType.easeOutBack);

            ltDescr2.setOnUpdate((alpha2) =>
            {
                if (text == null)
                {
                    return;
                }

                text.alpha = alpha2;
            });

            ltDescr2.setOnComplete(() =>
            {
                text.gameObject.SetActive(false);
                text.rectTransform.localPosition = originalPos;
            });
        });
    }
    #endregion


    /// <summary>
    /// Parents without keeping world position, so prefab offsets do not carry over, then hides the
    /// asset and centers it at scale one on the UI layer.
    /// </summary>
    private void InitAssetTransforms(GameObject asset, Transform parent)
    {
        // Reset Transform to prevent get world offset by prefab placement
        asset.transform.SetParent(parent, false);

        // Prepare to Animate
        asset.SetActive(false);

        // Make sure the asset is centered
        asset.transform.localScale = Vector3.one;
        asset.transform.localPosition = Vector3.zero;

        asset.SetLayer("UI", true);
    }

    /// <summary>
    /// Hides the new card, parents it under a column holder and sets its pose within the column.
    /// row and col come from index, e.g. index 7 at 5 per row is row 1, column 2.
    /// </summary>
    private void InitCard(GameObject newCard, int index)
    {
        newCard.SetActive(false);
        newCard.SetLayer("UI", true);

        // Find what row (y axis) we're on
        int row = index / CardsPerRow;
        int col = index % CardsPerRow;

        // Find the overflow
        int overflow = TotalRewards % CardsPerRow;
        int overflowIndex = TotalRewards - overflow;

        // Cards of a short final row, when there are several rows, are placed by distance from the
        // end: last to column 2, then 1, 3 and 0, keeping them around the middle. Example: 12
        // rewards at 5 per row give overflow 2 and overflowIndex 10, so index 11 goes to column 2
        // and index 10 to column 1. With no overflow, overflowIndex equals TotalRewards and every
        // card uses its own column.
        if (TotalRewards > CardsPerRow && index > overflowIndex - 1)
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
                default:
                    break;
            }
        }
        else
        {
            newCard.transform.SetParent(cardColumns[col], false);
        }


        // Move the cards into the formation we want (x,z bounds and y in the back)
        if (TotalRewards > 3)
        {
            // Pose within a column for more than three rewards. Example with defaults at row 2: x
            // 0, y 20, z -125 + 10 * 2 = -105.
            float xValue = RowBaseSpacing.x + (RowIncrSpacing.x * row);
            float yValue = RowBaseSpacing.y + (RowIncrSpacing.y * 1);
            float zValue = RowBaseSpacing.z + (RowIncrSpacing.z * row);

            newCard.transform.localPosition = new Vector3(xValue, yValue, zValue);
        }
        else if (TotalRewards > 1)
        {
            newCard.transform.localPosition = ThreeCardSpacing;
        }
        else if (TotalRewards == 1)
        {
            newCard.transform.localPosition = OneCardSpacing;
        }

        // The order in cards matches packRewards, which DealCardRow and SetupPlayableCard rely on.
        cards.Add(newCard.gameObject);

        PlayableCard3D playableCard = newCard.GetComponent<PlayableCard3D>();

        if (playableCard != null)
        {
            // For the reward view, the 3D card model is turned 180 degrees about Y and its mana
            // cost is hidden.
            playableCard.Card3dObject.transform.localEulerAngles = new Vector3(0, 180, 0);

            if(playableCard.ManaCost != null)
                playableCard.ManaCost.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Builds one column holder per card of the first row, min(rewards, CardsPerRow) of them, under
    /// CardsContainer, then spreads them around Center.
    /// </summary>
    private void SetCardColumns()
    {
        cardColumns = new List<Transform>();

        int total = Mathf.Min(packRewards.Count, CardsPerRow);

        for (int i = 0; i < total; ++i)
        {
            GameObject columnObj = new GameObject();
            columnObj.AddComponent<RectTransform>();

            columnObj.transform.SetParent(CardsContainer);
            columnObj.name = "Column_" + i;

            columnObj.SetLayer("UI", true);

            columnObj.transform.localScale = Vector3.one;
            columnObj.transform.localPosition = Vector3.zero;

            cardColumns.Add(columnObj.transform);
        }

        UIHelpers.SpreadOut(cardColumns, Center.position, ColumnSpacing.x, ColumnSpacing.z, ColumnSpacing.y, ColumnRotation, true);
    }

    #region SCREEN_SHAKE
    /// <summary>
    /// Shakes RewardsPanel rather than a camera; a shake already running is stopped and replaced,
    /// and nothing happens when there is no panel.
    /// </summary>
    public void ShakeCamera(float duration, float magnitude, float delay, float rampIn, float rampOut)
    {
        if (RewardsPanel == null)
        {
            return;
        }

        if (shakeCamCoroutine != null)
        {
            StopCoroutine(shakeCamCoroutine);
        }

        shakeCamCoroutine = StartCoroutine(ShakeSequence(duration, magnitude, delay, rampIn, rampOut, RewardsPanel));
    }

    /// <summary>
    /// Runs on unscaled time, so it still moves when the time scale is zero. damp stays 1 for the
    /// first 75% of duration, then falls linearly to 0; at ratio 0.875, 4 * 0.875 - 3 = 0.5 gives
    /// half strength. Each frame offsets x and y randomly within plus or minus magnitude * damp
    /// around the start position, which is restored at the end.
    /// </summary>
    private IEnumerator ShakeSequence(float duration, float magnitude, float delay, float rampIn, float rampOut, GameObject shakeObj)
    {
        yield return new WaitForSeconds(delay);

        Vector3 originalPos = shakeObj.transform.localPosition;

        float elapsedTime = 0f;
        while (elapsedTime < duration)
        {
            elapsedTime += Time.unscaledDeltaTime;

            float ratio = elapsedTime / duration;
            float damp = 1f - Mathf.Clamp(4f * ratio - 3f, 0f, 1f);

            float randomX = UnityEngine.Random.value * 2f - 1f;
            float randomY = UnityEngine.Random.value * 2f - 1f;

            LeanTween.value(gameObject, 0f, magnitude, duration * rampIn);

            randomX *= magnitude * damp;
            randomY *= magnitude * damp;

            shakeObj.transform.localPosition = new Vector3(randomX + originalPos.x, randomY + originalPos.y, originalPos.z);

            yield return null;
        }

        shakeObj.transform.localPosition = originalPos;
        // Cleared so ShakeCamera sees that no shake is running.
        shakeCamCoroutine = null;
    }
    #endregion
}
