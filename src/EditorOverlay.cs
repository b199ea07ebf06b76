/*
 * Drives a builder editor overlay whose buttons pick what the RTSBuildModeUX passed to Setup
 * places or removes. The top panel lists a remove tool, starter buildings and a nuke action.
 * Picking a building that has an upgrade chain swaps to a detail panel with a Back button and one
 * button per level. Show and Hide switch the build mode UX's editing state, and exiting clears the
 * build mode.
 */
using System;
using System.Collections.Generic;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.UX.RTS;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class EditorOverlay : DialogBase
{
	public GameObject TopLevelScrollPanel;
	public GameObject DetailScrollPanel;
	public RectTransform TopLevelOptionsPanel;
	public RectTransform DetailOptionsPanel;
	public GameObject ButtonPrefab;
	public CanvasGroup HackCanvasGroup;

	private RTSBuildModeUX			_buildModeUX;
	/// <summary>
	/// The detail panel width captured in Setup, used to reset the panel before each rebuild.
	/// </summary>
	private float					_startingDetailWidth;
	
	public override void Setup(object setupData, Action callback)
	{
		_buildModeUX = (RTSBuildModeUX)setupData;
		
		SetupTopLevelButtons();
		TopLevelScrollPanel.SetActive(true);
		DetailScrollPanel.SetActive(false);
		
		_startingDetailWidth = DetailOptionsPanel.rect.width;

		if (callback != null)
			callback();
	}
	
	private void SetupTopLevelButtons()
	{
		int buildingCount = 0;
		
		MenuButton menuTrashButton = CreateMenuButton(TopLevelOptionsPanel, "Trashcan_furniture_icon", "Remove");
		menuTrashButton.GetComponent<Button>().onClick.AddListener(
			() =>
			{	
				HighlightButton(menuTrashButton, TopLevelOptionsPanel);
				_buildModeUX.SetBuildMode("Editor_Trashcan");
			});
		++buildingCount;		
		
		var protoBuildings = RTSData.LoadedData.GetProtoInstances<ProtoBuilding>();
		foreach (var protoBase in protoBuildings)
		{
			var protoBuilding = (ProtoBuilding) protoBase;
			
			// Skips buildings above one star, and buildings with no card unless their family
			// contains "expansion". Chest slot families and foundations are kept either way: a
			// two-star building with a card is skipped, while a two-star foundation is listed.
			if (protoBuilding.Stars > 1 || (protoBuilding.AssociatedProtoCard == null && !protoBuilding.Family.Contains("expansion")))
			{
				if (!protoBuilding.Family.Contains("chest_slot") && !protoBuilding.IsFoundation)
					continue;
			}
			
			var protoBuildingUx = (ProtoBuildingUx) protoBuilding.UxId.Proto;
			var button = CreateMenuButton(TopLevelOptionsPanel, protoBuildingUx.IconName, protoBuilding.Name);
			button.GetComponent<Button>().onClick.AddListener(() =>
			{
				// Child 1 is highlighted because child 0 is the Back button, so the first level
				// starts out selected.
				if (protoBuilding.UpgradeToId.IsNotNull)
				{
					TopLevelScrollPanel.SetActive(false);
					DetailScrollPanel.SetActive(true);
					_buildModeUX.SetBuildMode(protoBuilding.Name);
					SetupDetailButtons(protoBuilding.Id);
					if (DetailOptionsPanel.childCount > 1)
					{
						var child = DetailOptionsPanel.GetChild(1);
						var button1 = child.gameObject.GetComponent<MenuButton>();
						HighlightButton(button1, DetailOptionsPanel);
					}
				}
				else
				{
					HighlightButton(button, TopLevelOptionsPanel);
					_buildModeUX.SetBuildMode(protoBuilding.Name);
				}
			});
						
			++buildingCount;
		}
		
		MenuButton nukeButton = CreateMenuButton(TopLevelOptionsPanel, "Icon_Nuke", "Nuke");
		nukeButton.GetComponent<Button>().onClick.AddListener(
			() =>
			{
				RTSBuilderUXHelpers.NukeBuilderWorld();
			});
		++buildingCount;
	}

	private void SetupDetailButtons(ProtoId buildingId)
	{
		// Destroy is deferred to the end of the frame, so without SetParent(null) childCount would
		// never drop and this loop would not end.
		while (DetailOptionsPanel.childCount > 0)
		{
			var child = DetailOptionsPanel.GetChild(0);
			child.SetParent(null);
			Object.Destroy(child.gameObject);
		}
		
		// Restores the width captured in Setup so each rebuild starts from the same size.
		DetailOptionsPanel.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, _startingDetailWidth);
		
		MenuButton buttonBack = CreateMenuButton(DetailOptionsPanel, "Icon_Upgrade", "Back");
		buttonBack.GetComponent<Button>().onClick.AddListener(
			() =>
			{
				TopLevelScrollPanel.SetActive(true);
				DetailScrollPanel.SetActive(false);
				HighlightButton(null, TopLevelOptionsPanel);
				_buildModeUX.SetBuildMode(null);
			});		

		var seenIds = new List<ProtoId>();
		// Walks the upgrade chain from the chosen building, adding one button per level. seenIds
		// stops the walk if an upgrade id loops back, and a next id that is not a ProtoBuilding
		// ends it.
		var protoBuilding = (ProtoBuilding) buildingId.Proto; // current building
		while (protoBuilding != null)
		{
			var protoBuildingUx = (ProtoBuildingUx) protoBuilding.UxId.Proto;
			var button = CreateMenuButton(DetailOptionsPanel, protoBuildingUx.IconName, protoBuilding.Name + " Lvl " + protoBuilding.Stars);
			// Copied to a local so each listener keeps its own level's id while protoBuilding
			// moves on.
			var protoId = protoBuilding.Id;
			button.GetComponent<Button>().onClick.AddListener(() =>
			{
				HighlightButton(button, DetailOptionsPanel);
				_buildModeUX.SetBuildMode(protoId.Name);
			});
			seenIds.Add(protoId);
						
			if (seenIds.Contains(protoBuilding.UpgradeToId))
				protoBuilding = null;
			else
				protoBuilding = protoBuilding.UpgradeToId.Proto as ProtoBuilding;
		}
		DetailOptionsPanel.GetComponent<AutoLayout>().LayoutChildren();
	}
	
	private MenuButton CreateMenuButton(RectTransform panel, string iconName, string title)
	{
		var menuButtonGo = Object.Instantiate(ButtonPrefab);
		menuButtonGo.GetComponent<RectTransform>().SetParent(panel);

		var menuButton = menuButtonGo.GetComponent<MenuButton>();
		menuButton.Highlight.SetActive(false);
		menuButton.Icon.sprite = UIManager.GetUISpriteByName(iconName);
		menuButton.Title.text = title;
		
		return menuButton;
	}
	
	/// <summary>
	/// Clears the highlight on every child of the panel, then lights the given button; passing null
	/// just clears them all. Every child must carry a MenuButton.
	/// </summary>
	private void HighlightButton(MenuButton highlightButton, RectTransform panel)
	{
		for (int i = 0; i < panel.childCount; ++i)
		{
			var button = panel.GetChild(i);
			var menuButton = button.gameObject.GetComponent<MenuButton>();
			menuButton.Highlight.SetActive(false);
		}
		
		if (highlightButton != null)
			highlightButton.Highlight.SetActive(true);
	}

	public override void Cleanup()
	{
	}

	protected override void Update()
	{
		base.Update();
	}

	public override void Show()
	{
		base.Show();
		_buildModeUX.SetEditing(true);
		// Turning off raycast blocking on HackCanvasGroup keeps it from catching input while
		// editing.
		HackCanvasGroup.blocksRaycasts = false;
	}

	public override void Hide()
	{
		_buildModeUX.SetEditing(false);
		base.Hide();
	}

	public override void OnFocused()
	{
		base.OnFocused();
	}

	public override void OnExitButtonClicked()
	{
		// Clears the build mode so no tool stays armed after exit.
		_buildModeUX.SetBuildMode(null);
		base.OnExitButtonClicked();
	}
}
