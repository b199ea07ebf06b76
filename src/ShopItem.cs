/*
 * Displays one shop entry as a clickable card and sends a click to the matching purchase flow.
 * Setup stores the item definition in _shopItem and fills in the name, icon, purchase-limit
 * banner, an optional overlay dialog and the cost text. It then starts a fade-in that is delayed
 * further for each later index. OnClick reads the stored item, so Setup must run first. OnClick
 * then opens the detail dialog, starts an in-app purchase guarded by mPendingAIP, or pushes a
 * confirmation dialog with the cost worked out the same way Setup shows it.
 */
using UnityEngine;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using TMPro;
using EVVONEX.Anvil;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using UnityEngine.UI;

public class ShopItem : MonoBehaviour
{
    public TextMeshProUGUI  Name;
    public Image            ItemImage;
    public CostText         CostTextField;
    public TextMeshProUGUI  Quantity;
    public BFFadeIn         FadeIn;
    public GameObject       FreeOverride;
    public GameObject       DynamicContentOverlay;

    /// <summary>
    /// Set while an in-app purchase request is outstanding, so repeated clicks cannot start a
    /// second request. It is cleared by the purchase callback, or straight away when no request was
    /// started.
    /// </summary>
    bool mPendingAIP = false;

    public Image LimitBanner;
    public TextMeshProUGUI LimitText;


    /// <summary>
    /// The item definition from the last Setup call. OnClick asserts and does nothing while it is
    /// null.
    /// </summary>
    ProtoShopItem _shopItem;

    public void Setup(ProtoShopItem item, int index, bool skipAnimation = false)
    {
        // set up name, image
        _shopItem = item;
        this.gameObject.name = item.Name;
        ItemImage.sprite = UIManager.GetUISpriteByName(item.IconName);
        // Resetting to white keeps a card that an earlier Setup grayed out from staying gray.
        ItemImage.color = Color.white;

        // The banner shows only for items with a positive purchase limit.
        LimitBanner.SetGameObjectActive(_shopItem.PurchaseLimit > 0);
        // When a bought count is recorded under the item's name, the text shows the limit minus
        // that count; for example, limit 5 with 2 bought shows 3. With no record, the full limit
        // is shown.
        if (Anvil.BuilderSim.SimStats.PurchaseQuantities.ContainsKey(_shopItem.Name))
        {
            LimitText.SetText(RTSData.LocStringFormat("shop_limit", _shopItem.PurchaseLimit - Anvil.BuilderSim.SimStats.PurchaseQuantities[_shopItem.Name]));
        }
        else
        {
            LimitText.SetText(RTSData.LocStringFormat("shop_limit", _shopItem.PurchaseLimit));
        }


        // Old overlay children are destroyed first so that a reused card does not stack overlays
        // from an earlier item.
        if (DynamicContentOverlay != null)
        {
            foreach (Transform child in DynamicContentOverlay.transform)
                Destroy(child.gameObject);
        }

        // When an overlay dialog id is set, its content is built into DynamicContentOverlay from
        // the template.
        if (item.CardOverlayDialogProtoId.IsNotNull)
        {
            ProtoDialog overlayDialog = RTSData.LoadedData.GetProtoObject<ProtoDialog>(item.CardOverlayDialogProtoId.Name, false);
            TemplateDialog.Setup(DynamicContentOverlay, overlayDialog, null, null, null);
        }

        // For percentage-of-cap items, the icon turns gray once the current amount, taken as a
        // percent of the cap, is at least the item's Quantity. For example, 800 of a 1000 cap
        // gives 80, so an item with Quantity 75 is grayed. OnClick uses the same test to reject
        // the click.
        if (_shopItem.Type == ProtoShopItem.ProtoShopItemType.resource_percentage)
        {
            RTSResource resourceType = ((ProtoResource)_shopItem.ProtoId.Proto).ResourceType;
            FixedPointNumber currentResourcePercent = Anvil.BuilderSim.GetResourceAmount(resourceType) / Anvil.BuilderSim.GetResourceCap(resourceType) * FixedPointNumber.OneHundred;
            if (currentResourcePercent >= _shopItem.Quantity)
            {
                ItemImage.color = Color.gray;
            }
        }

        // set up costs
        if (item.IsInAppPurchase)
        {
            var info = Anvil.GetInAppPurchaseProductInfo(item.InAppPurchaseProductID);
            // Used when the store returns no product info or an empty price string: zero formatted
            // as a dollar amount.
            string strCost = string.Format("${0:0.00}", 0f);
            string strItemName = item.FriendlyName;
            if (info != null && !string.IsNullOrEmpty(info.priceString))
            {
                strCost = info.priceString;
            }

            Name.SetText(strItemName);
            CostTextField.SetupDollars(strCost);
        }
        else
        {
            Name.SetText(item.FriendlyName);
            // Items priced in real money but not flagged as in-app purchases show CostAmount
            // formatted as dollars.
            if (item.CostType == ProtoShopItem.ProtoShopItemCostType.IAP)
            {
                CostTextField.SetupDollars(string.Format("${0:0.00}", item.CostAmount.ToFloat()));
            }
            else if (item.Type != ProtoShopItem.ProtoShopItemType.resource_percentage)
            {
                FixedPointNumber cost = item.CostAmount;

                // Until the first-time quest flow is complete, a "cardCost" entry in the
                // "ui_ftue_overrides" property bag replaces the configured cost when it is
                // present. FreeOverride is shown whether or not that entry exists.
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

                CostTextField.Setup(item.CostResource.ResourceType, cost);
            }
            else
            {
                // Percentage items have no fixed price. The shown cost is the first entry that a
                // purchase command computes against the current simulation state.
                PurchaseShopItemCommand purchaseCommand = new PurchaseShopItemCommand(item.Id, string.Empty);
                BuilderResourceCost resourceCost = purchaseCommand.GetCosts(Anvil.BuilderSim)[0];

                CostTextField.Setup(item.CostResource.ResourceType, resourceCost.Amount);
            }
        }

        // set up animation
        if (!skipAnimation)
        {
            // Each card waits 0.07 longer than the one before it; index 0 waits 0.07 and index 2
            // waits 0.21. When skipAnimation is set, Show is passed true instead.
            FadeIn.Delay = (0.07f * (index + 1));
            FadeIn.Show(false);
        }
        else
        {
            FadeIn.Show(true);
        }

    }

    public void OnClick()
    {
        if (_shopItem == null)
        {
            BFDebug.Assert("_shopItem is null");
            return;
        }

        // Items that use the details dialog are handed entirely to ShopItemDetailDialog, which
        // carries out the purchase itself.
        if (_shopItem.UsesShopItemDetailsDialog())
        {
            UIManager.Instance.PushDialog<ShopItemDetailDialog>(new ShopItemDetailDialog.SetupState() { protoShopItem = _shopItem });
        }
        else if (_shopItem.IsInAppPurchase)
        {
            if (!mPendingAIP)
            {
                mPendingAIP = true;
                UIManager.Instance.ShowConnectingPopup();

                // When the call reports that no request is pending, the flag and the connecting
                // popup are cleared at once instead of waiting for the callback.
                bool pendingRequest = Anvil.ExecuteIAPShopItemPurchase(_shopItem, (ProtoShopItem.PurchaseStatus p) =>
                {
                    mPendingAIP = false;
                    UIManager.Instance.HideConnectingPopup();
                });

                if (!pendingRequest)
                {
                    mPendingAIP = false;
                    UIManager.Instance.HideConnectingPopup();
                }
            }
        }
        else
        {
            // Clicking a percentage item whose resource is already at or above its Quantity plays
            // an error sound and stops. Otherwise the open sound plays.
            if (_shopItem.Type == ProtoShopItem.ProtoShopItemType.resource_percentage)
            {
                RTSResource resourceType = ((ProtoResource)_shopItem.ProtoId.Proto).ResourceType;
                FixedPointNumber currentResourcePercent = Anvil.BuilderSim.GetResourceAmount(resourceType) / Anvil.BuilderSim.GetResourceCap(resourceType) * FixedPointNumber.OneHundred;
                if (currentResourcePercent >= _shopItem.Quantity)
                {
                    BFAudioManager.PlaySound("ui_error");
                    return;
                }
                else
                {
                    BFAudioManager.PlaySound("ui_button_open");
                }
            }
            else
            {
                BFAudioManager.PlaySound("ui_button_open");
            }

            FixedPointNumber adjustedCost = FixedPointNumber.Zero;
            if (_shopItem.Type == ProtoShopItem.ProtoShopItemType.resource_percentage)
            {
                PurchaseShopItemCommand purchaseCommand = new PurchaseShopItemCommand(_shopItem.Id, string.Empty);
                BuilderResourceCost resourceCost = purchaseCommand.GetCosts(Anvil.BuilderSim)[0];
                adjustedCost = resourceCost.Amount;
            }
            else
            {
                adjustedCost = _shopItem.CostAmount;
            }

            // Checking the top of the dialog stack keeps a quick double click from pushing two
            // confirmation dialogs.
            if (!UIManager.Instance.IsDialogOnTop<PurchaseConfirmationDialog>())
            {
                UIManager.Instance.PushDialog<PurchaseConfirmationDialog>(new PurchaseConfirmationDialog.SetupState() { ShopItem = _shopItem, Cost = adjustedCost });
            }
        }
    }
}
