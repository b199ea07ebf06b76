/*
 * Fills the tabs of a building codex dialog. PopulatePlaceableCards takes every card tagged as a
 * building and keeps only the level-1 proto of a one-star building. It groups these by foundation
 * cap type and drops hidden cards, god towers that don't belong to the current god, and temples
 * already linked to another instance. It then sorts each tab so that buildings with build
 * allowance left come first, and PopulateContainer resizes each tab's container and sets up every
 * button as informational. Setup and SetupFromData both repopulate and hide the count markers, and
 * SetupFromData also selects a tab by name.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;

public class CodexPlaceBuildingDialogReplacement : DialogBase
{
	/// <summary>
	/// The members are in tab order, and numTabs gives the number of tab lists.
	/// </summary>
	protected enum CodexTabs
	{
		Tiny, 
		Economy, 
		Medium, 
		Defense, 
		Huge, 
		Temple, 
		numTabs
	}

	public TabControl TabController;
	public GameObject BuildingButtonPrefab;

	public List<RectTransform> Containers;
	public List<RectTransform> CountMarkers;
	public Text NumberOfBuilders;
	public int AvailToBuild;

	protected List<int> mNumAvailableSpots;
	protected List<int> mNumAvailableCards;

	public override void Setup(object setupData, System.Action callback)
	{
		PopulatePlaceableCards();
		// Reset counts
		for (int i = 0; i < CountMarkers.Count; ++i)
		{
			if(CountMarkers[i] != null)
			{
				CountMarkers[i].gameObject.SetActive(false);
			}
		}
		

		if (callback != null) callback();
	}

	public override void SetupFromData(string type, string data, System.Action callback)
	{
		PopulatePlaceableCards();
		// Reset counts
		for (int i = 0; i < CountMarkers.Count; ++i)
		{
			if(CountMarkers[i] != null)
			{
				CountMarkers[i].gameObject.SetActive(false);
			}
		}
		// data must be the exact name of a member. Enum.Parse throws for any other string.
		CodexTabs tab = (CodexTabs)System.Enum.Parse(typeof(CodexTabs),data);
		// The tab index equals the enum value.
		TabController.SelectTab((int)tab);

		if (callback != null) callback();
	}

	private void PopulatePlaceableCards()
	{
		var builderSim = Anvil.BuilderSim;
		var cardManager = builderSim.CardManager;

		// Allocated with one zero entry for each cap tag.
		mNumAvailableCards = new List<int>();
		for (int i = 0; i < ProtoBuilding.CapTags.Length; ++i)
		{
			mNumAvailableCards.Add(0);
		}

		List<ProtoCard> allBuildingCards = cardManager.GetAllCardsWithTag(ProtoCard.Tags.building, null);

		List<List<ProtoCard>> placeableCards = new List<List<ProtoCard>>();

		// A player pref allows hidden cards to be shown
		bool showAllCards = PlayerPrefs.GetInt("ShowHiddenCards", 0) != 0;

		for(int i = 0; i < (int)CodexTabs.numTabs; ++i)
		{
			placeableCards.Add(new List<ProtoCard>());
		}

		// Stays ProtoId.Null when there is no current god, and then every god tower card is
		// skipped.
		ProtoId godTowerProtoId = ProtoId.Null;
		var god = builderSim.GetCurrentGod();
		if(god != null)
		{
			godTowerProtoId = god.GodTowerId;
		}

		for(int i = 0; i < allBuildingCards.Count; ++i)
		{
			ProtoBuilding building = allBuildingCards[i].GetProtoForLvl(1) as ProtoBuilding;
			// Check if current building matches the filter
			if(building != null)
			{
				ProtoBuilding.CapType type = ProtoBuilding.GetCapTypeFromString(building.FoundationName);
				// Cards are bucketed by the cap type's integer value, so that value selects the
				// tab list.
				List<ProtoCard> currentList = placeableCards[(int)type];

				// Without the player pref, cards flagged Hidden are skipped.
				if (!showAllCards && allBuildingCards[i].Hidden) continue;

				if(building.Stars == 1)
				{
					// Filter out god tower
					if (building.Family.Contains("god tower"))
					{
						if (!godTowerProtoId.IsNotNull) continue;
						if (!allBuildingCards[i].Id.Equals(godTowerProtoId)) continue;
					}

					var firstInstance = builderSim.CardManager.GetFirstInstanceofProtoID(allBuildingCards[i].Id);
					// Temples are skipped only when this card already has a first instance with
					// associated instances.
					if (building.Family.Contains("temple") && (firstInstance != null && firstInstance.AssociatedInstanceIds.Count > 0))
					{
						continue;
					}
					
					currentList.Add(allBuildingCards[i]);
				}
			}
		}

		// Only tabs that have a container are sorted and filled.
		for (int i = 0; i < Containers.Count; ++i)
		{
			if (Containers[i] == null) continue;
			// Sort buildings so all buildings that can be built are first
			placeableCards[i].Sort((ProtoCard a, ProtoCard b)=>
			{
				ProtoCardUX aUX = (ProtoCardUX)a.UxId.Proto;
				// The count left to build is the limit for the current temple level minus the
				// buildings already using that limit id. For example, a limit of 3 with 1 built
				// gives 2, which ranks ahead of a limit of 2 with 2 built, which gives 0.
				int currentLevel = builderSim.GetTempleLevel();
				int aNumLeftToBuild = 0;
				ProtoBuilding aBuildingProto = (ProtoBuilding)a.GetProtoForLvl(1);
				ProtoId aBuildingLimitId = aBuildingProto.BuildLimitId;
				// A building with no limit id keeps a count of 0, so it ranks with the buildings
				// that are not buildable.
				if(aBuildingLimitId.IsNotNull)
				{
					ProtoBuildLimits aBuildingLimitProto = (ProtoBuildLimits)aBuildingLimitId.Proto;
					if(aBuildingLimitProto != null)
					{
						aNumLeftToBuild = aBuildingLimitProto.BuildingLimitForLevel(currentLevel);
					}
					aNumLeftToBuild -= builderSim.GetBuildingsOfLimitId(aBuildingLimitId).Count;
				}

				ProtoCardUX bUX = (ProtoCardUX)b.UxId.Proto;
				int bNumLeftToBuild = 0;
				ProtoBuilding bBuildingProto = (ProtoBuilding)b.GetProtoForLvl(1);
				ProtoId bBuildingLimitId = bBuildingProto.BuildLimitId;
				if(bBuildingLimitId.IsNotNull)
				{
					ProtoBuildLimits bBuildingLimitProto = (ProtoBuildLimits)bBuildingLimitId.Proto;
					if(bBuildingLimitProto != null)
					{
						bNumLeftToBuild = bBuildingLimitProto.BuildingLimitForLevel(currentLevel);
					}
					bNumLeftToBuild -= builderSim.GetBuildingsOfLimitId(bBuildingLimitId).Count;
				}

				// Only the buildable/unbuildable split is ordered. List.Sort is not stable, so
				// cards within each group have no guaranteed order.
				if(aNumLeftToBuild > 0 && bNumLeftToBuild > 0)
				{
					return 0;
				}
				else if(aNumLeftToBuild > 0 && bNumLeftToBuild <= 0)
				{
					return -1;
				}
				else if(aNumLeftToBuild <= 0 && bNumLeftToBuild > 0)
				{
					return 1;
				}
				return 0;
			});

			PopulateContainer(Containers[i], placeableCards[i]);
		}
	}

	private void SetCountMarker(RectTransform countMarker,int value)
	{
		// Sets the marker's first child text to "!" and shows the marker only for a positive
		// value.
		if(countMarker == null) return;
			
		Text countMarkerText = countMarker.transform.GetChild(0).GetComponent<Text>();
		if(countMarkerText != null)
		{
			countMarkerText.text = "!";
		}

		countMarker.gameObject.SetActive(value > 0);
	}

	private void PopulateContainer(RectTransform container, List<ProtoCard> cards)
	{
		int numCards = cards.Count;
		GameObject socketPrefab = BuildingButtonPrefab;

		// Trim container
		while(container.childCount > numCards)
		{
			var extraButton = container.GetChild(numCards);
			// Destroy is deferred to the end of the frame. Detaching first lowers childCount right
			// away, so this loop can end.
			extraButton.SetParent(null);
			Destroy(extraButton.gameObject);
		}

		// Fill container
		for(int i = container.childCount; i < numCards; ++i)
		{
			GameObject newObject = GameObject.Instantiate(socketPrefab) as GameObject;
			var rectTransform = newObject.GetComponent<RectTransform>();
			rectTransform.SetParent(container, false);
		}

		// Set contents
		for(int i = 0; i < numCards; ++i)
		{
			GameObject button = container.GetChild(i).gameObject;
			ProtoCard card = cards[i];
			ProtoBuilding building = card.GetProtoForLvl(1) as ProtoBuilding;
			button.name = "button_" + card.Name;
			BuilderButton script = button.GetComponent<BuilderButton>();
			BuilderButton.SocketStates disambiguation = BuilderButton.SocketStates.informational;

			// Every button is set up as informational for level 1.
			script.Setup(disambiguation, card, (ProtoCardUX)card.UxId.Proto, (string)((ProtoCardUX)card.UxId.Proto).FriendlyName, building, 1, 0);
		}
	}

	public override void OnExitButtonClicked()
	{
		BFAudioManager.PlaySound("ui_button_close");
		base.OnExitButtonClicked();
	}

	public override void Show()
	{
		base.Show();
		// Removes the loading screen, with a 0.5 argument, once the dialog is shown.
		UIManager.Instance.PopLoadScreen(0.5f);
	}

	public override void OnFocused()
	{
		base.OnFocused();
	}
}
