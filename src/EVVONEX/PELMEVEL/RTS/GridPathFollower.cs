using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Walks a unit along a grid path, one game step at a time at the unit's speed, cell centre
    /// to cell centre.
    /// </summary>
    public sealed class GridPathFollower
    {
        private GridPath mPath;
        private RTSBattleObject mUnit;
        private int mNextWaypoint;

        public bool DonePathing { get; private set; }

        /// <summary>
        /// The position the unit walks to next, or its own when done.
        /// </summary>
        public FVector2 NextLocation
        {
            get
            {
                if (mPath == null || mNextWaypoint >= mPath.Count)
                {
                    return mUnit != null ? mUnit.Position : FVector2.NegativeOne;
                }

                return mPath.RawPathWaypoints[mNextWaypoint].Position.ToFVector2();
            }
        }

        public GridPath Path
        {
            get { return mPath; }
        }

        public void Initialize(GridPath path, RTSBattleObject unit)
        {
            mPath = path;
            mUnit = unit;
            mNextWaypoint = 0;
            DonePathing = path == null || path.Count == 0;
        }

        public void Reset()
        {
            mPath = null;
            mUnit = null;
            mNextWaypoint = 0;
            DonePathing = true;
        }

        /// <summary>
        /// Moves the unit by one step (speed times the game step) along the path; returns the
        /// movement for the UX.
        /// </summary>
        public UnitMovementData Update(FixedPointNumber speed, FixedPointNumber deltaSeconds)
        {
            if (DonePathing || mUnit == null)
            {
                return UnitMovementData.Invalid;
            }

            FixedPointNumber budget = speed * deltaSeconds;
            FVector2 position = mUnit.Position;
            while (budget > FixedPointNumber.Zero && mNextWaypoint < mPath.Count)
            {
                FVector2 target = mPath.RawPathWaypoints[mNextWaypoint].Position.ToFVector2();
                FVector2 delta = target - position;
                FixedPointNumber distance = delta.Magnitude();
                if (distance <= budget)
                {
                    position = target;
                    budget -= distance;
                    mNextWaypoint++;
                }
                else
                {
                    FVector2 direction = delta.Normalize();
                    position = position + new FVector2(direction.x * budget, direction.y * budget);
                    budget = FixedPointNumber.Zero;
                }
            }

            if (position != mUnit.Position)
            {
                mUnit.MoveTo(position);
            }

            UnitMovementData movement = UnitMovementData.Step(position, speed);
            if (mNextWaypoint >= mPath.Count)
            {
                DonePathing = true;
                movement.FinishedPath = true;
            }

            return movement;
        }
    }
}
