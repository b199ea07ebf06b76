/*
 * Lets the player pick a friend's shared card, for example before a battle. Setup fills the scroll
 * list and the current shared card slot. Show positions that slot, fades in, and tells the quest
 * manager whether any offered card can be set at no cost. Each list item calls ClickCard, which
 * runs a SetFriendCardCommand directly, runs it through a gem purchase dialog, or explains why it
 * was refused. SetupPanel runs again on each refocus, so the list reflects changes made in dialogs
 * pushed on top.
 */
using System.Collections.Generic;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Stats;
using UnityEngine;
using TMPro;

public class SelectSharedCardDialog : DialogBase
{
	public BFScrollPanel SharedScroll;
	public BFFader BFFader;
	public ShareCardItem EmptyNoCardObject;
	public PlayableCard SharedCard;
	public TextMeshProUGUI TitleText;
	/// <summary>
	/// Optional setup payload: when passed, Callback runs after a card has been set, and
	/// SharedCardPosition gives the x position that Show applies to the shared card slot.
	/// </summary>
	public class SetupState
	{
		public System.Action Callback;
		public Vector3 SharedCardPosition;
	}

	/// <summary>
	/// Copied from SetupState.Callback, and stays null when Setup receives any other object.
	/// </summary>
	System.Action mCallback;
	SetupState _setupState;

	public override void Setup(object setupData, System.Action callback)
	{
		//If we are setting up for sharing, there will be an action
		_setupState = setupData as SetupState;
		if (_setupState != null)
		{
			mCallback = _setupState.Callback;
		}

		SetupPanel();
		// The standalone placeholder item gets a dummy entry with BFID -1 and a null card
		// reference, so clicking it takes the null-card sound branch of ClickCard.
		EmptyNoCardObject.Setup(new RTSBuilderSim.SharedFriendData() { BFID = -1, SharedCard = RuntimeCardReference.Null, PlayerName = "No Cards" }, ClickCard);

		var sharedata = Anvil.BuilderSim.Army.SharedFriendData;
		// Shows the army's current friend card, or an empty share-mode slot when none is set.
		if (sharedata != null && sharedata.SharedCard.IsNotNull)
		{
			SharedCard.Setup(new PlayableCard.SetupState() { CardReference = sharedata.SharedCard, Mode = PlayableCard.Mode.ShareCard });
		}
		else
		{
			SharedCard.Setup(new PlayableCard.SetupState() { Mode = PlayableCard.Mode.ShareCard });
		}
		// Only the pick-to-start flow supplies a callback, so only that flow sets the title asking
		// the player to pick a card.
		if (_setupState.Callback != null)
		{
            UIHelperExtensions.SetText(TitleText, (string)RTSData.LocString("Pick a Shared Card to Start the Battle"));
		}

		base.Setup(setupData, callback);
	}

	public override void Show()
	{
		{
			// Only the x coordinate of the slot's parent moves; y and z keep their current values.
			var orig = SharedCard.transform.parent.transform.position;
			(SharedCard.transform.parent).transform.position = new Vector3(_setupState.SharedCardPosition.x, orig.y, orig.z);
		}

		BFFader.Show();
		base.Show();


		// Uses the same test as SetupPanel: the event value is "1" as soon as one entry passes
		// requirements and has no cost, otherwise "0", which also covers an empty list.
		var cardList = UIHelpers.GetAvailableSharedData(); 
		bool uselessClick = false;
		if(cardList.Count > 0)
		{
			for (int i = 0; i < cardList.Count; ++i)
			{
				var setCommand = new SetFriendCardCommand(cardList[i]);;
				var data = setCommand.EvaluateExecute(Anvil.BuilderSim);
				if (data.RequirementsPassed && setCommand.GetCosts(Anvil.BuilderSim) == null)
				{
					uselessClick = true;
					break;
				}
			}
		}
		Anvil.ActiveUX.QuestManager.FireEvent(new EventDescription("selectSharedCardDialog", uselessClick ? "1" : "0"));
	}

	void SetupPanel()
	{
		// With an empty list nothing is bound, so the scroll keeps whatever it showed before.
		var sharedCardInfos = UIHelpers.GetAvailableSharedData();
		if (sharedCardInfos.Count > 0)
		{
			bool hasValidSharedData = false;
			for (int i = 0; i < sharedCardInfos.Count; ++i)
			{
				var setCommand = new SetFriendCardCommand(sharedCardInfos[i]);
				var data = setCommand.EvaluateExecute(Anvil.BuilderSim);
				if (data.RequirementsPassed && setCommand.GetCosts(Anvil.BuilderSim) == null)
				{
					hasValidSharedData = true;
					break;
				}
			}
			
			// When no entry is usable for free, a "No Cards" entry goes first; for example, three
			// entries that all cost gems become four, with the placeholder at index 0.
			if (!hasValidSharedData)
			{
				sharedCardInfos.Insert(0, new RTSBuilderSim.SharedFriendData() { BFID = -1, SharedCard = RuntimeCardReference.Null, PlayerName = "No Cards" });
			}

			// The lambda captures this call's local list, so the indices the scroll passes in
			// include any inserted placeholder.
			SharedScroll.SetupObjectFunction = (int index, Transform child) =>
			{
				var data = sharedCardInfos[index];
				child.GetComponent<ShareCardItem>().Setup(data, ClickCard);
			};
			SharedScroll.SetupObjects(sharedCardInfos);
		}
	}

	public void ClickNoSharedCards()
	{
		UIManager.Instance.PushDialog<SocialDialog>(new SocialDialog.SetupState() { Tab = SocialDialog.Tab.Guild }, null);
	}

	public override void OnFocused()
	{
		base.OnFocused();
		SetupPanel();
	}

	public void ClickCard(PlayableCard cardClicked)
	{
		if (cardClicked.ShareFriendData != null)
		{
			// Placeholder entries play the default button sound instead of the card sound.
			if (cardClicked.ShareFriendData.SharedCard == RuntimeCardReference.Null)
			{
				BFAudioManager.PlaySound("ui_button_default");
			}
			else
			{
				BFAudioManager.PlaySound("ui_button_card");
			}
			var command = new SetFriendCardCommand(cardClicked.ShareFriendData);
			List<string> reasons = new List<string>(); ;
			if (command.CanExecute(Anvil.BuilderSim, reasons))
			{
				// A null cost means the change is free and runs at once; otherwise the command
				// goes to the gem dialog, whose callback logs the refresh, closes this dialog and
				// runs mCallback.
				if (command.GetCosts(Anvil.BuilderSim) == null)
				{
					Anvil.UxManager.ProcessBuilderCommand(command);
					OnExitButtonClicked();
					if (mCallback != null)
					{
						mCallback();
					}
				}
				else
				{
					UIManager.Instance.PushDialog<GemUseDialog>(new GemUseDialog.SetupData
					{
						type = GemUseDialog.GemUseCases.RefreshFriend,
						CommandToExecute = command,
						callback = () =>
						{
							StatsTracking.LogBFESharedCardRefresh(cardClicked.ShareFriendData);
							OnExitButtonClicked();
							if (mCallback != null)
							{
								mCallback();
							}
						}
					}, null);
				}
			}
			else if(reasons.Contains("Cannot use a card of the same type as one in your deck"))
			{
				UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("invalid_card"), RTSData.LocString("card_already_in_battle_deck"), null, null);
			}
			else if(reasons.Contains("Cannot use this card as your current god"))
			{
				UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("invalid_card"), RTSData.LocString("change_god_to_use_card"), null, null);
			}
			else if(reasons.Contains(RTSResource.gems.ToString()))
			{
				UIManager.Instance.PushDialog<GemUseDialog>(new GemUseDialog.SetupData
				{
					type = GemUseDialog.GemUseCases.NeedGems
				}, null);
			}
			else
			{
				UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("invalid_card"), reasons[0], null, null);
			}
		}
	}
}
