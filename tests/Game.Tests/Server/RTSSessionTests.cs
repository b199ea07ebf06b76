/*
 * Drives RTSSession against a local GameServer.Server, pumping EngineLoop frames until each
 * callback fires. It covers log-in and saved towns, mail, leaderboards, friend invites, chat and
 * replays, and how RequestManager retries and waits when the server is down or failing. Every test
 * gets a reset loop and a fresh server on a free port, and NewPlayer clears PlayerPrefs so each
 * log-in makes a new player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.Server;
using EVVONEX.Session;
using Game.Tests.Battle;
using UnityEngine;
using Xunit;

namespace Game.Tests.Server
{
    /// <summary>The session's calls against the server stand-in, driven by the frame loop.</summary>
    [Collection("EngineLoop")]
    public class RTSSessionTests : IDisposable
    {
        readonly GameServer.Server mServer = new GameServer.Server();

        public RTSSessionTests()
        {
            EngineLoop.Reset();
            mServer.Start(0);
            PlayerPrefs.SetString("ServerURL", mServer.Url);
        }

        public void Dispose()
        {
            RequestManager.ClearRequestQueue();
            mServer.Dispose();
            EngineLoop.Reset();
        }

        /// <summary>Runs frames until the call's callback fires (bounded), and returns what it got.</summary>
        static T Wait<T>(Action<Action<T>> call, int frames = 1500)
        {
            T got = default(T);
            bool done = false;
            // The callback stores the result and sets done; the frame loop stops on that flag, and
            // the bounded count turns a hung call into a failed assert.
            call(r => { got = r; done = true; });
            for (int i = 0; i < frames && !done; i++)
            {
                EngineLoop.Step(0.05f);
                Thread.Sleep(2);
            }
            Assert.True(done, "callback did not fire");
            return got;
        }

        /// <summary>A new player on this device (the cached id is dropped first).</summary>
        RTSSession NewPlayer()
        {
            // DeleteAll also drops the server URL, so it is set again.
            PlayerPrefs.DeleteAll();
            PlayerPrefs.SetString("ServerURL", mServer.Url);
            RTSSession session = new RTSSession();
            Assert.False(Wait<Response>(session.LogIn).IsError);
            return session;
        }

        /// <summary>A route the game reaches through a builder command, posted as that command's server side would be.</summary>
        static Response PostAs(RTSSession session, string route, params string[] fields)
        {
            // The URL is the stored server URL plus game/ and the route, with the session id as
            // the first field.
            Request req = new Request(PlayerPrefs.GetString("ServerURL", null) + "game/" + route).AddField("session", session.SessionID);
            // The remaining fields are name and value pairs.
            for (int i = 0; i < fields.Length; i += 2)
            {
                req.AddField(fields[i], fields[i + 1]);
            }
            return Wait<Response>(cb => RequestManager.QueueRequest(req, cb));
        }

        static List<Dictionary<string, object>> Rows(Response res)
        {
            Assert.False(res.IsError, res.ErrorMessage);
            // Data is a list of objects, each one a string-keyed dictionary.
            return ((List<object>)res.Data).Cast<Dictionary<string, object>>().ToList();
        }

        [Fact]
        public void LogInAgainGivesTheSamePlayerAndTheTownItSaved()
        {
            RTSSession first = NewPlayer();
            Assert.True(first.BFID > 0);
            Assert.Equal(first.BFID, RTSSession.GetCachedBFID());
            // The number passed with the town is what the leaderboard orders by.
            Assert.False(Wait<Response>(cb => first.SaveTown("dG93bg==", 0, cb)).IsError);

            // PlayerPrefs still hold the cached id, so this log-in returns the same player under a
            // new session, with the saved town in the response.
            RTSSession again = new RTSSession();
            Response res = Wait<Response>(again.LogIn);
            Assert.Equal(first.BFID, again.BFID);
            Assert.NotEqual(first.SessionID, again.SessionID);
            Assert.Equal("dG93bg==", res.JSONObject["town"]);
        }

        [Fact]
        public void MailSentIsReadByItsReceiver()
        {
            RTSSession sender = NewPlayer();
            RTSSession receiver = NewPlayer();
            Assert.False(Wait<Response>(cb => sender.SendMail(receiver.BFID, "Hello", "See you at the gate", cb)).IsError);
            // A negative receiver id is refused with InvalidRequest.
            Assert.Equal("InvalidRequest", Wait<Response>(cb => sender.SendMail(-5, "Hello", "nobody", cb)).ErrorMessage);

            // The receiver also has a welcome mail, so the user mail is picked by type; Single
            // asserts that there is exactly one.
            Dictionary<string, object> mail = Rows(Wait<Response>(receiver.GetMail)).Single(m => (string)m["type"] == "user");
            Assert.Equal("See you at the gate", ((Dictionary<string, object>)mail["payload"])["msg"]);
            Assert.Equal(sender.BFID, ((Dictionary<string, object>)mail["from"])["bfid"]);
            // This one and the welcome mail.
            Assert.Equal(2L, Wait<Response>(receiver.CheckMailUnread).JSONObject["mail"]);

            // Sent with no callback; the count that follows expects it to be already applied.
            receiver.MarkMailRead(new[] { (string)mail["msgid"] });
            Assert.Equal(1L, Wait<Response>(receiver.CheckMailUnread).JSONObject["mail"]);
        }

        [Fact]
        public void LeaderboardRanksPlayersByScoreAndReportsErrors()
        {
            RTSSession low = NewPlayer();
            RTSSession high = NewPlayer();
            // Scores of 50 and 80, so high must come first.
            Wait<Response>(cb => low.SaveTown(BattleJobsTests.NewTown().SerializeToBase64(), 50, cb));
            Wait<Response>(cb => high.SaveTown(BattleJobsTests.NewTown().SerializeToBase64(), 80, cb));

            // Success and error callbacks both feed cb, and the as casts leave null when the other
            // kind arrives.
            List<object> board = Wait<object>(cb => low.GetLeaderboard(false, cb, e => cb(e))) as List<object>;
            Dictionary<string, object> top = (Dictionary<string, object>)board[0];
            Assert.Equal(high.BFID.ToString(), top["id"]);
            // The rank compares equal only as a long, hence 1L.
            Assert.Equal(1L, top["rank"]);

            // A session that never logged in gets InvalidSession.
            RTSSession loggedOut = new RTSSession();
            Error error = Wait<object>(cb => loggedOut.GetLeaderboard(false, cb, e => cb(e))) as Error;
            Assert.Equal("InvalidSession", error.Message);
        }

        [Fact]
        public void FriendInviteAcceptedPutsBothOnTheSocialLeaderboard()
        {
            RTSSession asker = NewPlayer();
            // An unrelated player, to show that the social board holds only the two friends.
            NewPlayer();
            RTSSession friend = NewPlayer();
            // The invite is posted straight to its route, as a builder command would.
            PostAs(asker, "friend/invite", "to", friend.BFID.ToString());

            string id = (string)Rows(Wait<Response>(friend.GetFriendMail)).Single()["msgid"];
            Assert.False(Wait<Response>(cb => friend.AcceptFriendInvite(id, cb)).IsError);
            List<object> board = Wait<object>(cb => friend.GetLeaderboard(true, cb, e => cb(e))) as List<object>;
            // Ids are compared sorted, so the board's own order doesn't matter.
            Assert.Equal(new[] { asker.BFID.ToString(), friend.BFID.ToString() }, board.Select(e => (string)((Dictionary<string, object>)e)["id"]).OrderBy(s => s));
        }

        [Fact]
        public void ChatLineSentIsReadBackOnItsChannelOnly()
        {
            RTSSession talker = NewPlayer();
            RTSSession listener = NewPlayer();
            Wait<Response>(cb => talker.SendChat(1001, "Talker", "Gates at dawn", "english", cb));

            // With 0 as the timestamp, every line on the channel comes back.
            List<Dictionary<string, object>> lines = Rows(Wait<Response>(cb => listener.GetChat(1001, "english", 0, cb)));
            ChatMessage line = ChatMessage.FromServer(lines.Single());
            Assert.Equal("Gates at dawn", line.message);
            Assert.Equal(talker.BFID, line.bfid);
            Assert.Equal(1001, line.channel);
            // Asking from the line's own timestamp returns nothing, so the bound is exclusive;
            // another channel sees none of the line.
            Assert.Empty(Rows(Wait<Response>(cb => listener.GetChat(1001, "english", line.timestamp, cb))));
            Assert.Empty(Rows(Wait<Response>(cb => listener.GetChat(0, "english", 0, cb))));
        }

        [Fact]
        public void ReplayUploadedIsFetchedBackUnderItsRecordsKey()
        {
            RTSSession session = NewPlayer();
            RTSBattleSim battle = BattleJobsTests.StartCampaignBattle(BattleJobsTests.NewTown(), 42, null);
            BattleSimReplay replay = BattleSimReplay.Create(battle);
            BattleJobsTests.FightToTheEnd(battle);
            AttackRecord record = new AttackRecord { RecordId = 7 };
            AttackRecord other = new AttackRecord { RecordId = 8 };

            Assert.False(Wait<Response>(cb => session.UploadReplay(record, replay, cb)).IsError);
            // UpdateReplaysStatus only signals completion, so its plain Action is wrapped to fit
            // Wait.
            Wait<bool>(cb => session.UpdateReplaysStatus(new List<AttackRecord> { record, other }, () => cb(true)));
            // Only the record whose replay was uploaded gets HasReplay set.
            Assert.True(record.HasReplay);
            Assert.False(other.HasReplay);

            object got = Wait<object>(cb => session.GetReplay(record, (key, r) => cb(r), e => cb(e)));
            BattleSimReplay fetched = Assert.IsType<BattleSimReplay>(got);
            Assert.NotEmpty(replay.Film.Commands);
            // Commands are compared by their sequence of types, together with the film's start
            // time.
            Assert.Equal(replay.Film.Commands.Select(c => c.GetType()), fetched.Film.Commands.Select(c => c.GetType()));
            Assert.Equal(replay.Film.StartTime, fetched.Film.StartTime);
            // A record with no replay reports the error NoReplay.
            Assert.Equal("NoReplay", Wait<object>(cb => session.GetReplay(other, (key, r) => cb(r), e => cb(e))));
        }

        [Fact]
        public void ServerDownRetriesThenWaitsForTheConnectionAndGoesThroughOnceItIsUp()
        {
            mServer.Dispose();
            GameServer.Server later = new GameServer.Server();
            // Binds to port 0 to learn a free port and then releases it, so requests fail until
            // the second server starts there.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            PlayerPrefs.SetString("ServerURL", "http://127.0.0.1:" + port + "/");

            RTSSession session = new RTSSession();
            bool called = false;
            session.LogIn(r => called = true);
            // Three retries (0.1 s, 2 s, 5 s) of frame time, then the queue waits for a connection.
            for (int i = 0; i < 600 && !RequestManager.IsWaitingForActiveConnection; i++)
            {
                EngineLoop.Step(0.05f);
                Thread.Sleep(2);
            }
            Assert.True(RequestManager.IsWaitingForActiveConnection);
            // The delays add up to 7.1 s, so Time must have advanced past that through the stepped
            // frames.
            Assert.True(Time.realtimeSinceStartup > 7.1f);
            // While it waits for a connection, the queue does not call back with a failure.
            Assert.False(called);

            // The queued log-in goes through on the same port, and its callback fires.
            later.Start(port);
            try
            {
                for (int i = 0; i < 1500 && session.SessionID == null; i++)
                {
                    EngineLoop.Step(0.05f);
                    Thread.Sleep(2);
                }
                Assert.True(called);
                Assert.NotNull(session.SessionID);
            }
            finally
            {
                later.Dispose();
            }
        }

        [Fact]
        public void ServerErrorIsRetriedThreeTimesThenReportedToTheCaller()
        {
            int hits = 0;
            HttpListener failing = new HttpListener();
            string url = mServer.Url;
            mServer.Dispose();
            // The listener takes the disposed server's URL, so the session's requests reach it.
            failing.Prefixes.Add(url);
            failing.Start();
            Thread thread = new Thread(() =>
            {
                while (failing.IsListening)
                {
                    try
                    {
                        // GetContext blocks; closing the listener makes it throw, which ends the
                        // thread through the catch.
                        HttpListenerContext ctx = failing.GetContext();
                        // Interlocked, since hits is written on this thread and read on the test
                        // thread.
                        Interlocked.Increment(ref hits);
                        ctx.Response.StatusCode = 503;
                        ctx.Response.Close();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
            }) { IsBackground = true };
            thread.Start();
            try
            {
                RTSSession session = new RTSSession();
                Response res = Wait<Response>(session.LogIn);
                Assert.Equal(Response.ErrorType.Transport, res.Error);
                Assert.Equal(503, res.ErrorResponseCode);
                // The first attempt plus three retries.
                Assert.Equal(4, hits);
                // A failed log-in leaves no session id.
                Assert.Null(session.SessionID);
            }
            finally
            {
                failing.Close();
            }
        }
    }
}
