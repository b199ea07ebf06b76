/*
 * Shows a radial context menu over a selected building in build mode. SetBuilding picks the
 * visible buttons from the building's card and unit data, starts or stops the looping
 * upgrade-arrow pulse, and places the menu. LateUpdate then keeps the menu on the building's
 * screen position. Every click handler calls Hide first, which deselects the building visual and
 * deactivates the menu, and then acts on the stored _building, which stays set after Hide.
 */
using System.Collections.Generic;

using TMPro;
using EVVONEX;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.UX.RTS;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class BuildingContextMenu : MonoBehaviour
{
    private RectTransform _rectTransform;

    private RTSBuilderObjectUX _building;

    private BuilderTerrain _terrain;

    public Image GodExclusiveBadge;
    public BFButton RemoveButton;
    public BFButton GodButton;
    public BFButton SwapButton;
    public BFButton InfoButton;
    public BFButton GiftButton;
    public BFRadialMenu RadialMenu;

    public TextMeshProUGUI RemoveButtonText;
    public TextMeshProUGUI SwapButtonText;
    public TextMeshProUGUI UpgradeButtonText;
    public TextMeshProUGUI InfoButtonText;

    [Header("Contextual Upgrade Arrows")]
    public GameObject UpgradeArrowsPanel;
    public List<CanvasGroup> UpgradeArrows;
    
    /// <summary>
    /// Holds the ids of every LeanTween in the current pulse cycle, including fade-outs added later
    /// from completion callbacks and the loop call, so one cancelAll stops the whole chain.
    /// </summary>
    private List<int> _upgradeTweens;

    public TextMeshProUGUI Level;
    public Image RarityOutline;
    public TextMeshProUGUI BuildingName;

    public void SetBuilding(RTSBuilderObjectUX building, BuilderTerrain terrain)
    {
        // A missing building or sim object hides the menu but leaves the previous _building and
        // _terrain in place, so Hide deselects the previously stored building's visual if there is
        // one.
        if (building == null || building.SimObject == null)
        {
            Hide();
            return;
        }

        _rectTransform = GetComponent<RectTransform>();
        _building = building;
        _terrain = terrain;

        gameObject.SetActive(_building != null);

        if (_building == null)
        {
            return;
        }

		{
            ProtoCard protoCard = building.CardId.Proto;
            UIHelperExtensions.SetText(BuildingName, protoCard.ProtoUx.FriendlyName);
		}

        UIHelperExtensions.SetText(Level, building.ProtoBuilding.Stars.ToString());
        // The outline color is the rarity proto's hex string turned into a Color; the cast expects
        // the rarity reference to resolve to a ProtoCardRarity.
        UIHelperExtensions.SetColor(RarityOutline, UIHelpers.HexToColor(((ProtoCardRarity)building.ProtoBuilding.AssociatedProtoCard.Rarity.Proto).NonFrameColorHexcode));
        UIHelperExtensions.SetGameObjectActive(RemoveButton, _building.SimObject.RuntimeCardReference.CardProto.Removable);
        // God shows only on the headquarters when god switching is enabled globally; Swap is
        // hidden for the headquarters, foundations, expansion blockers and walls; Gift shows only
        // on the headquarters.
        UIHelperExtensions.SetGameObjectActive(GodButton,
                                               _building.ProtoUnit.Tags[ProtoUnitTag.Headquarters] &&
                                               RTSData.ProtoGlobals.GodSwitchingEnabled);
        UIHelperExtensions.SetGameObjectActive(SwapButton,
                                               !_building.ProtoUnit.Tags[ProtoUnitTag.Headquarters] &&
                                               !_building.ProtoBuilding.IsFoundation &&
                                               !_building.ProtoBuilding.IsExpansionBlocker &&
                                               !building.ProtoBuilding.IsWall);
        UIHelperExtensions.SetGameObjectActive(GiftButton, _building.ProtoUnit.Tags[ProtoUnitTag.Headquarters]);

        // Gift stays visible on the headquarters but is marked unavailable, with a locked tooltip,
        // while the player has no current guild.
        GiftButton.SetAvailable(GuildManagerUX.Instance.CurrentGuild != null,
                                lockedTooltipTitle: RTSData.LocString("Gifting Locked!"), 
                                lockedTooltipMessage: RTSData.LocString("You must be in a Guild to Gift!"));

        RTSCardInstanceData cardInstanceData = Anvil.BuilderSim.CardManager.GetInstance(_building.CardId);

        if (RemoveButton.IsActive())
        {
            UIHelperExtensions.SetText(RemoveButtonText, RTSData.LocString("remove"));
        }

        if (SwapButton.IsActive())
        {
            UIHelperExtensions.SetText(SwapButtonText, RTSData.LocString("Swap"));
        }

        if (InfoButton.IsActive())
        {
            UIHelperExtensions.SetText(InfoButtonText, RTSData.LocString("Info"));
        }

        // Upgrade is offered when the card is below max stars and holds at least the tokens for
        // its current star level, e.g. Stars 2 with GetTokensForLevel(2) = 10 needs TokenCount >=
        // 10.
        bool enableUpgrade = cardInstanceData.IsMaxStars() == false && cardInstanceData.TokenCount >= cardInstanceData.Proto.GetTokensForLevel(cardInstanceData.Stars);

        if (enableUpgrade)
        {
            PlayUpgradeArrows();
        }
        else
        {
            StopUpgradeArrows();
        }

        ProtoGod god = Anvil.BuilderSim.GetCurrentGod();
        GodExclusiveBadge.sprite = UIManager.GetUISpriteByName(god.ExclusiveCardBadge);

        // The ring grows with footprint width, so a footprint x of 3 gives a radius of 17 + 3 =
        // 20.
        RadialMenu.Radius = 17 + _building.ProtoBuilding.Footprint.x;

        UpdatePosition();
    }

    void LateUpdate()
    {
        if (_building != null)
        {
            UpdatePosition();
        }
    }

    void UpdatePosition()
    {
        // Losing the camera or the building visual hides the menu, which also deselects the
        // visual.
        if (_terrain == null ||
            _terrain.ActiveCamera == null ||
            _building == null || _building.Visual == null ||
            _building.Visual.transform == null)
        {
            Hide();
            return;
        }

	
        Vector3 position = UIHelpers.PositionOffsetFromWorldObject(_terrain.ActiveCamera, _building.Visual, transform, Vector3.zero);
        _rectTransform.position = position;
        RadialMenu.Center = position;
        RadialMenu.Update();
    }

    public void OnClickSwap()
    {
        Hide();

        RTSBuildModeUX buildMode = (RTSBuildModeUX)Anvil.ActiveUX;
        buildMode.SwapBuildingStart(_building);
    }

    public void OnClickGod()
    {
        Hide();
        
        if (!RTSData.ProtoGlobals.GodSwitchingEnabled)
        {
            return;
        }

        // Only one ChangeGodDialog is pushed; clicking again while it is on the stack opens
        // nothing new.
        if (UIManager.Instance.IsDialogOnStack<ChangeGodDialog>() == false)
        {
            UIManager.Instance.PushDialog<ChangeGodDialog>();
        }
    }
    
    public void OnClickGift()
    {
        Hide();

        if (UIManager.Instance.IsDialogOnStack<GiftHubDialog>() == false)
        {
            UIManager.Instance.PushDialog<GiftHubDialog>();
        }
    }

    public void OnClickInspect()
    {
        Hide();
        RTSCardInstanceData cardInstance = Anvil.BuilderSim.CardManager.GetInstance(_building.CardId);
        // The inspect dialog opens in upgrading mode from the card's current stars and is given
        // the building's sim position.
        InspectCardDialog.SetupState setupState = new InspectCardDialog.SetupState()
        {
            CardInstance = cardInstance,
            CardProto = cardInstance.Proto,
            CardReference = cardInstance.CardReference,
            StarsFrom = cardInstance.Stars,
            Upgrading = true,
            BuildingPos = _building.SimObject.Position
        };
        UIManager.Instance.PushDialog<InspectCardDialog>(setupState);
    }

    public void OnClickRemove()
    {
        Hide();
        RTSCardInstanceData instanceData = Anvil.BuilderSim.CardManager.GetInstance(_building.CardId);

        if (instanceData != null && Anvil.BuilderMode)
        {
            RTSBuildModeUX buildMode = (RTSBuildModeUX)Anvil.ActiveUX;
            buildMode.RemoveBuilding(_building.SimID);
        }
    }

    public void Hide()
    {
        if (_building != null && _building.Visual != null)
        {
            _building.Visual.OnObjectDeselected();   
        }

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Fades the arrows in one after another, each starting 0.5 s after the previous, and each
    /// fades back out 0.5 s after its fade-in ends. With three arrows the last fade-in starts at
    /// 1.0 s, delay ends at 1.5, and the loop call reruns this method at 2.5 s.
    /// </summary>
    void PlayUpgradeArrows()
    {
        float delay = 0.0f;
        // Cancelling the old list first stops a restart from SetBuilding or from the loop call
        // from stacking overlapping pulses; the new list then replaces it.
        LeanTween.cancelAll(_upgradeTweens);

        _upgradeTweens = new();

        for (int i = 0; i < UpgradeArrows.Count; i++)
        {
            CanvasGroup arrow  = UpgradeArrows[i];

            arrow.alpha = 0;

            //arrow transparency tweens
            int arrowTransparencyInTween = LeanTween.value(arrow.gameObject, f => { arrow.alpha = f; }, 0, 1, 0.5f).setDelay(delay).setOnComplete(() =>
            {
                int arrowTransparencyOutTween = LeanTween.value(arrow.gameObject, f => { arrow.alpha = f; }, 1, 0, 0.5f).setDelay(0.5f).id;
                _upgradeTweens.Add(arrowTransparencyOutTween);
            }).id;

            _upgradeTweens.Add(arrowTransparencyInTween);
            delay += 0.5f;
        }

        UIHelperExtensions.SetGameObjectActive(UpgradeArrowsPanel, true);

        //loop
        int pulseLoopTween = LeanTween.delayedCall(delay + 1.0f, PlayUpgradeArrows).id;
        _upgradeTweens.Add(pulseLoopTween);
    }

    void StopUpgradeArrows()
    {
        LeanTween.cancelAll(_upgradeTweens);

        UIHelperExtensions.SetGameObjectActive(UpgradeArrowsPanel, false);
    }
}
