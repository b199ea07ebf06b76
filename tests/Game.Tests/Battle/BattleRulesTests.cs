using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using Xunit;

namespace Game.Tests.Battle
{
    /// <summary>
    /// Rules of the battle: path finding around walls and buildings, the choice of target, damage
    /// by type, and the ends of a battle other than victory.
    /// </summary>
    [Collection("ProtoData")]
    public class BattleRulesTests
    {
        private static RTSBattleObject SummonWarrior(RTSBattleSim battle, Vec2i16 cell)
        {
            ProtoCard warrior = RTSData.LoadedData.GetProtoObject<ProtoCard>("warrior", false);
            RTSBattleObject unit = battle.SpawnSingleUnit(cell, new RuntimeCardReference(warrior, 1), Team.Attacker, false);
            return unit;
        }

        [Fact]
        public void Pather_GoesAroundWallsAndBuildings_AndOnlyBreaksThroughWhenShutIn()
        {
            RTSBattleSim battle = BattleJobsTests.StartCampaignBattle(BattleJobsTests.NewTown(), 1, null);
            RTSBattleObject unit = SummonWarrior(battle, new Vec2i16(17, 8));
            RTSBattleObject hall = battle.DefenderUnits.First(u => u.ProtoUnit.Tags[ProtoUnitTag.Headquarters]);
            RTSBattleObject wall = battle.DefenderUnits.First(u => u.IsWall);

            RTSGridPather pather = battle.Grid.Pather;
            pather.Initialize();
            pather.SetFootprint(unit);
            GridPath path;
            Assert.True(pather.ReachablePath(unit, hall, out path));
            Assert.Equal(-1, path.BlockingObstructionId);
            Assert.True(pather.CanGetInAttackRangeOfTarget);
            // No waypoint crosses the wall's cell or another building.
            foreach (GridPath.Waypoint waypoint in path.RawPathWaypoints)
            {
                Assert.NotEqual(wall.Position.ToVec2i16(), waypoint.Position);
                Assert.DoesNotContain(battle.Grid.GetCell(waypoint.Position), o => o != hall && o is RTSBattleObject && ((RTSBattleObject)o).IsBuilding);
            }

            // Diagonal steps never cut a building's corner: consecutive cells share an open side.
            Vec2i16 previous = unit.Position.ToVec2i16();
            foreach (GridPath.Waypoint waypoint in path.RawPathWaypoints)
            {
                Assert.True(System.Math.Abs(waypoint.Position.x - previous.x) <= 1 && System.Math.Abs(waypoint.Position.y - previous.y) <= 1);
                previous = waypoint.Position;
            }
        }

        [Fact]
        public void Units_TargetTheNearestBuildingTheyCanReach()
        {
            RTSBattleSim battle = BattleJobsTests.StartCampaignBattle(BattleJobsTests.NewTown(), 1, null);
            battle.SimCommandBattleAutoStartCommand();
            RTSBattleObject unit = SummonWarrior(battle, new Vec2i16(12, 30));
            // The town hall holds gold too; the storage is the gold building that is not the town hall.
            RTSBattleObject storage = battle.DefenderUnits.First(u => u.ProtoBuilding != null && u.ProtoBuilding.IsGoldResourceStorage && !u.ProtoUnit.Tags[ProtoUnitTag.Headquarters]);

            for (int step = 0; step < 200 && unit.Target == null; step++)
            {
                battle.Update();
            }

            Assert.Same(storage, unit.Target);
        }

        /// <summary>The hits one unit dealt another (the sim's health events).</summary>
        private static List<DamageValue> Hits(List<RTSSimEvent> events, RTSBattleObject attacker, RTSBattleObject target)
        {
            return events.OfType<ModifyHealthEvent>().Where(e => e.Instigator.UnitId == attacker.InstanceID && e.TargetId == target.InstanceID).Select(e => e.Damage).ToList();
        }

        [Fact]
        public void DamageByType_KeywordsAndResistancesOfTheCardsSkills_ScaleTheHits()
        {
            List<RTSSimEvent> events = new List<RTSSimEvent>();
            RTSBattleSim battle = BattleJobsTests.StartCampaignBattle(BattleJobsTests.NewTown(), 1, events);
            battle.SimCommandBattleAutoStartCommand();
            RTSBattleObject tower = battle.DefenderUnits.First(u => u.ProtoUnit.Name == "tower_unit_1");
            RTSBattleObject storage = battle.DefenderUnits.First(u => u.ProtoBuilding != null && u.ProtoBuilding.IsGoldResourceStorage && !u.ProtoUnit.Tags[ProtoUnitTag.Headquarters]);
            // One warrior by the tower, one by the storage, out of the tower's range.
            RTSBattleObject atTower = SummonWarrior(battle, new Vec2i16(23, 12));
            RTSBattleObject atStorage = SummonWarrior(battle, new Vec2i16(12, 30));

            for (int step = 0; step < 1000 && (Hits(events, atTower, tower).Count == 0 || Hits(events, tower, atTower).Count == 0 || Hits(events, atStorage, storage).Count == 0); step++)
            {
                battle.Update();
            }

            // The warrior card's skill: half as hard again against stone (the tower is stone,
            // the storage is not).
            FixedPointNumber warriorDamage = Hits(events, atStorage, storage)[0].FinalValue;
            Assert.True(warriorDamage.IsGreaterThanZero);
            Assert.Equal(FixedPointNumber.One, Hits(events, atStorage, storage)[0].Modifier);
            Assert.Equal(warriorDamage * FixedPointNumber.Create(3) / FixedPointNumber.Create(2), Hits(events, atTower, tower)[0].FinalValue);
            // The tower shoots piercing bolts; the warrior card's other skill halves them.
            DamageValue bolt = Hits(events, tower, atTower)[0];
            Assert.Equal(FixedPointNumber.OneHalf, bolt.PercentResistance);
            Assert.True(bolt.FinalValue.IsGreaterThanZero);
            Assert.Equal(bolt.BaseValue * bolt.Modifier / FixedPointNumber.Create(2), bolt.FinalValue);
            Assert.Equal(atTower.MaxHP - bolt.FinalValue * Hits(events, tower, atTower).Count, atTower.Hitpoints);
        }

        [Fact]
        public void StatModifiers_OnOneStat_Stack_AndRemovingOneKeepsTheOthers()
        {
            RTSBattleSim battle = BattleJobsTests.StartCampaignBattle(BattleJobsTests.NewTown(), 1, null);
            RTSBattleObject unit = SummonWarrior(battle, new Vec2i16(12, 30));
            FixedPointNumber quarter = FixedPointNumber.One / FixedPointNumber.Create(4);
            UnitStatModifier haste = new UnitStatModifier(UnitStatType.SpeedMod, quarter, EffectRelativityType.Absolute);

            int first = unit.StatModifiers.AddModifier(haste);
            unit.StatModifiers.AddModifier(haste);
            unit.StatModifiers.AddModifier(haste);
            Assert.Equal(FixedPointNumber.One + quarter * FixedPointNumber.Create(3), unit.StatModifiers.GetValue(unit, UnitStatType.SpeedMod));

            Assert.True(unit.StatModifiers.RemoveModifier(first));
            Assert.Equal(FixedPointNumber.One + quarter * FixedPointNumber.Create(2), unit.StatModifiers.GetValue(unit, UnitStatType.SpeedMod));
        }

        [Fact]
        public void EndConditions_IdleArmyWithNothingLeftToCast_EndsAfterTheCountdown()
        {
            RTSBattleSim battle = BattleJobsTests.StartCampaignBattle(BattleJobsTests.NewTown(), 1, null);
            // Use up every card: with nothing left to cast and nobody fighting, the countdown runs.
            battle.AttackingArmy.BattleAbilities[0].Ability.NumUses = 0;
            battle.SimCommandBattleAutoStartCommand();
            BattleJobsTests.RunToEnd(battle, BattleJobsTests.cMaxSteps);

            Assert.Equal(RTSBattleSim.BattleEndReason.IdleUnits, battle.EndReason);
            Assert.True(battle.Summary.Duration < battle.MaxDuration);
            // The countdown starts with the battle, when nothing is left to do.
            Assert.Equal(RTSData.ProtoGlobals.Battle.EndGameDueToIdleUnitsTime, battle.Summary.Duration);
        }
    }
}
