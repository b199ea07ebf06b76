/*
 * Sends guild chat lines through one ChatManagerUX and checks that a second one on the same
 * channel receives them by polling. Requests go to a local GameServer.Server, reached through the
 * ServerURL preference.
 */
using System;
using System.Threading;
using EVVONEX.Server;
using EVVONEX.Session;
using UnityEngine;
using Xunit;

namespace Game.Tests.Server
{
    /// <summary>Chat through ChatManagerUX and the session, against the server stand-in.</summary>
    [Collection("EngineLoop")]
    public class ChatManagerUXTests : IDisposable
    {
        readonly GameServer.Server mServer = new GameServer.Server();

        public ChatManagerUXTests()
        {
            EngineLoop.Reset();
            // Port 0 lets the server pick a free port, and its Url carries the one chosen.
            mServer.Start(0);
            PlayerPrefs.SetString("ServerURL", mServer.Url);
        }

        public void Dispose()
        {
            // Pending requests are dropped before the server goes, so none carries into the next
            // test.
            RequestManager.ClearRequestQueue();
            mServer.Dispose();
            EngineLoop.Reset();
        }

        static void RunUntil(Func<bool> done)
        {
            // Runs up to 1500 frames of 0.05 s, sleeping so request threads can answer; the final
            // assert fails the test on a timeout.
            for (int i = 0; i < 1500 && !done(); i++)
            {
                EngineLoop.Step(0.05f);
                Thread.Sleep(2);
            }
            Assert.True(done());
        }

        [Fact]
        public void LineSentOnAChannelReachesAnotherReaderOfItByPolling()
        {
            RTSSession session = new RTSSession();
            session.LogIn(r => { });
            RunUntil(() => session.SessionID != null);
            EVVONEX.Anvil.Anvil.Session = session;
            ChatManagerUX writer = new ChatManagerUX { IsGuildChat = true, _chatChannel = 1005, _language = "en" };
            ChatManagerUX reader = new ChatManagerUX { IsGuildChat = true, _chatChannel = 1005, _language = "en" };
            writer.InitialGetChat();
            reader.InitialGetChat();

            writer.SendChatMessage("Ann", "hello", "en");
            RunUntil(() => writer._messageList.Count == 1);
            // Update is called inside the condition, so the reader polls once per frame.
            RunUntil(() => { reader.Update(); return reader._messageList.Count == 1; });
            Assert.True(reader.newMessages);

            writer.SendChatMessage("Ann", "again", "en");
            RunUntil(() => { reader.Update(); return reader._messageList.Count == 2; });
            Assert.Equal("again", reader._messageList[1].message);
            Assert.Equal(session.BFID, reader._messageList[1].bfid);
        }
    }
}
