using System;
using System.Collections.Generic;
using System.Linq;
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
    /// Battles as a new player plays them, the game started with the loader and the server
    /// stand-in: archers on the campaign map, a PvP attack on a town with a foundation, a scouted
    /// campaign battle left and then fought.
    /// </summary>
    [Collection("EngineLoop")]
    public class BattleAsPlayedTests : IDisposable
    {
        private readonly GameServer.Server mServer = new GameServer.Server();

        public BattleAsPlayedTests()
        {
            StartTests.ResetTheGame();
            Anvil.ActiveUX = null;
            mServer.Start(0);
        }

        public void Dispose()
        {
            StartTests.ResetTheGame();
            Anvil.ActiveUX = null;
            mServer.Dispose();
        }

        private static void Deck(RTSBuilderSim town, string name)
        {
            ProtoCard card = RTSData.LoadedData.GetProtoObject<ProtoCard>(name, false);
            town.Army.BattleDeck = new List<ProtoId> { card.Id };
            town.Army.BattleAbilities.Clear();
            town.Army.BattleAbilities.Add(new BattleCardData(new RuntimeCardReference(card, 1)));
        }

        /// <summary>Casts the deck's card on cell whenever the mana allows; the view runs the sim.</summary>
        private static void Fight(RTSBattleSim battle, Vec2i16 cell)
        {
            for (int frame = 0; frame < 2000 && !battle.SimEndReached; frame++)
            {
                if (battle.AttackingArmy.CanPayAbilityCost(0) && battle.Commands.Count == 0)
                {
                    BattleJobsTests.CastCard(battle, 0, cell);
                }

                EngineLoop.Step(0.25f);
            }

            Assert.True(battle.SimEndReached);
        }

        [Fact]
        public void ArchersOnTheCampaignMap_WalkIntoRangeAndShoot_TheTownFalls()
        {
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            StartPveBattleCommand command = BattleJobsTests.CampaignBattleCommand(town);
            Deck(town, "archer");
            Assert.True(Anvil.UxManager.ProcessBuilderCommand(command));
            Anvil.UxManager.StartBattle(town.GeneratedBattle, false);
            RTSBattleSim battle = Anvil.BattleSim;
            List<RTSSimEvent> events = new List<RTSSimEvent>();
            battle.OnSimEvent += events.Add;

            Fight(battle, new Vec2i16(20, 2));

            // The archers shot, and brought the town down.
            HashSet<int> archers = new HashSet<int>(battle.Units.Where(u => u != null && u.ProtoUnit.Name == "archer_1").Select(u => u.InstanceID));
            Assert.Contains(events.OfType<AttackEvent>(), e => archers.Contains(e.Attacker.UnitId));
            Assert.Equal(RTSBattleSim.BattleEndReason.AllBuildingsDestroyed, battle.EndReason);
        }

        [Fact]
        public void PvpAttackOnATownWithAFoundation_FoughtToTheEnd_ItsStarsAndTrophies()
        {
            // The opponent: another player on the server whose town cleared expansion land, now a bare foundation at (16,8), beside the town.
            RTSBuilderSim other = StartTests.LoadTheGame(mServer);
            RTSBuilderObject plot = other.Buildings.First(b => b.IsExpansionBlocker && b.Position.ToVec2i16() == new Vec2i16(16, 8));
            other.DirectlySetResource(RTSResource.gold, FixedPointNumber.Create(500));
            other.DirectlySetResource(RTSResource.wood, FixedPointNumber.Create(500));
            bool cleared = false;
            Anvil.UxManager.ProcessBuilderCommand(new ClearExpansionCommand(plot.InstanceID), result => cleared = result.SimProcessed);
            StartTests.FramesUntil(() => cleared);

            // A new player past the tutorial finds it (GetPvpOpponent), scouts it and starts with the overlay's command.
            StartTests.ResetTheGame();
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            Assert.True(Anvil.UxManager.ProcessBuilderCommand(new CheckForQuestsToActivateCommand()));
            Deck(town, "warrior");
            town.DirectlySetResource(RTSResource.trophies, FixedPointNumber.Create(100));
            Anvil.UxManager.GetPvpOpponent();
            StartTests.FramesUntil(() => Anvil.ActiveUX is RTSBattleModeUX);
            RTSBattleSim battle = Anvil.BattleSim;
            RTSBattleObject foundation = battle.DefenderUnits.Single(u => u.ProtoUnit.Name == "foundation_unit_1");
            bool started = false;
            Anvil.UxManager.StartBattleCommand(Anvil.UxManager.StartBattleCmd, () => started = true);
            StartTests.FramesUntil(() => started);

            // The warriors land beside the foundation.
            Fight(battle, new Vec2i16(12, 6));
            Anvil.UxManager.ReturnToBuilderAfterBattle();

            Assert.True(foundation.IsDead);
            Assert.Equal(RTSBattleSim.BattleEndReason.AllBuildingsDestroyed, battle.EndReason);
            Assert.Equal(3, battle.Summary.Stars);
            Assert.True(battle.Summary.TrophyDelta > 0);
            Assert.Equal(100 + battle.Summary.TrophyDelta, town.GetResourceAmount(RTSResource.trophies).ToInt());
            // The opponent is used up: Find Match looks for a new one, not the town just destroyed.
            Assert.Null(town.PopulatedPVPNode);
        }

        [Fact]
        public void ScoutedCampaignBattle_LeftDropsItFromTheTown_FoughtItRunsWithoutAsserts()
        {
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            StartPveBattleCommand command = BattleJobsTests.CampaignBattleCommand(town);
            ProtoMap map = BattleJobsTests.CampaignMap;

            // CampaignMenu's scouting: the map's town shown, left with the overlay's home button.
            Anvil.UxManager.StartBattle(GeneratedBattle.CreatePve(town, OpponentBuilderData.CreateFromSim(RTSBuilderSim.CreateBuilderFromMap(map, new EVVONEX.Core.Random(), new EVVONEX.Core.Random())), town.Army, true, 0, true));
            Assert.NotNull(town.GeneratedBattle);
            Anvil.BattleSim.ReturnFromScouting();
            StartTests.FramesUntil(() => !(Anvil.ActiveUX is RTSBattleModeUX));
            Assert.Null(town.GeneratedBattle);

            // Fought: each attacker is tracked once by its target and every attack has its look.
            List<string> asserts = new List<string>();
            var previous = BFDebug.ClientAssertCallback;
            BFDebug.ClientAssertCallback = message => asserts.Add(message);
            try
            {
                Assert.True(Anvil.UxManager.ProcessBuilderCommand(command));
                Anvil.UxManager.StartBattle(town.GeneratedBattle, false);
                Fight(Anvil.BattleSim, new Vec2i16(20, 2));
            }
            finally
            {
                BFDebug.ClientAssertCallback = previous;
            }

            Assert.Equal(RTSBattleSim.BattleEndReason.AllBuildingsDestroyed, Anvil.BattleSim.EndReason);
            Assert.Empty(asserts);
        }
    }
}
