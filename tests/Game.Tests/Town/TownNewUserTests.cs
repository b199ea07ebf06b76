using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EVVONEX.Anvil;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Session;
using EVVONEX.UX.RTS;
using Game.Tests.Start;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Town
{
    /// <summary>
    /// The town tried from the start as a new user would: the loader to FINISHED on the server
    /// stand-in, then the town's jobs as its screens send them (the view, Anvil.UxManager).
    /// </summary>
    [Collection("EngineLoop")]
    public class TownNewUserTests : IDisposable
    {
        private readonly GameServer.Server mServer = new GameServer.Server();

        public TownNewUserTests()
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

        /// <summary>
        /// What the overlay's prefab would give the view: the overlay with its confirm/cancel panel
        /// (its fade, wall panel and texts) and the buttons it hides while placing, and the terrain
        /// readied. Held inactive, as the stand-in can't run the whole HUD.
        /// </summary>
        private static BuilderOverlay OverlayOf(RTSBuildModeUX mode)
        {
            GameObject panel = new GameObject("ConfirmCancel");
            ConfirmCancel confirm = panel.AddComponent<ConfirmCancel>();
            confirm.ConfirmFade = new GameObject("ConfirmFade");
            confirm.WallBuildingPanel = new GameObject("WallBuildingPanel");
            confirm.Cap = new GameObject("Cap").AddComponent<Text>();
            confirm.Cost = new GameObject("Cost").AddComponent<Text>();
            confirm.InvalidText = new GameObject("InvalidText").AddComponent<Text>();
            confirm.ConfirmFade.transform.SetParent(panel.transform);

            GameObject go = new GameObject("BuilderOverlay");
            go.SetActive(false);
            BuilderOverlay overlay = go.AddComponent<BuilderOverlay>();
            overlay.ConfirmCancelPrefab = panel;
            overlay.ButtonsToDisableWhenBuilding = new GameObject[0];
            overlay.GuildWarButton = new GameObject("GuildWarButton").AddComponent<BFButton>();
            overlay.GuildWarButtonShadow = new GameObject("GuildWarButtonShadow");
            // Its Setup (which needs the whole HUD) would set these two.
            typeof(BuilderOverlay).GetField("mBuildMode", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(overlay, mode);
            typeof(BuilderOverlay).GetField("mTerrainVisual", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(overlay, mode.TerrainVisual);
            mode.SetOverlayDialog(overlay);
            // The terrain's grid, as the overlay's first focus readies it.
            mode.TerrainVisual.Initialize();
            return overlay;
        }

        [Fact]
        public void PlaceFromTheView_ConfirmOnAFreeCellBuys_OnTheTownHallOrOnTheShoreIsRefused()
        {
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            RTSBuildModeUX mode = Assert.IsType<RTSBuildModeUX>(Anvil.ActiveUX);
            BuilderOverlay overlay = OverlayOf(mode);
            ProtoCard tower = RTSData.LoadedData.GetProtoObject<ProtoCard>("tower");
            ProtoBuilding tower1 = RTSData.LoadedData.GetProtoObject<ProtoBuilding>("tower_1");
            Vec2i16 free = new Vec2i16(16, 36);
            int before = town.Buildings.Count;

            // The card's button puts the preview on the map and opens its panel.
            mode.PlaceUXObjectBeforeBuild(tower1.Id, free, tower.Id);
            ConfirmCancel confirm = overlay.GetComponentInChildren<ConfirmCancel>(true);
            RTSBuilderObjectUX preview = confirm.Building;

            // Dragged onto the town hall, the view's own check refuses it.
            preview.SetGridPositionInternal(town.GetHeadquarters().Position.ToVec2i16());
            confirm.ClickConfirm();
            Assert.Equal(before, town.Buildings.Count);

            // On the shore, its gutter over the sea, where the town's placement rule says no, it is refused too.
            Vec2i16 shore = new Vec2i16(6, 6);
            Assert.False(town.IsBuildingPositionValid(shore, tower1));
            preview.SetGridPositionInternal(shore);
            confirm.ClickConfirm();
            Assert.Equal(before, town.Buildings.Count);

            // Back on free ground the confirm buys it there.
            preview.SetGridPositionInternal(free);
            confirm.ClickConfirm();
            Assert.Equal(before + 1, town.Buildings.Count);
            Assert.Equal("tower_1", town.Buildings[before].ProtoBuilding.Name);
            Assert.Equal(free, town.Buildings[before].Position.ToVec2i16());
            Assert.False(overlay.ConfirmCancelOpen);
        }

        [Fact]
        public void BuyResourcesWithGems_CostsFromTheConversionTables_RefusedWithTooFewGems()
        {
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            FixedPointNumber wood = town.GetResourceAmount(RTSResource.wood);
            town.DirectlySetResource(RTSResource.gems, FixedPointNumber.Create(1));

            // 300 wood on the gold table (100 for 1, 1000 for 5): 1 + 4 * 200 / 900, rounded: 2.
            Assert.False(Anvil.UxManager.ProcessBuilderCommand(new BuyResourcesCommand(RTSResource.wood, FixedPointNumber.Create(300))));
            Assert.Equal(wood, town.GetResourceAmount(RTSResource.wood));

            town.DirectlySetResource(RTSResource.gems, FixedPointNumber.Create(20));
            Assert.True(Anvil.UxManager.ProcessBuilderCommand(new BuyResourcesCommand(RTSResource.wood, FixedPointNumber.Create(300))));
            Assert.Equal(wood + FixedPointNumber.Create(300), town.GetResourceAmount(RTSResource.wood));
            Assert.Equal(FixedPointNumber.Create(18), town.GetResourceAmount(RTSResource.gems));

            // The gem dialog's several resources at once: 300 wood (2) and 10 keys (40 on the keys table).
            List<int> resources = new List<int> { (int)RTSResource.wood, (int)RTSResource.keys };
            List<FixedPointNumber> amounts = new List<FixedPointNumber> { FixedPointNumber.Create(300), FixedPointNumber.Create(10) };
            Assert.False(Anvil.UxManager.ProcessBuilderCommand(new BuyMultipleResourcesCommand(resources, amounts)));
            town.DirectlySetResource(RTSResource.gems, FixedPointNumber.Create(42));
            Assert.True(Anvil.UxManager.ProcessBuilderCommand(new BuyMultipleResourcesCommand(resources, amounts)));
            Assert.Equal(FixedPointNumber.Zero, town.GetResourceAmount(RTSResource.gems));
            Assert.Equal(FixedPointNumber.Create(10), town.GetResourceAmount(RTSResource.keys));
        }

        [Fact]
        public void ClearExpansion_OnlyBesideTheTown_AndWithWallsUpTheWallsMoveOut()
        {
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            ProtoId wallCard = RTSData.LoadedData.GetProtoObject<ProtoCard>("wall").Id;
            Assert.True(town.ProcessCommand(new DebugAddCardCommand(wallCard, 1)));
            Assert.True(Anvil.UxManager.ProcessBuilderCommand(new SocketWallCardCommand(town.CardManager.GetFirstInstanceofProtoID(wallCard).CardId)));
            int northWall = town.Buildings.Where(b => b.IsWall).Min(b => b.Position.ToVec2i16().y);
            town.DirectlySetResource(RTSResource.gold, FixedPointNumber.Create(600));
            town.DirectlySetResource(RTSResource.wood, FixedPointNumber.Create(600));
            RTSBuilderObject corner = town.Buildings.First(b => b.IsExpansionBlocker && b.Position.ToVec2i16() == new Vec2i16(8, 8));
            RTSBuilderObject beside = town.Buildings.First(b => b.IsExpansionBlocker && b.Position.ToVec2i16() == new Vec2i16(16, 8));

            // The corner plot touches the town only at a corner.
            RTSSession.ProcessResults refused = null;
            Anvil.UxManager.ProcessBuilderCommand(new ClearExpansionCommand(corner.InstanceID), r => refused = r);
            Assert.False(refused.SimProcessed);
            Assert.Contains("Expansion does not border the town.", refused.GetJoinedErrorMessages());

            // The plot beside it is cleared, sent to the server, and the walls go round it.
            RTSSession.ProcessResults results = null;
            Anvil.UxManager.ProcessBuilderCommand(new ClearExpansionCommand(beside.InstanceID), r => results = r);
            StartTests.FramesUntil(() => results != null);
            Assert.True(results.SimProcessed);
            Assert.Equal("foundation_1", beside.ProtoBuilding.Name);
            Assert.True(town.Buildings.Where(b => b.IsWall).Min(b => b.Position.ToVec2i16().y) < northWall);
        }

        [Fact]
        public void TheView_HandlesEveryEventOfAFrame_WithoutTheScreensPieces()
        {
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            RTSBuildModeUX mode = Assert.IsType<RTSBuildModeUX>(Anvil.ActiveUX);
            ProtoCard tower = RTSData.LoadedData.GetProtoObject<ProtoCard>("tower");
            int before = town.Buildings.Count;

            for (int i = 0; i < 4; i++)
            {
                Assert.True(Anvil.UxManager.ProcessBuilderCommand(new BuyBuildingCommand(tower, new Vec2i16(16 + 3 * i, 36))));
            }
            EngineLoop.Step(1f / 30f);

            Assert.All(town.Buildings.Skip(before), b => Assert.Same(b, mode.GetBuildingByInstanceID(b.InstanceID).SimObject));
        }
    }
}
