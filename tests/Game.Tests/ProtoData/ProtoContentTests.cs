/*
 * Checks content read from the shipped proto database: the homeworld map's size, zones and placed
 * town hall, and a campaign map's campaign and stars. It also covers the cell masks for landing
 * troops and placing buildings, a building card's levels, player ranks by XP and grantable cards
 * by rarity. Load takes the lock the loading tests use, so loads never overlap.
 */
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using Xunit;

namespace Game.Tests.ProtoData
{
    /// <summary>
    /// The shipped content as the town and the battles read it: maps, buildings, cards and ranks.
    /// </summary>
    public class ProtoContentTests
    {
        static ProtoDatabase Load()
        {
            lock (ProtoDataLoadingTests.LoadLock)
            {
                return RTSData.Load();
            }
        }

        [Fact]
        public void HomeMap_HasItsGridZonesAndPlacedBuildings_ResolvedAcrossCategories()
        {
            var data = Load();
            // HomeworldMap is read through a static, so it is taken after Load.
            var home = ProtoMap.HomeworldMap;

            Assert.Equal("homeworld", home.Name);
            Assert.Equal(new Vec2i16(48, 48), home.MapSize);
            Assert.Equal(6, home.GridZoneIds.Count);
            var townHall = home.PlacedBuildings[0];
            // A placed building resolves both its building proto and its card proto, which live in
            // different categories.
            Assert.Equal("zeus_town_hall_1", townHall.RuntimeCardReference.ProtoBuilding.Name);
            Assert.Equal("town_hall", townHall.RuntimeCardReference.CardProto.Name);
            Assert.Equal(new Vec2i16(24, 24), townHall.Position);
            // The campaign map names its campaign, rewards and star conditions.
            var camp = data.GetProtoObject<ProtoMap>("bandit_camp");
            Assert.Equal("greek_isles", camp.GetCampaign().Name);
            Assert.Equal(3, camp.StarConditions.Count);
            Assert.Equal(ProtoMap.StarConditionType.Quick, camp.StarConditions[1].Type);
        }

        [Fact]
        public void CampaignMap_LandsTroopsOnlyOnItsShoreStrip()
        {
            var camp = Load().GetProtoObject<ProtoMap>("bandit_camp");

            // One bit per map cell; the call sets the bits of the landing cells.
            var cells = new BitSet(camp.CellCountTotal);
            camp.DeploymentSetLandZoneCells(cells);

            // The landing strip is the first six rows; the defenders' town is not a landing zone.
            Assert.Equal(40 * 6, cells.Cardinality);
            Assert.True(camp.TestCellsIntersection(new Vec2i16(20, 2), new Vec2i16(1, 1), cells));
            Assert.False(camp.TestCellsIntersection(new Vec2i16(19, 21), new Vec2i16(1, 1), cells));
        }

        [Fact]
        public void BuildingPlacement_OnTheHomeMap_LeavesOutTheUnbuildableSea()
        {
            var data = Load();
            var home = ProtoMap.HomeworldMap;
            var mine = data.GetProtoObject<ProtoBuilding>("gold_mine_1");

            // Passed as null by ref; the setup call allocates the set.
            BitSet cells = null;
            home.SetupBuildingPlacementCells(mine, ref cells);
            home.ConstrainBuildingPlacementCellsToBuildableZones(mine, cells);

            // The island is the 41x41 cells from 6 to 46; the sea and shore around it are not.
            Assert.Equal(41 * 41, cells.Cardinality);
            // Full intersection needs every footprint cell to be set, while TestCellsIntersection
            // needs only one. The last two placements run past row or column 46, off the island.
            Assert.True(home.TestCellsFullyIntersect(new Vec2i16(24, 24), mine.Footprint, cells));
            Assert.False(home.TestCellsIntersection(new Vec2i16(10, 0), new Vec2i16(3, 6), cells));
            Assert.False(home.TestCellsFullyIntersect(new Vec2i16(10, 45), mine.Footprint, cells));
            Assert.False(home.TestCellsFullyIntersect(new Vec2i16(46, 10), mine.Footprint, cells));
        }

        [Fact]
        public void Building_UpgradesThroughItsLevels_AndItsCardNamesTheFirst()
        {
            var data = Load();
            var card = data.GetProtoObject<ProtoCard>("gold_mine");

            // Levels count from 1; the cast is needed because the level's proto comes back as a
            // base type.
            var first = (ProtoBuilding)card.GetProtoForLvl(1);
            var second = (ProtoBuilding)card.GetProtoForLvl(2);
            // An Id's TypeIndex and Index locate the same object in the per-type instance list.
            Assert.Same(data.GetProtoObject<ProtoBuilding>("gold_mine_1"), data.GetProtoInstances(first.Id.TypeIndex)[first.Id.Index]);
            Assert.Equal("gold_mine_1", first.Name);
            Assert.Equal("gold_mine_2", second.Name);
            Assert.True(first.IsProducer);
            Assert.Equal(RTSResource.gold, first.ProductionResource);
            Assert.True(data.GetProtoObject<ProtoBuilding>("gold_storage_1").IsGoldResourceStorage);
            Assert.Equal("Gold Mine", data.GetProtoCardUXForCard(card.Id).FriendlyName.ToString());
        }

        [Fact]
        public void PlayerRanks_AreFoundByXp_AndGrantableCardsByRarity()
        {
            var data = Load();

            // Ranks by XP threshold: 0 is rank 1, 150 is rank 2, and 300 starts rank 3, the last,
            // so no next rank follows it.
            Assert.Equal(1, data.GetPlayerRankForXp(0).Level);
            Assert.Equal(2, data.GetPlayerRankForXp(150).Level);
            Assert.Equal(3, data.GetNextPlayerRankForXp(150).Level);
            Assert.Null(data.GetNextPlayerRankForXp(300));
            Assert.Equal(300, data.GetMinXpForPlayerLevel(3));
            // The town hall card is common but not grantable, so chests never roll it.
            var common = data.GetRarityCards(data.GetProtoObject<ProtoCardRarity>("common"));
            Assert.DoesNotContain(data.GetProtoObject<ProtoCard>("town_hall"), common);
            Assert.Contains(data.GetProtoObject<ProtoCard>("warrior"), common);
        }
    }
}
