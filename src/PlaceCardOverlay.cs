/*
 * Runs the build-mode card drawer, where the player picks building cards to place, edits interior
 * walls and clears expansions. Setup builds the card list through SetupBuildingCards, which
 * filters and sorts the builder sim's card instances and binds them into CardScrollPanel through a
 * per-item delegate. Filter clicks, placements, sim events and focus changes later rebuild or
 * refresh that list. Selection is held as a PlayableCard plus its card data, and limit checks
 * (individual, category, god, building mana) decide whether a card can be selected or is drawn
 * grayscale. Wall editing, expansion clearing and the mana overlay switch each other off, and exit
 * or cleanup tears down build-mode state once, guarded by _exiting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.UX.RTS;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlaceCardOverlay : DialogBaseWithListener
{
    public TextMeshProUGUI CardTitle;
    public TextMeshProUGUI CardDescription;
    public CostText WallGoldCost;
    public CostText WallWoodCost;
    public BFButton PurchaseWallButton;
    public TextMeshProUGUI SubWallCountText;
    public RTSBuilderObjectUX SelectedBuilding;
    public List<GameObject> ObjectsToDisableWhenClosing;
    public List<GameObject> ObjectsToDisableWhenSwapping;

    /// <summary>
    /// Range indicators that OnClickCard switched on for buildings matching an elemental card;
    /// ClearElementalBuffRanges switches them off and empties the list.
    /// </summary>
    private List<GameObject> mElementalBuffRangeShowing = new List<GameObject>();
    
    /// <summary>
    /// Set when teardown starts, so OnExitButtonClicked and Cleanup do the teardown only once, and
    /// CancelExpansion does nothing while the dialog is closing.
    /// </summary>
    private bool _exiting;

    public BFSlider ResourcesPanel;
    public bool ShowRanges;
    public BFSlider ClearButton;
    public GameObject ClearWallButton;
    public Slider WallSlider;
    public CostText GoldCostExpansion;
    public CostText WoodCostExpansion;
    public BFSlider SideSlider;
    public RectTransform CardsPanel;
    public BFFader MainPanel;
    public BFSlider CardDrawer;
    public BFSlider FilterSlider;
    public BFScrollPanel CardScrollPanel;
    public BFScrollPanel CategoryScrollPanel;
    public TextMeshProUGUI CategoryText;
    public TextMeshProUGUI PlacedText;
    public TextMeshProUGUI LimitText;
    public ProtoBuildLimits mCurrentLimit;
    public BFButton InfoButton;
    public BFButton ClearAllButton;
    public BFButton ManaButton;
    public BFButton UndoButton;
    public BFButton WallButton;
    public Image InfrastructureButton;
    public Image AllButton;
    public Image DefenseButton;
    public Image FavoritesButton;
    public Image InUseButton;
    public Image AvailableButton;
    public ResourceWidgetAnvil BuildingMana;
    public GameObject BuildingManaBar;
    
    /// <summary>
    /// Backing list for CardScrollPanel; the setup delegate indexes into it, so it must match the
    /// list last passed to SetupObjects.
    /// </summary>
    private List<RTSCardInstanceData> _cards;
    private RTSBuildModeUX _buildMode;
    /// <summary>
    /// Reset in Show and set by UXBuilderCommandListener; on exit or cleanup it decides whether an
    /// UpdatePVPStateCommand is sent.
    /// </summary>
    private bool _anyChangeMade;
    
    private PlayableCard _selectedCard;
    public PlayableCard SelectedCard
    {
        get
        {
            return _selectedCard;
        }
        // Each assignment also updates the building-mana ghost: a card with mana cost 3 shows a
        // ghost of -3, and null ends the ghost.
        private set
        {
            _selectedCard = value;

            if (_selectedCard != null)
            {
                BuildingMana.GhostBuildingManaValue(-1f * SelectedCard.CardData.GetManaCost(Anvil.BuilderSim.GetCurrentGod()));
            }
            else
            {
                BuildingMana.EndGhost(false, false);
            }
        }
    }
    
    /// <summary>
    /// Kept apart from SelectedCard because the setup delegate compares each bound card's data
    /// against it, which lets a rebuilt list pick up the same selection again.
    /// </summary>
    public RTSCardInstanceData SelectedCardData;

    /// <summary>
    /// Active card filter; SetupBuildingCards reads it, and SetFilterButtonColor compares its
    /// string form with the button names set in Setup.
    /// </summary>
    private UIHelpers.BuildingFilter filter;
    private bool filterShowing = false;

    /// <summary>
    /// The callback runs before any setup. The order after that matters: the scroll handler and
    /// _buildMode are set before the card list is built, and the filter button names are set before
    /// SetFilterButtonColor can match them.
    /// </summary>
    public override void Setup(object setupData, Action callback = null)
    {
        if (callback != null)
        {
            callback();
        }

        SetSimulation(Anvil.BuilderSim);

        // Scrolling the card list drops the selection, and leaves wall editing if the selected
        // card was a wall.
        CardScrollPanel.ActionToPerformOnUpdateScroll = delegate ()
        {
            if (SelectedCard != null)
            {
                if (SelectedCard.CardData.GetAssociatedProtoBuilding().IsWall && _buildMode.EditWalls)
                {
                    HideWallInfo();
                }

                SelectedCard.HighlightButton(false);
                SelectedCard = null;
                CardTitle.SetText(string.Empty);
                CardDescription.SetText(string.Empty);
            }
        };
        _buildMode = Anvil.ActiveUX as RTSBuildModeUX;
        if (_buildMode != null)
        {
            _buildMode.EditWalls = false;
        }
        UpdateWallCountText();

        InfoButton.SetAvailable(false);

        // Sizes the card panel to whatever the side slider leaves free, plus 5: a 1000-wide parent
        // and a 300-wide slider give 705.
        float parentWidth = transform.AsRectTransform().rect.width;
        float width = SideSlider.transform.AsRectTransform().rect.width;

        float widthToShow = parentWidth - width + 5;

        CardsPanel.sizeDelta = new Vector2(widthToShow, CardsPanel.rect.height);

        // Before the tutorial is complete the list starts under the "tower_limit" limit;
        // afterwards no limit is passed and the list comes from the current filter.
        if (!_buildMode.mBuilderSim.QuestManager.IsFTUEComplete)
        {
            ProtoBuildLimits limit = RTSData.LoadedData.GetProtoObject<ProtoBuildLimits>("tower_limit");
            SetupBuildingCards(limit, null);
        }
        else
        {
            SetupBuildingCards(null, UIHelpers.GetFilteredBuildingCardInstances(filter));
        }

        // Naming each filter image after its enum value lets SetFilterButtonColor find the active
        // button by comparing names.
        InfrastructureButton.name = UIHelpers.BuildingFilter.Infrastructure.ToString();
        AllButton.name = UIHelpers.BuildingFilter.All.ToString();
        DefenseButton.name = UIHelpers.BuildingFilter.Defense.ToString();
        FavoritesButton.name = UIHelpers.BuildingFilter.Favorites.ToString();
        InUseButton.name = UIHelpers.BuildingFilter.InUse.ToString();
        AvailableButton.name = UIHelpers.BuildingFilter.Available.ToString();

        UpdateInnerWallsButton();

        // Horizontal scrolling of the card list stays off until the tutorial is complete.
        if (!Anvil.BuilderSim.QuestManager.IsFTUEComplete)
        {
            CardScrollPanel.Horizontal = false;
        }
    }
    
    /// <summary>
    /// Tooltip figures come from the builder sim: mana placed, mana the current temple level allows
    /// in the builder, and the temple level.
    /// </summary>
    private void UpdateManaBarToolTip()
    {
        int manaInTemple = Anvil.BuilderSim.GetProtoTempleLevel().ManaAvailableInBuilder.ToInt();
        int manaPlaced = Anvil.BuilderSim.GetBuildingManaUsed();
        int templeLevel = Anvil.BuilderSim.GetTempleLevel();

        BuildingManaBar.AddTooltip("Building Mana", string.Format("{0} of {1} mana used. You’re at Temple Level {2}, upgrade your temple level for more mana to place buildings!", manaPlaced, manaInTemple, templeLevel));
    }
    
    /// <summary>
    /// A processed attack record rebuilds the card list with default arguments, which keeps
    /// mCurrentLimit and, once shown and unless the filter is Available, only refreshes the
    /// existing cards.
    /// </summary>
    protected override void HandleSimEvent(RTSSimEvent simEvent)
    {
        switch (simEvent.Type)
        {
            case (int)RTSBuilderEvents.BuilderEvents.AttackRecordProcessed:
                SetupBuildingCards();
                break;
        }
    }

    /// <summary>
    /// Shows remaining interior walls against those purchased, and sets the two cost texts to the
    /// price of the next wall.
    /// </summary>
    public void UpdateWallCountText()
    {
        RTSBuilderSim sim = Anvil.BuilderSim;
        if (sim == null)
        {
            return;
        }
        int usedInteriorWalls = sim.NumUsedInteriorWalls;

        // With 4 purchased and 1 used the text reads "3/4" and the slider sits at 0.75.
        SubWallCountText.SetText((sim.NumInteriorWallsPurchased - usedInteriorWalls) + "/" + sim.NumInteriorWallsPurchased);
        WallSlider.value = (float)(sim.NumInteriorWallsPurchased - usedInteriorWalls) / (float)sim.NumInteriorWallsPurchased;

        int numInteriorWallsPurchased = sim.NumInteriorWallsPurchased;
        // The cost tables are indexed by the number already purchased, so index n holds the cost
        // of wall n+1.
        WallGoldCost.Setup(RTSResource.gold, RTSData.ProtoGlobals.InteriorWallGoldCost[numInteriorWallsPurchased], new CostText.Options()
        {
            IsWallCost = true
        });
        WallWoodCost.Setup(RTSResource.wood, RTSData.ProtoGlobals.InteriorWallWoodCost[numInteriorWallsPurchased], new CostText.Options()
        {
            IsWallCost = true
        });
    }

    /// <summary>
    /// Hides the three main panels without closing the dialog; Open shows them again.
    /// </summary>
    public void CloseOnClickBuilding()
    {
        MainPanel.Hide();
        SideSlider.Hide();
        CardDrawer.Hide();
    }

    /// <summary>
    /// Open shows the panels only while this overlay is the top dialog, so it cannot bring them up
    /// over another dialog.
    /// </summary>
    public void Open()
    {
        if (!UIManager.Instance.IsDialogOnTop<PlaceCardOverlay>())
        {
            return;
        }

        MainPanel.Show();
        SideSlider.Show();
        CardDrawer.Show();
    }

    /// <summary>
    /// Builds one rich-text line for each limit listed for the town, each prefixed by a category
    /// sprite, and colours a line red once its count reaches the cap.
    /// </summary>
    private void RefreshCategoryText()
    {
        string text = string.Empty;
        for (int i = 0; i < RTSData.ProtoGlobals.LimitsToShowOnTown.Count; i++)
        {
            ProtoBuildLimits limit = RTSData.ProtoGlobals.LimitsToShowOnTown[i].Proto as ProtoBuildLimits;
            int num = Anvil.BuilderSim.GetNumBuildingsOfLimitCategory(limit.Id);
            RTSBuilderObject headquarters = Anvil.BuilderSim.GetHeadquarters();
            // Without a headquarters no cap can be read, so that limit's line is left out.
            if (headquarters == null)
            {
                continue;
            }
            // This cap comes from the headquarters' star count, while the selection and grayscale
            // checks use the temple level.
            int maxNum = limit.BuildingLimitForLevel(headquarters.RuntimeCardReference.Stars);

            if (limit.Name.Contains("infrastructure"))
            {
                text += "<sprite name=infrastructure>";
            }
            else if (limit.Name.Contains("defensive"))
            {
                text += "<sprite name=defense>";
            }

            // Example: 5 placed under a cap of 5 marks the line as maxed, and "5 of 5" is wrapped
            // in the red button colour.
            bool alreadyMaxed = num >= maxNum;
            if (alreadyMaxed)
            {
                text += string.Format("<color=#{0}>", ColorUtility.ToHtmlStringRGBA(UIManager.Instance.RedButton));
            }

            text += RTSData.LocStringFormat("{0}: {1} of {2}<br>", limit.FriendlyName, num, maxNum).ToString();

            if (alreadyMaxed)
            {
                text += "</color>";
            }
        }

        LimitText.SetText(text);
    }

    /// <summary>
    /// Paints every filter button blue, then paints orange the one whose name matches the active
    /// filter.
    /// </summary>
    public void SetFilterButtonColor()
    {
        InfrastructureButton.SetColor(UIManager.Instance.BlueButton);
        AllButton.SetColor(UIManager.Instance.BlueButton);
        DefenseButton.SetColor(UIManager.Instance.BlueButton);
        FavoritesButton.SetColor(UIManager.Instance.BlueButton);
        InUseButton.SetColor(UIManager.Instance.BlueButton);
        AvailableButton.SetColor(UIManager.Instance.BlueButton);

        if (InfrastructureButton.name == filter.ToString())
        {
            InfrastructureButton.SetColor(UIManager.Instance.OrangeButton);
        }
        if (AllButton.name == filter.ToString())
        {
            AllButton.SetColor(UIManager.Instance.OrangeButton);
        }
        if (DefenseButton.name == filter.ToString())
        {
            DefenseButton.SetColor(UIManager.Instance.OrangeButton);
        }
        if (FavoritesButton.name == filter.ToString())
        {
            FavoritesButton.SetColor(UIManager.Instance.OrangeButton);
        }
        if (InUseButton.name == filter.ToString())
        {
            InUseButton.SetColor(UIManager.Instance.OrangeButton);
        }
        if (AvailableButton.name == filter.ToString())
        {
            AvailableButton.SetColor(UIManager.Instance.OrangeButton);
        }
    }

    /// <summary>
    /// The list is rebuilt only when the filter actually changes, but the filter panel closes
    /// either way.
    /// </summary>
    public void ClickFilterOption(UIHelpers.BuildingFilter newFilter)
    {
        if (filter != newFilter)
        {
            filter = newFilter;
            SetupBuildingCards(refresh: true);
        }

        FilterSlider.Hide();
        filterShowing = false;
    }

    public void OnClickAll()
    {
        ClickFilterOption(UIHelpers.BuildingFilter.All);
    }

    public void OnClickFavorites()
    {
        ClickFilterOption(UIHelpers.BuildingFilter.Favorites);
    }

    public void OnClickInfrastructure()
    {
        ClickFilterOption(UIHelpers.BuildingFilter.Infrastructure);
    }

    public void OnClickDefense()
    {
        ClickFilterOption(UIHelpers.BuildingFilter.Defense);
    }

    public void OnClickInUse()
    {
        ClickFilterOption(UIHelpers.BuildingFilter.InUse);
    }

    public void OnClickAvailable()
    {
        ClickFilterOption(UIHelpers.BuildingFilter.Available);
    }

    /// <summary>
    /// Builds or refreshes the card list. A null limit falls back to mCurrentLimit, and a null
    /// cardsList is fetched for the current filter. The selection is reset and then restored from
    /// SelectedCardData where the data still matches a bound card.
    /// </summary>
    public void SetupBuildingCards(ProtoBuildLimits limit = null, List<RTSCardInstanceData> cardsList = null, bool refresh = false)
    {
        if (limit == null)
        {
            limit = mCurrentLimit;
        }

        // After the first show, a call without refresh only redraws the existing cards, except
        // under the Available filter, whose contents change as buildings are placed.
        if (ShownBefore && !refresh && filter != UIHelpers.BuildingFilter.Available)
        {
            RefreshCards();
            return;
        }

        RTSBuilderSim sim = Anvil.BuilderSim;
        _cards = cardsList ?? UIHelpers.GetFilteredBuildingCardInstances(filter);

        // Sorted with the default building sort before filtering, so removals leave the order
        // unchanged.
        _cards.Sort(delegate (RTSCardInstanceData a, RTSCardInstanceData b) {
            return UIHelpers.SortFunctionsBuildings[UIHelpers.Sort.Default](a, b);
        });

        // Walks backwards so RemoveAt does not shift cards that have not been checked yet.
        for (int i = _cards.Count - 1; i >= 0; --i)
        {
            // During the tutorial, cards whose buttons the quest manager hides are dropped.
            if (!Anvil.BuilderSim.QuestManager.IsFTUEComplete && Anvil.BuilderSim.QuestManager.IsButtonHidden(_cards[i].Proto.Name))
            {
                _cards.RemoveAt(i);
                continue;
            }

            // Temples, gold and wood storages and walls are never offered in this list.
            if (_cards[i].IsTemple || _cards[i].IsGoldStorage || _cards[i].IsWoodStorage || _cards[i].GetAssociatedProtoBuilding().IsWall)
            {
                _cards.RemoveAt(i);
            }
        }

        // SelectedCardData survives a rebuild only under the Available filter without refresh; the
        // delegate then re-links SelectedCard to the card bound to that data.
        SelectedCard = null;
        if (filter != UIHelpers.BuildingFilter.Available || refresh)
        {
            SelectedCardData = null;
        }
        
        CardTitle.SetText(string.Empty);
        CardDescription.SetText(string.Empty);

        // Runs for each item the panel sets up, with i indexing into _cards and child holding the
        // PlayableCard to fill.
        CardScrollPanel.SetupObjectFunction = delegate (int i, Transform child)
        {
            RTSCardInstanceData cardInstanceData = _cards[i];
            PlayableCard card = child.GetComponent<PlayableCard>();
            if (cardInstanceData != null)
            {
                card.Setup(new PlayableCard.SetupState()
                {
                    CardInstanceData = cardInstanceData,
                    Callback = OnClickCard,
                    Mode = PlayableCard.Mode.Normal,
                    IsNew = Anvil.BuilderSim.CardManager.IsCardNewUnseen(cardInstanceData.Proto.Id)
                });
                
                card.CardListPanel = CardScrollPanel;
                card.Name.gameObject.SetActive(true);
                card.NamePlate.gameObject.SetActive(true);
                card.CardCountSlider.SetGameObjectActive(false);

                if (card.CardData != SelectedCardData)
                {
                    card.SetGlowing(false);
                }

                // Grays the card once the count of its building reaches the individual limit for
                // the current temple level; SetupCardForPlaceCardOverlay below then applies the
                // full set of checks.
                ProtoBuildLimits individualBuildLimit = (card.CardProto.IndividualBuildLimit.Proto as ProtoBuildLimits);
                int templeLevel = Anvil.BuilderSim.CardManager.mSimulation.GetTempleLevel();
                if (individualBuildLimit != null)
                {
                    int num_tower_limit = individualBuildLimit.BuildingLimitForLevel(templeLevel);
                    int num_towers = Anvil.BuilderSim.GetNumBuildingsOfProto(card.CardProto);

                    if (num_towers >= num_tower_limit)
                    {
                        card.SetGrayscale(true);
                    }
                    else
                    {
                        card.SetGrayscale(false);
                    }
                }

                // Restores the selection from data after a rebuild; the setter also shows the mana
                // ghost again.
                if (SelectedCardData == card.CardData)
                {
                    SelectedCard = card;
                }

                card.HighlightButton(SelectedCardData != null && SelectedCardData == card.CardData);
            }

            // Runs even when the data is null, after the normal card setup, so the overlay's own
            // grayscale rules have the last word.
            SetupCardForPlaceCardOverlay(card);
        };

        CardScrollPanel.SetupObjects(_cards);

        // Stored after setup, so a later call with no limit reuses it.
        mCurrentLimit = limit;

        CategoryScrollPanel.gameObject.SetActive(false);
        CardScrollPanel.gameObject.SetActive(true);

        // A limit whose friendly name is "Walls" opens wall editing as the list is shown.
        if(limit != null && limit.FriendlyName == "Walls")
        {
            ShowWallInfo();
        }

        RefreshCategoryText();
        UpdateManaBarToolTip();

        // Under the Available filter the list scrolls to the remembered card; if no bound card
        // matched that data, the selection is cleared entirely.
        if (filter == UIHelpers.BuildingFilter.Available && SelectedCardData != null)
        {
            CardScrollPanel.ScrollToItem(SelectedCardData, false);

            if (SelectedCard != null)
            {
                SelectedCard.HighlightButton(true);
            }
            else
            {
                SelectedCard = null;
                SelectedCardData = null;
            }
        }
    }

    /// <summary>
    /// Called after a building is placed. Unless the debug flag bypasses requirements, it rechecks
    /// the selected card against its individual limit, its category limit and building mana, and
    /// drops the selection once any is reached.
    /// </summary>
    public void BuildingPlaced()
    {
        bool ignoreReqs = Anvil.BuilderSim.GetDebugPlayerFlag(RTSBuilderSim.DebugFlags.IgnoreBuildingRequirements);
        if (!ignoreReqs)
        {
            // Example: an individual limit of 2 at this temple level and 2 placed means no further
            // copy can be placed, so the selection goes.
            ProtoBuildLimits individualBuildLimit = (SelectedCard.CardProto.IndividualBuildLimit.Proto as ProtoBuildLimits);
            int templeLevel = Anvil.BuilderSim.CardManager.mSimulation.GetTempleLevel();
            if (individualBuildLimit != null)
            {
                int num_tower_limit = individualBuildLimit.BuildingLimitForLevel(templeLevel);
                int num_towers = Anvil.BuilderSim.GetNumBuildingsOfProto(SelectedCard.CardProto);

                if (num_towers >= num_tower_limit)
                {
                    if (SelectedCard != null)
                    {
                        SelectedCard.HighlightButton(false);
                    }
                    SelectedCard = null;
                    SelectedCardData = null;
                }
            }

            if (SelectedCard != null)
            {
                ProtoBuildLimits limitCat = SelectedCard.CardProto.LimitCategory.Proto as ProtoBuildLimits;
                if (limitCat != null)
                {
                    int num_tower_limit = limitCat.BuildingLimitForLevel(templeLevel);
                    var num = Anvil.BuilderSim.GetNumBuildingsOfLimitCategory(limitCat.Id);

                    if (num >= num_tower_limit)
                    {
                        if (SelectedCard != null)
                        {
                            SelectedCard.HighlightButton(false);
                        }
                        SelectedCard = null;
                        SelectedCardData = null;
                    }
                }
            }

            // Mana check: 8 used plus a cost of 3 against 10 available gives 11 > 10, so the
            // selection goes; a total of exactly 10 still fits.
            if (SelectedCard != null && Anvil.BuilderSim.GetBuildingManaUsed() + (long)(SelectedCard.CardData.GetManaCost(Anvil.BuilderSim.GetCurrentGod())) > Anvil.BuilderSim.GetProtoTempleLevel().ManaAvailableInBuilder)
            {
                if (SelectedCard != null)
                {
                    SelectedCard.HighlightButton(false);
                }
                SelectedCard = null;
                SelectedCardData = null;
            }
        }

        // Redraws cards, limit text and tooltip to show the new counts, and removes any elemental
        // range indicators left from the selection.
        CardScrollPanel.Refresh();
        RefreshCategoryText();
        UpdateManaBarToolTip();
        ClearElementalBuffRanges();

        InfoButton.SetAvailable(SelectedCard != null);

        // The Available filter needs a full rebuild, because a placement can move cards in or out
        // of it.
        if (filter == UIHelpers.BuildingFilter.Available)
        {
            SetupBuildingCards();
        }

        // With nothing left to undo, Clear All replaces the Undo button.
        if (Anvil.BuilderSim.UndoBuildingCache.Count == 0)
        {
            ClearAllButton.SetGameObjectActive(true);
            UndoButton.SetGameObjectActive(false);
        }
    }

    /// <summary>
    /// Tries to buy one interior wall. The command is evaluated first and is processed only if it
    /// passes. A shortfall of gold or wood alone offers the gem dialog, and other failures show the
    /// error text.
    /// </summary>
    public void OnClickPurchaseWall()
    {
        RTSBuilderSim sim = Anvil.BuilderSim;
        if (sim == null)
        {
            return;
        }

        PurchaseInternalWallCommand command = new PurchaseInternalWallCommand(sim);
        BuilderUserCommand.EvalResult result = command.EvaluateExecute(Anvil.BuilderSim);
        if (result.Passed)
        {
            Anvil.UxManager.ProcessBuilderCommand(command);
            BFAudioManager.PlaySound("ui_button_buy");
        }
        else if (result.ErrorMessages.Count > 0)
        {
            BFAudioManager.PlaySound("ui_error");
			// The gem dialog is only for cases where every requirement passed but gold or wood
			// fell short; it gets the command to run and refreshes the wall text afterwards.
			if (result.RequirementsPassed && (result.ContainFailedResource(RTSResource.gold) || result.ContainFailedResource(RTSResource.wood)))
            {
                UIManager.Instance.PushDialog<GemUseDialog>(new GemUseDialog.SetupData()
                {
                    type = GemUseDialog.GemUseCases.NeedResources,
                    ResourceType = RTSResource.cMaxResources,
                    CommandToExecute = command,
                    GetResourceFirst = true,
                    callback = UpdateWallCountText
                });
            }
            else
            {
                UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("limit_reached"), result.GetJoinedErrorMessages("\n"));
            }
        }

        // Runs whatever the result, so the wall count and the button colour match the sim after a
        // purchase or a failed attempt.
        UpdateWallCountText();
        UpdateInnerWallsButton();
    }

    /// <summary>
    /// The purchase button is orange when the wall purchase requirements are met and
    /// disabled-coloured otherwise; costs are not part of this check.
    /// </summary>
    private void UpdateInnerWallsButton()
    {
        RTSBuilderSim sim = Anvil.BuilderSim;
        if (sim == null)
        {
            return;
        }

        PurchaseInternalWallCommand command = new PurchaseInternalWallCommand(sim);
        PurchaseWallButton.image.color = command.RequirementsMet(sim, null) ? UIManager.Instance.OrangeButton : UIManager.Instance.DisabledButton;
    }
    
    public void ClearElementalBuffRanges()
    {
        for (int i = 0; i < mElementalBuffRangeShowing.Count; i++)
        {
            GameObject go = mElementalBuffRangeShowing[i];
            // Entries that Unity reports as null, for instance destroyed objects, are skipped; the
            // list is cleared afterwards in any case.
            if (go == null) { continue; }
            go.SetActive(false);
        }
        mElementalBuffRangeShowing.Clear();
    }

    /// <summary>
    /// Handles a click on a card. Wall cards toggle wall editing or socket the wall. For other
    /// cards, clicking the selected card again deselects it, and any other card is selected only
    /// after the mana, individual limit and category limit checks pass.
    /// </summary>
    public void OnClickCard(PlayableCard card)
    {
        // Any previous elemental ranges and map selection are cleared first, so only the new
        // card's context is shown.
        ClearElementalBuffRanges();

        if (_buildMode.mSelectedObject != null)
        {
            _buildMode.mSelectedObject.Visual.OnObjectDeselected();
            UIManager.Instance.BuildingContextMenu.SetBuilding(null, _buildMode.TerrainVisual);
            _buildMode.mSelectedObject = null;
        }

        CardTitle.SetGameObjectActive(false);
        CardDescription.SetGameObjectActive(false);

        // A card with no data cannot be selected; the locked message appears only when its card id
        // is null as well.
        if (card.CardData == null)
        {
            if (card.CardId.IsNull)
            {
                UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("card_locked"), RTSData.LocString("card_locked_message"));
            }
            return;
        }

        // A god-exclusive card for another god shows that god's name and is not selected.
        if (card.CardProto.IsGodExclusive && !card.CardProto.GodExclusiveTo.Equals(Anvil.BuilderSim.GetCurrentGodName()))
        {
            ProtoGod god = RTSData.LoadedData.GetProtoObject<ProtoGod>(card.CardProto.GodExclusiveTo);

            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocStringFormat("god_exclusive", god.GodFriendlyName), RTSData.LocStringFormat("god_exclusive_message", god.GodFriendlyName));
            return;
        }
        if (card.CardData.GetAssociatedProtoBuilding().IsWall)
        {
            RTSBuilderSim sim = Anvil.BuilderSim;
            // Clicking the wall card that is already socketed toggles wall editing, and its
            // selection follows: selected when editing starts, cleared when it stops.
            if (Anvil.BuilderSim.AssociatedWall == card.CardData.CardId)
            {
                if (!_buildMode.EditWalls)
                {
                    ShowWallInfo();
                    if (SelectedCard != null)
                    {
                        SelectedCard.HighlightButton(false);
                    }
                    SelectedCard = card;
                    SelectedCardData = card.CardData;
                    SelectedCard.HighlightButton(true);
                }
                else
                {
                    HideWallInfo();
                    if (SelectedCard != null)
                    {
                        SelectedCard.HighlightButton(false);
                    }
                    SelectedCard = null;
                    SelectedCardData = null;
                }
            }
            else
            {
                // Clicking any other wall card sockets it if the command can run, rebuilds the
                // list under the same limit and opens wall editing with it selected.
                SocketWallCardCommand socketWall = new SocketWallCardCommand(card.CardData.CardId);
                if (socketWall.CanExecute(sim))
                {
                    BFAudioManager.PlaySound("ui_building_place_wall");
                    Anvil.UxManager.ProcessBuilderCommand(socketWall);
                    SetupBuildingCards(mCurrentLimit, _cards);
                    ShowWallInfo();

                    if (SelectedCard != null)
                    {
                        SelectedCard.HighlightButton(false);
                    }
                    SelectedCard = card;
                    SelectedCardData = card.CardData;
                    SelectedCard.HighlightButton(true);
                }
            }
            return;
        }

        // Choosing a non-wall card leaves wall editing first.
        if (_buildMode.EditWalls)
        {
            HideWallInfo();
        }
        // Before the tutorial is complete, clicking the selected card again keeps it selected.
        if (SelectedCard == card)
        {
            if (Anvil.BuilderSim.QuestManager.IsFTUEComplete)
            {
                ClearSelectedCard();
            }
        }
        else
        {
            if (SelectedCard != null)
            {
                SelectedCard.HighlightButton(false);
            }

            // The debug flag skips every check below and selects the card directly.
            bool ignoreReqs = Anvil.BuilderSim.GetDebugPlayerFlag(RTSBuilderSim.DebugFlags.IgnoreBuildingRequirements);
            if (!ignoreReqs)
            {
                if (Anvil.BuilderSim.GetBuildingManaUsed() + (long)(card.CardData.GetManaCost(Anvil.BuilderSim.GetCurrentGod())) > Anvil.BuilderSim.GetProtoTempleLevel().ManaAvailableInBuilder)
                {
                    BFAudioManager.PlaySound("ui_error");
                    UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("mana_limit_reached"), RTSData.LocString("mana_limit_reached_message"));
                    return;
                }

                ProtoBuildLimits individualLimit = card.CardProto.IndividualBuildLimit.Proto as ProtoBuildLimits;
                ProtoBuildLimits category = card.CardProto.LimitCategory.Proto as ProtoBuildLimits;
                int templeLevel = Anvil.BuilderSim.CardManager.mSimulation.GetTempleLevel();
                if (individualLimit != null)
                {
                    int num_tower_limit = individualLimit.BuildingLimitForLevel(templeLevel);
                    int num_towers = Anvil.BuilderSim.GetNumBuildingsOfProto(card.CardProto);

                    // The unique limit message names the card and its category; other limits name
                    // the cap and the card, and temple level 12 uses a different message key.
                    if (num_towers >= num_tower_limit)
                    {
                        SelectedCard = null;
                        SelectedCardData = null;
                        BFAudioManager.PlaySound("ui_error");

                        if (individualLimit.Name.Equals("unique_build_limit"))
                        {
                            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("building_limit_reached"), RTSData.LocStringFormat("unique_build_limit_message", card.CardProto.ProtoUx.FriendlyName, category.FriendlyName));
                        }
                        else
                        {
                            string message;
                            if (templeLevel == 12)
                            {
                                message = "building_limit_temple_limit_reached_message";
                            }
                            else
                            {
                                message = "building_limit_reached_message";
                            }
                            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("building_limit_reached"), RTSData.LocStringFormat(message, num_tower_limit, card.CardProto.ProtoUx.FriendlyName));
                        }
                        return;
                    }
                }

                if (category != null)
                {
                    int num_tower_limit = category.BuildingLimitForLevel(templeLevel);
                    var num = Anvil.BuilderSim.GetNumBuildingsOfLimitCategory(category.Id);

                    if (num >= num_tower_limit)
                    {
                        SelectedCard = null;
                        SelectedCardData = null;
                        BFAudioManager.PlaySound("ui_error");
                        string message;
                        if (templeLevel == 12)
                        {
                            message = "building_limit_temple_limit_reached_message";
                        }
                        else
                        {
                            message = "building_limit_reached_message";
                        }
                        // The category message puts the infrastructure sprite before names
                        // containing "infrastructure" and the defense sprite before every other
                        // category.
                        UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("building_limit_reached"), RTSData.LocStringFormat(message, num_tower_limit, (category.Name.Contains("infrastructure") ? "<sprite name=infrastructure>" : "<sprite name=defense>") + category.FriendlyName));
                        return;
                    }
                }

                ProtoBuilding pb = card.CardData.GetAssociatedProtoBuilding();
                if (pb != null)
                {
                    RTSBuildModeUX buildMode = Anvil.ActiveUX as RTSBuildModeUX;
                    if (buildMode != null)
                    {
                        ProtoUnit unit = pb.UnitProtoId.Proto as ProtoUnit;
                        if (unit != null)
                        {
                            // A card whose unit carries a Fire, Freeze or Lightning tag shows the
                            // range of every placed building that buffs each of those elements, so
                            // the player sees where the buff applies.
                            bool isElementalBuff = unit.Tags[ProtoUnitTag.Fire] || unit.Tags[ProtoUnitTag.Freeze] || unit.Tags[ProtoUnitTag.Lightning];
                            if (isElementalBuff)
                            {
                                foreach (KeyValuePair<int, RTSBaseObjectUX> kvp in buildMode.SimIDToUnityMap)
                                {
                                    RTSBuilderObjectUX ux = kvp.Value as RTSBuilderObjectUX;
                                    if (ux == null) { continue; }
                                    // A building is skipped unless its buff tags cover each
                                    // element tag the card's unit has.
                                    if (unit.Tags[ProtoUnitTag.Fire] && !ux.ProtoBuildingUx.BuffElementTags[ProtoUnitTag.Fire]) { continue; }
                                    if (unit.Tags[ProtoUnitTag.Lightning] && !ux.ProtoBuildingUx.BuffElementTags[ProtoUnitTag.Lightning]) { continue; }
                                    if (unit.Tags[ProtoUnitTag.Freeze] && !ux.ProtoBuildingUx.BuffElementTags[ProtoUnitTag.Freeze]) { continue; }
                                    
                                    // A building with no range control gets one created in build
                                    // mode before it is shown.
                                    if (ux.Visual.RangeCtrl == null)
                                    {
                                        ux.Visual.SetBuildingRangeBuildMode();
                                    }
                                    ux.Visual.RangeCtrl.gameObject.SetActive(true);
                                    mElementalBuffRangeShowing.Add(ux.Visual.RangeCtrl.gameObject);
                                }
                            }
                        }
                    }
                }
            }

            SelectedCard = card;
            SelectedCardData = card.CardData;
            SelectedCard.HighlightButton(true);
            
            BFAudioManager.PlaySound("ui_button_card");
        }

        // The info button is available only while some card is selected.
        InfoButton.SetAvailable(SelectedCard != null);
    }

    /// <summary>
    /// Clears the highlight and both selection fields; the setter also ends the mana ghost.
    /// </summary>
    public void ClearSelectedCard()
    {
        if (SelectedCard != null)
        {
            SelectedCard.HighlightButton(false);
        }

        SelectedCard = null;
        SelectedCardData = null;
        CardTitle.SetText(string.Empty);
        CardDescription.SetText(string.Empty);
    }

    /// <summary>
    /// Removes every card from the foundation. Clear All hides at once and Undo appears half a
    /// second later through ClearButtonCoroutine.
    /// </summary>
    public void ClickClear()
    {
        ClearSelectedCard();
        HideWallInfo();
        // Deselects any map object before the removal so no context menu stays on a building being
        // removed.
        _buildMode.SetSelectedObject(null, false, false, true);
        RemoveAllCardsFromFoundationCommand command = new RemoveAllCardsFromFoundationCommand();
        if (command.CanExecute(Anvil.BuilderSim))
        {
            Anvil.UxManager.ProcessBuilderCommand(command);
        }

        ClearAllButton.SetGameObjectActive(false);
        SetupBuildingCards(refresh: true);
        StartCoroutine(ClearButtonCoroutine(true));
    }

    /// <summary>
    /// Reverses the last removal, hiding Undo and bringing back Clear All after the same delay.
    /// </summary>
    public void ClickUndo()
    {
        ClearSelectedCard();
        HideWallInfo();
        UndoRemoveFromFoundationCommand command = new UndoRemoveFromFoundationCommand();
        if (command.CanExecute(Anvil.BuilderSim))
        {
            Anvil.UxManager.ProcessBuilderCommand(command);
        }

        UndoButton.SetGameObjectActive(false);
        SetupBuildingCards(refresh: true);
        StartCoroutine(ClearButtonCoroutine(false));
    }

    /// <summary>
    /// After 0.5 seconds shows Undo when clear is true, or Clear All when it is false.
    /// </summary>
    private IEnumerator ClearButtonCoroutine(bool clear)
    {
        yield return new WaitForSeconds(.5f);
        
        if (clear)
        {
            UndoButton.SetGameObjectActive(true);
        }
        else
        {
            ClearAllButton.SetGameObjectActive(true);
        }
    }

    /// <summary>
    /// Redraws the current cards and limit text without refetching or re-sorting the list.
    /// </summary>
    private void RefreshCards()
    {
        CardScrollPanel.Refresh();
        RefreshCategoryText();
    }

    /// <summary>
    /// Opens the inspect dialog for the selected card; nothing happens with no selection.
    /// </summary>
    public void ClickInfo()
    {
        if (SelectedCard != null)
        {
            UIManager.Instance.PushDialog<InspectCardDialog>(new InspectCardDialog.SetupState()
            {
                CardProto = SelectedCard.CardProto,
                CardReference = SelectedCard.CardReference,
                CardInstance = SelectedCard.CardData
            });
        }
    }
    /// <summary>
    /// Toggles the filter panel, colouring the buttons for the active filter each time it opens.
    /// </summary>
    public void ClickFilter()
    {
        if (filterShowing)
        {
            FilterSlider.Hide();
        }
        else
        {
            SetFilterButtonColor();
            FilterSlider.Show();
        }

        filterShowing = !filterShowing;
    }

    /// <summary>
    /// Clicking the building that is already selected cancels. Otherwise it opens the expansion
    /// panel with that building's gold and wood costs and hides the card panels.
    /// </summary>
    public void ClickExpansion(RTSBuilderObjectUX building)
    {
        if (building == SelectedBuilding)
        {
            CancelExpansion();
        }
        else
        {
            if (SelectedCard != null)
            {
                // Clicking the selected card again goes through OnClickCard's deselect path; once
                // the tutorial is complete that clears the selection.
                OnClickCard(SelectedCard);
            }

            ResourcesPanel.Show();
            PurchaseWallButton.SetGameObjectActive(false);
            ClearWallButton.SetActive(false);
            SelectedBuilding = building;
            // The building's expansion tier is cast straight to ProtoExpansionPriceTier to read
            // its gold and wood costs.
            ProtoExpansionPriceTier proto = (ProtoExpansionPriceTier)SelectedBuilding.SimObject.ExpansionTier.Proto;
            GoldCostExpansion.Setup(RTSResource.gold, proto.GoldCost);
            WoodCostExpansion.Setup(RTSResource.wood, proto.WoodCost);
            MainPanel.Hide();
            SideSlider.Hide();
            CardDrawer.Hide();
            ClearButton.Show();
            _buildMode.UpdateExpansionsInternal(); ;
        }
    }

    /// <summary>
    /// Closes the expansion view; the resources panel stays open while walls are being edited,
    /// since wall editing uses it too.
    /// </summary>
    public void CancelExpansion(bool showPanels = true)
    {
        if (_exiting) { return; }

        ClearButton.Hide();
        if (!((RTSBuildModeUX)Anvil.ActiveUX).EditWalls)
        {
            ResourcesPanel.Hide();
        }
        if (showPanels)
        {
            MainPanel.Show();
            SideSlider.Show();
            CardDrawer.Show();
        }
        SelectedBuilding = null;
        _buildMode.UpdateExpansionsInternal();
    }

    /// <summary>
    /// Tries to clear the selected expansion. It runs the command if it passes, and offers gems
    /// when only gold or wood costs failed. The headquarters-upgrade error shows no dialog, and
    /// other errors show a message box.
    /// </summary>
    public void ClickExpansionUnlock()
    {
        if (SelectedBuilding == null) { return; }
        ClearExpansionCommand cmd = new ClearExpansionCommand(SelectedBuilding.SimID);
        BuilderUserCommand.EvalResult result = cmd.EvaluateExecute(Anvil.BuilderSim);
        if (result.Passed)
        {
            Anvil.UxManager.ProcessBuilderCommand(cmd);
            Anvil.ActiveUX.UpdateExpansionIndicators(_buildMode);
            CancelExpansion();
        }
        else
        {
            // The gem dialog callback does the same follow-up as a direct success: it updates the
            // indicators and cancels the expansion view.
            if (result.OnlyCostsFailed && (result.ContainFailedResource(RTSResource.gold) || result.ContainFailedResource(RTSResource.wood)))
            {
                UIManager.Instance.PushDialog<GemUseDialog>(new GemUseDialog.SetupData()
                {
                    type = GemUseDialog.GemUseCases.NeedResources,
                    ResourceType = RTSResource.cMaxResources,
                    GetResourceFirst = true,
                    CommandToExecute = cmd,
                    callback = delegate
                    {
                        Anvil.ActiveUX.UpdateExpansionIndicators(_buildMode);
                        CancelExpansion();
                    }
                });
            }
            else if (result.ErrorMessages.Contains("Upgrade your headquarters to clear"))
            {

            }
            else
            {
                UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("unable_to_complete_action"), result.GetJoinedErrorMessages("\n"));
            }
        }
    }

    /// <summary>
    /// Switches the builder overlay's mana indicators. When they are about to turn on during wall
    /// editing, wall editing is left first, and the mana button glow follows the new state.
    /// </summary>
    public void ToggleManaShowing()
    {
        var builderOverlay = UIManager.Instance.GetTopDialog<BuilderOverlay>();
        if (builderOverlay != null)
        {
            if (!builderOverlay.ManaIndicators.gameObject.activeSelf && _buildMode.EditWalls)
            {
                HideWallInfo();
            }
            builderOverlay.ToggleManaShowing();
            ManaButton.SetGlowing(builderOverlay.ManaIndicators.gameObject.activeSelf);
        }
    }

    /// <summary>
    /// Toggles wall editing on, or off if it is already on. Turning it on switches off the mana
    /// overlay, hides foundations, deselects map objects and shows the wall purchase and resources
    /// controls.
    /// </summary>
    public void ShowWallInfo()
    {
        if (_buildMode.EditWalls)
        {
            HideWallInfo();
            return;
        }

        _buildMode.EditWalls = true;
        // The mana button glow stands for the mana overlay being on, so a glowing button means it
        // must be switched off.
        if (ManaButton.Glow.activeSelf)
        {
            ToggleManaShowing();
        }
        WallButton.SetGlowing(true);
        if (_buildMode != null)
        {
            ClearWallButton.SetActive(true);
            _buildMode.SetSelectedObject(null, false, false, true);
            _buildMode.SetFoundationVisibility(false, true);
            Anvil.ActiveUX.UpdateExpansionIndicators(_buildMode);
            PurchaseWallButton.SetGameObjectActive(true);

            // Interior walls are drawn only when the sim has a wall associated.
            if (Anvil.BuilderSim.AssociatedWall.IsNotNull)
            {
                _buildMode.TerrainVisual.DeploymentUX.UpdateInteriorWalls(_buildMode.mBuilderSim);
            }
            ResourcesPanel.Show();
        }
        UpdateWallCountText();
    }

    /// <summary>
    /// Leaves wall editing. Clearing mCurrentLimit here also stops it from blocking the exit
    /// button.
    /// </summary>
    private void HideWallInfo()
    {
        _buildMode.TerrainVisual.DeploymentUX.ClearDeployment();
        ResourcesPanel.Hide();
        ClearWallButton.SetActive(true);
        _buildMode.EditWalls = false;
        mCurrentLimit = null;
        _buildMode.SetFoundationVisibility(true, true);
        Anvil.ActiveUX.UpdateExpansionIndicators(_buildMode);
        WallButton.SetGlowing(false);
    }

    /// <summary>
    /// Exit works in steps: an open expansion view is cancelled first, and an active limit blocks
    /// exit once the tutorial is complete. Only then does the one-time teardown run, ending with
    /// base.OnExitButtonClicked.
    /// </summary>
    public override void OnExitButtonClicked()
    {
        if (_exiting) { return; }

        if (ClearButton.Showing)
        {
            ((RTSBuildModeUX)Anvil.ActiveUX).SetSelectedObject(null, false, false, true);
            CancelExpansion();
            return;
        }

        // A non-null mCurrentLimit (set for example when the list is built for walls) keeps the
        // dialog open after the tutorial.
        if (mCurrentLimit != null  && Anvil.BuilderSim.QuestManager.IsFTUEComplete)
        {
            return;
        }

        // Set before teardown so a later Cleanup skips the same work.
        _exiting = true;

        for (int i = 0; i < ObjectsToDisableWhenClosing.Count; i++)
        {
            ObjectsToDisableWhenClosing[i].SetActive(false);
        }

        ManaButton.SetGlowing(false);
        // Passing true to ToggleManaShowing is used here when closing; the mana button glow is
        // already switched off above.
        var builderOverlay = UIManager.Instance.GetTopDialog<BuilderOverlay>();
        if (builderOverlay != null)
        {
            builderOverlay.ToggleManaShowing(true);
        }

        _buildMode.TerrainVisual.Grid.ClearCellColors();
        _buildMode.SetSelectedObject(null, false, false, true);
        _buildMode.BuilderOverlay.SetCameraOverheadMode(false);
        _buildMode.SetFoundationVisibility(false, true);

        if (_buildMode != null)
        {
            _buildMode.EditWalls = false;
            _buildMode.TerrainVisual.DeploymentUX.ClearDeployment();
            if (_buildMode.InBuildingSwapMode)
            {
                _buildMode.SwapBuildingCancel();
            }
        }

        // Unsubscribes the handlers that Show subscribed, so later builder commands and swap
        // changes no longer reach this dialog.
        Anvil.UxManager.OnUXBuilderCommand -= UXBuilderCommandListener;
        _buildMode.OnSwapStateChanged -= SwapStateChanged;

        // The PVP state update is sent only if a builder command ran while the dialog was shown,
        // the command can execute and the sim is not queuing events.
        if (_anyChangeMade)
        {
            UpdatePVPStateCommand command = new UpdatePVPStateCommand();
            if(command.CanExecute(_buildMode.mBuilderSim) && !_buildMode.mBuilderSim.QueueSimEvents)
            {
                Anvil.UxManager.ProcessBuilderCommand(command);
            }
        }

        // The card pips update is sent on every exit, whether or not anything changed.
        Anvil.UxManager.ProcessBuilderCommand(new UpdateCardPipsCommand(false));
        base.OnExitButtonClicked();
    }

    /// <summary>
    /// Runs the same teardown as exit when the dialog goes away without the exit button. The base
    /// cleanup comes first, and the _exiting guard stops the work from running twice.
    /// </summary>
    public override void Cleanup()
    {
        base.Cleanup();
        if (_exiting) { return; }
        _exiting = true;

        // Returns early if the build mode or its terrain grid is already gone, so nothing below
        // touches them.
        if (_buildMode == null || _buildMode.TerrainVisual == null || _buildMode.TerrainVisual.Grid == null)
        {
            return;
        }
        if (ManaButton.Glow.activeSelf)
        {
            _buildMode.BuilderOverlay.ToggleManaShowing(false);
        }

        _buildMode.TerrainVisual.Grid.ClearCellColors();
        _buildMode.SetSelectedObject(null, false, false, true);
        _buildMode.BuilderOverlay.SetCameraOverheadMode(false);
        _buildMode.SetFoundationVisibility(false, true);

        if (_buildMode != null)
        {
            _buildMode.EditWalls = false;
            _buildMode.TerrainVisual.DeploymentUX.ClearDeployment();
            if (_buildMode.InBuildingSwapMode)
            {
                _buildMode.SwapBuildingCancel();
            }
        }

        Anvil.UxManager.OnUXBuilderCommand -= UXBuilderCommandListener;
        _buildMode.OnSwapStateChanged -= SwapStateChanged;

        if (_anyChangeMade)
        {
            UpdatePVPStateCommand command = new UpdatePVPStateCommand();
            if (command.CanExecute(_buildMode.mBuilderSim) && !_buildMode.mBuilderSim.QueueSimEvents)
            {
                Anvil.UxManager.ProcessBuilderCommand(command);
            }
        }
    }

    /// <summary>
    /// Removes all interior walls when the command can run, then refreshes the wall counts.
    /// </summary>
    public void ClickWallClear()
    {
        ClearInternalWallsCommand command = new ClearInternalWallsCommand();
        if (command.CanExecute(Anvil.BuilderSim))
        {
            Anvil.UxManager.ProcessBuilderCommand(command);
            UpdateWallCountText();
        }
    }

    /// <summary>
    /// Counts any builder command processed through the UX manager as a change, whatever its type.
    /// </summary>
    private void UXBuilderCommandListener(BuilderUserCommand command)
    {
        _anyChangeMade = true;
    }

    /// <summary>
    /// Each show resets the change flag and subscribes the command and swap handlers, which exit or
    /// cleanup remove.
    /// </summary>
    public override void Show()
    {
        base.Show();
        _anyChangeMade = false;
        Anvil.UxManager.OnUXBuilderCommand += UXBuilderCommandListener;
        _buildMode.OnSwapStateChanged += SwapStateChanged;

        MainPanel.Show();
        SideSlider.Show();
        CardDrawer.Show();
    }

    /// <summary>
    /// While a building swap is on, the swap-listed objects are hidden; they come back when it
    /// ends.
    /// </summary>
    private void SwapStateChanged(bool on)
    {

        for (int i = 0; i < ObjectsToDisableWhenSwapping.Count; i++)
        {
            ObjectsToDisableWhenSwapping[i].SetActive(!on);
        }
    }

    /// <summary>
    /// On focus the cards, wall purchase colour and expansion indicators are brought back in line
    /// with the sim, for instance after a dialog pushed from here closes.
    /// </summary>
    public override void OnFocused()
    {
        base.OnFocused();
        RefreshCards();
        UpdateInnerWallsButton();
        Anvil.ActiveUX.UpdateExpansionIndicators(_buildMode);
    }

    /// <summary>
    /// Decides whether a card is drawn grayscale. Wall cards never are; other cards are grayed at
    /// the first failed check, in order: individual limit, category limit, god exclusivity, then
    /// building mana.
    /// </summary>
    private void SetupCardForPlaceCardOverlay(PlayableCard card)
    {
        card.InUsePanel.SetActive(false);

        if (card.CardData.GetAssociatedProtoBuilding().IsWall)
        {
            card.SetGrayscale(false);
            return;
        }

        // Uses the same temple-level caps as OnClickCard, so a grayed card is one that a click
        // would refuse.
        ProtoBuildLimits individualBuildLimit = (card.CardProto.IndividualBuildLimit.Proto as ProtoBuildLimits);
        int templeLevel = Anvil.BuilderSim.CardManager.mSimulation.GetTempleLevel();
        if (individualBuildLimit != null)
        {
            int num_tower_limit = individualBuildLimit.BuildingLimitForLevel(templeLevel);
            int num_towers = Anvil.BuilderSim.GetNumBuildingsOfProto(card.CardProto);

            if (num_towers >= num_tower_limit)
            {
                card.SetGrayscale(true);
                return;
            }
        }

        ProtoBuildLimits limitCat = card.CardProto.LimitCategory.Proto as ProtoBuildLimits;
        if (limitCat != null)
        {
            int num_tower_limit = limitCat.BuildingLimitForLevel(templeLevel);
            int num = Anvil.BuilderSim.GetNumBuildingsOfLimitCategory(limitCat.Id);

            if (num >= num_tower_limit)
            {
                card.SetGrayscale(true);
                return;
            }
        }

        // A card exclusive to a god other than the current one is grayed.
        if (card.CardProto.IsGodExclusive && !card.CardProto.GodExclusiveTo.Equals(Anvil.BuilderSim.GetCurrentGod().Name))
        {
            card.SetGrayscale(true);
            return; 
        }

        // Grays the card when its cost would push building mana past what the temple level allows;
        // a total equal to the allowance still counts as available.
        if (Anvil.BuilderSim.GetBuildingManaUsed() + (long)(card.CardData.GetManaCost(Anvil.BuilderSim.GetCurrentGod())) > Anvil.BuilderSim.GetProtoTempleLevel().ManaAvailableInBuilder)
        {
            card.SetGrayscale(true);
            return;
        }

        // Only a card that passes every check above is shown in colour.
        card.SetGrayscale(false);
    }
}
