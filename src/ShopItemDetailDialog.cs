/*
 * Shows a shop item's details in a dialog and carries out its purchase. Setup takes the item from
 * a SetupState, fills in the title, description, image and cost, shows the detailed description
 * lines and logs an open event. The info button switches the description panel between the
 * detailed description and the odds description. Update refreshes the cost each frame while the
 * cost text is active. OnButtonClicked picks an in-app purchase, a self purchase or a gift
 * command, checks it, and then either runs it or shows a message for the first failure reason,
 * before logging the click.
 */
using System;
using System.Collections.Generic;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Anvil;
using UnityEngine;
using TMPro;
using EVVONEX.PELMEVEL.RTS;
using UnityEngine.UI;
using EVVONEX.Core.Math;
using EVVONEX.Session;
using EVVONEX.Stats;

public class ShopItemDetailDialog : DialogBase
{
    #region SetupData

    /// <summary>
    /// Passed to Setup as the untyped state. Setup casts it with "as" and reads protoShopItem with
    /// no null check, so it must be a SetupState that carries an item.
    /// </summary>
    public class SetupState
    {
        public ProtoShopItem protoShopItem;
    }

    #endregion

    public Image BG;
    public BFFader BGFader;
    SetupState _setupState;

    public TextMeshProUGUI Title;
    public TextMeshProUGUI Description;

    public Image            PackImage;
    public CostText         Cost;
    public GameObject       FreeOverride;
    public BFScrollPanel    DescriptionScrollPanel;
    public GameObject       InfoButton;
    public Image            InfoButtonBackground;

    /// <summary>
    /// Set once a purchase hands control elsewhere, either to the in-app store or to a chest reward
    /// dialog. The next time this dialog regains focus, it closes itself.
    /// </summary>
    private bool _exitOnFocus;
    /// <summary>
    /// The info button background uses this blue while the detailed description is shown and the
    /// orange below while the odds are shown.
    /// </summary>
    private readonly Color _infoButtonDescriptionColor = new Color(0.0f, 0.502f, 1.0f);
    private readonly Color _infoButtonOddsColor = new Color(1.0f, 0.541f, 0.0f);
    
    private ProtoShopItem _protoShopItem;

    /// <summary>
    /// Records which description is on screen, so OnInfoButtonClicked can switch to the other one.
    /// </summary>
    private bool _showingOdds;

    public override void Setup(object state, Action callback)
    {
        _setupState = state as SetupState;
        _protoShopItem = _setupState.protoShopItem;

        // Setup display
        Title.SetText(_protoShopItem.FriendlyName);
        Description.SetText(_protoShopItem.FriendlyDesc);
        PackImage.sprite = UIManager.GetUISpriteByName(_protoShopItem.IconName);
        // UpdateCost also sets Title, to the same FriendlyName.
        UpdateCost();

        ShowDetailedDescription();

        // The info button appears only when the item has an odds description to switch to.
        this.InfoButton.SetGameObjectActive(_protoShopItem.HasOddsDescription());

        FireDialogOpenStats();

        base.Setup(state, callback);
    }

    private void ShowDetailedDescription()
    {
        this.InfoButtonBackground.color = this._infoButtonDescriptionColor;
        this._showingOdds = false;
        var description = (_setupState.protoShopItem.DetailedDescription.Proto as ProtoShopItemDescription);
        PopulateDescriptionInset(description);
    }

    private void ShowOdds()
    {
        this.InfoButtonBackground.color = this._infoButtonOddsColor;
        this._showingOdds = true;
        var description = (_setupState.protoShopItem.OddsDescription.Proto as ProtoShopItemDescription);
        PopulateDescriptionInset(description);
    }

    /// <summary>
    /// The scroll panel builds one child for each description line. The callback fills each child
    /// by index, passing in the content panel's width and OnLinkCallback for the line's links. When
    /// DescriptionScrollPanel is null, the shown description is left unchanged.
    /// </summary>
    private void PopulateDescriptionInset(ProtoShopItemDescription shopItemDescription)
    {
        if (this.DescriptionScrollPanel != null)
        {
            var job_objects = shopItemDescription.DescriptionLines;

            DescriptionScrollPanel.SetupObjectFunction = (int index, Transform child) =>
            {
                var scroll_rect = DescriptionScrollPanel.ContentPanel as RectTransform;
                var description_line = child.GetComponent<ShopDescriptionLine>();
                description_line.Setup(shopItemDescription.DescriptionLines[index], scroll_rect.rect.width, OnLinkCallback);
            };

            DescriptionScrollPanel.SetupObjects(job_objects);
        }
    }

    /// <summary>
    /// Links from description lines are passed as they are to bfgManager.showWebBrowser.
    /// </summary>
    private void OnLinkCallback(string link)
    {
        bfgManager.showWebBrowser(link);
    }



    /// <summary>
    /// The cost is recomputed every frame while its text is active. This picks up store price
    /// strings that arrive later and percentage costs that change with resource amounts.
    /// </summary>
    protected override void Update()
    {
        base.Update();
        if (Cost.gameObject.activeSelf)
        {
            UpdateCost();
        }
    }

    /// <summary>
    /// Uses the same cost rules as the shop card. In-app items show the store price string or zero
    /// dollars, and real-money items show CostAmount in dollars. Resource items show CostAmount or
    /// the first-time override, and percentage items show the first cost computed by a purchase
    /// command.
    /// </summary>
    void UpdateCost()
    {
        if (_protoShopItem.IsInAppPurchase)
        {
            var info = Anvil.GetInAppPurchaseProductInfo(_protoShopItem.InAppPurchaseProductID);
            string strCost = string.Format("${0:0.00}", 0f);
            string strItemName = _protoShopItem.FriendlyName;
            if (info != null && !string.IsNullOrEmpty(info.priceString))
            {
                strCost = info.priceString;
            }

            Title.SetText(strItemName);
            Cost.SetupDollars(strCost);
        }
        else
        {
            Title.SetText(_protoShopItem.FriendlyName);
            if (_protoShopItem.CostType == ProtoShopItem.ProtoShopItemCostType.IAP)
            {
                Cost.SetupDollars(string.Format("${0:0.00}", _protoShopItem.CostAmount.ToFloat()));
            }
            else if (_protoShopItem.Type != ProtoShopItem.ProtoShopItemType.resource_percentage)
            {
                FixedPointNumber cost = _protoShopItem.CostAmount;

                if (!Anvil.BuilderSim.QuestManager.IsFTUEComplete)
                {
                    ProtoPropertyBag ftueOverrides = RTSData.LoadedData.GetProtoObject<ProtoPropertyBag>("ui_ftue_overrides", false);
                    int? cardCost = ftueOverrides.GetInt("cardCost");
                    if (cardCost != null)
                    {
                        cost = FixedPointNumber.Create(cardCost.Value);
                    }

                    FreeOverride.SetActive(true);
                }

                Cost.Setup(_protoShopItem.CostResource.ResourceType, cost);
            }
            else
            {
                PurchaseShopItemCommand purchaseCommand = new PurchaseShopItemCommand(_protoShopItem.Id, string.Empty);
                BuilderResourceCost resourceCost = purchaseCommand.GetCosts(Anvil.BuilderSim)[0];

                Cost.Setup(_protoShopItem.CostResource.ResourceType, resourceCost.Amount);
            }
        }
    }

    public override void Show()
    {
        base.Show();

        BGFader.Show();
        BFAudioManager.PlaySound("ui_card_zoom_in");
    }

    /// <summary>
    /// If an earlier purchase flow set _exitOnFocus, regaining focus closes the dialog.
    /// </summary>
    public override void OnFocused()
    {
        base.OnFocused();
        if (_exitOnFocus)
        {
            OnExitButtonClicked();
        }
    }

    public void OnButtonClicked()
    {
        // Holds the name of a message box opened below, for the stats call at the end. It stays
        // empty when no box is opened.
        string targetMsgBox = string.Empty;
        ProtoShopItem _shopItem = _setupState.protoShopItem;
        if (_shopItem != null)
        {
            // In-app purchases start with no callback and end the click here, so no click stats
            // are logged for them. The dialog closes when focus returns.
            if (_shopItem.IsInAppPurchase)
            {
                Anvil.ExecuteIAPShopItemPurchase(_shopItem);
                _exitOnFocus = true;

                return;
            }

            BuilderUserCommand cmd = null;
            // Self purchases use PurchaseShopItemCommand. Otherwise a gift command carries a
            // message naming the player and the item.
            if (_shopItem.Recipient == ProtoShopItem.ProtoShopRecipient.self)
                cmd = new PurchaseShopItemCommand(_shopItem.Id, string.Empty);
            else
                cmd = new PurchaseShopGiftCommand(_shopItem.Id, string.Format("{0} bought a {1} for you!", Anvil.BuilderSim.Player.Name, _shopItem.FriendlyName));

            List<string> failureReasons = new List<string>();
            // CanExecute fills failureReasons when it refuses, and those strings choose the
            // branches below.
            if (cmd.CanExecute(Anvil.BuilderSim, failureReasons))
            {
                // The buy sound plays as soon as the check passes, before any confirmation or
                // server result.
                BFAudioManager.PlayCompositeSound("ui_button_buy,ui_button_close");
                ProtoPlayerRank rank = RTSData.LoadedData.GetPlayerRankForXp(Anvil.BuilderSim.PlayerXp);
                // The limit is the rank's base slots plus its purchasable slots. If owned slots
                // plus Quantity reach or exceed it, a confirmation appears first. For example, a
                // limit of 10 with 8 owned and Quantity 2 gives 10, so the box reports 2 slots
                // left. The command runs only when the player confirms.
                if (_shopItem.Type == ProtoShopItem.ProtoShopItemType.connections && rank.ConnectionSlots + rank.PurchasableConnectionSlots <= Anvil.BuilderSim.ConnectionSlots + _shopItem.Quantity)
                {
                    UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckAndX, RTSData.LocString("are_you_sure?"), RTSData.LocStringFormat("buy_connection_slots_overflow", rank.ConnectionSlots + rank.PurchasableConnectionSlots - Anvil.BuilderSim.ConnectionSlots, Anvil.BuilderSim.ConnectionSlots, rank.ConnectionSlots + rank.PurchasableConnectionSlots), "Purchase", "Cancel", () =>
                    {
                        PlayResult("Purchase Successful!");
                        Anvil.UxManager.ProcessBuilderCommand(cmd, null);
                    });

                    targetMsgBox = "connection_confirmation";
                }
                else if (cmd is PurchaseShopGiftCommand)
                {
                    // Gifts wait for the server behind a connecting popup. On success a toast
                    // names the item and the dialog closes. On failure a message box explains why,
                    // with its own text for the "NoRecipients" error code, and dismissing it
                    // closes this dialog.
                    UIManager.Instance.ShowConnectingPopup();
                    Anvil.UxManager.ProcessBuilderCommand(cmd, (RTSSession.ProcessResults result) =>
                    {
                        if (result.SimProcessed)
                        {
                            PlayResult(string.Format("You Sent: {0}", _shopItem.FriendlyName));

                            UIManager.Instance.HideConnectingPopup();
                        }
                        else
                        {
                            UIManager.Instance.HideConnectingPopup();

                            switch (result.ErrorCode)
                            {
                                case "NoRecipients":
                                    UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("unable_to_send:"), RTSData.LocString("no_friends_to_gift"), OnExitButtonClicked, OnExitButtonClicked);
                                    break;
                                default:
                                    UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("unable_to_send:"), RTSData.LocStringFormat("single_object_format", _shopItem.FriendlyName), OnExitButtonClicked, OnExitButtonClicked);
                                    break;
                            }

                            targetMsgBox = "unable_to_send_gift";
                        }
                    });
                }
                else
                {
                    // Server-first purchases wait for the server result. Other purchases close the
                    // dialog and show a success toast at once, then submit the command with no
                    // callback.
                    if ((cmd as PurchaseShopItemCommand).IsServerFirst)
                    {
                        UIManager.Instance.ShowConnectingPopup();
                        Anvil.UxManager.ProcessBuilderCommand(cmd, (RTSSession.ProcessResults result) =>
                        {
                            if (result.SimProcessed)
                            {
                                // Unity's overloaded equality makes this != null false once the
                                // dialog has been destroyed. The success toast shows only if the
                                // dialog still exists and no chest reward dialog is on the stack.
                                // Otherwise closing waits for the next focus.
                                if (this != null && this.gameObject != null && this.transform != null && !
                                    UIManager.Instance.IsDialogOnStack<ChestRewardDialog>())
                                {
                                    UIManager.Instance.HideConnectingPopup();
                                    PlayResult("Purchase Successful!");
                                }
                                else
                                {
                                    _exitOnFocus = true;
                                }
                            }
                            else
                            {
                                UIManager.Instance.HideConnectingPopup();
                                UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("unable_to_complete_purchase"), RTSData.LocString("an_error_occurred"), OnExitButtonClicked, OnExitButtonClicked);
                                targetMsgBox = "unable_to_complete_purchase";
                            }
                        });
                    }
                    else
                    {
                        PlayResult("Purchase Successful!");
                        Anvil.UxManager.ProcessBuilderCommand(cmd, null);
                    }
                }
            }
            else if (failureReasons.Contains(_shopItem.CostResource.ResourceType.ToString()))
            {
                // When the cost resource itself is lacking, each resource except aether plays an
                // error sound. Gems open a box offering the gems shop category, and other
                // resources open GemUseDialog. Aether shows a plain message that closes the
                // dialog.
                if (_shopItem.CostResource.ResourceType != RTSResource.aether)
                {
                    BFAudioManager.PlaySound("ui_error");
                    if (_shopItem.CostResource.ResourceType == RTSResource.gems)
                    {
                        UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnlyExitClick,
                            RTSData.LocString("not_enough_gems"),
                            RTSData.LocString("purchase_more_gems_to_complete_purchase"),
                            RTSData.LocString("get_gems"),
                            () =>
                            {
                                UIManager.Instance.GoToShop(ProtoShopCategory.GemsCategory.Proto as ProtoShopCategory);
                            });

                        targetMsgBox = "not_enough_gems";
                    }
                    else
                    {
                        // The shortfall is CostAmount minus the current amount; for example, a
                        // cost of 500 with 320 held asks for 180. The command is handed over as
                        // CommandToExecute. Afterwards this dialog closes unless the item is a
                        // chest.
                        UIManager.Instance.PushDialog<GemUseDialog>(
                            new GemUseDialog.SetupData()
                            {
                                type = GemUseDialog.GemUseCases.NeedResources,
                                ResourceType = _shopItem.CostResource.ResourceType,
                                ResourcesNeeded = _shopItem.CostAmount - Anvil.BuilderSim.GetResourceAmount(_shopItem.CostResource.ResourceType),
                                CommandToExecute = cmd,
                                callback = () => 
                                {
                                    if (_shopItem.Type != ProtoShopItem.ProtoShopItemType.chest)
                                    {
                                        OnExitButtonClicked();
                                    }
                                }
                            });
                    }
                }
                else
                {
                    BFAudioManager.PlaySound("ui_error");
                    UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly,
                       RTSData.LocString("not_enough_aether"), RTSData.LocString("gain_more_aether_message"), OnExitButtonClicked, OnExitButtonClicked);

                    targetMsgBox = "not_enough_aether";
                }
            }
            else if(failureReasons.Count > 0)
            {
                BFAudioManager.PlaySound("ui_error");
                UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly,
                       RTSData.LocString("error"), failureReasons[0], OnExitButtonClicked, OnExitButtonClicked);

                targetMsgBox = failureReasons[0];
            }
        }

        FireClickPurchaseStats(targetMsgBox, forceTrack: true);
    }

    /// <summary>
    /// The dialog closes before the toast with the message is pushed.
    /// </summary>
    private void PlayResult(string message)
    {
        OnExitButtonClicked();
        UIManager.ToasterInstance.PushToaster(new ToasterMessage.MessageData()
        {
            Text = message
        });
    }

    public override void OnExitButtonClicked()
    {
        base.OnExitButtonClicked();

        BFAudioManager.PlaySound("ui_card_zoom_out");
    }

    public void OnInfoButtonClicked()
    {
        if (this._showingOdds)
        {
            this.ShowDetailedDescription();
        }
        else
        {
            this.ShowOdds();
        }
    }


    #region Stats

    /// <summary>
    /// When IsDialogToTrack allows it, logs an open event tagged with the source button and this
    /// dialog's target name.
    /// </summary>
    public override void FireDialogOpenStats()
    {
        if (!IsDialogToTrack())
        {
            return;
        }

        string buttonName = UIManager.Instance.ButtonSource;
        StatsTracking.LogBFEMarketUI(buttonName, StatsTracking.UIAction.shopItem_open.ToString(), this.GetDialogTargetName());
    }

    public void FireClickPurchaseStats(string targetMsgBox, bool forceTrack = false)
    {
        if (!IsDialogToTrack(forceTrack))
        {
            return;
        }

        string buttonName = UIManager.Instance.ButtonSource;
        string dialogName = string.Empty;

        // Names the last entry of the dialog stack. A message or error box entry with no live
        // dialog becomes its type name plus targetMsgBox, such as "MessageBox_not_enough_gems".
        // Other entries with no live dialog use their type name, and live dialogs report their own
        // target name.
        UIManager.DialogStackInfo parentDialog = UIManager.Instance.DialogStack[UIManager.Instance.DialogStackCount - 1];
        if (parentDialog != null)
        {
            if (parentDialog.dialog == null)
            {
                if (parentDialog.dialogType == typeof(MessageBox) || parentDialog.dialogType == typeof(ErrorBox))
                {
                    dialogName = parentDialog.dialogType.Name + "_" + targetMsgBox;
                }
                else
                {
                    dialogName = parentDialog.dialogType.Name;
                }
            }
            else
            {
                dialogName = parentDialog.dialog.GetDialogTargetName();
            }
        }

        StatsTracking.LogBFEMarketUI(buttonName, StatsTracking.UIAction.click_confirm_purchase.ToString(), dialogName);
    }

    #endregion
}
