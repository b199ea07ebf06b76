/*
 * Lists a guild's pending invites in a scroll panel and refreshes the list when a row reports a
 * removal. Setup captures the guild and wires the rows, and Show fills the panel from _invites.
 */
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GuildInvitesDialog : DialogBase
{
    public BFScrollPanel InviteScrollPanel;

    List<Guild.GuildInvite> _invites;

    public override void Setup(object state, Action callback)
    {
        Guild guild = state as Guild;

        // A state that is not a Guild ends setup here, before base.Setup.
        if (guild == null)
            return;

        _invites = guild.GuildInvites;

        InviteScrollPanel.SetupObjectFunction = delegate (int i, Transform t)
        {
            PendingInviteItem item = t.GetComponent<PendingInviteItem>();

            if (item == null)
                return;

            item.Setup(_invites[i], delegate (bool success) {
                if (success)
                {
                    // The list is read again from the captured guild so the panel reflects the
                    // invite that was just removed.
                    _invites = guild.GuildInvites;
                    InviteScrollPanel.SetupObjects(_invites);
                }
                else
                {
                    UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("could_not_remove"), RTSData.LocString("could_not_remove_guild_invite_message"));
                }
            });
        };

        base.Setup(state, callback);
    }

    public override void Show()
    {
        base.Show();

        InviteScrollPanel.SetupObjects(_invites);
    }
}
