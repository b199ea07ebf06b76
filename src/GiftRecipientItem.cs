/*
 * Draws one row in a gift-sending list: a user's name, how many gifts are queued for them, and add
 * and remove controls. The row reports every change as a delta through the callback supplied by
 * its owner and does not change its own count.
 */
using EVVONEX.PELMEVEL.RTS;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GiftRecipientItem : MonoBehaviour
{
    public TextMeshProUGUI      Username;
    public TextMeshProUGUI      GiftAmount;
    public GameObject           LimitLabel;
    public BFButton             AddButton;
    public BFButton             AddGiftButton;

    public GameObject           RemoveButton;

    System.Action<int> _updateGiftAmountCallback;
    int _giftAmount;

    public void Setup(UserInfo user, int maxGiftsPerPlayer, int giftAmount, int totalGiftsAvailable, Action<int> updateCallback)
    {
        _giftAmount = giftAmount;
        Username.SetText(user.Name);
        GiftAmount.SetText("x" + giftAmount);
        GiftAmount.transform.parent.SetGameObjectActive(giftAmount > 0);
        RemoveButton.SetActive(giftAmount > 0);
        // The limit label appears once the queued amount reaches the per-player cap; with a cap of
        // 3 it shows at 3.
        LimitLabel.SetActive(giftAmount >= maxGiftsPerPlayer);

        // Adding needs both room under the per-player cap and at least one gift left overall. For
        // example, an amount of 2 with a cap of 3 and 0 gifts left disables the button.
        bool available = giftAmount < maxGiftsPerPlayer && totalGiftsAvailable > 0;
        AddButton.SetAvailable(available);
        Username.enableVertexGradient = available;

        _updateGiftAmountCallback = updateCallback;
    }

    public void OnClickAddGift()
    {
        // The availability check keeps a greyed-out button from sending +1.
        if (AddButton.Available)
            _updateGiftAmountCallback(1);
    }

    public void OnClickRemoveGift()
    {
        // This sends the negative of the current amount, so the owner can clear all of this user's
        // queued gifts in one delta.
        _updateGiftAmountCallback(-_giftAmount);
    }
}
