/*
 * Sends real HTTP requests to a local GameServer.Server and checks how the Response classifies
 * what comes back. Each test gets a fresh server and a reset EngineLoop. Send runs the Request
 * coroutine on a throwaway host and steps frames until its callback fires. Tests then read the
 * error kind, the code and the message the Response passes on.
 */
using System;
using System.Threading;
using EVVONEX.Server;
using EVVONEX.Session;
using UnityEngine;
using Xunit;

namespace Game.Tests.Server
{
    /// <summary>Request and Response over real HTTP against the server stand-in, run as a coroutine.</summary>
    [Collection("EngineLoop")]
    public class ResponseTests : IDisposable
    {
        readonly GameServer.Server mServer = new GameServer.Server();

        public ResponseTests()
        {
            // Reset before Start so no coroutine from an earlier test runs in this test's frames.
            EngineLoop.Reset();
            // Send builds its address from Url rather than from the 0 passed here.
            mServer.Start(0);
        }

        public void Dispose()
        {
            mServer.Dispose();
            // Reset after the server is gone so a coroutine still waiting on it cannot spill into
            // the next test of the EngineLoop collection.
            EngineLoop.Reset();
        }

        Response Send(string route)
        {
            Response got = null;
            // The "session" value is one no login produced, which is why game/mail is refused with
            // InvalidSession.
            Request req = new Request(mServer.Url + route).AddField("session", "none");
            // StartCoroutine needs a MonoBehaviour, so a bare GameObject hosts one.
            new GameObject("Host").AddComponent<MonoBehaviour>().StartCoroutine(req.Start(r => got = r));
            // Up to 1000 steps with a 2 ms sleep each gives the round trip at least 2 s of real
            // time before NotNull fails.
            for (int i = 0; i < 1000 && got == null; i++)
            {
                EngineLoop.Step(0.05f);
                Thread.Sleep(2);
            }
            Assert.NotNull(got);
            return got;
        }

        [Fact]
        public void RefusalInTheBodyIsAServerErrorHandedToTheCallerAsError()
        {
            Response res = Send("game/mail");
            Assert.Equal(Response.ErrorType.Server, res.Error);
            Error error = null;
            string text = null;
            // Both overloads return false and hand over the same message, one as an Error and one
            // as a string.
            Assert.False(res.VerifyNoError("GetMail", (Error e) => error = e));
            Assert.False(res.VerifyNoError("GetMail", (string s) => text = s));
            Assert.Equal("InvalidSession", error.Message);
            Assert.Equal("InvalidSession", text);

            string missing = null;
            Assert.False(res.TryGetObject("GetMail", e => error = e, ref missing, "session", "session id"));
            // The message is built from the key and the readable name passed to TryGetObject.
            Assert.Equal("response missing session id ('session')", error.Message);
        }

        [Fact]
        public void HttpErrorStatusIsATransportErrorWithItsCode()
        {
            Response res = Send("status");
            Assert.Equal(Response.ErrorType.Transport, res.Error);
            Assert.Equal(404, res.ErrorResponseCode);
        }
    }
}
