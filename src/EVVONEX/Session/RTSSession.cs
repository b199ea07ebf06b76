using System;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.Server;
using UnityEngine;

namespace EVVONEX.Session
{
    /// <summary>
    /// The player's connection to the game's server. Every call is a request queued through
    /// RequestManager to a route under the server's "game/" path; the response is checked and
    /// handed to the caller's callback. The server address is the "ServerURL" setting, else the
    /// EVVONEX_SERVER_URL environment variable, else this machine.
    /// </summary>
    public partial class RTSSession
    {
        const string ServerUrlKey = "ServerURL";
        const string ServerUrlVariable = "EVVONEX_SERVER_URL";
        const string DefaultServerUrl = "http://127.0.0.1:8080/";
        const string CachedBfidKey = "BFID";
        const string CachedTokenKey = "BFToken";

        /// <summary>True while the battle sandbox (a debug tool) runs.</summary>
        public static bool SandboxMode;

        /// <summary>True while the grid designer edits a layout.</summary>
        public static bool GridDesignerEditing;

        private string mServerUrl;
        private TimeSpan mServerTimeOffset = TimeSpan.Zero;

        public RTSSession()
        {
            string url = PlayerPrefs.GetString(ServerUrlKey, Environment.GetEnvironmentVariable(ServerUrlVariable) ?? DefaultServerUrl);
            mServerUrl = url.EndsWith("/") ? url : url + "/";
            BFID = -1;
            RequestManager.Initialize();
        }

        /// <summary>The player id kept from the last log in on this device, or -1.</summary>
        public static long GetCachedBFID()
        {
            long bfid;
            return long.TryParse(PlayerPrefs.GetString(CachedBfidKey, string.Empty), out bfid) ? bfid : -1;
        }

        /// <summary>Null until logged in.</summary>
        public string SessionID { get; private set; }

        public long BFID { get; private set; }

        /// <summary>The server's clock, from the offset measured at log in.</summary>
        public DateTime Now
        {
            get { return DateTime.UtcNow + mServerTimeOffset; }
        }

        /// <summary>Data from responses that carry "session_data" goes to the simulation.</summary>
        partial void ApplySessionData(Dictionary<string, object> sessionData);

        /// <summary>
        /// Queues a POST to game/route with the session and the given name/value pairs; a value
        /// that is a list of strings adds the field once per entry.
        /// </summary>
        private void Post(string route, string methodName, Action<Response> callback, params object[] fields)
        {
            Request req = new Request(mServerUrl + "game/" + route);
            req.AddField("session", SessionID);
            for (int i = 0; i + 1 < fields.Length; i += 2)
            {
                string key = (string)fields[i];
                IEnumerable<string> values = fields[i + 1] as IEnumerable<string>;
                if (values != null)
                {
                    req.AddFields(key, values);
                }
                else if (fields[i + 1] != null)
                {
                    req.AddField(key, Convert.ToString(fields[i + 1], System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            RequestManager.QueueRequest(req, res =>
            {
                if (res.VerifyNoError(methodName, (Error err) => Debug.Log(err.ToString())))
                {
                    Dictionary<string, object> sessionData = null;
                    if (res.JSONObject != null && res.JSONObject.ContainsKey("session_data") && res.TryGetObject(methodName, null, ref sessionData, "session_data", "session data"))
                    {
                        ApplySessionData(sessionData);
                    }
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        #region Log in

        /// <summary>
        /// Logs in as the player cached on this device, or as a new player the server makes. On
        /// success the session, id and server clock are set and the id is cached; the callback
        /// gets the response, whose "town" is the town last saved (null for a new player).
        /// </summary>
        public void LogIn(Action<Response> callback)
        {
            SessionID = null;
            Post("login", "LogIn", res =>
            {
                string session = null;
                if (res.VerifyNoError("LogIn") && res.TryGetObject("LogIn", null, ref session, "session", "session id"))
                {
                    long bfid = -1;
                    long now = 0;
                    string token = null;
                    res.TryGetValue("LogIn", null, ref bfid, "bfid", "player id");
                    res.TryGetObject("LogIn", null, ref token, "token", "log in token");
                    if (res.TryGetValueOpt(ref now, "now"))
                    {
                        mServerTimeOffset = DateTimeOffset.FromUnixTimeMilliseconds(now).UtcDateTime - DateTime.UtcNow;
                    }
                    SessionID = session;
                    BFID = bfid;
                    PlayerPrefs.SetString(CachedBfidKey, bfid.ToString());
                    PlayerPrefs.SetString(CachedTokenKey, token);
                }
                callback(res);
            }, "bfid", GetCachedBFID(), "token", PlayerPrefs.GetString(CachedTokenKey, string.Empty));
        }

        /// <summary>Stores the town as the client saved it (base-64) and the player's score.</summary>
        public void SaveTown(string town, long score, Action<Response> callback)
        {
            Post("town/save", "SaveTown", callback, "town", town, "score", score);
        }

        #endregion

        #region Users

        public void GetUserInfoByBFID(long bfid, Action<Response> callback)
        {
            Post("user", "GetUserInfoByBFID", callback, "bfid", bfid);
        }

        public void GetUserInfoByBFIDs(List<long> bfids, Action<Response> callback)
        {
            Post("user", "GetUserInfoByBFIDs", callback, "bfid", bfids.Select(b => b.ToString()).ToList());
        }

        public void GetUserInfoByUserName(string name, Action<Response> callback)
        {
            Post("user/find", "GetUserInfoByUserName", callback, "name", name);
        }

        public void GetTownUserInfoByBFID(long bfid, Action<Response> callback)
        {
            Post("user/town", "GetTownUserInfoByBFID", callback, "bfid", bfid);
        }

        /// <summary>
        /// Renames the player as the town's ChangeNameCommand, sent as the screens send commands:
        /// the server takes the name, then the town runs the command, so both hold it. onFailure
        /// gets the server's reason ("Taken", "Unacceptable"), "Taken" for a name the town keeps
        /// for another player, else the town's messages (e.g. its cost); a refused command is not
        /// sent.
        /// </summary>
        public void SetPlayerName(string name, Action onSuccess, Action<string> onFailure)
        {
            ChangeNameCommand command = new ChangeNameCommand(name);
            BuilderUserCommand.EvalResult eval = command.EvaluateExecute(Sim);
            if (!eval.Passed)
            {
                if (onFailure != null)
                {
                    onFailure(eval.RequirementsPassed ? eval.GetJoinedErrorMessages() : "Taken");
                }
                return;
            }

            EVVONEX.Anvil.Anvil.UxManager.ProcessBuilderCommand(command, results =>
            {
                if (results.SimProcessed)
                {
                    if (onSuccess != null)
                    {
                        onSuccess();
                    }
                }
                else if (onFailure != null)
                {
                    onFailure(results.ErrorCode ?? results.GetJoinedErrorMessages());
                }
            });
        }

        #endregion

        #region Guilds

        public void GuildSearch(string player, string guild, string language, int count, Action<Response> callback)
        {
            Post("guild/search", "GuildSearch", callback, "player", player, "guild", guild, "lang", language, "count", count);
        }

        public void LoadGuild(long gid, Action<Response> callback)
        {
            Post("guild", "LoadGuild", callback, "gid", gid);
        }

        public void LoadPlayerGuild(Action<Response> callback)
        {
            Post("guild/mine", "LoadPlayerGuild", callback);
        }

        public void GetGuildInfo(long gid, Action<Response> callback)
        {
            Post("guild/info", "GetGuildInfo", callback, "gid", gid);
        }

        /// <summary>
        /// Brings the player's guild id and rank into the sim's session data "guild_membership".
        /// Commands sent before are in the queue ahead of this call, so with forcePush the server
        /// answers after it has them; onError gets a failure as well as the callback.
        /// </summary>
        public void FetchGuildMembership(Action<Response> callback, Action<Error> onError, bool forcePush)
        {
            Post("guild/membership", "FetchGuildMembership", res =>
            {
                res.VerifyNoError("FetchGuildMembership", onError);
                callback(res);
            });
        }

        public void JoinGuild(long gid, Action<Response> callback)
        {
            Post("guild/join", "JoinGuild", callback, "gid", gid);
        }

        public void LeaveGuild(Action<Response> callback)
        {
            Post("guild/leave", "LeaveGuild", callback);
        }

        /// <summary>The name is the invitee's, shown in the guild's invite list.</summary>
        public void InviteToGuild(string bfid, string name, Action<Response> callback)
        {
            Post("guild/invite", "InviteToGuild", callback, "bfid", bfid, "name", name);
        }

        public void UninviteToGuild(long bfid, Action<Response> callback)
        {
            Post("guild/uninvite", "UninviteToGuild", callback, "bfid", bfid);
        }

        /// <summary>msgid is the invite mail's id.</summary>
        public void AcceptGuildInvite(string msgid, Action<Response> callback)
        {
            Post("guild/accept", "AcceptGuildInvite", callback, "msgid", msgid);
        }

        public void DeclineGuildInvite(string msgid, Action<Response> callback)
        {
            Post("guild/decline", "DeclineGuildInvite", callback, "msgid", msgid);
        }

        /// <summary>The response's Data is true when the player has an invite to the guild.</summary>
        public void CheckInviteStatus(long gid, Action<Response> callback)
        {
            Post("guild/invited", "CheckInviteStatus", callback, "gid", gid);
        }

        public void KickFromGuild(long bfid, Action<Response> callback)
        {
            Post("guild/kick", "KickFromGuild", callback, "bfid", bfid);
        }

        /// <summary>Ranks as Guild.MemberType: 0 leader, 1 officer, 2 member.</summary>
        public void SetGuildRank(long bfid, int rank, Action<Response> callback)
        {
            Post("guild/rank", "SetGuildRank", callback, "bfid", bfid, "rank", rank);
        }

        /// <summary>Empty strings and a null open leave those options as they are.</summary>
        public void SetGuildOptions(string name, string motto, string motd, bool? open, string language, string countryCode, Action<Response> callback)
        {
            Post("guild/options", "SetGuildOptions", callback, "name", name, "motto", motto, "motd", motd, "open", open.HasValue ? (open.Value ? "1" : "0") : null, "lang", language, "cc", countryCode);
        }

        #endregion

        #region Mail and gifts

        public void GetMail(Action<Response> callback)
        {
            Post("mail", "GetMail", callback);
        }

        public void GetFriendMail(Action<Response> callback)
        {
            Post("mail/friends", "GetFriendMail", callback);
        }

        public void GetGiftMail(Action<Response> callback)
        {
            Post("mail/gifts", "GetGiftMail", callback);
        }

        /// <summary>
        /// Claims the gifts with these mail ids: the server takes them out of the inbox and
        /// returns them as session data "msgs_gifts", keyed by id.
        /// </summary>
        public void FetchGiftMail(Action<Response> callback, List<string> ids)
        {
            Post("gift/fetch", "FetchGiftMail", callback, "id", ids);
        }

        public void SendMail(long bfid, string subject, string message, Action<Response> callback)
        {
            Post("mail/send", "SendMail", callback, "to", bfid, "sub", subject, "msg", message);
        }

        public void MarkMailRead(string[] ids)
        {
            Post("mail/read", "MarkMailRead", null, "id", ids);
        }

        public void MarkMailDelete(string id)
        {
            Post("mail/delete", "MarkMailDelete", null, "id", id);
        }

        public void MarkFriendMailDelete(string id)
        {
            Post("mail/delete", "MarkFriendMailDelete", null, "id", id);
        }

        public void MarkGiftMailRead(string[] ids, Action<Response> callback)
        {
            Post("gift/read", "MarkGiftMailRead", callback, "id", ids);
        }

        /// <summary>The response holds the unread counts "mail", "friends" and "gifts".</summary>
        public void CheckMailUnread(Action<Response> callback)
        {
            Post("mail/unread", "CheckMailUnread", callback);
        }

        public void AcceptFriendInvite(string mailId, Action<Response> callback)
        {
            Post("friend/accept", "AcceptFriendInvite", callback, "id", mailId);
        }

        #endregion

        #region Feeds and leaderboards

        /// <summary>Each feed answers with its entries and a key to send back on the next poll.</summary>
        public void GetMainFeedItems(string key, Action<Response> callback)
        {
            Post("feed", "GetMainFeedItems", callback, "key", key);
        }

        public void GetGuildFeed(string key, Action<Response> callback)
        {
            Post("feed/guild", "GetGuildFeed", callback, "key", key);
        }

        public void GetConnectionsFeed(string key, Action<Response> callback)
        {
            Post("feed/connections", "GetConnectionsFeed", callback, "key", key);
        }

        /// <summary>A player's own entries, or a guild's when isGuild (id then a guild id).</summary>
        public void GetTimeline(long id, bool isGuild, Action<Response> callback)
        {
            Post("timeline", "GetTimeline", callback, "bfid", id, "guild", isGuild ? "1" : "0");
        }

        /// <summary>onSuccess gets the list of entries; social keeps to the player's friends.</summary>
        public void GetLeaderboard(bool social, Action<object> onSuccess, Action<Error> onError)
        {
            Post("leaderboard", "GetLeaderboard", res =>
            {
                if (res.VerifyNoError("GetLeaderboard", onError))
                {
                    onSuccess(res.Data);
                }
            }, "social", social ? "1" : "0");
        }

        /// <summary>True while a FetchPVPPeriodResults call is waiting for its answer.</summary>
        public bool FetchingPVPPeriodResults { get; private set; }

        public void FetchPVPPeriodResults(Action<Response> callback, int period)
        {
            FetchingPVPPeriodResults = true;
            Post("pvp/results", "FetchPVPPeriodResults", res =>
            {
                FetchingPVPPeriodResults = false;
                callback(res);
            }, "period", period);
        }

        #endregion

        #region Chat

        /// <summary>Lines of a channel in a language newer than since (ms since 1970), oldest first.</summary>
        public void GetChat(int channel, string language, long since, Action<Response> callback)
        {
            Post("chat", "GetChat", callback, "channel", channel, "lang", language, "since", since);
        }

        public void SendChat(int channel, string userName, string text, string language, Action<Response> callback)
        {
            Post("chat/send", "SendChat", callback, "channel", channel, "user", userName, "msg", text, "lang", language);
        }

        #endregion

        public void SendFeedback(string text, Action<Response> callback)
        {
            Post("feedback", "SendFeedback", callback, "text", text);
        }
    }
}
