/*
 * Builds and runs one day's tile in a daily login calendar. Setup compares the tile's one-based
 * day number with the simulation's current reward day. From that it picks one of three looks: past
 * days are greyed and checked, today is highlighted when a reward is ready, and future days are
 * plain. It then fills in the icon, card or tooltip for the reward type. OnClick claims the reward
 * only for today's tile while the command can execute, and PlayClaim then switches the tile to its
 * claimed look and notifies the owner through the callback that Setup stored.
 */
using System;
using EVVONEX;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.UX.RTS;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using TMPro;

public class CalendarRewardItem : MonoBehaviour 
{
	public Image BG;
	public Image ItemImage;
	public PlayableCard Card;
	public TextMeshProUGUI RewardCount;
	public TextMeshProUGUI DayNumber;
	public GameObject Claimed;
	public GameObject Check;
	public GameObject TodayFX;
	public Material GreyscaleMaterial;
	public BF3DSlam Slam;
	public Color DefaultColor;
	public Color TodayColor;

	public void Setup(ProtoRandomItem item, int dayNumber, Action<GameObject> claimCallback)
	{
		_claimCallback = claimCallback;

		Sprite itemSprite = null;

		Card.gameObject.SetActive(false);

		UIHelperExtensions.SetText(DayNumber, RTSData.LocStringFormat("Day {0}", dayNumber));
		UIHelperExtensions.SetText(RewardCount, string.Format("x{0}", item.ItemQtyMax));

		// Day numbers start at 1 and CalendarRewardDay is zero-based. For example, with
		// CalendarRewardDay 3, day 3 (index 2) counts as claimed, day 4 (index 3) is today, and
		// day 5 is still ahead.
		var claimedDayIdx = dayNumber - 1;
		var builderSim = Anvil.BuilderSim;

		_today = (claimedDayIdx == builderSim.CalendarRewardDay);
		// Today only gets the highlight while a reward is actually ready. Otherwise it falls to
		// the else branch and is drawn with the default colour and no greyscale.
		var reward_today = (_today && builderSim.IsCalendarRewardReady());
		if(reward_today)
		{
			DayNumber.color = TodayColor;
			TodayFX.SetActive(true);
		}
		else
		{

			ItemImage.material = (claimedDayIdx < builderSim.CalendarRewardDay ? GreyscaleMaterial : null);
			BG.material = (claimedDayIdx < builderSim.CalendarRewardDay ? GreyscaleMaterial : null);
			DayNumber.color = DefaultColor;
		}

		switch (item.Type)
		{
			case ProtoRandomItem.ItemType.resource:
				itemSprite = UIManager.GetSpriteForResource(item.ProtoAsResource.ResourceType);
				// Tooltips are added only when this tile is not the claimable one.
				if(!reward_today)
				{
					UIHelperExtensions.AddTooltip(gameObject, item.ProtoId.Name, string.Format("Collect {0} {1}", item.ItemQtyMax, item.ProtoId.Name));
				}
				break;

			case ProtoRandomItem.ItemType.card:
			{
				// Card rewards show a mini PlayableCard instead of ItemImage. The card's own click
				// is routed to OnClick, so it claims like the tile does.
				var card = (ProtoCard)item.ProtoId.Proto;
				Assert.IsNotNull(card, "must be a card");

				var star = item.Star;
				var reference = new RuntimeCardReference(card, star);

				var state = new PlayableCard.SetupState
				{
					CardReference = reference,
					Mode = PlayableCard.Mode.Mini,
					Callback = card1 => OnClick()
				};

				Card.Setup(state);
				Card.gameObject.SetActive(true);
				ItemImage.gameObject.SetActive(false);
				if(!reward_today)
				{
					UIHelperExtensions.AddTooltip(gameObject, card.ProtoUx.FriendlyName, card.ProtoUx.FriendlyDesc);
				}
				break;
			}

			// Table rewards set only an icon and never get a tooltip.
			case ProtoRandomItem.ItemType.table:
				itemSprite = UIManager.GetUISpriteByName(item.ProtoAsRandomTable.Icon);
				break;

			case ProtoRandomItem.ItemType.chest:
				itemSprite = UIManager.GetUISpriteByName(item.ProtoAsChest.ChestIcon);
				if(!reward_today)
				{
					UIHelperExtensions.AddTooltip(gameObject, item.ProtoAsChest.ChestName, item.ProtoAsChest.CardPackDescription);
				}
				break;
		}

		// Card rewards leave itemSprite null, so ItemImage keeps whatever sprite it already had
		// while staying hidden.
		if (itemSprite != null)
		{
			ItemImage.sprite = itemSprite;
		}

		Claimed.SetActive(claimedDayIdx < builderSim.CalendarRewardDay);
		// The count is hidden for claimed days and for rewards whose maximum quantity is zero or
		// less.
		RewardCount.gameObject.SetActive(item.ItemQtyMax > 0 && !(claimedDayIdx < builderSim.CalendarRewardDay));
		Check.SetActive(claimedDayIdx < builderSim.CalendarRewardDay);
	}

	public void OnClick()
	{
		// Readiness is checked again at click time, because _today was fixed when Setup ran and
		// the reward may have been claimed since then.
		if (_today && Anvil.BuilderSim.IsCalendarRewardReady())
		{
			var command = new ConsumeCalendarRewardCommand();
			if (command.CanExecute(Anvil.BuilderSim))
			{
				Anvil.UxManager.ProcessBuilderCommand(command, null);
				PlayClaim();
				BFAudioManager.PlaySound("ui_button_claim_daily_reward");
				(Anvil.ActiveUX as RTSBuildModeUX).CanPlaceBuildingDirty = true;
				EVVONEX.Stats.StatsTracking.LogBFEDailyRewardClaim();
				return;
			}
		}
		// Reached for every tile other than today's, for a reward that is not ready, and for a
		// command that cannot execute.
		BFAudioManager.PlaySound("ui_error");
	}

	private void PlayClaim()
	{
		// The claimed look is applied here directly instead of calling Setup again.
		Claimed.SetActive(true);
		Check.SetActive(true);
		RewardCount.gameObject.SetActive(false);
		ItemImage.material = GreyscaleMaterial;
		if (Card.gameObject.activeInHierarchy)
			Card.SetGrayscale(true, false);
		BG.material = GreyscaleMaterial;

		if (_claimCallback != null)
		{
			_claimCallback(gameObject);
		}

		Slam.Show(() => 
		{ 
			Slam.Hide(Vector3.one); 
		});

		TodayFX.SetActive(false);
	}

	/// <summary>
	/// Set only by Setup; true when this tile's day index equals the current reward day.
	/// </summary>
	private bool _today;
	private Action<GameObject> _claimCallback;
}
