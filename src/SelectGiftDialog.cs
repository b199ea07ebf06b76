/*
 * Lists the gift cards in the builder simulation's gift inventory with their counts. Picking one
 * closes this dialog and opens ChooseGiftRecipientDialog with that gift and the player id from the
 * state. Setup copies the inventory into _gifts, and Show fills the panel from that copy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Stats;
using UnityEngine.UI;

public class SelectGiftDialog : DialogBase
{
    public BFScrollPanel ScrollPanel;

    private List<KeyValuePair<ProtoId, int>> _gifts;

    public override void Setup(object state, Action callback)
    {
        // A boxed long gives the player id; any other state, including null, gives -1.
        long bfid = state as long? ?? -1;
        var gifts = EVVONEX.Anvil.Anvil.BuilderSim.CardManager.GiftInventory;
        _gifts = new List<KeyValuePair<ProtoId, int>>(gifts.Keys.Count);
        foreach (var gift in gifts)
        {
            _gifts.Add(gift);
        }

        // Each row shows the gift at its index and an "x" count label. Choosing it pops this
        // dialog, pushes the recipient dialog, then logs statId plus the star count as two digits,
        // so 3 stars gives a suffix of "03".
        ScrollPanel.SetupObjectFunction = (index, child) =>
        {
            var card = child.GetComponent<PlayableCard>();
            KeyValuePair<ProtoId, int> giftData = _gifts[index];
            card.Setup(new PlayableCard.SetupState() { CardReference = new RuntimeCardReference(giftData.Key), Callback = playableCard =>
            {
                UIManager.Instance.PopDialog(this);
                UIManager.Instance.PushDialog<ChooseGiftRecipientDialog>(new ChooseGiftRecipientDialog.SetupState
                {
                    GiftData = giftData,
                    InitialPlayerBFID = bfid,
                });
                string gift_id = card.CardReference.CardProto.statId + card.CardReference.Stars.ToString("00");
                StatsTracking.LogBFEGiftSelect(gift_id, giftData.Value);
            }, Mode = PlayableCard.Mode.Gift });
            UIHelperExtensions.SetText(card.CardCountText, "x" + giftData.Value);
        };

        FireDialogOpenStats();

        base.Setup(state, callback);
    }

    public override void Show()
    {
        base.Show();
        ScrollPanel.SetupObjects(_gifts);
    }

 
    /// <summary>
    /// Processes IncrementGiftSessionIDCommand and logs the open only if the command can execute.
    /// </summary>
    public override void FireDialogOpenStats()
    {
        var cmd = new IncrementGiftSessionIDCommand();
        if(cmd.CanExecute(EVVONEX.Anvil.Anvil.BuilderSim))
        {
            EVVONEX.Anvil.Anvil.UxManager.ProcessBuilderCommand(cmd);
            string sessionid = UIManager.Instance.ButtonSource;
            StatsTracking.LogBFEGiftSendUI(sessionid);
        }
    }
}
