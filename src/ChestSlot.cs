/*
 * Draws one reward chest slot and handles its clicks. UpdateChestSlot reads the slot's chest from
 * the simulation's reward chest manager and chooses one of four looks: empty or hidden, ready to
 * open, unlocking with a countdown and gem cost, or locked with its unlock time. Every optional
 * widget is first put in a to-deactivate set. Activate removes a widget from that set and enables
 * it, and whatever is left at the end is switched off. OnClick either forwards to an injected
 * callback or issues start-unlock and claim commands, or opens the inspect dialog. Setup must run
 * first, since it sets the slot index that every other method reads.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Anvil;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using UnityEngine;
using UnityEngine.UI;

public class ChestSlot : MonoBehaviour
{
	/// <summary>
	/// Filled and emptied within each UpdateChestSlot pass. Between passes it is empty, so Activate
	/// calls made from outside only enable the object.
	/// </summary>
	private readonly HashSet<GameObject> _gameObjectsToDeactivate = new HashSet<GameObject> ();

	private int _chestSlotIdx;
	public int chestSlotIdx
	{
		get
		{
			return _chestSlotIdx;
		}
	}

	private bool _showDetails;
	public bool showDetails
	{
		get
		{
			return _showDetails;
		}
	}

	private bool _hidden;
	public bool hidden
	{
		get
		{
			return _hidden;
		}
	}
	
	public Image ChestImage;
	public TMPro.TextMeshProUGUI TimeText;
	public TMPro.TextMeshProUGUI InTransitTime;
	public GameObject InTransitPanel;
	public GameObject OpenGlow;
	public GameObject NewChestGlow;
	public GameObject CollectIndicator;
	public GameObject StartTimerIndicator;
	public GameObject ImmediateOpen;
	public CostText ImmediateOpenCost;
	public LayoutElement LayoutElement;
	public GameObject SelectIndicator;
	public TMPro.TextMeshProUGUI NoChestText;
	public TMPro.TextMeshProUGUI TierText;
	public GameObject GemCost;
	public CostText GemCostText;
	public bool IsNew;
	public GameObject BackgroundReady;
	public GameObject ChestTicking;

	/// <summary>
	/// Hashed once per instance and used to fire the ready bounce animation.
	/// </summary>
	private readonly int chestReadyTriggerId = BFAnimatorUtils.StringToHash("ReadyBounce");

	public void Setup(int chestSlotIdx, bool showDetails = false, bool hidden = false)
	{
		_chestSlotIdx = chestSlotIdx;
		_showDetails = showDetails;
		_hidden = hidden;
		UpdateChestSlot();
	}
	
	public void Setup(int chestSlotIdx, Action<ChestSlot> callback, bool showDetails = false, bool hidden = false)
	{
		_chestSlotIdx = chestSlotIdx;
		_showDetails = showDetails;
		_hidden = hidden;
		_callback = callback;
		UpdateChestSlot();
	}

	private bool _hasVariableSizes;
	private bool _isSelected;
	private float _filledWidth;
	private float _emptyWidth;
	private float _preferredHeight;

	/// <summary>
	/// The sizes are recorded only when a LayoutElement is assigned. The next UpdateChestSlot
	/// applies the filled width to an occupied visible slot, and the empty width otherwise.
	/// </summary>
	public void SetVariableSizes(float filledWidth, float emptyWidth, float preferredHeight)
	{
		if (LayoutElement != null)
		{
			_hasVariableSizes = true;
			_filledWidth = filledWidth;
			_emptyWidth = emptyWidth;
			_preferredHeight = preferredHeight;
		}
	}

	public void OnClick()
	{
		// A supplied callback replaces all of the default click handling below.
		if (_callback != null)
		{
			_callback(this);
			return;
		}
		
		var rewardChest = Anvil.BuilderSim.mRewardChestManager.RewardChestSlots[_chestSlotIdx];

		if (_hidden || rewardChest == null)
		{
			return;
		}
		
		// A chest with no unlock time is started at once, so the ready check that follows can
		// claim it in the same click.
		if (rewardChest.Chest.SecondsToUnlock == 0)
		{
			var command = new RewardChestStartUnlockCommand(_chestSlotIdx);
			var failureReasons = new List<string>();
			if (command.CanExecute(Anvil.BuilderSim, failureReasons))
			{
				Anvil.UxManager.ProcessBuilderCommand(command, null);
			}
		}

		if (rewardChest.IsReadyToOpen(Anvil.BuilderSim.Now))
		{
			var command = new RewardChestClaimCommand(_chestSlotIdx);
			Anvil.UxManager.ProcessBuilderCommand(command, null);
			BFAudioManager.PlaySound("ui_chest_open");
		}
		else
		{
			bool canStartUnlocking;
			// Unlocking is offered in the dialog only when neither this chest nor any other chest
			// is currently unlocking.
			if (!rewardChest.IsUnlocking(Anvil.BuilderSim.Now) && !Anvil.BuilderSim.mRewardChestManager.IsAnyChestUnlocking(Anvil.BuilderSim.Now))
			{
				canStartUnlocking = true;
			}
			else
			{
				//Block new unlocks if one is already active or if the FTUE demands it
				if (Anvil.BuilderSim.QuestManager.IsFTUEComplete)
				{
					canStartUnlocking = false;
				}
				else
				{
					return;
				}
			}

			var state = new InspectRewardPackDialog.SetupState
			{
				rewardChest = rewardChest,
				chestSlotIdx = _chestSlotIdx,
				canStartUnlocking = canStartUnlocking,
				callback = () =>
				{
					UpdateChestSlot();
				}
			};
			
			UIManager.Instance.PushDialog<InspectRewardPackDialog>(state, null);
		}
	}

	public void UpdateChestSlot()
	{
		// Indexes the slot list with the index stored by Setup.
		var rm = Anvil.BuilderSim.mRewardChestManager;
		var chestSlots = rm.RewardChestSlots;
		var rewardChest = chestSlots[_chestSlotIdx];
		_gameObjectsToDeactivate.Clear();
		CacheGameObject(ChestImage);
		CacheGameObject(OpenGlow);
		CacheGameObject(TimeText);
		CacheGameObject(InTransitPanel);
		CacheGameObject(GemCost);
		CacheGameObject(CollectIndicator);
		CacheGameObject(StartTimerIndicator);
		CacheGameObject(ImmediateOpen);
		CacheGameObject(ImmediateOpenCost);
		CacheGameObject(NewChestGlow);
		CacheGameObject(BackgroundReady);
		CacheGameObject(TierText);
		CacheGameObject(ChestTicking);

		if (!_hidden && rewardChest != null)
		{
			if (_hasVariableSizes)
			{
				LayoutElement.preferredWidth = _filledWidth;
				LayoutElement.preferredHeight = _preferredHeight;
			}

			var now = Anvil.BuilderSim.Now;
			
			ChestImage.sprite = UIManager.GetUISpriteByName(rewardChest.IsReadyToOpen(now) ? rewardChest.Chest.ChestReadyIcon : rewardChest.Chest.ChestIcon);
			Activate(ChestImage);
			
			// IsNew is a one-shot flag. The glow is enabled on this pass, and because the flag is
			// cleared, the next pass leaves the glow in the set and switches it off.
			if (IsNew)
			{
				Activate(NewChestGlow);
				IsNew = false;
			}
			
			// The tier label is hidden while the chest unlocks, unless the slot is selected. This
			// matches SetSelected, which forces the label on.
			if (!rewardChest.IsUnlocking(now) || _isSelected)
			{
				Activate(TierText);
				UIHelperExtensions.SetText(TierText, rewardChest.Chest.TierText);
			}

			// Without details the slot shows only the chest image and tier, and the timer and cost
			// widgets stay off.
			if (!_showDetails)
			{
				// skip timer and open cost results
			}
			else if (rewardChest.IsReadyToOpen(now))
			{
				Activate(CollectIndicator);
				Activate(OpenGlow);
				Activate(BackgroundReady);
				var animator = ChestImage.GetComponent<Animator>();
				if (animator != null)
				{
					// The trigger and the chestsReady event fire on every refresh while the chest
					// is ready, not just once.
					animator.SetTrigger(chestReadyTriggerId);
				}
				Anvil.ActiveUX.QuestManager.FireEvent(new EventDescription("chestsReady", string.Empty, string.Empty, string.Empty));
			}
			else if (rewardChest.IsUnlocking(now))
			{
				// The same remaining time is used twice. It is truncated to whole seconds for the
				// text, and converted to FixedPointNumber to price the gem cost.
				var secondsLeft = (rewardChest.UnlockFinishTime - now).TotalSeconds;
				var remainingTime = (FixedPointNumber)(rewardChest.UnlockFinishTime - now).TotalSeconds;
				
				Activate(ChestTicking);
				
				if (Activate(InTransitPanel))
				{
					// InTransitTime is not in the deactivation set, so only the visibility of its
					// panel is managed here.
					UIHelperExtensions.SetText(InTransitTime, UIHelpers.SecondsToTimeString((int)secondsLeft));
				}
				
				// The gem cost is hidden while the slot is selected.
				if(!_isSelected && Activate(GemCost))
				{
					var premCost = Anvil.BuilderSim.GetPremiumCostForTime(remainingTime, RTSBuilderSim.CostForTime.Default);
					GemCostText.Setup(RTSResource.gems, premCost);
				}
			}
			else
			{
				Activate(StartTimerIndicator);

				if (Activate(TimeText))
				{
					// A locked chest shows its full unlock duration only while no other chest is
					// unlocking; otherwise it shows the localized "locked" text.
					if (!Anvil.BuilderSim.mRewardChestManager.IsAnyChestUnlocking(Anvil.BuilderSim.Now))
					{
						TimeText.text = UIHelpers.SecondsToTimeString(rewardChest.Chest.SecondsToUnlock);
					}
					else
					{
						UIHelperExtensions.SetText(TimeText, RTSData.LocString("locked"));
					}
				}
			}
		}
		else if (_hasVariableSizes) 
		{
			LayoutElement.preferredWidth = _emptyWidth;
			LayoutElement.preferredHeight = _preferredHeight;
		}
		
		foreach (var obj in _gameObjectsToDeactivate)
		{
			obj.SetActive(false);
		}
		_gameObjectsToDeactivate.Clear();

		// This is set outside the deactivation set and depends only on whether the slot holds a
		// chest, so a hidden slot with no chest still shows the text.
		UIHelperExtensions.SetGameObjectActive(NoChestText, rewardChest == null);
	}

	private void DisplayCostToOpen(FixedPointNumber time)
	{
		if (Activate(ImmediateOpen))
		{
			var premCost = Anvil.BuilderSim.GetPremiumCostForTime(time, RTSBuilderSim.CostForTime.Default);
			if (premCost != 0 && Activate(ImmediateOpenCost))
			{
				ImmediateOpenCost.Setup(RTSResource.gems, premCost);
			}
		}
	}
	
	private void CacheGameObject(GameObject obj)
	{
		if (obj != null)
		{
			_gameObjectsToDeactivate.Add(obj);
		}
	}

	private void CacheGameObject(Component component)
	{
		if (component != null)
		{
			_gameObjectsToDeactivate.Add(component.gameObject);
		}
	}

	/// <summary>
	/// Returns false for an unassigned widget, which lets callers skip filling text into widgets
	/// the prefab lacks.
	/// </summary>
	public bool Activate(GameObject obj)
	{
		if (obj != null)
		{
			_gameObjectsToDeactivate.Remove(obj);
			obj.SetActive(true);
			return true;
		}
		return false;
	}
	
	public bool Activate(Component component)
	{
		return component != null && Activate(component.gameObject);
	}

	public void SetSelected()
	{
		_isSelected = true;
		UIHelperExtensions.SetGameObjectActive(SelectIndicator, true);
		// Enables the label immediately. Later refreshes keep it on because _isSelected is true.
		Activate(TierText.gameObject);
	}

	public void SetUnselected()
	{
		_isSelected = false;
		UIHelperExtensions.SetGameObjectActive(SelectIndicator, false);
	}

	private Action<ChestSlot> _callback;
}
