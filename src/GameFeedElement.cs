/*
 * Renders one entry of the game's event feed. Setup takes a FeedMessage and writes its relative
 * timestamp. It then builds the body text in one of two ways: from attached attack records, or
 * through a chain of per-feed-type handlers that fill localized templates with names and values
 * from the message payload. Handlers look up player names in the payload's player_socials map
 * first and fall back to PlayerInfoManagerUX, whose callbacks may rewrite BodyText later. Setup
 * then puts the owner's name into any placeholders still left, and re-runs itself once that name
 * has been fetched. ClickGameFeedElement reads the stored message to start a quest, open the
 * attack log or open the replay dialog.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using EVVONEX;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.UX.RTS;
using System;
using System.Collections.Generic;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using TMPro;

public class GameFeedElement : MonoBehaviour
{
    /// <summary>
    /// The message most recently passed to Setup; ClickGameFeedElement and PlayerInteractionMenu
    /// read it instead of taking a parameter.
    /// </summary>
    public FeedMessage FeedMessageData;
    public TextMeshProUGUI BodyText;
    public TextMeshProUGUI IconText;
    public TextMeshProUGUI TimestampText;
    public RectTransform IconTextTransform;
    public Image BGImage;
    public Image Image;
    public AttackRecord mDataAttackRecord;
    public UnityAction ActionOnClick;
    /// <summary>
    /// Kept so ClickGameFeedElement can hand it to ViewReplayDialog, and so Setup can pass it back
    /// to itself when it re-runs after resolving the owner name.
    /// </summary>
    private Action _viewReplayCallback;
    public static int MAX_ENTRY_FEEDBACK = 40;

    /// <summary>
    /// Main entry point, called once per displayed message and again from the owner-name callback
    /// below. Each step writes into shared UI fields, so the order matters. First come the
    /// timestamp and sprites, then the type handler fills BodyText. After that, owner-name
    /// substitution formats whatever placeholders the handler left. Local item types run last and
    /// overwrite the text.
    /// </summary>
    public void Setup(FeedMessage data, Action viewReplayCallback = null)
    {
        FeedMessageData = data;
        _viewReplayCallback = viewReplayCallback;
        // Timestamp is read as milliseconds since the Unix epoch in UTC. For example, 60,000 adds
        // one minute to the epoch before the value is turned into a relative "time ago" string.
        UIHelperExtensions.SetText(TimestampText, UIHelpers.PastTimeToString(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc) + TimeSpan.FromMilliseconds(data.Timestamp)));
        if (TimestampText != null)
        {
            TimestampText.gameObject.SetActive(true);
        }
        // Attack-record messages skip the feed-type handlers entirely. Several records give a
        // count message (for example 3 records formats the template with 3), and a single record
        // gives a per-battle sentence. The return also skips the owner-name and local-item steps.
        if(data.AttackRecords != null && data.AttackRecords.Count > 0)
        {
            if (data.AttackRecords.Count > 1)
            {
                SetupFromAttackLogs(data.AttackRecords.Count);
            }
            else
            {
                SetupFromAttackLog(data.AttackRecords[0]);
            }
            return;
        }
        else
        {
            // Non-attack path: the background, icon and icon-text transform all come from the feed
            // type's proto data.
            mDataAttackRecord = null;
            BGImage.sprite = UIManager.GetUISpriteByName(data.FeedType.BGImage);
            Image.sprite = UIManager.GetUISpriteByName(data.FeedType.IconImage);
            if (IconText != null)
            {
                UIHelperExtensions.SetText(IconText, (string)data.FeedType.IconText);
                IconTextTransform.anchoredPosition = data.FeedType.IconPos.ToVector3();
                IconTextTransform.eulerAngles = data.FeedType.IconRot.ToVector3();
                IconTextTransform.localScale = data.FeedType.IconScale.ToVector3();
                // Icon text is always hidden here; only SetupAvengeRequest turns it back on, and
                // only for AR_UnAvenged.
                IconText.gameObject.SetActive(false);
            }
            // An else-if chain, so the first match wins. Exact ids such as
            // GuildMembershipChangeRank or GuildInviteSent are tested before the broader "id or
            // subcategory" tests of their family, so they reach their own handler. A type that
            // matches nothing keeps whatever BodyText already held.
            if (data.FeedType.Id == ProtoFeedType.TownCenterUpgrade)
            {
                SetupTownCenterUpgrade(data);
            }
            else if (data.FeedType.Id == ProtoFeedType.SendGift)
            {
                SetupSocialGift(data);
            }
            else if (data.FeedType.Id == ProtoFeedType.BuildingUpgrade)
            {
                SetupBuildingUpgrade(data);
            }
            else if (data.FeedType.Id == ProtoFeedType.BattleResults)
            {
                SetupBattleResults(data);
            }
            else if (data.FeedType.Id == ProtoFeedType.RankUp)
            {
                SetupRankUp(data);
            }
            else if (data.FeedType.Id == ProtoFeedType.LeaderboardRank)
            {
                SetupLeaderboardRank(data);
            }
            else if (data.FeedType.Id == ProtoFeedType.TempleUpgrade)
            {
                SetupTempleUpgrade(data);
            }
            else if (data.FeedType.Id == ProtoFeedType.UnitUpgrade || data.FeedType.IsSubcategoryOf(ProtoFeedType.UnitUpgrade))
            {
                SetupUnitUpgrade(data);
            }
            else if (data.FeedType.Id == ProtoFeedType.ReplayData)
            {
                SetupReplayData(data);
            }
            else if (data.FeedType.Id == ProtoFeedType.FeedQuest)
            {
                SetupFeedQuest(data);
            }
            else if (data.FeedType.Id == ProtoFeedType.AddFriend || data.FeedType.Id == ProtoFeedType.GainFriend)
            {
                SetupAddOrGainFriend(data);
            }
            else if (data.FeedType.Id == ProtoFeedType.ConnectionChange || data.FeedType.IsSubcategoryOf(ProtoFeedType.ConnectionChange))
            {
                SetupConnectionChange(data);
            }
            else if (data.FeedType.Id == ProtoFeedType.GuildMembershipChangeRank)
            {
                SetupGuildMembershipChangeRank(data);
            }
            else if (data.FeedType.Id == ProtoFeedType.GuildMembershipLeave)
            {
                SetupGuildMembershipLeave(data);
            }
            else if (data.FeedType.Id == ProtoFeedType.GuildMembershipKick)
            {
                SetupGuildMembershipKick(data);
            }
            else if (data.FeedType.Id == ProtoFeedType.GuildMembershipNew)
            {
                SetupGuildMembershipNew(data);
            }
            else if (data.FeedType.Id == ProtoFeedType.GuildMembership || data.FeedType.IsSubcategoryOf(ProtoFeedType.GuildMembership))
            {
                SetupGuildMembership(data);
            }
            else if (data.FeedType.Id == ProtoFeedType.GuildInviteSent)
            {
                SetupGuildInviteSent(data);
            }
            else if (data.FeedType.Id == ProtoFeedType.GuildInviteAccepted || data.FeedType.Id == ProtoFeedType.GuildInviteDeclined)
            {
                SetupGuildInviteAcceptedOrDeclined(data);
            }
            else if (data.FeedType.Id == ProtoFeedType.GuildInvite || data.FeedType.IsSubcategoryOf(ProtoFeedType.GuildInvite))
            {
                SetupGuildInvite(data);
            }
            else if (data.FeedType.Id == ProtoFeedType.AvengeRequest || data.FeedType.IsSubcategoryOf(ProtoFeedType.AvengeRequest))
            {
                SetupAvengeRequest(data);
            }
        }
        // No owner name means the owner-name substitution below cannot run yet; the name is
        // fetched and Setup runs again.
        if (string.IsNullOrEmpty(data.OwnerName))
        {
            // Only user-owned messages with a real id (not -1) are looked up; other nameless
            // messages are left as the handler formatted them.
            if (data.OwnerId != -1 && data.OwnerType == "user")
            {
                GuildManagerUX.Instance.GetPlayerSummaryInfo(data.OwnerId, delegate (UserInfo obj)
                {
                    // If the owner cannot be named, the message is removed from all three feed
                    // lists. The three update events are raised so feed views rebuild without it.
                    if (obj == null || string.IsNullOrEmpty(obj.Name))
                    {
                        FeedManagerUX.Instance.mGuildFeedMessages.Remove(data);
                        FeedManagerUX.Instance.mBigFeedMessages.Remove(data);
                        FeedManagerUX.Instance.mFriendFeedMessages.Remove(data);

                        Anvil.ActiveUX.RaiseEvent(RTSBaseModeUX.RTSUXEventType.GuildFeedUpdated);
                        Anvil.ActiveUX.RaiseEvent(RTSBaseModeUX.RTSUXEventType.MainFeedUpdated);
                        Anvil.ActiveUX.RaiseEvent(RTSBaseModeUX.RTSUXEventType.ConnectionsUpdated);
                    }
                    else
                    {
                        // The name is stored on the message itself before the re-run. On the
                        // second pass OwnerName is non-empty, so Setup takes the substitution
                        // branch instead of requesting the name again.
                        data.OwnerName = obj.Name;
                        Setup(data, _viewReplayCallback);
                    }
                }, true);
            }
        }
        else
        {
            // Owner substitution only happens when the payload has no non-empty player_socials
            // map; handlers that use that map fill their own names.
            object outval = null;
            Dictionary<string, object> playerSocialBFID = null;
            if (data.Payload.TryGetValue("player_socials", out outval))
            {
                playerSocialBFID = outval as Dictionary<string, object>;
            }
            if (playerSocialBFID == null || playerSocialBFID.Keys.Count == 0)
            {
                // Choose by which placeholders remain. With no "{0}", the owner name is put on its
                // own line above the text, e.g. "<owner>\n<text>". With "{0}" but no "{1}", the
                // owner fills "{0}". With both, "{0}" is another player and "{1}" is the owner.
                if (!BodyText.text.Contains("{0}"))
                {
                    BodyText.text = string.Format("{0}\n{1}", data.OwnerName, BodyText.text);
                }
                else if (!BodyText.text.Contains("{1}"))
                {
                    BodyText.text = string.Format(BodyText.text, (data.OwnerName));
                }
                else
                {
                    // The other player's name comes from the payload's "name" entry, or from the
                    // "bfid" entry by a player-info lookup. If neither key exists, the text keeps
                    // both placeholders.
                    string voter = string.Empty;
                    Dictionary<string, object> payload = data.Payload;
                    if (payload.TryGetValue("name", out outval))
                    {
                        voter = outval as string;
                        BodyText.text = string.Format(BodyText.text, voter, data.OwnerName);
                    }
                    else if (payload.TryGetValue("bfid", out outval))
                    {
                        // The value is unboxed directly as long, so the payload must hold a boxed
                        // long under "bfid".
                        long voterId = (long)outval;
                        UserInfo userInfo = PlayerInfoManagerUX.Instance.GetInfo(voterId);
                        if (userInfo != null)
                        {
                            voter = userInfo.Name;
                            BodyText.text = string.Format(BodyText.text, voter, data.OwnerName);
                        }
                        else
                        {
                            // Cache miss: a listener is registered, then a fetch for this id is
                            // requested. The listener formats BodyText when the info arrives. Its
                            // null check also catches a destroyed Unity text component, because
                            // Unity's overloaded == treats a destroyed object as null.
                            PlayerInfoManagerUX.Instance.RequestNotification(voterId, delegate (UserInfo a)
                            {
                                if (BodyText == null || data == null)
                                {
                                    return;
                                }
                                BodyText.text = string.Format(BodyText.text, a.Name, data.OwnerName);
                            });
                            PlayerInfoManagerUX.Instance.GetNeededPlayerInfo(new List<long> { voterId });
                        }
                    }
                }
            }
        }

        // Runs last so the fixed local-item text replaces anything written above and the timestamp
        // is hidden.
        if (ProtoFeedType.LocalFeedItemTypes.Contains(data.FeedType.Id))
            SetupForLocalItem(data.FeedType);
    }

    /// <summary>
    /// Resolves up to two player names from the payload. The payload keys user1 and user2 hold
    /// player ids, and player_socials maps each id, as a decimal string, to a dictionary with a
    /// "name". For example, user1 key "acceptor_bfid" holding 42 reads
    /// player_socials["42"]["name"]. A missing id key leaves the id at -1, so "-1" is looked up.
    /// </summary>
    private void GetNamesFromPlayerSocials(FeedMessage data, string user1, string user2, out string name1, out string name2)
    {
        object outval;
        long user1BFID = -1;
        if (data.Payload.TryGetValue(user1, out outval))
        {
            user1BFID = (long)outval;
        }
        long user2BFID = -1;
        if ((user2 != null) && data.Payload.TryGetValue(user2, out outval))
        {
            user2BFID = (long)outval;
        }

        // Names that cannot be found stay as the literal placeholders. Callers compare against
        // "{0}" and "{1}" to detect failure, and formatting with them leaves the placeholders in
        // the text for later substitution.
        name1 = "{0}";
        name2 = "{1}";

        if (data.Payload.TryGetValue("player_socials", out outval))
        {
            Dictionary<string, object> playerSocialBFID = outval as Dictionary<string, object>;
            if(playerSocialBFID != null)
            {
                if (playerSocialBFID.TryGetValue(user1BFID.ToString(), out outval))
                {
                    Dictionary<string, object> payload = outval as Dictionary<string, object>;
                    if (payload != null)
                    {
                        if (payload.TryGetValue("name", out outval))
                        {
                            name1 = outval as string;
                        }
                    }
                }
                // Passing null for user2 means only one name is wanted, and name2 stays "{1}".
                if(user2!=null && playerSocialBFID.TryGetValue(user2BFID.ToString(), out outval))
                {
                    Dictionary<string, object> payload = outval as Dictionary<string, object>;
                    if (payload != null)
                    {
                        if (payload.TryGetValue("name", out outval))
                        {
                            name2 = outval as string;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Hides the timestamp and uses the feed type's own text unformatted.
    /// </summary>
    void SetupForLocalItem(ProtoFeedType feedType)
    {
        TimestampText.gameObject.SetActive(false);
        BodyText.text = feedType.FeedItemText;
    }

    /// <summary>
    /// The "you were attacked" template receives the record count in "{0}".
    /// </summary>
    void SetupFromAttackLogs(int totalAttacks)
    {
        UIHelperExtensions.SetText(BodyText, string.Format(((ProtoFeedType)ProtoFeedType.COYouWereAttacked.Proto).FeedItemText, totalAttacks));
    }

    void SetupFromAttackLog(AttackRecord record)
    {
        UIHelperExtensions.SetText(BodyText, GetAttackLogMessage(record));
    }

    /// <summary>
    /// Picks a template by comparing the session's player id with both sides. If the local player
    /// attacked, the text says defeated or lost-against and names the defender. If the local player
    /// defended, it says defeated-by or defended-against and names the attacker. Otherwise it is
    /// treated as an avenge and names the attacker.
    /// </summary>
    string GetAttackLogMessage(AttackRecord record)
    {
        if (record.AttackerInfo.BFID == Anvil.Session.BFID)
        {
            if (record.WasDefenderDefeated)
                return string.Format(((ProtoFeedType)ProtoFeedType.COYouDefeated.Proto).FeedItemText, record.DefenderInfo.Name);
            else
                return string.Format(((ProtoFeedType)ProtoFeedType.COYouLostAgainst.Proto).FeedItemText, record.DefenderInfo.Name);
        }
        else if (record.DefenderInfo.BFID == Anvil.Session.BFID)
        {
            if (record.WasDefenderDefeated)
                return string.Format(((ProtoFeedType)ProtoFeedType.CODefeatedBy.Proto).FeedItemText, record.AttackerInfo.Name);
            else
                return string.Format(((ProtoFeedType)ProtoFeedType.CODefendedAgainst.Proto).FeedItemText, record.AttackerInfo.Name);
        }
        else
        {
            // The third case expects an avenge record; if it is not one, the assert fires, but the
            // avenged-by text is still returned.
            if (!record.IsAvenge)
                BFDebug.Assert("This should be an avenge log");

            return string.Format(((ProtoFeedType)ProtoFeedType.COAvengedBy.Proto).FeedItemText, record.AttackerInfo.Name);
        }
    }

    /// <summary>
    /// The payload string value names a card; if the card and its UX proto load, the friendly name
    /// replaces the raw string, otherwise the raw string is shown. The template gets the name in
    /// "{0}" and the level in "{1}" (missing level gives 0). The icon image is shown.
    /// </summary>
    public void SetupTownCenterUpgrade(FeedMessage data)
    {
        string name = data.GetStringFromPayload("sval", string.Empty);
        int level = data.GetIntFromPayload("lval", 0);
        ProtoCard card = RTSData.LoadedData.GetProtoObject<ProtoCard>(name, false);
        if (card != null)
        {
            ProtoCardUX cardUx = (ProtoCardUX)card.UxId.Proto;
            if (cardUx != null)
            {
                name = cardUx.FriendlyName;
            }
        }
        BodyText.text = string.Format(((ProtoFeedType)ProtoFeedType.COReachedLevel.Proto).FeedItemText, name, level);
        this.Image.gameObject.SetActive(true);
    }

    /// <summary>
    /// Chooses a gift message from the "recipients" list. The list containing "guild" and "friends"
    /// gives the friends-and-guildmates text, "guild" alone gives the guildmates text, and anything
    /// else gives the friends text. With no "recipients" key BodyText is left unchanged.
    /// </summary>
    public void SetupSocialGift(FeedMessage data)
    {
        object outval;
        if (data.Payload.TryGetValue("recipients", out outval))
        {
            List<object> recipients = outval as List<object>;
            if (recipients.Contains("guild"))
            {
                if (recipients.Contains("friends"))
                {
                    BodyText.text = ((ProtoFeedType)ProtoFeedType.COSentGiftToFriendsAndGuildmates.Proto).FeedItemText;
                }
                else
                {
                    BodyText.text = ((ProtoFeedType)ProtoFeedType.COSentGiftToGuildmates.Proto).FeedItemText;
                }
            }
            else
            {
                BodyText.text = ((ProtoFeedType)ProtoFeedType.COSentGiftToFriends.Proto).FeedItemText;
            }
        }
    }

    /// <summary>
    /// Same name and level resolution as the town center handler, but the icon image visibility is
    /// not changed.
    /// </summary>
    public void SetupBuildingUpgrade(FeedMessage data)
    {
        string name = data.GetStringFromPayload("sval", string.Empty);
        int level = data.GetIntFromPayload("lval", 0);
        ProtoCard card = RTSData.LoadedData.GetProtoObject<ProtoCard>(name, false);
        if (card != null)
        {
            ProtoCardUX cardUx = (ProtoCardUX)card.UxId.Proto;
            if (cardUx != null)
            {
                name = cardUx.FriendlyName;
            }
        }
        BodyText.text = string.Format(((ProtoFeedType)ProtoFeedType.COReachedLevel.Proto).FeedItemText, name, level);
    }

    /// <summary>
    /// Any positive value under the payload int key gives the "defeated" text; zero, negative or
    /// missing gives the "defeated by" text. The payload string fills "{0}" in both cases.
    /// </summary>
    public void SetupBattleResults(FeedMessage data)
    {
        string name = data.GetStringFromPayload("sval", string.Empty);
        int victories = data.GetIntFromPayload("lval", 0);
        if (victories > 0)
        {
            BodyText.text = string.Format(((ProtoFeedType)ProtoFeedType.COBattleResultsDefeated.Proto).FeedItemText, name);
        }
        else
        {
            BodyText.text = string.Format(((ProtoFeedType)ProtoFeedType.COBattleResultsDefeatedBy.Proto).FeedItemText, name);
        }
    }

    /// <summary>
    /// Rank from the payload int (0 when missing) fills "{0}".
    /// </summary>
    public void SetupRankUp(FeedMessage data)
    {
        int rank = data.GetIntFromPayload("lval", 0);
        BodyText.text = string.Format(((ProtoFeedType)ProtoFeedType.COReachedPlayerRank.Proto).FeedItemText, rank);
    }

    /// <summary>
    /// Same as SetupRankUp but with the leaderboard template.
    /// </summary>
    public void SetupLeaderboardRank(FeedMessage data)
    {
        int rank = data.GetIntFromPayload("lval", 0);
        BodyText.text = string.Format(((ProtoFeedType)ProtoFeedType.COReachedLeaderboardRank.Proto).FeedItemText, rank);
    }

    /// <summary>
    /// Same card-name resolution as the town center handler, formatted with the temple template,
    /// and the icon image is shown.
    /// </summary>
    public void SetupTempleUpgrade(FeedMessage data)
    {
        string name = data.GetStringFromPayload("sval", string.Empty);
        int level = data.GetIntFromPayload("lval", 0);
        ProtoCard card = RTSData.LoadedData.GetProtoObject<ProtoCard>(name, false);
        if (card != null)
        {
            ProtoCardUX cardUx = (ProtoCardUX)card.UxId.Proto;
            if (cardUx != null)
            {
                name = cardUx.FriendlyName;
            }
        }
        BodyText.text = string.Format(((ProtoFeedType)ProtoFeedType.COTempleUpgrade.Proto).FeedItemText, name, level);
        this.Image.gameObject.SetActive(true);
    }

    /// <summary>
    /// When the card's UX proto is found, its friendly name and icon are used and the image is
    /// shown; otherwise the raw payload string is the name and the image is untouched. Level 1
    /// gives the "unlocked" text with only the name. Any other level, e.g. 3, gives "reached level"
    /// with the name in "{0}" and 3 in "{1}".
    /// </summary>
    public void SetupUnitUpgrade(FeedMessage data)
    {
        string name = data.GetStringFromPayload("sval", string.Empty);
        int level = data.GetIntFromPayload("lval", 0);
        ProtoCard card = RTSData.LoadedData.GetProtoObject<ProtoCard>(name, false);
        if (card != null)
        {
            ProtoCardUX cardUx = (ProtoCardUX)card.UxId.Proto;
            if (cardUx != null)
            {
                name = cardUx.FriendlyName;
                Sprite sprite = null;
                sprite = UIManager.GetUISpriteByName(cardUx.Icon);
                Image.sprite = sprite;
                this.Image.gameObject.SetActive(true);
            }
        }

        if (level == 1)
        {
            BodyText.text = string.Format(((ProtoFeedType)ProtoFeedType.COUnitUnlocked.Proto).FeedItemText, name);
        }
        else
        {
            BodyText.text = string.Format(((ProtoFeedType)ProtoFeedType.COUnitReachedLevel.Proto).FeedItemText, name, level);
        }
    }

    /// <summary>
    /// Fixed replay text; clicking such an entry opens the replay dialog in ClickGameFeedElement.
    /// </summary>
    public void SetupReplayData(FeedMessage data)
    {
        BodyText.text = ((ProtoFeedType)ProtoFeedType.COBattleReplay.Proto).FeedItemText;
    }

    /// <summary>
    /// The payload string is shown verbatim as the body; a null result becomes an empty body.
    /// </summary>
    public void SetupFeedQuest(FeedMessage data)
    {
        if (data == null || BodyText == null)
        {
            return;
        }
        string localizedKey = data.GetStringFromPayload("sval", string.Empty);
        if (localizedKey == null)
        {
            localizedKey = string.Empty;
        }
        BodyText.text = localizedKey;
    }

    /// <summary>
    /// Template "{0}" gets the acceptor and "{1}" the friend. If player_socials is absent, both
    /// placeholders survive this format, and Setup's owner-name step may fill them afterwards.
    /// </summary>
    public void SetupAddOrGainFriend(FeedMessage data)
    {
        BodyText.text = (string)data.FeedType.FeedItemText;
        string name1;
        string name2;
        GetNamesFromPlayerSocials(data, "acceptor_bfid", "friend_bfid", out name1, out name2);
        BodyText.text = string.Format(BodyText.text, name1, name2);
    }

    /// <summary>
    /// Shows the connection-change template unformatted; any placeholders in it are left for
    /// Setup's owner-name step.
    /// </summary>
    public void SetupConnectionChange(FeedMessage data)
    {
        BodyText.text = (string)data.FeedType.FeedItemText;
    }

    /// <summary>
    /// Formats a rank change with arguments in this order: "{0}" the changed member, "{1}" old
    /// rank, "{2}" new rank, "{3}" the member who made the change.
    /// </summary>
    void SetupGuildMembershipChangeRank(FeedMessage data)
    {
        BodyText.text = (string)data.FeedType.FeedItemText;
        string name1;
        string name2;
        GetNamesFromPlayerSocials(data, "changer_bfid", "changed_bfid", out name1, out name2);
        // If either social name is missing, the names are taken from the payload's "user" (the
        // changed member) and "by_user" (the changer) dictionaries when they exist.
        if (name1 == "{0}" || name2 == "{1}")
        {
            object outval;
            if (data.Payload.TryGetValue("user", out outval))
            {
                Dictionary<string, object> userData = outval as Dictionary<string, object>;
                if (userData != null)
                {
                    if (userData.TryGetValue("name", out outval))
                    {
                        name2 = outval as string;
                    }
                }
            }
            if (data.Payload.TryGetValue("by_user", out outval))
            {
                Dictionary<string, object> byUserData = outval as Dictionary<string, object>;
                if (byUserData != null)
                {
                    if (byUserData.TryGetValue("name", out outval))
                    {
                        name1 = outval as string;
                    }
                }
            }
        }

        // Ranks may arrive as any boxed type, so each is converted to a string and parsed. A
        // missing key or failed parse gives 0.
        object oldrankout = 0;
        data.Payload.TryGetValue("old_rank", out oldrankout);
        object newrankout = 0;
        data.Payload.TryGetValue("new_rank", out newrankout);
        Array memberTypes = Enum.GetValues(typeof(Guild.MemberType));
        int oldRankInt = 0;
        int newRankInt = 0;
        int.TryParse(Convert.ToString(oldrankout), out oldRankInt);
        int.TryParse(Convert.ToString(newrankout), out newRankInt);
        // The parsed number is a position in the declared order of Guild.MemberType, not the
        // enum's numeric value. For example, old_rank 1 selects the second declared member type.
        object oldRank = memberTypes.GetValue(oldRankInt);
        object newRank = memberTypes.GetValue(newRankInt);
        BodyText.text = string.Format(BodyText.text, name2, UIHelpers.GuildMemberRankLocString((Guild.MemberType)oldRank), UIHelpers.GuildMemberRankLocString((Guild.MemberType)newRank), name1);
    }

    /// <summary>
    /// Fills "{0}" with the new member's social name; if none is found, SetupGuildMembership resets
    /// BodyText and resolves the name from other payload keys.
    /// </summary>
    public void SetupGuildMembershipNew(FeedMessage data)
    {
        BodyText.text = (string)data.FeedType.FeedItemText;
        string name1 = "{0}";
        string name2 = "{1}";
        GetNamesFromPlayerSocials(data, "new_bfid", null, out name1, out name2);
        if (name1 == "{0}")
        {
            SetupGuildMembership(data);
        }
        else
        {
            BodyText.text = string.Format(BodyText.text, name1);
        }
    }

    /// <summary>
    /// Same pattern as SetupGuildMembershipNew, keyed by the leaving member.
    /// </summary>
    public void SetupGuildMembershipLeave(FeedMessage data)
    {
        BodyText.text = (string)data.FeedType.FeedItemText;
        string name1 = "{0}";
        string name2 = "{1}";
        GetNamesFromPlayerSocials(data, "leaver_bfid", null, out name1, out name2);
        if (name1 == "{0}")
        {
            SetupGuildMembership(data);
        }
        else
        {
            BodyText.text = string.Format(BodyText.text, name1);
        }
    }

    /// <summary>
    /// Same pattern as SetupGuildMembershipNew, keyed by the kicked member.
    /// </summary>
    public void SetupGuildMembershipKick(FeedMessage data)
    {
        BodyText.text = (string)data.FeedType.FeedItemText;
        string name1 = "{0}";
        string name2 = "{1}";
        GetNamesFromPlayerSocials(data, "kicked_bfid", null, out name1, out name2);
        if (name1 == "{0}")
        {
            SetupGuildMembership(data);
        }
        else
        {
            BodyText.text = string.Format(BodyText.text, name1);
        }
    }

    /// <summary>
    /// Generic guild membership text with one name in "{0}". Sources are tried in this order:
    /// "user" dictionary "name", "user" dictionary "bfid" (cache, then async fetch), then top-level
    /// "bfid". If none yields a name, the template is shown unformatted.
    /// </summary>
    public void SetupGuildMembership(FeedMessage data)
    {
        BodyText.text = (string)data.FeedType.FeedItemText;

        long bfid = -1;
        object outval;
        if (data.Payload.TryGetValue("user", out outval))
        {
            Dictionary<string, object> userData = outval as Dictionary<string, object>;
            if (userData != null)
            {
                if (userData.TryGetValue("name", out outval))
                {
                    string name = outval as string;
                    BodyText.text = string.Format(BodyText.text, name);
                }
                else if (userData.TryGetValue("bfid", out outval))
                {
                    bfid = (long)outval;
                    UserInfo userInfo = PlayerInfoManagerUX.Instance.GetInfo(bfid);
                    if (userInfo != null)
                    {
                        BodyText.text = string.Format(BodyText.text, userInfo.Name);
                    }
                    else
                    {
                        PlayerInfoManagerUX.Instance.RequestNotification(bfid, delegate (UserInfo a)
                        {
                            if (BodyText == null)
                            {
                                return;
                            }
                            BodyText.text = string.Format(BodyText.text, a.Name);
                        });
                        PlayerInfoManagerUX.Instance.GetNeededPlayerInfo(new List<long> { bfid });
                    }
                }
            }
            else
            {
                PlayerInfoManagerUX.Instance.RequestNotification(bfid, delegate (UserInfo a)
                {
                    if (BodyText == null)
                    {
                        return;
                    }
                    BodyText.text = string.Format(BodyText.text, a.Name);
                });
                PlayerInfoManagerUX.Instance.GetNeededPlayerInfo(new List<long> { bfid });
            }
        }
        else if (data.Payload.TryGetValue("bfid", out outval))
        {
            bfid = (long)outval;
            UserInfo userInfo = PlayerInfoManagerUX.Instance.GetInfo(bfid);
            if (userInfo != null)
            {
                BodyText.text = string.Format(BodyText.text, userInfo.Name);
            }
            else
            {
                PlayerInfoManagerUX.Instance.RequestNotification(bfid, delegate (UserInfo a)
                {
                    if (BodyText == null)
                    {
                        return;
                    }
                    BodyText.text = string.Format(BodyText.text, a.Name);
                });
                PlayerInfoManagerUX.Instance.GetNeededPlayerInfo(new List<long> { bfid });
            }
        }
    }

    /// <summary>
    /// Uses the inviter in "{0}" and the invitee in "{1}" when both social names resolve; otherwise
    /// SetupGuildInvite rebuilds the text from other payload keys.
    /// </summary>
    public void SetupGuildInviteSent(FeedMessage data)
    {
        BodyText.text = (string)data.FeedType.FeedItemText;
        string name1 = "{0}";
        string name2 = "{1}";
        GetNamesFromPlayerSocials(data, "from_bfid", "to_bfid", out name1, out name2);
        if (name1 == "{0}" || name2 == "{1}")
        {
            SetupGuildInvite(data);
        }
        else
        {
            BodyText.text = string.Format(BodyText.text, name1, name2);
        }
    }

    /// <summary>
    /// The single social name from the "bfid" key fills "{0}"; otherwise it falls back to
    /// SetupGuildInvite.
    /// </summary>
    public void SetupGuildInviteAcceptedOrDeclined(FeedMessage data)
    {
        BodyText.text = (string)data.FeedType.FeedItemText;
        string name1 = "{0}";
        string name2 = "{1}";
        GetNamesFromPlayerSocials(data, "bfid", null, out name1, out name2);
        if (name1 == "{0}")
        {
            SetupGuildInvite(data);
        }
        else
        {
            BodyText.text = string.Format(BodyText.text, name1);
        }
    }

    /// <summary>
    /// Same name sources as SetupGuildMembership, plus a final "from"/"to" pair. Both ids are
    /// fetched in one request, and "{0}" and "{1}" are filled from the first and second returned
    /// entries.
    /// </summary>
    public void SetupGuildInvite(FeedMessage data)
    {
        BodyText.text = (string)data.FeedType.FeedItemText;
        long bfid = -1;
        object outval;
        if (data.Payload.TryGetValue("user", out outval))
        {
            Dictionary<string, object> userData = outval as Dictionary<string, object>;
            if (userData != null)
            {
                if (userData.TryGetValue("name", out outval))
                {
                    string name = outval as string;
                    BodyText.text = string.Format(BodyText.text, name);
                }
                else if (userData.TryGetValue("bfid", out outval))
                {
                    bfid = (long)outval;
                    UserInfo userInfo = PlayerInfoManagerUX.Instance.GetInfo(bfid);
                    if (userInfo != null)
                    {
                        BodyText.text = string.Format(BodyText.text, userInfo.Name);
                    }
                    else
                    {
                        PlayerInfoManagerUX.Instance.RequestNotification(bfid, delegate (UserInfo a)
                        {
                            if (BodyText == null)
                            {
                                return;
                            }
                            BodyText.text = string.Format(BodyText.text, a.Name);
                        });
                        PlayerInfoManagerUX.Instance.GetNeededPlayerInfo(new List<long> { bfid });
                    }
                }
            }
            else
            {
                PlayerInfoManagerUX.Instance.RequestNotification(bfid, delegate (UserInfo a)
                {
                    if (BodyText == null)
                    {
                        return;
                    }
                    BodyText.text = string.Format(BodyText.text, a.Name);
                });
                PlayerInfoManagerUX.Instance.GetNeededPlayerInfo(new List<long> { bfid });
            }
        }
        else if (data.Payload.TryGetValue("bfid", out outval))
        {
            bfid = (long)outval;
            UserInfo userInfo = PlayerInfoManagerUX.Instance.GetInfo(bfid);
            if (userInfo != null)
            {
                BodyText.text = string.Format(BodyText.text, userInfo.Name);
            }
            else
            {
                PlayerInfoManagerUX.Instance.RequestNotification(bfid, delegate (UserInfo a)
                {
                    if (BodyText == null)
                    {
                        return;
                    }
                    BodyText.text = string.Format(BodyText.text, a.Name);
                });
                PlayerInfoManagerUX.Instance.GetNeededPlayerInfo(new List<long> { bfid });
            }
        }
        else if (data.Payload.TryGetValue("from", out outval))
        {
            bfid = (long)outval;
            if (data.Payload.TryGetValue("to", out outval))
            {
                long bfid2 = (long)outval;
                PlayerInfoManagerUX.Instance.GetNeededPlayerInfo(new List<long> { bfid, bfid2 }, delegate (List<UserInfo> a)
                {
                    if (BodyText == null)
                    {
                        return;
                    }
                    BodyText.text = string.Format(BodyText.text, a[0].Name, a[1].Name);
                });
            }
        }
    }

    /// <summary>
    /// The attacker name comes straight from the payload. Only the unavenged type shows the icon
    /// text, which Setup hid earlier.
    /// </summary>
    void SetupAvengeRequest(FeedMessage data)
    {
        string name = data.GetStringFromPayload("attacker_name", string.Empty);
        if (data.FeedType.Id == ProtoFeedType.AR_UnAvenged)
        {
            BodyText.text = string.Format(((ProtoFeedType)ProtoFeedType.COMyTownAttackedAvenge.Proto).FeedItemText, name);
            if (IconText != null)
            {
                IconText.gameObject.SetActive(true);
            }
        }
        else
        {
            BodyText.text = string.Format(((ProtoFeedType)ProtoFeedType.COMyTownAttackedAvenged.Proto).FeedItemText, name);
        }
    }

    /// <summary>
    /// Click handler. Checks run in priority order: a quest-linked feed type, then attack records,
    /// then replay or unavenged avenge requests. Other entries do nothing.
    /// </summary>
    public void ClickGameFeedElement()
    {
        if (FeedMessageData.FeedType.ShowOnQuest.IsNotNull)
        {
            // The quest starts only while it is incomplete and the command validates. Then the
            // command is processed, the feed is told to refresh, and the town respawns. The cast
            // requires the active UX to be RTSBuildModeUX.
            if (!Anvil.BuilderSim.QuestManager.IsQuestCompleted(FeedMessageData.FeedType.ShowOnQuest))
            {
                List<string> validationErrors = new List<string>();
                InitiateGameFeedQuestCommand command = new InitiateGameFeedQuestCommand(FeedMessageData.FeedType);
                if (command.CanExecute(Anvil.BuilderSim, validationErrors))
                {
                    Anvil.UxManager.ProcessBuilderCommand(command);
                    Anvil.ActiveUX.RaiseEvent(RTSBaseModeUX.RTSUXEventType.MainFeedUpdated);
                    ((RTSBuildModeUX)Anvil.ActiveUX).SetTownRespawn();
                }
            }
        }
        else if (FeedMessageData.AttackRecords != null)
        {
            // Any non-null attack record list, whatever its length, opens the social dialog on its
            // log tab.
            SocialDialog.SetupState state = new SocialDialog.SetupState()
            {
                Tab = SocialDialog.Tab.Log,
            };
            UIManager.Instance.PushDialog<SocialDialog>(state);
        }
        else if (FeedMessageData.FeedType.Id == ProtoFeedType.ReplayData || FeedMessageData.FeedType.Id == ProtoFeedType.AR_UnAvenged)
        {
            // For an unavenged request, the player may not avenge their own town or attack
            // themselves; each case shows a check-only message box. The attacker id is unboxed
            // from the payload as long, so "attacker_id" must be present.
            if (FeedMessageData.FeedType.Id == ProtoFeedType.AR_UnAvenged
                && FeedMessageData.OwnerId == Anvil.BuilderSim.BFID)
            {
                UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly,
                    RTSData.LocString("cannot_avenge_self"),
                    RTSData.LocString("cannot_avenge_self_message"));
            }
            else if(FeedMessageData.FeedType.Id == ProtoFeedType.AR_UnAvenged &&
                (int)((long)FeedMessageData.Payload["attacker_id"])  == Anvil.BuilderSim.BFID)
            {
                UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly,
                    RTSData.LocString("cannot_attack_self"),
                    RTSData.LocString("cannot_attack_self_message"));
            }
            else
            {
                // IsAvenge tells the replay dialog whether this came from an unavenged request
                // rather than a plain replay entry.
                ViewReplayDialog.SetupState state = new ViewReplayDialog.SetupState()
                {
                    FeedMessage = FeedMessageData,
                    ViewReplayCallback = _viewReplayCallback,
                    IsAvenge = FeedMessageData.FeedType.Id == ProtoFeedType.AR_UnAvenged,
                };
                UIManager.Instance.PushDialog<ViewReplayDialog>(state);
            }
        }
    }

    public void PlayerInteractionMenu()
    {
        if (FeedMessageData.OwnerId != Anvil.Session.BFID && FeedMessageData.OwnerId != -1)
        {
        }
    }
}
