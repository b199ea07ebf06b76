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
    /// The battle the whole way through the game: the game started with the loader and the
    /// server stand-in, the town command that generates the battle sent through UxManager,
    /// UxManager.StartBattle showing it, the battle view running the sim each frame, and the end
    /// brought home to the town and the town shown again.
    /// </summary>
    [Collection("EngineLoop")]
    public class BattleGamePathTests : IDisposable
    {
        private readonly GameServer.Server mServer = new GameServer.Server();

        public BattleGamePathTests()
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

        [Fact]
        public void AIBattleOnCampaignMap_TroopsDestroyTheTown_VictoryWithStarsAndLootAppliedToTown()
        {
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            RTSBaseModeUX townMode = Anvil.ActiveUX;
            Assert.True(Anvil.UxManager.ProcessBuilderCommand(BattleJobsTests.CampaignBattleCommand(town)));
            Anvil.UxManager.StartBattle(town.GeneratedBattle, false);
            RTSBattleSim battle = Assert.IsType<RTSBattleModeUX>(Anvil.ActiveUX).mBattleSim;
            List<RTSSimEvent> events = new List<RTSSimEvent>();
            battle.OnSimEvent += events.Add;
            int buildings = battle.DefenderBuildingsRemaining;
            Vec2i16 landing = new Vec2i16(20, 2);

            // The player casts the warrior card whenever the mana allows; the view runs the sim.
            FixedPointNumber goldBefore = FixedPointNumber.Zero;
            long seedBefore = 0;
            for (int frame = 0; frame < 5000 && !battle.SimEndReached; frame++)
            {
                goldBefore = town.GetResourceAmount(RTSResource.gold);
                seedBefore = town.Rand.CurrentSeed;
                BattleJobsTests.CastWarriorIfTheManaAllows(battle);
                EngineLoop.Step(0.25f);
            }

            Assert.Equal(RTSBattleSim.BattleEndReason.AllBuildingsDestroyed, battle.EndReason);
            Assert.True(battle.Summary.AttackerWins);
            Assert.Equal(FixedPointNumber.One, battle.Summary.DamagePercent);
            Assert.Equal(buildings, battle.Summary.BuildingsDestroyed);
            Assert.True(battle.Summary.Stars >= 1);
            Assert.True(events.OfType<BattleCompletedEvent>().Single().Victorious);
            // The troops walked from the landing strip and struck.
            Assert.Contains(events, e => e is SummonUnitEvent);
            Assert.Contains(events, e => e is AttackEvent);
            Assert.Contains(battle.Units, u => u != null && u.Team == Team.Attacker && u.Position.ToVec2i16() != landing);

            // The battle's end was brought home in the frame it came: loot, the map's reward, the
            // gold of the stars' reward tables (rolled again from the town's random state before
            // that frame, in EndBattle's order: a won chest's contents are rolled into its slot,
            // not granted) and map progress.
            Assert.True(battle.TotalGoldRewarded > 0);
            Assert.Null(town.GeneratedBattle);
            EVVONEX.Core.Random rand = new EVVONEX.Core.Random(seedBefore);
            int tablesGold = 0;
            for (int star = 0; star < battle.Summary.Stars; star++)
            {
                foreach (RandomItemResult item in ((ProtoRandomTable)BattleJobsTests.CampaignMap.RewardTableIds[star].Proto).Roll(town, 1, false, false, false, rand))
                {
                    if (item.Type == ProtoRandomItem.ItemType.chest)
                    {
                        ((ProtoRandomTable)item.ProtoAsChest.ChestTableId.Proto).Roll(town, 1, false, false, false, rand);
                    }
                    else if (item.Type == ProtoRandomItem.ItemType.resource && item.ProtoAsResource.ResourceType == RTSResource.gold)
                    {
                        tablesGold += item.ItemQty;
                    }
                }
            }
            FixedPointNumber goldAfter = town.GetResourceAmount(RTSResource.gold);
            Assert.Equal(goldBefore + (FixedPointNumber)(battle.TotalGoldRewarded + tablesGold), goldAfter);
            Assert.Equal(battle.Summary.Stars, town.MapProgress[BattleJobsTests.CampaignMap.Id]);

            Anvil.UxManager.ReturnToBuilderAfterBattle();
            Assert.Same(townMode, Anvil.ActiveUX);
            Assert.Null(Anvil.BattleSim);
            Assert.Equal(goldAfter, town.GetResourceAmount(RTSResource.gold));
        }
    }
}
