/*
 * A build-menu button for one building card. Setup and RefreshData read the active UX as
 * RTSBuildModeUX and compare the number of buildings that share the card's build-limit id with the
 * limit for the current temple level. At the limit they show a faded state with an upgrade hint;
 * below it they show a green border, and in both cases a built/allowed count. OnClickButton tests
 * a BuyBuildingCommand at the grid cell under the camera's viewport centre. On success it places a
 * preview object and closes the placement dialog; on failure it shows a message box chosen from
 * the fail reasons. Fade tints the overlay while another item is being dragged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

using EVVONEX;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.UX.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Math;
using Anvil = EVVONEX.Anvil;

/// Visual component of the builder button.
public class BuilderButton : MonoBehaviour
{
    /// Represents possible states of the socket
    public enum SocketStates
    {
        blank,
        informational,
        recipe,
        socketable,
        socketed,
        locked,
		placed
    }

	public Image ItemImage;
	public Image BorderImage;
	public Image FadeImage;
	public Image ButtonImage;
	public TextMeshProUGUI ItemCounts_TMP;
	public CostText CostLabel_TMP;
	public TextMeshProUGUI TimeToBuild_TMP;
	public TextMeshProUGUI Name_TMP;
	public CostText RequiredCitizens_TMP;
	public TextMeshProUGUI HintLabel_TMP;
	public Color SocketedColor;
	public Color InformationalColor;
	public Color BlankColor;
	public Color SocketableReadyColor;
	public Color SocketableMissingColor;
	public Color LockedColor;
	public Color FadeColor;
	/// <summary>
	/// Assigned by Setup and SetupTownCenterLevelUp; RefreshData and OnClickButton later read its
	/// BuildLimitId, Id and Family, so one of the setups must run first.
	/// </summary>
	[HideInInspector]
	public ProtoBuilding BuildingData; //Stores a reference to the building data, since most of the data coming in is ProtoCard

    /// <summary>
    /// Replaced only when a non-null card UX is passed in, and OnQuestionClick needs it before it
    /// opens the info dialog.
    /// </summary>
    private ProtoCardUX mCardUX;
    private ProtoCard ProtoCard;
    /// <summary>
    /// Cached by Setup and RefreshData from the most recent count.
    /// </summary>
    private int mNumBuilt;
    private int mNumAllowed;

    /// Setup our button's state.
    public void Setup(SocketStates state, ProtoCard protoCard, ProtoCardUX protoCardUX = null, string name = "",
        ProtoBuilding buildingData = null, int needCount = 1, int haveCount = 0)
    {
        // Assumes build mode is active; if the active UX is another type, this direct cast throws.
        var builder = (RTSBuildModeUX)Anvil.Anvil.ActiveUX;

        BuildingData = buildingData;

        var building = buildingData;

        if (protoCardUX != null) mCardUX = protoCardUX;

        ProtoCard = protoCard;

        // Show the special icons only when valid
        var icon = protoCardUX != null ? UIManager.GetUISpriteByName(protoCardUX.Icon) : null;
        var friendlyName = protoCardUX != null ? protoCardUX.FriendlyName : null;

        ItemImage.gameObject.SetActive(icon != null);

		// The count block runs unless either count is -1, and it runs with the defaults 1 and 0;
		// buildingData must be non-null on this path, since its BuildLimitId is read.
		if (needCount != -1 && haveCount != -1)
        {
            // Main Path
            var CostToBuild = 0;

            CostLabel_TMP.Setup(RTSResource.wood, CostToBuild);
            TimeToBuild_TMP.SetText(UIHelpers.SecondsToTimeString(0));

            // When there is no usable limit proto, one building is allowed.
            mNumAllowed = 1;
            var buildId = building.BuildLimitId;

            if (building.BuildLimitId.IsNotNull && building.BuildLimitId.Proto != null)
            {
                mNumAllowed = ((ProtoBuildLimits)building.BuildLimitId.Proto).BuildingLimitForLevel(builder.mBuilderSim.GetTempleLevel());
            }

            // Buildings are counted by limit id, e.g. 2 built with 3 allowed shows "2/3" and takes
            // the not-reached branch below.
            mNumBuilt = builder.mBuilderSim.GetBuildingsOfLimitId(buildId).Count;
            ItemCounts_TMP.SetText(string.Format("{0}/{1}", mNumBuilt, mNumAllowed));

            // Reaching the allowed count shows the faded state with a hint.
            if(mNumAllowed <= mNumBuilt)
            {
                // -1 means there is no limit proto or no later increase was found, and the hint
                // then just says the limit is reached. Otherwise the hint names the headquarters
                // and the next limit, with "unlock" wording when none are built and "build more"
                // wording when some are.
                int nextLimit = -1;
                if (!building.BuildLimitId.IsNull && building.BuildLimitId.Proto != null)
                {
                    nextLimit = ((ProtoBuildLimits)building.BuildLimitId.Proto).NextLevelLimitIncreases(builder.mBuilderSim.GetTempleLevel());
                }

                // Hiding the button image and showing the fade image gives the limit-reached look.
                ButtonImage.gameObject.SetActive(false);
                FadeImage.gameObject.SetActive(true);
            
                HintLabel_TMP.gameObject.SetActive(true);

                if (nextLimit == -1)
                {
                    HintLabel_TMP.SetText(RTSData.LocString("Building limit reached."));
                }
                else if(mNumBuilt == 0)
                {
                    HintLabel_TMP.SetText(RTSData.LocStringFormat("Upgrade Your Building To Unlock", builder.mBuilderSim.GetHeadquartersName(), nextLimit));
                }
                else
                {
                    HintLabel_TMP.SetText(RTSData.LocStringFormat("Upgrade Your Building To Build More", builder.mBuilderSim.GetHeadquartersName(), nextLimit));
                }
            }

            else //we have not reached our limit yet, so we need to still show how many expended
            {
                var resourcesMet = true;

                //check the cost now
                FixedPointNumber woodAmount = builder.mBuilderSim.GetResourceAmount(RTSResource.wood);
                if (woodAmount < CostToBuild)
                {
                    resourcesMet = false;
                }

				if (resourcesMet && mNumAllowed > mNumBuilt)
				{
					// The green border marks the card as buildable; this code only turns it on and
					// never back off.
					BorderImage.gameObject.SetActive(true);
					BorderImage.color = Color.green;
				}
            }
			ItemCounts_TMP.SetText(mNumBuilt.ToString() + "/" + mNumAllowed.ToString());
        }

        if (icon != null)
        {
            // The sprite is looked up again by the same icon name that produced icon above.
            ItemImage.sprite = UIManager.GetUISpriteByName(protoCardUX.Icon);
        }
        if (friendlyName != null)
        {
            Name_TMP.SetText(friendlyName);
        }
    }

 	/// Setup our button's state for the town center level ups
    public void SetupTownCenterLevelUp(SocketStates state, ProtoCard protoCard, ProtoCardUX protoCardUX = null, string name = "",
        ProtoBuilding buildingData = null, int needCount = 1, int haveCount = 0)
    {
        // Only the data references, icon and name are set here; limits, counts, cost and border
        // are left as they were.
        BuildingData = buildingData;

        if (protoCardUX != null) mCardUX = protoCardUX;

        ProtoCard = protoCard;

        // Show the special icons only when valid
        var icon = protoCardUX != null ? UIManager.GetUISpriteByName(protoCardUX.Icon) : null;
        var friendlyName = protoCardUX != null ? protoCardUX.FriendlyName : null;

        ItemImage.gameObject.SetActive(icon != null);

        // The sprite and name are assigned even when they are null, unlike Setup, which skips
        // them.
        ItemImage.sprite = icon;
        Name_TMP.SetText(friendlyName);
    }

    /// Show card info.
    public void OnQuestionClick()
    {
        // Make sure we are not in tutorial
        if (mCardUX != null && Anvil.Anvil.BuilderSim.QuestManager.IsFTUEComplete)
        {
            // The info-only dialog opens just when a card UX is set and the quest manager reports
            // the first-time tutorial complete; it shows the card stored by the last setup.
            UIManager.Instance.PushDialog<ItemViewDialog>(new ItemViewDialog.SetupData
            {
                isInfoOnly = true,
                protoCard = this.ProtoCard,
            });
        }
    }

    /// Refresh our data.
    public void RefreshData()
    {
        // Repeats Setup's count logic using the stored BuildingData, and first hides the count and
        // cost labels.
        var builder = (RTSBuildModeUX)Anvil.Anvil.ActiveUX;
			
		// The count text is still rewritten at the end while the label stays hidden.
		ItemCounts_TMP.gameObject.SetActive(false);
		CostLabel_TMP.gameObject.SetActive(false);
        
        var CostToBuild = 0;

        CostLabel_TMP.Setup(RTSResource.wood, CostToBuild);
        TimeToBuild_TMP.SetText(UIHelpers.SecondsToTimeString(0));

        mNumAllowed = 1;
        var buildId = BuildingData.BuildLimitId;

        // Only IsNotNull is checked here before the cast, whereas Setup also requires a non-null
        // Proto.
        if (BuildingData.BuildLimitId.IsNotNull)
        {
            mNumAllowed = ((ProtoBuildLimits)BuildingData.BuildLimitId.Proto).BuildingLimitForLevel(builder.mBuilderSim.GetTempleLevel());
        }

        mNumBuilt = builder.mBuilderSim.GetBuildingsOfLimitId(buildId).Count;

        if (mNumAllowed <= mNumBuilt)
        {
            // A null limit id reaches here when the default of 1 is already built.
            int nextLimit = -1;
            if (!BuildingData.BuildLimitId.IsNull && BuildingData.BuildLimitId.Proto != null)
            {
                nextLimit = ((ProtoBuildLimits)BuildingData.BuildLimitId.Proto).NextLevelLimitIncreases(builder.mBuilderSim.GetTempleLevel());
            }
            // Unlike Setup, the hint label is not activated here, so it stays as visible or hidden
            // as it already was.
            ButtonImage.gameObject.SetActive(false);
            FadeImage.gameObject.SetActive(true);
            
            if (nextLimit == -1)
            {
                HintLabel_TMP.SetText(RTSData.LocString("Building limit reached."));
            }
            else if (mNumBuilt == 0)
            {
                HintLabel_TMP.SetText(RTSData.LocStringFormat("Upgrade Your Building To Unlock", builder.mBuilderSim.GetHeadquartersName(), nextLimit));
            }
            else
            {
                HintLabel_TMP.SetText(RTSData.LocStringFormat("Upgrade Your Building To Build More", builder.mBuilderSim.GetHeadquartersName(), nextLimit));
            }
        }

        else //we have not reached our limit yet, so we need to still show how many expended
        {
            var resourcesMet = true;

            //check the cost now
            FixedPointNumber woodAmount = builder.mBuilderSim.GetResourceAmount(RTSResource.wood);
            if (woodAmount < CostToBuild)
            {
                resourcesMet = false;
            }

			if (resourcesMet && mNumAllowed > mNumBuilt)
			{
				BorderImage.gameObject.SetActive(true);
				BorderImage.color = Color.green;
			}
        }
		ItemCounts_TMP.SetText(mNumBuilt.ToString() + "/" + mNumAllowed.ToString());
    }

    /// Click our button.
    public void OnClickButton()
    {
        // A card from Setup is required; without one, a click does nothing.
        if (this.ProtoCard == null)
            return;

        var builderRef = (RTSBuildModeUX)Anvil.Anvil.ActiveUX;
			
		RTSBuilderObject Headquarters = builderRef.mBuilderSim.GetHeadquarters();

        if (Headquarters == null) return;

        // The headquarters cell is only a starting value; WorldToGridPosition's out parameter
        // overwrites it with the cell under the screen centre, viewport (0.5, 0.5).
        Vec2i16 grid = Headquarters.Position.ToVec2i16();
        Vector3 groundWorld = builderRef.TerrainVisual.ActiveCameraControl.ViewportToGroundWorldPosition(new Vector3(.5f, .5f));
        builderRef.TerrainVisual.WorldToGridPosition(groundWorld, out grid);
        
        var execBuildBuilding = new BuyBuildingCommand(ProtoCard, grid.ToFVector2());
        
        if (execBuildBuilding != null)
        {
            var failReason = new List<string>();
            // CanExecute adds a reason for each failed check, so an empty list means the purchase
            // can go ahead.
            execBuildBuilding.CanExecute(builderRef.mBuilderSim, failReason);

            // Purchase success
            if (failReason.Count <= 0)
			{
				BFAudioManager.PlaySound("ui_button_close");
				// A preview object is placed at the chosen cell for this building and card, and
				// the placement dialog is closed.
				builderRef.PlaceUXObjectBeforeBuild(BuildingData.Id, grid, ProtoCard.Id);
				UIManager.Instance.PopDialog<CodexPlaceBuildingDialogReplacement>();
			}
            else
            {
                BFAudioManager.PlaySound("ui_error");
                // A fresh list keeps the reasons from RequirementsMet apart from those CanExecute
                // already added.
                failReason = new List<string>();
                
                //check its not a temple, because those have a build limit, and also an upgrade level
                execBuildBuilding.RequirementsMet(builderRef.mBuilderSim, failReason);
                {
                    //If it fails because building limit is reached, alert the player
                    if (failReason.Contains(BuyBuildingCommand.cBuildingLimitReached))
                    {
                        ProtoBuildLimits limits = (ProtoBuildLimits)BuildingData.BuildLimitId.Proto;
                        //Are there more levels available?
                        if (limits.BuildingLimitForAllLevels[limits.BuildingLimitForAllLevels.Count-1] > Anvil.Anvil.BuilderSim.GetBuildingsOfLimitId(limits.Id).Count)
                        {
                            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("cannot_build"), RTSData.LocStringFormat("build_limit_reached", builderRef.mBuilderSim.GetHeadquartersName()));
                        }
                        else
                        {
                            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("cannot_build"), RTSData.LocString("max_already_built"));

                        }
                    }
                    else
                    {
                        // A second RequirementsMet pass fills another fresh list, and its result
                        // decides between placing and the error branches below.
                        failReason = new List<string>();

                        // Placement needs met requirements, a Family without "temple" and every
                        // cost satisfied by CostHelper.EvaluateAll; temples fall through to the
                        // reason checks.
                        if (execBuildBuilding.RequirementsMet(builderRef.mBuilderSim, failReason) && !BuildingData.Family.Contains("temple")
                            && CostHelper.EvaluateAll(execBuildBuilding.GetCosts(builderRef.mBuilderSim), builderRef.mBuilderSim))
                        {
                            var isCostSatisfied = CostHelper.EvaluateAll(execBuildBuilding.GetCosts(builderRef.mBuilderSim), builderRef.mBuilderSim);

                            if (isCostSatisfied)
                            {
                                // As the inline note says, resources are not spent here; this only
                                // positions the preview object.
                                builderRef.PlaceUXObjectBeforeBuild(BuildingData.Id, grid, ProtoCard.Id); //place object, DO NOT SPEND RESOURCES YET
                                UIManager.Instance.PopDialog<CodexPlaceBuildingDialogReplacement>();
                            }
                        }
                        else if (failReason.Contains(BuyBuildingCommand.cBuildingLimitReached))
                        {
                            ProtoBuildLimits limits = (ProtoBuildLimits)BuildingData.BuildLimitId.Proto;
                            //Are there more levels available?
                            if (limits.BuildingLimitForAllLevels[limits.BuildingLimitForAllLevels.Count-1] > Anvil.Anvil.BuilderSim.GetBuildingsOfLimitId(limits.Id).Count)
                            {
                                UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("cannot_build"), RTSData.LocStringFormat("build_limit_reached", builderRef.mBuilderSim.GetHeadquartersName()));
                            }
                            else
                            {
                                UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("cannot_build"), RTSData.LocString("max_already_built"));

                            }
                        }
                        else if (failReason.Contains("Not Valid Placement"))
                        {
                            // The text for an invalid placement comes from the cantbuildtext entry
                            // of the ui_clear_wilderness property bag, under a not_enough_room
                            // title.
                            ProtoPropertyBag ppb = RTSData.LoadedData.GetProtoObject<ProtoPropertyBag>("ui_clear_wilderness");
                            string errorString = ppb.GetString("cantbuildtext");

                            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("not_enough_room"), errorString);
                        }
                        else
                        {
                            // When RequirementsMet added no reasons, CanExecute fills the list
                            // again so there is something to report.
                            if (failReason.Count == 0)
                                execBuildBuilding.CanExecute(builderRef.mBuilderSim, failReason);

                            // An aether reason gets the social-currency message, and any other
                            // case shows the first reason text as it is.
                            if (failReason.Contains(RTSResource.aether.ToString()))
                            {
                                UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("cannot_build"), RTSData.LocString("not_enough_social_currency"));
                            }
                            else
                            {
                                UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("cannot_build"), failReason[0]);
                            }
                        }
                    }
                }
            }
        }
        else
        {
            execBuildBuilding = new BuyBuildingCommand(ProtoCard, grid.ToFVector2());

            var failReason = new List<string>();
            execBuildBuilding.CanExecute(builderRef.mBuilderSim, failReason);

            if (failReason.Contains(BuyBuildingCommand.cBuildingLimitReached))
            {
				ProtoBuildLimits limits = (ProtoBuildLimits)BuildingData.BuildLimitId.Proto;
                //Are there more levels available?
                if (limits.BuildingLimitForAllLevels[limits.BuildingLimitForAllLevels.Count-1] > Anvil.Anvil.BuilderSim.GetBuildingsOfLimitId(limits.Id).Count)
                {
                    UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("cannot_build"), RTSData.LocStringFormat("build_limit_reached", builderRef.mBuilderSim.GetHeadquartersName()));
                }
                else
                {
                    UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("cannot_build"), RTSData.LocString("max_already_built"));

                }

            }
            else if (failReason.Contains("Not Valid Placement"))
            {
                ProtoPropertyBag ppb = RTSData.LoadedData.GetProtoObject<ProtoPropertyBag>("ui_clear_wilderness");
                string errorString = ppb.GetString("cantbuildtext");

                UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("not_enough_room"), errorString);
            }
        }
	}

	/// Toggle fading when we're dragging another item.
    public void Fade(bool fade)
    {
        // Color.clear makes the overlay fully transparent when fade is false; the same FadeImage
        // is also switched on in the limit-reached state.
        FadeImage.color = fade ? FadeColor : Color.clear;
    }
}
