/*
 * Confirms and carries out a shop item purchase. Setup takes a SetupState holding the item, its
 * displayed cost and an optional success callback. It fills the title, description and purchase
 * button, and for percentage refills it previews how much of the resource would be added.
 * OnClickPurchase either hands in-app items to the store flow or builds a builder command and
 * checks it against the sim. It then branches into a confirmation, gift, server-first, immediate
 * or insufficient-resource path. PlayResult is the shared success ending, and each click ends with
 * a call to FireClickPurchaseStats.
 */
using System.Collections.Generic;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using UnityEngine;
using System.Linq;
using EVVONEX.Core;
using TMPro;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Math;
using EVVONEX.Core.Time;
using EVVONEX.Session;
using EVVONEX.Stats;
using UnityEngine.UI;

public class PurchaseConfirmationDialog : DialogBaseWithListener
{
    public TextMeshProUGUI Title;
    public TextMeshProUGUI Description;
    public BFResourceButton PurchaseButton;
    public GameObject ResourcesPanel;
    public GameObject ResourceItemPrefab;

    /// <summary>
    /// Set once in Setup and read by every later handler, so OnClickPurchase and PlayResult rely on
    /// Setup having run first.
    /// </summary>
    private SetupState _setupState;

    /// <summary>
    /// Cost only drives what the button shows; whether the purchase can go ahead is decided by the
    /// command's CanExecute in OnClickPurchase, not by this value.
    /// </summary>
    public class SetupState
    {
        public ProtoShopItem ShopItem;
        public FixedPointNumber Cost;
        public System.Action SuccessCallback;
    }

    public override void Setup(object setupData, System.Action callback)
    {
        // setupData must be a SetupState: the cast gives null for any other type, and every
        // following line dereferences the result.
        _setupState = setupData as SetupState;

        Title.SetText(_setupState.ShopItem.FriendlyName);
        Description.SetText(_setupState.ShopItem.FriendlyDesc);

        // A zero cost gives a plain "Free!" button with no resource; any nonzero cost shows the
        // item's cost resource type with this amount.
        if (_setupState.Cost.IsNotZero)
        {
            PurchaseButton.Setup("Purchase", _setupState.ShopItem.CostResource.ResourceType, _setupState.Cost);
        }
        else
        {
            PurchaseButton.Setup("Free!");
        }

        if (_setupState.ShopItem.Type == ProtoShopItem.ProtoShopItemType.resource_percentage)
        {
            // The item's proto id name must exactly match an RTSResource member name, because
            // Enum.Parse throws an ArgumentException otherwise.
            RTSResource resource = (RTSResource)System.Enum.Parse(typeof(RTSResource), _setupState.ShopItem.ProtoId.Name);
            FixedPointNumber resourceMax = Anvil.BuilderSim.GetResourceCap(resource);
            // Quantity is a percentage of the current cap, and the result is clamped to the free
            // space below the cap. For example, Quantity 25 with a cap of 1000 and 900 held gives
            // 25/100*1000 = 250, then Min(250, 1000-900) = 100.
            FixedPointNumber amountToRefill = (FixedPointNumber.Create(_setupState.ShopItem.Quantity) / FixedPointNumber.OneHundred) * resourceMax;
            amountToRefill = FixedPointNumber.Min(amountToRefill, (resourceMax - Anvil.BuilderSim.GetResourceAmount(resource)));

            // Fills the panel with a single CostText entry showing the clamped refill amount, with
            // AdjustColor turned off.
            UIHelpers.SetupContainer<CostText, RTSResource>(ResourceItemPrefab, ResourcesPanel, new List<RTSResource> { resource },
                                                            (item, res) =>
                                                            {
                                                                item.Setup(res, amountToRefill, new CostText.Options { AdjustColor = false });
                                                            });
        }

        // The caller's callback runs after all content is filled in but before the open event is
        // logged.
        if (callback != null)
        {
            callback();
        }

        FireDialogOpenStats();
    }

    /// <summary>
    /// Runs from the purchase button. targetMsgBox names the message box that the chosen branch
    /// opens and is passed to FireClickPurchaseStats at the end; it stays empty when no branch
    /// assigns it.
    /// </summary>
    public void OnClickPurchase()
    {
        string targetMsgBox = string.Empty;
        ProtoShopItem _shopItem = _setupState.ShopItem;
        if (_shopItem != null)
        {
            // In-app purchases skip the command and the error checks below entirely.
            if (_shopItem.IsInAppPurchase)
            {
                Anvil.ExecuteIAPShopItemPurchase(_shopItem);
            }
            else
            {
                BuilderUserCommand cmd = null;
                // Any recipient other than self makes this a gift, which uses a separate command
                // whose message carries the buyer's name and the item name.
                bool sendingAsGift = _shopItem.Recipient != ProtoShopItem.ProtoShopRecipient.self;
                if (!sendingAsGift)
                {
                    cmd = new PurchaseShopItemCommand(_shopItem.Id, string.Empty);
                }
                else
                {
                    cmd = new PurchaseShopGiftCommand(_shopItem.Id, string.Format("{0} bought a {1} for you!", Anvil.BuilderSim.Player.Name, _shopItem.FriendlyName));
                }
                List<string> errors = new List<string>();
                // CanExecute fills errors with the reasons the command cannot run. The later
                // branches detect a missing cost resource by finding its enum name in that list.
                if (cmd.CanExecute(Anvil.BuilderSim, errors))
                {
                    BFAudioManager.PlayCompositeSound("ui_button_buy,ui_button_close");
                    // The rank for the player's current XP supplies the slot limit, which is
                    // ConnectionSlots plus PurchasableConnectionSlots.
                    ProtoPlayerRank nextRankData = RTSData.LoadedData.GetPlayerRankForXp(Anvil.BuilderSim.PlayerXp);
                    // If this purchase would reach or pass that limit, the player is asked first.
                    // For example, a limit of 5+3 = 8 with 6 slots owned and Quantity 2 gives 8 <=
                    // 8, so the box shows 2 buyable, 6 owned and 8 maximum.
                    if (_shopItem.Type == ProtoShopItem.ProtoShopItemType.connections && (nextRankData.ConnectionSlots + nextRankData.PurchasableConnectionSlots) <= (Anvil.BuilderSim.ConnectionSlots + _shopItem.Quantity))
                    {
                        UIManager.Instance.ShowMessageBox(
                            MessageBox.ButtonState.CheckAndX,
                            RTSData.LocString("are_you_sure?"),
                            RTSData.LocStringFormat("buy_connection_slots_overflow"
                                , (nextRankData.ConnectionSlots + nextRankData.PurchasableConnectionSlots) - Anvil.BuilderSim.ConnectionSlots
                                , Anvil.BuilderSim.ConnectionSlots
                                , nextRankData.ConnectionSlots + nextRankData.PurchasableConnectionSlots
                            ),
                            "Purchase", "Cancel",
                            () =>
                            {
                                // The command is processed only if the player confirms, and
                                // PlayResult closes this dialog before the command is sent.
                                PlayResult("Purchase Successful!");
                                Anvil.UxManager.ProcessBuilderCommand(cmd, null);
                            });
                        targetMsgBox = "connection_confirmation";
                    }
                    else if (sendingAsGift)
                    {
                        // Gifts wait for the command result behind a connecting popup, and both
                        // result branches hide that popup.
                        UIManager.Instance.ShowConnectingPopup(false, 0);

                        Anvil.UxManager.ProcessBuilderCommand(cmd, result =>
                        {
                            if (result.SimProcessed)
                            {
                                PlayResult(string.Format("You Sent: {0}", _shopItem.FriendlyName));
                                UIManager.Instance.HideConnectingPopup();
                            }
                            else
                            {
                                UIManager.Instance.HideConnectingPopup();
                                // NoRecipients gets its own message, and any other error falls
                                // back to a generic can't-send message naming the item; both
                                // callbacks of either box close this dialog.
                                switch (result.ErrorCode)
                                {
                                    case BFUserError.NoRecipients:
                                        UIManager.Instance.ShowMessageBox(
                                            MessageBox.ButtonState.CheckOnly,
                                            RTSData.LocString("unable_to_send:"),
                                            RTSData.LocString("no_friends_to_gift"),
                                            OnExitButtonClicked, OnExitButtonClicked
                                        );
                                        break;

                                    default:
                                        UIManager.Instance.ShowMessageBox(
                                            MessageBox.ButtonState.CheckOnly,
                                            RTSData.LocString("unable_to_send:"),
                                            RTSData.LocStringFormat("single_object_format", _shopItem.FriendlyName),
                                            OnExitButtonClicked, OnExitButtonClicked
                                        );
                                        break;
                                }
                                targetMsgBox = "unable_to_send_gift";
                            }
                        });
                    }
                    else if (cmd.IsServerFirst)
                    {
                        // Server-first commands also wait behind the popup. On success the dialog
                        // is finished only if it still exists and is on the dialog stack.
                        UIManager.Instance.ShowConnectingPopup(false, 0);

                        Anvil.UxManager.ProcessBuilderCommand(cmd,
                            (result) =>
                            {
                                // If the dialog is still current dialog, then connected via websocket and send message. Otherwise probably disconnected and will not get message.
                                if (result.SimProcessed)
                                {
                                    if (this != null && this.gameObject != null && this.transform != null && UIManager.Instance.IsDialogOnStack<PurchaseConfirmationDialog>())
                                    {
                                        PlayResult("Purchase Successful!");
                                        UIManager.Instance.HideConnectingPopup();
                                    }
                                }
                                else
                                {
                                    UIManager.Instance.HideConnectingPopup();
                                    UIManager.Instance.ShowMessageBox(
                                        MessageBox.ButtonState.CheckOnly,
                                        RTSData.LocString("unable_to_complete_purchase"),
                                        RTSData.LocString("an_error_occurred"),
                                        OnExitButtonClicked, OnExitButtonClicked
                                    );
                                    targetMsgBox = "unable_to_complete_purchase";
                                }
                            });
                    }
                    else
                    {
                        // Commands needing no server round trip count as succeeded at once:
                        // PlayResult closes the dialog before the command is processed, and no
                        // result callback is given.
                        PlayResult("Purchase Successful!");
                        Anvil.UxManager.ProcessBuilderCommand(cmd, null);
                    }
                }
                else if (errors.Contains(_shopItem.CostResource.ResourceType.ToString()))
                {
                    // Reached only when CanExecute failed and errors contains the cost resource's
                    // name. Aether gets its own message, gems offer the gem shop, and any other
                    // resource opens GemUseDialog.
                    if (_shopItem.CostResource.ResourceType != RTSResource.aether)
                    {
                        BFAudioManager.PlaySound("ui_error");
                        if (_shopItem.CostResource.ResourceType == RTSResource.gems)
                        {
                            UIManager.Instance.ShowMessageBox(
                                MessageBox.ButtonState.CheckOnly,
                                RTSData.LocString("not_enough_gems"),
                                RTSData.LocString("purchase_more_gems_to_complete_purchase"),
                                () =>
                                {
                                    // The first callback opens the gems shop category, while the
                                    // second one closes this dialog.
                                    UIManager.Instance.GoToShop(ProtoShopCategory.GemsCategory.Proto as ProtoShopCategory);
                                },
                                OnExitButtonClicked);
                            targetMsgBox = "not_enough_gems";
                        }
                        else
                        {
                            // GemUseDialog receives the shortfall and the same command as
                            // CommandToExecute. For example, a cost of 500 with 320 held passes
                            // ResourcesNeeded = 180.
                            UIManager.Instance.PushDialog<GemUseDialog>(
                                new GemUseDialog.SetupData
                                {
                                    type = GemUseDialog.GemUseCases.NeedResources,
                                    ResourceType = _shopItem.CostResource.ResourceType,
                                    ResourcesNeeded = _shopItem.CostAmount - Anvil.BuilderSim.GetResourceAmount(_shopItem.CostResource.ResourceType),
                                    GetResourceFirst = true,
                                    CommandToExecute = cmd,
                                    callback = () =>
                                    {
                                        // Its callback closes this dialog for every item type
                                        // except chests, which leave it open.
                                        if (_shopItem.Type != ProtoShopItem.ProtoShopItemType.chest)
                                        {
                                            OnExitButtonClicked();
                                        }
                                    }
                                }
                            );
                        }
                    }
                    else
                    {
                        BFAudioManager.PlaySound("ui_error");
                        UIManager.Instance.ShowMessageBox(
                            MessageBox.ButtonState.CheckOnly,
                            RTSData.LocString("not_enough_aether"),
                            RTSData.LocString("gain_more_aether_message"),
                            OnExitButtonClicked, OnExitButtonClicked
                        );
                        targetMsgBox = "not_enough_aether";
                    }
                }
                else if (errors.Count > 0)
                {
                    // Any other failure shows only the first error, cast to LocalizedString, and
                    // records that same string as the stats target.
                    BFAudioManager.PlaySound("ui_error");
                    UIManager.Instance.ShowMessageBox(
                        MessageBox.ButtonState.CheckOnly,
                        RTSData.LocString("error"),
                        (LocalizedString)errors[0],
                        OnExitButtonClicked, OnExitButtonClicked
                    );
                    targetMsgBox = errors[0];
                }
            }
        }

        // Called after any message box pushed synchronously above, with forceTrack passed as true.
        FireClickPurchaseStats(targetMsgBox, true);
    }

    /// <summary>
    /// Shared success ending: a completion sound, the optional SuccessCallback, then a toaster with
    /// the message, and finally this dialog closes.
    /// </summary>
    void PlayResult(string message)
    {
        BFAudioManager.PlaySound("ui_quest_complete");

        if (_setupState.SuccessCallback != null)
        {
            _setupState.SuccessCallback();
        }

        UIManager.ToasterInstance.PushToaster(new ToasterMessage.MessageData { Text = message });
        OnExitButtonClicked();
    }

    /// <summary>
    /// Logs only when IsDialogToTrack allows it, using UIManager's current ButtonSource and this
    /// dialog's target name.
    /// </summary>
    public override void FireDialogOpenStats()
    {
        if (!IsDialogToTrack())
        {
            return;
        }

        string source = UIManager.Instance.ButtonSource;
        StatsTracking.LogBFEMarketUI(source, StatsTracking.UIAction.shopItem_open.ToString(), GetDialogTargetName());
    }

    /// <summary>
    /// Only changes the default close action to shopItem_close; the base class does the logging.
    /// </summary>
    public override void FireDialogCloseStats(StatsTracking.UIAction action = StatsTracking.UIAction.shopItem_close)
    {
        base.FireDialogCloseStats(action);
    }

    /// <summary>
    /// The target is taken from the last entry of the dialog stack. An entry with no live dialog
    /// uses its type name, with "_" and targetMsgBox appended for MessageBox and ErrorBox (for
    /// example "MessageBox_not_enough_gems"). Otherwise the dialog's own target name is used, and a
    /// null entry leaves the target empty.
    /// </summary>
    public void FireClickPurchaseStats(string targetMsgBox, bool forceTrack = false)
    {
        if (!IsDialogToTrack(forceTrack))
        {
            return;
        }

        string source = UIManager.Instance.ButtonSource;
        string target = string.Empty;
        var stackInfo = UIManager.Instance.DialogStack[UIManager.Instance.DialogStackCount - 1];
        if (stackInfo != null)
        {
            if (stackInfo.dialog == null)
            {
                if (stackInfo.dialogType == typeof(MessageBox) || stackInfo.dialogType == typeof(ErrorBox))
                {
                    target = stackInfo.dialogType.Name + "_" + targetMsgBox;
                }
                else
                {
                    target = stackInfo.dialogType.Name;
                }
            }
            else
            {
                target = stackInfo.dialog.GetDialogTargetName();
            }
        }

        StatsTracking.LogBFEMarketUI(source, StatsTracking.UIAction.click_confirm_purchase.ToString(), target);
    }
}
