/*
 * Shows a just-obtained chest with its gold, wood and card totals and one row per content
 * description line, and lets the player open it, view its odds or discard it. On Show the dialog
 * switches the builder overlay's canvas to screen-space-camera, using the top canvas's camera, and
 * moves the overlay's chest button under this dialog with its button disabled; Cleanup moves it
 * back. Opening a PVE chest pushes a reveal dialog directly, while a pending PVP overflow chest
 * goes through a claim command with cap and cost checks. The open and discard paths also clear the
 * builder sim's pending-chest fields.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Anvil;
using EVVONEX.Core;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Stats;
using EVVONEX.UX.RTS;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class ChestObtainedDialog : DialogBase
{
    public List<BFFadeIn> ButtonFaders;
    public GameObject ChestContainer;
    public GameObject DialogObject;
    public BFFadeIn PanelFadeIn;
    public Canvas mTopCanvas;
    private readonly UXTimerManager mTimers = new UXTimerManager();
    /// <summary>
    /// Set only from SetupData.isOverflow, so for a non-overflow chest Update closes the dialog on
    /// the first frame after MakeChestDisappear.
    /// </summary>
    private bool _trayIsFull = true;
    private ProtoChest _uxChest;
    private Camera MainCamera;

    // Os cached variables
    private BuilderOverlay BuilderOverlayObj;
    private int oldCullingMask;

    // we have to modify the BuilderOverlay canvas temporarily so that we can use UXButtons with world space cameras (3d scene stuff, like twhe chest)
    private Canvas BuilderOverlayCanvasObj;


    // the old local position of the chest button in the builderoverlay object (we reparent it with the panel to allow button usage)
    private Vector3 ChestButtonOldLocalPosition = Vector3.zero;

    // the old local scale of the chest button (we have to redefine it because of parenting)
    private Vector3 ChestButtonOldLocalScale = Vector3.zero;

    // the rect xform of the chest button in the builder overlay
    private RectTransform ChestButtonRectXForm;


    // the canvas mode of the builder overlay
    private RenderMode oldBORenderMode;
    /// <summary>
    /// Looked up by name under the overlay on the first reparent and then kept, so later calls
    /// reuse the same object.
    /// </summary>
    private GameObject ChestButton;

    // the left side buttons inside Builder Overlay
    private GameObject LeftSideButtons;
    public TextMeshProUGUI ChestName;
    public TextMeshProUGUI GoldCount;
    public TextMeshProUGUI WoodCount;
    public TextMeshProUGUI CardCount;
    /// <summary>
    /// Filled by SetupDetailedText and read by the cap check in ClickOpen, so Setup must run before
    /// the open button is used.
    /// </summary>
    private FixedPointNumber mGoldAmount;
    private FixedPointNumber mWoodAmount;
    public RectTransform ChestTransform;
    public GameObject CardRarityPrefab;
    public BFResourceButton OpenNowButton;
    public BFButton DismissButton;
    public GameObject OddsButton;
    /// <summary>
    /// Keyed by description line index from 0; rows are created once per index and reused, so a
    /// shorter description on a later setup only hides the extra rows.
    /// </summary>
    private readonly Dictionary<int, GameObject> _chestContentDetails = new Dictionary<int, GameObject>();
    private bool _isAdded;
    private bool showDetails;
    private SetupData _chestData;

    /// <summary>
    /// The cast throws InvalidCastException for any other payload type. PVE wins over overflow: a
    /// PVE chest gets a cost-free open button and no dismiss button, a non-PVE overflow chest shows
    /// the claim command's costs, and any other chest leaves the open button as it is.
    /// </summary>
    public override void Setup(object setupData, Action callback)
    {
        _chestData = (SetupData) setupData;
        _uxChest = _chestData.Chest;
        _trayIsFull = _chestData.isOverflow;

        if (_chestData.isPVE)
        {
            OpenNowButton.Setup("Open now");
            DismissButton.SetGameObjectActive(false);
        }
        else if (_chestData.isOverflow)
        {
            ClaimOverflowPackCommand cmd = new ClaimOverflowPackCommand();
            OpenNowButton.Setup("Open now", cmd.GetCosts(Anvil.BuilderSim));
        }

        // Case-sensitive match, so only the exact name "not_used" hides the odds button.
        if (_uxChest.OddsDescription.Name.Equals("not_used"))
        {
            OddsButton.SetGameObjectActive(false);
        }
        else
        {
            OddsButton.SetGameObjectActive(true);
        }

        // show info on chest contents
        SetupDetailedText();


        base.Setup(setupData, callback);
    }

    // To allow touch to work, we must enable touch responses on the BuilderOverlay
    public void SetupBuilderOverlay()
    {
        // flip the Builder Overlay object to world space
        BuilderOverlayCanvasObj = BuilderOverlayObj.GetComponent<Canvas>();
        // Without a Canvas nothing changes and the chest button stays where it is.
        if (BuilderOverlayCanvasObj == null)
        {
            return;
        }
        // Only the render mode is saved for RestoreBuilderOverlay; the world camera is not.
        oldBORenderMode = BuilderOverlayCanvasObj.renderMode;
        BuilderOverlayCanvasObj.renderMode = RenderMode.ScreenSpaceCamera;
        BuilderOverlayCanvasObj.worldCamera = mTopCanvas.worldCamera;
        ReparentChestTray();
    }

    /// <summary>
    /// Reverses ReparentChestTray by moving the chest button back under the overlay's
    /// "LeftSideButtons" child, reapplying its saved local position and scale, restoring the render
    /// mode and re-enabling its BFButton. If the canvas, the button or that container is missing,
    /// it returns without changing anything.
    /// </summary>
    public void RestoreBuilderOverlay()
    {
        if (BuilderOverlayCanvasObj == null)
        {
            return;
        }

        if (ChestButton == null)
        {
            return;
        }
        LeftSideButtons = BuilderOverlayObj.GetNamedChild("LeftSideButtons");
        if (LeftSideButtons == null)
        {
            return;
        }
        // SetParent keeps the world transform by default, which is why local position and scale
        // are reassigned from the saved values right after.
        ChestButton.transform.SetParent(LeftSideButtons.transform);
        ChestButtonRectXForm.localPosition = ChestButtonOldLocalPosition;
        ChestButtonRectXForm.localScale = ChestButtonOldLocalScale;

        BuilderOverlayCanvasObj.renderMode = oldBORenderMode;
        ChestButton.GetComponent<BFButton>().enabled = true;
    }

    public void ReparentChestTray()
    {
        if (BuilderOverlayObj == null)
        {
            return;
        }
        if (ChestButton == null)
        {
            ChestButton = BuilderOverlayObj.GetNamedChild("ChestButton");
        }
        if (ChestButton == null)
        {
            return;
        }
        ChestButtonRectXForm = ChestButton.GetComponent<RectTransform>();
        if (ChestButtonRectXForm == null)
        {
            return;
        }
        // The originals are captured only while the stored position is still zero, so a second
        // reparent does not overwrite them with values taken under this dialog; a button whose
        // real local position is exactly zero is captured again each time.
        if (ChestButtonOldLocalPosition == Vector3.zero)
        {
            ChestButtonOldLocalPosition = ChestButtonRectXForm.localPosition;
            ChestButtonOldLocalScale = ChestButtonRectXForm.localScale;
        }

        // The button is parented under this dialog so it renders with the panel, and its BFButton
        // stays disabled until RestoreBuilderOverlay.
        ChestButton.transform.SetParent(gameObject.transform);
        ChestButton.GetComponent<BFButton>().enabled = false;
    }

    /// <summary>
    /// The overlay is restored before base cleanup, and the last call cancels every active
    /// LeanTween tween, not only this dialog's.
    /// </summary>
    public override void Cleanup()
    {
        // restore overlay
        RestoreBuilderOverlay();

        base.Cleanup();

        LeanTween.cancelAll(false);
    }

    public override void Show()
    {
        base.Show();
        // The active UX must be an RTSBuildModeUX; for anything else the `as` cast gives null and
        // reading BuilderOverlay throws.
        BuilderOverlayObj = (Anvil.ActiveUX as RTSBuildModeUX).BuilderOverlay;

        SetupBuilderOverlay();
    }

    public override void OnFocused()
    {
        base.OnFocused();
    }

    public void ShowButtonFaders(Action callback = null)
    {
        // Every fader is given the same callback.
        foreach (var f in ButtonFaders)
        {
            var a = f;
            var c = callback;
            a.Show(false, -1.0f, c);
        }
    }

    protected override void Update()
    {
        base.Update();
        mTimers.Update();

        if (_isAdded && _trayIsFull == false)
        {
            ExitPanel();
        }
    }

    /// <summary>
    /// The empty body means the exit button does nothing here; the dialog closes through ClickOpen,
    /// DestroyChest, ExitPanel or the check in Update.
    /// </summary>
    public override void OnExitButtonClicked()
    {
    }

    public void ClickOpen()
    {
        BuilderUserCommand cmd = null;
        // A pending PVP overflow chest is checked first, so when one exists the claim command runs
        // even if this dialog was set up as PVE.
        if (Anvil.BuilderSim.mRewardChestManager.OverflowPVPChest != null)
        {
            cmd = new ClaimOverflowPackCommand();
        }
        else if (_uxChest != null && _chestData.isPVE)
        {
            // Closes this dialog and shows a loading screen, then picks the reveal dialog by 3D
            // prefab name: names containing "CardPack" get ChestRewardDialog and all others get
            // ChestOpenDialog. Both receive the same reward list as new and current rewards, and
            // no command or cost check runs on this path.
            ExitPanel();
            UIManager.Instance.PushLoadScreen(string.Empty, 0.0f); 
            if (!_uxChest.Chest3DPrefabName.Contains("CardPack"))
            {
                UIManager.Instance.PushDialog<ChestOpenDialog>(new ChestOpenDialog.SetupData
                {
                    NewRewards = _chestData.rewards,
                    CurRewards = _chestData.rewards,
                    Chest = _uxChest
                });
            }
               
            else
            {
                UIManager.Instance.PushDialog<ChestRewardDialog>(new ChestRewardDialog.SetupData
                {
                    NewRewards = _chestData.rewards,
                    CurRewards = _chestData.rewards,
                    Chest = _uxChest
                });
            }
            // Clears the builder sim's record of the pending chest, as the claim lambda and
            // DestroyChest also do.
            Anvil.BuilderSim.LastProtoChestRewarded = -1;

            Anvil.BuilderSim.mRewardChestManager.UXChestForPVEOverflow = null;
            Anvil.BuilderSim.mRewardChestManager.OverflowPVPChest = null;
            return;
        }
            

        // Neither branch above matched, so cmd is still null and there is nothing to run. That
        // happens when there is no PVP overflow chest and the dialog is not PVE.
        if (cmd == null)
        {
            return;
        }
        // The command is checked against the current sim state before anything is changed.
        var eval = cmd.EvaluateExecute(Anvil.BuilderSim);
        if (eval.Passed)
        {
            // Kept as a lambda so it can run at once or serve as the message box's confirm action.
            Action claim = () =>
            {
                ExitPanel();
                Anvil.UxManager.ProcessBuilderCommand(cmd);
                Anvil.BuilderSim.LastProtoChestRewarded = -1;

                Anvil.BuilderSim.mRewardChestManager.UXChestForPVEOverflow = null;
                Anvil.BuilderSim.mRewardChestManager.OverflowPVPChest = null;
            };
            // Uses the gold and wood totals from SetupDetailedText; if claiming would take either
            // resource over its cap, the player must confirm first.
            if (Anvil.BuilderSim.WillResourcePutMeOverCap(mGoldAmount, mWoodAmount))
            {
                UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckAndX,
                    RTSData.LoadedData.GetLocString("are_you_sure_resource_cap"),
                    RTSData.LoadedData.GetLocString("resource_cap_overflow_chest"),
                    RTSData.LoadedData.GetLocString("claim_overflow_over_cap"),
                    RTSData.LoadedData.GetLocString("cancel_chest_over_cap"),
                    claim);
            }
            else
            {
                claim();
            }
        }
        else if (eval.OnlyCostsFailed)
        {
            UIManager.Instance.PushDialog<GemUseDialog>(new GemUseDialog.SetupData
            {
                type = GemUseDialog.GemUseCases.NeedGems
            });
        }
        else
        {
            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, "Cannot Open",
                eval.GetJoinedErrorMessages("\n"));
        }
    }

    /// <summary>
    /// Builds a RewardChest from the proto chest and the reward list to total its cards, gold and
    /// wood. The "n0" format adds group separators and no decimals, so 1234 shows as "x1,234" under
    /// an English culture.
    /// </summary>
    private void SetupDetailedText()
    {
        // The content details' Proto must be a ProtoShopItemDescription, or this cast throws.
        ProtoShopItemDescription HLADesc = (ProtoShopItemDescription) _chestData.Chest.ChestContentDetails.Proto;
        ChestName.SetText(_chestData.Chest.ChestName);
        RewardChest rewardChest = new RewardChest(_chestData.Chest, _chestData.rewards, Anvil.BuilderSim);
        var cards = rewardChest.GetTotalCardCount();
        var gold = rewardChest.GetTotalGoldCount();
        var wood = rewardChest.GetTotalWoodCount();
        mGoldAmount = gold.ToFixedPointNumber();
        mWoodAmount = wood.ToFixedPointNumber();

        CardCount.SetText(string.Format("x{0:n0}", cards));
        GoldCount.SetText(string.Format("x{0:n0}", gold));
        WoodCount.SetText(string.Format("x{0:n0}", wood));

        int i = 0;
        for (i = 0; i < HLADesc.DescriptionLines.Count; i++)
        {
            var descLine = HLADesc.DescriptionLines[i];
            // The factory clones the template row, activates it, places it under the template's
            // parent and copies the template's local scale.
            var cardRarity = _chestContentDetails.GetOrCreate(i, () =>
            {
                var tmp = Instantiate(CardRarityPrefab);
                tmp.gameObject.SetGameObjectActive(true);
                tmp.transform.SetParent(CardRarityPrefab.transform.parent);
                tmp.transform.localScale = CardRarityPrefab.transform.localScale;
                return tmp;
            });
            
            cardRarity.SetGameObjectActive(true);
            cardRarity.GetComponentInChildren<Image>().SetSprite(UIManager.GetUISpriteByName(descLine.Icon));
            cardRarity.GetComponentInChildren<TextMeshProUGUI>().SetText(descLine.Text);
        }

        // After the loop, i equals the number of description lines. With 5 stored rows and 3
        // lines, rows 3 and 4 are hidden; otherwise rows 0 to i-1 are set active.
        if (i < _chestContentDetails.Count)
        {
            for (int j = i; j < _chestContentDetails.Count; j++)
            {
                _chestContentDetails[j].SetGameObjectActive(false);

            }
        }
        else
        {
            for (int j = 0; j < i; j++)
            {
                _chestContentDetails[j].SetGameObjectActive(true);

            }
        }
    }

    /// <summary>
    /// The chest comes from the sim's PVE or PVP overflow field, chosen by isPVE, not from
    /// _uxChest. The inspect dialog opens straight to the odds, with unlocking off and slot index
    /// -1.
    /// </summary>
    public void ClickOdds()
    {
        RewardChest rewardChest = _chestData.isPVE ? Anvil.BuilderSim.mRewardChestManager.UXChestForPVEOverflow : Anvil.BuilderSim.mRewardChestManager.OverflowPVPChest;
        UIManager.Instance.PushDialog<InspectRewardPackDialog>(new InspectRewardPackDialog.SetupState
        {
            rewardChest = rewardChest,
            canStartUnlocking = false,
            chestSlotIdx = -1,
            callback = null,
            showOddsOnOpen = true
        });
    }

    /// <summary>
    /// Clears the pending-chest fields and logs the destroy event at once, then hides each fader.
    /// Each fader's callback cleans up and pops the dialog only if it is still the top dialog.
    /// </summary>
    public void DestroyChest()
    {
        Anvil.BuilderSim.LastProtoChestRewarded = -1;

        Anvil.BuilderSim.mRewardChestManager.UXChestForPVEOverflow = null;
        Anvil.BuilderSim.mRewardChestManager.OverflowPVPChest = null;
        StatsTracking.LogBFEPackDestroy(_uxChest);

        foreach (var f in ButtonFaders)
        {
            f.Hide(false, -1.0f, () =>
            {
                if (UIManager.Instance.IsDialogOnTop<ChestObtainedDialog>())
                {
                    Cleanup();
                    UIManager.Instance.PopDialog(this);
                }
            });
        }
    }

    /// <summary>
    /// Only sets the flag. Update then closes the dialog if the tray isn't full, and ExitPanel
    /// tells the overlay OnChestClick(false).
    /// </summary>
    public void MakeChestDisappear()
    {
        _isAdded = true;
    }

    /// <summary>
    /// Cleanup runs first, so the chest button is back under the overlay before the dialog is
    /// popped.
    /// </summary>
    public void ExitPanel()
    {
        Cleanup();
        UIManager.Instance.PopDialog(this);
        if (_isAdded == true)
        {
            BuilderOverlayObj.OnChestClick(false);
        }
    }

    /// <summary>
    /// Payload that Setup casts to. Chest and rewards feed the totals and the reveal dialogs, and
    /// isPVE takes precedence over isOverflow.
    /// </summary>
    public class SetupData
    {
        public ProtoChest Chest;
        public bool isOverflow;
        public bool isPVE;
        public List<RandomItemResult> rewards;
        public Action callback;
    }
}
