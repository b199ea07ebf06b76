/*
 * One row in a list of pending guild invites: Setup shows the invitee's level and name and keeps
 * their id for withdrawal.
 */
using System;
using L = EVVONEX.Core.Localization.LocalizedString;
using EVVONEX.Anvil;
using TMPro;
using UnityEngine;

public class PendingInviteItem : MonoBehaviour {

    public TextMeshProUGUI Rank;
    public TextMeshProUGUI Name;
    public TextMeshProUGUI God;

    public long _bfid;
    private Action<bool> _removeCallback;

    public void Setup(Guild.GuildInvite member, Action<bool> removeCallback)
    {
        Rank.SetText(member.ToLevel.ToString());
        Name.SetText(member.ToName);

        _bfid = member.ToBFID;
        _removeCallback = removeCallback;
    }

    public void OnClick()
    {
        UIManager.Instance.ShowConnectingPopup();
        // Withdraws the invite and hands the owner's callback the success flag.
        GuildManagerUX.Instance.Disinvite(_bfid, _removeCallback);
    }
}
