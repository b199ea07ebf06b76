using System.Collections.Generic;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// The cells of a map and the objects standing on them. It answers "what is here" for
    /// placement and queries, and keeps the cells blocked by static obstructions (expansion
    /// blockers, decorations) together with the gutter ring around them.
    /// </summary>
    public sealed partial class MapGrid
    {
        private readonly MapGridCell[] mCells;
        private readonly List<RTSSimObject> mObjects = new List<RTSSimObject>();
        private readonly List<RTSSimObject> mFoundScratch = new List<RTSSimObject>();

        public MapGrid(RTSSimulation simulation, ProtoMap protoMap, bool allBuildingsAreInvincible)
        {
            Simulation = simulation;
            ProtoMap = protoMap;
            AllBuildingsAreInvincible = allBuildingsAreInvincible;
            DynamicObstructions = new List<SimObjectDynamicObstructionData>();

            int count = protoMap.CellCountTotal;
            mCells = new MapGridCell[count];
            for (int i = 0; i < count; i++)
            {
                Vec2i16 coords;
                protoMap.ConvertGridIndexToGridCoords(i, out coords);
                mCells[i] = new MapGridCell(new GridCellPosition(coords, i));
            }

            PathingCellObstructions = new BitSet(count);
            BuildingGutterCells = new BitSet(count);
        }

        public RTSSimulation Simulation { get; private set; }

        public ProtoMap ProtoMap { get; private set; }

        /// <summary>
        /// True where no building can be damaged (the town): buildings then get no dynamic
        /// obstruction data.
        /// </summary>
        public bool AllBuildingsAreInvincible { get; private set; }

        public MapGridCell[] Cells
        {
            get { return mCells; }
        }

        public MapGridCell this[int index]
        {
            get { return mCells[index]; }
        }

        /// <summary>
        /// Cells covered by a static obstruction.
        /// </summary>
        public BitSet PathingCellObstructions { get; private set; }

        /// <summary>
        /// Cells of the gutter ring (ProtoBuilding.GutterSize wide) around static obstructions.
        /// </summary>
        public BitSet BuildingGutterCells { get; private set; }

        public List<SimObjectDynamicObstructionData> DynamicObstructions { get; private set; }

        /// <summary>
        /// The cell at the coordinates, or null outside the map.
        /// </summary>
        public MapGridCell GetCell(Vec2i16 coords)
        {
            if (!ProtoMap.IsCellInGrid(coords))
            {
                return null;
            }

            return mCells[ProtoMap.ConvertGridCoordsToGridIndex(coords)];
        }

        /// <summary>
        /// The cell a world position falls in, or null outside the map.
        /// </summary>
        public MapGridCell GetCell(FVector2 position)
        {
            return GetCell(position.ToVec2i16());
        }

        /// <summary>
        /// Fills indices with the cells of the footprint at position, row by row; cells off the
        /// map are -1.
        /// </summary>
        public void PopulateCellIndices(Vec2i16 position, Vec2i16 footprint, int[] indices)
        {
            int i = 0;
            for (int y = 0; y < footprint.y; y++)
            {
                for (int x = 0; x < footprint.x && i < indices.Length; x++, i++)
                {
                    Vec2i16 coords = new Vec2i16(position.x + x, position.y + y);
                    indices[i] = ProtoMap.IsCellInGrid(coords) ? ProtoMap.ConvertGridCoordsToGridIndex(coords) : -1;
                }
            }
        }

        #region Objects

        /// <summary>
        /// Puts the object on the cells under its footprint at its current position.
        /// </summary>
        public void Add(RTSSimObject obj)
        {
            obj.UpdateMapCellPosition(this);
            int[] indices = obj.MapCellIndices;
            if (indices != null)
            {
                for (int i = 0; i < indices.Length; i++)
                {
                    if (indices[i] >= 0)
                    {
                        mCells[indices[i]].Add(obj);
                    }
                }
            }

            if (!mObjects.Contains(obj))
            {
                mObjects.Add(obj);
            }

            if (obj.IsStaticObstruction)
            {
                MarkStaticObstruction(obj);
            }
        }

        /// <summary>
        /// Takes the object off every cell it stood on.
        /// </summary>
        public void Remove(RTSSimObject obj)
        {
            for (int i = 0; i < mCells.Length; i++)
            {
                mCells[i].Remove(obj);
            }

            mObjects.Remove(obj);

            if (obj.IsStaticObstruction)
            {
                RebuildStaticObstructions();
            }
        }

        /// <summary>
        /// Re-reads the object's cells after it moved or changed footprint.
        /// </summary>
        public void UpdateForNewPosition(RTSSimObject obj)
        {
            Remove(obj);
            Add(obj);
        }

        public void UpdateBuildingObstruction(RTSSimObject obj)
        {
            UpdateForNewPosition(obj);
        }

        public SimObjectDynamicObstructionData NewDynamicObstructionData(RTSSimObject obj)
        {
            SimObjectDynamicObstructionData data = new SimObjectDynamicObstructionData(obj, (short)DynamicObstructions.Count);
            DynamicObstructions.Add(data);
            return data;
        }

        /// <summary>
        /// The dynamic obstruction standing on the cell, or -1.
        /// </summary>
        public int GetCellDynamicObstructionId(GridCellPosition cell)
        {
            MapGridCell gridCell = mCells[cell.Index];
            for (int i = 0; i < gridCell.Count; i++)
            {
                RTSSimObject obj = gridCell[i];
                if (obj.DynamicObstructionData != null)
                {
                    return obj.DynamicObstructionData.Id;
                }
            }

            return SimObjectDynamicObstructionData.cInvalidId;
        }

        private void MarkStaticObstruction(RTSSimObject obj)
        {
            Vec2i16 position = obj.Position.ToVec2i16();
            Vec2i16 footprint = obj.Proto.Footprint;
            int gutter = obj.ProtoBuilding != null ? obj.ProtoBuilding.GutterSize : 0;

            for (int y = position.y - gutter; y < position.y + footprint.y + gutter; y++)
            {
                for (int x = position.x - gutter; x < position.x + footprint.x + gutter; x++)
                {
                    Vec2i16 coords = new Vec2i16(x, y);
                    if (!ProtoMap.IsCellInGrid(coords))
                    {
                        continue;
                    }

                    int index = ProtoMap.ConvertGridCoordsToGridIndex(coords);
                    bool inside = x >= position.x && y >= position.y && x < position.x + footprint.x && y < position.y + footprint.y;
                    if (inside)
                    {
                        PathingCellObstructions[index] = true;
                    }
                    else
                    {
                        BuildingGutterCells[index] = true;
                    }
                }
            }
        }

        private void RebuildStaticObstructions()
        {
            PathingCellObstructions.Clear();
            BuildingGutterCells.Clear();
            for (int i = 0; i < mObjects.Count; i++)
            {
                if (mObjects[i].IsStaticObstruction)
                {
                    MarkStaticObstruction(mObjects[i]);
                }
            }
        }

        #endregion

        #region Queries

        /// <summary>
        /// Gathers, once each, the objects standing on any cell of the box at (x, y) of the given
        /// size, leaving out the ids in ignore.
        /// </summary>
        public List<RTSSimObject> GetObjectInCellsFromFootprint(int x, int y, FVector2 size, List<int> ignore)
        {
            List<RTSSimObject> found = new List<RTSSimObject>();
            int width = FixedPointNumber.CeilToInt(size.x);
            int height = FixedPointNumber.CeilToInt(size.y);
            for (int cy = y; cy < y + height; cy++)
            {
                for (int cx = x; cx < x + width; cx++)
                {
                    MapGridCell cell = GetCell(new Vec2i16(cx, cy));
                    if (cell == null)
                    {
                        continue;
                    }

                    for (int i = 0; i < cell.Count; i++)
                    {
                        RTSSimObject obj = cell[i];
                        if (!found.Contains(obj) && (ignore == null || !ignore.Contains(obj.InstanceID)))
                        {
                            found.Add(obj);
                        }
                    }
                }
            }

            return found;
        }

        public bool HasObjectsInCells(int x, int y, FVector2 size, List<int> ignore)
        {
            return GetObjectInCellsFromFootprint(x, y, size, ignore).Count > 0;
        }

        /// <summary>
        /// Replaces the contents of results with the ids of the objects that stand in the query's
        /// area and pass its filters and tests, leaving out the ids in ignore. Returns how many.
        /// </summary>
        public int GetObjectsInCells(SimObjectQuery query, List<int> results, List<int> ignore = null)
        {
            results.Clear();
            mFoundScratch.Clear();

            for (int i = 0; i < mCells.Length; i++)
            {
                MapGridCell cell = mCells[i];
                if (cell.Count == 0 || !IsCellInQuery(query, cell.CellPosition.Coords))
                {
                    continue;
                }

                for (int layer = 0; layer < cell.Count; layer++)
                {
                    RTSSimObject obj = cell[layer];
                    if (mFoundScratch.Contains(obj) || (ignore != null && ignore.Contains(obj.InstanceID)))
                    {
                        continue;
                    }

                    mFoundScratch.Add(obj);
                    if (query.PassesQueryFilter(obj) && query.PassesObjectTests(Simulation, obj))
                    {
                        query.AddFoundObject(results, obj);
                    }
                }
            }

            mFoundScratch.Clear();
            return results.Count;
        }

        /// <summary>
        /// Tests the centre of the cell against the query's shape. A square radius query covers
        /// the square around its centre; a query of no shape covers the whole map.
        /// </summary>
        private static bool IsCellInQuery(SimObjectQuery query, Vec2i16 coords)
        {
            FVector2 center = new FVector2(FixedPointNumber.Create(coords.x) + FixedPointNumber.OneHalf, FixedPointNumber.Create(coords.y) + FixedPointNumber.OneHalf);
            switch (query.Type)
            {
                case SimObjectQuery.QueryType.Box:
                    FVector2 low = query.BoxLowerLeftCorner;
                    FVector2 high = low + query.BoxSize;
                    return center.x >= low.x && center.y >= low.y && center.x <= high.x && center.y <= high.y;

                case SimObjectQuery.QueryType.PointRadius:
                    return IsWithin(center, query.PointRadiusCenter, query.PointRadius, query.PointRadiusIsCircular);

                case SimObjectQuery.QueryType.InvertedPointRadius:
                    return !IsWithin(center, query.PointRadiusCenter, query.PointRadius, query.PointRadiusIsCircular);

                case SimObjectQuery.QueryType.Torus:
                    return IsWithin(center, query.PointRadiusCenter, query.PointRadius, true)
                        && !IsWithin(center, query.PointRadiusCenter, query.TorusCenterRadius, true);

                default:
                    return true;
            }
        }

        private static bool IsWithin(FVector2 point, FVector2 center, FixedPointNumber radius, bool circular)
        {
            FVector2 delta = point - center;
            if (circular)
            {
                return delta.x * delta.x + delta.y * delta.y <= radius * radius;
            }

            FixedPointNumber dx = delta.x < FixedPointNumber.Zero ? -delta.x : delta.x;
            FixedPointNumber dy = delta.y < FixedPointNumber.Zero ? -delta.y : delta.y;
            return dx <= radius && dy <= radius;
        }

        #endregion
    }
}
