/*
 * Lets the player replace their shared card. The dialog shows the current shared card next to a
 * new candidate passed in as state, and clicking the new card runs a command that makes it shared.
 * Clicking the current card closes the dialog, and exiting through OnExitButtonClicked logs both
 * cards and whether the player chose the new one.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Session;
using EVVONEX.Server;
using EVVONEX.Core;
using Anvil = EVVONEX.Anvil;

public class UpdateSharedCardDialog : DialogBase 
{
	public PlayableCard CurrentSharedCard;
	public PlayableCard NewSharedCard;

	bool DidPlayerChooseCard;

	public override void Setup(object state, Action callback)
	{
		// State that is not a card reference becomes the null reference, which leaves the new card
		// slot unset.
		var newCard = state is RuntimeCardReference ? (RuntimeCardReference)state : RuntimeCardReference.Null;

		if (newCard.IsNotNull)
		{
			NewSharedCard.Setup(new PlayableCard.SetupState()
				{
					CardReference = newCard,
					Callback = (card) => { ClickNewCard(); },
					Mode = PlayableCard.Mode.BattleReward,
				});
			NewSharedCard.SetGlowing(true);
		}

		var currentSharedCardId = Anvil.Anvil.BuilderSim.SharedCard;

		if(currentSharedCardId.IsNotNull)
		{
			var data = Anvil.Anvil.BuilderSim.CardManager.GetInstance(currentSharedCardId);
			if (data != null)
			{
				CurrentSharedCard.Setup(new PlayableCard.SetupState()
				{
					CardInstanceData = data,
					Callback = (card) => { OnExitButtonClicked(); },
					Mode = PlayableCard.Mode.BattleReward
				});
			}
		}

		base.Setup(state, callback);
	}

	void ClickNewCard()
	{
		var card = Anvil.Anvil.BuilderSim.CardManager.GetInstance(NewSharedCard.CardReference.Id);
		if (card == null)
		{
			return;
		}

		var command = new SetSharedCardCommand(card);
		// The flag is set only when the command can run, before its result arrives. On success the
		// card pops, a toast appears, and the dialog closes after 0.6 seconds.
		if (command.CanExecute(Anvil.Anvil.BuilderSim))
		{
			DidPlayerChooseCard = true;
			Anvil.Anvil.UxManager.ProcessBuilderCommand(command, (results) =>
			{
				NewSharedCard.Pop(0f);

				UIManager.ToasterInstance.PushToaster(new ToasterMessage.MessageData()
				{
					Text = "Card Shared!",
					CardReference = NewSharedCard.CardReference,
					AllowInChestRewardDialog = true
				});

				LeanTween.delayedCall(0.6f, OnExitButtonClicked);
			});
		}
	}

	public override void OnExitButtonClicked ()
	{
		EVVONEX.Stats.StatsTracking.LogBFEUpdateSharedCard(CurrentSharedCard.CardReference, NewSharedCard.CardReference, DidPlayerChooseCard);
		base.OnExitButtonClicked ();
	}
}
