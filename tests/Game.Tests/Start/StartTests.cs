using System;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Anvil;
using EVVONEX.Core.Loader;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Session;
using UnityEngine;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// The start as the host runs it: the loader's object in the scene and the frame loop, then a
    /// town command sent as the screens send it, through Anvil.UxManager.
    /// </summary>
    [Collection("EngineLoop")]
    public class StartTests : IDisposable
    {
        public StartTests()
        {
            EngineLoop.Reset();
            Anvil.BuilderSim = null;
            Anvil.UxManager = null;
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        private static RTSBuilderSim LoadTheGame()
        {
            new GameObject("Loader").AddComponent<RTSLoader>();
            for (int frame = 0; frame < 10; frame++)
            {
                EngineLoop.Step(1f / 30f);
            }

            return Anvil.BuilderSim;
        }

        [Fact]
        public void Loader_RunsItsStagesToFinished_AndLeavesTheTownOfTheDataFile()
        {
            RTSBuilderSim town = LoadTheGame();

            string[] stages = { "GAMEAWAKE", "LOCALPROTODATA", "LOGIN", "POSTLOGIN", "PRELOADING", "FINISHED" };
            List<string> logged = EngineLoop.Log.Where(line => line.StartsWith("LOADING... (")).ToList();
            Assert.Equal(stages.Select(stage => "LOADING... (" + stage + ")"), logged);

            Assert.NotNull(town);
            Assert.NotNull(Anvil.UxManager);
            Assert.Equal(ProtoMap.HomeworldMap.PlacedBuildings.Count, town.Buildings.Count);
            Assert.Equal("town_hall_1", town.GetHeadquarters().ProtoBuilding.Name);
        }

        [Fact]
        public void ProcessBuilderCommand_RunsTheCommandOnTheTown_AndCallsBackWithTheResult()
        {
            RTSBuilderSim town = LoadTheGame();
            ProtoCard tower = RTSData.LoadedData.GetProtoObject<ProtoCard>("tower");
            List<BuilderUserCommand> told = new List<BuilderUserCommand>();
            Anvil.UxManager.OnUXBuilderCommand += told.Add;
            int before = town.Buildings.Count;
            RTSSession.ProcessResults results = null;

            BuyBuildingCommand buy = new BuyBuildingCommand(tower, new Vec2i16(10, 30));
            Anvil.UxManager.ProcessBuilderCommand(buy, result => results = result);

            Assert.Equal(before + 1, town.Buildings.Count);
            Assert.Equal(new Vec2i16(10, 30), town.Buildings[before].Position.ToVec2i16());
            Assert.True(results.SimProcessed);
            Assert.Equal(new BuilderUserCommand[] { buy }, told);
        }

        [Fact]
        public void ProcessBuilderCommand_RefusesACommandWhoseRequirementsFail_WithItsErrorMessages()
        {
            RTSBuilderSim town = LoadTheGame();
            ProtoCard tower = RTSData.LoadedData.GetProtoObject<ProtoCard>("tower");
            List<BuilderUserCommand> told = new List<BuilderUserCommand>();
            Anvil.UxManager.OnUXBuilderCommand += told.Add;
            int before = town.Buildings.Count;
            // On the town hall's cells.
            Vec2i16 occupied = town.GetHeadquarters().Position.ToVec2i16();

            RTSSession.ProcessResults results = null;

            Anvil.UxManager.ProcessBuilderCommand(new BuyBuildingCommand(tower, occupied), result => results = result);

            Assert.Equal(before, town.Buildings.Count);
            Assert.Empty(told);
            Assert.False(results.SimProcessed);
            List<string> errors = new BuyBuildingCommand(tower, occupied).EvaluateExecute(town).ErrorMessages;
            Assert.NotEmpty(errors);
            Assert.Equal(string.Join("\n", errors), results.GetJoinedErrorMessages());
            string refusal = Assert.Single(EngineLoop.Log, line => line.Contains("BuyBuildingCommand refused"));
            Assert.All(errors, error => Assert.Contains(error, refusal));
        }
    }
}
