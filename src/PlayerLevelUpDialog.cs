/*
 * Shows a player level-up screen built from a SetupData holding the old and new rank numbers and a
 * reward list. Setup looks up both ranks, fills the level labels and reward panel, and hides other
 * overlays. Show plays the slider animation, and when it finishes it adds stat rows, fades in the
 * panels and reveals the tap-to-continue label. Taps are ignored until that label is active. On
 * exit, card rewards are passed to a ChestRewardDialog; otherwise control returns to the battle
 * results screen.
 */
using System.Collections.Generic;
using EVVONEX.Core.Localization;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerLevelUpDialog : DialogBaseWorld
{
	public BFSlider CurrentLevelSlider;
	public TextMeshProUGUI CurrentLevelLabel;

	public BFSlider NewLevelSlider;
	public TextMeshProUGUI NewLevelLabel;

	public GameObject NewLevelBumpFX;

	public BFFader LevelUpFader;
	public BFFader RewardsFader;
	public BFFader StatRewardsFader;

	public GameObject GiftPreab;
	public GameObject RewardsPanel;

	public GameObject StatPrefab;
	public Transform StatsPanel;

	public GameObject TapToContinueLabel;
	
	SetupData _setupState = null;

	ProtoPlayerRank _currentRank;
	ProtoPlayerRank _newRank;

	public class SetupData
	{
		public List<RandomItemResult> Rewards;
		public int From;
		public int To;
	}

	public override void Setup(object setupData, System.Action callback)
	{
		// setupData must be a SetupData with a non-null Rewards list, because the lines below
		// dereference it without checks.
		_setupState = setupData as SetupData;

		EVVONEX.Anvil.Anvil.ActiveUX.OverlayDialog.gameObject.SetActive(false);

		// Rank ids are built from the numbers: From 4 and To 5 look up "rank_4" and "rank_5".
		_currentRank = RTSData.LoadedData.GetProtoObject<ProtoPlayerRank>("rank_" + _setupState.From);
		_newRank = RTSData.LoadedData.GetProtoObject<ProtoPlayerRank>("rank_" + _setupState.To);

		UIHelperExtensions.SetText(CurrentLevelLabel, "" + _currentRank.Level);
		UIHelperExtensions.SetText(NewLevelLabel, "" + _newRank.Level);

		// Every non-card reward is shown, but only the first card is: [card, gold, card] becomes
		// [card, gold].
		bool cardAdded = false;
		List<RandomItemResult> shownRewards = new List<RandomItemResult>(_setupState.Rewards.Count);
		for (int i = 0; i < _setupState.Rewards.Count; i++)
		{
			RandomItemResult reward = _setupState.Rewards[i];
			if (reward.Type == ProtoRandomItem.ItemType.card)
			{
				if (!cardAdded)
				{
					shownRewards.Add(reward);
					cardAdded = true;
				}
			}
			else
			{
				shownRewards.Add(reward);
			}
		}

		UIHelpers.SetupContainer<GiftItem, RandomItemResult>(GiftPreab, RewardsPanel, shownRewards,
			(giftItem, result) =>
			{
				giftItem.Setup(result);

				if (result.Type == ProtoRandomItem.ItemType.card)
					UIHelperExtensions.SetGameObjectActive(giftItem.Image, true);

				// Each reward item gets a fixed preferred width of 126 in the panel layout.
				LayoutElement le = giftItem.gameObject.AddComponent<LayoutElement>();
				le.preferredWidth = 126;
			});

		PlaceCardOverlay placeCardOverlay = UIManager.Instance.GetTopDialog<PlaceCardOverlay>();
		if (placeCardOverlay != null)
			placeCardOverlay.gameObject.SetActive(false);

		if (callback != null) callback.Invoke();
	}

	public override void Show()
	{
		UIManager.Instance.LoadingScreen.SetGameObjectActive(false);

		base.Show();

		BFAudioManager.PlaySound("ui_level_up_player_start");
		BFAudioManager.PlaySound("music_stinger_level_up");

		CurrentLevelSlider.Hide();
		// The tap label is activated last in this completion callback, so exit taps only work once
		// the animation has finished.
		NewLevelSlider.Show(
			() =>
			{
				SetupStats();

				UIHelpers.Bump(NewLevelSlider.transform as RectTransform, 0, () =>
				{
					NewLevelBumpFX.SetActive(true);
				});

				LevelUpFader.Show(null, true);
				RewardsFader.Show(null, true);
				StatRewardsFader.Show(null, true);

				UIHelperExtensions.SetGameObjectActive(TapToContinueLabel, true);
			}, -1);
	}

	void SetupStats()
	{
		// The row appears only when the threshold is crossed. With a threshold of 5, going from 4
		// to 6 adds it, but going from 5 to 6 does not.
		if (_currentRank.Level < RTSData.ProtoGlobals.LevelSharedCardUnlocksAt
				&& _newRank.Level >= RTSData.ProtoGlobals.LevelSharedCardUnlocksAt)
		{
			AddStat(RTSData.LocString("Shared Card"), 0, 0, false, RTSData.LocString("Locked"), RTSData.LocString("Unlocked"));
		}

		// Added only when the cap strictly increases.
		if (_currentRank.GiftCardInventoryCap < _newRank.GiftCardInventoryCap)
		{
			AddStat(RTSData.LocString("Gift Inventory Cap"), _currentRank.GiftCardInventoryCap, _newRank.GiftCardInventoryCap);
		}
	}

	void AddStat(LocalizedString title, int oldStat, int newStat, bool useStatValues = true, LocalizedString one = null,
		LocalizedString two = null)
	{
		GameObject stat = Instantiate(StatPrefab);
		stat.transform.SetParent(StatsPanel, false);

		UnitInfoStatObject uio = stat.GetComponent<UnitInfoStatObject>();

		uio.StatHeader.SetText(title);

		// When useStatValues is false, the text labels one and two replace the numbers. StatDesc2
		// is optional on the prefab.
		if (useStatValues)
			uio.StatDesc.SetText(oldStat.ToString());
		else
			uio.StatDesc.SetText(one);

		if (uio.StatDesc2 != null && useStatValues)
			uio.StatDesc2.SetText(newStat.ToString());
		else if (uio.StatDesc2 != null)
			uio.StatDesc2.SetText(two);
		
		uio.ResourceImage.SetGameObjectActive(false);
	}

	public override void OnExitButtonClicked()
	{
		if (TapToContinueLabel.activeInHierarchy) //To make sure we aren't doing this multiple times in a short time
		{
			// Advances the battle results only when both a battle sim and the results dialog
			// exist.
			System.Action call = () =>
			{
				BattleResultsDialog battleResultDialog = UIManager.Instance.LoadingScreen.BattleResultsDialog;
				if (EVVONEX.Anvil.Anvil.BattleSim != null && battleResultDialog != null)
				{
					battleResultDialog.ProgressResults();
				}
			};

			if (_setupState.Rewards != null && _setupState.Rewards.Count > 0)
			{
				// Iterating backwards keeps RemoveAt from skipping items. This leaves only card
				// rewards and changes the caller's list in place.
				for (int i = _setupState.Rewards.Count - 1; i >= 0; i--)
				{
					if (_setupState.Rewards[i].Type != ProtoRandomItem.ItemType.card)
						_setupState.Rewards.RemoveAt(i);
				}

				if (_setupState.Rewards.Count > 0)
				{
					base.OnExitButtonClicked();
					UIManager.Instance.PopDialog<DarkenCameraDialog>();
					UIManager.Instance.PushLoadScreen();
					// The same filtered list is passed as both CurRewards and NewRewards. The
					// callback repeats the close steps, then advances the results.
					UIManager.Instance.PushDialog<ChestRewardDialog>(new ChestRewardDialog.SetupData
					{
						CurRewards = _setupState.Rewards,
						NewRewards = _setupState.Rewards,
						callback = () =>
						{
							base.OnExitButtonClicked();

							UIManager.Instance.PopDialog<DarkenCameraDialog>();

							if (EVVONEX.Anvil.Anvil.BattleSim != null)
							{
								UIManager.Instance.LoadingScreen.SetGameObjectActive(true);
								UIManager.Instance.LoadingScreen.BattleResultsDialog.SetGameObjectActive(true);
							}
							call();
						}
					});

					// Returning here skips the close steps below, because the chest dialog's
					// callback performs them instead.
					return;
				}

				// No card rewards remain, so the builder overlay is restored unless the world map
				// is open.
				if (UIManager.Instance.IsDialogOnStack<BuilderOverlay> ()
						&& !UIManager.Instance.IsDialogOnStack<WorldMapDialog>())
				{
					UIManager.Instance.GetTopDialog<BuilderOverlay>().gameObject.SetActive(true);
				}

				call();
			}
			else
			{
				call();
			}

			// Reached when the rewards were empty or contained no cards.
			base.OnExitButtonClicked();
			UIManager.Instance.PopDialog<DarkenCameraDialog>();

			if (EVVONEX.Anvil.Anvil.BattleSim != null)
			{
				UIManager.Instance.LoadingScreen.SetGameObjectActive(true);
				UIManager.Instance.LoadingScreen.BattleResultsDialog.OnFocused();
			}
		}
	}
}
