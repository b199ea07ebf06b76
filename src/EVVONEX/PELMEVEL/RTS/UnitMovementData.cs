using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// One step of a unit's movement along its order, for the UX: where it is heading and how
    /// fast, and whether the path ended, was canceled or was redrawn after a moving target.
    /// </summary>
    public struct UnitMovementData
    {
        private bool mValid;

        public FVector2 NewPosition;
        public FixedPointNumber Speed;
        public bool IsMovingToStartPoint;
        public bool FinishedPath;
        public bool CanceledMovement;
        public bool UpdatedPathToMovingTarget;

        public bool IsValid
        {
            get { return mValid; }
        }

        public bool IsInvalid
        {
            get { return !mValid; }
        }

        public static UnitMovementData Invalid
        {
            get { return new UnitMovementData(); }
        }

        /// <summary>
        /// A step towards newPosition at speed (cells per second).
        /// </summary>
        public static UnitMovementData Step(FVector2 newPosition, FixedPointNumber speed)
        {
            UnitMovementData data = new UnitMovementData();
            data.mValid = true;
            data.NewPosition = newPosition;
            data.Speed = speed;
            return data;
        }
    }
}
