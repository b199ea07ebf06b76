/*
 * Fills a dialog describing a campaign map battle: its name, description, gold and wood rewards,
 * XP, a chest preview, the card items that can drop, and whether the battle is locked. Setup takes
 * a SetupState carrying battle instance data, while SetupFromData looks the map up from the string
 * it is given. Both then walk the map's placed buildings, adding their gold, wood and reward
 * tables to the totals. AddToActualItems flattens nested random tables into a distinct list of
 * card ids, and one reward icon is instantiated for each id. Battle and OnInstaWinClicked then
 * start or instantly resolve the fight against the map stored in Map.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using EVVONEX;
using EVVONEX.Anvil;
using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using ProtoData = EVVONEX.PELMEVEL.RTS.ProtoData;
using TMPro;
using UnityEngine.UI;

public class EnemyDetailDialog : DialogBase
{
    /// <summary>
    /// Payload passed to Setup; the ProtoMapId inside BattleData selects the map the dialog shows.
    /// </summary>
    public sealed class SetupState
    {
        public RTSBattleInstanceData BattleData;
        public int WorldMapBattleId;
        public ProtoData.ProtoId ProtoMapNodeId;
    }

    public TextMeshProUGUI Name;
    public TextMeshProUGUI CostText;
    public Image CostIcon;
    public TextMeshProUGUI CooldownText;
    public TextMeshProUGUI BattleText;
    public TextMeshProUGUI RewardGoldLabel;
    public Image RewardGoldIcon;
    public TextMeshProUGUI RewardWoodLabel;
    public Image RewardWoodIcon;

    public Color BattleColor;
	public Color OnCooldownColor;

    public BFButton BattleButton;

	public TextMeshProUGUI UnlockText;

	public BFButton InstaWinButton;

	string mMapName;

	/// <summary>
	/// Distinct card ids that can be won. AddToActualItems fills it, and each entry becomes one
	/// reward icon.
	/// </summary>
	List<ProtoData.ProtoId> ActualItems = new List<ProtoData.ProtoId>();

	/// <summary>
	/// Built from the map only on the PvE path; OnInstaWinClicked sends it only if it exists.
	/// </summary>
	EVVONEX.PELMEVEL.RTS.DebugInstantWinLocalBattle mDebugInstantWinLocalBattleCommand;

    public GameObject MaterialPrefab;
    public Transform MaterialParent;

    public TextMeshProUGUI MapDescription;
    public GameObject MainPanel;

    public Image ResourceIcon;

    public GameObject ChestSquare;
    public Image ChestIcon;
    public TextMeshProUGUI ChestName;

    public GameObject XPSquare;
    public TextMeshProUGUI XPCount;

	/// <summary>
	/// Running reward totals: the map's base reward plus every placed building's positive gold or
	/// wood reward, written to the reward labels.
	/// </summary>
	public int TotalGold;
	public int TotalWood;

    public ProtoData.ProtoMap Map { get; set; }

    public RTSBattleInstanceData Bid { get; set; }



   

    /// <summary>
    /// Entry point from the dialog system. The as-cast yields null for anything that is not a
    /// SetupState, and the overload reads state.BattleData without checking for null.
    /// </summary>
    public override void Setup(object setupData, Action callback)
    {
        Setup(setupData as SetupState, callback);
    }
    void Setup(SetupState state, Action callback)
    {
        RTSBuilderSim builder = Anvil.BuilderSim;

        Bid = state.BattleData;
        // The cast assumes the proto behind ProtoMapId is a ProtoMap; any other proto type throws
        // InvalidCastException.
        Map = (ProtoData.ProtoMap)Bid.ProtoMapId.Proto;
        var LootedItems = new List<ProtoData.ProtoRandomItem>();


        // figure out rewards here

        


		ResourceIcon.sprite = UIManager.GetSpriteForResource(Map.ResourceToReward);

		// A PvP battle skips the reward, chest and lock logic below; every other battle type takes
		// the PvE path against Map.
		switch (Bid.BattleType)
		{
			case RTSBattleInstanceData.BattleTypes.PVP:
			{
			}
			break;

			// PvE
			default:
			{
				mDebugInstantWinLocalBattleCommand = new EVVONEX.PELMEVEL.RTS.DebugInstantWinLocalBattle(Map);

                mMapName = Map.FriendlyName;
                

				if (Map != null)
				{
					// A cleared map pays its secondary rewards instead. For example, with
					// ResourceReward 100 and SecondaryResourceReward 40, a repeat run starts
					// TotalGold at 40 before building rewards are added.
					bool completedMap = builder.CampaignMapHasBeenCleared(Map.Id);
					TotalGold = completedMap ? Map.SecondaryResourceReward : Map.ResourceReward;
					TotalWood = completedMap ? Map.SecondaryResourceReward2 : Map.ResourceReward2;


					// Interim values only: the same labels are set again at the end of Setup,
					// after building rewards are added.
					RewardGoldLabel.SetText(string.Format("+{0}", TotalGold));
					RewardWoodLabel.SetText(string.Format("+{0}", TotalWood));

					if (completedMap)
					{
						XPCount.SetText(string.Format("+{0}", Map.SecondaryPlayerXPReward.ToString()));
						// Shows the first chest found across the secondary reward tables. The loop
						// breaks on the first table whose GetFirstChestInTable returns a chest. A
						// table without a chest hides ChestSquare until a later table shows it
						// again. If no table id is set, ChestSquare keeps whatever state it
						// already had.
						for (int i = 0; i < Map.SecondaryRewardTableIds.Count; i++)
						{
							if (Map.SecondaryRewardTableIds[i].IsNotNull)
							{
								ProtoData.ProtoChest chest = ((ProtoData.ProtoRandomTable)Map.SecondaryRewardTableIds[i].Proto).GetFirstChestInTable();
								if (chest != null)
								{
									ChestSquare.SetActive(true);
									ChestIcon.sprite = UIManager.GetUISpriteByName(chest.ChestIcon);
									ChestName.SetText(chest.ChestName);
									break;
								}
								else
								{
									ChestSquare.SetActive(false);
								}
							}
						}
					}
					else
					{
						XPCount.SetText(string.Format("+{0}", Map.PlayerXPReward.ToString()));

						// Same chest search as above, run over the first-clear reward tables.
						for (int i = 0; i < Map.RewardTableIds.Count; i++)
						{
							if (Map.RewardTableIds[i].IsNotNull)
							{
								ProtoData.ProtoChest chest = ((ProtoData.ProtoRandomTable)Map.RewardTableIds[i].Proto).GetFirstChestInTable();
								if (chest != null)
								{
									ChestSquare.SetActive(true);
									ChestIcon.sprite = UIManager.GetUISpriteByName(chest.ChestIcon);
									ChestName.SetText(chest.ChestName);
									break;
								}
								else
								{
									ChestSquare.SetActive(false);
								}
							}
						}

					}
				}

				// A non-zero AllMapsUnlockedMode preference bypasses the lock and keeps the battle
				// button visible.
				if (builder.IsMapLocked(Map) && PlayerPrefs.GetInt("AllMapsUnlockedMode", 0) == 0)
				{
					BattleButton.gameObject.SetActive(false);
					UnlockText.gameObject.SetActive(true);
					UnlockText.SetText(RTSData.LocStringFormat("Unlock this battle by beating {0}!", Map.RequiredUnlockMap.FriendlyName));
				}
				else
				{

					UnlockText.gameObject.SetActive(false);
					BattleButton.gameObject.SetActive(true);
				}

			}
			break;
		}


		// Each placed building adds its reward table's items to the loot pool and its gold and
		// wood to the totals. Only rewards above zero are counted.
		foreach (ProtoData.ProtoMap.BuildingPlacementData placed in Map.PlacedBuildings)
        {                        
          
                ProtoData.ProtoBuilding building = placed.RuntimeCardReference.ProtoBuilding;

            if (building.BuildingRewardId.IsNotNull)
            {
                LootedItems.AddRange(((ProtoData.ProtoRandomTable)building.BuildingRewardId.Proto).mItems);
            }

                if (building.GoldReward > FixedPointNumber.Zero)
                {

                            TotalGold += building.GoldReward.ToInt();
                }
               
                if (building.WoodReward > FixedPointNumber.Zero)
                {

                            TotalWood += building.WoodReward.ToInt();
                }

        
        }

        // Flattens the pooled loot into distinct card ids before any icons are spawned.
        AddToActualItems(LootedItems);

        for (int i = 0; i < ActualItems.Count; i++)
        {
            // Each icon is set up in reward mode, has its border hidden, and is parented under
            // MaterialParent before being activated.
            GameObject mat = UnityEngine.Object.Instantiate(MaterialPrefab);

            ItemIconSquare MatIconComponent = mat.GetComponent<ItemIconSquare>();
            ProtoData.ProtoCardUX mat_UX = RTSData.LoadedData.GetProtoCardUXForCard(ActualItems[i]);


            MatIconComponent.Setup(ItemIconSquare.SocketStates.reward, mat_UX, mat_UX.FriendlyName);
            MatIconComponent.BorderImage.gameObject.SetActive(false);

            mat.GetComponent<RectTransform>().SetParent(MaterialParent);
            mat.SetActive(true);
        }

        Name.SetText(mMapName);
        MapDescription.SetText(Map.FriendlyDescription);

		// Cost/UI visibility 
		CostText.gameObject.SetActive(false);
		CostIcon.gameObject.SetActive(true);
		CooldownText.gameObject.SetActive(false);
		BattleText.gameObject.SetActive(true);

		// InstaWinButton shows only when the InstaWinMode preference is non-zero; the default of 0
		// hides it.
		bool hideInstaWin = PlayerPrefs.GetInt("InstaWinMode", 0) == 0;
		InstaWinButton.gameObject.SetActive(!hideInstaWin);

		// Final label values include building rewards. For example, map gold 100 plus two
		// buildings worth 25 each shows +150.
		RewardGoldLabel.SetText(string.Format("+{0}", TotalGold));
		RewardWoodLabel.SetText(string.Format("+{0}", TotalWood));

        if (callback != null) callback();
    }

    /// <summary>
    /// Alternative setup driven by a map identifier string in data; type is not read. It always
    /// follows the PvE path and adds the map's base rewards onto the current totals. It does not
    /// fill the XP or chest fields and does not check AllMapsUnlockedMode.
    /// </summary>
    public override void SetupFromData(String type, string data, Action callback)
    {
        RTSBuilderSim builder = Anvil.BuilderSim;

        Map = RTSData.LoadedData.GetProtoObject<ProtoData.ProtoMap>(data);
        var LootedItems = new List<ProtoData.ProtoRandomItem>();


        // figure out rewards here




        ResourceIcon.sprite = UIManager.GetSpriteForResource(Map.ResourceToReward);
        

        {
            mDebugInstantWinLocalBattleCommand = new EVVONEX.PELMEVEL.RTS.DebugInstantWinLocalBattle(Map);

            mMapName = Map.FriendlyName;


            if (Map != null)
            {
                bool completedMap = builder.CampaignMapHasBeenCleared(Map.Id);
                TotalGold += completedMap ? Map.ResourceReward : Map.ResourceReward;
                TotalWood += completedMap ? Map.ResourceReward2 : Map.ResourceReward2;


                RewardGoldLabel.SetText(string.Format("+{0}", TotalGold));
                RewardWoodLabel.SetText(string.Format("+{0}", TotalWood));
            }

            if (builder.IsMapLocked(Map))
            {
                BattleButton.gameObject.SetActive(false);
                UnlockText.gameObject.SetActive(true);
                // Here the unlock map is resolved through RequiredUnlockMapId and cast to
                // ProtoMap.
                UnlockText.SetText(RTSData.LocStringFormat("Unlock this battle by beating {0}!", ((ProtoData.ProtoMap)Map.RequiredUnlockMapId.Proto).FriendlyName));
            }
            else
            {

                UnlockText.gameObject.SetActive(false);
                BattleButton.gameObject.SetActive(true);
            }
        }


// Same building reward accumulation and icon spawning as in Setup.
foreach (ProtoData.ProtoMap.BuildingPlacementData placed in Map.PlacedBuildings)
{

    ProtoData.ProtoBuilding building = placed.RuntimeCardReference.ProtoBuilding;

    if (building.BuildingRewardId.IsNotNull)
    {
        LootedItems.AddRange(((ProtoData.ProtoRandomTable)building.BuildingRewardId.Proto).mItems);
    }

    if (building.GoldReward > FixedPointNumber.Zero)
    {

        TotalGold += building.GoldReward.ToInt();
    }

    if (building.WoodReward > FixedPointNumber.Zero)
    {

        TotalWood += building.WoodReward.ToInt();
    }


}

AddToActualItems(LootedItems);

for (int i = 0; i < ActualItems.Count; i++)
{
    GameObject mat = UnityEngine.Object.Instantiate(MaterialPrefab);

    ItemIconSquare MatIconComponent = mat.GetComponent<ItemIconSquare>();
    ProtoData.ProtoCardUX mat_UX = RTSData.LoadedData.GetProtoCardUXForCard(ActualItems[i]);


    MatIconComponent.Setup(ItemIconSquare.SocketStates.reward, mat_UX, mat_UX.FriendlyName);
    MatIconComponent.BorderImage.gameObject.SetActive(false);

    mat.GetComponent<RectTransform>().SetParent(MaterialParent);
    mat.SetActive(true);
}

Name.SetText(mMapName);
MapDescription.SetText(Map.FriendlyDescription);

// Cost/UI visibility 
CostText.gameObject.SetActive(false);
CostIcon.gameObject.SetActive(true);
CooldownText.gameObject.SetActive(false);
BattleText.gameObject.SetActive(true);

bool hideInstaWin = PlayerPrefs.GetInt("InstaWinMode", 0) == 0;
InstaWinButton.gameObject.SetActive(!hideInstaWin);

RewardGoldLabel.SetText(string.Format("+{0}", TotalGold));
RewardWoodLabel.SetText(string.Format("+{0}", TotalWood));

if (callback != null) callback();
    }

    /// <summary>
    /// Recursively flattens a random item list. Each card entry is added once, with repeats skipped
    /// through Contains. Each table entry recurses into that table's items, and other item types
    /// are ignored. For example, [card A, table{card A, card B}] leaves ActualItems holding A, B.
    /// </summary>
    public void AddToActualItems(List<ProtoData.ProtoRandomItem> PossibleToWin)
    {
        for (int i = 0; i < PossibleToWin.Count; i++)
        {
            if (PossibleToWin[i].Type == ProtoData.ProtoRandomItem.ItemType.card)
            {
                if (!ActualItems.Contains(PossibleToWin[i].ProtoId))
                {
                    ActualItems.Add(PossibleToWin[i].ProtoId);
                }

            }
            else if (PossibleToWin[i].Type == ProtoData.ProtoRandomItem.ItemType.table)
            {
                AddToActualItems(((ProtoData.ProtoRandomTable)PossibleToWin[i].ProtoId.Proto).mItems);
            }
        }
    }
		
		
	/// <summary>
	/// Does nothing while the cooldown text is active, and Update deactivates it every frame.
	/// Otherwise it sets the return path, then behind a 0.5-second load screen builds an opponent
	/// from Map and starts a PvE battle with the player's army. WarningCheck is not read.
	/// </summary>
	public void Battle(bool WarningCheck = true)
	{
		if (CooldownText.gameObject.activeInHierarchy)
			return;

        // Set before the battle starts, so leaving the battle pushes CampaignMenu and, in that
        // push's callback, the WorldMapDialog for the map's campaign.
        Anvil.UxManager.ReturnAction = () =>
        {
            UIManager.Instance.DialogNameToPopLoadScreen = "WorldMapDialog";
            UIManager.Instance.PushDialog<CampaignMenu>(null, menu =>
            {
                UIManager.Instance.PushDialog<WorldMapDialog>((ProtoData.ProtoCampaign)Map.CampaignId.Proto, null);
            });
        };

        UIManager.Instance.PushLoadScreenWithCallback(() =>
        {
            var builder = Anvil.BuilderSim;

			// The opponent comes from a builder simulation freshly created from the map, with two
			// new Random instances.
			var ob = EVVONEX.PELMEVEL.RTS.OpponentBuilderData.CreateFromSim(EVVONEX.PELMEVEL.RTS.RTSBuilderSim.CreateBuilderFromMap(Map, new EVVONEX.Core.Random(), new EVVONEX.Core.Random(), false));

            UIManager.Instance.PopDialog<BuilderOverlay>();
            Anvil.UxManager.StartBattle(GeneratedBattle.CreatePve(builder, ob, builder.Army, true, 0, true), true);
            
        }, "Loading Battle", 0.5f);
	}

	/// <summary>
	/// Sends the debug instant-win command built during PvE setup. A PvP setup never creates that
	/// command, so it reaches the error sound and message box instead.
	/// </summary>
	public void OnInstaWinClicked()
	{
		if (Map != null && mDebugInstantWinLocalBattleCommand != null)
		{
			Anvil.UxManager.ProcessBuilderCommand(mDebugInstantWinLocalBattleCommand);
		}
		else
		{
			BFAudioManager.PlaySound("ui_error");
			UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, "WIP", "Instawin against other players not implemented yet");
		}
	}

    /// <summary>
    /// Pops this dialog only when it is on the stack, then reactivates the top WorldMapDialog
    /// either way.
    /// </summary>
    public override void OnExitButtonClicked()
    {
            if (UIManager.Instance.IsDialogOnStack<EnemyDetailDialog>())
            {
                base.OnExitButtonClicked();
            }

            UIManager.Instance.GetTopDialog<WorldMapDialog>().gameObject.SetActive(true);
    }

    /// <summary>
    /// The overlay dialog is hidden both when the dialog is first shown and whenever focus returns
    /// to it.
    /// </summary>
    public override void OnFocused()
    {
        base.OnFocused();
        Anvil.ActiveUX.OverlayDialog.gameObject.SetActive(false);
    }

    public override void Show()
    {
        base.Show();
        Anvil.ActiveUX.OverlayDialog.gameObject.SetActive(false);
    }

    /// <summary>
    /// Resets cost and battle visibility every frame. This keeps CooldownText inactive, so the
    /// early return in Battle is not taken.
    /// </summary>
    protected override void Update()
    {
        base.Update();

		CostText.gameObject.SetActive(false);
		CostIcon.gameObject.SetActive(true);
		CooldownText.gameObject.SetActive(false);
		BattleText.gameObject.SetActive(true);
	}
}
