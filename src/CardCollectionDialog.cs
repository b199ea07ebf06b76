/*
 * A Unity dialog that shows the player's card collection in a scroll panel in one of two views.
 * The category view has one entry per card proto, filtered by FilterIndex; the instance view lists
 * every owned copy of one proto, sorted by SortIndex. CurrentCardCategory picks the view: when it
 * is Null PopulateCards builds the category list, otherwise it hands off to
 * OnClickOpenCardCategory. A card click opens that card's category, goes to the EditDeck panel
 * while it is showing, or pushes an InspectCardDialog. Setup must run before Show, because the
 * first Show reads the _setupState and _currentMode that Setup stored.
 */
using System;
using System.Collections.Generic;
using Anvil = EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using ProtoData = EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Stats;
using EVVONEX.UX.RTS;
using EVVONEX.Core.Math;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Linq;

public class CardCollectionDialog : DialogBase
{
	/// <summary>
	/// Select is the mode ClickCancel returns to while a card instance is still selected; EditDeck
	/// is entered by ToggleEditDeckShowing.
	/// </summary>
	public enum Mode
	{
		Collection,
		EditDeck,
		Select
	}

	/// <summary>
	/// Passed to Setup as a plain object. Of its fields, Setup reads only Mode and SortingMode; a
	/// null or mistyped state leaves _currentMode at its default, Collection.
	/// </summary>
	public sealed class SetupState
	{
		public Mode Mode;
		public UIHelpers.Sort SortingMode;
		public Action Callback;
		public RTSCardInstanceData CardInstance;
	}

	public RectTransform AllContainer;
	public BFFader CollectionTitleCanvasGroup;
	public TextMeshProUGUI CardCapLabel;
	public GameObject BattleDeckPanel;
	public BFScrollPanel CardScrollPanel;
	public int YSpacingStacks, YSpacingNoStacks;
	
	[Header("Sorting")]
	public GameObject SortItem;
	public CanvasGroup SortPulldownCanvasGroup;
	public CanvasGroup SortCanvasGroup;
	public BFRelativeSlider SortDropdownSlider;
	public BFSlider SortSlider;
	public ScrollRect SortSliderScrollRect;

	[Header("Edit Deck")]
	public EditDeck EditDeck;
	public GameObject EditDeckPrefab;
	public BFRelativeSlider EditDeckSlider;
	public GameObject EditDeckButton;
	public GameObject ResourcesPanel;
	public GameObject GoldSlider;
	public GameObject WoodSlider;
	public GameObject AetherSlider;
	public RectTransform BattleDeckSliderTransform;
	
	public RectTransform TopLevelSafeArea;
	[Header("Pagination")]
	public List<PlayableCard.SetupState> PopulatedCards;

	/// <summary>
	/// SelectCard does nothing while this is true; the close callback given to InspectCardDialog
	/// sets it back to false.
	/// </summary>
	private bool inspectorIsOpen = false;

	/// <summary>
	/// Null means the category view; a proto id means the instance view of that proto. It also
	/// decides which label the SortIndex and FilterIndex setters write.
	/// </summary>
	public ProtoData.ProtoId CurrentCardCategory = ProtoData.ProtoId.Null;

	/// <summary>
	/// Rebuilt by PopulateCards and handed to InspectCardDialog as FilteredCards, so the inspector
	/// gets the list as it stood at the last category population.
	/// </summary>
	private List<ProtoData.ProtoCard> filteredProtos = new List<ProtoData.ProtoCard>();

	public TextMeshProUGUI SorterText;

	private UIHelpers.Sort _mSortIndex;
	private UIHelpers.Filter _mFilterIndex;

	public GameObject InteractionBlocker;
	
	private RTSCardInstanceData _selectedCardInstance;
	private PlayableCard _selectedCard;
	private bool _sortShowing;
	/// <summary>
	/// The setter writes the raw enum name only in the instance view; PopulateCurrentTab later
	/// overwrites it with the localized name.
	/// </summary>
	private UIHelpers.Sort SortIndex
	{
		get { return _mSortIndex; }
		set
		{
			_mSortIndex = value;
			if (CurrentCardCategory.IsNotNull)
			{
				UIHelperExtensions.SetText(SorterText, _mSortIndex.ToString());
			}
		}
	}

	/// <summary>
	/// Counterpart of SortIndex: the label is written only in the category view, where the filter
	/// is the active control.
	/// </summary>
	private UIHelpers.Filter FilterIndex
	{
		get { return _mFilterIndex; }
		set
		{
			_mFilterIndex = value;
			if (CurrentCardCategory.IsNull)
			{
				UIHelperExtensions.SetText(SorterText, _mFilterIndex.ToString());
			}
		}
	}

	private List<BattleCardData> _startingCardData;
	[HideInInspector]
	public bool EditDeckShowing = false;
	private SetupState _setupState;
	private Mode _currentMode;

	/// <summary>
	/// Categories already opened during FTUE; OnClickOpenCardCategory ignores a second click on the
	/// same one.
	/// </summary>
	private HashSet<ProtoData.ProtoId> _clickedCardCategories = new HashSet<ProtoData.ProtoId>();
	
	public CardCollectionDialog()
	{
	}

	/// <summary>
	/// Creates one pulldown button per UIHelpers.SortFunctions entry by cloning SortItem into its
	/// own parent, then hides the template and the pulldown. The callback runs synchronously at the
	/// end.
	/// </summary>
	public override void Setup(object setupState, Action callback)
	{
		_setupState = setupState as SetupState;

		if (_setupState != null)
		{
			SortIndex = _setupState.SortingMode;
			_currentMode = _setupState.Mode;
		}

		// No repopulate here; the cards are filled in later, from Show.
		SetMode(_currentMode, false);

		foreach (var pair in UIHelpers.SortFunctions)
		{
			var item = UnityEngine.Object.Instantiate<GameObject>(SortItem);
			item.transform.SetParent(SortItem.transform.parent);
			item.transform.localScale = Vector3.one;
			UIHelperExtensions.SetText(item.GetComponent<TextMeshProUGUI>(), RTSData.LocString(pair.Key.ToString()));
			// The key is copied to a local so that each button's lambda keeps its own sort value.
			UIHelpers.Sort index = pair.Key;
			item.GetComponent<BFButton>().onClick.AddListener(
				() =>
				{
					// The first click on any item only opens the pulldown. Only clicks made while
					// it is open apply the choice, repopulate and close it.
					if (_sortShowing)
					{
						SortIndex = index;
						PopulateCurrentTab();
						ToggleSortShowing();
					}
					else
					{
						ToggleSortShowing();
					}
				});
		}
		UIHelperExtensions.SetText(SorterText, RTSData.LocString(FilterIndex.ToString()));
		// The template stays as child 0 of its parent, inactive, which is why SetupCategorySorts
		// starts reusing children at index 1.
		SortItem.SetActive(false);
		SortPulldownCanvasGroup.alpha = 0;


		if (callback != null)
		{
			callback();
		}
	}

	public void ShowInteractionBlocker(bool show)
	{
		UIHelperExtensions.SetGameObjectActive(InteractionBlocker, show);
	}

	/// <summary>
	/// Instantiates the deck editor once and keeps it. Pivot (1,0) anchors it by its bottom-right
	/// corner. OffsetPos moves it left by its width plus 250, so a 600-wide panel gets an offset of
	/// -850. Showing is set true just before Hide, so the panel starts hidden until
	/// ToggleEditDeckShowing shows it.
	/// </summary>
	private void InitialSetupEditDeck()
	{
		if (EditDeck == null)
		{
			EditDeck = UnityEngine.Object.Instantiate<GameObject>(EditDeckPrefab).GetComponent<EditDeck>();
			EditDeckSlider = EditDeck.GetComponent<BFRelativeSlider>();
			EditDeck.gameObject.SetActive(true);
			EditDeck.transform.localScale = Vector3.one;
			EditDeck.transform.SetParent(BattleDeckSliderTransform.transform, false);
			var editDeckTransform = (EditDeck.transform as RectTransform);
			editDeckTransform.pivot = new Vector2(1f, 0f);
			editDeckTransform.anchoredPosition = new Vector2(19f, editDeckTransform.anchoredPosition.y);

			var editDeckSlider = EditDeck.GetComponent<BFRelativeSlider>();
			var editDeckRectTransform = editDeckSlider.GetComponent<RectTransform>();
			editDeckSlider.Showing = true;
			editDeckSlider.OffsetPos = new Vector2(-editDeckRectTransform.rect.width - 250f, 0f);
			editDeckSlider.Hide();
			// Subscribed inside the null check, so RefreshCards is attached once per created
			// editor.
			EditDeck.CardsUpdated += RefreshCards;
		}
	}

	/// <summary>
	/// SetMode runs without a repopulate, so only the existing panel items are rebound by Refresh.
	/// </summary>
	public void ClickCancel()
	{
		if (_selectedCardInstance != null)
		{
			SetMode(Mode.Select, false);
		}
		else
		{
			SetMode(Mode.Collection, false);
		}
		CardScrollPanel.Refresh();
	}

	/// <summary>
	/// Swaps the alpha of the two canvas groups. _sortShowing is flipped last, so the branch reads
	/// the old state.
	/// </summary>
	private void ToggleSortShowing()
	{
		BFAudioManager.PlaySound("ui_button_banner");
		if (_sortShowing)
		{
			SortDropdownSlider.Hide();
			SortPulldownCanvasGroup.alpha = 0f;
			SortCanvasGroup.alpha = 1f;

			// On closing, the label goes back to the filter name, but only in the category view.
			if (CurrentCardCategory.IsNull)
			{
				UIHelperExtensions.SetText(SorterText, RTSData.LocString(FilterIndex.ToString()));
			}
		}
		else
		{
			SortDropdownSlider.Show();
			SortCanvasGroup.alpha = 0f;
			SortPulldownCanvasGroup.alpha = 1f;
		}
		_sortShowing = !_sortShowing;
	}

	/// <summary>
	/// Ignores type and data and only invokes the callback.
	/// </summary>
	public override void SetupFromData(string type, string data, Action callback)
	{
		if (callback != null)
		{
			callback();
		}
	}

	/// <summary>
	/// In the category view PopulateCards then replaces this sort label with the filter name.
	/// </summary>
	private void PopulateCurrentTab()
	{
		UIHelperExtensions.SetText(SorterText, RTSData.LocString(SortIndex.ToString()));
		PopulateCards();
	}

	/// <summary>
	/// Binds an explicit instance list. The scroll panel calls SetupObjectFunction for each child
	/// it shows, passing an index into cards.
	/// </summary>
	private void PopulateCards(List<RTSCardInstanceData> cards)
	{
		if (CardScrollPanel != null)
		{
			CardScrollPanel.SetupObjectFunction = (index, child) =>
			{
				var cardInstance = cards[index];
				var card = child.GetComponent<PlayableCard>();
				var oldCardProto = card.CardProto;
				if (cardInstance != null)
				{
					card.Setup(new PlayableCard.SetupState
					{
						CardInstanceData = cardInstance,
						Callback = ClickCard
					});
				}
				if (card.UpgradeGlowReady)
				{
					card.ShowUpgradeGlow();
				}
				else
				{
					// The glow is stopped only when a recycled child switches to a different
					// proto, so a child rebound to the same proto keeps its glow.
					if (cardInstance.Proto != oldCardProto)
					{
						card.StopUpgradeGlow();
					}
				}
				
				// Selection is matched by reference against _selectedCardInstance.
				card.SetGlowing(cardInstance != null && cardInstance == _selectedCardInstance, card.SelectedGlow, bump: false);
			};

			CardScrollPanel.YSpacing = YSpacingNoStacks;
			CardScrollPanel.SetupObjects(cards);
		}

		// AllContainer is hidden when nothing was created under it.
		if (AllContainer.transform.childCount < 1)
		{
			AllContainer.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Builds the category view: one StackTop entry per proto from the current filter, sorted by
	/// SortIndex through SortFunctionsCategories.
	/// </summary>
	public void PopulateCards()
	{
		// In the instance view the work goes to OnClickOpenCardCategory with the current
		// category's proto.
		if (CurrentCardCategory != ProtoData.ProtoId.Null)
		{
			OnClickOpenCardCategory(CurrentCardCategory.Proto as ProtoData.ProtoCard);
			return;
		}

		AllContainer.gameObject.SetActive(true);
		var cardInstances = UIHelpers.GetFilteredCardProtos(FilterIndex);
		cardInstances.Sort((a, b) => UIHelpers.SortFunctionsCategories[SortIndex](a, b));

		var listOfCard = new List<PlayableCard.SetupState>(cardInstances.Count);
		// A nonzero "ShowHiddenCards" pref lets hidden protos into filteredProtos. listOfCard, and
		// so the panel, still gets an entry for each proto either way.
		var showHiddenCards = PlayerPrefs.GetInt("ShowHiddenCards", 0) != 0;
		filteredProtos.Clear();
		filteredProtos.Capacity = cardInstances.Count;
		for (var index = 0; index < cardInstances.Count; index++)
		{
			if (!cardInstances[index].Hidden || showHiddenCards)
			{
				filteredProtos.Add(cardInstances[index]);
			}

			// CardInstanceData is the first owned instance of the proto and can be null when none
			// is owned.
			var state = new PlayableCard.SetupState()
			{
				CardInstanceData = Anvil.Anvil.BuilderSim.CardManager.GetFirstInstanceofProtoID(cardInstances[index].Id),
				ProtoCard = cardInstances[index],
				Callback = ClickCard,
				Mode = PlayableCard.Mode.StackTop
			};
			listOfCard.Add(state);
		}
		// SetupObjects is given a List<object>, so the entries are cast back in the binding
		// lambda.
		var allObjects = new List<object>(listOfCard.ToArray());
		
		if (CardScrollPanel != null)
		{
			CardScrollPanel.SetupObjectFunction = (index, child) =>
			{
				var proto = allObjects[index] as PlayableCard.SetupState;
				var card = child.GetComponent<PlayableCard>();
				var oldCardProto = card.CardProto;
				if (proto != null)
				{
					// Buy mode is decided at bind time. An entry becomes Buy when no instance of
					// the proto or its promoted versions is owned. Because the same SetupState
					// object is reused on every rebind, Buy sticks once it is set.
					if (proto.Mode == PlayableCard.Mode.Buy || Anvil.Anvil.BuilderSim.CardManager.GetFirstInstanceofProtoIDOrPromotedVersions(proto.ProtoCard.Id) == null)
					{
						proto.Mode = PlayableCard.Mode.Buy;
						card.Plus.SetActive(false);
					}
					else
					{
						proto.Mode = PlayableCard.Mode.StackTop;
					}

					proto.IsNew = Anvil.Anvil.BuilderSim.CardManager.IsCardNewUnseen(proto.ProtoCard.Id, true);

					card.Setup(proto);
					card.SetSelected(false);
					// Glow priority: a ready upgrade glow first, then a permanent glow for cards
					// ready and unseen, then the new-card glow, and otherwise a stop, but only
					// when the child's proto changed.
					if (card.UpgradeGlowReady)
					{
						card.ShowUpgradeGlow();
					}
					else
					{
						if (Anvil.Anvil.BuilderSim.CardManager.IsCardReadyAndUnseen(proto.ProtoCard.Id, true))
						{
							card.PermanentUpgradeGlow();
						}
						else if (proto.IsNew)
						{
							card.NewCardGlow(true);
						}
						else if(proto.ProtoCard != oldCardProto)
						{
							card.StopUpgradeGlow();
						}
					}
				}
			};

			CardScrollPanel.YSpacing = YSpacingNoStacks;
			CardScrollPanel.SetupObjects(allObjects);
		}

		UIHelperExtensions.SetText(SorterText, RTSData.LocString(FilterIndex.ToString()));
		
		if (AllContainer.transform.childCount < 1)
		{
			AllContainer.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Builds the instance view for one proto: each owned instance sorted by SortIndex, plus a
	/// trailing Buy entry when the proto has a FirstBuyCost.
	/// </summary>
	public void OnClickOpenCardCategory(ProtoData.ProtoCard card)
	{
		// During FTUE the category opens only while the darkening layer highlights something, and
		// only once per category.
		if (!Anvil.Anvil.BuilderSim.QuestManager.IsFTUEComplete)
		{
			if (UIManager.Instance.DarkeningLayer.HighlightedObject == null)
			{
				return;
			}
			if (_clickedCardCategories.Contains(card.Id))
			{
				return;
			}
			_clickedCardCategories.Add(card.Id);
		}

		
		List<RTSCardInstanceData> allInstances = new List<RTSCardInstanceData>();
		allInstances = Anvil.Anvil.BuilderSim.CardManager.GetAllInstancesOfProtoID(card.Id);
		AllContainer.gameObject.SetActive(true);

		var godCardIds = new List<ProtoData.ProtoId>();
		var godProtos = RTSData.LoadedData.GetProtoInstances<ProtoGod>();
		for (int i = 0; i < godProtos.Count; i++)
		{
			var godProto = (ProtoGod)godProtos[i];
			if (godProto.SignatureGodBattleCardId.IsNotNull)
			{
				godCardIds.Add(godProto.SignatureGodBattleCardId);
			}
		}

		// Coming from the category view resets the sort to Default. Reopening within the instance
		// view keeps the sort the player chose.
		bool moveToCardInventory = CurrentCardCategory == ProtoData.ProtoId.Null;
		if (moveToCardInventory)
		{
			SortIndex = UIHelpers.Sort.Default;
		}
		CurrentCardCategory = card.Id;

		// Re-run with no repopulate so panel visibility follows the new category; in Collection
		// mode it hides EditDeckButton unless the Favorites filter is set.
		SetMode(_currentMode, false);

		allInstances.Sort((a, b) => (UIHelpers.SortFunctions[SortIndex](a, b)));

		if (moveToCardInventory && EditDeckShowing)
		{
			BFAudioManager.PlaySound("ui_button_card");
		}

		PlayableCard.SetupState selectionInstance = null;
		List<PlayableCard.SetupState> listOfCard = new List<PlayableCard.SetupState>();
			
		for (var i = 0; i < allInstances.Count; i++)
		{
			var state = new PlayableCard.SetupState()
			{	
				ProtoCard = allInstances[i].Proto,
				CardInstanceData = allInstances[i],
				Callback = ClickCard,
			};
			
			listOfCard.Add(state);

			// Matched by CardId, so the selected copy is found even in a freshly fetched list and
			// can be scrolled to below.
			if (_selectedCardInstance != null && allInstances[i].CardId == _selectedCardInstance.CardId)
			{
				selectionInstance = state;
			}
		}

		// The Buy entry always goes last, after every owned instance.
		if (((ProtoData.ProtoCard)CurrentCardCategory.Proto).FirstBuyCost > 0)
		{
			listOfCard.Add(new PlayableCard.SetupState()
			{
				ProtoCard = CurrentCardCategory.Proto as ProtoData.ProtoCard,
				Mode = PlayableCard.Mode.Buy,
				Callback = ClickCard
			});
		}
		
        if (CardScrollPanel != null)
		{
			CardScrollPanel.SetupObjectFunction = (index, child) =>
			{
				var proto = listOfCard[index];
				var card = child.GetComponent<PlayableCard>();

				if (proto != null)
				{
					proto.NameSuffix = index.ToString();
					card.Setup(proto);
					
					if (proto.CardInstanceData != null)
					{
						// Arrows show when the card is below max stars and holds at least the
						// tokens for its current star level. With Stars 2 and GetTokensForLevel(2)
						// = 10, a TokenCount of 12 shows arrows and 8 does not.
						bool needStars = (!proto.CardInstanceData.IsMaxStars() && !(proto.CardInstanceData.TokenCount < proto.CardInstanceData.Proto.GetTokensForLevel(proto.CardInstanceData.Stars)));
						if (needStars)
						{
							card.PlayUpgradeArrows();
						}

						card.SetGlowing(proto.CardInstanceData == _selectedCardInstance, card.SelectedGlow, bump: false);

						// The sell value label appears only on the currently selected instance.
						if (proto.CardInstanceData != null && proto.CardInstanceData == _selectedCardInstance)
						{
							UIHelperExtensions.SetText(card.SellText, proto.CardInstanceData.SellValue.ToString());
							card.SellText.gameObject.SetActive(true);
						}
					}
				}
			};
			CardScrollPanel.YSpacing = YSpacingNoStacks;
			CardScrollPanel.SetupObjects(listOfCard);

			if (selectionInstance != null)
			{
				CardScrollPanel.ScrollToItem(selectionInstance);
			}
		}
		
		if (AllContainer.transform.childCount < 1)
		{
			AllContainer.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// While the deck editor is open, exit just closes the editor, unless the dialog was opened
	/// straight into EditDeck mode; then it leaves the dialog.
	/// </summary>
	public override void OnExitButtonClicked()
	{
		if(EditDeckShowing)
		{
			if (_setupState == null || _setupState.Mode != Mode.EditDeck)
			{
				ToggleEditDeckShowing();
				return;
			}
		}
		BFAudioManager.PlaySound("ui_button_close");
		Exit();
	}

	/// <summary>
	/// An EditDeck.Close that returns false cancels the exit. Outside the editor, after FTUE, a
	/// mode other than Collection or Select returns to Collection instead of closing.
	/// </summary>
	public void Exit()
	{
		if (EditDeckShowing)
		{
			if (EditDeck != null)
			{
				if (!EditDeck.Close())
				{
					return;
				}
			}
		}
		else if (_currentMode != Mode.Collection && _currentMode != Mode.Select && Anvil.Anvil.BuilderSim.QuestManager.IsFTUEComplete)
		{
			SetMode(Mode.Collection);
			return;
		}

		Anvil.Anvil.UxManager.ProcessBuilderCommand(new UpdateCardPipsCommand(true));
		UIManager.Instance.PopDialog(this);
		Anvil.Anvil.ActiveUX.TerrainVisual.CameraGroundTransform.SetActive(true);
		// The overlay is restored only if no other collection or world map dialog is still on the
		// stack.
		if (!UIManager.Instance.IsDialogOnStack<CardCollectionDialog>() && !UIManager.Instance.IsDialogOnStack<WorldMapDialog>())
		{
			Anvil.Anvil.ActiveUX.OverlayDialog.gameObject.SetActive(true);
		}
		// _startingCardData is set only when Show opens in EditDeck mode, so the deck-edit stat is
		// logged only for those sessions.
		if (_startingCardData != null)
		{
			StatsTracking.LogBFEEditDeck(_startingCardData, Anvil.Anvil.BuilderSim.Army.BattleAbilities,
				Anvil.Anvil.BuilderSim.GetCurrentGod());
		}
	}

	public override void Show()
	{
		Anvil.Anvil.ActiveUX.OverlayDialog.gameObject.SetActive(false);
		// Read before base.Show runs, so the one-time setup below happens only on the first show.
		var hasBeenShown = ShownBefore;
		base.Show();
		Anvil.Anvil.ActiveUX.TerrainVisual.CameraGroundTransform.SetActive(false);
		if (!hasBeenShown)
		{
			SetupCategorySorts();
			var sortSliderRectTransform = SortSlider.GetComponent<RectTransform>();
			_sortShowing = false;
			SortDropdownSlider.Showing = false;
			// Offsets the pulldown by its height less 170; a 500-high sort panel gives (0, -330).
			SortDropdownSlider.OffsetPos = new Vector2(0f, -sortSliderRectTransform.rect.height + 170f);
			SortSlider.ShowPos = sortSliderRectTransform.anchoredPosition;

			if (!Anvil.Anvil.BuilderSim.QuestManager.IsFTUEComplete)
			{
				if (SortSliderScrollRect != null)
				{
					SortSliderScrollRect.vertical = false;
				}
			}

			// With a SetupState, only EditDeck mode populates here; without one, the current tab
			// is populated. The population is delayed one frame with LeanTween.
			if (_setupState != null)
			{
				if(_currentMode == Mode.EditDeck)
				{
					// Copy of the deck before editing, passed to the stats call in Exit.
					_startingCardData = new List<BattleCardData>(Anvil.Anvil.BuilderSim.Army.BattleAbilities);
					ToggleEditDeckShowing();
					LeanTween.delayedCall(Time.deltaTime, PopulateCurrentTab);
				}
			}
			else
			{
				LeanTween.delayedCall(Time.deltaTime, PopulateCurrentTab);
			}

			var battleDeckPanel = BattleDeckPanel.transform.parent.GetComponent<ScrollRect>();
			// Fires the battle deck ScrollRect's listeners once with (1,1) without the player
			// scrolling.
			battleDeckPanel.onValueChanged.Invoke(Vector2.one);
		}

		UpdateCardCapLabel();
		RTSBaseModeUX.UseRoomAmbientSounds = true;
	}

	/// <summary>
	/// Undoes the ambient-sound switch that Show turns on.
	/// </summary>
	public override void Cleanup()
	{
		base.Cleanup();
		RTSBaseModeUX.UseRoomAmbientSounds = false;
	}

	/// <summary>
	/// Hides the interaction blocker and the load screen, sets up the editor again if it is open,
	/// and rebinds the visible cards.
	/// </summary>
	public override void OnFocused()
	{
		base.OnFocused();
		Anvil.Anvil.ActiveUX.OverlayDialog.gameObject.SetActive(false);
		ShowInteractionBlocker(false);
		UIManager.Instance.PopLoadScreen();
		if(EditDeckShowing)
		{
			EditDeck.Setup();
		}
		CardScrollPanel.Refresh();
	}

	/// <summary>
	/// Handler for EditDeck.CardsUpdated: true rebuilds the lists, false only rebinds the existing
	/// children.
	/// </summary>
	private void RefreshCards(bool populate)
	{
		if(populate)
		{
			PopulateCards();
		}
		else
		{
			CardScrollPanel.Refresh();
		}
	}

	/// <summary>
	/// A null card clears the selection; ToggleEditDeckShowing uses this. Otherwise the click opens
	/// a category, goes to the deck editor, or opens the inspector, checked in that order.
	/// </summary>
	public void ClickCard(PlayableCard card)
	{
		if (card == null)
		{
			_selectedCard = null;
			_selectedCardInstance = null;
			return;
		}

		if (!Anvil.Anvil.BuilderSim.QuestManager.IsFTUEComplete)
		{
			// ignore click if it's not forced
			if (UIManager.Instance.DarkeningLayer.gameObject.activeInHierarchy && UIManager.Instance.DarkeningLayer.HighlightedObject == null)
			{
				return;
			}
		}

		var instance = card.CardData;

		if (instance == null && card.CardProto != null && card.SharedCard.IsNull &&
		    card.CurrentMode == PlayableCard.Mode.StackTop)
		{
			BFAudioManager.PlaySound("ui_button_card");
			SortIndex = UIHelpers.Sort.Default;
			// The category opened is the proto's base card when BaseCardId is set, so a promoted
			// card lists under its base.
			OnClickOpenCardCategory(card.CardProto.BaseCardId.IsNull
				? card.CardProto
				: card.CardProto.BaseCardId.Proto as ProtoData.ProtoCard);
		}
		else if (EditDeckShowing && EditDeck != null)
		{
			EditDeck.OnClickCard(card);
		}
		else
		{
			BFAudioManager.PlaySound("ui_slide_in");
			BFAudioManager.PlaySound("ui_button_card");
			SelectCard(instance, playableCard: card);
			_selectedCard = card;
			if (_selectedCardInstance != null && _selectedCard != null && !_selectedCardInstance.IsTemple)
			{
				_selectedCard.transform.SetAsLastSibling();
			}
		}

		// Clears the notification on the first owned copy of the clicked proto, whichever branch
		// ran.
		var cardData = Anvil.Anvil.BuilderSim.CardManager.GetFirstInstanceofProtoID(card.CardProto.Id);
		if (cardData != null)
		{
			cardData.ActiveNotification = false;
		}

	}

	/// <summary>
	/// CardProto and CardReference come from the instance when there is one, otherwise from the
	/// clicked card with StarsFrom 0.
	/// </summary>
	public void SelectCard(RTSCardInstanceData cardInstanceData, bool stayOpen = false, PlayableCard playableCard = null)
	{
		if (inspectorIsOpen)
		{
			return;
		}

		_selectedCardInstance = cardInstanceData;
		_selectedCard = playableCard;

		UIManager.Instance.PushDialog<InspectCardDialog>(
			new InspectCardDialog.SetupState
			{
				CardInstance = _selectedCardInstance,
				CardProto = _selectedCardInstance != null ? _selectedCardInstance.Proto : _selectedCard.CardProto,
				CardReference = _selectedCardInstance != null ? _selectedCardInstance.CardReference : new RuntimeCardReference(_selectedCard.CardProto),
				StarsFrom = _selectedCardInstance != null ? _selectedCardInstance.Stars : 0,
				Upgrading = true,
				IsNew = _selectedCard == null || _selectedCard.NewCardText == null ? false : _selectedCard.NewCardText.activeInHierarchy,
				FilteredCards = filteredProtos,
				CloseCallback = () =>
				{
					inspectorIsOpen = false;
				}
			});

		if (playableCard != null)
		{
			playableCard.StopGlow();
		}

		if (cardInstanceData != null)
		{
		    cardInstanceData.ActiveNotification = false;
		    // Removes the card's id from the ready-to-upgrade and new-unseen lists returned by
		    // CardManager.
		    var readyToUpgradeCards = Anvil.Anvil.BuilderSim.CardManager.GetCardsReadyAndUnseen();
		    readyToUpgradeCards.Remove(cardInstanceData.CardId);
		    var newUnseenCards = Anvil.Anvil.BuilderSim.CardManager.GetCardsNewUnseen();
		    newUnseenCards.Remove(cardInstanceData.CardId);
		}
	}

	/// <summary>
	/// Builds six filter buttons from Filter values 0 through 5, reusing children 1 onward of
	/// SortItem's parent before cloning more. With the template plus nine buttons from Setup,
	/// children 1 to 6 are reused and 7 to 9 deactivated. RemoveAllListeners drops the sort
	/// handlers Setup attached.
	/// </summary>
	public void SetupCategorySorts()
	{
		var childCount = 0;
		for (int i = 0; i < 6; i++)
		{
			var filter = (UIHelpers.Filter) i;
			GameObject item = null;
			if (SortItem.transform.parent.childCount > childCount + 1)
			{
				item = SortItem.transform.parent.GetChild(++childCount).gameObject;
			}
			else
			{
				item = UnityEngine.Object.Instantiate<GameObject>(SortItem);
				childCount++;
			}
			item.SetActive(true);
			item.transform.SetParent(SortItem.transform.parent);
			item.transform.localScale = Vector3.one;
			UIHelperExtensions.SetText(item.GetComponent<TextMeshProUGUI>(), RTSData.LocString(filter.ToString()));
			item.GetComponent<BFButton>().onClick.RemoveAllListeners();
			item.GetComponent<BFButton>().onClick.AddListener(
				() =>
				{
					if (_sortShowing)
					{
						FilterIndex = filter;
						PopulateCurrentTab();
						ToggleSortShowing();
					}
					else
					{
						ToggleSortShowing();
					}
				});
		}
		// Moves the index past the last used child so that only leftover children are deactivated.
		childCount++;

		for (; childCount < SortItem.transform.parent.childCount; childCount++)
		{
			SortItem.transform.parent.GetChild(childCount).gameObject.SetActive(false);
		}
		
		// The layout is rebuilt first so the rect height reflects the new item count before
		// OffsetPos is computed from it.
		LayoutRebuilder.ForceRebuildLayoutImmediate(SortSlider.GetComponent<RectTransform>());
		SortDropdownSlider.OffsetPos = new Vector2(0f, -SortSlider.GetComponent<RectTransform>().rect.height + 170f);
	}

	/// <summary>
	/// Same reuse scheme as SetupCategorySorts, but with one button per SortFunctions entry that
	/// sets SortIndex.
	/// </summary>
	public void SetupInstancesSort()
	{
		var childCount = 0;

		foreach (var pair in UIHelpers.SortFunctions)
		{
			GameObject item = null;
			if (SortItem.transform.parent.childCount > childCount + 1)
			{
				item = SortItem.transform.parent.GetChild(++childCount).gameObject;
			}
			else
			{
				item = UnityEngine.Object.Instantiate<GameObject>(SortItem);
				childCount++;
			}
			item.gameObject.SetActive(true);
			item.transform.SetParent(SortItem.transform.parent);
			UIHelperExtensions.SetText(item.GetComponent<TextMeshProUGUI>(), RTSData.LocString(pair.Key.ToString()));
			UIHelpers.Sort index = pair.Key;
			item.GetComponent<BFButton>().onClick.RemoveAllListeners();
			item.GetComponent<BFButton>().onClick.AddListener(
				() =>
				{
					if (_sortShowing)
					{
						SortIndex = index;
						PopulateCurrentTab();
						ToggleSortShowing();
					}
					else
					{
						ToggleSortShowing();
					}
				});
		}
		childCount++;

		for (; childCount < SortItem.transform.parent.childCount; childCount++)
		{
			SortItem.transform.parent.GetChild(childCount).gameObject.SetActive(false);
		}

		LayoutRebuilder.ForceRebuildLayoutImmediate(SortSlider.GetComponent<RectTransform>());
		SortDropdownSlider.OffsetPos = new Vector2(0f, -SortSlider.GetComponent<RectTransform>().rect.height + 170f);
	}

	/// <summary>
	/// Closes the pulldown first. Closing the editor can be vetoed by EditDeck.Close. Opening
	/// clears the selection, sets the Battle filter and narrows the scroll panel to the safe area's
	/// width minus the editor's, plus 30: 1920 and 700 give 1250.
	/// </summary>
	private void ToggleEditDeckShowing()
	{
		if (_sortShowing)
		{
			ToggleSortShowing();
		}
		var transformOnDialog = TopLevelSafeArea;
		var scrollPanel = CardScrollPanel.GetComponent<RectTransform>();
		if (EditDeckShowing)
		{
			if (EditDeck != null)
			{
				if (!EditDeck.Close())
				{
					return;
				}
			}
			BFAudioManager.PlaySound("ui_button_close");
			BFAudioManager.PlaySound("ui_slide_out");
			CollectionTitleCanvasGroup.Show();
			EditDeckSlider.Hide();
			SortSlider.gameObject.SetActive(true);
			EditDeckButton.SetActive(true);

			FilterIndex = UIHelpers.Filter.All;
				
			scrollPanel.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, transformOnDialog.rect.width);
			SetMode(Mode.Collection);
		}
		else
		{
			if (_selectedCard != null && _selectedCardInstance != null)
			{
				ClickCard(null);
			}

			FilterIndex = UIHelpers.Filter.Battle;
			BFAudioManager.PlaySound("ui_button_default");
			BFAudioManager.PlaySound("ui_slide_in");

			InitialSetupEditDeck();
			CollectionTitleCanvasGroup.Hide();
			SortSlider.gameObject.SetActive(false);
			EditDeckButton.SetActive(false);
			var editDeckRect = EditDeckSlider.GetComponent<RectTransform>();
			scrollPanel.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0,
				transformOnDialog.rect.width - editDeckRect.rect.width + 30);
			EditDeckSlider.Show();
			EditDeck.Setup();
			SetMode(Mode.EditDeck);
			CardCapLabel.gameObject.SetActive(false);
		}
		// Flipped after SetMode, so the repopulate inside SetMode sees the old flag; PopulateCards
		// runs again afterward with the new one.
		EditDeckShowing = !EditDeckShowing;
		PopulateCards();
	}

	/// <summary>
	/// Opened with a SetupState, a save closes the dialog. Otherwise it restores the collection
	/// layout and flips EditDeckShowing without calling SetMode.
	/// </summary>
	public void OnSuccessfulDeckSave()
	{
		var transformOnDialog = TopLevelSafeArea.GetComponent<RectTransform>();
		var scrollPanel = CardScrollPanel.GetComponent<RectTransform>();

		if(_setupState != null)
		{
			UIManager.Instance.PopDialog(this);
			if(!UIManager.Instance.IsDialogOnStack<CardCollectionDialog>() && !UIManager.Instance.IsDialogOnStack<WorldMapDialog>())
			{
				Anvil.Anvil.ActiveUX.OverlayDialog.gameObject.SetActive(true);
			}
		}
		else
		{
			CollectionTitleCanvasGroup.Show();
			EditDeckSlider.Hide();
			SortSlider.Show(() =>
			{
				SortDropdownSlider.ResetShowAndHide();
			});
			scrollPanel.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, transformOnDialog.rect.width);
			EditDeckShowing = !EditDeckShowing;
			PopulateCards();
		}
	}
	
	/// <summary>
	/// Red at or over the cap, yellow at 90% or more, white below. With a cap of 200: 200 is red,
	/// 180 is yellow, 179 is white. A cap of 0 always hits red first, so the division never runs
	/// with a zero divisor.
	/// </summary>
	private void UpdateCardCapLabel()
	{
		var max = Anvil.Anvil.BuilderSim.CardManager.InventoryCap;
		var current = Anvil.Anvil.BuilderSim.CardManager.CardInventory.Count;
		var orgionalColor = CardCapLabel.color;
		UIHelperExtensions.SetText(CardCapLabel, RTSData.LocStringFormat("Found {0}/{1}", current, max));
		if (current >= max)
		{
			CardCapLabel.SetColor(Color.red);
		}
		else if (FixedPointNumber.Create(current) / FixedPointNumber.Create(max) >= FixedPointNumber.Create(0.9))
		{
			CardCapLabel.SetColor(Color.yellow);
		}
		else
		{
			CardCapLabel.SetColor(Color.white);
		}
		
		// Tooltips change only when this call changed the label's color.
		if (CardCapLabel.color != orgionalColor)
		{
			if (CardCapLabel.color == Color.red)
			{
				CardCapLabel.AddTooltip("Collection Over Cap", "Your collection is too large. Fuse and/or sell cards to reduce your collection size.");
			}
			else if (CardCapLabel.color == Color.yellow)
			{
				CardCapLabel.AddTooltip("Collection Near Cap", "Your collection is approaching the limit.");
			}
			else
			{
				CardCapLabel.DisableTooltip();
			}
		}
	}

	/// <summary>
	/// Toggles panels for the mode, then stores it, optionally repopulates, and refreshes the cap
	/// label. EditDeck clears CurrentCardCategory, so the editor always shows the category view.
	/// </summary>
	private void SetMode(Mode mode, bool refreshPanel = true)
	{
		switch(mode)
		{
		case Mode.Collection:
			CardCapLabel.gameObject.SetActive(false);
			ResourcesPanel.SetGameObjectActive(true);
			// _currentMode here is still the previous mode, since it is assigned after the switch.
			if (CurrentCardCategory.IsNotNull && _currentMode != Mode.EditDeck &&
			    FilterIndex != UIHelpers.Filter.Favorites)
			{
				EditDeckButton.SetActive(false);
				CardCapLabel.gameObject.SetActive(false);
			}
			else
			{
				EditDeckButton.SetActive(true);
				ResourcesPanel.SetActive(true);
				CardCapLabel.gameObject.SetActive(false);
			}
			break;
		case Mode.EditDeck:
			CurrentCardCategory = ProtoData.ProtoId.Null;
			CardCapLabel.gameObject.SetActive(false);
			SortDropdownSlider.Hide();
			ResourcesPanel.SetGameObjectActive(false);
			break;
		case Mode.Select:
			CardCapLabel.gameObject.SetActive(false);
			if (CurrentCardCategory.IsNotNull || _mFilterIndex == UIHelpers.Filter.Favorites)
			{
				EditDeckButton.SetActive(false);
				AetherSlider.SetActive(false);
				if (CurrentCardCategory.IsNotNull && ((ProtoData.ProtoCard)CurrentCardCategory.Proto).IsBuildingCard ||
				    _selectedCardInstance != null && _selectedCardInstance.Proto.IsBuildingCard)
				{
					WoodSlider.SetActive(true);
					GoldSlider.SetActive(true);
				}
				else
				{
					WoodSlider.SetActive(true);
					GoldSlider.SetActive(true);
				}
				ResourcesPanel.SetActive(true);
			}
			else
			{
				EditDeckButton.SetActive(true);
				ResourcesPanel.SetActive(true);
				CardCapLabel.gameObject.SetActive(false);
			}
			break;
		}
		_currentMode = mode;

		if (refreshPanel)
		{
			PopulateCards();
		}
		UpdateCardCapLabel();
		// The layout is rebuilt only when the panel is active, after its children were toggled
		// above.
		if (ResourcesPanel.activeInHierarchy)
		{
			LayoutRebuilder.ForceRebuildLayoutImmediate(ResourcesPanel.transform as RectTransform);
		}
	}
}
