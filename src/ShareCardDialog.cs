/*
 * Lists the player's best unlocked playable cards so one can be chosen as the card shared with
 * friends. SetupPanel filters out hidden, god signature, flare and consumable cards, adds back the
 * currently shared card, sorts the list and binds it to the scroll. It runs on setup and again on
 * each refocus, such as after returning from the shop. Picking a card runs SetSharedCardCommand
 * and closes the dialog.
 */
using System.Collections.Generic;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using UnityEngine;

public class ShareCardDialog : DialogBase 
{
	public BFScrollPanel Scroll;

	public override void Setup(object setupData, System.Action callback)
	{
		SetupPanel();
		base.Setup(setupData, callback);
	}

	public void OnClickGoToStore()
	{
		UIManager.Instance.PushDialog<ShopDialog>(new ShopDialog.SetupState() { Category = ProtoShopCategory.CardPacksCategory.Proto as ProtoShopCategory }, null);
	}

	public override void OnFocused()
	{
		base.OnFocused();
		SetupPanel();
	}

	public void SetupPanel()
	{
		var allCards = Anvil.BuilderSim.CardManager.GetAllBestUnlockedPlayableCards();
		// Hidden cards appear only when the ShowHiddenCards preference is nonzero; the default of
		// 0 hides them.
		bool showHidden = PlayerPrefs.GetInt("ShowHiddenCards", 0) != 0;
		//Figure out if we have any signature cards and remeber them so we dont show them
		var godSigCards = new List<ProtoId>();
		var godProtos = RTSData.LoadedData.GetProtoInstances<ProtoGod>();
		for (int i = 0; i < godProtos.Count; i++)
		{
			if (((ProtoGod)godProtos[i]).SignatureGodBattleCardId.IsNotNull)
			{
				godSigCards.Add(((ProtoGod)godProtos[i]).SignatureGodBattleCardId);
			}
		}

		// Walking from the end lets RemoveAt drop entries without shifting the ones still to be
		// checked.
		for (int i = allCards.Count-1; i >= 0; i--)
        {
			//See if we are hidden and honor that
			if(allCards[i].Proto.Hidden && !showHidden)
			{
				allCards.RemoveAt(i);
				continue;
			}

			if(godSigCards.Contains(allCards[i].Proto.Id))
			{
				allCards.RemoveAt(i);
				continue;
			}

			if (allCards[i].Proto.IsFlareCard)
			{
				allCards.RemoveAt(i);
				continue;
			}

			if (allCards[i].Proto.IsConsumable)
			{
				allCards.RemoveAt(i);
				continue;
			}

			if(allCards[i] == null)
			{
				allCards.RemoveAt(i);
				continue;
			}
       }

		// The current shared card is added back even when a filter above removed it, so the sort
		// can still put it first.
		if (Anvil.BuilderSim.SharedCard.IsNotNull)
		{
			var sharedCard = Anvil.BuilderSim.CardManager.GetInstance(Anvil.BuilderSim.SharedCard);
			if (!allCards.Contains(sharedCard) && sharedCard != null)
			{
				allCards.Add(sharedCard);
			}
		}

		// Sort order is the shared card first, then higher rarity index, then more stars, then
		// name ascending; for example, of two cards with equal rarity and 5 and 3 stars, the
		// 5-star card comes first.
		allCards.Sort((RTSCardInstanceData a, RTSCardInstanceData b) =>
		{
			if(a.CardId == Anvil.BuilderSim.SharedCard && b.CardId != a.CardId)
			{
				return -1;
			}

			if(b.CardId == Anvil.BuilderSim.SharedCard && b.CardId != a.CardId)
			{
				return 1;
			}

			if (!a.Proto.Rarity.Equals(b.Proto.Rarity))
			{
				return ((ProtoCardRarity)b.Proto.Rarity.Proto).Index.CompareTo(((ProtoCardRarity)a.Proto.Rarity.Proto).Index);
			}

			if(!a.Stars.Equals(b.Stars))
			{
				return b.Stars.CompareTo(a.Stars);
			}

			return a.Proto.Name.CompareTo(b.Proto.Name);
		});

		Scroll.SetupObjectFunction = (int index, Transform tran) =>
		{
			var card = tran.GetComponent<PlayableCard>();
			card.Setup(new PlayableCard.SetupState()
			{
				CardInstanceData = allCards[index],
				Callback = SelectCard,
				Mode = PlayableCard.Mode.Normal
			});
			// In-deck markers are turned off and the name is forced on for every item in this
			// list.
			card.InDeckImage.SetGameObjectActive(false);
			card.InDeckText.SetGameObjectActive(false);
			card.Name.gameObject.SetActive(true);
		};

		Scroll.SetupObjects(allCards);
	}

	void SelectCard(PlayableCard cardClicked)
	{
		var command = new SetSharedCardCommand(cardClicked.CardData);
		// If the command refuses, nothing happens and the dialog stays open.
		if (command.CanExecute(Anvil.BuilderSim))
		{
			Anvil.UxManager.ProcessBuilderCommand(command);
			OnExitButtonClicked();
		}
	}

}
