/*
 * Drives the heads-up overlay of the town-building screen and routes input and simulation updates
 * into it. Setup binds it to the build-mode UX and its builder simulation, and Show and OnFocused
 * run the entry sequence: camera, audio, background fetches, then FinishEnteringBuilder, which
 * decides whether a quest slider, chest dialog or name prompt appears. Every frame, Update
 * refreshes the FPS readout, citizen models, raid toasts, suggested share prompts, the chest timer
 * and the chest button, and HandleSimEvent reacts to simulation events. Click handlers push or pop
 * dialogs on UIManager's stack, and the pointer handlers forward touches to the build-mode input
 * handler.
 */
#pragma warning disable 219

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using EVVONEX;
using EVVONEX.Anvil;
using EVVONEX.Core;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.UX.RTS;
using EVVONEX.Server;
using EVVONEX.Session;


public class BuilderOverlay : DialogBaseWithListener, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
   /// <summary>
   /// Setup payload; Setup accepts it only when mBaseMode is an RTSBuildModeUX, otherwise it
   /// asserts and returns early.
   /// </summary>
   public class  SetupState
   {
      public RTSBaseModeUX mBaseMode = null;
   }

   public TextMeshProUGUI PlayerName = null;
   public TextMeshProUGUI GuildName = null;

   public ResourceWidgetAnvil GemsWidget = null;
   public ResourceWidgetAnvil WoodWidget = null;
   public ResourceWidgetAnvil GoldWidget = null;
   public ResourceWidgetAnvil AetherWidget = null;

   public GameObject GemsUIDooberPrefab = null;
   public GameObject GoldUIDooberPrefab = null;
   public GameObject WoodUIDooberPrefab = null;
   public GameObject AetherUIDooberPrefab = null;

   public RectTransform BuildingIndicators = null;
   public RectTransform ExpansionIndicators = null;
   public RectTransform ManaIndicators = null;

   public Transform XPSlider = null;
   public Transform CitizenPanel = null;
   public Transform TrophySlider = null;
   public Transform PlayerPanel = null;
   public Transform PlayerPanelDestination = null;

   public GameObject TrophyValue = null;
   public GameObject TrophyIcon = null;
   public GameObject TrophyLocked = null;
   public Image LeagueIcon = null;

   public Transform DooberPanel = null;
   public Transform DebugButton = null;
   public GameObject ConfirmCancelPrefab = null;
   public bool ConfirmCancelOpen = false;
   /// <summary>
   /// Maps screen aspect ratio (width / height) to a uniform scale for aspectScaledTransforms. With
   /// the two linear keys, 4:3 (1.3333) gives 0.75, 16:9 (1.7778) gives 1.0, and 1.5556 gives
   /// 0.875.
   /// </summary>
   public AnimationCurve aspectScaleCurve = AnimationCurve.Linear(1.3333f, 0.75f, 1.7778f, 1f);

   public GameObject InputPanel = null;


   public Text FPSDisplay = null;
   int mDeltaTimeIndex = 0;
   /// <summary>
   /// Ring buffer of the last ten frame intervals in seconds, indexed by mDeltaTimeIndex; Update
   /// averages it each time the index wraps.
   /// </summary>
   float[] mDeltaTimeHistory = new float[10];
   /// <summary>
   /// Stopped and restarted at each Update, so it measures the time from one Update to the next
   /// rather than the cost of Update itself.
   /// </summary>
   System.Diagnostics.Stopwatch mStopwatch = new System.Diagnostics.Stopwatch();
   /// <summary>
   /// One-shot latch: the first GOD_CHANGED, PATRON_GOD or TUTORIAL_COMMAND event seen while the
   /// sim has an associated temple moves the player panel and clears this, so later events leave
   /// the panel alone.
   /// </summary>
   bool mNoGod = true;

   public BFButton DesignButton = null;

   public Sprite EmptyGuild = null;
   public Sprite FilledGuild = null;

   public CanvasGroup ContentCanvasGroup = null;

   public GameObject[] ButtonsToDisableWhenBuilding;

   public GameObject CloudCanvas = null;

   public GameObject CloudLoadingText = null;

   /// <summary>
   /// Citizen count the headquarters model was last synced to. It starts at -1 so the first
   /// UpdateCitizenUX call always runs.
   /// </summary>
   protected int AvailableBuilders = -1;

   /// <summary>
   /// True until the first OnFocused after Setup has run the session-entry work; Show also uses it
   /// to initialize the terrain and pan to the headquarters only once.
   /// </summary>
   public bool mFirstFocus = true;
   public bool firstUpgradeGlow = true;

   public bool Overhead = false;

   private Transform buildings;

   /// <summary>
   /// One-shot callback that Show invokes and then clears, so it runs at most once per assignment.
   /// </summary>
   public static Action GodSwitchAction;
   /// <summary>
   /// Static, so it stays true only until the first overlay's Start; that instance alone gets
   /// isFirstLaunch set, which gates the first-launch chest and removed-buildings prompts in
   /// FinishEnteringBuilder.
   /// </summary>
   static bool sFirstLaunch = true;

   [Header("Pip Notifications")]
   public NotificationPip    QuestsPip;
   public NotificationPip    BuildPip;
   public NotificationPip    CommunityPip;
   public NotificationPip    ShopPip;
   public NotificationPip    CardsPip;
   public NotificationPip    ChestPip;
   public GameObject         ChestIcon;
   [Space]
   public Image BaseQuestSlider;
   public Image QuestTopBorder;
   public Image QuestBottomBorder;
   public Color QuestNotCompleteMainColor;
   public Color QuestNotCompleteBorderColor;
   public Color QuestCompleteMainColor;
   public Color QuestCompleteBorderColor;
   public BFSlider QuestSlider;
   public TextMeshProUGUI QuestDescription;
   public TextMeshProUGUI QuestDetails;

   public ChatWidget ChatWidget = null;

   public BFButton GuildWarButton;
   public GameObject GuildWarButtonShadow;

   BuilderTerrain       mTerrainVisual;
   RTSBuildModeUX       mBuildMode;
   BuildingTitleDisplay mBuildingTitleDisplay;

   public BuilderTerrain TerrainVisual { get { return mTerrainVisual; } }

   private bool isFirstLaunch = false;

   /// <summary>
   /// Upper bound on the citizen_N child objects UpdateCitizenUX looks for on the headquarters
   /// model (citizen_1 to citizen_6).
   /// </summary>
   public const int cMaxVisibleCitizens = 6;

   /// <summary>
   /// One-shot flag: the next OnFocused refreshes pips and chest ellipses, clears it, and returns
   /// before quest messaging, entry handling and base.OnFocused. FinishEnteringBuilder also skips
   /// its generic chest popup while it is set.
   /// </summary>
   public bool SupressFocus;

   public Transform RightSide;
   public Transform LeftSide;
   public GameObject ScreenFX;
   public GameObject MaxZoomFx;
   public GameObject LetterBox;

   public ChestSlotPanel RewardChestPanel;
   public Transform EllipsePanel;
   public GameObject EllipsePrefab;
   public GameObject ChestTimer;
   public TextMeshProUGUI ChestTimerText;
   public Image ChestButtonImage;
   public GameObject ChestReadyGlow;
   public GameObject ChestOpenBurst;

   public CameraControl mCameraCtrl;
   float prevZoom;
   string currentGod;
   /// <summary>
   /// Chest chosen by FinishEnteringBuilder for display: the newly rewarded slot's chest or an
   /// overflow chest.
   /// </summary>
   ProtoChest _uxRewardChest;
   /// <summary>
   /// Count of Setup calls made on any instance during the process lifetime.
   /// </summary>
   static int gSetupCallCount;

   public Transform[] aspectScaledTransforms;

   public static bool sAmbientDebug;

   GameObject FPSBackground;

   /// <summary>
   /// Rank-up share prompts are skipped while the player level is at or below this value. With the
   /// default -1, no prompt is skipped unless the level is -1 or less.
   /// </summary>
   public int DebugLevelUpTo = -1;

   /// <summary>
   /// Binds the overlay to the build mode and its simulation. The order matters: SetSimulation must
   /// come before UpdateGod, which reads mSimulation, and mBuildMode must be set before the title
   /// display and citizen sync, which both read it. If the mode is not an RTSBuildModeUX, the
   /// method returns before base.Setup and leaves mBuildMode null; OnFocused later pops the dialog
   /// in that case.
   /// </summary>
   public override void Setup(object setupData, Action callback)
   {
      SetupState setupState = setupData as SetupState;

      mBuildMode = setupState.mBaseMode as RTSBuildModeUX;
      if (mBuildMode == null)
      {
         BFDebug.Assert("Invalid SetupState: {0} is not a BuildModeUX", setupState.mBaseMode);
         return;
      }

      SetSimulation(mBuildMode.mBuilderSim);

      mTerrainVisual = setupState.mBaseMode.TerrainVisual;

      UpdateGod();
      setupState.mBaseMode.SetOverlayDialog(this);

      InitializeBuildingTitleDisplay();

      UpdateCitizenUX();

      base.Setup(setupData, callback);

      mFirstFocus = true;

      // When the battle results dialog is still showing, the overlay starts invisible and its next
      // focus is suppressed. Hide restores alpha to 1.
      if (UIManager.Instance.LoadingScreen.BattleResultsDialog.isActiveAndEnabled)
      {
         SupressFocus       = true;
         ContentCanvasGroup.alpha = 0;
      }

      gSetupCallCount++;

      ChatWidget.Setup();

      // Caches the camera control and its zoom so Update can spot zoom changes by comparing
      // against prevZoom.
      if (mBuildMode.TerrainVisual != null)
      {
         mCameraCtrl = mBuildMode.TerrainVisual.ActiveCameraControl;
         prevZoom    = mCameraCtrl.mZoomPercent;
      }

      // Requests the previous PVP period's results only when rewards are claimable, the results
      // are not already cached in SessionData under "pvp_period_results", and no fetch is in
      // flight. ProcessFetch applies the same guard.
      if (Anvil.Session != null && Anvil.BuilderSim.SessionData != null &&
          Anvil.BuilderSim.CanClaimLeaderboardRewards &&
          !Anvil.BuilderSim.SessionData.ContainsKey("pvp_period_results") &&
          !Anvil.Session.FetchingPVPPeriodResults)
      {
         Anvil.Session.FetchPVPPeriodResults(UIHelpers.RespondToPVPPeriodResultsFetch, Anvil.BuilderSim.CurrentPVPPeriod - 1);
      }

      UpdatePips();

      CreateChestEllipses();

   }

   protected override void PostShow()
   {
      base.PostShow();
      
   }

   /// <summary>
   /// Waits one frame before setting up the reward chest panel, so the call happens after the
   /// current frame's layout work.
   /// </summary>
   IEnumerator SetupRewardChestSlotCoroutine()
   {
      yield return null;

      RewardChestPanel.Setup(-1, true);
   }

   public void OnQuestsClicked()
   {
      CloseChestDialogIfOpen();

      UIManager.Instance.PushDialog<QuestsDialog>();
   }

   /// <summary>
   /// Spawns a confirm or cancel widget for the building as a child of the overlay. Sibling index 3
   /// fixes its draw order among the overlay's children, since later siblings render on top.
   /// ConfirmCancelOpen is what OnPlayerClick checks to refuse opening the profile dialog.
   /// </summary>
   public void ShowBuildingConfirmCancel(RTSBuilderObjectUX building, bool useGems = false)
   {
      GameObject temp = GameObject.Instantiate(ConfirmCancelPrefab) as GameObject;
      temp.SetActive(true);
      temp.GetComponent<RectTransform>().SetParent(gameObject.GetComponent<RectTransform>());
      temp.transform.SetSiblingIndex(3);
      temp.GetComponent<ConfirmCancel>().SetBuilding(building, mTerrainVisual, useGems);

      ConfirmCancelOpen = true;
   }

   /// <summary>
   /// Creates the building title display once, under the same parent and at the same sibling index
   /// as the confirm widget, and leaves it inactive until something shows it.
   /// </summary>
   void InitializeBuildingTitleDisplay()
   {
      GameObject temp = GameObject.Instantiate(mBuildMode.BuildingTitleDisplayPrefab) as GameObject;
      temp.GetComponent<RectTransform>().SetParent(gameObject.GetComponent<RectTransform>());
      temp.transform.SetSiblingIndex(3);
      mBuildingTitleDisplay = temp.GetComponent<BuildingTitleDisplay>();

      temp.SetActive(false);
   }

   /// <summary>
   /// Safe to call before Setup has created the display; the text is simply dropped then.
   /// </summary>
   public void SetBuildingTitleDisplaySubtext(string txt)
   {
      if (mBuildingTitleDisplay != null)
      {
         mBuildingTitleDisplay.SetSubtext(txt);
      }
   }

   /// <summary>
   /// Returns the active camera to its default zoom and position with zero heading and zero heading
   /// offset.
   /// </summary>
   public void ResetCamera()
   {
      mBuildMode.TerrainVisual.ActiveCameraControl.ResetZoomAndPosition();
      mBuildMode.TerrainVisual.ActiveCameraControl.SetHeading(0.0f, 0.0f);
      mBuildMode.TerrainVisual.ActiveCameraControl.HeadingOffset = 0f;
   }

   public void UpdateZoomPercentFx()
   {
      RTSBuildModeUX mode = Anvil.ActiveUX as RTSBuildModeUX;
      if (mode == null)
      {
         return;
      }
   }

   /// <summary>
   /// Caches the current god's name for CheckUnlockedCampaignProgress and falls back to "zeus" when
   /// the sim reports none. currentGod stays unchanged if the sim is missing or MaxZoomFx is
   /// unassigned.
   /// </summary>
   void UpdateGod()
   {
      RTSBuilderSim sim = mSimulation as RTSBuilderSim;
      if (sim == null || MaxZoomFx == null)
      {
         return;
      }

      ProtoGod god = sim.GetCurrentGod();
      currentGod = god != null ? god.Name : "zeus";
   }

   /// <summary>
   /// Destroys the terrain visual that Setup took from the base mode before the base cleanup runs,
   /// and nulls the reference so it is not destroyed twice.
   /// </summary>
   public override void Cleanup()
   {
      if (mTerrainVisual != null)
      {
         Destroy(mTerrainVisual.gameObject);
         mTerrainVisual = null;
      }

      base.Cleanup();
   }

   /// <summary>
   /// Hides the design button at start and records whether this is the first overlay created in the
   /// process.
   /// </summary>
   protected override void Start()
   {
      base.Start();
      DesignButton.gameObject.SetActive(false);

      if (sFirstLaunch)
      {
         isFirstLaunch = true;
         sFirstLaunch = false;
      }
   }

   //just for debug
   void OnGUI()
   {
      // Draws the time until the next ambient event when sAmbientDebug is set. The text box starts
      // at half the screen width, and its font size is 3% of the screen height, so a 1080-pixel
      // screen gives 32.
      int w = Screen.width, h = Screen.height;

      if (sAmbientDebug)
      {

         GUIStyle guistyle = new GUIStyle();
         Rect rect = new Rect(w / 2, 0, w, h * 2 / 100);
         guistyle.alignment = TextAnchor.UpperLeft;

         guistyle.fontSize = h * 3 / 100;
         guistyle.normal.textColor = new Color(1f, 1f, 1f, 1f);


         RTSBuilderSim sim = mSimulation as RTSBuilderSim;
         System.TimeSpan ts = System.TimeSpan.Zero;
         System.DateTime nextAmbientCooldown = sim.AmbientManager.NextCooldown(sim);
         // A cooldown that is already past, or equal to DateTime.MaxValue, is shown as zero
         // instead of a countdown.
         if (nextAmbientCooldown > sim.Now && nextAmbientCooldown != System.DateTime.MaxValue)
         {
            ts = nextAmbientCooldown - sim.Now;
         }


         string text = "Next Ambient: " + ts;

         rect.y += 40;

         GUI.Label(rect, text, guistyle);
      }
   }

   /// <summary>
   /// Overhead mode hides the menu buttons and shows the expansion indicators; leaving it does the
   /// reverse.
   /// </summary>
   public void SetCameraOverheadMode(bool overhead)
   {
      Overhead                                = overhead;

      ToggleMenuButtons(!overhead);

      ExpansionIndicators.gameObject.SetActive(overhead);
   }

   /// <summary>
   /// Flips the mana indicators on each call; passing forceOff hides them regardless of their
   /// current state.
   /// </summary>
   public void ToggleManaShowing(bool forceOff = false)
   {
      if (forceOff == true)
      {
         ManaIndicators.gameObject.SetActive(false);
      }
      else
      {
         ManaIndicators.gameObject.SetActive(!ManaIndicators.gameObject.activeSelf);
      }

   }

   /// <summary>
   /// Per-frame driver. It measures frame time, refreshes the FPS text every tenth frame, syncs
   /// citizens, reacts to zoom changes, toasts pending raids, handles one suggested share prompt,
   /// and updates the chest timer, chest button and ellipses.
   /// </summary>
   protected override void Update()
   {
      base.Update();

      mStopwatch.Stop();

      // Stores the interval since the previous Update in seconds, then logs the same interval in
      // milliseconds to the update-time histogram metric.
      mDeltaTimeHistory[mDeltaTimeIndex] = mStopwatch.ElapsedMilliseconds / 1000f;

      Anvil.Session.ClientMetrics.LogMetricHistogram(RTSData.ProtoGlobals.Battle.LogLevelForSharedUpdate, "BuilderOverlayUpdateHist", mStopwatch.ElapsedMilliseconds, 5, 0, 60);

      mStopwatch.Reset();
      mStopwatch.Start();

      // Every tenth frame the ten intervals are summed and the FPS is 10 divided by that sum. For
      // example, ten 20 ms frames sum to 0.2 s, which shows 50.
      if (++mDeltaTimeIndex >= 10)
      {
         mDeltaTimeIndex = 0;

         float deltaTime = 0.0f;

         for (int i = 0; i < 10; ++i)
         {
            deltaTime += mDeltaTimeHistory[i];
         }

         // The FPS background is shown only when the "FPSShow" preference is non-zero; an absent
         // preference reads as 0 and keeps it hidden.
         bool isStatsVisible = (PlayerPrefs.GetInt("FPSShow", 0) == 0);

         string fpsString = string.Format("{0}", (int)(1 * 10 / deltaTime));

         FPSDisplay.text = fpsString;

         if (FPSBackground == null)
         {
            FPSBackground = Utility.GetNamedChild(this.gameObject, "FPSBackground");
         }
         if (FPSBackground != null && FPSBackground.activeSelf != !isStatsVisible)
         {
            FPSBackground.SetActive(!isStatsVisible);
         }
      }
      UpdateCitizenUX();

      // UpdateZoomPercentFx runs only on frames where the camera's zoom percent has changed since
      // the last check.
      if (mCameraCtrl != null && prevZoom != mCameraCtrl.mZoomPercent)
      {
         prevZoom = mCameraCtrl.mZoomPercent;
         UpdateZoomPercentFx();
      }

      // Raid notifications are handled only while at most one dialog is stacked and no title
      // dialog is present, so they do not appear over other screens.
      if (UIManager.Instance.DialogStackCount <= 1 && UIManager.Instance.TitleDialog == null && mBuildMode != null)
      {
         if (mBuildMode != null && mBuildMode.mBuilderSim != null && mBuildMode.mBuilderSim.AttackRecordManager != null)
         {

            List<AttackRecord> pendingTownAttackedMessages = mBuildMode.mBuilderSim.AttackRecordManager.DefenseRecordsReadyToView();

            if (pendingTownAttackedMessages != null)
            {
               // A single raid names the attacker and shows its trophy delta. Several raids are
               // merged into one toast with the summed delta; for example, deltas of 12 and 8 show
               // "20". Numbers use the n0 format, so thousands get separators.
               if (pendingTownAttackedMessages.Count == 1)
               {
                  ToasterMessage.MessageData msg = new ToasterMessage.MessageData();
                  msg.toastType = ToasterMessage.ToasterType.WasRaided;
                  msg.TitleSmall = RTSData.LocStringFormat("{0} attacked you!", pendingTownAttackedMessages[0].AttackerInfo.Name);
                  msg.TextSmall = string.Format("{0:n0}", pendingTownAttackedMessages[0].TrophyDelta);
                  UIManager.ToasterInstance.PushToaster(msg);
               }
               else
               {
                  int totalTrophyLoss = 0;
                  foreach (AttackRecord record in pendingTownAttackedMessages)
                  {
                     totalTrophyLoss += record.TrophyDelta;
                  }

                  ToasterMessage.MessageData msg = new ToasterMessage.MessageData();
                  msg.toastType = ToasterMessage.ToasterType.WasRaided;
                  msg.TitleSmall = RTSData.LocString("Your town has been attacked!");
                  msg.TextSmall = string.Format("{0:n0}", totalTrophyLoss);
                  UIManager.ToasterInstance.PushToaster(msg);
               }

               //mark the attack records as viewed
               foreach (AttackRecord record in pendingTownAttackedMessages)
               {
                  Anvil.UxManager.ProcessBuilderCommand(new MarkAttackRecordViewedCommand(record.RecordId));
               }

            }
         }
      }

      // trigger suggest game feeds
      RTSBuilderSim sim = (RTSBuilderSim)mSimulation;
      // Suggested share prompts are processed only while this overlay is top of the stack and its
      // content accepts input. Only the first queued quest is handled per frame, so a list of
      // three takes at least three frames.
      if (UIManager.Instance.IsDialogOnTop<BuilderOverlay>() && ContentCanvasGroup.interactable)
      {
         List<ProtoId> questIds = sim != null && sim.QuestManager != null ? sim.QuestManager.mSuggestGameFeeds : null;
         if (questIds != null && questIds.Count > 0)
         {
            // check if quest has share prompt
            ProtoQuest protoQuest = questIds[0].Proto as ProtoQuest;
            if (protoQuest != null)
            {
               // The prompt is shown only after FTUE is complete. A rank-up prompt is skipped
               // while the level is within DebugLevelUpTo. An empty Prompt shares directly with
               // the action text, and otherwise the player is asked through ShareDialog.
               if (protoQuest.SuggestGameFeedOnCompletion != null && sim.QuestManager.IsFTUEComplete)
               {
                  if (protoQuest.SuggestGameFeedOnCompletion.FeedType != null &&
                     protoQuest.SuggestGameFeedOnCompletion.FeedType.Name == "RankUp" &&
                     sim.GetPlayerLevel() <= DebugLevelUpTo)
                  {
                     // skip rank up messages until we're supposed to be showing them
                  }
                  else if (string.IsNullOrEmpty(protoQuest.SuggestGameFeedOnCompletion.Prompt))
                  {
                     FeedManagerUX.ShareFeedQuest(protoQuest.SuggestGameFeedOnCompletion.ActionText, string.Empty);
                  }
                  else
                  {
                     UIManager.Instance.PushDialog<ShareDialog>(new ShareDialog.SetupData()
                     {
                        type = ShareDialog.ShareEventType.FeedQuest,
                        prompt = protoQuest.SuggestGameFeedOnCompletion.Prompt,
                        action = protoQuest.SuggestGameFeedOnCompletion.ActionText
                     });
                  }
               }

               // send all IDs back for acknowledgement
               List<ProtoId> acknowledgements = new List<ProtoId>();
               acknowledgements.Add(protoQuest.Id);
               Anvil.UxManager.ProcessBuilderCommand(new AcknowledgeSuggestGameFeedsCommand(acknowledgements));
            }
            else
            {
               BFDebug.Assert("BuilderOverlay.Update has null QuestManager.mSuggestGameFeeds item");
            }
         }
      }

      //
      // Check the rewardchests if anything is locked.
      // 
      if (sim.mRewardChestManager.IsAnyChestUnlocking(sim.Now))
      {
         // The timer shows the remaining unlock time of the slot currently unlocking, converted
         // through FixedPointNumber and truncated to whole seconds; for example, 90.7 seconds is
         // passed on as 90.
         RewardChest unlockingChest = sim.mRewardChestManager.RewardChestSlots[sim.mRewardChestManager.GetCurrentUnlockingChestIdx(sim.Now)];

         ChestTimer.SetGameObjectActive(true);
         FixedPointNumber fp2 = (FixedPointNumber)(unlockingChest.UnlockFinishTime - Anvil.BuilderSim.Now).TotalSeconds;
         ChestTimerText.SetText(UIHelpers.SecondsToTimeString((int)fp2));

      }
      else
      {
         //otherwise, go back to treasury
         ChestTimerText.SetText(RTSData.LocString("Treasury"));
         ChestTimer.SetGameObjectActive(true);
      }
      
      //
      // Determine Reward Chest Button image and state
      // 

      //button is set to "open" if currently has reward chest dialog open, regardless of chests being unlocked
      if (UIManager.Instance.IsDialogOnStack<RewardChestDialog>())
      {
         ChestButtonImage.SetSprite(GetChestButtonImage( ChestButtonState.open ));
         if (sim.mRewardChestManager.NumSlotsReadyForOpening() <= 0 && ChestReadyGlow != null)
         {
            ChestReadyGlow.SetActive(false);
         }
      }
      //button is set to "ready" when a chest is ready to open
      else if (sim.mRewardChestManager.NumSlotsReadyForOpening() > 0)
      {
         ChestButtonImage.SetSprite(GetChestButtonImage(ChestButtonState.ready));
         if (ChestReadyGlow != null)
         {
            ChestReadyGlow.SetActive(true);
         }

         if (ChestOpenBurst != null)
         {
            ChestOpenBurst.SetActive(false);
         }
      }
      //If none of the above is true, button should be set to closed
      else
      {
         ChestButtonImage.SetSprite(GetChestButtonImage(ChestButtonState.normal));

         if (ChestReadyGlow != null)
         {
            ChestReadyGlow.SetActive(false);
         }

         if( ChestOpenBurst != null)
         {
            ChestOpenBurst.SetActive(false);
         }
      }
      UpdateChestEllipses();
   }

   private enum ChestButtonState { normal, open, ready };

   /// <summary>
   /// Resolves the chest button sprite by name; any state other than open or ready falls through to
   /// the closed sprite.
   /// </summary>
   private Sprite GetChestButtonImage(ChestButtonState buttonState)
   {
      Sprite buttonSprite;

      switch ( buttonState )
      {
        case ChestButtonState.open:

            buttonSprite = UIManager.GetUISpriteByName("Icon_ChestsButton_Open");

            break;

         case ChestButtonState.ready:

             buttonSprite = UIManager.GetUISpriteByName("Icon_ChestButton_Ready");
             break;

         default:
         case ChestButtonState.normal:

             buttonSprite =  UIManager.GetUISpriteByName("Icon_ChestsButton_Closed");
             break;
      }

      return buttonSprite;

   }

   /// <summary>
   /// Slides the player panel horizontally to the destination's x position and keeps its own y and
   /// z.
   /// </summary>
   public void UseGodPanel()
   {
      PlayerPanel.transform.position = new Vector3(PlayerPanelDestination.transform.position.x,
         PlayerPanel.transform.position.y,
         PlayerPanel.transform.position.z);
   }

   /// <summary>
   /// Shows one citizen model on the headquarters per available citizen. The work is skipped unless
   /// forced or unless ProtoGlobals.CitizenCount has changed since the last sync. For example, a
   /// count of 4 activates citizen_1 to citizen_4 and hides citizen_5 and citizen_6.
   /// AvailableBuilders is updated even when no headquarters or visual is found, so a missing model
   /// is not retried until the count changes or force is passed.
   /// </summary>
   public void UpdateCitizenUX(bool force = false)
   {
      var sim = mBuildMode.mBuilderSim;
      if (force == true || RTSData.ProtoGlobals.CitizenCount != AvailableBuilders)
      {
         RTSBuilderObject hq = null;
         for (int i = 0; i < sim.Buildings.Count; i++)
         {
            if (sim.Buildings[i].ProtoUnit.Tags[ProtoUnitTag.Headquarters])
            {
               hq = sim.Buildings[i];
               break;
            }
         }

         RTSBaseObjectUX buildingUx = null;
         if (hq != null && mBuildMode.SimIDToUnityMap.TryGetValue(hq.InstanceID, out buildingUx))
         {
            var asset = buildingUx.Visual;
            for (int i = 0; i < cMaxVisibleCitizens; i++)
            {
               GameObject citizen = Utility.GetNamedChild(asset.gameObject, "citizen_" + (i + 1).ToString());

               if (citizen != null)
               {
                  if (i < RTSData.ProtoGlobals.CitizenCount)
                  {
                     citizen.SetActive(true);
                  }
                  else
                  {
                     citizen.SetActive(false);
                  }
               }
            }
         }
         AvailableBuilders = RTSData.ProtoGlobals.CitizenCount;
      }
   }

   /// <summary>
   /// Turns simulation events into overlay feedback. Several event types end by rebuilding the card
   /// pip cache; the god-related types share the one-shot mNoGod panel move.
   /// </summary>
   protected override void HandleSimEvent(RTSSimEvent simEvent)
   {

      switch (simEvent.Type)
      {
         case RTSSimEvent.EventType.CRAFT:
            {
               // For crafted items, the effect's origin is the ambient spawn the craft came from,
               // if it has a handle other than -1. That spawn is removed and road patches are
               // regenerated. Otherwise the origin is the event's grid location converted to world
               // space.
               RTSCraftSimEvent _event = simEvent as RTSCraftSimEvent;

               RandomItemResult item = _event.ProtoRandomItem1;

               Vector3 spawnPos = new Vector3();
               
               
               if( _event.ambientHandle != -1 )
               {
                  var asset = TerrainVisual.RoadPatchManager.GetAmbientSpawnFromHandle(_event.ambientHandle);

                  if( asset != null )
                  {
                     spawnPos = asset.GO.transform.position;
                     TerrainVisual.RoadPatchManager.RemoveAmbientSpawn(asset.Handle);
                     mBuildMode.GenerateRoadPatches();
                  }
                 
               }
               else
               {
                  spawnPos = mBuildMode.TerrainVisual.GridToWorldPosition(_event.location.x.ToFloat(), _event.location.y.ToFloat());
               }

               // Resource rewards float up as "+quantity" text with the resource icon, starting at
               // the origin's screen point and flying Screen.height / 8 pixels, which is 135 on a
               // 1080-pixel screen. Other items, except buildings, spawn a doober at the grid
               // location. Buildings get no effect here.
               if(_event.ProtoRandomItem1.Type == ProtoRandomItem.ItemType.resource)
               {
                  UIManager.FlyOffInstance.PushFlyOff(gameObject,
                     new FlyOff.FlyOffObject
                     {
                        distanceToFly = Screen.height / 8,
                        text = "+" + _event.ProtoRandomItem1.ItemQty,
                        type = FlyOff.FlyOffType.textimage,
                        itemImage = UIManager.GetSpriteForResource(_event.ProtoRandomItem1.ProtoAsResource.ResourceType),
                        worldObject = null,
                        worldLocation = spawnPos,
                        StartingPos = mBuildMode.TerrainVisual.ActiveCamera.WorldToScreenPoint(spawnPos),
                        DontDestroyWithParent = true
                     }
                  );


               }
               else if(_event.ProtoRandomItem1.Type != ProtoRandomItem.ItemType.building)
               {
                  mBuildMode.SpawnItemDoober(null,
                     item.ProtoId,
                     DooberPanel, item.ItemQty,
                     item.Value,
                     mBuildMode.TerrainVisual.GridToWorldPosition(_event.location.x.ToFloat(), _event.location.y.ToFloat()));
               }
                  // The card pip cache is passed true when the showHiddenCards preference is 0 or
                  // absent.
                  bool showHiddenCards = (PlayerPrefs.GetInt(Key.showHiddenCards, 0) == 0);
                  mBuildMode.mBuilderSim.CardManager.UpdateCardPipCache(showHiddenCards);
               
            }
            break;
         case RTSSimEvent.EventType.GRANT_ITEM:
            {
               bool showHiddenCards = (PlayerPrefs.GetInt(Key.showHiddenCards, 0) == 0);
               mBuildMode.mBuilderSim.CardManager.UpdateCardPipCache(showHiddenCards);
            }
            break;
         case RTSSimEvent.EventType.LOOT_POUCHES:
            {
               bool showHiddenCards = (PlayerPrefs.GetInt(Key.showHiddenCards, 0) == 0);
               mBuildMode.mBuilderSim.CardManager.UpdateCardPipCache(showHiddenCards);
            }
            break;
         case RTSSimEvent.EventType.PENDING_RESOURCE_CHANGED:
            {
               break;
            }
         // Moves the player panel only once a temple is associated with the sim, so events that
         // arrive earlier leave mNoGod set and the panel is moved on a later event.
         case RTSSimEvent.EventType.GOD_CHANGED:
            {
               if (mNoGod == true)
               {
                  if (mBuildMode.mBuilderSim.AssociatedTemple != -1)
                  {
                     UseGodPanel();
                     mNoGod = false;
                  }
               }

               break;
            }
         // Same one-shot panel move as GOD_CHANGED, but it also hides building foundations on the
         // active build mode.
         case RTSSimEvent.EventType.PATRON_GOD:
            {
               if (mNoGod == true)
               {
                  if (mBuildMode.mBuilderSim.AssociatedTemple != -1)
                  {
                     UseGodPanel();
                     ((RTSBuildModeUX)Anvil.ActiveUX).SetFoundationVisibility(false);
                     mNoGod = false;
                  }
               }

               break;
            }
         case RTSSimEvent.EventType.TUTORIAL_COMMAND:
            {
               if (mNoGod == true)
               {
                  if (mBuildMode.mBuilderSim.AssociatedTemple != -1)
                  {
                     UseGodPanel();
                     mNoGod = false;
                  }
               }

               break;
            }
         case RTSSimEvent.EventType.ClientUx:
            {
               // A client UX event on the headquarters clears the current selection; events on
               // other buildings only refresh the card pip cache.
               RTSBuilderSimUxEvent uxEvent = simEvent as RTSBuilderSimUxEvent;

               bool showHiddenCards = (PlayerPrefs.GetInt(Key.showHiddenCards, 0) == 0);
               mBuildMode.mBuilderSim.CardManager.UpdateCardPipCache(showHiddenCards);

               RTSBuilderObject building = mBuildMode.mBuilderSim.InstanceTable.GetBuildingByInstanceID(uxEvent.InstanceID);

               if (building != null)
               {

                  if (building.ProtoUnit.Tags[ProtoUnitTag.Headquarters])
                  {
                     mBuildMode.SetSelectedObject(null, true);
                  }
               }
            }
            break;

         // Initial sim event: re-enables menu buttons, refreshes expansions when a build mode is
         // active, and assigns the generated name with the player's id appended, then shows chat.
         case RTSSimEvent.EventType.INITIAL:
            {
               RTSBuilderSimEvent _event = simEvent as RTSBuilderSimEvent;
               if (_event != null)
               {
                  ToggleMenuButtons(true);
               }

               // update expansions if the simulation is active
               var mode = Anvil.ActiveUX as RTSBuildModeUX;
               if (mode != null)
               {
                  mode.UpdateExpansions();
               }

               // generate name for new user
               string playerNameWithId = RTSData.ProtoGlobals.GeneratedNameString + mBuildMode.mBuilderSim.Player.BFID.ToString();
               Anvil.Session.SetPlayerName(playerNameWithId, OnNameChangeSuccess, OnNameChangeFailure);

               UIManager.Instance.RaveLoginButton.SetActive(false);
               UIManager.Instance.Chat.Show();
               UIManager.Instance.Chat.gameObject.SetGameObjectActive(true);
            }
            break;
      }
   }

   /// <summary>
   /// Refreshes the name on the BuilderOverlay that UIManager returns, not necessarily this
   /// instance, and does nothing when there is none.
   /// </summary>
   void OnNameChangeSuccess()
   {
      BuilderOverlay _builderOverlay = UIManager.Instance.GetTopDialog<BuilderOverlay>();
      if (_builderOverlay != null)
      {
         _builderOverlay.UpdatePlayerName();
      }
   }

   void OnNameChangeFailure(string error)
   {
   }

   /// <summary>
   /// Sends the first non-avenge record to the build mode for the post-attack town view.
   /// </summary>
   void ShowTownAttackedMessage(List<AttackRecord> pendingTownAttackedMessages)
   {
          
      AttackRecord recordOfInterest = null;
      foreach (AttackRecord record in pendingTownAttackedMessages)
      {
         if (record.IsAvenge == false)
         {
            recordOfInterest = record;
            break;
         }
      }

      // this could be null because we might have only really pending avenge records

      if (recordOfInterest != null)
      {
         mBuildMode.SetTownPostAttack(recordOfInterest);
      }
   }

   public static void ShowAttackMessage(AttackRecord record)
   {
      string message = record.NumStars > 0 ?
         "You successfully attacked\n" : "You failed to defeat\n";
      message += string.Format("{0}\nLevel: {1}\nLaurel Wreaths: {2}\nPatron god: {3}\n",
         record.DefenderInfo.Name,
         record.DefenderInfo.Level,
         record.DefenderInfo.Trophies,
         record.DefenderInfo.Patron);
      message += string.Format("You raided {0} gold\n", record.TotalResourcesStolen.Gold);

      message += record.TrophyDelta > 0 ?
         string.Format("You lost {0} Laurel Wreath\n", record.TrophyDelta)
         : string.Format("You won {0} Laurel Wreath\n", -record.TrophyDelta);

      message += string.Format("\nBattle lasted {0} seconds\nBattle started {1}\nStars {2}",
         record.Duration, record.StartTime, record.NumStars);
   }

   /// <summary>
   /// Makes the town visible and kicks off the background fetches for guild, chat, mail and
   /// friends. It also sets up the league icon, overlay camera, audio and FPS background.
   /// </summary>
   public override void Show()
   {
      base.Show();

      mTerrainVisual.gameObject.SetActive(true);
      GuildManagerUX.Instance.InitialGetGuild();
      ChatManagerUX.Instance.InitialGetChat();
      MailManagerUX.InitialGetMail();
      FriendManagerUX.Instance.InitialGetFriends();

      mBuildMode.SetCardMode(false);

      UpdatePlayerName();

      if (GodSwitchAction != null)
      {
         GodSwitchAction();
         GodSwitchAction = null;
      }

      // Falls back to the "zeus" god data so ambient audio has a sound even when no god is chosen.
      ProtoGod god = mBuildMode.mBuilderSim.GetCurrentGod();
      if (god == null)
      {
         god = RTSData.LoadedData.GetProtoObject<ProtoGod>("zeus");
      }

      BFAudioManager.PlaySoundOnLoopingChannel(BFAudioManager.LoopingChannels.Ambient1, god.AmbientSound);

      ProtoLeaderboardTier protoTierToDisplay = Anvil.BuilderSim.GetProtoLeaderboardTier();

      // The league icon is updated only when both the tier and its sprite resolve. Trophies stay
      // locked until the PVP unlock quest is complete, and a missing unlock quest counts as
      // unlocked.
      if (protoTierToDisplay != null)
      {
         var sprite = UIManager.GetUISpriteByName(protoTierToDisplay.Icon);

         if (sprite != null)
         {
            LeagueIcon.SetSprite(sprite);
            LeagueIcon.gameObject.SetActive(true);
            bool trophiesLocked = true;
            ProtoQuest protoQuest = RTSData.ProtoGlobals.PvpUnlockQuestId.Proto as ProtoQuest;

            if (protoQuest == null || Anvil.BuilderSim.QuestManager.IsQuestCompleted(protoQuest.Id))
            {
               trophiesLocked = false;
            }

            TrophyIcon.SetActive(!trophiesLocked);
            TrophyValue.SetActive(!trophiesLocked);
            TrophyLocked.SetActive(trophiesLocked);
         }
      }

     GuildWarButton.gameObject.SetActive(false);
     GuildWarButtonShadow.gameObject.SetActive(false);

      // When we are visiting a battle, we are actually in a different world
      BFRenderMode.mCameraPrefabObj.gameObject.SetActive(true);
      // The overlay camera is found under the first child of the first child of the camera prefab,
      // so that hierarchy must keep that shape.
      Camera overlayCamera = BFRenderMode.mCameraPrefabObj.transform.GetChild(0).GetChild(0).GetComponentInChildren<Camera>();
      mBuildMode.TerrainVisual.SwitchActiveCamera(overlayCamera);

      // Disable Rave login button if FTUE complete
      if (Anvil.BuilderSim.QuestManager.IsFTUEComplete)
      {
         UIManager.Instance.RaveLoginButton.SetActive(false);
      }

      // Initializes the terrain and centers the camera on the headquarters only on the first show
      // after Setup; mFirstFocus is cleared later by OnFocused.
      if (mFirstFocus)
      {
         mTerrainVisual.Initialize();

         RTSBuilderObjectUX hq_ux = HeadquartersUx;
         if (hq_ux != null)
            TerrainVisual.ActiveCameraControl.PanToBuilding(HeadquartersUx, 0, false, false, 0.5f, 0.5f);
      }

      //audio
      
      BFAudioManager.PlaySoundOnLoopingChannel(BFAudioManager.LoopingChannels.Ambient1, god.AmbientSound);

      //only play music during builderOverlay in ftue. We need to avoid two starts in a row
      if(!mBuildMode.mBuilderSim.QuestManager.IsFTUEComplete)
      {
         // Builder music is started only during FTUE, and only when neither game-start nor builder
         // music is already current, so the music is not restarted twice in a row.
         if(RTSBaseModeUX.CurrentMusicState != MusicState.GameStart && RTSBaseModeUX.CurrentMusicState != MusicState.Builder)
         {
            RTSBaseModeUX.StartMusic(MusicState.Builder, false);
         }
      }

      Anvil.UxManager.RefreshBattleSimEmulation();

      UIManager.ToasterInstance.Next();

      ContentCanvasGroup.interactable = true;

      // Same preference test as in Update: the FPS background is active only when "FPSShow" is
      // non-zero.
      bool isFPSVisible = (PlayerPrefs.GetInt("FPSShow", 0) == 0);
      if (FPSBackground == null)
      {
         FPSBackground = Utility.GetNamedChild(this.gameObject, "FPSBackground");
      }
      if (FPSBackground != null)
      {
         FPSBackground.SetActive(!isFPSVisible);
      }

      UpdateSideButtonScale();

      UIManager.Instance.FinishTransitionMetric("City");

   }

   /// <summary>
   /// Restores the content group to fully visible and interactive, undoing the zero alpha Setup
   /// applies behind battle results. It cancels LeanTween tweens bound to this object and hides the
   /// building context menu.
   /// </summary>
   public override void Hide()
   {
      ContentCanvasGroup.alpha = 1;
      ContentCanvasGroup.interactable = true;
      ContentCanvasGroup.blocksRaycasts = true;

      LeanTween.cancel(this.gameObject);

      UIManager.Instance.BuildingContextMenu.Hide();

      base.Hide();
   }

   /// <summary>
   /// Looks up the headquarters in the sim and maps it to its UX object. The result is null when
   /// the sim has no headquarters.
   /// </summary>
   public RTSBuilderObjectUX HeadquartersUx
   {
      get
      {
         RTSBuilderObject hq = mBuildMode.mBuilderSim.GetHeadquarters();
         if (hq != null)
         {
            RTSBuilderObjectUX UX_buildingForHQ = mBuildMode.GetBuildingByInstanceID(hq.InstanceID);
            return UX_buildingForHQ;
         }
         else
            return null;
      }
   }

   /// <summary>
   /// Shows every letterbox piece over showDuration, starts hiding each after hideDelay over
   /// hideDuration, and deactivates the container at hideDelay + hideDuration. For example, 0.5, 2
   /// and 0.5 show the bars over 0.5 s, start hiding at 2 s, and switch the container off at 2.5 s.
   /// </summary>
   public void ShowLetterbox(float showDuration, float hideDelay, float hideDuration)
   {
      LetterBox.SetActive(true);

      FX_ScreenFx[] letterboxes  = LetterBox.GetComponentsInChildren<FX_ScreenFx>(true);
      for(int i = 0; i < letterboxes.Length; i ++)
      {
         // Declared inside the loop so each delayed callback captures its own piece instead of the
         // last one.
         var letterbox = letterboxes[i];
         letterbox.gameObject.SetActive(true);
         letterbox.ShowFx(showDuration);

         LeanTween.delayedCall(hideDelay, delegate (object t)
         {
            //for some reason, in the phone games they end up being null in the next frame,
            //even though we just had a reference to them... so, yeah, just make sure
            //we null-check
            if (letterbox == null)
            {
               return;
            }

            letterbox.HideFx(hideDuration);
         });
      }

      LeanTween.delayedCall(hideDelay + hideDuration, delegate (object t)
      {
         LetterBox.SetActive(false);
      });
   }

   /// <summary>
   /// Moves the cloud canvas to the scene root while keeping its world position, so it no longer
   /// follows this overlay's transform or gets destroyed with it.
   /// </summary>
   public void UnparentClouds()
   {
      CloudCanvas.transform.SetParent(null, true);
   }


   /// <summary>
   /// Plays the cloud effect of the named god's child. With hideAfterDelay, the clouds are set in
   /// place and then fade out over one second after delay. Otherwise they fade in over one second
   /// while the camera FOV eases from its current value to MaximumFOV over 1.75 seconds.
   /// </summary>
   public void ShowClouds(string god = "zeus", bool hideAfterDelay = false, float delay = 1.0f)
   {
      GameObject cloudObj = CloudCanvas.transform.Find(god, true).gameObject;

      if (cloudObj == null)
      {
         return;
      }

      cloudObj.SetActive(true);

      FX_ScreenFx[] clouds = cloudObj.GetComponentsInChildren<FX_ScreenFx>();
      for(int i = 0; i < clouds.Length; i ++)
      {
         var cloud = clouds[i];

         if (hideAfterDelay)
         {
            cloud.SetFx();
            LeanTween.delayedCall(delay, delegate (object t)
            {
               //for some reason, in the phone games they end up being null in the next frame,
               //even though we just had a reference to them... so, yeah, just make sure
               //we null-check
               if (cloud == null)
               {
                  return;
               }

               cloud.HideFx(1.0f);

            });
         }
         else
         {
            cloud.ShowFx(1.0f);
            // The FOV tween is bound to the camera control's object, so Hide's cancel on this
            // overlay does not stop it. Each step copies the zoom percent into mLastZoomPercent
            // before applying the new FOV.
            LeanTween.value(mBuildMode.TerrainVisual.ActiveCameraControl.gameObject, delegate (float a)
            {
               if (mBuildMode == null || mBuildMode.TerrainVisual == null
                 || mBuildMode.TerrainVisual.ActiveCameraControl == null)
               {
                  return;
               }

               mBuildMode.TerrainVisual.ActiveCameraControl.mLastZoomPercent = mBuildMode.TerrainVisual.ActiveCameraControl.mZoomPercent;

               mBuildMode.TerrainVisual.ActiveCameraControl.CurrentFOV = a;
               mBuildMode.TerrainVisual.ActiveCameraControl.SetFOV(a);
            }, mBuildMode.TerrainVisual.ActiveCameraControl.CurrentFOV, mBuildMode.TerrainVisual.ActiveCameraControl.MaximumFOV, 1.75f).setEase(LeanTweenType.easeInOutQuart);

         }

      }
   }

   /// <summary>
   /// Runs each time the overlay becomes the top dialog. It replays stray quest events and
   /// refreshes pips, then either runs first-entry work or handles a return from another screen,
   /// and finally applies sandbox mode, XP consumption and campaign-unlock checks.
   /// </summary>
   public override void OnFocused()
   {
      // The debug button is shown only when the "ShowDebugButton" preference is non-zero.
      bool isDebugVisible = !(PlayerPrefs.GetInt("ShowDebugButton", 0) == 0);

      if (DebugButton != null)
      {
         DebugButton.gameObject.SetActive(isDebugVisible);
      }
      // A null build mode means Setup rejected its data, so the overlay removes itself.
      if (mBuildMode == null)
      {
         UIManager.Instance.PopDialog(this);
         return;
      }
      mBuildMode.SetCardMode(false);
      RTSBuilderSim sim = ((RTSBuilderSim)mBuildMode.mBuilderSim);

      //reevaluate any events that might have found their way in the 'uncaught' list
      Queue<RTSSimEvent> uncaughtQuestEvents = new Queue<RTSSimEvent>(sim.UncaughtQuestEvents);
      while (uncaughtQuestEvents.Count > 0)
      {
         RTSSimEvent uncaughtQuestEvent = uncaughtQuestEvents.Dequeue();
         if (mBuildMode.IsQuestEventInQueue(uncaughtQuestEvent) == false)
         {
            mBuildMode.HandleBuilderSimEvent(uncaughtQuestEvent);
         }
      }
      UpdatePips();
      UpdateChestEllipses();


      if (SupressFocus)
      {
         SupressFocus = false;
         return;
      }

      QuestMessage.ShowCurrentQuestMessaging(mBuildMode);
      

      MailManagerUX.Update();

      //
      // Handle initial setup tasks when viewer first shows for a session
      //
      if (mFirstFocus)
      {

         // First focus of a session: centers on the headquarters and caches the current god before
         // deciding how to finish entering the builder.
         RTSBuilderObjectUX hq_ux = HeadquartersUx;
         if (hq_ux != null)
         {
            TerrainVisual.ActiveCameraControl.PanToBuilding(HeadquartersUx, 0, false, false, 0.5f, 0.5f);
         }

         UpdateGod();

         // some exceptions on ose when we are able to press buttons in battle results but don't claim
         // don't clear the flag in that scenario here
         if (!Anvil.UxManager.ReturningFromBattle)
         {
            // if we're not coming back from battle result, we need to clear the flag so the attack records works correct
            Anvil.UxManager.ReturningFromBattle = false;
         }

         // With no pending return action, entry finishes now. If a battle return is in progress,
         // the next focus is suppressed first so chest popups do not collide with level-up and
         // reward prompts. Otherwise entry is appended to the return action and runs when that
         // action fires.
         if (Anvil.UxManager.ReturnAction == null)
         {
            // check returningFromBattle because if this is final battle from war COW.businessRules.BattleOver may invoke
            // Anvil.UxManager.ReturnAction before receiving the server response for the rewards
            if (Anvil.UxManager.ReturningFromBattle)
            {
               SupressFocus = true;  // otherwise race condition with prompts for leveling and giving reward
            }

            FinishEnteringBuilder();
         }
         else
         {
            Anvil.UxManager.ReturnAction += () =>
            {
               // potential race condition with CampaignMap battle results dialog flow...
               // by the time this is invoked (from BuilderOverlay) the UI behind the battle result may already
               // be popped, however it is forced to the top of the stack so it shows the entire time animating on top of
               // the battle results dialog
               FinishEnteringBuilder();
            };
         }

         mFirstFocus = false;
      }

      // 
      // Handle returning to builder after battle
      // 
      else
      {
         // Later focuses re-enable input on the content. Town respawn runs only when returning
         // from battle outside the social dialog, and the battle-return flag is then cleared in
         // either case.
         ContentCanvasGroup.interactable     = true;
         ContentCanvasGroup.blocksRaycasts   = true;

         // Check if we are in a battle, viewing the buildings of the map's owner.
         if (UIManager.Instance.IsDialogOnStack<SocialDialog>() == false && Anvil.UxManager.ReturningFromBattle)
         {
            mBuildMode.SetTownRespawn();
         }

         Anvil.UxManager.ReturningFromBattle = false;
      }

      // Sandbox mode hides both side panels and opens the sandbox overlay, but only if it is not
      // already stacked.
      if (RTSSession.SandboxMode)
      {
         LeftSide.gameObject.SetActive(false);
         RightSide.gameObject.SetActive(false);

         // Pop up sandbox overlay
         if (!UIManager.Instance.IsDialogOnStack<SandboxOverlay>())
         {
            UIManager.Instance.PushDialog<SandboxOverlay>(mBuildMode);
         }
      }

      base.OnFocused();

      // Pending XP is consumed only while this overlay is on top and no return action is waiting,
      // and only if the command reports it can execute.
      if (UIManager.Instance.IsDialogOnTop<BuilderOverlay>() && Anvil.UxManager.ReturnAction == null)
      {
         if (mBuildMode.mBuilderSim.XPGained > 0)
         {
            ConsumePlayerXPCommand cmd = new ConsumePlayerXPCommand();
            if (cmd.CanExecute(mBuildMode.mBuilderSim))
            {
               Anvil.UxManager.ProcessBuilderCommand(cmd);
            }
         }
      }

      // Check for any unlocked campaign
      if (Anvil.BuilderSim.QuestManager.IsFTUEComplete)
      {
         CheckUnlockedCampaignProgress();
      }

      UIManager.ToasterInstance.Next();
   }

   /// <summary>
   /// Final step of entering the builder. It briefly shows the tagged preferred quest in the quest
   /// slider, drops the load screen, then picks at most one chest prompt, the removed-buildings
   /// notice and the forced name prompt.
   /// </summary>
   void FinishEnteringBuilder()
   {
      if (Anvil.BuilderSim.QuestManager.TaggedQuest.IsNotNull)
      {
         QuestInstance taggedstuff = Anvil.BuilderSim.QuestManager.GetInstance(Anvil.BuilderSim.QuestManager.TaggedQuest, true);
         if (taggedstuff != null)
         {
            if (taggedstuff.Proto.Preferred == true)
            {
               QuestDetails questDetails = taggedstuff.Proto.GetQuestDetails(Anvil.BuilderSim.QuestManager);

               QuestDescription.SetText((string) questDetails.Title);

               if (taggedstuff.Proto.CountersToBeCompleted.Count > 0)
               {
                  string description, image;
                  int current, target;
                  taggedstuff.GetCounterInfo(taggedstuff.Proto.CountersToBeCompleted[0], out description, out image, out current, out target);
                  // Counter 0 reads as not started, reaching the target reads as claimable, and
                  // anything between reads as in progress. The colours use the same current >= target test.
                  QuestDetails.SetText((current == 0 ? RTSData.LocString("Not Started") :
                                       (current >= target ? RTSData.LocString("Ready to Claim!") :
                                               RTSData.LocString("In Progress"))));
                  BaseQuestSlider.SetColor(current >= target ? QuestCompleteMainColor : QuestNotCompleteMainColor);
                  QuestTopBorder.SetColor(current >= target ? QuestCompleteBorderColor : QuestNotCompleteBorderColor);
                  QuestBottomBorder.SetColor(current >= target ? QuestCompleteBorderColor : QuestNotCompleteBorderColor);
               }
               
               QuestSlider.Show();
               // The slider hides after the configured persistence time. The `this != null` check
               // uses Unity's destroyed-object test, so the callback does nothing if the overlay
               // was destroyed in the meantime.
               LeanTween.delayedCall((float)RTSData.ProtoGlobals.QuestSliderPersistanceTime, delegate()
               {
                  if (this != null && QuestSlider != null)
                  {
                     QuestSlider.Hide();
                  }
               });
            }
         }
      }

      if (Anvil.BuilderSim.SessionData == null || Anvil.Session == null)
      {
         UIManager.Instance.PopLoadScreen(0.5f);
      }
      else
      {
         ProcessFetch();
         UIManager.Instance.PopLoadScreen(0.5f);
      }

      //------------------------------
      // Rewardchest. 
      //------------------------------

      bool isPvpOverflowExists = Anvil.BuilderSim.mRewardChestManager.OverflowPVPChest != null;
      bool isPveOverflowExists = Anvil.BuilderSim.mRewardChestManager.UXChestForPVEOverflow != null;
      List<RandomItemResult> chestList = new List<RandomItemResult>();
      // Chest prompts are considered only when this overlay is the only stacked dialog. The order
      // is: a newly rewarded slot (its chest is only recorded, no dialog opens), then the PVP
      // overflow chest, then the PVE overflow chest, each overflow opening ChestObtainedDialog.
      if (UIManager.Instance.DialogStackCount <= 1)
      {
         // 1. check if there was a new chest rewarded
         if (Anvil.BuilderSim.LastProtoChestRewarded != -1 || isPvpOverflowExists || isPveOverflowExists)
         {
            if (Anvil.BuilderSim.LastProtoChestRewarded != -1)
            {
               int chestIdx = Anvil.BuilderSim.LastProtoChestRewarded;
               RewardChest _rewardChest = Anvil.BuilderSim.mRewardChestManager.RewardChestSlots[chestIdx];
               if (_rewardChest != null)
               {
                  _uxRewardChest = _rewardChest.Chest;
               }
            }
            else if (Anvil.BuilderSim.mRewardChestManager.OverflowPVPChest != null)
            {
               _uxRewardChest  = Anvil.BuilderSim.mRewardChestManager.OverflowPVPChest.Chest;
               chestList       = Anvil.BuilderSim.mRewardChestManager.OverflowPVPChest.Rewards;
               UIManager.Instance.PushDialog<ChestObtainedDialog>(new ChestObtainedDialog.SetupData()
               {
                  Chest = _uxRewardChest,
                  isPVE = isPveOverflowExists,
                  isOverflow = isPveOverflowExists || isPvpOverflowExists,
                  rewards = chestList
               });
            }
            else if (Anvil.BuilderSim.mRewardChestManager.UXChestForPVEOverflow != null)
            {
               _uxRewardChest = Anvil.BuilderSim.mRewardChestManager.UXChestForPVEOverflow.Chest;
               chestList      = Anvil.BuilderSim.mRewardChestManager.UXChestForPVEOverflow.Rewards;
               UIManager.Instance.PushDialog<ChestObtainedDialog>(new ChestObtainedDialog.SetupData()
               {
                  Chest = _uxRewardChest,
                  isPVE = isPveOverflowExists,
                  isOverflow = isPveOverflowExists || isPvpOverflowExists,
                  rewards = chestList
               });
            }
         }
         // 2. check if this is the Tutorial, make sure we don't have anything else popping up   
         else if (!Anvil.BuilderSim.QuestManager.IsFTUEComplete)
         {
            // During FTUE the chest dialog opens whenever any slot holds a chest.
            if (!Anvil.BuilderSim.mRewardChestManager.AreAllChestSlotsEmpty(Anvil.BuilderSim.Now))
            {
               OnChestClick();
            }
         }
         // 3. other cases: "not supress focus" is a supression available when a dialog is already on the way to open..
         else if (!SupressFocus)
         {
            // 3.a. Check if this is FTUE completed but RainChester party hasn't played yet 
            if ((isFirstLaunch && Anvil.BuilderSim.mRewardChestManager.NumSlotsFull() == 0) ||
                 Anvil.BuilderSim.mRewardChestManager.IsAnyChestReadyToOpen(Anvil.BuilderSim.Now) ||
                 Anvil.BuilderSim.mRewardChestManager.IsAnyChestUnlocking(Anvil.BuilderSim.Now) == false && Anvil.BuilderSim.mRewardChestManager.NumSlotsFull() > 0
              )
            {
               if (!Anvil.BuilderSim.QuestManager.AnyJitFTUEBlockers)
               {
                  OnChestClick();
               }
            }
         }
      }

      // The removed-buildings notice appears only on the first launch and clears the list, so it
      // is shown once.
      if (isFirstLaunch && Anvil.BuilderSim.BuildingsRemovedInStartSession.Count > 0)
      {
         UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LoadedData.GetLocString("buildings_removed"), RTSData.LoadedData.GetLocString("buildings_removed_message"));
         Anvil.BuilderSim.BuildingsRemovedInStartSession.Clear();
      }

      // Prompt for name change on first play in: after FTUE complete && name not already set && name change dialog not already open
      if (Anvil.BuilderSim.QuestManager.IsFTUEComplete &&
          string.IsNullOrEmpty(Anvil.BuilderSim.Player.RawName) &&
          !UIManager.Instance.IsDialogOnStack<AccountDialog>())
      {
         UIManager.Instance.PushDialog<AccountDialog>(new AccountDialog.SetupState
         {
            title = "Set Name",
            forceNameChange = true
         });
      }


   }

   /// <summary>
   /// Pip count is claimable plus new quests; for example, 2 claimable and 3 new show 5. The pip
   /// hides at 0.
   /// </summary>
   public void UpdateQuestPip()
   {
      List<QuestInstance> ready = new List<QuestInstance>();
      Anvil.BuilderSim.QuestManager.GetClaimableQuestsForViewer(ref ready);
      int newQuests = Anvil.BuilderSim.QuestManager.CountNewQuestsForViewer();
      int totalQuests = ready.Count + newQuests;

      QuestsPip.gameObject.SetActive(totalQuests > 0);
      QuestsPip.Text.SetText(totalQuests.ToString());
   }

   /// <summary>
   /// Refreshes every menu pip. It also triggers the rotating shop reroll when one is due and the
   /// sim is not queueing events, which must run before the shop pip reads its count.
   /// </summary>
   public void UpdatePips()
   {
      UpdateQuestPip();

      BuildPip.gameObject.SetActive(mBuildMode.CanPlaceBuilding);      

      // The chest pip shows the number of openable slots when there are any. Otherwise it gets 100
      // when slots are full and none is unlocking, else 0. For example, 2 ready slots give 2.
      ChestPip.UpdateNotification(Anvil.BuilderSim.mRewardChestManager.NumSlotsReadyForOpening() > 0 ? Anvil.BuilderSim.mRewardChestManager.NumSlotsReadyForOpening() :
                                  !Anvil.BuilderSim.mRewardChestManager.IsAnyChestUnlocking(Anvil.BuilderSim.Now) && Anvil.BuilderSim.mRewardChestManager.NumSlotsFull() > 0 ? 100 : 0);
      if (Anvil.BuilderSim.IsTimeToRerollRotatingShop() && !Anvil.BuilderSim.QueueSimEvents)
      {
         ProcessRotatingShopCommand cmd = new ProcessRotatingShopCommand();
         Anvil.UxManager.ProcessBuilderCommand(cmd);
      }

      ShopPip.UpdateNotification(Anvil.BuilderSim.GetPippedShopItemCount());

      UpdateCommunityPip();

      UpdateCardsPip();
   }

   /// <summary>
   /// Fetches the previous PVP period's results under the same guard as Setup, then drops the load
   /// screen.
   /// </summary>
   public void ProcessFetch()
   {
      // Check if we can award the winter loot chest here (old player with unclaimed laurels)
      // Check instead to see if this data set has actually been downloaded yet
      if (Anvil.BuilderSim.CanClaimLeaderboardRewards && 
          !Anvil.BuilderSim.SessionData.ContainsKey("pvp_period_results") &&
          !Anvil.Session.FetchingPVPPeriodResults)
      {
         // Actually fetch winter loot & award chest
         Anvil.Session.FetchPVPPeriodResults(UIHelpers.RespondToPVPPeriodResultsFetch, Anvil.BuilderSim.CurrentPVPPeriod - 1);
      }

      UIManager.Instance.PopLoadScreen(0.5f);
   }

   /// <summary>
   /// Shows the count of new unseen cards when there are any, or when a favorited card is ready and
   /// unseen. In all other cases it shows the total notification count. Fresh styling is used only
   /// in the first case.
   /// </summary>
   void UpdateCardsPip()
   {
      Anvil.BuilderSim.CardManager.SetCleanCardNotifications();

      // total pippables include favorited cards, so those get pipped to bring attention to them
      int totalPippables = Anvil.BuilderSim.CardManager.GetTotalUniqueNotifs();

      bool hasFavoritedChestPippable = false;
      List<ProtoId> readyChests = Anvil.BuilderSim.CardManager.GetCardsReadyAndUnseen();
      foreach (ProtoId readyChest in readyChests)
      {
         var instance = Anvil.BuilderSim.CardManager.GetFirstInstanceofProtoID(readyChest);
         if (instance.Favorited)
         {
            hasFavoritedChestPippable = true;
         }
      }

      bool hasUnseenCardsorFavorites = Anvil.BuilderSim.CardManager.GetCardsNewUnseenCount() > 0 || hasFavoritedChestPippable;

      CardsPip.UpdateNotification(hasUnseenCardsorFavorites ? Anvil.BuilderSim.CardManager.GetCardsNewUnseenCount() : totalPippables);
      CardsPip.SetFresh(hasUnseenCardsorFavorites);
   }

   /// <summary>
   /// Sums calendar readiness (0 or 1), unread inbox mail and pending friend requests; for example,
   /// 1 + 2 + 1 shows 4.
   /// </summary>
   public void UpdateCommunityPip()
   {
      // Calendar rewards
      int calendarNotify = Anvil.BuilderSim.IsCalendarRewardReady() ? 1 : 0;

      // Mail
      MailManagerUX.UpdateUnread();
      var mailboxUnread = MailManagerUX.Mailbox.UnreadInInbox.Value;

      var pendingFriendRequests = FriendManagerUX.Instance.PendingFriendRequestCount.Value;

      CommunityPip.UpdateNotification(calendarNotify + mailboxUnread + pendingFriendRequests);
   }

   /// <summary>
   /// Celebrates at most one campaign per call: the first whose required god matches currentGod and
   /// whose progress is 0. Its progress is set to 1 so it is not celebrated again. The keys are
   /// copied first so the dictionary can change while the loop runs.
   /// </summary>
   void CheckUnlockedCampaignProgress()
   {
      foreach(var campaign in new List<ProtoId>(Anvil.BuilderSim.CampaignUnlockCelebrationProgress.Keys))
      {
         ProtoCampaign pCampaign = campaign.Proto as ProtoCampaign;

         if( pCampaign != null &&
             pCampaign.requiredGod == currentGod &&
             Anvil.BuilderSim.CampaignUnlockCelebrationProgress[pCampaign.Id] == 0)
         {
            UIManager.Instance.PushDialog<CampaignUnlockDialog>(new CampaignUnlockDialog.SetupState() { ProtoCampaign = pCampaign });
            UpdateCampaignCelebrationCommand cmd = new UpdateCampaignCelebrationCommand(pCampaign.Id, 1);

            if (cmd.CanExecute(Anvil.BuilderSim))
            {
               Anvil.UxManager.ProcessBuilderCommand(cmd);
            }

            break;
         }
      }
   }

   /// <summary>
   /// Scales every listed transform uniformly by aspectScaleCurve evaluated at the current screen
   /// aspect.
   /// </summary>
   void UpdateSideButtonScale()
   {
      float aspect      = (float)Screen.width / (float)Screen.height;
      Vector3 targetScale = Vector3.one * aspectScaleCurve.Evaluate(aspect);
      for(int i = 0; i < aspectScaledTransforms.Length; i ++)
      {
         aspectScaledTransforms[i].localScale = targetScale;
      }
   }

   /// <summary>
   /// Shows the player name and the guild name, hides the guild label when there is no guild, and
   /// then refreshes all pips.
   /// </summary>
   public void UpdatePlayerName()
   {
      PlayerName.SetText(Anvil.Session.Sim.Player.Name);
      GuildName.text  = GuildManagerUX.Instance.CurrentGuild != null ? GuildManagerUX.Instance.CurrentGuild.Name : string.Empty;
      GuildName.gameObject.SetActive(GuildManagerUX.Instance.CurrentGuild != null);

      UpdatePips();
   }

   public void ClickSocial()
   {
      CloseChestDialogIfOpen();

      UIManager.Instance.PushDialog<SocialDialog>();
   }

   /// <summary>
   /// Switches to overhead view, which hides the menu buttons and shows the expansion indicators,
   /// opens card placement and shows foundations.
   /// </summary>
   void EnterBuildMode()
   {
      SetCameraOverheadMode(true);
      UIManager.Instance.PushDialog<PlaceCardOverlay>();
      mBuildMode.SetFoundationVisibility(true);
   }

   /// <summary>
   /// Does not stack a second placement overlay if one is open; the button sound plays either way.
   /// </summary>
   public void OnBuildClick()
   {
      CloseChestDialogIfOpen();

      if (!UIManager.Instance.IsDialogOnStack<PlaceCardOverlay>())
      {
         EnterBuildMode();
      }

      BFAudioManager.PlaySound("ui_button_build");
   }

   /// <summary>
   /// Gold and wood both open the shop on the resources category.
   /// </summary>
   public void OnGoldClick()
   {
      UIManager.Instance.PushDialog<ShopDialog>(new ShopDialog.SetupState() { Category = ProtoShopCategory.ResourcesCategory.Proto as ProtoShopCategory });
   }
   public void OnWoodClick()
   {
      UIManager.Instance.PushDialog<ShopDialog>(new ShopDialog.SetupState() { Category = ProtoShopCategory.ResourcesCategory.Proto as ProtoShopCategory });
   }
   /// <summary>
   /// Tooltip bodies come from the "ui_info_popups" property bag, keyed "laurels" here and
   /// "citizens" in OnCitizensClick.
   /// </summary>
   public void OnLaurelClick()
   {
      ProtoPropertyBag bag = RTSData.LoadedData.GetProtoObject<ProtoPropertyBag>("ui_info_popups");

      ShowTooltip(TrophySlider.gameObject, "Trophies", bag.GetString("laurels"), false);
   }

   public void OnCitizensClick()
   {
      ProtoPropertyBag bag = RTSData.LoadedData.GetProtoObject<ProtoPropertyBag>("ui_info_popups");
      
      ShowTooltip(CitizenPanel.gameObject, "Minions", bag.GetString("citizens"), false);
   }

   /// <summary>
   /// Toggles the shop: pops it if stacked, otherwise pushes it.
   /// </summary>
   public void OnPandoraClick()
   {
      CloseChestDialogIfOpen();

      if (UIManager.Instance.IsDialogOnStack<ShopDialog>())
      {
         UIManager.Instance.PopDialog<ShopDialog>();
      }
      else
      {
         UIManager.Instance.PushDialog<ShopDialog>();
      }
   }

   public void OnGuildClick()
   {
      CloseChestDialogIfOpen();

      UIManager.Instance.PushDialog<SocialDialog>(new SocialDialog.SetupState { Tab = SocialDialog.Tab.Guild });
   }

   /// <summary>
   /// Shows or hides each button listed for build mode. The guild war button and its shadow are
   /// hidden in both cases.
   /// </summary>
   public void ToggleMenuButtons(bool active)
   {
      for (int i = 0; i < ButtonsToDisableWhenBuilding.Length; i++)
      {
         ButtonsToDisableWhenBuilding[i].SetActive(active);
      }


      int numCompletedQuests, numClaimableQuests;

      mBuildMode.mBuilderSim.QuestManager.GetVisualQuestCounts(out numCompletedQuests, out numClaimableQuests);
      GuildWarButton.gameObject.SetActive(false);
     GuildWarButtonShadow.gameObject.SetActive(false);
     #pragma warning restore 219
   }

   bool battleClicked = false;
   static Action<Response> sPendingResponseHandler;
   static Action<Response> sPendingErrorHandler;
   static Action sPendingCompletion;
   /// <summary>
   /// Closes any open chest dialog, then opens the campaign menu unless battleClicked is set.
   /// </summary>
   public void OnBattleClick()
   {
      CloseChestDialogIfOpen();

      if (battleClicked == true)
      {
         return;
      }

      UIManager.Instance.PushDialog<CampaignMenu>();
   }

   /// <summary>
   /// Asks for confirmation and quits the application only on the confirm button.
   /// </summary>
   public override void OnExitButtonClicked()
   {
      UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckAndX, RTSData.LocString("exit_game"), RTSData.LocString("are_you_sure_you_want_to_quit?"), RTSData.LocString("Yes"), RTSData.LocString("No"), delegate ()
         {
             Application.Quit();
          });
   }

   /// <summary>
   /// Toggles the editor overlay and keeps the build mode's editor flag in step with it, playing
   /// the open or close sound to match.
   /// </summary>
   public void OnEditorClick()
   {
      if (UIManager.Instance.IsDialogOnStack<EditorOverlay>())
      {
         UIManager.Instance.PopDialog<EditorOverlay>();
         mBuildMode.SetEditorMode(false);

         BFAudioManager.PlaySound("ui_button_close");
      }
      else
      {
         UIManager.Instance.PushDialog<EditorOverlay>(mBuildMode);
         mBuildMode.SetEditorMode(true);

         BFAudioManager.PlaySound("ui_button_open");
      }
   }

   public void OnDebugButton()
   {
   }

   /// <summary>
   /// Toggles the card collection. When opening, it starts a "City" to "Collection" transition
   /// metric and logs the milliseconds until the dialog's push callback runs, timed by the captured
   /// stopwatch.
   /// </summary>
   public void OnCodexClick()
   {
      CloseChestDialogIfOpen();

      if (UIManager.Instance.IsDialogOnStack<CardCollectionDialog>())
      {
         UIManager.Instance.PopDialog<CardCollectionDialog>();
      }
      else
      {
         UIManager.Instance.StartTransitionMetric("City", "Collection");

         System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();

         UIManager.Instance.PushDialog<CardCollectionDialog>(null, delegate (CardCollectionDialog ccd)
         {
            Anvil.Session.ClientMetrics.LogMetric(TimedMetricTracker.LogLevels.Minimal, "CardCollectionDialog", sw.ElapsedMilliseconds);
         });
      }
   }

   public void OnFuseClick()
   {
      CloseChestDialogIfOpen();

      if (UIManager.Instance.IsDialogOnStack<CardCollectionDialog>())
      {
         UIManager.Instance.PopDialog<CardCollectionDialog>();
      }
      else
      {
         UIManager.Instance.PushDialog<CardCollectionDialog>();
      }
   }

   /// <summary>
   /// Input is disabled before the profile dialog is pushed, so repeated taps cannot stack it
   /// twice. Nothing opens while a confirm or cancel widget is marked open.
   /// </summary>
   public void OnPlayerClick()
   {
      if (!InputEnabled)
      {
         return;
      }

      CloseChestDialogIfOpen();

      if (!ConfirmCancelOpen)
      {
         InputEnabled = false;
         UIManager.Instance.PushDialog<ProfileDialog>();
      }
   }

   /// <summary>
   /// Also hides the quest slider. A reward dialog on top is popped; one lower in the stack is
   /// closed through its own exit handler.
   /// </summary>
   public void CloseChestDialogIfOpen()
   {
      QuestSlider.Hide();

      RewardChestDialog RewardDialog = UIManager.Instance.GetTopDialog<RewardChestDialog>();
      if (RewardDialog != null)
      {
         if (UIManager.Instance.IsDialogOnTop<RewardChestDialog>())
         {
            UIManager.Instance.PopDialog<RewardChestDialog>();
         }
         else
         {
            RewardDialog.OnExitButtonClicked();
         }
      }
   }
   /// <summary>
   /// Toggles the reward chest dialog. The burst effect plays whenever a chest is ready. An open
   /// dialog is closed only after FTUE, so tapping during the tutorial keeps it open. A new dialog
   /// opens only when this overlay is on top and no reward dialog is stacked.
   /// </summary>
   public void OnChestClick(bool quickShow = false)
   {
      RewardChestDialog RewardDialog = UIManager.Instance.GetTopDialog<RewardChestDialog>();

      if (Anvil.BuilderSim.mRewardChestManager.NumSlotsReadyForOpening() > 0 && ChestOpenBurst != null)
      {
         ChestOpenBurst.SetActive(true);
      }
      

      if (RewardDialog != null)
      {
         //only close it if tutorial is over
         if (Anvil.BuilderSim.QuestManager.IsFTUEComplete)
         { 
            RewardDialog.OnExitButtonClicked();
         }
      }
      else
      {
         if (UIManager.Instance.IsDialogOnStack<RewardChestDialog>())
         {
            return;
         }
         if (!UIManager.Instance.IsDialogOnTop<BuilderOverlay>())
         {
            return;
         }

         BFAudioManager.PlaySound("ui_card_zoom_in");
         RewardChestDialog.SetupState rewardChestDialog;
         if (quickShow)
         {
            rewardChestDialog = new RewardChestDialog.SetupState { showDetails = true, quickShow = true };
         }
         else
         {
            rewardChestDialog = new RewardChestDialog.SetupState { showDetails = true };
         }

         UIManager.Instance.PushDialog<RewardChestDialog>(rewardChestDialog);
      }
   }

   /// <summary>
   /// One ellipse object per reward slot index, created once and reused by later setup and update
   /// passes.
   /// </summary>
   readonly Dictionary<int, GameObject> _Ellipses = new Dictionary<int, GameObject>();

   /// <summary>
   /// Creates any missing ellipse for each slot under EllipsePanel. It fills those whose slot holds
   /// a chest, except the slot just rewarded, which stays unfilled.
   /// </summary>
   private void CreateChestEllipses()
   {
      RTSBuilderSim sim = mSimulation as RTSBuilderSim;
      if(sim == null)
      {
         return;
      }

      for(int i=0; i < sim.mRewardChestManager.RewardChestSlots.Count; i++)
      {
         GameObject ellipse = _Ellipses.GetOrCreate(i, delegate ()
          {
             ellipse = Instantiate(EllipsePrefab);
             ellipse.SetGameObjectActive(true);
             ellipse.transform.SetParent(EllipsePanel, false);
            
             return ellipse;
          });

         if (sim.mRewardChestManager.RewardChestSlots[i] != null && sim.LastProtoChestRewarded != i )
         {
            ellipse.GetComponent<EllipseFill>().Fill.SetGameObjectActive(true);
         }
         else
         {
            ellipse.GetComponent<EllipseFill>().Fill.SetGameObjectActive(false);            
         }
      }
   }

   /// <summary>
   /// Applies the same fill rule every frame but only touches objects whose state changes. Slots
   /// without an ellipse, such as ones added after Setup, are skipped.
   /// </summary>
   private void UpdateChestEllipses()
   {
      RTSBuilderSim sim = mSimulation as RTSBuilderSim;
      if(sim == null)
      {
         return;
      }


      for(int i = 0; i < sim.mRewardChestManager.RewardChestSlots.Count; i ++)
      {
         GameObject ellipse = _Ellipses.ContainsKey(i) ? _Ellipses[i] : null;
         if(ellipse == null)
         {
            continue;
         }
         GameObject chestReady = ellipse.GetComponent<EllipseFill>().Fill;

         if(sim.mRewardChestManager.RewardChestSlots[i] != null && sim.LastProtoChestRewarded != i  )
         {
            if (chestReady.activeSelf == false)
            {
              ellipse.GetComponent<EllipseFill>().Fill.SetGameObjectActive(true);
                            
            }
         }
         else
         {
            if (chestReady.activeSelf == true)
            {
               ellipse.GetComponent<EllipseFill>().Fill.SetGameObjectActive(false);
            }
         }
      }
   }

   #region mouse inputs
   /// <summary>
   /// Forwards a press to the build-mode input only when the press raycast hit InputPanel, so
   /// presses on buttons stay in the UI.
   /// </summary>
   public void OnPointerDown(PointerEventData eventData)
   {
      if (mBuildMode != null)
      {
         if (eventData.pointerPressRaycast.gameObject == InputPanel)
         {
            // For the case of the place card ... mouse down can originate in the UI overlay, but then also MOVE over the 3D world
            // so, need to make sure we override the controls for this frame even though we are targeting a different object
            ((CameraControl)mBuildMode.TerrainVisual.ActiveCamera.GetComponent<CameraControl>()).AllowPressThisFrame();

            mBuildMode.InputHandler.OnTouchDown(eventData.position);
         }
      }
   }

   /// <summary>
   /// Every release is forwarded and reported to the quest manager as a "uiClick" event on the
   /// overlay canvas, whatever the press began on.
   /// </summary>
   public void OnPointerUp(PointerEventData eventData)
   {
      if (mBuildMode != null)
      {
         mBuildMode.InputHandler.OnTouchUp(eventData.position);
      }
      mBuildMode.QuestManager.FireEvent(new EventDescription("uiClick", "BuilderOverlayCanvas", "Overlay"));
   }

   /// <summary>
   /// Forwards drag positions so the build-mode input can pan or move placements while the press is
   /// held.
   /// </summary>
   public void OnDrag(PointerEventData eventData)
   {
      if (mBuildMode != null)
      {

         mBuildMode.InputHandler.OnTouchMove(eventData.position);
      }
   }
   #endregion

   /// <summary>
   /// Loads the connectivity widget through the default asset cache and adds it under the overlay
   /// when the load callback fires. Passing false keeps the widget's own anchors and size instead
   /// of preserving its world position.
   /// </summary>
   public void StartInternetConnectivityWidget()
   {
      UxManager.DefaultAssetCache.LoadAsset<GameObject>("UI/Widgets/InternetConnectivityWidget", this, delegate (GameObject asset)
      {
         var go = Instantiate(asset);
         go.GetComponent<RectTransform>().SetParent(GetComponent<RectTransform>(), false);
      });
   }
}
