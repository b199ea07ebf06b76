/*
 * Shows a guild's details and its top members, and lets the player join or leave it. Setup
 * requires the state to be a Guild, because every later member reads _guild without a null check.
 * IsPlayerGuild decides both the button's look and what ClickJoinOrLeave does, and both join and
 * leave finish in GoToGuild, which closes the dialog.
 */
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Server;
using EVVONEX.UX.RTS;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GuildInfoDialog : DialogBase
{
    public TextMeshProUGUI Name;
    public TextMeshProUGUI Motto;
    public TextMeshProUGUI MembersCount;
    public TextMeshProUGUI OpenStatus;

    public TextMeshProUGUI WinCount;
    public TextMeshProUGUI TieCount;
    public TextMeshProUGUI LossCount;

    public Image JoinButtonImage;
    public TextMeshProUGUI JoinButtonLabel;

    public GameObject TopGuildMembersPanel;
    public GameObject TopGuildMemberPrefab;

    Guild _guild;

    public override void Setup(object state, Action callback)
    {
        _guild = state as Guild;

        Name.SetText(_guild.Name);
        Motto.SetText($"\"{_guild.Motto ?? RTSData.LocString("A great guild!")}\"");
        MembersCount.SetText(RTSData.LocStringFormat("Members: {0}", _guild.TotalMembers));
        OpenStatus.SetText(_guild.Open ? RTSData.LocString("Public") : RTSData.LocString("Private"));

        // The win, tie and loss labels are always set to "0"; no guild data feeds them.
        WinCount.text = TieCount.text = LossCount.text = "0";

        List<Guild.GuildMember> topMembers = new List<Guild.GuildMember>(_guild.GuildMembers);
        // The comparison is reversed, y against x, so members sort by trophies from highest to
        // lowest.
        topMembers.Sort((Guild.GuildMember x, Guild.GuildMember y) => { return y.Trophies.CompareTo(x.Trophies); });
        // At most four top members are kept; a guild with 2 members keeps 2.
        topMembers = topMembers.GetRange(0, Math.Min(4, _guild.TotalMembers));

        UIHelpers.SetupContainer(TopGuildMemberPrefab, TopGuildMembersPanel, topMembers, delegate (TopGuildMemberItem item, Guild.GuildMember guildMember)
        {
            item.Name.SetText(guildMember.Name);
            item.Currency.SetText(guildMember.Trophies.ToString());
        });

        JoinButtonImage.color = IsPlayerGuild() ? UIManager.Instance.OrangeButton : UIManager.Instance.GreenButton;
        JoinButtonLabel.SetText(IsPlayerGuild() ? RTSData.LocString("Leave Guild") : RTSData.LocString("Join Guild"));

        base.Setup(state, callback);
    }

    public void ClickJoinOrLeave()
    {
        if (IsPlayerGuild())
        {
            // Leaving first asks for confirmation, and only the Yes callback calls LeaveGuild.
            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckAndX, RTSData.LocString("are_you_sure?"), RTSData.LocString("leave_your_current_guild?"), RTSData.LocString("Yes"), RTSData.LocString("No"), delegate () {
            GuildManagerUX.Instance.LeaveGuild(delegate () {
                // Leaving closes the dialog without raising GuildChanged, while joining raises it.
                GoToGuild(false);
             });
            });
        }
        else if (Anvil.BuilderSim.Player.HasGuild)
        {
            // A player who already belongs to a different guild cannot join this one and gets a
            // notice instead.
            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("unable_to_join"), RTSData.LocString("already_in_guild_message"));
        }
        else
        {
            GuildManagerUX.Instance.JoinGuild(_guild.GID, delegate (Guild a) {
                GoToGuild(true);
            });
        }        
    }

    void GoToGuild(bool raiseEvent)
    {
        if (raiseEvent)
            Anvil.ActiveUX.RaiseEvent(RTSBaseModeUX.RTSUXEventType.GuildChanged);

        UIManager.Instance.PopDialog(this);
    }

    bool IsPlayerGuild()
    {
        return _guild.GID == Anvil.BuilderSim.Player.GuildID;
    }
}
