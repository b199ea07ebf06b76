using System;
using System.Collections.Generic;
using EVVONEX.Anvil;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.UX.RTS;
using Game.Tests.Start;
using UnityEngine;
using Xunit;

namespace Game.Tests.Battle
{
    /// <summary>
    /// The game started with the loader and the server stand-in: a PvP opponent found through
    /// UxManager.GetPvpOpponent, scouted and attacked (its start command, as the overlay's button
    /// sends it), the trophies changed; a recorded battle played back by StartBattleReplay.
    /// </summary>
    [Collection("EngineLoop")]
    public class BattlePvpReplayTests : IDisposable
    {
        private readonly GameServer.Server mServer = new GameServer.Server();

        public BattlePvpReplayTests()
        {
            StartTests.ResetTheGame();
            Anvil.ActiveUX = null;
            Anvil.BattleReplay = null;
            mServer.Start(0);
        }

        public void Dispose()
        {
            StartTests.ResetTheGame();
            Anvil.ActiveUX = null;
            Anvil.BattleReplay = null;
            mServer.Dispose();
        }

        private static void WarriorDeck(RTSBuilderSim town)
        {
            ProtoCard warrior = RTSData.LoadedData.GetProtoObject<ProtoCard>("warrior", false);
            town.Army.BattleDeck = new List<ProtoId> { warrior.Id };
            town.Army.BattleAbilities.Clear();
            town.Army.BattleAbilities.Add(new BattleCardData(new RuntimeCardReference(warrior, 1)));
        }

        /// <summary>Casts the warrior card on the landing strip a few times, then frames to the end.</summary>
        private static void Fight(RTSBattleSim battle)
        {
            for (int frame = 0; frame < 3000 && !battle.SimEndReached; frame++)
            {
                if (frame % 60 == 0 && frame < 400 && !battle.IsReplay && battle.AttackingArmy.CanPayAbilityCost(0))
                {
                    BattleJobsTests.CastCard(battle, 0, new Vec2i16(20, 2));
                }

                if (frame == 600 && !battle.IsReplay)
                {
                    battle.SimCommandExitBattle();
                }

                EngineLoop.Step(1f / 30f);
            }

            Assert.True(battle.SimEndReached);
        }

        [Fact]
        public void PvpOpponent_FoundScoutedAndAttacked_TheTrophiesChange()
        {
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            // The tutorial quest, done at once on the home map, opens multiplayer.
            Assert.True(Anvil.UxManager.ProcessBuilderCommand(new CheckForQuestsToActivateCommand()));
            Assert.True(town.QuestManager.IsFTUEComplete);
            WarriorDeck(town);
            town.DirectlySetResource(RTSResource.trophies, FixedPointNumber.Create(100));

            Anvil.UxManager.GetPvpOpponent();
            StartTests.FramesUntil(() => Anvil.ActiveUX is RTSBattleModeUX);

            // Scouting: the opponent's town is shown and the battle waits for its start command.
            RTSBattleSim battle = Anvil.BattleSim;
            Assert.True(battle.GeneratedBattle.IsPvp);
            Assert.Same(town.GeneratedBattle, battle.GeneratedBattle);
            Assert.IsType<StartScoutedBattleCommand>(Anvil.UxManager.StartBattleCmd);
            Assert.True(battle.DefenderBuildingsRemaining > 0);

            bool started = false;
            Anvil.UxManager.StartBattleCommand(Anvil.UxManager.StartBattleCmd, () => started = true);
            StartTests.FramesUntil(() => started);
            Assert.Null(Anvil.UxManager.StartBattleCmd);
            Fight(battle);

            Anvil.UxManager.ReturnToBuilderAfterBattle();
            Assert.Null(town.GeneratedBattle);
            Assert.NotEqual(0, battle.Summary.TrophyDelta);
            Assert.Equal(100 + battle.Summary.TrophyDelta, town.GetResourceAmount(RTSResource.trophies).ToInt());
        }

        [Fact]
        public void RecordedBattle_ReplaysToTheSameSummary()
        {
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            BattleJobsTests.StartCampaignBattle(town, 42, null);
            Anvil.UxManager.StartBattle(town.GeneratedBattle, false);
            RTSBattleSim fought = Anvil.BattleSim;
            Fight(fought);
            BattleSummary summary = fought.Summary;
            Anvil.UxManager.ReturnToBuilderAfterBattle();
            BattleSimReplay replay = Anvil.BattleReplay;
            Assert.NotNull(replay);

            Anvil.UxManager.StartBattleReplay(replay, "last");
            RTSBattleSim played = Anvil.BattleSim;
            Assert.True(played.IsReplay);
            // The replay's overlay starts it (its play button).
            Anvil.TryToStartReplay();
            Fight(played);

            Assert.Equal(fought.EndReason, played.EndReason);
            Assert.Equal(summary.Duration, played.Summary.Duration);
            Assert.Equal(summary.Stars, played.Summary.Stars);
            Assert.Equal(summary.DamagePercent, played.Summary.DamagePercent);
            Assert.Equal(summary.BuildingsDestroyed, played.Summary.BuildingsDestroyed);
            Assert.Equal(summary.GoldLooted, played.Summary.GoldLooted);
            // The same troops came down: the film's casts ran again.
            Assert.Equal(fought.Units.Count, played.Units.Count);
        }
    }
}
