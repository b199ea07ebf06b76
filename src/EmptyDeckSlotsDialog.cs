/*
 * Warns before a battle that some deck slots are empty and shows the count from SetupData. Both
 * choices close the dialog through OnExitButtonClicked and act in OnCloseAction: battling runs the
 * supplied callback, and editing opens the card collection in edit-deck mode.
 */
using System;
using EVVONEX.PELMEVEL;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using UnityEngine;

public class EmptyDeckSlotsDialog : DialogBase
{
    public class SetupData
    {
        public Action Callback;
        public int EmptySlots;
    }

    private Action callbackToBattle;

    private int        emptyDeckSlots;

    public TMPro.TextMeshProUGUI EmptySlotsText;

    public override void Setup(object setupData, Action callback)
    {
        SetupData setupDataTyped = setupData as SetupData;
        callbackToBattle = setupDataTyped.Callback;
        EmptySlotsText.SetText($"{RTSData.LocStringFormat("empty_deck_slots", setupDataTyped.EmptySlots)}");
        base.Setup(setupData, callback);
    }

    public void ClickBattleAnyway()
    {
        if (callbackToBattle != null)
        {
            // With no callback, OnCloseAction keeps whatever it already held.
            OnCloseAction = callbackToBattle;
        }
        OnExitButtonClicked();
    }

    public void ClickEditDeck()
    {
        OnCloseAction = () =>
        {
            UIManager.Instance.StartTransitionMetric("Scout", "Edit Deck");
            UIManager.Instance.PushDialog<CardCollectionDialog>(new CardCollectionDialog.SetupState
            {
                Mode = CardCollectionDialog.Mode.EditDeck
            });
        };
        OnExitButtonClicked();
    }
}
