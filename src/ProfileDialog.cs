/*
 * Dialog that hosts a Profile panel and handles its buttons: friend requests, guild invites, guild
 * navigation, name changes and gifting. Setup keeps the viewed UserInfo (null for the own
 * profile), and OnFocused redraws the panel from it each time the dialog gains focus. Handlers
 * that read _userInfo.BFID assume another user is being viewed.
 */
using EVVONEX.Anvil;
using EVVONEX.Core;
using EVVONEX.Core.Localization;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Server;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProfileDialog : DialogBaseWithListener
{

    public Profile Profile;

    private UserInfo _userInfo;
    /// <summary>
    /// Kept so Setup can act on changeNameOnShow; a null or foreign state object means the own
    /// profile.
    /// </summary>
    private SetupState _setupState;

    public class SetupState
    {
        public UserInfo userInfo;
        public bool changeNameOnShow;
    }

    public override void Setup(object state, System.Action callback)
    {
        _setupState = state as SetupState;

        if (_setupState != null)
        {
            this._userInfo = _setupState.userInfo;
        }
        else
        {
            this._userInfo = null;
        }

        // The name change dialog is opened only after the base setup has run.
        base.Setup(state, callback);

        if (_setupState != null)
        {
            if (_setupState.changeNameOnShow)
            {
                OnClickChangeName();
            }
        }

        // Only the tooltip is added here; SetupProfile decides whether the lock icon is visible.
        if (isLeaderboardLocked())
        {
            Profile.LeagueLockedIcon.AddTooltip(RTSData.LocString("league_locked").ToString(), RTSData.LocString("league_locked_msg").ToString());
        }
    }

    /// <summary>
    /// Redrawing on every focus makes changes made in dialogs pushed on top, such as a new name or
    /// shared card, visible on return.
    /// </summary>
    public override void OnFocused()
    {
        base.OnFocused();
        Profile.SetupProfile(this._userInfo);
        Profile.UpdateSharedCard(this._userInfo);
    }

    /// <summary>
    /// Same rule as the lock in Profile.SetupProfile: locked unless the PvP unlock quest is unset
    /// or completed.
    /// </summary>
    private bool isLeaderboardLocked()
    {
        bool showLock = true;

        ProtoQuest protoQuest = RTSData.ProtoGlobals.PvpUnlockQuestId.Proto as ProtoQuest;

        if (protoQuest == null || Anvil.BuilderSim.QuestManager.IsQuestCompleted(protoQuest.Id))
        {
            showLock = false;

        }

        return showLock;
    }

    public void OnLeaderboardClicked()
    {

        bool showLock = isLeaderboardLocked();

        if (!showLock)
        {
            UIManager.Instance.PushDialog<LeaderboardDialog>();
        }
    }

    /// <summary>
    /// Toggles friendship with the viewed user, then sets the label and button from the state the
    /// friend manager now reports.
    /// </summary>
    public void PerformFollowAction()
    {
        if (FriendManagerUX.Instance.IsFriend(_userInfo.BFID))
        {
            UIHelpers.Unfriend(Profile.FollowLabel, _userInfo);
        }
        else
        {
            UIHelpers.SendFriend(Profile.FollowLabel, _userInfo);
        }

        // We don't get a server callback signifying this worked so we have to double check.
        if (FriendManagerUX.Instance.IsFriend(_userInfo.BFID))
        {
            Profile.FollowLabel.SetText(RTSData.LocString("Unfriend"));
            Profile.FriendButton.GetComponent<BFButton>().interactable = true;
        }
        else if (FriendManagerUX.Instance.SentFriendRequestTo(_userInfo.BFID))
        {
            Profile.FollowLabel.SetText(RTSData.LocString("Request Sent"));
            Profile.FriendButton.GetComponent<BFButton>().interactable = false;
        }
        else
        {
            Profile.FollowLabel.SetText(RTSData.LocString("Add Friend"));
            Profile.FriendButton.GetComponent<BFButton>().interactable = true;
        }
    }

    public void OnJoinGuildClick()
    {
        UIManager.Instance.PushDialog<SocialDialog>(new SocialDialog.SetupState {Tab = SocialDialog.Tab.GuildPortal});
    }

    public void OnGuildClick()
    {
        UIManager.Instance.PushDialog<SocialDialog>(new SocialDialog.SetupState { Tab = SocialDialog.Tab.Guild });
    }

    /// <summary>
    /// Toggles the invite for the viewed user; the invite path shows the connecting popup after
    /// sending, and InviteResponse hides it.
    /// </summary>
    public void OnClickInvite()
    {
        if (GuildManagerUX.Instance.IsUserInvited(_userInfo.BFID))
        {
            // The popup is hidden by GuildManagerUX's disinvite handler.
            UIManager.Instance.ShowConnectingPopup();
            GuildManagerUX.Instance.Disinvite(_userInfo.BFID, UninviteResponse);
        }
        else
        {
            Anvil.Session.InviteToGuild(_userInfo.BFID.ToString(), _userInfo.Name, InviteResponse);
            UIManager.Instance.ShowConnectingPopup();
        }
    }

    public void OnClickChangeName()
    {

        // Prevents stacking a second AccountDialog when one is already open.
        if (!UIManager.Instance.IsDialogOnStack<AccountDialog>())
        {
            UIManager.Instance.PushDialog<AccountDialog>(new AccountDialog.SetupState { title = "Set Name", forceNameChange = false, nameChangeCallback = RefreshProfileName });
        }
    }

    /// <summary>
    /// Called by AccountDialog after a rename, so only the name label is updated instead of the
    /// whole profile.
    /// </summary>
    private void RefreshProfileName()
    {
        Profile.PlayerName.text = Anvil.Session.Sim.Player.Name;
    }

    /// <summary>
    /// On failure the label keeps "Disinvite".
    /// </summary>
    void UninviteResponse(bool success)
    {   
        if (success)
        {
            Profile.InviteToGuildLabel.SetText(RTSData.LocString("Invite to Guild"));
        }
    }

    /// <summary>
    /// On success the invite is also added to the current guild's local invite list, from the local
    /// player to the viewed user.
    /// </summary>
    public void InviteResponse(Response res)
    {

        UIManager.Instance.HideConnectingPopup();
        if (res.IsError)
        {

            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("could_not_invite"), res.ErrorMessage, null, null);
            return;
        }
        else
        {
            Profile.InviteToGuildLabel.SetText(RTSData.LocString("Disinvite"));
            GuildManagerUX.Instance.CurrentGuild.GuildInvites.Add(new Guild.GuildInvite { ToBFID = this._userInfo.BFID, ToName = this._userInfo.Name, FromBFID = Anvil.Session.BFID });

        }

    }

    /// <summary>
    /// Gifting needs at least one gift in the local inventory; this dialog is closed before
    /// SelectGiftDialog opens with the viewed user's BFID.
    /// </summary>
    public void OnClickGift()
    {
        if (Anvil.BuilderSim.CardManager.GiftInventory.Count > 0)
        {
            //Closes out the popup window
            UIManager.Instance.PopDialog(this);


            UIManager.Instance.PushDialog<SelectGiftDialog>(this._userInfo.BFID);
        }
        else
        {
            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("can't_gift"), RTSData.LocString("no_gift_to_send"), null, null);
        }

    }
}
