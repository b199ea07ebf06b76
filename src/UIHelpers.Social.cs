using System;
using System.Collections.Generic;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Server;
using TMPro;
using UnityEngine;

public static partial class UIHelpers
{
    /// <summary>
    /// The friend cards the player may take into battle: the recommended friend cards, then the
    /// shared cards of guild mates and friends from the session's "social" data (each player once).
    /// </summary>
    public static List<RTSBuilderSim.SharedFriendData> GetAvailableSharedData()
    {
        RTSBuilderSim sim = Anvil.BuilderSim;
        List<RTSBuilderSim.SharedFriendData> result = new List<RTSBuilderSim.SharedFriendData>();
        HashSet<long> seen = new HashSet<long>();
        foreach (RTSBuilderSim.SharedFriendData recommended in sim.RecommendedFriendCards)
        {
            if (recommended.SharedCard.IsNotNull && seen.Add(recommended.BFID))
            {
                result.Add(recommended);
            }
        }

        Dictionary<string, object> social = sim.GetSessionData<Dictionary<string, object>>("social");
        if (social != null)
        {
            AddSocialSharedCards(social, "guild", seen, result);
            AddSocialSharedCards(social, "friends", seen, result);
        }
        return result;
    }

    private static void AddSocialSharedCards(Dictionary<string, object> social, string key, HashSet<long> seen, List<RTSBuilderSim.SharedFriendData> result)
    {
        object group;
        Dictionary<string, object> members = social.TryGetValue(key, out group) ? group as Dictionary<string, object> : null;
        if (members == null)
        {
            return;
        }

        foreach (KeyValuePair<string, object> member in members)
        {
            Dictionary<string, object> data = member.Value as Dictionary<string, object>;
            long bfid;
            if (data == null || !data.ContainsKey("shared_card") || !long.TryParse(member.Key, out bfid) || bfid == Anvil.BuilderSim.Player.BFID || seen.Contains(bfid))
            {
                continue;
            }

            UserInfo info = UserInfo.CreateFrom(data);
            if (info.SharedCard.IsNull)
            {
                continue;
            }

            seen.Add(bfid);
            result.Add(new RTSBuilderSim.SharedFriendData { BFID = bfid, SharedCard = info.SharedCard, PlayerName = info.Name });
        }
    }

    /// <summary>The localized name of a guild rank; no rank has no text.</summary>
    public static string GuildMemberRankLocString(Guild.MemberType rank)
    {
        return rank == Guild.MemberType.None ? string.Empty : RTSData.LocString(rank.ToString());
    }

    /// <summary>
    /// The first player of a user info answer, or null when the request failed or found no one.
    /// </summary>
    public static UserInfo GetProfile(Response response)
    {
        if (response == null || response.IsError)
        {
            return null;
        }

        List<object> users = response.Data as List<object>;
        Dictionary<string, object> first = users != null && users.Count > 0 ? users[0] as Dictionary<string, object> : null;
        return first != null ? UserInfo.CreateFrom(first) : null;
    }

    /// <summary>
    /// Answer to a user info request made from a player's name (chat, leaderboard): opens the menu
    /// of what can be done with that player, or says the player could not be found.
    /// </summary>
    public static void OpenActionMenu(Response response)
    {
        UIManager.Instance.HideConnectingPopup();
        UserInfo user = GetProfile(response);
        if (user == null)
        {
            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("unable_to_find"), RTSData.LocString("unable_to_find_player"));
            return;
        }

        if (!UIManager.Instance.IsDialogOnStack<OtherPlayerActionMenu>())
        {
            UIManager.Instance.PushDialog<OtherPlayerActionMenu>(user);
        }
    }

    /// <summary>
    /// Sends the player a friend request; the label says so at once, and goes back to "Add Friend"
    /// if the server refuses.
    /// </summary>
    public static void SendFriend(TextMeshProUGUI label, UserInfo user)
    {
        long bfid = user.BFID;
        FriendManagerUX.Instance.AddOutgoingFriendRequest(bfid);
        label.SetText(RTSData.LocString("Request Sent"));
        Anvil.Session.SendFriendInvite(bfid, response =>
        {
            if (response.IsError)
            {
                FriendManagerUX.Instance.RemoveOutgoingFriendRequest(bfid);
                if (label != null)
                {
                    label.SetText(RTSData.LocString("Add Friend"));
                }
            }
        });
    }

    /// <summary>Ends the friendship on both sides; the label offers to add the player again.</summary>
    public static void Unfriend(TextMeshProUGUI label, UserInfo user)
    {
        FriendManagerUX.Instance.RemoveFriend(user.BFID);
        label.SetText(RTSData.LocString("Add Friend"));
        Anvil.Session.RemoveFriend(user.BFID, null);
    }

    /// <summary>
    /// Answer to the last PVP period's results: kept in the session data under
    /// "pvp_period_results", where the leaderboard reward claim reads the period and score.
    /// </summary>
    public static void RespondToPVPPeriodResultsFetch(Response response)
    {
        if (response.IsError || response.JSONObject == null || !response.JSONObject.ContainsKey("period"))
        {
            Debug.Log("PVP period results not fetched: " + response.ErrorMessage);
            return;
        }

        RTSBuilderSim sim = Anvil.BuilderSim;
        if (sim.SessionData == null)
        {
            sim.SessionData = new Dictionary<string, object>();
        }
        sim.SessionData["pvp_period_results"] = response.JSONObject;
    }
}
