/*
 * Shows the player's reward chest slots, lets one be selected, and drives the panel for unlocking,
 * opening or paying gems for it. Setup builds one ChestSlot per manager slot by cloning
 * InitialChestSlot. Show slides the panel in. Clicks go through ClickChest, which picks between
 * the upper message, the battle prompt and the chest info panel. OnButtonClicked then claims a
 * ready chest, starts an unlock or pushes the gem dialog. Update refreshes enabled slots and the
 * selected chest's timer and gem cost every frame, and _selectedChestSlot plus canStartUnlocking
 * are the state these methods share.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using TMPro;
using EVVONEX.Core;
using EVVONEX.Core.Math;

public class RewardChestDialog : DialogBase
{
	/// <summary>
	/// Optional data passed to Setup; when setupData is not this type, every option keeps its
	/// default.
	/// </summary>
	public class SetupState
	{
		/// <summary>
		/// -1 matches no slot index, so by default no slot is set up hidden.
		/// </summary>
		public int indexToHide = -1;
		public bool showDetails;
		/// <summary>
		/// When true, Setup destroys the cloned slots and rebuilds the list from the manager's
		/// current slot count.
		/// </summary>
		public bool forceInitialize;
		/// <summary>
		/// When true, Show closes the dialog by itself three seconds after opening.
		/// </summary>
		public bool quickShow;
	}

	public ChestSlot InitialChestSlot;

	public Transform MainPanel;
	public Transform ChestPanel;
	public Transform UpperPanel;

	public GameObject ToBattlePanel;
	public GameObject ChestInfoPanel;
	public GameObject MessagePanel;

	public GameObject CardRarityPrefab;

	//Chest Panel Content variables
	public TextMeshProUGUI CardCount;
	public TextMeshProUGUI GoldCount;
	public TextMeshProUGUI WoodCount;
	public BFSlider Slider;
	public GridLayoutGroup RewardGridLayout;
	/// <summary>
	/// Entry i shows manager slot i; entry 0 is the scene's InitialChestSlot and the rest are its
	/// clones.
	/// </summary>
	private readonly List<ChestSlot> _chestSlots = new List<ChestSlot>();
	/// <summary>
	/// Description rows keyed by line index, reused across chest selections; rows past the current
	/// chest's line count are hidden, not destroyed.
	/// </summary>
	private readonly Dictionary<int, GameObject> _chestContentDetails = new Dictionary<int, GameObject>();
	// Chest content

	//Upper panel variables
	public TextMeshProUGUI PanelMessage;

	//Slot Sizes
	public Vector3 AnchoredMinSelected;
	public Vector3 AnchoredMaxSelected;
	public RectTransform FilledSlotSizer;
	public RectTransform EmptySlotSizer;
	public RectTransform HeightSizer;
	// end slot sizes

	//To Battle Panel variables
	public TextMeshProUGUI BattleMessage;

	//ChestInfoPanel
	public TextMeshProUGUI TimeToUnlock;
	public GameObject UnlockButton;
	public Image UnlockButtonGlow;
	public TextMeshProUGUI UnlockButtonLabel;
	public GameObject OddsButton;
	public CostText GemCost;

	private RewardChestDialog.SetupState _setupState;
	private ChestSlot _selectedChestSlot;
	private bool _chestIsNowReadyToOpen;
	/// <summary>
	/// Set by ClickChest when neither this chest nor any other is unlocking; picks the button label
	/// in SetupChestInfoPanel and the branch in OnButtonClicked.
	/// </summary>
	private bool canStartUnlocking;
	/// <summary>
	/// Cleared by SetupChestInfoPanel and set once the label reads "open_now", so UpdateCost
	/// rewrites the label only once per panel setup.
	/// </summary>
	private bool changeUnlockButtonInUpdate;
	/// <summary>
	/// Records that the unlock button was stretched to -35 because the odds button is hidden, so
	/// the -128.2 offset is restored only once when it comes back.
	/// </summary>
	private bool unlockButtonLengthChanged;
	// End chest content variables

	public GameObject ChestTickingBar;

	public override void Setup(object setupData, Action callback)
	{
		_setupState = setupData as RewardChestDialog.SetupState;

		int indexToHide = -1;
		bool showDetails = false;
		var fInit = false;
		if (_setupState != null) {
			indexToHide = _setupState.indexToHide;
			showDetails = _setupState.showDetails;
			fInit = _setupState.forceInitialize;
		}

		// Chests
		if (fInit) {
			// Starts at 1 because entry 0 is the template in the scene; it stays alive so later
			// rebuilds can clone it again.
			for (int i = 1; i < _chestSlots.Count; i++) {
				GameObject.Destroy(_chestSlots [i].gameObject);
			}
			_chestSlots.Clear();
		}

		// Slots are built only when the list is empty, so repeated Setup calls reuse them unless
		// forceInitialize cleared it. For example, 4 manager slots give the template plus 3
		// clones.
		if (_chestSlots.Count == 0 && Anvil.BuilderSim != null && Anvil.BuilderSim.mRewardChestManager != null) {
			var chests = Anvil.BuilderSim.mRewardChestManager.RewardChestSlots;

			if (chests != null) {
				_chestSlots.Add(InitialChestSlot);

				for ( int i=1; i<chests.Count; i++ ) {
					var chestSlot = Instantiate(InitialChestSlot);
					chestSlot.transform.SetParent(ChestPanel, false);
					_chestSlots.Add(chestSlot);
				}
			} 
		}

		// Each slot gets its index, the click handler, the details flag, and hidden set only for
		// the slot matching indexToHide.
		Action<ChestSlot, int> setup = ((chest, index) => chest.Setup(index, ClickChest, showDetails, index == indexToHide));
		// Wraps the base setup so sizes are applied after each slot's Setup. The widths are read
		// once here, and the height falls back to the empty-slot width when HeightSizer is
		// missing.
		if (FilledSlotSizer != null && EmptySlotSizer != null) {
			var baseSetup = setup;
			var filled = FilledSlotSizer.rect.width;
			var empty = EmptySlotSizer.rect.width;
			var height = HeightSizer != null ? HeightSizer.rect.width : EmptySlotSizer.rect.width;
			setup = (chest, index) => {
				baseSetup(chest, index);
				chest.SetVariableSizes(filled, empty, height);
			};
		}

		for (int i = 0; i < _chestSlots.Count; i++) {
			// The slot of the chest rewarded last is flagged new before its setup; the marker is
			// reset to -1 below, so only this Setup sees it.
			if (i == Anvil.BuilderSim.LastProtoChestRewarded) {
				_chestSlots[i].IsNew = true;
			}

			setup(_chestSlots[i], i);
		}

		// End Chests

		// set up message in upper panel
		if (Anvil.BuilderSim.QuestManager.IsFTUEComplete || 
			Anvil.BuilderSim.mRewardChestManager.NumSlotsFull() != 1) {
			// During the first-time flow with exactly one full slot this is skipped, because
			// Show's slide callback clicks that chest and opens its info panel instead.
			InitialSetupUpperPanel ();
		}

		// The reward and overflow markers are cleared once this Setup has used them.
		Anvil.BuilderSim.LastProtoChestRewarded = -1;
		Anvil.BuilderSim.mRewardChestManager.UXChestForPVEOverflow = null;
		Anvil.BuilderSim.mRewardChestManager.OverflowPVPChest = null;

		base.Setup(setupData, callback);
	}

	public override void OnFocused()
	{
		base.OnFocused();
		// Re-enables the selected slot when the dialog regains focus, but only if its chest still
		// exists. The slot is disabled while a claim or the gem dialog is pending.
		if (_selectedChestSlot != null && Anvil.BuilderSim.mRewardChestManager.RewardChestSlots[_selectedChestSlot.chestSlotIdx] != null) {
			_selectedChestSlot.enabled = true;
		}
	}

	public void DisableSelectedChest()
	{
		if (_selectedChestSlot != null) {
			_selectedChestSlot.enabled = false;
		}
	}

	public override void Show()
	{
		base.Show();

		// Reset notification
		Anvil.BuilderSim.mRewardChestManager.HasnewUnseenChests = false;

		// On first show the slider is placed at the overlay's chest button and that spot becomes
		// its hide position, so it slides out of and back into the button.
		if (!Slider.Showing) {
			var builder = UIManager.Instance.GetTopDialog<BuilderOverlay>();
			Slider.gameObject.transform.position = builder.ChestButtonImage.transform.position;
			Slider.HidePos = (Vector3)(Slider.gameObject.transform as RectTransform).anchoredPosition;
		}

		// Runs after the slide ends: in the first-time flow with one full slot, every slot holding
		// a chest is clicked, which selects it and opens its info panel.
		Slider.Show(() => {
			if (!Anvil.BuilderSim.QuestManager.IsFTUEComplete && Anvil.BuilderSim.mRewardChestManager.NumSlotsFull() == 1) {
				for (int i = 0; i < Anvil.BuilderSim.mRewardChestManager.RewardChestSlots.Count; i++) {
					if (Anvil.BuilderSim.mRewardChestManager.RewardChestSlots [i] != null) {
						_chestSlots [i].OnClick ();
					}
				}
			}
		});

		if (_setupState != null && _setupState.quickShow) {
			LeanTween.delayedCall(3f,OnExitButtonClicked);
		}

		if (_selectedChestSlot != null) {
			_selectedChestSlot.enabled = true;

			// If the selected chest was removed while the dialog was covered, the selection is
			// dropped, the upper panel is rebuilt and the overlay pips are refreshed.
			if (Anvil.BuilderSim.mRewardChestManager.RewardChestSlots [_selectedChestSlot.chestSlotIdx] == null) {
				_selectedChestSlot.UpdateChestSlot ();
				_selectedChestSlot.SetUnselected ();
				_selectedChestSlot = null;
				InitialSetupUpperPanel ();

				var builderOverlay = UIManager.Instance.GetTopDialog<BuilderOverlay>();
				if (builderOverlay != null) {
					builderOverlay.UpdatePips();
				}
			}
		} 
	}

	private void InitialSetupUpperPanel ()
	{
		var builder = Anvil.BuilderSim;
		if (builder == null || builder.mRewardChestManager == null) {
			return;
		}

		// True when no timer runs and not all full slots are ready. For example, 3 full, 1 ready
		// and none unlocking gives true; 2 full with both ready gives false.
		bool noChestUnlocking = !builder.mRewardChestManager.IsAnyChestUnlocking (builder.Now) && !(builder.mRewardChestManager.NumSlotsReadyForOpening () == builder.mRewardChestManager.NumSlotsFull ());

		// The message panel shows when slots hit the limit or no timer runs; at the limit with a
		// timer running it shows only if PVE is not completed. Otherwise the battle prompt shows.
		if (builder.mRewardChestManager.NumSlotsFull () >= RTSData.ProtoGlobals.RewardChestsLimit || noChestUnlocking) {
			if (noChestUnlocking) {
				this.MessagePanel.SetGameObjectActive (true);
				this.PanelMessage.SetText (RTSData.LocString ("slots_full_start_timer"));
			} else {
				this.MessagePanel.SetGameObjectActive (!builder.HasCompletedPVE ());
				this.PanelMessage.SetText (RTSData.LocString ("slots_full_go_to_battle"));
			}

			this.ToBattlePanel.SetGameObjectActive (false);
			this.ChestInfoPanel.SetGameObjectActive (false);
		} else {
			this.MessagePanel.SetGameObjectActive (false);
			this.ToBattlePanel.SetGameObjectActive (true);
			this.ChestInfoPanel.SetGameObjectActive (false);
			this.BattleMessage.SetText (RTSData.LocString("chest_panel_battle_message"));
		}
	}

	private void SetupTargetMessage()
	{

	}

	private void SetupDetailedText(ProtoShopItemDescription protoItemDesc) {
		var i = 0;

		if (protoItemDesc == null || protoItemDesc.DescriptionLines == null) {
			return;
		}

		// Rows are created on demand through GetOrCreate. Each new row is a clone of the prefab
		// under the same parent and with the same scale.
		i = 0;
		for (; i < protoItemDesc.DescriptionLines.Count; i++) {
			GameObject cardRarity;
			var iter = protoItemDesc.DescriptionLines [i];
			cardRarity = _chestContentDetails.GetOrCreate(i, () => {
				cardRarity = Instantiate (CardRarityPrefab);
				cardRarity.gameObject.SetGameObjectActive(true);
				cardRarity.transform.SetParent(CardRarityPrefab.transform.parent);
				cardRarity.transform.localScale = CardRarityPrefab.transform.localScale;
				return cardRarity;
			});
			// The icon goes to the first Image under the row's first child, and the line text goes
			// to its first text component.
			cardRarity.transform.GetChild (0).GetComponentInChildren<Image> ().SetSprite (UIManager.GetUISpriteByName (iter.Icon));
			cardRarity.GetComponentInChildren<TextMeshProUGUI> ().SetText (iter.Text);
		}

		// Activates the first i rows and hides the rest. For example, after a 4-line chest, a
		// 2-line chest leaves rows 0–1 active and rows 2–3 hidden.
		if (i < _chestContentDetails.Count) {
			for (int j=0; j<i; j++) {
				_chestContentDetails [j].SetGameObjectActive (true);
			}
			for (int j=i; j<_chestContentDetails.Count; j++) {
				_chestContentDetails [j].SetGameObjectActive (false);
			}
		} else {
			for (int j=0; j<i; j++) {
				_chestContentDetails [j].SetGameObjectActive (true);
			}
		}
	}

	private void SetupChestInfoPanel()
	{
		this.MessagePanel.SetGameObjectActive (false);
		this.ToBattlePanel.SetGameObjectActive (false);
		this.ChestInfoPanel.SetGameObjectActive (true);

		// Reset here so UpdateCost switches the label to "open_now" at most once for this panel.
		changeUnlockButtonInUpdate = false;

		// Needs a selected slot whose manager entry holds a chest; both are dereferenced without
		// checks.
		var rewardChest = Anvil.BuilderSim.mRewardChestManager.RewardChestSlots [_selectedChestSlot.chestSlotIdx];
		var protoItemDesc = (ProtoShopItemDescription)rewardChest.Chest.ChestContentDetails.Proto;
		SetupDetailedText(protoItemDesc);

		int cardCount = rewardChest.GetTotalCardCount ();
		int goldCount = rewardChest.GetTotalGoldCount ();
		int woodCount = rewardChest.GetTotalWoodCount ();

		// open now reward chest button
		UnlockButton.GetComponent<BFButton> ().SetGlowing (rewardChest.IsReadyToOpen (Anvil.BuilderSim.Now));
		
		CardCount.SetText (string.Format ("x{0:n0}", cardCount));
		GoldCount.SetText (string.Format ("{0:n0}", goldCount));
		WoodCount.SetText (string.Format ("{0:n0}", woodCount));
		ChestTickingBar.SetGameObjectActive (rewardChest.IsUnlocking (Anvil.BuilderSim.Now));

		// Label order: ready gives "open_now" without cost; startable gives "start_unlocking";
		// after the first-time flow, a chest waiting on a timer gives "open_now" with a gem cost.
		// During the first-time flow it reads "Unlocking".
		if (rewardChest.IsReadyToOpen (Anvil.BuilderSim.Now)) {
			GemCost.SetGameObjectActive (false);
			UnlockButtonLabel.SetText (RTSData.LocString ("open_now"));
			changeUnlockButtonInUpdate = true;
		} else if (canStartUnlocking) {
			GemCost.SetGameObjectActive (false);
			UnlockButtonLabel.SetText (RTSData.LocString ("start_unlocking"));
		} else {
			if  (Anvil.BuilderSim.QuestManager.IsFTUEComplete) {
				GemCost.SetGameObjectActive (true);
				UpdateCost ();
				UnlockButtonLabel.SetText (RTSData.LocString ("open_now"));
			} else {
				GemCost.SetGameObjectActive (false);
				UnlockButtonLabel.SetText (RTSData.LocString ("Unlocking"));
			}
		}

		// With no odds to show, the odds button is hidden and the unlock button stretched into its
		// space.
		if (rewardChest.Chest.OddsDescription.Name.Equals ("not_used") || rewardChest.Chest.OddsDescription.IsNull) {
			OddsButton.SetGameObjectActive (false);
			UnlockButton.GetComponent<RectTransform> ().offsetMax = new Vector2 (-35f, UnlockButton.GetComponent<RectTransform> ().offsetMax.y);
			unlockButtonLengthChanged = true;
		} else {
			OddsButton.SetGameObjectActive (true);
			if (unlockButtonLengthChanged) {
				unlockButtonLengthChanged = false;
				UnlockButton.GetComponent<RectTransform> ().offsetMax = new Vector2 (-128.2f, UnlockButton.GetComponent<RectTransform> ().offsetMax.y);
			}
		}
	}

	public void OnClickBattle()
	{
		BFAudioManager.PlaySound("ui_button_battle");
		UIManager.Instance.PushDialog<CampaignMenu> ();
	}

	public void OnButtonClicked()
	{
		// Ignores presses while the slot is disabled, such as during a pending claim or gem
		// dialog, or once its chest is gone.
		if (!_selectedChestSlot.enabled || Anvil.BuilderSim.mRewardChestManager.RewardChestSlots [_selectedChestSlot.chestSlotIdx] == null) {
			return;
		}
		// Both flags are recomputed from the current time, because the chest may have finished
		// unlocking since it was clicked.
		_chestIsNowReadyToOpen = Anvil.BuilderSim.mRewardChestManager.RewardChestSlots [_selectedChestSlot.chestSlotIdx].IsReadyToOpen (Anvil.BuilderSim.Now);
		canStartUnlocking = !_chestIsNowReadyToOpen && !Anvil.BuilderSim.mRewardChestManager.RewardChestSlots [_selectedChestSlot.chestSlotIdx].IsUnlocking (Anvil.BuilderSim.Now) && !Anvil.BuilderSim.mRewardChestManager.IsAnyChestUnlocking (Anvil.BuilderSim.Now);
		if (_chestIsNowReadyToOpen) {
			var cmd = new RewardChestClaimCommand (_selectedChestSlot.chestSlotIdx);

			if (cmd.CanExecute (Anvil.BuilderSim)) {
				// Disabling the slot first stops Update from refreshing it and blocks repeat
				// presses while the claim runs.
				Action onYes = () => {
					_selectedChestSlot.enabled = false;
					Anvil.UxManager.ProcessBuilderCommand (cmd, null);
				};

				RewardChest chest = Anvil.BuilderSim.mRewardChestManager.RewardChestSlots [_selectedChestSlot.chestSlotIdx];
				// When the chest's gold and wood would pass the storage cap, the claim waits for
				// the player to confirm in a message box.
				if (Anvil.BuilderSim.WillResourcePutMeOverCap (chest.GetTotalGoldCount ().ToFixedPointNumber (), chest.GetTotalWoodCount ().ToFixedPointNumber ())) {
					UIManager.Instance.ShowMessageBox (MessageBox.ButtonState.CheckAndX,
						RTSData.LoadedData.GetLocString ("are_you_sure_resource_cap"),
						RTSData.LoadedData.GetLocString ("resource_cap_chest"), 
						RTSData.LoadedData.GetLocString ("claim_chest_over_cap"), 
						RTSData.LoadedData.GetLocString ("cancel_open_chest_over_cap"), onYes);
				} else {
					onYes ();
				}

			} else {
				return;
			}
				
		} else if (canStartUnlocking) {
			var cmd = new RewardChestStartUnlockCommand (_selectedChestSlot.chestSlotIdx);
			var result = new List<string>();

			// On success the slot is refreshed and the flag cleared, so the rebuilt info panel
			// shows the running timer; the overlay pips are then updated.
			if (cmd.CanExecute (Anvil.BuilderSim, result)) {
				Anvil.UxManager.ProcessBuilderCommand(cmd);
				_selectedChestSlot.UpdateChestSlot();
				canStartUnlocking = false;
				SetupChestInfoPanel ();

				var builderOverlay = UIManager.Instance.GetTopDialog<BuilderOverlay>();
				if (builderOverlay != null) {
					builderOverlay.UpdatePips();
				}
			}

		} else if (Anvil.BuilderSim.QuestManager.IsFTUEComplete) {
			_selectedChestSlot.enabled = false;
			UIManager.Instance.PushDialog(new GemUseDialog.SetupData() {
				type = GemUseDialog.GemUseCases.UnlockChest,
				value = _selectedChestSlot.chestSlotIdx});
		}
	}

	public void OnClickShowOdds()
	{
		if (_selectedChestSlot == null) {
			return;
		}
		var rewardChest = Anvil.BuilderSim.mRewardChestManager.RewardChestSlots [_selectedChestSlot.chestSlotIdx];

		UIManager.Instance.PushDialog<InspectRewardPackDialog>(new InspectRewardPackDialog.SetupState() {
			rewardChest = rewardChest,
			chestSlotIdx = _selectedChestSlot.chestSlotIdx,
			canStartUnlocking = canStartUnlocking,
			showOddsOnOpen = true,
			callback = () => {
				// Refreshes the slot when the odds dialog reports back, since an unlock may have
				// started there.
				_selectedChestSlot.UpdateChestSlot();
			}
		});
	}

	public void SetVariableSizes(float filledWidth, float emptyWidth, float preferredHeight)
	{
		foreach(var chest in _chestSlots)
		{
			chest.SetVariableSizes (filledWidth, emptyWidth, preferredHeight);
		}
	}

	private void ClickChest(ChestSlot chestSlot)
	{
		var rewardChest = Anvil.BuilderSim.mRewardChestManager.RewardChestSlots [chestSlot.chestSlotIdx];

		// Hidden slots and empty slots skip selection; an empty slot clears the selection below.
		if ((!chestSlot.hidden) && (rewardChest != null)) {
			// A second click on the already selected slot opens the chest if it is ready and
			// otherwise does nothing.
			if (_selectedChestSlot == chestSlot) {
				if (rewardChest.IsReadyToOpen (Anvil.BuilderSim.Now)) {
					OnButtonClicked ();
				}
				return;
			} else {
				_selectedChestSlot = chestSlot;
				// A chest with zero unlock time starts unlocking at once and is deselected, so the
				// upper panel is shown instead of the info panel.
				if (rewardChest.Chest.SecondsToUnlock == 0) {
					var cmd = new RewardChestStartUnlockCommand (chestSlot.chestSlotIdx);
					var result = new List<string>();

					if (cmd.CanExecute (Anvil.BuilderSim, result)) {
						Anvil.UxManager.ProcessBuilderCommand(cmd);
						_selectedChestSlot.SetUnselected();
						_selectedChestSlot = null;
					}
				}
			}

			if (_selectedChestSlot == null) {
				InitialSetupUpperPanel ();
			} else if (rewardChest.IsReadyToOpen (Anvil.BuilderSim.Now)) {
				SetupChestInfoPanel ();
			} else {
				// In the first-time flow with a timer running, only the label and the panel
				// position are updated, and the method returns before SetupChestInfoPanel.
				if (rewardChest.IsUnlocking (Anvil.BuilderSim.Now) || Anvil.BuilderSim.mRewardChestManager.IsAnyChestUnlocking (Anvil.BuilderSim.Now)) {
					if  (!Anvil.BuilderSim.QuestManager.IsFTUEComplete) {
						UnlockButtonLabel.SetText (RTSData.LocString ("Unlocking"));
						// put text in ChestInfoPanel
						for (int i = 0; i < _chestSlots.Count; i++) {
							if (_selectedChestSlot == _chestSlots [i] && _chestSlots [i] != null) {
								ChestInfoPanel.transform.position = new Vector3 (_selectedChestSlot.transform.position.x, ChestInfoPanel.transform.position.y, ChestInfoPanel.transform.position.z);
								RectTransform chestInfoRect = ChestInfoPanel.transform as RectTransform;

								// Clamps the panel's x into the selected bounds. For example, with
								// a minimum of -200 and a slot at -350, x becomes -200.
								if (chestInfoRect.anchoredPosition.x < AnchoredMinSelected.x) {
									chestInfoRect.anchoredPosition = new Vector2 (AnchoredMinSelected.x, chestInfoRect.anchoredPosition.y);
								} else if (chestInfoRect.anchoredPosition.x > AnchoredMaxSelected.x) {
									chestInfoRect.anchoredPosition = new Vector2 (AnchoredMaxSelected.x, chestInfoRect.anchoredPosition.y);
								}
								_chestSlots [i].SetSelected ();
							} else {
								_chestSlots [i].SetUnselected ();
							}
						}
						return;
					} else {
						canStartUnlocking = false;
					}
				} else {
					canStartUnlocking = true;
				}

				SetupChestInfoPanel ();
			}

		}
		// A click on an empty slot drops any selection and restores the upper panel.
		if (rewardChest == null) {
			_selectedChestSlot = null;
			InitialSetupUpperPanel ();
		}

		// Highlights the selected slot and unhighlights every other one; with no selection all are
		// unhighlighted.
		for (int i = 0; i < _chestSlots.Count; i++) {
			if (_selectedChestSlot == _chestSlots [i] && _chestSlots [i] != null) {
				ChestInfoPanel.transform.position = new Vector3 (_selectedChestSlot.transform.position.x, ChestInfoPanel.transform.position.y, ChestInfoPanel.transform.position.z);
				RectTransform chestInfoRect = ChestInfoPanel.transform as RectTransform;

				if (chestInfoRect.anchoredPosition.x < AnchoredMinSelected.x) {
					chestInfoRect.anchoredPosition = new Vector2(AnchoredMinSelected.x, chestInfoRect.anchoredPosition.y);
				} else if (chestInfoRect.anchoredPosition.x > AnchoredMaxSelected.x) {
					chestInfoRect.anchoredPosition = new Vector2(AnchoredMaxSelected.x, chestInfoRect.anchoredPosition.y);
				}
				_chestSlots [i].SetSelected ();
			} else {
				_chestSlots [i].SetUnselected ();
			}
		}
	}

	private void UpdateCost()
	{
		var rewardChest = Anvil.BuilderSim.mRewardChestManager.RewardChestSlots [_selectedChestSlot.chestSlotIdx];
		// If the chest is gone, the slot is refreshed and no cost is shown.
		if (rewardChest == null) {
			_selectedChestSlot.UpdateChestSlot ();
			return;
		}
		if (rewardChest.IsReadyToOpen (Anvil.BuilderSim.Now)) {
			GemCost.SetGameObjectActive (false);
			TimeToUnlock.transform.parent.SetGameObjectActive (false);
			_chestIsNowReadyToOpen = true;
			// Runs when the countdown reaches ready while the panel is open, switching the label
			// once.
			if (!changeUnlockButtonInUpdate) {
				changeUnlockButtonInUpdate = true;
				UnlockButtonLabel.SetText (RTSData.LocString ("open_now"));
				TimeToUnlock.transform.parent.SetGameObjectActive (false);
			}
		} else {
			FixedPointNumber time;
			// An unlocking chest counts down to its finish time; an idle one shows its full unlock
			// time. Either value sets both the time text and the gem cost, so the cost drops as
			// the timer runs.
			if (rewardChest.IsUnlocking (Anvil.BuilderSim.Now)) {
				TimeToUnlock.transform.parent.SetGameObjectActive (true);
				time = (FixedPointNumber)(rewardChest.UnlockFinishTime - Anvil.BuilderSim.Now).TotalSeconds;
			} else {
				time = (FixedPointNumber)rewardChest.Chest.SecondsToUnlock;
				TimeToUnlock.transform.parent.SetGameObjectActive (true);
			}
			TimeToUnlock.SetText (UIHelpers.SecondsToTimeString ((int)time));
			var chestCost = Anvil.BuilderSim.GetPremiumCostForTime (time);
			GemCost.Setup (RTSResource.gems, chestCost);
		}
	}

	protected override void Update()
	{
		base.Update();
		// Runs every frame; slots disabled for a pending claim or dialog are skipped.
		foreach (var chest in _chestSlots) {
			if (chest.enabled) {
				chest.UpdateChestSlot();
			}
		}
		if (_selectedChestSlot != null && _selectedChestSlot.enabled) {
			UpdateCost ();
		}

	}

	bool exiting = false;
	public override void OnExitButtonClicked()
	{
		// Acts only while this dialog is on top, so the quickShow timer does nothing once another
		// dialog covers it.
		if (!UIManager.Instance.IsDialogOnTop<RewardChestDialog>()){
			return;
		}
		// Repeated exits are ignored while the fader is still tweening; once the tween ends the
		// flag resets, so a later exit can run again.
		if (exiting) {
			if (LeanTween.isTweening (Fader.gameObject)) {
				return;
			} else {
				exiting = false;
			}
		}

		BFAudioManager.PlaySound("ui_card_zoom_out");
		exiting = true;
		// The base exit runs only after the fader finishes hiding, while the slider slides back at
		// the same time.
		Fader.Hide(false, -1, () => {	
			base.OnExitButtonClicked();
		});

		Slider.Hide(null, -1);
	}
}
