/*
 * Builds a sandbox editor panel whose buttons choose what the build-mode object places next. Setup
 * stores the RTSBuildModeUX passed as setup data, fills the top-level lists from the loaded proto
 * database and records the detail panel's width. Clicking an item that has an upgrade chain hides
 * the top-level scroll view and rebuilds the detail list for that chain, with a Back button at
 * child index 0 that restores the top-level view and clears the build mode. Choices reach the
 * placement side through mBuildModeUX.SetBuildMode, and Show and Hide switch its editing state on
 * and off.
 */
using System.Collections.Generic;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.UX.RTS;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Three top-level panels hold the first-level choices, while DetailOptionsPanel is emptied and
/// refilled each time a chain is opened, so it only ever holds one chain's buttons.
/// </summary>
public class SandboxOverlay : DialogBase
{
    public GameObject                    TopLevelScrollPanel;
    public GameObject                    DetailScrollPanel;
    /// <summary>
    /// Holds the Remove, building and Nuke buttons; unit and summon buttons go in the two panels
    /// declared below it.
    /// </summary>
    public RectTransform                 TopLevelOptionsPanel;
    public RectTransform                 TopLevelOptionsPanelUnits;
    public RectTransform                 TopLevelOptionsPanelSummons;
    public RectTransform                 DetailOptionsPanel;
    public GameObject                    ButtonPrefab;
    public int                           Count = 1;
    public bool                          Attacker = true;
    /// <summary>
    /// Its raycast blocking is turned off when the overlay is shown.
    /// </summary>
    public CanvasGroup                   HackCanvasGroup;
    RTSBuildModeUX                       mBuildModeUX;
    public TMPro.TextMeshProUGUI         CountText;
    public UnityEngine.UI.Text           Team;
    /// <summary>
    /// Width of DetailOptionsPanel as it was when Setup ran; each detail rebuild resizes the panel
    /// back to it from the left edge, so every chain starts laying out from the same width.
    /// </summary>
    float                                mStartingDetailWidth;

    /// <summary>
    /// setupData must be the RTSBuildModeUX that the overlay drives; any other type makes the cast
    /// throw before any button is built.
    /// </summary>
    public override void Setup(object setupData, System.Action callback)
    {
        mBuildModeUX = (RTSBuildModeUX)setupData;

        SetupTopLevelButtons();
        TopLevelScrollPanel.SetActive(true);
        DetailScrollPanel.SetActive(false);

        // The width is read once, while the detail panel still has its initial size and before any
        // chain has been laid out in it.
        mStartingDetailWidth = DetailOptionsPanel.rect.width;

        // The callback, if one is given, runs only after the buttons exist and the width is
        // stored.
        if(callback != null)
            callback();
    }

    /// <summary>
    /// Each click changes Count by one and rewrites CountText, so the label always matches the
    /// field.
    /// </summary>
    public void ClickAddButton()
    {
        Count++;
        UIHelperExtensions.SetText(CountText, Count.ToString());
    }

    public void ClickSubtractButton()
    {
        Count--;
        UIHelperExtensions.SetText(CountText, Count.ToString());
    }

    /// <summary>
    /// Fills the top-level panels in a fixed order: a Remove button, base-level buildings,
    /// base-level non-building units, summon cards, then Nuke. Only protos with Stars of 1 or less
    /// get a top-level entry; higher levels are reached through the upgrade-chain detail list.
    /// </summary>
    void SetupTopLevelButtons()
    {
        int num = 0;
        // The Remove button selects the build mode named Editor_Trashcan and highlights itself
        // within TopLevelOptionsPanel.
        MenuButton trashButton = CreateMenuButton(TopLevelOptionsPanel, "Trashcan_furniture_icon", "Remove");
        trashButton.GetComponent<Button>().onClick.AddListener(() =>
                                                               {
                                                                   HighlightButton(trashButton, TopLevelOptionsPanel);
                                                                   mBuildModeUX.SetBuildMode("Editor_Trashcan");
                                                               });
        num++;

        ProtoDatabase loadedData = RTSData.LoadedData;
        IEnumerable<ProtoBase> protoBases1 = loadedData.GetProtoInstances<ProtoBuilding>();

        foreach(var protoBase1 in protoBases1)
        {
            ProtoBuilding protoBuilding = (ProtoBuilding) protoBase1;
            // Stars above 1 mark an upgraded level, so a building whose Stars is 2 is skipped here
            // while one with Stars 1 gets a button.
            if(protoBuilding.Stars > 1)
                continue;
            ProtoBuildingUx uxId = (ProtoBuildingUx)protoBuilding.UxId.Proto;
            MenuButton menuButton = CreateMenuButton(TopLevelOptionsPanel, uxId.IconName, protoBase1.Name);
            // foreach gives each iteration its own protoBuilding and menuButton, so every listener
            // acts on the item it was created for.
            menuButton.GetComponent<Button>().onClick.AddListener(() =>
                                                                  {
                                                                      // Items with an upgrade chain open the detail list;
                                                                      // items without one are highlighted and set as the build mode.
                                                                      if(protoBuilding.UpgradeToId.IsNotNull)
                                                                      {
                                                                          TopLevelScrollPanel.SetActive(false);
                                                                          DetailScrollPanel.SetActive(true);
                                                                          mBuildModeUX.SetBuildMode(protoBuilding.Name);
                                                                          SetupDetailButtonsProtoBuilding(protoBuilding.Id);

                                                                          // Index 0 of the rebuilt detail list is the Back
                                                                          // button, so index 1 is the first level of the
                                                                          // chain; it is highlighted only when at least one
                                                                          // level button was added.
                                                                          if(DetailOptionsPanel.childCount>1)
                                                                          {
                                                                              MenuButton highlightButton = DetailOptionsPanel.GetChild(1).gameObject.GetComponent<MenuButton>();
                                                                              HighlightButton(highlightButton, DetailOptionsPanel);
                                                                          }
                                                                      }
                                                                      else
                                                                      {
                                                                          HighlightButton(menuButton, TopLevelOptionsPanel);
                                                                          mBuildModeUX.SetBuildMode(protoBuilding.Name);
                                                                      }
                                                                  });
            ++num;
        }

        IEnumerable<ProtoBase> protoBases2 = RTSData.LoadedData.GetProtoInstances<ProtoUnit>();

        foreach(var protoBase2 in protoBases2)
        {
            ProtoUnit protoUnit = (ProtoUnit) protoBase2;
            if (protoUnit.Stars > 1)
                continue;
            // Units carrying the Building tag are left out, so the unit list holds only
            // non-building units.
            if(protoUnit.Tags[ProtoUnitTag.Building])
                continue;
            ProtoUnitUx uxId = (ProtoUnitUx)protoUnit.UxId.Proto;
            // Units without a ProtoUnitUx get no button, since the icon name comes from that UX
            // proto.
            if (uxId == null)
                continue;
            MenuButton menuButton = CreateMenuButton(TopLevelOptionsPanelUnits, uxId.IconName, protoBase2.Name);
            menuButton.GetComponent<Button>().onClick.AddListener(() =>
                                                                  {
                                                                      if(protoUnit.UpgradeToId.IsNotNull)
                                                                      {
                                                                          TopLevelScrollPanel.SetActive(false);
                                                                          DetailScrollPanel.SetActive(true);
                                                                          mBuildModeUX.SetBuildMode(protoUnit.Name);
                                                                          SetupDetailButtonsProtoUnit(protoUnit.Id);

                                                                          if (DetailOptionsPanel.childCount > 1)
                                                                          {
                                                                              MenuButton highlightButton = DetailOptionsPanel.GetChild(1).gameObject.GetComponent<MenuButton>();
                                                                              HighlightButton(highlightButton, DetailOptionsPanel);
                                                                          }
                                                                      }
                                                                      else
                                                                      {
                                                                          HighlightButton(menuButton, TopLevelOptionsPanel);
                                                                          mBuildModeUX.SetBuildMode(protoUnit.Name);
                                                                      }

                                                                  });
            ++num;
        }

        // Do the Cards now
        IEnumerable<ProtoBase> protoBasesCards = RTSData.LoadedData.GetProtoInstances<ProtoCard>();

        foreach(var cardProto in protoBasesCards)
        {
            ProtoCard protoCard   = (ProtoCard)cardProto;
            // A card is listed only when both its unit and its spell tag bits are set; a card
            // missing either one is skipped.
            if(!protoCard.TagBits[(int)(ProtoCard.Tags.unit)] || !protoCard.TagBits[(int)ProtoCard.Tags.spell])
                continue; // not Summoning and an unit only ability

            // The level-1 unit decides whether the card opens a detail list, so a card with no
            // level-1 unit gets no button.
            ProtoUnit protoUnit = protoCard.TryGetUnitForLevel(1);
            if (protoUnit == null)
                continue;

            // Summon buttons take the card's UX icon and friendly name, not the unit's.
            MenuButton menuButton = CreateMenuButton(TopLevelOptionsPanelSummons, ((ProtoCardUX)protoCard.UxId.Proto).Icon, ((ProtoCardUX)protoCard.UxId.Proto).FriendlyName);
            menuButton.GetComponent<Button>().onClick.AddListener(() =>
                                                                  {
                                                                      // Unlike buildings and units, a summon click sets no
                                                                      // build mode here; the mode is set only when a level
                                                                      // in the detail list is picked.
                                                                      if(protoUnit.UpgradeToId.IsNotNull)
                                                                      {
                                                                          TopLevelScrollPanel.SetActive(false);
                                                                          DetailScrollPanel.SetActive(true);
                                                                          SetupDetailButtonsProtoCard(protoCard.Id);

                                                                          if(DetailOptionsPanel.childCount > 1)
                                                                          {
                                                                              MenuButton highlightButton = DetailOptionsPanel.GetChild(1).gameObject.GetComponent<MenuButton>();
                                                                              HighlightButton(highlightButton, DetailOptionsPanel);
                                                                          }
                                                                      }
                                                                      else
                                                                      {
                                                                          HighlightButton(menuButton, TopLevelOptionsPanel);
                                                                      }

                                                                  });
            ++num;
        }

        // Nuke is added last, after all proto lists, and calls
        // RTSBuilderUXHelpers.NukeBuilderWorld directly without touching the build mode or
        // highlights.
        MenuButton nukeButton = CreateMenuButton(TopLevelOptionsPanel, "Icon_Nuke", "Nuke");
        nukeButton.GetComponent<Button>().onClick.AddListener(() =>
                                                              {
                                                                  RTSBuilderUXHelpers.NukeBuilderWorld();
                                                              });
        num++;
    }

    /// <summary>
    /// Flips Attacker and relabels Team to match; starting from the default true, the first click
    /// shows Defender.
    /// </summary>
    public void ClickTeamButton()
    {
        Attacker = !Attacker;

        if(Attacker)
            Team.text = "Attacker";
        else
            Team.text = "Defender";

    }

    /// <summary>
    /// Sends a DebugAttackSelfCommand with SandboxMode set through Anvil.UxManager, passing null as
    /// the second argument.
    /// </summary>
    public void ClickBattleButton()
    {
        Anvil.UxManager.ProcessBuilderCommand(new DebugAttackSelfCommand
                                              {
                                                  SandboxMode = true
                                              }, null);
    }

    /// <summary>
    /// Replaces the detail list with a Back button followed by one button per level of the
    /// building's upgrade chain, starting at buildingId and following UpgradeToId.
    /// </summary>
    void SetupDetailButtonsProtoBuilding(ProtoId buildingId)
    {
        TopLevelScrollPanel.SetActive(false);
        TopLevelOptionsPanel.gameObject.SetActive(false);
        DetailScrollPanel.SetActive(true);
        DetailOptionsPanel.gameObject.SetActive(true);

        // Each child is detached before Destroy because Unity removes the object only at the end
        // of the frame; without SetParent(null) childCount would not fall, this loop would not
        // end, and GetChild(1) in the caller would find an old button.
        while(DetailOptionsPanel.childCount > 0)
        {
            Transform child = DetailOptionsPanel.GetChild(0);
            child.SetParent(null);
            Destroy(child.gameObject);
        }

        // Restores the width stored in Setup, anchored to the parent's left edge, before the new
        // buttons are added.
        DetailOptionsPanel.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, mStartingDetailWidth);

        MenuButton backButton = CreateMenuButton(DetailOptionsPanel, "Icon_Upgrade", "Back");
        // Back restores the top-level view, clears every top-level highlight and sets the build
        // mode to null, so no placement choice stays selected.
        backButton.GetComponent<Button>().onClick.AddListener(() =>
                                                              {
                                                                  TopLevelScrollPanel.SetActive(true);
                                                                  DetailScrollPanel.SetActive(false);
                                                                  TopLevelOptionsPanel.gameObject.SetActive(true);
                                                                  HighlightButton(null, TopLevelOptionsPanel);

                                                                  mBuildModeUX.SetBuildMode(null);
                                                              });

        ProtoBuilding building = (ProtoBuilding)buildingId.Proto;

        // Ids already given a button; checking the next UpgradeToId against them stops the walk if
        // a chain loops back on itself.
        List<ProtoId> buildingIds = new List<ProtoId>();

        while(building != null)
        {
            ProtoBuildingUx uxId = (ProtoBuildingUx) building.UxId.Proto;
            // The label joins the proto name and its Stars, so a level-2 proto named Tower reads
            // Tower Lvl 2.
            MenuButton menuButton = CreateMenuButton(DetailOptionsPanel, uxId.IconName, building.Name+" Lvl "+building.Stars);

            // Copying the id into a per-iteration local lets each listener keep its own level,
            // since building is reassigned as the loop walks on.
            ProtoId id = building.Id;

            menuButton.GetComponent<Button>().onClick.AddListener(() =>
                                                                  {
                                                                      HighlightButton(menuButton, DetailOptionsPanel);
                                                                      mBuildModeUX.SetBuildMode(id.Name);
                                                                  });

            buildingIds.Add(id);

            // Trace for a chain A to B to C: after A and B are added, C is loaded; if C's
            // UpgradeToId pointed back to A, A is already listed, so building becomes null and the
            // loop ends with three level buttons. The as cast also yields null, and ends the walk,
            // when the next proto is not a building.
            if(!buildingIds.Contains(building.UpgradeToId))
            {
                building = building.UpgradeToId.Proto as ProtoBuilding;
            }
            else
            {
                building = null;
            }
        }

        // Layout runs once, after every button exists, so the panel arranges the final set.
        DetailOptionsPanel.GetComponent<AutoLayout>().LayoutChildren();
    }

    /// <summary>
    /// Walks a unit's upgrade chain into the detail list, with the same clearing, width reset, Back
    /// button and loop guard as the building version.
    /// </summary>
    void SetupDetailButtonsProtoUnit(ProtoId buildingId)
    {
        while(DetailOptionsPanel.childCount > 0)
        {
            Transform child = DetailOptionsPanel.GetChild(0);
            child.SetParent(null);
            Destroy(child.gameObject);
        }

        DetailOptionsPanel.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, mStartingDetailWidth);

        MenuButton backButton = CreateMenuButton(DetailOptionsPanel, "Icon_Upgrade", "Back");
        backButton.GetComponent<Button>().onClick.AddListener(() =>
                                                              {
                                                                  TopLevelScrollPanel.SetActive(true);
                                                                  DetailScrollPanel.SetActive(false);
                                                                  // Back here re-shows the unit and summon panels,
                                                                  // which this method and the card version hide.
                                                                  TopLevelOptionsPanelUnits.gameObject.SetActive(true);
                                                                  TopLevelOptionsPanelSummons.gameObject.SetActive(true);
                                                                  HighlightButton(null, TopLevelOptionsPanel);
                                                                  mBuildModeUX.SetBuildMode(null);
                                                              });

        ProtoUnit building = (ProtoUnit)buildingId.Proto;

        List<ProtoId> buildingIds = new List<ProtoId>();

        while(building != null)
        {
            ProtoUnitUx uxId = (ProtoUnitUx) building.UxId.Proto;
            MenuButton menuButton = CreateMenuButton(DetailOptionsPanel, uxId.IconName, building.Name+" Lvl "+building.Stars);

            ProtoId id = building.Id;

            menuButton.GetComponent<Button>().onClick.AddListener(() =>
                                                                  {
                                                                      HighlightButton(menuButton, DetailOptionsPanel);
                                                                      mBuildModeUX.SetBuildMode(id.Name);
                                                                  });

            buildingIds.Add(id);

            if(!buildingIds.Contains(building.UpgradeToId))
            {
                building = (ProtoUnit)building.UpgradeToId.Proto;
            }
            else
            {
                building = null;
            }
        }

        DetailOptionsPanel.GetComponent<AutoLayout>().LayoutChildren();


        // Visibility switches after layout in this method, and the top-level unit panel is hidden
        // along with the scroll view.
        TopLevelScrollPanel.SetActive(false);
        TopLevelOptionsPanelUnits.gameObject.SetActive(false);
        DetailScrollPanel.SetActive(true);
        DetailOptionsPanel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Fills the detail list from a card's levels rather than from an upgrade chain: one button per
    /// level from 1 up to but not including MaxStars, so MaxStars 4 gives Back plus levels 1, 2 and
    /// 3.
    /// </summary>
    void SetupDetailButtonsProtoCard(ProtoId cardId)
    {
        while(DetailOptionsPanel.childCount > 0)
        {
            Transform child = DetailOptionsPanel.GetChild(0);
            child.SetParent(null);
            Destroy(child.gameObject);
        }

        DetailOptionsPanel.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, mStartingDetailWidth);

        MenuButton backButton = CreateMenuButton(DetailOptionsPanel, "Icon_Upgrade", "Back");
        backButton.GetComponent<Button>().onClick.AddListener(() =>
                                                              {
                                                                  TopLevelScrollPanel.SetActive(true);
                                                                  DetailScrollPanel.SetActive(false);

                                                                  TopLevelOptionsPanelSummons.gameObject.SetActive(true);
                                                                  TopLevelOptionsPanelUnits.gameObject.SetActive(true);

                                                                  HighlightButton(null, TopLevelOptionsPanel);
                                                                  mBuildModeUX.SetBuildMode(null);
                                                              });
        // cardId must refer to a ProtoCard; the as cast gives null otherwise, and reading MaxStars
        // would then throw.
        ProtoCard cardPrto = cardId.Proto as ProtoCard;

        List<ProtoId> protoIds = new List<ProtoId>();

        for(int level = 1; level < cardPrto.MaxStars; level++)
        {
            // Both lookups use the same level; protoUnit must be non-null for every level in range
            // because its Id is read below.
            ProtoUnit       protoUnit   = cardPrto.TryGetUnitForLevel(level);
            ProtoAbility    protoAbility = cardPrto.TryGetAbilityForLevel(level);

            ProtoCardUX uxId = (ProtoCardUX) cardPrto.UxId.Proto;
            MenuButton menuButton = CreateMenuButton(DetailOptionsPanel, uxId.Icon, uxId.FriendlyName+" Lvl "+level);

            ProtoId id = protoUnit.Id;

            // Picking a level sets the build mode to that level's ability name, captured per
            // iteration, not to the unit's name.
            menuButton.GetComponent<Button>().onClick.AddListener(() =>
                                                                  {
                                                                      HighlightButton(menuButton, DetailOptionsPanel);
                                                                      mBuildModeUX.SetBuildMode(protoAbility.Name);
                                                                  });

            protoIds.Add(id);
        }

        DetailOptionsPanel.GetComponent<AutoLayout>().LayoutChildren();

        // Hides both the unit and summon top-level panels, which the Back button shows again.
        TopLevelScrollPanel.SetActive(false);
        TopLevelOptionsPanelUnits.gameObject.SetActive(false);
        TopLevelOptionsPanelSummons.gameObject.SetActive(false);
        DetailScrollPanel.SetActive(true);
        DetailOptionsPanel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Instantiates ButtonPrefab under the panel and fills in its icon and title; the prefab must
    /// carry a MenuButton with Highlight, Icon and Title set, and each new button starts
    /// unhighlighted.
    /// </summary>
    MenuButton CreateMenuButton(RectTransform panel, string iconName, string title)
    {
        GameObject buttonObject = Instantiate(ButtonPrefab);
        buttonObject.GetComponent<RectTransform>().SetParent(panel);

        MenuButton   menuButton = buttonObject.GetComponent<MenuButton>();
        menuButton.Highlight.SetActive(false);
        menuButton.Icon.sprite   =  UIManager.GetUISpriteByName(iconName);
        menuButton.Title.text    = title;

        return menuButton;
    }

    /// <summary>
    /// Clears the highlight on every child of panel, then lights only highlightButton; passing null
    /// just clears them. Each child is read as a MenuButton, so the panel must hold only buttons
    /// made by CreateMenuButton.
    /// </summary>
    void HighlightButton(MenuButton highlightButton, RectTransform panel)
    {
        for(int i = 0; i < panel.childCount; i++)
        {
            Transform child = panel.GetChild(i);
            MenuButton menuButton = child.gameObject.GetComponent<MenuButton>();

            menuButton.Highlight.SetActive(false);

        }

        if(highlightButton != null)
            highlightButton.Highlight.SetActive(true);
    }

    public override void Cleanup()
    {
    }

    protected override void Update()
    {
        base.Update();
    }

    /// <summary>
    /// Editing is turned on after the base dialog is shown, and HackCanvasGroup stops blocking
    /// raycasts so its graphics no longer catch pointer input.
    /// </summary>
    public override void Show()
    {
        base.Show();

        mBuildModeUX.SetEditing(true);

        HackCanvasGroup.blocksRaycasts = false;
    }

    /// <summary>
    /// Editing is switched off before the base hide runs, the reverse of the order in Show.
    /// </summary>
    public override void Hide()
    {
        mBuildModeUX.SetEditing(false);

        base.Hide();
    }

    public override void OnFocused()
    {
        base.OnFocused();
    }


    /// <summary>
    /// The build mode is cleared before the base exit handling, so the last chosen mode is not kept
    /// after the overlay closes.
    /// </summary>
    public override void OnExitButtonClicked()
    {
        mBuildModeUX.SetBuildMode(null);
        base.OnExitButtonClicked();
    }

    /// <summary>
    /// Deletes the object selected in build mode by its SimID through a DebugDeleteBuildingCommand,
    /// then clears the selection; with nothing selected it returns without sending anything.
    /// </summary>
    public void OnRemoveObjectButtonClicked()
    {
        RTSBuilderObjectUX selectedObject = mBuildModeUX.mSelectedObject;
        if(selectedObject == null) return;
        Anvil.UxManager.ProcessBuilderCommand(new DebugDeleteBuildingCommand(selectedObject.SimID), null);
        mBuildModeUX.SetSelectedObject(null, false, false, true, false);
    }
}
