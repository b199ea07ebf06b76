/*
 * Drives the game's social screens against a local GameServer.Server, with a second RTSSession
 * acting as another player through direct session calls, and checks guilds, invites, mail,
 * friends, the leaderboard, town visits, chat and feeds end to end. Every session call is
 * asynchronous, so tests wrap calls in Wait, which steps frames until the callback fires. The
 * constructor logs the other player in first and then clears PlayerPrefs, so the game's own load
 * comes up as a separate new player. Manager singletons are killed in both the constructor and
 * Dispose so no guild, friend, feed or mail state carries between tests, and the EngineLoop
 * collection keeps these tests from running in parallel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Anvil;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Server;
using EVVONEX.Session;
using EVVONEX.UX.RTS;
using Game.Tests.Start;
using Game.Tests.UI;
using UnityEngine;
using Xunit;

namespace Game.Tests.Server
{
    /// <summary>
    /// The social side as the game's screens use it (GuildManagerUX, the mailboxes, FriendManagerUX,
    /// the chats, FeedManagerUX), the game started against the server stand-in beside another
    /// player who only has a session.
    /// </summary>
    [Collection("EngineLoop")]
    public class SocialTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own server: it is started in the constructor and disposed in
        /// Dispose.
        /// </summary>
        readonly GameServer.Server mServer = new GameServer.Server();
        /// <summary>
        /// The other player, used only through raw session calls, never through the game's screens.
        /// </summary>
        readonly RTSSession mOther;

        public SocialTests()
        {
            StartTests.ResetTheGame();
            // Runs before the server starts, so no manager still holds guild, friend or feed data
            // from an earlier test's server.
            KillTheManagers();
            mServer.Start(0);
            PlayerPrefs.DeleteAll();
            // Set before the other session is created and logs in, so that session talks to this
            // test's server.
            PlayerPrefs.SetString("ServerURL", mServer.Url);
            mOther = new RTSSession();
            // The login callback is ignored; readiness is judged by SessionID becoming non-null in
            // the next line.
            mOther.LogIn(r => { });
            StartTests.FramesUntil(() => mOther.SessionID != null);
            // The game's player is a new one on this device.
            PlayerPrefs.DeleteAll();
        }

        public void Dispose()
        {
            StartTests.ResetTheGame();
            // ActiveUX is cleared as well, because tests that visit or scout leave the game in
            // RTSBattleModeUX.
            Anvil.ActiveUX = null;
            KillTheManagers();
            mServer.Dispose();
        }

        /// <summary>The screens' managers live on from one start to the next; each test starts with new ones.</summary>
        static void KillTheManagers()
        {
            // Guild, friend and feed managers are singletons killed through Instance, while
            // MailManagerUX is static and is killed directly.
            GuildManagerUX.Instance.Kill();
            FriendManagerUX.Instance.Kill();
            FeedManagerUX.Instance.Kill();
            MailManagerUX.Kill();
        }

        /// <summary>
        /// Turns a callback-style session call into a blocking one: the call gets a callback that
        /// stores its Response, and frames step until that Response arrives.
        /// </summary>
        static Response Wait(Action<Action<Response>> call)
        {
            Response got = null;
            call(r => got = r);
            StartTests.FramesUntil(() => got != null);
            return got;
        }

        static List<Dictionary<string, object>> Rows(Response res)
        {
            // An error response fails the test with the server's message as the assertion text.
            Assert.False(res.IsError, res.ErrorMessage);
            // Expects Data to be a list of row dictionaries; any other shape throws an
            // InvalidCastException.
            return ((List<object>)res.Data).Cast<Dictionary<string, object>>().ToList();
        }

        /// <summary>The id of the guild invite in the player's mail.</summary>
        static string GuildInvite()
        {
            // Single fails on zero or several guild_invite mails, so when this runs the mailbox
            // must hold exactly one invite. In the first test this means the declined invite's
            // mail is gone before the second invite is looked up.
            return (string)Rows(Wait(Anvil.Session.GetMail)).Single(m => (string)m["type"] == "guild_invite")["msgid"];
        }

        static void CreateGuild(string name)
        {
            bool created = false;
            // The tests give the town 5000 gold before calling this.
            GuildManagerUX.Instance.CreateGuild(name, () => created = true);
            StartTests.FramesUntil(() => created);
        }

        [Fact]
        public void GuildCreatedInTheGame_IsJoinedByAnother_AndTheLeaverDeclinesTheClosedGuild_IsRefusedByAWithdrawnInvite_AndCreatesAnother()
        {
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            town.DirectlySetResource(RTSResource.gold, FixedPointNumber.Create(5000));

            CreateGuild("Harbour Guard");
            // The creator's town records the new guild at once.
            long gid = GuildManagerUX.Instance.CurrentGuild.GID;
            Assert.Equal(gid, town.Player.GuildID);
            // Assert.Equal binds T to object here, so the row's gid passes only if it is a boxed
            // long equal to gid. The lower-case partial "harbour" must match "Harbour Guard" and
            // only that guild.
            Assert.Equal(gid, Rows(Wait(cb => mOther.GuildSearch(string.Empty, "harbour", string.Empty, 20, cb))).Single()["gid"]);
            Assert.False(Wait(cb => mOther.JoinGuild(gid, cb)).IsError);

            bool left = false;
            GuildManagerUX.Instance.LeaveGuild(() => left = true);
            StartTests.FramesUntil(() => left);
            // After the creator leaves, the other player, who joined, is the one left to set
            // options and invite in the next steps.
            Assert.False(town.Player.HasGuild);

            // The new leader closes the guild and invites the player back, who declines.
            Wait(cb => mOther.SetGuildOptions(string.Empty, string.Empty, string.Empty, false, string.Empty, string.Empty, cb));
            // The invite is addressed by the player's BFID as a string, with a display name.
            Wait(cb => mOther.InviteToGuild(Anvil.Session.BFID.ToString(), "Player", cb));
            string invite = GuildInvite();
            Wait(cb => Anvil.Session.DeclineGuildInvite(invite, cb));
            // The guild was closed (the false option above) and the invite declined, so joining
            // directly is refused with "uninvited".
            Assert.Equal("uninvited", Wait(cb => Anvil.Session.JoinGuild(gid, cb)).ErrorMessage);

            // Invited again and the invite withdrawn: its mail no longer lets the player in.
            Wait(cb => mOther.InviteToGuild(Anvil.Session.BFID.ToString(), "Player", cb));
            // Withdrawing the invite is addressed by the numeric BFID, unlike the string form that
            // InviteToGuild takes.
            Wait(cb => mOther.UninviteToGuild(Anvil.Session.BFID, cb));
            // GuildInvite runs its own Wait inside this call, so the mail lookup finishes before
            // AcceptGuildInvite is sent.
            Assert.Equal("uninvited", Wait(cb => Anvil.Session.AcceptGuildInvite(GuildInvite(), cb)).ErrorMessage);

            CreateGuild("Second Watch");
            Assert.Equal("Second Watch", GuildManagerUX.Instance.CurrentGuild.Name);
            Assert.Equal(GuildManagerUX.Instance.CurrentGuild.GID, town.Player.GuildID);
        }

        [Fact]
        public void GuildInvite_ShowsWhoInvited_NamesTheGuildInTheInvitedsMail_AndItsAcceptJoins_ThenAnotherInviteIsRefused()
        {
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            town.DirectlySetResource(RTSResource.gold, FixedPointNumber.Create(5000));
            CreateGuild("Harbour Guard");
            // Invited as OtherPlayerActionMenu does, the guild then polled as the guild tab does.
            Assert.False(Wait(cb => Anvil.Session.InviteToGuild(mOther.BFID.ToString(), "Other", cb)).IsError);
            // The callback feeds the response to SetupGuild before completing the wait, so
            // CurrentGuild shows the pending invite when Wait returns.
            Wait(cb => Anvil.Session.LoadPlayerGuild(res => { GuildManagerUX.Instance.SetupGuild(res); cb(res); }));
            Guild guild = GuildManagerUX.Instance.CurrentGuild;
            // Only the leader is a member: an invite alone adds no one.
            Assert.Equal(town.BFID, Assert.Single(guild.GuildMembers).BFID);
            Guild.GuildInvite invite = Assert.Single(guild.GuildInvites);
            // One tuple comparison checks the invitee, the inviter and the inviter's name
            // together.
            Assert.Equal((mOther.BFID, town.BFID, town.Player.Name), (invite.ToBFID, invite.FromBFID, invite.FromName));

            // The invited player's mail names the guild; opening it reads the guild (SocialDialog), its Accept joins.
            Dictionary<string, object> mail = Rows(Wait(mOther.GetMail)).Single(m => (string)m["type"] == "guild_invite");
            Dictionary<string, object> payload = (Dictionary<string, object>)mail["payload"];
            Assert.Equal("Harbour Guard", payload["guild_name"]);
            Guild opened = null;
            // The unboxing cast requires the payload's gid to be a boxed long.
            GuildManagerUX.Instance.GetGuild((long)payload["gid"], g => opened = g);
            StartTests.FramesUntil(() => opened != null);
            Assert.Equal(town.Player.Name, opened.GetLeader().Name);
            Assert.False(Wait(cb => mOther.AcceptGuildInvite((string)mail["msgid"], cb)).IsError);
            // Once the other player has accepted, a second invite is refused with "InGuild".
            Assert.Equal("InGuild", Wait(cb => Anvil.Session.InviteToGuild(mOther.BFID.ToString(), "Other", cb)).ErrorMessage);
        }

        [Fact]
        public void FriendRequestPolledAndAccepted_FillsTheGamesFriendList()
        {
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            Wait(cb => mOther.SendFriendInvite(Anvil.Session.BFID, cb));

            // The mailboxes' poll, as the screens make it.
            MailManagerUX.lastPoll = DateTime.MinValue;
            // lastPoll is set back to DateTime.MinValue just before Update, so the poll is not
            // held back by an earlier one.
            MailManagerUX.Update();
            StartTests.FramesUntil(() => MailManagerUX.FriendMailbox.PendingInvites.Count > 0);
            MailMessage request = Assert.Single(MailManagerUX.FriendMailbox.PendingInvites);
            Assert.Equal(mOther.BFID, request.BFID);
            // A pending request adds no friend until it is accepted.
            Assert.Empty(FriendManagerUX.Instance.Friends);

            // Accepted as FriendItem does it.
            Wait(cb => Anvil.Session.AcceptFriendInvite(request.Id, res => { FriendManagerUX.Instance.Update(true); cb(res); }));
            Assert.Equal(mOther.BFID, Assert.Single(FriendManagerUX.Instance.Friends).BFID);

            // The friend is one a gift can go to.
            ProtoId gift = RTSData.LoadedData.GetProtoObject<ProtoCard>("gold_gift").Id;
            // One gift in stock, sent as one gift to the new friend, should pass CanExecute; any
            // errors are joined into the failure message.
            town.CardManager.SetGiftQuantity(gift, 1);
            List<string> errors = new List<string>();
            Assert.True(new SendGiftsCommand(gift, new Dictionary<long, int> { { mOther.BFID, 1 } }).CanExecute(town, errors), string.Join("; ", errors));
        }

        [Fact]
        public void FriendshipAcceptedByAnother_ReachesTheGame_AtThePeriodicSocialFetch()
        {
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            // The first fetch, at the start, sets the next one's time.
            StartTests.FramesUntil(() => Anvil.UxManager.NextTimeUpdateSocialFetch > town.Now);
            Wait(cb => Anvil.Session.SendFriendInvite(mOther.BFID, cb));
            string request = (string)Rows(Wait(mOther.GetFriendMail)).Single()["msgid"];
            Wait(cb => mOther.AcceptFriendInvite(request, cb));
            FriendManagerUX.Instance.Update(true);
            // The other player's accept alone does not reach the game's list, even with a forced
            // refresh.
            Assert.Empty(FriendManagerUX.Instance.Friends);

            // The town's time passes it: the friend comes with the next fetch.
            town.Update(Anvil.UxManager.NextTimeUpdateSocialFetch.AddSeconds(1));
            StartTests.FramesUntil(() =>
            {
                FriendManagerUX.Instance.Update(true);
                return FriendManagerUX.Instance.Friends.Count > 0;
            });
            Assert.Equal(mOther.BFID, Assert.Single(FriendManagerUX.Instance.Friends).BFID);
        }

        [Fact]
        public void PlayersLevel_OnTheLeaderboard_IsTheRankTheirTownReached()
        {
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            // A battle's 100 experience, added on its results screen: rank 2.
            town.XPGained = FixedPointNumber.Create(100);
            RTSSession.ProcessResults results = null;
            // The command turns the 100 pending XPGained into the player's level; its
            // ProcessResults callback marks when it is done.
            Anvil.UxManager.ProcessBuilderCommand(new ConsumePlayerXPCommand(), r => results = r);
            StartTests.FramesUntil(() => results != null);
            Assert.Equal(2, town.GetPlayerLevel());

            List<LeaderboardItem.LeaderboardData> board = null;
            LeaderboardManagerUX.Instance.GetLeaderboard(entries => board = entries);
            StartTests.FramesUntil(() => board != null);
            // The board row found by BFID carries the level reached in the town: 100 XP gives
            // level 2.
            Assert.Equal(2, board.Single(e => e.playerBfid == town.BFID).level);
        }

        [Fact]
        public void NewPlayer_FindsTheWelcomeMail_InTheMailboxAtTheStart()
        {
            StartTests.LoadTheGame(mServer);
            // The mailboxes' poll, as the screens make it.
            MailManagerUX.lastPoll = DateTime.MinValue;
            MailManagerUX.Update();
            // A new player's mailbox fills after the first poll; the assertions below then require
            // exactly one message in it, the welcome.
            StartTests.FramesUntil(() => MailManagerUX.Mailbox._messageList.Count > 0);

            MailMessage welcome = Assert.Single(MailManagerUX.Mailbox._messageList);
            Assert.Equal("welcome", welcome.Type);
            Assert.True(welcome.IsSystem);
            Assert.Equal("The Gods", welcome.UserName);
            Assert.Equal("Welcome!", welcome.Subject);
            Assert.Equal("Welcome to your town! Build it up and lead it to battle.", welcome.Message);
        }

        [Fact]
        public void ThankYou_ForAUsedFriendCard_ReachesTheFriendsMail_WithTheRewardRolledForThem()
        {
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            ProtoCard warrior = RTSData.LoadedData.GetProtoObject<ProtoCard>("warrior");
            // The friend's card as a battle leaves it: chosen and used.
            town.Army.SharedFriendData = new RTSBuilderSim.SharedFriendData { BFID = mOther.BFID, SharedCard = new RuntimeCardReference(warrior, 1), PlayerName = "Friend" };
            // One recorded use, marked ready, for the other player's BFID: this is the state a
            // battle with a borrowed friend card leaves.
            town.SharedCardUsageList.Add(mOther.BFID, new RTSBuilderSim.SharedCardUsageData { NumUses = 1, Ready = true });
            town.FriendCardUsed = true;

            // As the battle results' Home button sends it.
            Anvil.UxManager.ProcessBuilderCommand(new SendThankYouCommand(mOther.BFID, false), null);

            Dictionary<string, object> mail = null;
            // Every frame runs a nested Wait on the other player's mail, and the assignment inside
            // the condition keeps the first shared_usage mail once it arrives.
            StartTests.FramesUntil(() => (mail = Rows(Wait(mOther.GetMail)).FirstOrDefault(m => (string)m["type"] == "shared_usage")) != null);
            Assert.Equal(Anvil.Session.BFID, ((Dictionary<string, object>)mail["from"])["bfid"]);
            // The payload holds the reward rolled for the friend, so it must decode to a non-empty
            // list.
            Assert.NotEmpty(RTSBuilderSim.DeserializeGeneratedPayload((Dictionary<string, object>)mail["payload"]));
        }

        [Fact]
        public void AnotherPlayersTown_IsVisitedFromThePlayersMenu()
        {
            // A player starts the game, its town saved on the server.
            RTSBuilderSim visited = StartTests.LoadTheGame(mServer);
            long visitedId = Anvil.Session.BFID;

            // A new player on another device visits it, as OtherPlayerActionMenu's Visit does.
            StartTests.ResetTheGame();
            // PlayerPrefs is cleared so the next load comes up as a second player, not as the one
            // being visited.
            PlayerPrefs.DeleteAll();
            StartTests.LoadTheGame(mServer);
            // The menu is added to a bare GameObject, and ViewTownResponse receives the server's
            // response directly.
            OtherPlayerActionMenu menu = new GameObject("OtherPlayerActionMenu").AddComponent<OtherPlayerActionMenu>();
            menu.ViewTownResponse(Wait(cb => Anvil.Session.GetTownUserInfoByBFID(visitedId, cb)));
            // Visiting opens the same battle-mode UX that scouting uses, and the opponent data it
            // loads is the visited town.
            StartTests.FramesUntil(() => Anvil.ActiveUX is RTSBattleModeUX);

            OpponentBuilderData town = Anvil.BattleSim.GeneratedBattle.OpponentData;
            Assert.Equal(visitedId, town.User.BFID);
            Assert.Equal(visited.Buildings.Count, town.Buildings.Count);
        }

        [Fact]
        public void ChatLines_ReachTheGlobalChatEveryFrame_AndComeBackOnTheGuildChat()
        {
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            int updates = 0;
            // Counts only ChatUpdated events raised by the UX that is active after loading.
            Anvil.ActiveUX.OnUxEvent += e => updates += e.Type == RTSBaseModeUX.RTSUXEventType.ChatUpdated ? 1 : 0;

            // Another player writes on the global chat, in the language the game's chat sends in.
            Wait(cb => mOther.SendChat(0, "Other", "Hello all", "english", cb));
            // Chat lines reach the game on frames alone, with no explicit poll call.
            StartTests.FramesUntil(() => ChatManagerUX.Instance._messageList.Any(line => line.message == "Hello all"));
            Assert.True(updates > 0);

            // The guild chat, as Chat.cs sends on it.
            town.DirectlySetResource(RTSResource.gold, FixedPointNumber.Create(5000));
            CreateGuild("Harbour Guard");
            ChatManagerUX guildChat = GuildManagerUX.Instance.GuildChatManagerInstance;
            // The guild's own chat manager sends the line and must get it back.
            guildChat.SendChatMessage(town.Player.Name, "Gates at dawn", "english");
            StartTests.FramesUntil(() => guildChat._messageList.Any(line => line.message == "Gates at dawn"));
        }

        [Fact]
        public void EntryTheGameShares_ReachesTheMainFeed_AndTheConnectionsFeedOfAFriend()
        {
            StartTests.LoadTheGame(mServer);
            string request = null;
            Wait(cb => mOther.SendFriendInvite(Anvil.Session.BFID, cb));
            // The friend request's id is read inside the callback, before Wait returns, so it is
            // set when AcceptFriendInvite runs.
            Wait(cb => Anvil.Session.GetFriendMail(res => { request = (string)Rows(res).Single()["msgid"]; cb(res); }));
            Wait(cb => Anvil.Session.AcceptFriendInvite(request, cb));

            // The friendship is in place before the share, so the share can show up on the
            // friend's connections feed.
            FeedManagerUX.ShareRankUp(2, "Up I go");
            FeedManagerUX.Instance.InitialGetGameFeedEntries();
            // Exactly one entry is expected in the main feed: the rank-up share.
            StartTests.FramesUntil(() => FeedManagerUX.Instance.mBigFeedMessages.Count == 1);
            FeedMessage shared = FeedManagerUX.Instance.mBigFeedMessages[0];
            Assert.Equal(ProtoFeedType.RankUp, shared.FeedType.Id);
            Assert.Equal(Anvil.Session.BFID, shared.OwnerId);
            Assert.Equal(2, shared.GetIntFromPayload("lval"));
            // Its time in milliseconds, as the feed's entry shows its age.
            Assert.InRange(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - shared.Timestamp, 0, 60000);

            // The connections feed arrives as a dictionary whose "feed" list must hold only this
            // share.
            Dictionary<string, object> connections = (Dictionary<string, object>)Wait(cb => mOther.GetConnectionsFeed(string.Empty, cb)).Data;
            FeedMessage seen = FeedMessage.ParseFromData(((List<object>)connections["feed"]).Single());
            Assert.Equal(shared.Id, seen.Id);
        }

        [Fact]
        public void FeedRows_OfARankUpShareAndAnotherPlayersGuildJoin_ShowTheirTextsAndNames()
        {
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            town.DirectlySetResource(RTSResource.gold, FixedPointNumber.Create(5000));
            CreateGuild("Harbour Guard");
            // The other player's join adds a guild feed entry, so two guild entries are awaited
            // below, and exactly one of them is owned by the other player.
            Assert.False(Wait(cb => mOther.JoinGuild(GuildManagerUX.Instance.CurrentGuild.GID, cb)).IsError);
            FeedManagerUX.ShareRankUp(2, "Up I go");
            FeedManagerUX.Instance.InitialGetGameFeedEntries();
            StartTests.FramesUntil(() => FeedManagerUX.Instance.mBigFeedMessages.Count == 1 && FeedManagerUX.Instance.mGuildFeedMessages.Count == 2);

            // Each set up on a row of a hand-made prefab, as the social screen's feeds do.
            GameFeedElement prefab = new GameObject(nameof(GameFeedElement)).AddComponent<GameFeedElement>();
            // The prefab gets its child fields before any copy is made, so each Instantiate copy
            // comes with its own text fields.
            ScreenDataTests.AddFieldChildren(prefab);
            GameFeedElement rankUp = UnityEngine.Object.Instantiate(prefab);
            rankUp.Setup(FeedManagerUX.Instance.mBigFeedMessages[0]);
            // The body text is the owner's name and the rank-up text, joined by a newline.
            Assert.Equal(town.Player.Name + "\nreached rank 2", rankUp.BodyText.text);
            GameFeedElement join = UnityEngine.Object.Instantiate(prefab);
            join.Setup(FeedManagerUX.Instance.mGuildFeedMessages.Single(m => m.OwnerId == mOther.BFID));
            // The stand-in names a new player after its id.
            Assert.Equal("Player" + mOther.BFID + "\njoined the guild", join.BodyText.text);
        }
    }
}
