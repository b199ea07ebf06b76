// Stands in for the game's server: its state (players, towns, guilds, mail, gifts, feeds, replays, chat) in memory and the routes over it. No game rules; a command batch is read with the game's own command classes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EVVONEX.PELMEVEL;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace GameServer
{
    /// <summary>
    /// Every route takes form fields and returns the JSON value to send: a list or object, or
    /// { "error": name } for a refusal. Routes other than login need a "session" field.
    /// </summary>
    public sealed class World
    {
        sealed class Player
        {
            public long Bfid;
            public string Token;
            public string Session;
            public string Name;
            public string Town;
            public long Score;
            public long Gid;
            /// <summary>The PvP opponent sent last.</summary>
            public long LastOpponent;
            /// <summary>Friends by id, with when the friendship began (seconds).</summary>
            public Dictionary<long, long> Friends = new Dictionary<long, long>();
            public List<Dictionary<string, object>> Mail = new List<Dictionary<string, object>>();
        }

        sealed class Guild
        {
            public long Gid;
            public string Name = "";
            public string Motto = "";
            public string Motd = "";
            public string Lang = "english";
            public string Cc = "";
            public bool Open = true;
            public long Created;
            public long Updated;
            public long Master;
            public Dictionary<long, long> Ranks = new Dictionary<long, long>();
            public Dictionary<long, long> Joined = new Dictionary<long, long>();
            /// <summary>Pending invites: the invited player's id to the inviter's.</summary>
            public Dictionary<long, long> Invites = new Dictionary<long, long>();
        }

        const int MaxGuildSize = 50;

        readonly Dictionary<long, Player> mPlayers = new Dictionary<long, Player>();
        readonly Dictionary<string, Player> mSessions = new Dictionary<string, Player>();
        readonly Dictionary<long, Guild> mGuilds = new Dictionary<long, Guild>();
        readonly Dictionary<string, string> mReplays = new Dictionary<string, string>();
        readonly Dictionary<string, List<Dictionary<string, object>>> mFeeds = new Dictionary<string, List<Dictionary<string, object>>>();
        readonly Dictionary<string, List<Dictionary<string, object>>> mChat = new Dictionary<string, List<Dictionary<string, object>>>();
        readonly List<string> mFeedback = new List<string>();
        long mNextBfid = 1001;
        long mNextGid = 1;
        long mNextId = 1;

        static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        static Dictionary<string, object> Fail(string error)
        {
            return new Dictionary<string, object> { { "error", error } };
        }

        static string Field(Dictionary<string, List<string>> form, string key, string fallback = "")
        {
            List<string> values;
            return form.TryGetValue(key, out values) && values.Count > 0 ? values[0] : fallback;
        }

        static long LongField(Dictionary<string, List<string>> form, string key, long fallback = 0)
        {
            long value;
            return long.TryParse(Field(form, key), out value) ? value : fallback;
        }

        static List<string> Fields(Dictionary<string, List<string>> form, string key)
        {
            List<string> values;
            return form.TryGetValue(key, out values) ? values : new List<string>();
        }

        /// <summary>The answer for a path such as "/game/mail", or null for an unknown route.</summary>
        public object Handle(string path, Dictionary<string, List<string>> form)
        {
            if (!path.StartsWith("/game/"))
            {
                return null;
            }
            if (path == "/game/login")
            {
                return Login(form);
            }
            Player me;
            if (!mSessions.TryGetValue(Field(form, "session"), out me))
            {
                return Fail("InvalidSession");
            }
            switch (path)
            {
                case "/game/town/save": me.Town = Field(form, "town", null); me.Score = LongField(form, "score", me.Score); return new Dictionary<string, object>();
                case "/game/commands": return Commands(me, form);
                case "/game/user": return Fields(form, "bfid").Select(s => { long b; return long.TryParse(s, out b) && mPlayers.ContainsKey(b) ? (object)UserInfo(mPlayers[b]) : null; }).Where(u => u != null).ToList();
                case "/game/user/find": return mPlayers.Values.Where(p => string.Equals(p.Name, Field(form, "name"), StringComparison.OrdinalIgnoreCase)).Select(p => (object)UserInfo(p)).ToList();
                case "/game/user/town": return TownInfo(form);
                case "/game/guild/search": return SearchGuilds(form);
                case "/game/guild": return LoadGuild(LongField(form, "gid"));
                case "/game/guild/mine": return me.Gid == 0 ? Fail("NoGuild") : LoadGuild(me.Gid);
                case "/game/guild/info": return mGuilds.ContainsKey(LongField(form, "gid")) ? GuildSummary(mGuilds[LongField(form, "gid")]) : Fail("NoGuild");
                case "/game/guild/membership": return WithSessionData(me, new Dictionary<string, object>());
                case "/game/guild/join": return WithSessionData(me, JoinGuild(me, LongField(form, "gid")));
                case "/game/guild/leave": return WithSessionData(me, LeaveGuild(me));
                case "/game/guild/invite": return Invite(me, LongField(form, "bfid"));
                case "/game/guild/uninvite": return Officer(me, g => { g.Invites.Remove(LongField(form, "bfid")); return true; });
                case "/game/guild/accept": return WithSessionData(me, AcceptInvite(me, Field(form, "msgid")));
                case "/game/guild/decline": return DeclineInvite(me, Field(form, "msgid"));
                case "/game/guild/invited": return mGuilds.ContainsKey(LongField(form, "gid")) && mGuilds[LongField(form, "gid")].Invites.ContainsKey(me.Bfid);
                case "/game/guild/kick": return Kick(me, LongField(form, "bfid"));
                case "/game/guild/rank": return Officer(me, g => SetRank(g, me, LongField(form, "bfid"), LongField(form, "rank")));
                case "/game/guild/options": return Officer(me, g => SetOptions(g, form));
                case "/game/mail": return MailOf(me, "mail");
                case "/game/mail/friends": return MailOf(me, "friends");
                case "/game/mail/gifts": return MailOf(me, "gifts");
                case "/game/mail/send": return SendMail(me, LongField(form, "to"), "user", new Dictionary<string, object> { { "sub", Field(form, "sub") }, { "msg", Field(form, "msg") } });
                case "/game/mail/read": return MarkRead(me, Fields(form, "id"));
                case "/game/mail/delete": me.Mail.RemoveAll(m => Fields(form, "id").Contains((string)m["msgid"])); return new Dictionary<string, object>();
                case "/game/mail/unread": return new Dictionary<string, object> { { "mail", (long)MailOf(me, "mail").Count(m => !(bool)((Dictionary<string, object>)m)["read"]) }, { "friends", (long)MailOf(me, "friends").Count(m => !(bool)((Dictionary<string, object>)m)["read"]) }, { "gifts", (long)MailOf(me, "gifts").Count(m => !(bool)((Dictionary<string, object>)m)["read"]) } };
                case "/game/gift/fetch": return FetchGifts(me, Fields(form, "id"));
                case "/game/gift/read": return MarkRead(me, Fields(form, "id"));
                case "/game/friend/invite": return SendMail(me, LongField(form, "to"), "friend_invite", new Dictionary<string, object>());
                case "/game/friend/accept": return WithSessionData(me, AcceptFriend(me, Field(form, "id")));
                case "/game/friend/remove": return WithSessionData(me, RemoveFriend(me, LongField(form, "bfid")));
                case "/game/feed": return Feed("main", form);
                case "/game/feed/guild": return Feed("guild:" + me.Gid, form);
                case "/game/feed/connections": return Feed("connections:" + me.Bfid, form);
                case "/game/timeline": return FeedList(Field(form, "guild") == "1" ? "guild:" + LongField(form, "bfid") : "timeline:" + LongField(form, "bfid"));
                case "/game/leaderboard": return Leaderboard(me, Field(form, "social") == "1");
                case "/game/pvp/results": return new Dictionary<string, object> { { "period", LongField(form, "period") }, { "rank", (long)Leaderboard(me, false).FindIndex(e => (string)((Dictionary<string, object>)e)["id"] == me.Bfid.ToString()) + 1 }, { "score", me.Score } };
                case "/game/replay/put": mReplays[Field(form, "key")] = Field(form, "replay"); return new Dictionary<string, object>();
                case "/game/replay": return mReplays.ContainsKey(Field(form, "key")) ? new Dictionary<string, object> { { "key", Field(form, "key") }, { "replay", mReplays[Field(form, "key")] } } : Fail("NoReplay");
                case "/game/replay/status": return Fields(form, "key").ToDictionary(k => k, k => (object)mReplays.ContainsKey(k));
                case "/game/chat/send": Chat(form).Add(new Dictionary<string, object> { { "bfid", me.Bfid }, { "user", Field(form, "user", me.Name) }, { "msg", Field(form, "msg") }, { "channel", LongField(form, "channel") }, { "ts", Math.Max(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), Chat(form).Select(c => (long)c["ts"] + 1).DefaultIfEmpty(0).Max()) } }); return new Dictionary<string, object>();
                case "/game/chat": return Chat(form).Where(c => (long)c["ts"] > LongField(form, "since")).Cast<object>().ToList();
                case "/game/feedback": mFeedback.Add(Field(form, "text")); return new Dictionary<string, object>();
            }
            return null;
        }

        object Login(Dictionary<string, List<string>> form)
        {
            Player me;
            if (!mPlayers.TryGetValue(LongField(form, "bfid", -1), out me) || me.Token != Field(form, "token"))
            {
                me = new Player { Bfid = mNextBfid++, Token = Guid.NewGuid().ToString("N") };
                me.Name = "Player" + me.Bfid;
                mPlayers[me.Bfid] = me;
                // From no player (id 0): the game shows it as a system mail, its text from the data file.
                SendMail(new Player { Name = "" }, me.Bfid, "welcome", new Dictionary<string, object>());
            }
            if (me.Session != null)
            {
                mSessions.Remove(me.Session);
            }
            me.Session = Guid.NewGuid().ToString("N");
            mSessions[me.Session] = me;
            return new Dictionary<string, object>
            {
                { "session", me.Session }, { "bfid", me.Bfid }, { "token", me.Token }, { "name", me.Name },
                { "now", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }, { "town", me.Town }, { "session_data", SessionData(me) }
            };
        }

        Dictionary<string, object> UserInfo(Player p)
        {
            Dictionary<string, object> info = new Dictionary<string, object> { { "bfid", p.Bfid }, { "name", p.Name }, { "level", Level(p) }, { "trophies", p.Score }, { "patron", Patron(p) } };
            if (p.Gid != 0)
            {
                info["guild"] = new Dictionary<string, object> { { "gid", p.Gid }, { "name", mGuilds[p.Gid].Name } };
            }
            return info;
        }

        /// <summary>The player's info with "data", the town as its owner last saved it (as an opponent's snapshot), in a one-entry list.</summary>
        object TownInfo(Dictionary<string, List<string>> form)
        {
            Player p;
            if (!mPlayers.TryGetValue(LongField(form, "bfid"), out p))
            {
                return Fail("NoUser");
            }
            Dictionary<string, object> info = UserInfo(p);
            info["data"] = Snapshot(p);
            return new List<object> { info };
        }

        /// <summary>
        /// A player's saved town in the form other players get it (OpponentBuilderData, base 64,
        /// as the game's visit and PvP read it), made with the game's own classes; null for none.
        /// </summary>
        static string Snapshot(Player p)
        {
            RTSBuilderSim town = TownOf(p);
            return town == null ? null : OpponentBuilderData.CreateFromSim(town).SerializeToBase64();
        }

        /// <summary>The player's level as the game reads it from their saved town (its rank); 1 before a town is saved.</summary>
        static long Level(Player p)
        {
            RTSBuilderSim town = TownOf(p);
            return town == null ? 1 : town.GetPlayerLevel();
        }

        /// <summary>The name of the god of the player's saved town, as the game reads it; empty before a town is saved.</summary>
        static string Patron(Player p)
        {
            RTSBuilderSim town = TownOf(p);
            return town == null ? "" : town.GetCurrentGodName();
        }

        /// <summary>A player's saved town read with the game's own classes; null for none.</summary>
        static RTSBuilderSim TownOf(Player p)
        {
            if (p.Town == null)
            {
                return null;
            }
            if (RTSData.LoadedData == null)
            {
                // The town names protos by their ids in the game's data file.
                RTSData.Load();
            }
            return (RTSBuilderSim)SimSerializationTypeRegistry.Instance.Base64DecodeAndDeserialize(p.Town, (registry, reader) => registry.Read<RTSSimulation>(reader));
        }

        object SetName(Player me, string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return Fail("Unacceptable");
            }
            if (mPlayers.Values.Any(p => p != me && string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)))
            {
                return Fail("Taken");
            }
            me.Name = name;
            return new Dictionary<string, object> { { "name", name } };
        }

        /// <summary>
        /// Runs the server's side of the batch's commands (a guild created, a feed entry shared,
        /// a gift claimed: it leaves the inbox) into the answer; a refusal answers for the whole batch.
        /// </summary>
        object RunCommands(Player me, string batch, object answer)
        {
            if (batch.Length == 0)
            {
                return answer;
            }
            if (RTSData.LoadedData == null)
            {
                // The commands name protos by their ids in the game's data file.
                RTSData.Load();
            }
            foreach (KeyValuePair<BuilderUserCommand, ICommandValidationData> pair in CommandBatch.Deserialize(batch))
            {
                if (pair.Key is CreateGuildCommand)
                {
                    object guild = CreateGuild(me, FieldOf<string>(pair.Key, "_guildName"));
                    if (guild is Dictionary<string, object> && ((Dictionary<string, object>)guild).ContainsKey("error"))
                    {
                        return guild;
                    }
                    ((Dictionary<string, object>)answer)["guild"] = guild;
                }
                else if (pair.Key is ShareGameFeedCommand)
                {
                    Share(me, FieldOf<ProtoId>(pair.Key, "mFeedTypeId").Proto as ProtoFeedType, FieldOf<string>(pair.Key, "mMessage"), FieldOf<Dictionary<string, string>>(pair.Key, "mArgs"));
                }
                else if (pair.Key is ClaimPlayerGiftCommand)
                {
                    me.Mail.RemoveAll(m => (string)m["type"] == "gift" && (string)m["msgid"] == ((ClaimPlayerGiftCommand)pair.Key).msgId);
                }
            }
            return answer;
        }

        /// <summary>A command's field as the game's server reads it (the stand-in has no accessor for it).</summary>
        static T FieldOf<T>(object command, string name)
        {
            return (T)command.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(command);
        }

        object CreateGuild(Player me, string name)
        {
            if (me.Gid != 0)
            {
                return Fail("InGuild");
            }
            if (string.IsNullOrWhiteSpace(name) || mGuilds.Values.Any(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase)))
            {
                return Fail("Taken");
            }
            Guild created = new Guild { Gid = mNextGid++, Name = name, Created = Now(), Updated = Now(), Master = me.Bfid };
            mGuilds[created.Gid] = created;
            AddMember(created, me, 0);
            return LoadGuild(created.Gid);
        }

        void AddMember(Guild g, Player p, long rank)
        {
            p.Gid = g.Gid;
            g.Ranks[p.Bfid] = rank;
            g.Joined[p.Bfid] = Now();
            g.Invites.Remove(p.Bfid);
            g.Updated = Now();
            FeedList("guild:" + g.Gid).Add(FeedEntry(p, "GuildMembershipNew", "guild_membership", "new", new Dictionary<string, object>()));
        }

        Dictionary<string, object> GuildSummary(Guild g)
        {
            return new Dictionary<string, object> { { "gid", g.Gid }, { "name", g.Name }, { "motto", g.Motto }, { "lang", g.Lang }, { "cc", g.Cc }, { "open", g.Open }, { "size", (long)g.Ranks.Count }, { "active", g.Updated } };
        }

        object LoadGuild(long gid)
        {
            Guild g;
            if (!mGuilds.TryGetValue(gid, out g))
            {
                return Fail("NoGuild");
            }
            Dictionary<string, object> data = GuildSummary(g);
            data["motd"] = g.Motd;
            data["chan"] = 1000 + g.Gid;
            data["created"] = g.Created;
            data["updated"] = g.Updated;
            data["master"] = g.Master;
            data["members"] = g.Ranks.ToDictionary(m => m.Key.ToString(), m => (object)new Dictionary<string, object> { { "rank", m.Value }, { "join", g.Joined[m.Key] } });
            data["invites"] = g.Invites.ToDictionary(i => i.Key.ToString(), i => (object)new Dictionary<string, object> { { "fromBfid", i.Value }, { "fromName", mPlayers[i.Value].Name } });
            data["social"] = g.Ranks.Keys.Concat(g.Invites.Keys).Distinct().ToDictionary(b => b.ToString(), b => (object)UserInfo(mPlayers[b]));
            return data;
        }

        object SearchGuilds(Dictionary<string, List<string>> form)
        {
            string name = Field(form, "guild");
            string player = Field(form, "player");
            IEnumerable<Guild> found = mGuilds.Values.Where(g => name.Length == 0 || g.Name.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0);
            if (player.Length > 0)
            {
                found = found.Where(g => g.Ranks.Keys.Any(b => mPlayers[b].Name.IndexOf(player, StringComparison.OrdinalIgnoreCase) >= 0));
            }
            return found.Take((int)LongField(form, "count", 20)).Select(g => (object)GuildSummary(g)).ToList();
        }

        /// <summary>
        /// The player's social session data: "guild_membership" (the guild, -1: none, and rank,
        /// keyed by player id) and "social" (the friends, with "added_ts", and the guild mates,
        /// each keyed by id).
        /// </summary>
        Dictionary<string, object> SessionData(Player me)
        {
            Dictionary<string, object> membership = new Dictionary<string, object> { { "gid", me.Gid == 0 ? -1L : me.Gid }, { "rank", me.Gid == 0 ? -1L : mGuilds[me.Gid].Ranks[me.Bfid] } };
            Dictionary<string, object> friends = me.Friends.Where(f => mPlayers.ContainsKey(f.Key)).ToDictionary(f => f.Key.ToString(), f =>
            {
                Dictionary<string, object> info = UserInfo(mPlayers[f.Key]);
                info["added_ts"] = f.Value;
                return (object)info;
            });
            Dictionary<string, object> mates = me.Gid == 0 ? new Dictionary<string, object>() : mGuilds[me.Gid].Ranks.Keys.Where(b => b != me.Bfid).ToDictionary(b => b.ToString(), b => (object)UserInfo(mPlayers[b]));
            return new Dictionary<string, object>
            {
                { "guild_membership", new Dictionary<string, object> { { me.Bfid.ToString(), membership } } },
                { "social", new Dictionary<string, object> { { "friends", friends }, { "guild", mates } } }
            };
        }

        /// <summary>An answer with the player's social session data added to it (a refusal as it is).</summary>
        object WithSessionData(Player me, object answer)
        {
            Dictionary<string, object> data = answer as Dictionary<string, object>;
            if (data == null || data.ContainsKey("error"))
            {
                return answer;
            }
            object held;
            Dictionary<string, object> sessionData = data.TryGetValue("session_data", out held) ? (Dictionary<string, object>)held : new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> pair in SessionData(me))
            {
                sessionData[pair.Key] = pair.Value;
            }
            data["session_data"] = sessionData;
            return data;
        }

        object JoinGuild(Player me, long gid)
        {
            Guild g;
            if (!mGuilds.TryGetValue(gid, out g))
            {
                return Fail("NoGuild");
            }
            if (me.Gid != 0)
            {
                return Fail("InGuild");
            }
            if (g.Ranks.Count >= MaxGuildSize)
            {
                return Fail("full");
            }
            if (!g.Open && !g.Invites.ContainsKey(me.Bfid))
            {
                return Fail("uninvited");
            }
            AddMember(g, me, 2);
            return LoadGuild(gid);
        }

        object LeaveGuild(Player me)
        {
            Guild g;
            if (!mGuilds.TryGetValue(me.Gid, out g))
            {
                return Fail("NoGuild");
            }
            g.Ranks.Remove(me.Bfid);
            g.Joined.Remove(me.Bfid);
            me.Gid = 0;
            FeedList("guild:" + g.Gid).Add(FeedEntry(me, "GuildMembershipLeave", "guild_membership", "leave", new Dictionary<string, object>()));
            if (g.Ranks.Count == 0)
            {
                mGuilds.Remove(g.Gid);
            }
            else if (g.Master == me.Bfid)
            {
                // The longest-standing member takes the lead.
                g.Master = g.Joined.OrderBy(j => j.Value).First().Key;
                g.Ranks[g.Master] = 0;
            }
            return new Dictionary<string, object>();
        }

        /// <summary>Runs a change only for the leader or an officer (ranks 0 and 1) of a guild.</summary>
        object Officer(Player me, Func<Guild, object> change)
        {
            Guild g;
            if (!mGuilds.TryGetValue(me.Gid, out g))
            {
                return Fail("NoGuild");
            }
            if (g.Ranks[me.Bfid] > 1)
            {
                return Fail("NotAllowed");
            }
            object result = change(g);
            g.Updated = Now();
            return result is Dictionary<string, object> ? result : LoadGuild(g.Gid);
        }

        object Invite(Player me, long bfid)
        {
            Player to;
            if (!mPlayers.TryGetValue(bfid, out to))
            {
                return Fail("NoUser");
            }
            if (to.Gid != 0)
            {
                return Fail("InGuild");
            }
            return Officer(me, g =>
            {
                g.Invites[bfid] = me.Bfid;
                SendMail(me, bfid, "guild_invite", new Dictionary<string, object> { { "gid", g.Gid }, { "guild_name", g.Name } });
                return true;
            });
        }

        object AcceptInvite(Player me, string msgid)
        {
            Dictionary<string, object> mail = me.Mail.FirstOrDefault(m => (string)m["msgid"] == msgid && (string)m["type"] == "guild_invite");
            if (mail == null)
            {
                return Fail("uninvited");
            }
            me.Mail.Remove(mail);
            return JoinGuild(me, (long)((Dictionary<string, object>)mail["payload"])["gid"]);
        }

        /// <summary>Drops the invite mail and the guild's invite with it.</summary>
        object DeclineInvite(Player me, string msgid)
        {
            foreach (Dictionary<string, object> mail in me.Mail.Where(m => (string)m["msgid"] == msgid && (string)m["type"] == "guild_invite"))
            {
                Guild g;
                if (mGuilds.TryGetValue((long)((Dictionary<string, object>)mail["payload"])["gid"], out g))
                {
                    g.Invites.Remove(me.Bfid);
                }
            }
            me.Mail.RemoveAll(m => (string)m["msgid"] == msgid);
            return new Dictionary<string, object>();
        }

        object Kick(Player me, long bfid)
        {
            return Officer(me, g =>
            {
                if (!g.Ranks.ContainsKey(bfid) || g.Ranks[bfid] <= g.Ranks[me.Bfid])
                {
                    return Fail("NotAllowed");
                }
                LeaveGuild(mPlayers[bfid]);
                SendMail(me, bfid, "guild_kick", new Dictionary<string, object> { { "gid", g.Gid }, { "guild_name", g.Name } });
                return true;
            });
        }

        object SetRank(Guild g, Player me, long bfid, long rank)
        {
            if (!g.Ranks.ContainsKey(bfid) || (rank == 0 && g.Master != me.Bfid))
            {
                return Fail("NotAllowed");
            }
            if (rank == 0)
            {
                // Handing over the lead makes the old leader an officer.
                g.Ranks[me.Bfid] = 1;
                g.Master = bfid;
            }
            g.Ranks[bfid] = rank;
            return true;
        }

        object SetOptions(Guild g, Dictionary<string, List<string>> form)
        {
            // Empty fields leave the option as it is.
            g.Name = Field(form, "name", g.Name);
            g.Motto = Field(form, "motto", g.Motto);
            g.Motd = Field(form, "motd", g.Motd);
            g.Lang = Field(form, "lang", g.Lang);
            g.Cc = Field(form, "cc", g.Cc);
            g.Open = Field(form, "open", g.Open ? "1" : "0") == "1";
            return true;
        }

        static string Box(string type)
        {
            return type == "gift" ? "gifts" : type == "friend_invite" ? "friends" : "mail";
        }

        List<object> MailOf(Player me, string box)
        {
            return me.Mail.Where(m => Box((string)m["type"]) == box).OrderByDescending(m => (long)m["sent"]).Cast<object>().ToList();
        }

        object SendMail(Player from, long to, string type, Dictionary<string, object> payload)
        {
            Player target;
            if (!mPlayers.TryGetValue(to, out target))
            {
                return Fail("InvalidRequest");
            }
            Dictionary<string, object> mail = new Dictionary<string, object>
            {
                { "msgid", (mNextId++).ToString() }, { "type", type }, { "sent", Now() * 1000 }, { "read", false }, { "payload", payload },
                { "from", new Dictionary<string, object> { { "bfid", from.Bfid }, { "user", from.Name }, { "icon", "" } } }
            };
            target.Mail.Add(mail);
            return new Dictionary<string, object> { { "msgid", mail["msgid"] } };
        }

        object MarkRead(Player me, List<string> ids)
        {
            foreach (Dictionary<string, object> m in me.Mail.Where(m => ids.Contains((string)m["msgid"])))
            {
                m["read"] = true;
            }
            return new Dictionary<string, object>();
        }

        /// <summary>
        /// Gifts whole (payload, sender) as the session's "msgs_gifts", keyed by id; they stay in
        /// the inbox until a batch claims them (ClaimPlayerGiftCommand).
        /// </summary>
        object FetchGifts(Player me, List<string> ids)
        {
            Dictionary<string, object> gifts = me.Mail.Where(m => (string)m["type"] == "gift" && ids.Contains((string)m["msgid"])).ToDictionary(m => (string)m["msgid"], m => (object)m);
            return new Dictionary<string, object> { { "session_data", new Dictionary<string, object> { { "msgs_gifts", gifts } } } };
        }

        /// <summary>
        /// A command batch; what comes beside it is acted on first: "name" renames the
        /// player (a refusal refuses the batch), "gifts" (a JSON list of "to_bfid" and "payload")
        /// go to each recipient's gift mail, "thank" (a JSON "bfid" and "payload") goes to the
        /// friend's mail as a "shared_usage" mail. The town and score sent with it are kept as the
        /// player's; answers what "fetch" asks for and the batch's server side, with the social
        /// session data.
        /// </summary>
        object Commands(Player me, Dictionary<string, List<string>> form)
        {
            if (form.ContainsKey("name"))
            {
                Dictionary<string, object> renamed = (Dictionary<string, object>)SetName(me, Field(form, "name"));
                if (renamed.ContainsKey("error"))
                {
                    return renamed;
                }
            }
            foreach (Dictionary<string, object> gift in (MiniJSON.Json.Deserialize(Field(form, "gifts", "[]")) as List<object> ?? new List<object>()).OfType<Dictionary<string, object>>())
            {
                SendMail(me, gift["to_bfid"] is long ? (long)gift["to_bfid"] : 0, "gift", gift["payload"] as Dictionary<string, object>);
            }
            Dictionary<string, object> thank = MiniJSON.Json.Deserialize(Field(form, "thank", "{}")) as Dictionary<string, object>;
            if (thank != null && thank.ContainsKey("bfid"))
            {
                SendMail(me, thank["bfid"] is long ? (long)thank["bfid"] : 0, "shared_usage", thank["payload"] as Dictionary<string, object>);
            }
            me.Town = Field(form, "town", me.Town);
            me.Score = LongField(form, "score", me.Score);
            return WithSessionData(me, RunCommands(me, Field(form, "batch"), Fetch(me, Field(form, "fetch"))));
        }

        /// <summary>
        /// What a server-first command asked for, as session data: "msgs_mail" with a mail id
        /// claims that mail (it leaves the inbox) and answers it whole, keyed by id;
        /// "pvp_data" is answered with the saved town of another player, the nearest in score
        /// other than the one sent last (a skipped opponent), as user/town gives it, or not at all
        /// when no other player has one.
        /// </summary>
        object Fetch(Player me, string fetchJson)
        {
            Dictionary<string, object> fetch = fetchJson.Length == 0 ? null : MiniJSON.Json.Deserialize(fetchJson) as Dictionary<string, object>;
            Dictionary<string, object> sessionData = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> pair in fetch ?? new Dictionary<string, object>())
            {
                if (pair.Key == "msgs_mail")
                {
                    List<Dictionary<string, object>> claimed = me.Mail.Where(m => (string)m["msgid"] == pair.Value as string).ToList();
                    me.Mail.RemoveAll(claimed.Contains);
                    sessionData[pair.Key] = claimed.ToDictionary(m => (string)m["msgid"], m => (object)m);
                }
                else if (pair.Key == "pvp_data")
                {
                    Player opponent = mPlayers.Values.Where(p => p != me && p.Town != null).OrderBy(p => p.Bfid == me.LastOpponent).ThenBy(p => Math.Abs(p.Score - me.Score)).ThenBy(p => p.Bfid).FirstOrDefault();
                    if (opponent != null)
                    {
                        me.LastOpponent = opponent.Bfid;
                        Dictionary<string, object> info = UserInfo(opponent);
                        info["data"] = Snapshot(opponent);
                        sessionData[pair.Key] = info;
                    }
                }
            }
            return new Dictionary<string, object> { { "session_data", sessionData } };
        }

        object AcceptFriend(Player me, string id)
        {
            Dictionary<string, object> mail = me.Mail.FirstOrDefault(m => (string)m["msgid"] == id && (string)m["type"] == "friend_invite");
            if (mail == null)
            {
                return Fail("InvalidRequest");
            }
            me.Mail.Remove(mail);
            long other = (long)((Dictionary<string, object>)mail["from"])["bfid"];
            me.Friends[other] = Now();
            mPlayers[other].Friends[me.Bfid] = Now();
            return new Dictionary<string, object> { { "bfid", other } };
        }

        object RemoveFriend(Player me, long other)
        {
            me.Friends.Remove(other);
            if (mPlayers.ContainsKey(other))
            {
                mPlayers[other].Friends.Remove(me.Bfid);
            }
            return new Dictionary<string, object>();
        }

        /// <summary>A feed entry of a feed type (its category and sub-category in the data file) by its owner.</summary>
        Dictionary<string, object> FeedEntry(Player owner, string type, string category, string subCategory, Dictionary<string, object> payload)
        {
            return new Dictionary<string, object>
            {
                { "id", (mNextId++).ToString() }, { "type", type }, { "created", Now() * 1000 }, { "visibility", "public" }, { "owner", owner.Bfid },
                { "info", new Dictionary<string, object> { { "name", owner.Name } } }, { "category", category }, { "sub_category", subCategory }, { "payload", payload }
            };
        }

        /// <summary>
        /// An entry the player shares (ShareGameFeedCommand: a feed type, a message and its
        /// values "sval" and "lval") goes to the main feed, the player's timeline and the
        /// connections feed of each friend.
        /// </summary>
        void Share(Player me, ProtoFeedType feedType, string message, Dictionary<string, string> args)
        {
            string sval;
            string lval;
            long number;
            Dictionary<string, object> payload = new Dictionary<string, object>
            {
                { "msg", message }, { "sval", args.TryGetValue("sval", out sval) ? sval : "" },
                { "lval", args.TryGetValue("lval", out lval) && long.TryParse(lval, out number) ? number : 0L }
            };
            Dictionary<string, object> entry = FeedEntry(me, feedType.Name, feedType.Category, feedType.SubCategory, payload);
            FeedList("main").Add(entry);
            FeedList("timeline:" + me.Bfid).Add(entry);
            foreach (long friend in me.Friends.Keys)
            {
                FeedList("connections:" + friend).Add(entry);
            }
        }

        List<Dictionary<string, object>> FeedList(string name)
        {
            List<Dictionary<string, object>> list;
            if (!mFeeds.TryGetValue(name, out list))
            {
                mFeeds[name] = list = new List<Dictionary<string, object>>();
            }
            return list;
        }

        /// <summary>A feed with its poll key: the id of its newest entry, sent back on the next poll.</summary>
        object Feed(string name, Dictionary<string, List<string>> form)
        {
            List<Dictionary<string, object>> list = FeedList(name);
            return new Dictionary<string, object> { { "key", list.Count == 0 ? Field(form, "key") : (string)list[list.Count - 1]["id"] }, { "feed", list.Cast<object>().Reverse().ToList() } };
        }

        /// <summary>Players by score, highest first; the social board holds only the player, friends and guild mates.</summary>
        List<object> Leaderboard(Player me, bool social)
        {
            IEnumerable<Player> players = social ? mPlayers.Values.Where(p => p == me || me.Friends.ContainsKey(p.Bfid) || (me.Gid != 0 && p.Gid == me.Gid)) : mPlayers.Values;
            long rank = 0;
            return players.OrderByDescending(p => p.Score).ThenBy(p => p.Bfid).Select(p => (object)new Dictionary<string, object>
            {
                { "id", p.Bfid.ToString() }, { "name", p.Name }, { "score", p.Score }, { "level", Level(p) }, { "rank", ++rank },
                { "gid", p.Gid }, { "guild_name", p.Gid == 0 ? "" : mGuilds[p.Gid].Name }
            }).ToList();
        }

        /// <summary>A channel's lines, kept per channel and language.</summary>
        List<Dictionary<string, object>> Chat(Dictionary<string, List<string>> form)
        {
            string channel = LongField(form, "channel") + "/" + Field(form, "lang");
            List<Dictionary<string, object>> list;
            if (!mChat.TryGetValue(channel, out list))
            {
                mChat[channel] = list = new List<Dictionary<string, object>>();
            }
            return list;
        }
    }
}
