/*
 * Builds a dialog that lists the visible gods, shows one god's details, and switches the player's
 * god through a SwitchTempleCommand. Setup and SetupFromData rebuild the slot list and record in
 * _setupState whether Show opens the list or a specific god. SelectGod fills the detail panel and
 * sets _currentGod, which Update, OnExitButtonClicked and ChangeGod all read. ChangeGod evaluates
 * the switch; on success it runs a timed chain of message, clouds and sound before processing the
 * command, and on failure it opens a gem, message or quest dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core;
using EVVONEX.UX.RTS;
using EVVONEX.Anvil;
using EVVONEX.UX;


public class ChangeGodDialog : DialogBase
{
	
	#region Vars
	
	public Image MarbleBG;

	public Transform GodsPanel;
	public GameObject GodItemPrefab;

	public GameObject GodScrollPanel;
	public GameObject FullGodPanel;

	[Header("Full God")]
	public Image GodBG;
	public Image GodImage;
	public BFFadeIn GodSlider;
	public Slider GodXpSlider;
	public TextMeshProUGUI GodName;
	public TextMeshProUGUI GodDescription;
	public TextMeshProUGUI GodLevel;
	public BFButton SelectGodButton;
	public TextMeshProUGUI SelectGodLabel;
	public GodPowerCard GodPower;
	public TextMeshProUGUI GodPowerTitle;
	public TextMeshProUGUI GodPowerDescription;
	public SkillXPSlider GodSkill;
	public TextMeshProUGUI GodSkillLabel;
	public TextMeshProUGUI GodSkillDescription;

	private SetupState _setupState;
	/// <summary>
	/// God shown in the detail panel; ShowGodsList resets it to the player's current god, so the
	/// cooldown refresh in Update does nothing while the list is open.
	/// </summary>
	private ProtoGod _currentGod;

	#endregion

	#region DialogBase overridden functions

	public class SetupState
	{
		public bool OpenToGodList;
		public ProtoGod GodToOpenTo;
	}

	public override void Setup(object state, Action callback)
	{
		// A null or foreign state object falls back to an empty SetupState, which opens the list.
		_setupState = state as SetupState ?? new SetupState();
		// The caller's OpenToGodList is overwritten: supplying a god always opens its detail view.
		_setupState.OpenToGodList = _setupState.GodToOpenTo == null;

		SetupGodSlots();

		base.Setup(state, callback);
	}

	public void SetupGodSlots()
	{
		IList<ProtoBase> gods = RTSData.LoadedData.GetProtoInstances<ProtoGod>();

		for (int i = 0; i < gods.Count; i++)
		{
			ProtoGod god = (ProtoGod)gods[i];
			// Hidden gods get no slot, but names still use the index in the full list, so slots
			// can skip numbers, e.g. GodSlot0 then GodSlot2.
			if (god.Hidden)
				continue;

			// Make instance
			GameObject godSlot = Instantiate(GodItemPrefab) as GameObject;
			GodItem godItem = godSlot.GetComponent<GodItem>();
			if (godItem != null)
			{
				godItem.name = "GodSlot" + i;
				godItem.Setup(god);
				godSlot.transform.SetParent(GodsPanel);
			}
		}
	}

	const string cChooser = "SelectGod";
	const string cCurrent = "CurrentGod";
	const string cSpecificGod = "SpecificGod";
	public override void SetupFromData(string type, string data, Action callback)
	{
		_setupState = new SetupState();
		SetupGodSlots();

		// Any unknown type falls through to the cCurrent case and opens the player's current god.
		switch (type)
		{
			case cChooser:
				_setupState.OpenToGodList = true;
				break;
			case cSpecificGod:
				// Here data is the identifier passed to the proto lookup.
				_setupState.GodToOpenTo = RTSData.LoadedData.GetProtoObject<ProtoGod>(data);
				break;
			default:
			case cCurrent:
				_setupState.GodToOpenTo = Anvil.BuilderSim.GetCurrentGod();
				break;
		}

		base.SetupFromData(type, data, callback);
	}

	public override void Show()
	{
		base.Show();

		if (_setupState.OpenToGodList)
		{
			ShowGodsList();
		}
		else
		{
			SelectGod(_setupState.GodToOpenTo);
		}

		// Set on Show and cleared in Cleanup, so it is on only while the dialog is open.
		RTSBaseModeUX.UseRoomAmbientSounds = true;
	}

	public override void Cleanup()
	{
		base.Cleanup();

		RTSBaseModeUX.UseRoomAmbientSounds = false;
	}

	protected override void Update()
	{
		base.Update();

		// Runs every frame, but only while the detail panel shows a god other than the current
		// one. With NextAllowedTempleSwitch at 10:05 and Now at 10:00, the label shows a
		// five-minute cooldown on an orange button.
		if (_currentGod != Anvil.BuilderSim.GetCurrentGod())
		{
			if (Anvil.BuilderSim.NextAllowedTempleSwitch > Anvil.BuilderSim.Now)
			{
				TimeSpan time = Anvil.BuilderSim.NextAllowedTempleSwitch - Anvil.BuilderSim.Now;
				SelectGodLabel.SetText(RTSData.LocStringFormat("temple_cooldown", time.ToTimeString()));
				SelectGodButton.image.color = UIManager.Instance.OrangeButton;
			}
			else
			{
				SelectGodLabel.SetText(RTSData.LocString("Select God"));
				SelectGodButton.image.color = UIManager.Instance.GreenButton;
			}
		}
	}

	#endregion

	/// <summary>
	/// Public entry point that only forwards to the private SelectGod.
	/// </summary>
	public void SelectGodWithHack(ProtoGod god)
	{
		SelectGod(god);
	}

	void SelectGod(ProtoGod god)
	{
		GodScrollPanel.SetActive(false);
		FullGodPanel.SetActive(true);
		GodBG.gameObject.SetActive(true);
		
		GodImage.sprite = UIManager.GetUISpriteByName(god.GodLargeChooserIcon);
		GodName.SetText(god.GodFriendlyName);
		GodDescription.SetText(god.GodFriendlyDescription);
		GodBG.sprite = UIManager.GetUISpriteByName(god.VersusBackgroundImage);
		MarbleBG.color = god.GodBGColor.HexToColor();

		// The button is hidden for the god already chosen, since there is nothing to switch to.
		bool isSelected = Anvil.BuilderSim.GetCurrentGod() == god;
		if (isSelected)
		{
			SelectGodButton.SetGameObjectActive(false);
		}
		else
		{
			SelectGodButton.gameObject.SetActive(true);
			SelectGodLabel.SetText(RTSData.LocString("Select God"));
			SelectGodButton.image.color = UIManager.Instance.GreenButton;
		}

		SetupGodAbilities(god);

		// Update compares this with the current god to decide whether to refresh the button.
		_currentGod = god;

		GodSlider.Show(false, -1f);

		// An owned instance of the signature card is preferred; otherwise the card's proto
		// definition is shown without an instance.
		RTSCardInstanceData signatureBattleCard = Anvil.BuilderSim.CardManager.GetFirstInstanceofProtoID(god.SignatureGodBattleCardId);
		if (signatureBattleCard != null)
		{
			GodPower.Setup(signatureBattleCard);
			GodPowerTitle.SetText(signatureBattleCard.ProtoUX.FriendlyName);
			GodPowerDescription.SetText(signatureBattleCard.ProtoUX.FriendlyDesc);
		}
		else
		{
			ProtoCard card = god.SignatureGodBattleCardId.Proto as ProtoCard;
			GodPower.Setup(card, null);
			GodPowerTitle.SetText(card.ProtoUx.FriendlyName);
			GodPowerDescription.SetText(card.ProtoUx.FriendlyDesc);
		}
	}

	void SetupGodAbilities(ProtoGod protoGod)
	{
		// Merges defense and offense abilities, drops those whose UX is hidden, and takes the one
		// with the lowest RequiredTempleLevel; with levels 3 and 1 the level-1 ability is shown.
		// OrderBy is stable, so ties keep the defense-first order.
		ProtoId abilityId = protoGod.DefenseAbilities.Concat(protoGod.OffenseAbilities).Where(a => !((ProtoAbilityUx)((ProtoAbility)a.Proto).UxId.Proto).Hidden).OrderBy(a => ((ProtoAbility)a.Proto).RequiredTempleLevel).FirstOrDefault();
		// When no ability remains, all three skill widgets are hidden.
		if (abilityId.IsNull)
		{
			GodSkill.SetGameObjectActive(false);
			GodSkillLabel.SetGameObjectActive(false);
			GodSkillDescription.SetGameObjectActive(false);
		}
		else
		{
			GodSkill.SetGameObjectActive(true);
			GodSkillLabel.SetGameObjectActive(true);
			GodSkillDescription.SetGameObjectActive(true);

			ProtoAbility ability = (ProtoAbility)abilityId.Proto;
			GodSkill.Setup(ability, protoGod);

			ProtoAbilityUx abilityUx = ability.UxId.Proto as ProtoAbilityUx;
			GodSkillLabel.SetText(RTSData.LocStringFormat("Passive: {0}", abilityUx.FriendlyName));
			GodSkillDescription.SetText(abilityUx.FriendlyDescription);
		}
	}

	public void OnGodButtonClicked()
	{
		// Clicking while viewing the already-chosen god does nothing.
		if (Anvil.BuilderSim.GetCurrentGod() == _currentGod)
			return;
		
		ChangeGod();
	}

	public override void OnExitButtonClicked()
	{
        // Closes the dialog from the list, or from the god it was opened to; from any other god's
        // detail view it returns to the list.
        if (GodScrollPanel.activeInHierarchy || _currentGod == _setupState.GodToOpenTo)
		{
			base.OnExitButtonClicked();
		}
		else
		{
			ShowGodsList();
		}
	}

	void ShowGodsList()
	{
		FullGodPanel.SetActive(false);
		GodScrollPanel.SetActive(true);

		_currentGod = Anvil.BuilderSim.GetCurrentGod();
		MarbleBG.color = Color.white;

		GodSlider.SetOut();
		GodBG.gameObject.SetActive(false);
	}

	void ChangeGod()
	{
		SwitchTempleCommand temple = null;
		// A god without a temple card cannot be chosen, so a locked message is shown.
		ProtoId templeId = _currentGod.TempleCardId; 
		if (templeId.IsNull)
		{
			UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("locked"), RTSData.LocString("god_locked"));
			return;
		}
		
		// If the player owns no instance of the temple card, one is built from the id so the
		// command has a card id.
		RTSCardInstanceData templeData = Anvil.BuilderSim.CardManager.GetFirstInstanceofProtoID(templeId) ?? new RTSCardInstanceData(templeId);
		// Here temple stays null, so the evaluation below is skipped.
		if (Anvil.BuilderSim.GetCurrentGod().Equals(_currentGod))
		{
			OnExitButtonClicked();
		}
		else
		{
			temple = new SwitchTempleCommand(templeData.CardId, _currentGod.TempleCardId);
		}

		if (temple != null)
		{
			BuilderUserCommand.EvalResult result = temple.EvaluateExecute(Anvil.BuilderSim);
			List<string> errorMessages = result.ErrorMessages;

			if (result.Passed) // You can buy it!
			{
				base.OnExitButtonClicked();
				// Random.Range with ints excludes the upper bound, so a list of 3 yields an index
				// of 0, 1 or 2.
				string message = _currentGod.GodChooseFlavor[UnityEngine.Random.Range(0, _currentGod.GodChooseFlavor.Count)];
				string sprite = _currentGod.GodChooseSprite;
				string backer = _currentGod.GodChooseBackerSprite;
				string anim = _currentGod.GodChooseAnim;
				string clip = _currentGod.GodChooseVoice[UnityEngine.Random.Range(0, _currentGod.GodChooseVoice.Count)];

				UIManager.Instance.PushDialog<QuestMessage>(new QuestMessage.SetupState
				{
					message = message,
					imageLocation = DialogLocations.CenterRight,
					side = DialogLocations.CenterRight,
					sprite = sprite,
					backerSprite = backer,
					anim = anim,
					closeAfterButtonPress = true,
					voiceClip = clip,
					UseCloseSound = false
				});

				// Captured now because the chained callbacks run seconds later.
				RTSBuildModeUX builderMode = Anvil.ActiveUX as RTSBuildModeUX;
				// Timeline: the message closes after 2s, clouds and sound start 0.5s later, the
				// loading text appears 1.55s after that, and the command is processed 1.55s later,
				// about 5.6s in all.
				LeanTween.delayedCall(2f,_1 =>
				{
					QuestMessage topDialog = UIManager.Instance.GetTopDialog<QuestMessage>();
					if(topDialog) 
					{
						topDialog.OnClickOffDialog();	
					}
					LeanTween.delayedCall(0.5f, _2 =>
					{
						if(builderMode != null) 
						{
							// Read before ShowClouds and UnparentClouds so the later callbacks
							// still hold these objects.
							GameObject cloudCanvas = builderMode.BuilderOverlay.CloudCanvas;
							GameObject loadingText = builderMode.BuilderOverlay.CloudLoadingText;
							builderMode.BuilderOverlay.ShowClouds(_currentGod.Name.ToLower(),false);
							BFAudioManager.PlaySound("ui_button_city");
							LeanTween.delayedCall(1.55f,_3 =>
							{
								builderMode.BuilderOverlay.UnparentClouds();
								if (loadingText != null)
								{
									loadingText.gameObject.SetActive(true);
								}

								LeanTween.delayedCall(1.55f,_4 =>
								{
									Anvil.UxManager.ProcessBuilderCommand(temple);
									// Assigned after the command is processed; it destroys the
									// cloud canvas and restarts builder music, with BuilderOverlay
									// deciding when to call it.
									BuilderOverlay.GodSwitchAction = () =>
									{
										Destroy(cloudCanvas);
										RTSBaseModeUX.StopMusic(1.5f);
										RTSBaseModeUX.StartMusic(MusicState.Builder,false);
									};
								});
								
							});
						}
					});
				});
			}
			else
			{
				if (errorMessages.Count > 0) // We didn't pass the test
				{
					// The property bag names the resource the switch costs and holds per-resource
					// amounts.
					ProtoPropertyBag bag = RTSData.LoadedData.GetProtoObject<ProtoPropertyBag>("favor_temple_switch_cost");
					RTSResource cost = ((ProtoResource)bag.GetProtoId("switch_resource").Proto).ResourceType;
					if (result.ContainFailedResource(cost))
					{
						// For any resource other than aether, the shortfall can be covered with
						// gems: UseGems is set and the gem dialog gets the command. A cost of 500
						// with 200 held asks for 300; a missing key defaults to 999999.
						if (cost != RTSResource.aether) // You don't have enough resources
						{
							temple.UseGems = true;
							UIManager.Instance.PushDialog<GemUseDialog>(new GemUseDialog.SetupData
							{
								type = GemUseDialog.GemUseCases.NeedResources,
								ResourceType = cost,
								ResourcesNeeded = bag.GetInt(cost.ToString(), 999999) - Anvil.BuilderSim.GetResourceAmount(cost),
								CommandToExecute = temple,
								callback = () =>
								{
									OnExitButtonClicked();
								}
							});
						}
						else // Doesn't have enough aether!
						{
							UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("not_enough_aether"), RTSData.LocString("gain_more_aether_message"));
						}
					}
					else if (errorMessages.Count == 1 && errorMessages.Contains("Temple on cooldown from switching"))
					{
						UIManager.Instance.PushDialog<GemUseDialog>(new GemUseDialog.SetupData() { 
								type = GemUseDialog.GemUseCases.SwitchGod, CommandToExecute = temple,
								callback = () =>
								{
									OnExitButtonClicked();
								}});
					}
					else // We don't pass the requirements
					{
						// Any other failure is treated as an unfinished quest; the go-to-quest
						// button opens the quest list focused on the god's RequiredQuest.
						UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckAndX, RTSData.LocString("locked"), RTSData.LocString("quest_not_complete_for_god"), RTSData.LocString("go_to_quest"), RTSData.LocString("Ok"), () =>
						{
							UIManager.Instance.PushDialog<QuestsDialog>(new QuestsDialog.SetupState() { FocusQuest = _currentGod.RequiredQuest.Proto as ProtoQuest });
						});
					}
				}
			}
		}
	}
}
