/*
 * Shows a gem-spend confirmation whose content depends on SetupData.type. Setup computes the gem
 * price, and for temple switches and chest unlocks Update recomputes it every frame as the time
 * runs down. OnClickUseGemsButton checks a command for the current case. On success it usually
 * stores the commands to run in OnCloseAction and then closes the dialog. When the blocking error
 * is a lack of gems, it swaps to the not-enough-gems panel instead. Every handler reads the stored
 * Data, and SwapPanel changes Data.type to NeedGems, so later clicks close the dialog or open the
 * shop.
 */
using UnityEngine;
using TMPro;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using System.Collections.Generic;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Math;
using EVVONEX.Core;
using EVVONEX.Core.Time;

public class GemUseDialog : DialogBaseWithListener
{
    /// <summary>
    /// Which purchase the dialog confirms. The caller sets it through SetupData.type, and SwapPanel
    /// changes it to NeedGems.
    /// </summary>
    [System.Serializable]
    public enum GemUseCases
    {
        NeedResources,
        SwitchGod,
        NeedGems,
        RefreshFriend,
        UnlockChest,
    };

    [System.Serializable]
    public struct SetupData
    {
        public GemUseCases type;
        public RTSResource ResourceType;
        public FixedPointNumber ResourcesNeeded;
        public BuilderUserCommand CommandToExecute;
        public System.Action callback;
        public Cost[] Costs;
        public bool GetResourceFirst;
        public int value;
        public bool valueTwo;
    };

    public TextMeshProUGUI ActionText;
    public TextMeshProUGUI DescriptionText;
    public CostText CostText;
    public Transform UseGemsPanel;
    public Transform NotEnoughGemsPanel;
    public BFButton Button;

    /// <summary>
    /// The gem price shown for the current case. It is reset to 0 at the start of Setup and of
    /// every Update.
    /// </summary>
    private int mGemsNeeded;
    /// <summary>
    /// Because this is a stored struct field, SwapPanel's change to type persists for later clicks
    /// and frames.
    /// </summary>
    SetupData Data;

    public override void Setup(object setupData, System.Action callback)
    {
        // Unboxes the setup object. Any value that is not a GemUseDialog.SetupData throws here.
        Data = (SetupData)setupData;
        mGemsNeeded = 0;
        // Re-enables the action button's parent, which the over-cap branches below hide.
        Button.transform.parent.gameObject.SetActive(true);


        switch (Data.type)
        {
            case (GemUseCases.SwitchGod):
                ActionText.SetText(RTSData.LocString("Finish Task?"));
                DescriptionText.SetText(RTSData.LocString("Use Gems to switch immediately?"));
                // Gems are charged only while the switch is still locked. Once
                // NextAllowedTempleSwitch is reached, mGemsNeeded stays 0.
                if (Anvil.BuilderSim.NextAllowedTempleSwitch > Anvil.BuilderSim.Now)
                {
                    // Max with zero keeps the price input from ever being a negative number of
                    // seconds.
                    FixedPointNumber timeRemaining = FixedPointNumber.Max(TimeUtils.ToFixedPointNumber(Anvil.BuilderSim.NextAllowedTempleSwitch - Anvil.BuilderSim.Now), FixedPointNumber.Zero);
                    // Setup prices this at the GodSwitch rate. Update recomputes it every frame at
                    // the Default rate and overwrites the display.
                    mGemsNeeded += Anvil.BuilderSim.GetPremiumCostForTime(timeRemaining, RTSBuilderSim.CostForTime.GodSwitch).ToInt();
                }

                CostText.Setup(RTSResource.gems, mGemsNeeded);

                
                Button.ButtonSound = BFButton.ButtonTypes.Other;
                Button.ButtonSoundOverride = "ui_deduct_gold";

                break;
            case (GemUseCases.UnlockChest):
                ActionText.text = "Locked!";
                DescriptionText.text = "Use Gems to open the Battle Chest immediately?";

                // Data.value is used as the chest slot index, so an out-of-range value throws.
                RewardChest chest = Anvil.BuilderSim.mRewardChestManager.RewardChestSlots[this.Data.value];
                // A chest that is unlocking is priced on the seconds left until UnlockFinishTime;
                // an idle chest is priced on its full SecondsToUnlock. For example, a 3600 s
                // unlock started 1000 s ago is priced on 2600 s.
                FixedPointNumber unlockTime = chest.IsUnlocking(Anvil.BuilderSim.Now) ? (FixedPointNumber)(chest.UnlockFinishTime - Anvil.BuilderSim.Now).TotalSeconds : chest.Chest.SecondsToUnlock.ToFixedPointNumber();
                FixedPointNumber gemsNeeded = Anvil.BuilderSim.GetPremiumCostForTime(unlockTime, RTSBuilderSim.CostForTime.Default);
                // The fixed-point price goes straight to CostText and is not stored in
                // mGemsNeeded.
                CostText.Setup(RTSResource.gems, gemsNeeded);

                Button.ButtonSound = BFButton.ButtonTypes.Other;
                Button.ButtonSoundOverride = "ui_deduct_gold";

                break;
            case (GemUseCases.NeedResources):
                // For a single resource, if the amount owned plus the amount needed exceeds the
                // cap, buying cannot help. The dialog then shows a warning and hides the button.
                // For example, 800 gold owned plus 300 needed against a cap of 1000 gives 1100,
                // which is over.
                if (this.Data.ResourceType != RTSResource.cMaxResources && Anvil.BuilderSim.GetResourceAmount(this.Data.ResourceType) + this.Data.ResourcesNeeded > Anvil.BuilderSim.GetResourceCap(this.Data.ResourceType))
                {
                    ActionText.SetText(RTSData.LocString("attention"));
                    DescriptionText.SetText(RTSData.LocString("resource_cap_not_high_enough"));
                    Button.transform.parent.gameObject.SetActive(false);
                    // This break leaves the switch, so the callback and the dialog stats below
                    // still run.
                    break;
                }

                ActionText.SetText(RTSData.LocString("Not Enough Resources"));
                DescriptionText.SetText(RTSData.LocString("Use Gems to fill the missing resources?"));

                // Gold and wood share the gold price conversion, and keys use their own. Any other
                // single resource leaves the price at 0.
                if (Data.ResourceType == RTSResource.gold || Data.ResourceType == RTSResource.wood)
                {
                    mGemsNeeded = Anvil.BuilderSim.GetPremiumCostForGold(Data.ResourcesNeeded).ToInt();
                }
                else if (Data.ResourceType == RTSResource.keys)
                {
                    mGemsNeeded = Anvil.BuilderSim.GetPremiumCostForKeys(Data.ResourcesNeeded).ToInt();
                }
                else if (Data.ResourceType == RTSResource.cMaxResources)
                {
                    // A cMaxResources request prices a whole cost list. The list comes from
                    // CommandToExecute when it is set, otherwise from Data.Costs.
                    Cost[] costs = null;
                    if (Data.CommandToExecute != null)
                    {
                        costs = Data.CommandToExecute.GetCosts(Anvil.BuilderSim);
                    }
                    else
                    {
                        costs = Data.Costs;
                    }
                    mGemsNeeded = 0;
                    // Only BuilderResourceCost entries are priced; other cost types are skipped.
                    foreach (Cost cost in costs)
                    {
                        if (cost is BuilderResourceCost brc)
                        {
                            // Any single cost above its resource cap ends Setup early: it shows
                            // the warning, hides the button and runs the callback.
                            // FireDialogOpenStats is not called on this path.
                            if (brc.Amount > Anvil.BuilderSim.GetResourceCap(brc.Resource))
                            {
                                ActionText.SetText(RTSData.LocString("attention"));
                                DescriptionText.SetText(RTSData.LocString("resource_cap_not_high_enough"));
                                Button.transform.parent.gameObject.SetActive(false);
                                (callback ?? (() => { }))();
                                return;
                            }
                            // A resource other than aether that falls short is priced through the
                            // cost's own GetGemsNeeded. A cost the current amount already covers
                            // adds nothing.
                            if (brc.Resource != RTSResource.aether && brc.Amount - Anvil.BuilderSim.GetResourceAmount(brc.Resource) > FixedPointNumber.Zero)
                            {
                                mGemsNeeded += brc.GetGemsNeeded(Anvil.BuilderSim, true);
                            }
                            else if (brc.Resource == RTSResource.keys && brc.Amount - Anvil.BuilderSim.GetResourceAmount(brc.Resource) > FixedPointNumber.Zero)
                            {
                                mGemsNeeded += Anvil.BuilderSim.GetPremiumCostForKeys(brc.Amount - Anvil.BuilderSim.GetResourceAmount(brc.Resource)).ToInt();
                            }
                        }
                    }
                }
                CostText.Setup(RTSResource.gems, mGemsNeeded);
                break;
            // NeedGems shows only the not-enough-gems panel.
            case (GemUseCases.NeedGems):
                UseGemsPanel.gameObject.SetActive(false);
                NotEnoughGemsPanel.gameObject.SetActive(true);
                break;
            case (GemUseCases.RefreshFriend):
                // RefreshFriend reads CommandToExecute without a null check, so it must be set.
                Cost[] costs2 = Data.CommandToExecute.GetCosts(Anvil.BuilderSim);
                mGemsNeeded = 0;
                for (int i = 0; i < costs2.Length; i++)
                {
                    BuilderResourceCost resourceCost = costs2[i] as BuilderResourceCost;
                    if(resourceCost != null)
                    {
                        // Resource amounts are summed as gems with no conversion; for example, two
                        // costs of 5 give 10. The texts are set only when at least one resource
                        // cost exists.
                        mGemsNeeded += resourceCost.Amount.ToInt();
                        ActionText.SetText(RTSData.LocString("Refresh friend?"));
                        DescriptionText.SetText(RTSData.LocString("Refresh this friend so you can use their shared card again?"));

                        CostText.Setup(RTSResource.gems, mGemsNeeded);
                    }
                }
                break;

        }
        (callback ?? (() => { }))();

        FireDialogOpenStats();
    }

    public override void OnExitButtonClicked()
    {
        // Closing goes through the base only while a GemUseDialog is on the dialog stack.
        if (UIManager.Instance.IsDialogOnStack<GemUseDialog>()) base.OnExitButtonClicked();
    }

    /// <summary>
    /// Called while already in NeedGems, it closes the dialog. Otherwise it switches Data.type to
    /// NeedGems and toggles both panels.
    /// </summary>
    public void SwapPanel()
    {
        if (Data.type == GemUseCases.NeedGems)
        {
            OnExitButtonClicked();
        }
        else
        {
            Data.type = GemUseCases.NeedGems;
            // The panels are toggled rather than set explicitly, which relies on them being in
            // opposite states.
            UseGemsPanel.gameObject.SetActive(!UseGemsPanel.gameObject.activeSelf);
            NotEnoughGemsPanel.gameObject.SetActive(!NotEnoughGemsPanel.gameObject.activeSelf);
        }
    }

    public void OnClickGoToShop()
    {
        // In any other case, the first press only swaps to the not-enough-gems panel. The shop
        // opens on a press made while in NeedGems.
        if (Data.type != GemUseCases.NeedGems)
        {
            SwapPanel();
            return;
        }

        // Opening the gems shop is stored in OnCloseAction before the dialog is popped.
        OnCloseAction = () =>
            UIManager.Instance.GoToShop(ProtoShopCategory.GemsCategory.Proto as ProtoShopCategory);

        UIManager.Instance.PopDialog(this);
    }

    public void OnClickUseGemsButton()
    {
        switch (Data.type)
        {
            case (GemUseCases.SwitchGod):
                AccelerateTempleSwitchCommand c = new AccelerateTempleSwitchCommand();
                // The temple switch is accelerated on the headquarters building.
                c.BuildingId = Anvil.BuilderSim.GetHeadquarters().InstanceID;
                if (c.CanExecute(Anvil.BuilderSim))
                {
                    Anvil.UxManager.ProcessBuilderCommand(c);
                    // The follow-up command and callback run only after the switch succeeds. A
                    // failing follow-up shows its first error in a message box, and the callback
                    // still runs afterwards.
                    OnExitButtonClicked();

                    var errors = new List<string>();
                    if (Data.CommandToExecute != null)
                    {
                        if (Data.CommandToExecute.CanExecute(Anvil.BuilderSim, errors))
                            Anvil.UxManager.ProcessBuilderCommand(Data.CommandToExecute);
                        else
                            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("unable_to_use_gems"), errors[0], new System.Action(OnExitButtonClicked), null);
                    }

                    if (Data.callback != null)
                        Data.callback();
                }
                else
                {
                    // A CanExecute failure for any reason swaps to the not-enough-gems panel.
                    SwapPanel();
                }
                break;
            case (GemUseCases.UnlockChest):
                var unlockChestCommand = new RewardChestClaimCommand(this.Data.value) { UseGems = true };
                var commandErrors = new List<string>();
                // A gems error plays an error sound and swaps panels. Any other error leaves the
                // dialog unchanged.
                if (!unlockChestCommand.CanExecute(Anvil.BuilderSim, commandErrors))
                {
                    if (commandErrors.Contains(RTSResource.gems.ToString()))
                    {
                        BFAudioManager.PlaySound("ui_error");
                        SwapPanel();
                    }
                    break;
                }

                // Wraps the claim so it runs from OnCloseAction once the dialog closes. It
                // disables the selected chest if a RewardChestDialog is on top, processes the
                // claim, then runs the callback.
                var claimOnCloseCallback = new System.Action(() =>
                {
                    BFAudioManager.PlaySound("ui_button_buy");
                    this.OnCloseAction = new System.Action(() =>
                    {
                        RewardChestDialog dialog = UIManager.Instance.GetTopDialog<RewardChestDialog>();
                        if (dialog != null)
                            dialog.DisableSelectedChest();

                        Anvil.UxManager.ProcessBuilderCommand(unlockChestCommand);

                        if (this.Data.callback != null)
                            this.Data.callback();
                    });
                    OnExitButtonClicked();
                });

                var chest = Anvil.BuilderSim.mRewardChestManager.RewardChestSlots[this.Data.value];
                // If the chest's gold and wood would push resources over their caps, the claim
                // waits for the confirm button in a message box. Otherwise it runs at once.
                if (Anvil.BuilderSim.WillResourcePutMeOverCap(chest.GetTotalGoldCount().ToFixedPointNumber(), chest.GetTotalWoodCount().ToFixedPointNumber()))
                {
                    UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckAndX,
                        RTSData.LoadedData.GetLocString("are_you_sure_resource_cap"),
                        RTSData.LoadedData.GetLocString("resource_cap_chest"),
                        RTSData.LoadedData.GetLocString("claim_chest_over_cap"),
                        RTSData.LoadedData.GetLocString("cancel_open_chest_over_cap"),
                        claimOnCloseCallback, null);
                }
                else
                {
                    claimOnCloseCallback();
                }
                break;
            case (GemUseCases.RefreshFriend):
                var command = Data.CommandToExecute;
                var refreshErrors = new List<string>();
                // Proceeds when the command can run, or when its errors do not include gems. Only
                // a gems error swaps panels. Any other failure is caught by the re-check inside
                // OnCloseAction.
                if (command.CanExecute(Anvil.BuilderSim, refreshErrors) || !refreshErrors.Contains(RTSResource.gems.ToString()))
                {
                    OnCloseAction = () =>
                    {
                        if (Data.GetResourceFirst)
                            Anvil.UxManager.ProcessBuilderCommand(command);

                        if (Data.CommandToExecute != null)
                        {
                            if (Data.CommandToExecute.CanExecute(Anvil.BuilderSim, refreshErrors))
                                Anvil.UxManager.ProcessBuilderCommand(Data.CommandToExecute);
                            else
                            {
                                // When the follow-up fails at close time, the first collected
                                // error is shown and the callback is skipped.
                                UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("unable_to_use_gems"), refreshErrors[0], new System.Action(OnExitButtonClicked), null);
                                return;
                            }
                        }

                        if (Data.callback != null)
                            Data.callback();
                    };
                    OnExitButtonClicked();
                }
                else if (refreshErrors.Contains(RTSResource.gems.ToString()))
                {
                    SwapPanel();
                }
                break;
            case (GemUseCases.NeedResources):
                ActionText.SetText(RTSData.LocString("Buy Resources?"));

                // cMaxResources buys every resource that falls short through one
                // BuyMultipleResourcesCommand. Any other type buys ResourceType through a single
                // BuyResourcesCommand.
                if(Data.ResourceType == RTSResource.cMaxResources)
                {
                    Cost[] costs = null;
                    if (Data.CommandToExecute != null)
                    {
                        costs = Data.CommandToExecute.GetCosts(Anvil.BuilderSim);
                    }
                    else
                    {
                        costs = Data.Costs;
                    }

                    // These are parallel lists: resources[i], stored as int, pairs with
                    // amounts[i], its shortfall. For example, needing 500 gold with 200 owned adds
                    // gold with an amount of 300.
                    var resources = new List<int>();
                    var amounts = new List<FixedPointNumber>();

                    for (int i = 0; i < costs.Length; i++)
                    {
                        BuilderResourceCost resourceCost = costs[i] as BuilderResourceCost;
                        if(resourceCost != null)
                        {
                            FixedPointNumber currentAmount = Anvil.BuilderSim.GetResourceAmount(resourceCost.Resource);
                            if (resourceCost.Amount - currentAmount > FixedPointNumber.Zero)
                            {
                                resources.Add((int)resourceCost.Resource);
                                amounts.Add(resourceCost.Amount - currentAmount);
                            }
                        }
                    }
                
                    var cmd = new BuyMultipleResourcesCommand(resources, amounts);
                    var cmdErrors = new List<string>();
                    // This uses the same rule as RefreshFriend: proceed unless the blocking error
                    // is gems.
                    if (cmd.CanExecute(Anvil.BuilderSim, cmdErrors) || !cmdErrors.Contains(RTSResource.gems.ToString()))
                    {
                        OnCloseAction = () =>
                        {
                            // With GetResourceFirst, the purchase runs before the follow-up. The
                            // follow-up's CanExecute is then checked against the updated
                            // resources.
                            if (Data.GetResourceFirst)
                                Anvil.UxManager.ProcessBuilderCommand(cmd);

                            if (Data.CommandToExecute != null)
                            {
                                if (Data.CommandToExecute.CanExecute(Anvil.BuilderSim, cmdErrors))
                                {
                                    BFAudioManager.PlaySound("ui_button_buy");
                                    Anvil.UxManager.ProcessBuilderCommand(Data.CommandToExecute);
                                }
                                else
                                {
                                    UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("unable_to_use_gems"), cmdErrors[0], new System.Action(OnExitButtonClicked), null);
                                    return;
                                }
                            }

                            if (Data.callback != null)
                                Data.callback();
                        };
                        OnExitButtonClicked();
                    }
                    else if (cmdErrors.Contains(RTSResource.gems.ToString()))
                    {
                        SwapPanel();
                    }
                }
                else
                {
                    // ResourcesNeeded is bought as given and is not reduced by the amount already
                    // owned.
                    var cmd = new BuyResourcesCommand(Data.ResourceType, Data.ResourcesNeeded);
                    var cmdErrors = new List<string>();
                    if (cmd.CanExecute(Anvil.BuilderSim, cmdErrors) || !cmdErrors.Contains(RTSResource.gems.ToString()))
                    {
                        OnCloseAction = () =>
                        {
                            if (Data.GetResourceFirst)
                            {
                                Anvil.UxManager.ProcessBuilderCommand(cmd);
                            }

                            if (Data.CommandToExecute != null)
                            {
                                if (Data.CommandToExecute.CanExecute(Anvil.BuilderSim, cmdErrors))
                                {
                                    BFAudioManager.PlaySound("ui_button_buy");
                                    Anvil.UxManager.ProcessBuilderCommand(Data.CommandToExecute);
                                }
                                else
                                {
                                    UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("unable_to_use_gems"), cmdErrors[0], new System.Action(OnExitButtonClicked), null);
                                    return;
                                }
                            }

                            if (Data.callback != null)
                                Data.callback();
                        };
                        OnExitButtonClicked();
                    }
                    else if (cmdErrors.Contains(RTSResource.gems.ToString()))
                    {
                        SwapPanel();
                    }
                }

                break;
        }
    }

    public override void Cleanup()
    {
        base.Cleanup();
    }

    protected override void Update()
    {
        // Only the time-based cases are refreshed every frame. Other cases keep the texts set in
        // Setup.
        mGemsNeeded = 0;

        switch (Data.type)
        {
            case (GemUseCases.SwitchGod):
                ActionText.SetText(RTSData.LocString("Finish Task?"));
                DescriptionText.SetText(RTSData.LocString("Use gems to switch God immediately?"));
                if (Anvil.BuilderSim.NextAllowedTempleSwitch > Anvil.BuilderSim.Now)
                {
                    // Recomputed every frame so the price falls as the switch cooldown runs out.
                    FixedPointNumber timeRemaining = FixedPointNumber.Max(TimeUtils.ToFixedPointNumber(Anvil.BuilderSim.NextAllowedTempleSwitch - Anvil.BuilderSim.Now), FixedPointNumber.Zero);
                    mGemsNeeded += Anvil.BuilderSim.GetPremiumCostForTime(timeRemaining, RTSBuilderSim.CostForTime.Default).ToInt();
                }

                CostText.Setup(RTSResource.gems, mGemsNeeded);
                Button.ButtonSound = BFButton.ButtonTypes.Other;
                Button.ButtonSoundOverride = "ui_deduct_gold";

                // Once the switch is free, the price drops to 0 and the dialog closes itself.
                if (mGemsNeeded <= 0)
                    OnExitButtonClicked();
                break;
            case (GemUseCases.UnlockChest):
                ActionText.text = "Locked!";
                DescriptionText.text = "Use Gems to open the Battle Chest immediately?";

                // The chest price is refreshed every frame with the same formula as Setup. Unlike
                // SwitchGod, this case never closes the dialog on its own.
                RewardChest chest = Anvil.BuilderSim.mRewardChestManager.RewardChestSlots[this.Data.value];
                FixedPointNumber unlockTime = chest.IsUnlocking(Anvil.BuilderSim.Now) ? (FixedPointNumber)(chest.UnlockFinishTime - Anvil.BuilderSim.Now).TotalSeconds : chest.Chest.SecondsToUnlock.ToFixedPointNumber();
                FixedPointNumber gemsNeeded = Anvil.BuilderSim.GetPremiumCostForTime(unlockTime, RTSBuilderSim.CostForTime.Default);
                CostText.Setup(RTSResource.gems, gemsNeeded);

                Button.ButtonSound = BFButton.ButtonTypes.Other;
                Button.ButtonSoundOverride = "ui_deduct_gold";

                break;
        }
        // The base update runs after the per-case refresh.
        base.Update();
    }
}
