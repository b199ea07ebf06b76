/*
 * Shows one shop item whose card is an economic boost: its name, icon, price, the level-1 boost's
 * duration and percentage, and one CostText for each resource it affects. ClickBoost starts a
 * purchase; if the builder sim already holds a boost card instance, a message box asks before
 * replacing it, otherwise SelectBoost runs at once. SelectBoost opens a PurchaseConfirmationDialog
 * that receives SelectCallback as its success callback. Setup must run first, since Proto and
 * ProtoShopItem are only assigned there.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

using EVVONEX;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using Anvil = EVVONEX.Anvil;

/// Boost visual component.
public class BoostItem : MonoBehaviour
{
    public Image Image;
    public TextMeshProUGUI EmptyText;
    public TextMeshProUGUI Name;
    public TextMeshProUGUI Description;
    public TextMeshProUGUI Length;
    public TextMeshProUGUI Amount;
    public TextMeshProUGUI TimeLeft;
    public GameObject CostTextPrefab;
    public GameObject BoostsPanel;
    public CostText Cost;
    public BFFadeIn FadeIn;

    /// <summary>
    /// Other code can only assign this callback; SelectBoost reads it and passes it to the purchase
    /// dialog.
    /// </summary>
    public System.Action SelectCallback
    {
        private get;
        set;
    }

    /// Proto card referenced.
    private ProtoCard Proto
    {
        get;
        set;
    }

    /// Proto shop item referenced.
    private ProtoShopItem ProtoShopItem
    {
        get;
        set;
    }

	/// Setup the item.
    public void Setup(ProtoShopItem item, int index)
    {
        ProtoShopItem = item;
        Proto = (ProtoCard)item.ProtoId.Proto;

        Name.SetText(Proto.ProtoUx.FriendlyName);
        Image.sprite = UIManager.GetUISpriteByName(((ProtoCardUX)Proto.UxId.Proto).Icon);

        if (item != null) 
        {
            Cost.Setup(item.CostResource.ResourceType, item.CostAmount);
        }

        // The level-1 proto supplies the duration, the percentage and the affected resources for
        // the whole display.
        var boosts = (ProtoEconomicBoost)Proto.GetProtoForLvl(1);

        // Each resource in ResourcesToAffect gets a CostText built from CostTextPrefab under
        // BoostsPanel, and every one shows the same percentage, e.g. an Amount of 10 gives "+10%".
        UIHelpers.SetupContainer<CostText, RTSResource>(CostTextPrefab, BoostsPanel,
            ((ProtoEconomicBoost)Proto.GetProtoForLvl(1)).ResourcesToAffect, (text, resource) =>
        {
            text.Setup(resource, boosts.Amount, new CostText.Options
            {
                FormatString = "+{0}%", AdjustColor = false, Interactable = false
            });
        });

        Length.SetText(UIHelpers.SecondsToTimeString(boosts.Duration.ToInt()));
        Amount.SetText(string.Format("+{0}%", boosts.Amount));

        ToggleInfo(true);

		// The fade-in is staggered by list position: index 0 waits 0.07 s and index 2 waits 0.21
		// s, while a negative index skips the animation.
		if (index > -1 && FadeIn != null)
        {
            FadeIn.Delay = 0.07f * (index + 1);
            FadeIn.Show();
        }
    }

    /// Toggle info visibility.
    private void ToggleInfo(bool on)
    {
        Image.gameObject.SetActive(on);

		Name.gameObject.SetActive(on);

        if (Description != null) Description.gameObject.SetActive(on);
        if (Length != null) Length.gameObject.SetActive(on);
        if (Amount != null) Amount.gameObject.SetActive(on);
        if (TimeLeft != null) TimeLeft.gameObject.SetActive(on);

        // EmptyText is visible exactly when the info fields are hidden.
        if (EmptyText != null) EmptyText.gameObject.SetActive(!on);
    }

    /// Action for activating a boost.
    public void ClickBoost()
    {
        // Nothing happens before Setup has assigned a card.
        if (Proto == null) return;

		var card = Anvil.Anvil.BuilderSim.CardManager.GetInstance(Anvil.Anvil.BuilderSim.BoostCard);
		if (card != null)
		{
			// Confirming the message box calls SelectBoost, and no handler is given for the other
			// button.
			UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckAndX,
                RTSData.LocString("already_in_use"),
                RTSData.LocStringFormat("replace_boost_message", Proto.ProtoUx.FriendlyName), SelectBoost, null);
			return;
		}

		SelectBoost();
    }

    private void SelectBoost()
    {
        UIManager.Instance.PushDialog<PurchaseConfirmationDialog>(new PurchaseConfirmationDialog.SetupState
        {
            Cost = ProtoShopItem.CostAmount, ShopItem = ProtoShopItem, SuccessCallback = SelectCallback,
        });
    }
}
