/*
 * Drives a popup of actions on another player: friend toggle, mail, town visit, profile, gifting,
 * and guild invite, kick, promote or demote and guild master transfer. Setup stores the given
 * UserInfo, which every later handler reads, hides the role-dependent buttons and then reveals
 * them from the friend and guild state held by FriendManagerUX and GuildManagerUX. OnFocused
 * rebuilds the same buttons each time the dialog regains focus, so server-driven changes appear
 * once dialogs above it close. Visiting a town fetches the player's encoded builder data and runs
 * it as a PvP battle behind a load screen, with a return action that rebuilds the dialog stack and
 * reopens this menu for the same user.
 */
using System;
using L = EVVONEX.Core.Localization.LocalizedString;
using System.IO;
using System.Collections.Generic;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.Server;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ProtoCard = EVVONEX.PELMEVEL.RTS.ProtoData.ProtoCard;
using RTSData = EVVONEX.PELMEVEL.RTS.ProtoData.RTSData;

public class OtherPlayerActionMenu : DialogBase
{
    public TextMeshProUGUI UserNameText;

    public Color ButtonActiveColor;
    public Color ButtonInactiveColor;


    public BFButton FriendButton;
    public TextMeshProUGUI FriendAction;

    public GameObject KickButton;
    public GameObject MessageButton;
    public GameObject InviteButton;
    public TextMeshProUGUI InviteText;
    public GameObject PromoteButton;
    public TextMeshProUGUI PromoteText;
    public GameObject MakeGuildmasterButton;
    public GameObject GiftButton;
    public OpponentBuilderData builderData;

    /// <summary>
    /// The player this menu acts on, cast from Setup's state; every handler and both refresh
    /// methods read it, so Setup must run first, and a state that is not a UserInfo throws at the
    /// cast.
    /// </summary>
    private UserInfo _setupData;

    public override void Setup(object state, Action callback)
    {
        _setupData = (UserInfo)state;
        UserNameText.SetText(_setupData.Name);
        // Role-dependent buttons start hidden and are switched on below only when the checks
        // allow; UpdateFriendButton can turn MessageButton back on for a friend.
        MessageButton.SetActive(false);
        InviteButton.SetActive(false);
        PromoteButton.SetActive(false);
        MakeGuildmasterButton.SetActive(false);
        KickButton.SetActive(false);
        UpdateFriendButton();

        // A guildmate is anyone in the current guild's member list; that alone shows the gift
        // button and also shows the message button.
        bool guildMate =  GuildManagerUX.Instance.CurrentGuild != null && GuildManagerUX.Instance.CurrentGuild.ContainsMember(_setupData.BFID);
        if(guildMate)
        {
            MessageButton.SetActive(true);
        }

        GiftButton.SetActive(guildMate);
        

        // Guild buttons wait until GuildManagerUX has finished its initial load and the viewer
        // belongs to a guild.
        if (GuildManagerUX.Instance.InitialDone && GuildManagerUX.Instance.CurrentGuild != null)
        {
            Guild.MemberType rank = GuildManagerUX.Instance.GetGuildMemberRank(_setupData.BFID);
            if(rank != Guild.MemberType.None)
            {
                InviteButton.SetActive(false);
                // Kick depends on a plain comparison of MemberType values, appearing when the
                // viewer's rank value is below the target's, so the enum's order decides who may
                // kick whom.
                if (GuildManagerUX.Instance.Player.GuildRank < rank)
                {
                    KickButton.SetActive(true);
                }

                // Only a leader gets promote and guild master transfer; the label becomes Demote
                // when the target is already an officer.
                if (GuildManagerUX.Instance.Player.GuildRank == Guild.MemberType.Leader)
                {
                    PromoteButton.SetActive(true);
                    if (rank == Guild.MemberType.Officer)
                    {
                        PromoteText.SetText(RTSData.LocString("Demote"));
                    }
                    MakeGuildmasterButton.SetActive(true);
                }
            }
            else
            {
                InviteButton.SetActive(true);
                // Leaders and officers see Disinvite when an invite to this player is already
                // pending.
                if (GuildManagerUX.Instance.Player.GuildRank == Guild.MemberType.Leader || GuildManagerUX.Instance.Player.GuildRank == Guild.MemberType.Officer)
                {

                    if (GuildManagerUX.Instance.IsUserInvited(_setupData.BFID))
                    {
                        InviteText.SetText(RTSData.LocString("Disinvite"));
                    }
                }
            }
        }

        if (callback != null)
        {
            callback();
        }
    }

    public void OnClickVisit()
    {
        UIManager.Instance.ShowConnectingPopup();
        // The reply arrives in ViewTownResponse, which hides the connecting popup shown here.
        EVVONEX.Anvil.Anvil.Session.GetTownUserInfoByBFID(_setupData.BFID, ViewTownResponse);
    }

    public void OnClickViewDeck()
    {
    }

    public void ViewTownResponse(Response res)
    {
        UIManager.Instance.HideConnectingPopup();

        // The reply must hold a list with exactly one player dictionary; an error, a missing list
        // or any other count ends in a message box.
        var results = res.Data as List<object>;

        if (res.IsError)
        {
            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("failed_to_get_user_info"), res.ErrorMessage);
        }
        else if (results == null || results.Count != 1)
        {
            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, 
                RTSData.LocString("failed_to_get_user_info"),
                RTSData.LocString("bad_response_from_server"));
        }
        else
        {
            var player = (Dictionary<string, object>)results[0];
            object dataO = null;
            OpponentBuilderData otherPlayerBuilder = null;

            // The town is stored as base64 text under the data key. An InvalidDataException while
            // decoding asks the user to update their version, any other exception shows a generic
            // failure, and a missing key leaves the builder null so the could-not-show-city
            // message appears.
            if (player.TryGetValue("data", out dataO))
            {
                try
                {
                    otherPlayerBuilder = OpponentBuilderData.Base64DecodeAndDeserialize((string)dataO, EVVONEX.Anvil.Anvil.BuilderSim);
                }
                catch (InvalidDataException)
                {
                    UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, 
                        RTSData.LocString("failed_to_get_user_info"), 
                        RTSData.LocString("update_version_to_view_town"));
                    return;
                }
                catch (Exception)
                {
                    UIManager.Instance.ShowMessageBox(
                        MessageBox.ButtonState.CheckOnly, 
                        RTSData.LocString("failed_to_get_user_info"), 
                        RTSData.LocString("unable_to_view"));
                    return;
                }
            }

            if (otherPlayerBuilder != null)
            {
                // The open SocialDialog and its tab are captured now so the return action can
                // rebuild the same screen; with none open, the Friends tab is never used because
                // the flag is false.
                SocialDialog socDialog = UIManager.Instance.GetTopDialog<SocialDialog>();
                bool socialDialogOnStack = (socDialog != null);
                SocialDialog.Tab tabOpen = (socDialog != null) ? socDialog.CurrentTab : SocialDialog.Tab.Friends;

                // Runs when the player leaves the visited town: it suppresses the builder
                // overlay's focus, pops every WorldMapDialog left on the stack, pushes the
                // SocialDialog back if one was open, then pushes this menu again with the captured
                // UserInfo and lowers the load screen over half a second once the menu is set up.
                EVVONEX.Anvil.Anvil.UxManager.ReturnAction = () =>
                {
                    UIManager.Instance.DialogNameToPopLoadScreen = string.Empty;

                    //make builder overlay not get focused
                    BuilderOverlay bo = UIManager.Instance.GetTopDialog<BuilderOverlay>();
                    if (bo != null)
                    {
                        bo.SupressFocus = true;
                    }

                    while (UIManager.Instance.IsDialogOnStack<WorldMapDialog>())
                    { 
                        UIManager.Instance.PopDialog<WorldMapDialog>();
                    }

                    if (socialDialogOnStack)
                    {
                        UIManager.Instance.PushDialog<SocialDialog>(new SocialDialog.SetupState
                        {
                            Tab = tabOpen
                        },
                            (sd =>
                            {
                                UIManager.Instance.PushDialog<OtherPlayerActionMenu>(_setupData, menu =>
                                {
                                    UIManager.Instance.PopLoadScreen(0.5f);
                                });
                            }));
                    }
                    else
                    {
                        UIManager.Instance.PushDialog<OtherPlayerActionMenu>(_setupData, menu =>
                        {
                            UIManager.Instance.PopLoadScreen(0.5f);
                        });
                    }
                };

                // Behind the load screen the builder overlay is popped and the visit runs as a PvP
                // battle of the decoded opponent builder against the local builder sim's army.
                UIManager.Instance.PushLoadScreenWithCallback(() =>
                {
                    UIManager.Instance.PopDialog<BuilderOverlay>();


                    EVVONEX.Anvil.Anvil.UxManager.StartBattle(GeneratedBattle.CreatePvp(EVVONEX.Anvil.Anvil.BuilderSim, null, otherPlayerBuilder, EVVONEX.Anvil.Anvil.BuilderSim.Army), true);
                }, RTSData.LocString("Loading City"));
            }
            else
            {
                UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, 
                    RTSData.LocString("unable_to_view"), 
                    RTSData.LocString("error_could_not_show_city"));
            }
        }
    }


    /// <summary>
    /// Unlike Setup, every branch here sets each guild button explicitly and writes both labels, so
    /// a rank change or invite made while another dialog was on top shows when this menu regains
    /// focus.
    /// </summary>
    public override void OnFocused()
    {
        UserNameText.SetText(_setupData.Name);
        UpdateFriendButton();

        if (GuildManagerUX.Instance.InitialDone && GuildManagerUX.Instance.CurrentGuild != null)
        {
            Guild.MemberType rank = GuildManagerUX.Instance.GetGuildMemberRank(_setupData.BFID);
            if (rank != Guild.MemberType.None)
            {
                InviteButton.SetActive(false);
                KickButton.SetActive(GuildManagerUX.Instance.Player.GuildRank < rank);

                if (GuildManagerUX.Instance.Player.GuildRank == Guild.MemberType.Leader)
                {
                    PromoteButton.SetActive(true);
                    PromoteText.SetText(rank == Guild.MemberType.Officer ? RTSData.LocString("Demote") : RTSData.LocString("Promote"));
                    MakeGuildmasterButton.SetActive(true);
                }
                else
                {
                    PromoteButton.SetActive(false);
                    MakeGuildmasterButton.SetActive(false);
                }
            }
            else
            {
                KickButton.SetActive(false);
                PromoteButton.SetActive(false);
                MakeGuildmasterButton.SetActive(false);
                InviteButton.SetActive(true);
                if (GuildManagerUX.Instance.Player.GuildRank == Guild.MemberType.Leader || GuildManagerUX.Instance.Player.GuildRank == Guild.MemberType.Officer)
                {
                    InviteText.SetText(GuildManagerUX.Instance.IsUserInvited(_setupData.BFID) ? RTSData.LocString("Disinvite") : RTSData.LocString("INVITE to GUILD"));
                }
            }
        }
        else
        {
            // Without a loaded guild the invite button stays hidden.
            InviteButton.SetActive(false);
        }


        base.OnFocused();
    }

    public void StartSendMail()
    {
        UserInfo ui = _setupData;
        // If PopToDialog yields a SocialDialog, the mail composer opens there for this user;
        // otherwise a new SocialDialog is pushed on the Mail tab with the user preselected.
        var socDialog = UIManager.Instance.PopToDialog<SocialDialog>();
        if(socDialog != null)
        {
            socDialog.OnMailClickOpenForNew(ui);
        }
        else
        {
            UIManager.Instance.PushDialog<SocialDialog>(new SocialDialog.SetupState
            {
                Tab = SocialDialog.Tab.Mail,
                User = ui
            }, null);
        }
    }

    public void OnClickPromote()
    {
        // The target's current rank picks the action: a member is promoted, an officer demoted;
        // any other rank does nothing and shows no popup.
        var rank = GuildManagerUX.Instance.GetGuildMemberRank(_setupData.BFID);

        if (rank == Guild.MemberType.Member)
        {
            UIManager.Instance.ShowConnectingPopup();
            GuildManagerUX.Instance.Promote(_setupData.BFID);
        }
        else if (rank == Guild.MemberType.Officer)
        {
            UIManager.Instance.ShowConnectingPopup();
            GuildManagerUX.Instance.Demote(_setupData.BFID);
        }
    }


    public void OnClickDisinvite()
    {
        // OnClickInvite chooses between inviting and disinviting from the current invite state,
        // not from which button was pressed.
        OnClickInvite();
    }

    public void OnClickViewProfile()
    {
        UIManager.Instance.PushDialog<ProfileDialog>(
            new ProfileDialog.SetupState { userInfo = _setupData },
            null);
    }

    public void OnClickMakeGuildMaster()
    {
        // The transfer request is sent only from the confirm action; declining does nothing.
        UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckAndX, 
            (L)"Are you Sure?",
            (L)"Promoting this player to the Guild Master will demote you to an Officer.",
            (L)"YES", 
            (L)"NO",
            () =>
            {
                UIManager.Instance.ShowConnectingPopup();
                GuildManagerUX.Instance.MakeGuildmaster(_setupData.BFID);
            }, 
            null);
    }

    public void OnClickKick()
    {
        UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckAndX,
            (L)"Are you Sure?",
            (L)string.Format("Are you sure you wish to kick {0}?",_setupData.Name),
            (L)"YES",
            (L)"NO",
            () =>
            {
                    UIManager.Instance.ShowConnectingPopup();
                GuildManagerUX.Instance.KickFromGuild(_setupData.BFID);
            }, 
            null);
    }

    public void OnClickInvite()
    {
        // A pending invite is withdrawn through GuildManagerUX with UninviteResponse as callback;
        // otherwise a new invite goes through the session with the id as text plus the name, and
        // InviteResponse handles the reply.
        if(GuildManagerUX.Instance.IsUserInvited(_setupData.BFID))
        {
            UIManager.Instance.ShowConnectingPopup();
            GuildManagerUX.Instance.Disinvite(_setupData.BFID, UninviteResponse);
        }
        else
        {
            EVVONEX.Anvil.Anvil.Session.InviteToGuild(_setupData.BFID.ToString(), _setupData.Name, InviteResponse);
            UIManager.Instance.ShowConnectingPopup();
        }
    }

    /// <summary>
    /// Only a successful withdrawal resets the label to the invite text; on failure it keeps
    /// reading Disinvite.
    /// </summary>
    private void UninviteResponse(bool success)
    {
        if(success)
        {
            InviteText.SetText(RTSData.LocString("INVITE to GUILD"));
        }
    }

    public void InviteResponse(Response res)
    {
        UIManager.Instance.HideConnectingPopup();
        if(res.IsError)
        {
            // The server error strings InGuild and Invited map to localized messages; any other
            // error text is shown as received.
            switch (res.ErrorMessage)
            {
                case "InGuild":
                    UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, 
                        RTSData.LocString("could_not_invite"), 
                        RTSData.LocString("user_in_guild"));
                    break;
                case "Invited":
                    UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, 
                        RTSData.LocString("could_not_invite"), 
                        RTSData.LocString("invited_already"));
                    break;
                default:
                    UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, 
                        RTSData.LocString("could_not_invite"), 
                        res.ErrorMessage);
                    break;
            }
        }
        else
        {
            InviteText.SetText(RTSData.LocString("Disinvite"));
            // On success the invite is added to the current guild's GuildInvites list with the
            // local session as sender.
            GuildManagerUX.Instance.CurrentGuild.GuildInvites.Add(new Guild.GuildInvite
            {
                ToBFID = _setupData.BFID,
                ToName = _setupData.Name,
                FromBFID = EVVONEX.Anvil.Anvil.Session.BFID
            });
        }
    }

    public void PerformFriendAction()
    {
        // UIHelpers is given the label to update; UpdateFriendButton then reads the friend state
        // immediately after the call.
        if (FriendManagerUX.Instance.IsFriend(_setupData.BFID))
        {
            UIHelpers.Unfriend(FriendAction, _setupData);
        }
        else
        {
            UIHelpers.SendFriend(FriendAction, _setupData);
        }
        UpdateFriendButton();
    }

    public void OnClickGift()
    {
        // Gifting needs at least one item in the local gift inventory; this menu is popped before
        // SelectGiftDialog is pushed with the target's id as its state.
        if (EVVONEX.Anvil.Anvil.BuilderSim.CardManager.GiftInventory.Count > 0)
        {
            UIManager.Instance.PopDialog(this);
            UIManager.Instance.PushDialog<SelectGiftDialog>(_setupData.BFID, null);
        }
        else
        {
            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("can't_gift"), RTSData.LocString("no_gift_to_send"));
        }
    }

    /// <summary>
    /// Three states: a friend shows Unfriend and the message button, a sent request shows Request
    /// Sent with the button disabled so no second request can go out, and anyone else shows Friend;
    /// the message button is only switched on here, never off.
    /// </summary>
    private void UpdateFriendButton()
    {
        if (FriendManagerUX.Instance.IsFriend(_setupData.BFID))
        {
            FriendAction.SetText(RTSData.LocString("Unfriend"));
            MessageButton.SetActive(true);
            FriendButton.GetComponent<BFButton>().interactable = true;
        }
        else if (FriendManagerUX.Instance.SentFriendRequestTo(_setupData.BFID))
        {
            FriendAction.SetText(RTSData.LocString("Request Sent"));
            FriendButton.GetComponent<BFButton>().interactable = false;
        }
        else
        {
            FriendAction.SetText(RTSData.LocString("Friend"));
            FriendButton.GetComponent<BFButton>().interactable = true;
        }
    }
}
