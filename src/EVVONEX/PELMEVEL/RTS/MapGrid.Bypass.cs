using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed partial class MapGrid
    {
        /// <summary>
        /// Whether a living defending building stands on any cell of the box of that size at
        /// position (a wall jumper is over a building).
        /// </summary>
        public bool HasDefenderBuildingAtPos(FVector2 position, FVector2 size)
        {
            return HasDefenderAtPos(position, size, false);
        }

        /// <summary>
        /// Whether a living defending wall stands on any cell of the box of that size at position
        /// (a wall jumper's path is about to meet a wall).
        /// </summary>
        public bool HasDefenderWallAtPos(FVector2 position, FVector2 size)
        {
            return HasDefenderAtPos(position, size, true);
        }

        private bool HasDefenderAtPos(FVector2 position, FVector2 size, bool wallsOnly)
        {
            int x = FixedPointNumber.FloorToInt(position.x);
            int y = FixedPointNumber.FloorToInt(position.y);

            foreach (RTSSimObject obj in GetObjectInCellsFromFootprint(x, y, size, null))
            {
                if (obj.Team != Team.Defender || obj.ProtoBuilding == null || (wallsOnly && !obj.IsWall))
                {
                    continue;
                }

                RTSBattleObject battleObject = obj as RTSBattleObject;
                if (battleObject != null && battleObject.IsDead)
                {
                    continue;
                }

                return true;
            }

            return false;
        }
    }
}
