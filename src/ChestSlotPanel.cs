/*
 * Lays out one ChestSlot per reward chest slot in the simulation. The scene's InitialChestSlot is
 * used for slot 0 and as the template that is cloned for the rest. Setup sets up every slot with
 * the chosen detail level and optional hidden index, and can also pass sizes measured from sizer
 * rects. Update then refreshes every slot on every frame.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Anvil;
using UnityEngine;
using UnityEngine.Assertions;

public class ChestSlotPanel : MonoBehaviour
{
	public ChestSlot InitialChestSlot;
	public RectTransform FilledSlotSizer;
	public RectTransform EmptySlotSizer;
	public RectTransform HeightSizer;
	
	private readonly List<ChestSlot> _chestSlots = new List<ChestSlot>();

	public void Awake()
	{
		if (InitialChestSlot == null)
		{
			throw new Exception("ChestSlotPanel: InitialChestSlot must be provided");
		}
		
		Setup();
	}

	public void Setup(int indexToHide = -1, bool showDetails = false, bool forceInitialize = false)
	{
		if (forceInitialize)
		{
			// Starts at 1 so the scene-owned template is kept and only its clones are destroyed.
			for (var i = 1; i < _chestSlots.Count; ++i)
			{
				Destroy(_chestSlots[i].gameObject);
			}
			_chestSlots.Clear();
		}
		
		// The list is built only once, and only when the simulation and its chest manager exist.
		// If they don't, later calls keep passing over an empty list until a call finds them.
		if (_chestSlots.Count == 0 &&
		    Anvil.BuilderSim != null &&
		    Anvil.BuilderSim.mRewardChestManager != null)
		{
			var chestSlots = Anvil.BuilderSim.mRewardChestManager.RewardChestSlots;
			if (chestSlots != null)
			{
				// The template fills slot 0 and clones fill the rest, so the list length equals
				// the number of chest slots.
				_chestSlots.Add(InitialChestSlot);
				for (var i = 1; i < chestSlots.Count; ++i)
				{
					var newChestSlot = Instantiate(InitialChestSlot);
					newChestSlot.transform.SetParent(transform, false);
					_chestSlots.Add(newChestSlot);
				}
			}
		}

		// Each slot gets its own index. Only the slot whose index equals indexToHide is hidden,
		// and the default -1 hides none.
		Action<ChestSlot, int> setup = (chest, index) =>
		{
			chest.Setup(index, showDetails, index == indexToHide);
		};

		if (FilledSlotSizer != null && EmptySlotSizer != null)
		{
			var baseSetup = setup;
			var filled = FilledSlotSizer.rect.width;
			var empty = EmptySlotSizer.rect.width;
			// The height is taken from HeightSizer's width, or from EmptySlotSizer's width when
			// there is no HeightSizer.
			var height = HeightSizer != null ? HeightSizer.rect.width : EmptySlotSizer.rect.width;
			setup = (chest, index) =>
			{
				baseSetup(chest, index);
				// These sizes are applied after chest.Setup has already refreshed the slot, so
				// they take effect on the next UpdateChestSlot, which Update runs every frame.
				chest.SetVariableSizes(filled, empty, height);
			};
		}
		
		for (var i = 0; i < _chestSlots.Count; ++i)
		{
			setup(_chestSlots[i], i);
		}
	}
	
	public void SetVariableSizes(float filledWidth, float emptyWidth, float preferredHeight)
	{
		foreach (var chest in _chestSlots)
		{
			chest.SetVariableSizes(filledWidth, emptyWidth, preferredHeight);
		}
	}

	/// <summary>
	/// Refreshes every slot each frame so that countdowns and ready states stay current.
	/// </summary>
	public void Update()
	{
		foreach (var chestSlot in _chestSlots)
		{
			chestSlot.UpdateChestSlot();
		}
	}
}
