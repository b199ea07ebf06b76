/*
 * Shows one line of a shop item's description using one of three child layouts: plain text, icon
 * with text, or a tappable link. Setup reads the line's type, turns the matching layout on and the
 * others off, and fills the label. It then stores the link callback and target, sizes the row to
 * the parent's width and forces a layout rebuild so the height fits the new content. OnClick later
 * hands the stored link string to that callback.
 */
using System;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShopDescriptionLine : MonoBehaviour
{
    public GameObject TextOnly;
    public TextMeshProUGUI TextOnlyLabel;

    public GameObject IconAndText;
    public Image Icon;
    public TextMeshProUGUI IconAndTextLabel;

    public GameObject Link;
    public TextMeshProUGUI LinkLabel;

    private Action<string> _linkCallback;
    private string _linkText;

    /// <summary>
    /// Each handled type sets the active state of all three layouts, so nothing shown by an earlier
    /// call stays visible. A type not listed here leaves the layouts as they were.
    /// </summary>
    public void Setup(ProtoShopItemDescriptionLine data, float parentWidth, Action<string> linkCallback)
    {
        switch (data.Type)
        {
            case ProtoShopItemDescriptionLine.ShopItemLineDescriptionType.text:
                if (String.IsNullOrEmpty(data.Icon))
                {
                    UIHelperExtensions.SetGameObjectActive(TextOnly, true);
                    UIHelperExtensions.SetGameObjectActive(IconAndText, false);
                    UIHelperExtensions.SetText(TextOnlyLabel, data.Text);
                }
                else
                {
                    UIHelperExtensions.SetGameObjectActive(TextOnly, false);
                    UIHelperExtensions.SetGameObjectActive(IconAndText, true);
                    UIHelperExtensions.SetSprite(Icon, UIManager.GetUISpriteByName(data.Icon));
                    UIHelperExtensions.SetText(IconAndTextLabel, data.Text);
                }
                UIHelperExtensions.SetGameObjectActive(Link, false);
                    
                break;
            case ProtoShopItemDescriptionLine.ShopItemLineDescriptionType.proto_group:
                UIHelperExtensions.SetGameObjectActive(TextOnly, true);
                UIHelperExtensions.SetGameObjectActive(IconAndText, false);
                UIHelperExtensions.SetGameObjectActive(Link, false);

                ProtoCardGroup cardGroup =
                    RTSData.LoadedData.GetProtoObject<ProtoCardGroup>(data.ProtoGroup);
                var sb = new System.Text.StringBuilder();
                bool first = true;
                // Joins the friendly names of every card in the referenced group, one per line.
                // The separator goes before every name except the first, so cards A and B give
                // "A\nB" with no trailing newline, and an empty group gives an empty string.
                foreach (var group in cardGroup.CardList)
                {
                    if(!first)
                        sb.Append("\n");
                    else
                        first = false;
                    // The cast throws InvalidCastException if an entry's Proto is not a ProtoCard.
                    ProtoCard proto = (ProtoCard)group.Proto;
                    
                    sb.Append((string)proto.ProtoUx.FriendlyName);
                }
                UIHelperExtensions.SetText(TextOnlyLabel,sb.ToString());
                break;

            case ProtoShopItemDescriptionLine.ShopItemLineDescriptionType.link:
                UIHelperExtensions.SetGameObjectActive(TextOnly, false);
                UIHelperExtensions.SetGameObjectActive(IconAndText, false);
                UIHelperExtensions.SetGameObjectActive(Link, true);
                UIHelperExtensions.SetText(LinkLabel, data.Text);
                break;
        }
		
	    // Stored for every type, not only link lines, so OnClick on any line calls back with
	    // data.Link.
	    _linkCallback = linkCallback;
        _linkText = data.Link;
        // The width is set before the rebuild so the text wraps at the parent's width when the
        // layout is recalculated.
        GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, parentWidth);
        LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
    }

    public void OnClick()
    {
        // With no callback, a click does nothing.
        if (_linkCallback != null)
        {
            _linkCallback.Invoke(_linkText);
        }
    }
}
