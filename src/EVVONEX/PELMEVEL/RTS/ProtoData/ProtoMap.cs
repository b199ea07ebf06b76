using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    /// <summary>
    /// A battle or town map: its grid (cells indexed row by row, x + y * GridWidth), the grid
    /// zones laid on it and the buildings placed on it, and for campaign maps the campaign,
    /// unlock, rewards, attack cost and star conditions.
    /// </summary>
    [ProtoDataCategoryName("maps")]
    public sealed class ProtoMap : ProtoBase
    {
        public enum StarConditionType
        {
            Destruction,
            Quick,
            Kill,
        }

        /// <summary>
        /// One star of a campaign map: the destruction percent, the seconds to win within, or the
        /// unit tags to kill.
        /// </summary>
        public sealed class StarConditionData : IStreamSerializable
        {
            public StarConditionType Type;
            public int ParamNumeric;
            public BitVector64 ParamBitVector;

            public void Save(BinaryWriter writer)
            {
                writer.Write7BitEncodedInt32((int)Type);
                writer.Write7BitEncodedInt32(ParamNumeric);
                writer.Write<BitVector64>(ParamBitVector);
            }

            public void Load(BinaryReader reader)
            {
                Type = (StarConditionType)reader.Read7BitEncodedInt32();
                ParamNumeric = reader.Read7BitEncodedInt32();
                ParamBitVector = reader.Read<BitVector64>();
            }
        }

        /// <summary>
        /// A building the map starts with: its card at a star level, and its lowest cell.
        /// </summary>
        public sealed class BuildingPlacementData : IStreamSerializable
        {
            public RuntimeCardReference RuntimeCardReference;
            public Vec2i16 Position;

            public void Save(BinaryWriter writer)
            {
                writer.Write<RuntimeCardReference>(RuntimeCardReference);
                writer.Write<Vec2i16>(Position);
            }

            public void Load(BinaryReader reader)
            {
                RuntimeCardReference = reader.Read<RuntimeCardReference>();
                Position = reader.Read<Vec2i16>();
            }
        }

        bool mIsHomeworld;
        int mGridWidth;
        int mGridHeight;

        public List<ProtoId> GridZoneIds = new List<ProtoId>();
        public List<BuildingPlacementData> PlacedBuildings = new List<BuildingPlacementData>();

        public ProtoId CampaignId;
        public ProtoId RequiredUnlockMapId;
        public FVector3 WorldMapPosition;
        public int PipSlot;
        public bool Visible;
        public LocalizedString FriendlyName = LocalizedString.Uninitialized;
        public LocalizedString FriendlyDescription = LocalizedString.Uninitialized;
        public string GodName = string.Empty;
        public int PlayerRank;

        public int PlayerXPReward;
        public int SecondaryPlayerXPReward;
        public RTSResource ResourceToReward;
        public int ResourceReward;
        public int ResourceReward2;
        public int SecondaryResourceReward;
        public int SecondaryResourceReward2;
        public List<ProtoId> RewardTableIds = new List<ProtoId>();
        public List<ProtoId> SecondaryRewardTableIds = new List<ProtoId>();
        public RTSResource ResourceToAttack;
        public int CostToAttack;
        public List<StarConditionData> StarConditions = new List<StarConditionData>();

        public string TipOfTheDay = string.Empty;
        public LocalizedString TipsText = LocalizedString.Uninitialized;
        public string TipsImage = string.Empty;
        public string TipsButtonImage = string.Empty;
        public string VSImage = string.Empty;

        /// <summary>
        /// The player's own town map: the first loaded map marked as the homeworld.
        /// </summary>
        public static ProtoMap HomeworldMap
        {
            get
            {
                foreach (ProtoMap map in RTSData.LoadedData.GetProtoInstances<ProtoMap>())
                {
                    if (map.mIsHomeworld)
                    {
                        return map;
                    }
                }
                BFDebug.Assert("No homeworld map loaded");
                return null;
            }
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);

            mIsHomeworld = reader.ReadBoolean();
            mGridWidth = reader.ReadPositiveInt32();
            mGridHeight = reader.ReadPositiveInt32();
            GridZoneIds = reader.ReadList(GridZoneIds);
            PlacedBuildings = reader.ReadList(PlacedBuildings);

            CampaignId = reader.Read<ProtoId>();
            RequiredUnlockMapId = reader.Read<ProtoId>();
            WorldMapPosition = reader.Read<FVector3>();
            PipSlot = reader.Read7BitEncodedInt32();
            Visible = reader.ReadBoolean();
            FriendlyName.Load(reader);
            FriendlyDescription.Load(reader);
            GodName = reader.ReadStringOrEmpty();
            PlayerRank = reader.Read7BitEncodedInt32();

            PlayerXPReward = reader.Read7BitEncodedInt32();
            SecondaryPlayerXPReward = reader.Read7BitEncodedInt32();
            ResourceToReward = reader.ReadRTSResource();
            ResourceReward = reader.Read7BitEncodedInt32();
            ResourceReward2 = reader.Read7BitEncodedInt32();
            SecondaryResourceReward = reader.Read7BitEncodedInt32();
            SecondaryResourceReward2 = reader.Read7BitEncodedInt32();
            RewardTableIds = reader.ReadList(RewardTableIds);
            SecondaryRewardTableIds = reader.ReadList(SecondaryRewardTableIds);
            ResourceToAttack = reader.ReadRTSResource();
            CostToAttack = reader.Read7BitEncodedInt32();
            StarConditions = reader.ReadList(StarConditions);

            TipOfTheDay = reader.ReadStringOrEmpty();
            TipsText.Load(reader);
            TipsImage = reader.ReadStringOrEmpty();
            TipsButtonImage = reader.ReadStringOrEmpty();
            VSImage = reader.ReadStringOrEmpty();
        }

        #region Campaign

        public ProtoCampaign GetCampaign()
        {
            return CampaignId.Proto as ProtoCampaign;
        }

        public ProtoMap RequiredUnlockMap
        {
            get { return RequiredUnlockMapId.Proto as ProtoMap; }
        }

        #endregion

        #region Grid

        public int GridWidth { get { return mGridWidth; } }
        public int GridHeight { get { return mGridHeight; } }
        public Vec2i16 MapSize { get { return new Vec2i16(mGridWidth, mGridHeight); } }
        public int CellCountTotal { get { return mGridWidth * mGridHeight; } }
        public Vec2i16 MinCellCoords { get { return Vec2i16.Zero; } }
        public Vec2i16 MaxCellCoords { get { return new Vec2i16(mGridWidth - 1, mGridHeight - 1); } }

        public bool IsCellInGrid(Vec2i16 coords)
        {
            return coords.x >= 0 && coords.y >= 0 && coords.x < mGridWidth && coords.y < mGridHeight;
        }

        public int ConvertGridCoordsToGridIndex(Vec2i16 coords)
        {
            return coords.x + coords.y * mGridWidth;
        }

        public void ConvertGridIndexToGridCoords(int index, out Vec2i16 coords)
        {
            coords = new Vec2i16(index % mGridWidth, index / mGridWidth);
        }

        /// <summary>
        /// The index of the cell a world position falls in.
        /// </summary>
        public int GetCellIndex(FVector2 position)
        {
            return ConvertGridCoordsToGridIndex(position.ToVec2i16());
        }

        /// <summary>
        /// Clamps each coordinate into 0..MapSize (an exclusive extent may equal the size).
        /// </summary>
        public void ClampGridCoordsToSize(ref Vec2i16 coords)
        {
            int x = coords.x < 0 ? 0 : (coords.x > mGridWidth ? mGridWidth : coords.x);
            int y = coords.y < 0 ? 0 : (coords.y > mGridHeight ? mGridHeight : coords.y);
            coords = new Vec2i16(x, y);
        }

        /// <summary>
        /// The cells of the box at position with the given size (extent exclusive), row by row.
        /// With allOrNothing a box that leaves the grid gives no cells; otherwise it is clipped to
        /// the grid.
        /// </summary>
        public IEnumerable<GridCellPosition> Cells(Vec2i16 position, Vec2i16 size, bool allOrNothing)
        {
            int endX = position.x + size.x;
            int endY = position.y + size.y;
            if (allOrNothing && (position.x < 0 || position.y < 0 || endX > mGridWidth || endY > mGridHeight))
            {
                yield break;
            }

            int startX = position.x < 0 ? 0 : position.x;
            int startY = position.y < 0 ? 0 : position.y;
            if (endX > mGridWidth) endX = mGridWidth;
            if (endY > mGridHeight) endY = mGridHeight;
            for (int y = startY; y < endY; ++y)
            {
                for (int x = startX; x < endX; ++x)
                {
                    var coords = new Vec2i16(x, y);
                    yield return new GridCellPosition(coords, ConvertGridCoordsToGridIndex(coords));
                }
            }
        }

        /// <summary>
        /// The cells from min to max, both included, clipped to the grid.
        /// </summary>
        public IEnumerable<GridCellPosition> CellsInBox(Vec2i16 min, Vec2i16 max)
        {
            return Cells(min, new Vec2i16(max.x - min.x + 1, max.y - min.y + 1), false);
        }

        /// <summary>
        /// True when any cell of the box (clipped to the grid) is set in cells.
        /// </summary>
        public bool TestCellsIntersection(Vec2i16 position, Vec2i16 footprint, BitSet cells)
        {
            foreach (var cell in Cells(position, footprint, false))
            {
                if (cell.Index < cells.Length && cells[cell.Index])
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when the cell is in the grid and set in cells.
        /// </summary>
        public bool TestCellsIntersection(Vec2i16 position, BitSet cells)
        {
            return TestCellsIntersection(position, new Vec2i16(1, 1), cells);
        }

        /// <summary>
        /// True when the whole box lies in the grid and every one of its cells is set in cells.
        /// </summary>
        public bool TestCellsFullyIntersect(Vec2i16 position, Vec2i16 footprint, BitSet cells)
        {
            bool any = false;
            foreach (var cell in Cells(position, footprint, true))
            {
                if (cell.Index >= cells.Length || !cells[cell.Index])
                {
                    return false;
                }
                any = true;
            }
            return any;
        }

        /// <summary>
        /// Sets (or clears) the cells a grid zone covers: all of them for a zone without an area.
        /// </summary>
        void PopulateZoneCells(ProtoGridZone zone, BitSet cells, bool value)
        {
            if (zone.AppliesToEntireGrid)
            {
                cells.SetAll(value);
            }
            else
            {
                zone.Area.PopulateCellStates(this, cells, value);
            }
        }

        /// <summary>
        /// Fills cells with where the building may stand: the cells of the zones that hold one of
        /// its placeable grid apps, or the whole grid when it lists none. gridZoneIds replaces the
        /// map's own zones when given. cells is created or resized to the grid as needed.
        /// </summary>
        public void SetupBuildingPlacementCells(ProtoBuilding building, ref BitSet cells, List<ProtoId> gridZoneIds = null)
        {
            if (cells == null)
            {
                cells = new BitSet(CellCountTotal);
            }
            else
            {
                cells.Length = CellCountTotal;
                cells.Clear();
            }

            if (building.PlaceableGridApps.Count == 0)
            {
                cells.SetAll(true);
                return;
            }

            foreach (ProtoId zoneId in gridZoneIds ?? GridZoneIds)
            {
                var zone = (ProtoGridZone)zoneId.Proto;
                if (zone.ContainsAnyApp(building.PlaceableGridApps))
                {
                    PopulateZoneCells(zone, cells, true);
                }
            }
        }

        /// <summary>
        /// Clears from cells the zones that are disabled, and the zones with a buildable app that
        /// does not accept the building's unit.
        /// </summary>
        public void ConstrainBuildingPlacementCellsToBuildableZones(ProtoBuilding building, BitSet cells)
        {
            foreach (ProtoId zoneId in GridZoneIds)
            {
                var zone = (ProtoGridZone)zoneId.Proto;
                bool blocked = zone.IsDisabledZone;
                foreach (var app in zone.BuildableApps)
                {
                    if (!app.AcceptsUnit(building.UnitProtoId))
                    {
                        blocked = true;
                    }
                }

                if (blocked)
                {
                    PopulateZoneCells(zone, cells, false);
                }
            }
        }

        /// <summary>
        /// Adds to cells every cell of the zones that hold the land app.
        /// </summary>
        public void DeploymentSetLandZoneCells(BitSet cells)
        {
            foreach (ProtoId zoneId in GridZoneIds)
            {
                var zone = (ProtoGridZone)zoneId.Proto;
                if (zone.ContainsLandApp)
                {
                    PopulateZoneCells(zone, cells, true);
                }
            }
        }

        /// <summary>
        /// The position of the placed foundation nearest to position; position itself when the
        /// map places no foundation.
        /// </summary>
        public Vec2i16 FindClosestFoundationPosition(Vec2i16 position)
        {
            var result = position;
            int best = int.MaxValue;
            foreach (var placed in PlacedBuildings)
            {
                var building = placed.RuntimeCardReference.ProtoBuilding;
                if (building == null || !building.IsFoundation)
                {
                    continue;
                }

                int distance = Vec2i16.SqrDistance(position, placed.Position);
                if (distance < best)
                {
                    best = distance;
                    result = placed.Position;
                }
            }
            return result;
        }

        #endregion
    }
}
