using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Where units of one pathable area (land, water, air) can stand on a grid right now: air goes
    /// everywhere; land and water are stopped by static obstructions and by standing buildings
    /// (for defenders, only by the attacker's side's obstructions and their static ones).
    /// </summary>
    public sealed class MapGridTerrain
    {
        private readonly MapGrid mGrid;

        public MapGridTerrain(MapGrid grid, UnitPathableAreas area, bool forDefenders)
        {
            mGrid = grid;
            Area = area;
            ForDefenders = forDefenders;
        }

        public UnitPathableAreas Area { get; private set; }

        public bool ForDefenders { get; private set; }

        /// <summary>
        /// Sets in cells every cell where a unit of the footprint (square, in cells) fits.
        /// </summary>
        public void PopulatePathableCells(BitSet cells, int footprint)
        {
            ProtoMap map = mGrid.ProtoMap;
            int size = footprint < 1 ? 1 : footprint;
            for (int index = 0; index < map.CellCountTotal; index++)
            {
                Vec2i16 cell;
                map.ConvertGridIndexToGridCoords(index, out cell);
                if (Fits(cell, size))
                {
                    cells[index] = true;
                }
            }
        }

        private bool Fits(Vec2i16 cell, int size)
        {
            ProtoMap map = mGrid.ProtoMap;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    Vec2i16 c = new Vec2i16(cell.x + x, cell.y + y);
                    if (!map.IsCellInGrid(c))
                    {
                        return false;
                    }

                    if (Area == UnitPathableAreas.Air)
                    {
                        continue;
                    }

                    int index = map.ConvertGridCoordsToGridIndex(c);
                    if (mGrid.PathingCellObstructions[index] || IsBlockedByBuilding(mGrid[index]))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private bool IsBlockedByBuilding(MapGridCell gridCell)
        {
            for (int i = 0; i < gridCell.Count; i++)
            {
                RTSBattleObject obj = gridCell[i] as RTSBattleObject;
                if (obj == null || !obj.IsBuilding || obj.IsDead || obj.IsWallOpen)
                {
                    continue;
                }

                if (ForDefenders && obj.Team == Team.Defender && obj.IsWall)
                {
                    continue;
                }

                return true;
            }

            return false;
        }
    }
}
