using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using Xunit;

namespace Game.Tests.Town
{
    /// <summary>
    /// The rules the town's jobs rest on: storage caps, occupied cells, tasks finishing on time.
    /// </summary>
    [Collection("ProtoData")]
    public class TownRulesTests
    {
        [Fact]
        public void Resources_StopAtTheCap_UnlessIgnored_AndNeverGoBelowZero()
        {
            RTSBuilderSim sim = TownJobsTests.NewTown();
            FixedPointNumber cap = sim.GetResourceCap(RTSResource.gold);

            sim.AddResource(RTSResource.gold, cap + FixedPointNumber.Create(500), null, false);
            Assert.Equal(cap, sim.GetResourceAmount(RTSResource.gold));
            Assert.True(sim.WillResourcePutMeOverCap(FixedPointNumber.One, FixedPointNumber.Zero));

            // A grant that ignores the cap goes over it, and a later capped grant does not undo it.
            sim.AddResource(RTSResource.gold, FixedPointNumber.Create(100), null, true);
            sim.AddResource(RTSResource.gold, FixedPointNumber.Create(100), null, false);
            Assert.Equal(cap + FixedPointNumber.Create(100), sim.GetResourceAmount(RTSResource.gold));

            // Gems have no storage, so no cap.
            sim.AddResource(RTSResource.gems, FixedPointNumber.Create(100000), null, false);
            Assert.Equal(FixedPointNumber.Create(100000), sim.GetResourceAmount(RTSResource.gems));

            sim.AddResource(RTSResource.gems, FixedPointNumber.Create(-200000), null, false);
            Assert.Equal(FixedPointNumber.Zero, sim.GetResourceAmount(RTSResource.gems));
        }

        [Fact]
        public void Placement_IsRefusedOnOccupiedCells()
        {
            RTSBuilderSim sim = TownJobsTests.NewTown();
            ProtoBuilding tower = RTSData.LoadedData.GetProtoObject<ProtoBuilding>("tower_1");

            // The town hall stands on 24..27; a free spot inside the town is valid.
            Assert.False(sim.IsBuildingPositionValid(new Vec2i16(25, 25), tower));
            Assert.True(sim.IsBuildingPositionValid(new Vec2i16(16, 36), tower));
        }

        [Fact]
        public void Command_AtALaterTime_FinishesTheTasksDueBeforeIt()
        {
            RTSBuilderSim sim = TownJobsTests.NewTown();
            RTSBuilderObject mine = TownJobsTests.Find(sim, "gold_mine_1");
            RTSBuildingTaskCommand producing = mine.TaskCommand;

            // The mine fills at T0 + 2h; the collection is sent for T0 + 3h.
            CollectResourceCommand collect = new CollectResourceCommand(mine.InstanceID);
            collect.RealTime = TownJobsTests.T0.AddHours(3);
            Assert.True(sim.ProcessCommand(collect));

            Assert.Contains(producing, sim.RecentBuilderTaskCommandCompletions);
            Assert.Equal(TownJobsTests.T0.AddHours(3), sim.Now);
            Assert.Equal(FixedPointNumber.Create(1000), sim.GetResourceAmount(RTSResource.gold));
            // Collecting started a new production task, due two hours later.
            Assert.Equal(TownJobsTests.T0.AddHours(5), mine.TaskCommand.EndTime);
        }
    }
}
