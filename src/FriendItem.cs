/*
 * List row for either a friend or a guild member, showing level, name and a type-specific second
 * line. Pending friend requests show accept and decline buttons instead of the patron text.
 * Tapping a row opens the action menu for another player, and the message button opens mail to
 * that user. Accepting sends the invite acceptance to the server and updates FriendManagerUX from
 * the reply; declining removes the request through FriendManagerUX.
 */
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Server;
using EVVONEX.Stats;
using EVVONEX.UX.RTS;
using TMPro;
using UnityEngine;

public class FriendItem : MonoBehaviour
{
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI GodText;
    public TextMeshProUGUI LevelText;
    public TextMeshProUGUI FriendGuildLabel;
    public TextMeshProUGUI FriendLastOnlineLabel;
    public GameObject FriendButtons;

    private EVVONEX.PELMEVEL.RTS.UserInfo _user;

    public void Setup(EVVONEX.PELMEVEL.RTS.UserInfo user)
    {
        _user = user;

        LevelText.SetText(user.Level.ToString());
        NameText.SetText(user.Name);
        if (user is Friend)
        {
            GodText.SetText(user.Patron);
            FriendGuildLabel.SetText(user.GuildName ?? string.Empty);
            // "?" stays when the timestamp is negative.
            FriendLastOnlineLabel.SetText("?");
            long timestamp = (user as Friend).Timestamp;
            
            if (timestamp >-1)
            {
                // The stored value is passed as DateTime ticks.
                System.DateTime time = new System.DateTime(timestamp);
                FriendLastOnlineLabel.SetText(UIHelpers.PastTimeToString(time));
            }

            
            Friend friend = user as Friend;

            FriendButtons.SetActive(friend.IsPending);
            GodText.SetGameObjectActive(!friend.IsPending);
        }
        else if (user is Guild.GuildMember)
        {
            GodText.SetText(UIHelpers.GuildMemberRankLocString((user as Guild.GuildMember).GuildRank));
            FriendButtons.SetActive(false);
        }
    }

    public void OnClick()
    {
        // Tapping your own row does nothing.
        if (Anvil.BuilderSim.Player.BFID == _user.BFID)
            return;

        // Prevents pushing a second action menu when one is already on the stack.
        if (!UIManager.Instance.IsDialogOnStack<OtherPlayerActionMenu>())
        {
            UIManager.Instance.PushDialog<OtherPlayerActionMenu>(_user);
        }
    }
    public void OnClickMessage()
    {
        // Reuses a SocialDialog already on the stack if there is one. Otherwise a new one is
        // pushed, opened on the Mail tab for this user.
        SocialDialog dialog = UIManager.Instance.PopToDialog<SocialDialog>();
        if(dialog != null)
        {
            dialog.OnMailClickOpenForNew(_user);
            return;
        }
        UIManager.Instance.PushDialog<SocialDialog>(new SocialDialog.SetupState() { Tab = SocialDialog.Tab.Mail, User = _user });
    }
    public void OnClickAcceptFriend()
    {
        Friend f = _user as Friend;
        string friendId = f.MailId;
        // Acceptance is still allowed when the friend count equals ConnectionSlots, and refused
        // only once it exceeds them.
        if (FriendManagerUX.Instance.TotalFriends <= Anvil.BuilderSim.ConnectionSlots)
		{
		    UIManager.Instance.ShowConnectingPopup();
            Anvil.Session.AcceptFriendInvite(friendId, (EVVONEX.Server.Response res) =>
            {
                if (!res.IsError)
                {
                    FriendManagerUX.Instance.RemoveFriendRequest(f);
                    UIManager.Instance.HideConnectingPopup();
                    FriendManagerUX.Instance.Update(true);

                    StatsTracking.LogBFEFriendAccept(f.BFID);
                }
                else
                {
                    UIManager.Instance.HideConnectingPopup();

                    // Error strings are matched exactly. AlreadyFriends also drops the stale
                    // request; any other unmatched error only hides the popup.
                    if(res.ErrorMessage == "AlreadyFriends")
                    {
                        UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("already_friends"), RTSData.LocString("already_friends_message"));
                        FriendManagerUX.Instance.RemoveFriendRequest(f, true);
                        FriendManagerUX.Instance.Update(true);
                    }
                    else if(res.ErrorMessage == "OtherFriendsFull")
                    {
                        UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("not_enough_friend_slot"), RTSData.LocString("other_friend_slot_full_message"));
                    }
                    else if (res.ErrorMessage == "FriendsFull")
                    {
                        UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("friend_limit_reached"), RTSData.LocString("friend_limit_reached_message"));
                    }
                }
            });

            
        }
        else
		{
            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("friend_list_full"), RTSData.LocString("friend_limit_reached_message"));
		}
    }

    public void OnClickDeclineFriend()
    {
        Friend f = _user as Friend;
        FriendManagerUX.Instance.RemoveFriendRequest(f, true);

        // Raised after the local removal so that listeners of ConnectionsUpdated can react to the
        // changed request list.
        EVVONEX.Anvil.Anvil.ActiveUX.RaiseEvent(RTSBaseModeUX.RTSUXEventType.ConnectionsUpdated);

        StatsTracking.LogBFEFriendDecline(f.BFID);
    }
}
