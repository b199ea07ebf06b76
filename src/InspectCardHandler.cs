/*
 * Opens the card inspection dialog when a card is held down long enough. The pointer handlers only
 * set and clear flags. Update adds frame time while the pointer stays down and the card's
 * SuppressInspect is false. Once the global trigger time is reached and no InspectCardDialog is
 * already stacked, it resets the press state and pushes the dialog with the card's data and any
 * filtered card list.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class InspectCardHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public PlayableCard PlayableCard = null;
    public System.Collections.Generic.List<object> FilteredCards;

    private bool _pointerDown = false;
    private float _timePointerDown = 0;

    private bool _firstDown = false;

    public void OnPointerDown(PointerEventData eventData)
    {
        _pointerDown = true;
        // The first Update after a press skips adding deltaTime, so the frame in which the press
        // happened does not count toward the hold.
        _firstDown = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        _pointerDown = false;
        // Resetting on release makes every hold start timing from zero, so short taps never add
        // up.
        _timePointerDown = 0f;
    }

    void Update()
    {
        if (_pointerDown && !PlayableCard.SuppressInspect)
        {

            {
                if (!_firstDown)
                    _timePointerDown += Time.deltaTime;

                _firstDown = false;
            }

            if (_timePointerDown >= EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.ProtoGlobals.InspectCardTriggerTime && !UIManager.Instance.IsDialogOnStack<InspectCardDialog>())
            {
                // Both flags are cleared before anything else, so one hold opens the dialog at
                // most once and a new press is needed to inspect again.
                _timePointerDown = 0f;
                _pointerDown = false;

                if (EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.IsFTUEComplete)
                {
                    var cardDialog = UIManager.Instance.GetTopDialog<CardCollectionDialog>();
                    // Nothing opens when the card has no reference, or when a card collection
                    // dialog is on top but not showing the deck editor.
                    if(PlayableCard.CardReference.IsNull || (cardDialog != null && !cardDialog.EditDeckShowing))
                    {
                        return;
                    }

                    var filteredCardProtos = new System.Collections.Generic.List<EVVONEX.PELMEVEL.RTS.ProtoData.ProtoCard>();
                    if(PlayableCard.CardListPanel != null)
                    {
                        // The panel's data is read as a list of card instances, and each one's
                        // proto is collected for the dialog.
                        var filteredRTSCards = PlayableCard.CardListPanel.Data as System.Collections.Generic.List<EVVONEX.PELMEVEL.RTS.RTSCardInstanceData>;
                        foreach(var cardData in filteredRTSCards)
                        {
                            filteredCardProtos.Add(cardData.Proto);
                        }
                    }

                    // Upgrading is true when there is no battle sim or no generated battle.
                    // StarsFrom uses the instance's stars when there is one, otherwise the
                    // reference's stars.
                    UIManager.Instance.PushDialog<InspectCardDialog>(new InspectCardDialog.SetupState()
                    {
                        CardInstance = PlayableCard.CardData,
                        CardProto = PlayableCard.CardProto,
                        CardReference = PlayableCard.CardReference,
                        SourceObj = gameObject,
                        Upgrading = EVVONEX.Anvil.Anvil.BattleSim == null || EVVONEX.Anvil.Anvil.BuilderSim.GeneratedBattle == null,
                        StarsFrom = PlayableCard.CardData != null ? PlayableCard.CardData.Stars : PlayableCard.CardReference.Stars,
                        FilteredCards = filteredCardProtos,
                    });
                }
            }
        }
    }
}
