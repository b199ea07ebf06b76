using System;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed partial class RTSBattleSim
    {
        private readonly BuildingAttackersTracker mBuildingAttackers = new BuildingAttackersTracker();

        /// <summary>
        /// The units the defender's buildings target.
        /// </summary>
        public BuildingAttackersTracker BuildingAttackers
        {
            get { return mBuildingAttackers; }
        }

        /// <summary>
        /// The game time a timer of so many seconds started now runs out.
        /// </summary>
        public TimeSpan GameTimerCreate(FixedPointNumber seconds)
        {
            return GameTimerCreate(FixedPointNumber.Max(FixedPointNumber.Zero, seconds).ToTimeSpan());
        }

        /// <summary>
        /// Where a unit lands when knocked back by force (cells) away from source: it slides cell
        /// by cell and stops before anything it cannot stand on; a thrown unit flies over and
        /// lands on the farthest open cell. False when it cannot move at all.
        /// </summary>
        public bool GetKnockbackPosition(RTSBattleObject target, FVector2 source, FixedPointNumber force, bool throwUnit, out Vec2i16 endPos)
        {
            Vec2i16 start = target.Position.ToVec2i16();
            endPos = start;
            FVector2 away = target.CenterPoint - source;
            if (away == FVector2.Zero || force <= FixedPointNumber.Zero)
            {
                return false;
            }

            FVector2 direction = away.Normalize();
            int steps = FixedPointNumber.FloorToInt(force);
            FVector2 origin = start.ToFVector2();
            for (int step = 1; step <= steps; step++)
            {
                FixedPointNumber distance = (FixedPointNumber)step;
                Vec2i16 cell = (origin + new FVector2(direction.x * distance, direction.y * distance)).ToVec2i16();
                if (!Map.IsCellInGrid(cell))
                {
                    break;
                }

                bool open = !IsCellBlockedForLanding(Map.ConvertGridCoordsToGridIndex(cell));
                if (open)
                {
                    endPos = cell;
                }
                else if (!throwUnit)
                {
                    break;
                }
            }

            return endPos != start;
        }
    }
}
