using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using EVVONEX.Anvil;
using EVVONEX.Core.Loader;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Server;
using EVVONEX.Session;
using UnityEngine;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// The start as the host runs it: the server stand-in, the loader's object in the scene and
    /// the frame loop, then a town command sent as the screens send it, through Anvil.UxManager.
    /// </summary>
    [Collection("EngineLoop")]
    public class StartTests : IDisposable
    {
        readonly GameServer.Server mServer = new GameServer.Server();

        public StartTests()
        {
            ResetTheGame();
            mServer.Start(0);
        }

        public void Dispose()
        {
            ResetTheGame();
            mServer.Dispose();
        }

        /// <summary>The engine, the request queue and Anvil's town, screens and session dropped.</summary>
        internal static void ResetTheGame()
        {
            // The queue is made with the manager: it has to be there before it is cleared.
            RequestManager.Initialize();
            RequestManager.ClearRequestQueue();
            EngineLoop.Reset();
            Anvil.BuilderSim = null;
            Anvil.UxManager = null;
            Anvil.Session = null;
            // The global chat's poll time is kept on the engine's clock, which starts again at 0.
            typeof(ChatManagerUX).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>Runs frames until done (bounded), giving the server's answers time to come.</summary>
        internal static void FramesUntil(Func<bool> done)
        {
            for (int frame = 0; frame < 1500 && !done(); frame++)
            {
                EngineLoop.Step(1f / 30f);
                Thread.Sleep(2);
            }
            Assert.True(done(), "not done in time");
        }

        /// <summary>The game started against the server until the loader's last stage.</summary>
        internal static RTSBuilderSim LoadTheGame(GameServer.Server server)
        {
            PlayerPrefs.SetString("ServerURL", server.Url);
            new GameObject("Loader").AddComponent<RTSLoader>();
            FramesUntil(() => EngineLoop.Log.Contains("LOADING... (FINISHED)"));
            return Anvil.BuilderSim;
        }

        [Fact]
        public void Loader_RunsItsStagesToFinished_AndLeavesTheTownOfTheDataFile()
        {
            RTSBuilderSim town = LoadTheGame(mServer);

            string[] stages = { "GAMEAWAKE", "LOCALPROTODATA", "LOGIN", "POSTLOGIN", "PRELOADING", "FINISHED" };
            List<string> logged = EngineLoop.Log.Where(line => line.StartsWith("LOADING... (")).ToList();
            Assert.Equal(stages.Select(stage => "LOADING... (" + stage + ")"), logged);

            Assert.NotNull(town);
            Assert.NotNull(Anvil.UxManager);
            Assert.True(Anvil.Session.BFID > 0);
            Assert.Equal(Anvil.Session.BFID, town.BFID);
            Assert.Equal(ProtoMap.HomeworldMap.PlacedBuildings.Count, town.Buildings.Count);
            Assert.Equal("zeus_town_hall_1", town.GetHeadquarters().ProtoBuilding.Name);
        }

        [Fact]
        public void ProcessBuilderCommand_RunsTheCommandOnTheTown_AndCallsBackWithTheResult()
        {
            RTSBuilderSim town = LoadTheGame(mServer);
            ProtoCard tower = RTSData.LoadedData.GetProtoObject<ProtoCard>("tower");
            List<BuilderUserCommand> told = new List<BuilderUserCommand>();
            Anvil.UxManager.OnUXBuilderCommand += told.Add;
            int before = town.Buildings.Count;
            RTSSession.ProcessResults results = null;

            BuyBuildingCommand buy = new BuyBuildingCommand(tower, new Vec2i16(16, 36));
            Anvil.UxManager.ProcessBuilderCommand(buy, result => results = result);

            Assert.Equal(before + 1, town.Buildings.Count);
            Assert.Equal(new Vec2i16(16, 36), town.Buildings[before].Position.ToVec2i16());
            Assert.Equal(new BuilderUserCommand[] { buy }, told);
            // Logged in, the command goes to the server, whose answer brings the callback.
            FramesUntil(() => results != null);
            Assert.True(results.SimProcessed);
            Assert.Null(results.ErrorCode);
            Assert.Contains(EngineLoop.Log, line => line.Contains("game/commands"));
        }

        [Fact]
        public void ProcessBuilderCommand_RefusesACommandWhoseRequirementsFail_WithItsErrorMessages()
        {
            RTSBuilderSim town = LoadTheGame(mServer);
            ProtoCard tower = RTSData.LoadedData.GetProtoObject<ProtoCard>("tower");
            // The defenses limit at town hall level 1 is four.
            for (int i = 0; i < 4; i++)
            {
                Anvil.UxManager.ProcessBuilderCommand(new BuyBuildingCommand(tower, new Vec2i16(16 + 3 * i, 36)));
            }
            List<BuilderUserCommand> told = new List<BuilderUserCommand>();
            Anvil.UxManager.OnUXBuilderCommand += told.Add;
            int before = town.Buildings.Count;
            RTSSession.ProcessResults results = null;

            Anvil.UxManager.ProcessBuilderCommand(new BuyBuildingCommand(tower, new Vec2i16(30, 36)), result => results = result);

            Assert.Equal(before, town.Buildings.Count);
            Assert.Empty(told);
            Assert.False(results.SimProcessed);
            List<string> errors = new BuyBuildingCommand(tower, new Vec2i16(30, 36)).EvaluateExecute(town).ErrorMessages;
            Assert.NotEmpty(errors);
            Assert.Equal(string.Join("\n", errors), results.GetJoinedErrorMessages());
            string refusal = Assert.Single(EngineLoop.Log, line => line.Contains("BuyBuildingCommand refused"));
            Assert.All(errors, error => Assert.Contains(error, refusal));
        }
    
        [Fact]
        public void LogIn_SavesTheNewPlayersTown_AndTheNextStartGetsItBack()
        {
            RTSBuilderSim first = LoadTheGame(mServer);
            RTSSession session = Anvil.Session;
            Response saved = null;
            session.GetTownUserInfoByBFID(session.BFID, res => saved = res);
            FramesUntil(() => saved != null);
            Assert.NotNull(((Dictionary<string, object>)((List<object>)saved.Data).Single())["data"]);

            // The player builds three towers: each command goes to the server with the town and its trophies.
            first.DirectlySetResource(RTSResource.trophies, FixedPointNumber.Create(100));
            int answered = 0;
            for (int i = 0; i < 3; i++)
            {
                Anvil.UxManager.ProcessBuilderCommand(new BuyBuildingCommand(RTSData.LoadedData.GetProtoObject<ProtoCard>("tower"), new Vec2i16(16 + 3 * i, 36)), result => answered++);
            }
            FramesUntil(() => answered == 3);
            object board = null;
            session.GetLeaderboard(false, data => board = data, null);
            FramesUntil(() => board != null);
            Assert.Equal(100L, ((Dictionary<string, object>)((List<object>)board).Single())["score"]);

            // The game starts again on the same device, which keeps its player id and token.
            string bfid = PlayerPrefs.GetString("BFID", null);
            string token = PlayerPrefs.GetString("BFToken", null);
            ResetTheGame();
            PlayerPrefs.SetString("BFID", bfid);
            PlayerPrefs.SetString("BFToken", token);
            RTSBuilderSim second = LoadTheGame(mServer);

            Assert.NotSame(first, second);
            Assert.Equal(first.BFID, second.BFID);
            Assert.Equal(first.Buildings.Select(b => (b.ProtoBuilding.Name, b.Position.ToVec2i16())), second.Buildings.Select(b => (b.ProtoBuilding.Name, b.Position.ToVec2i16())));
            Assert.Equal(ProtoMap.HomeworldMap.PlacedBuildings.Count + 3, second.Buildings.Count);
        }
    }
}
