/*
 * Shows the player's received gifts in a scroll panel and is the entry point for sending one.
 * Setup wires each scroll row to the matching entry of GiftManagerUX's GiftList, and OnFocused
 * rebuilds the rows from that same list. Sending requires a current guild and a non-empty gift
 * inventory.
 */
using UnityEngine;
using TMPro;
using EVVONEX.Anvil;
using EVVONEX.Server;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX;

public class GiftHubDialog : DialogBase
{
    // PUBLIC VARIABLES --------------------------------------------------------

    public BFButton             SendGiftButton;
    public BFScrollPanel        ScrollPanel;

    // PUBLIC METHODS ----------------------------------------------------------

    public override void Setup(object state, System.Action callback)
    {
        // handle locked button
        if (GuildManagerUX.Instance.CurrentGuild == null)
        {
            // Without a guild the send button is greyed out and shows the join prompt;
            // OnClickSendGift repeats the same guild check, so clicks do nothing.
            SendGiftButton.SetAvailable(false, Color.gray, RTSData.LocString("join_a_guild"), RTSData.LocString("join_guild_access_gifts"));
        }

        // Setup gift item in scroll panel
        ScrollPanel.SetupObjectFunction = (index, child) => child.GetComponent<PlayerGiftItem>().Setup(GiftManagerUX.Instance.GiftList[index]);
        
        // show connecting popup on open if we're getting new presents
        if (GiftManagerUX.Instance.FetchingGifts || GiftManagerUX.Instance.GettingNewMessages)
        {
            // The connecting popup appears while gifts or messages are still loading; this method
            // does not hide it.
            UIManager.Instance.ShowConnectingPopup();
        }

        base.Setup(state, callback);
    }
    
    public void OnClickSendGift()
    {
        if (GuildManagerUX.Instance.CurrentGuild == null)
            return;

        // This dialog is popped before SelectGiftDialog is pushed, so the selection dialog
        // replaces it rather than stacking on top.
        if (Anvil.BuilderSim.CardManager.GiftInventory.Count > 0)
        {
            UIManager.Instance.PopDialog(this);
            UIManager.Instance.PushDialog<SelectGiftDialog>();
        }
        else
        {
            // An empty inventory shows a single-button notice and leaves this dialog open.
            UIManager.Instance.ShowMessageBox
            (
                MessageBox.ButtonState.CheckOnly,
                RTSData.LocString("can't_gift"),
                RTSData.LocString("no_gift_to_send"),
                null,
                null
            );
        }
    }

    // OVERRIDES ---------------------------------------------------------------

    public override void OnFocused()
    {
        // Each time the dialog regains focus the rows are rebuilt from GiftList, so gifts that
        // arrived meanwhile appear.
        base.OnFocused();

        // Refresh our scroll panel
        ScrollPanel.SetupObjects(GiftManagerUX.Instance.GiftList);
    }
}
