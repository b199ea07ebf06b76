using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Something a unit was told to do over several steps (walk a path); the unit's AI updates it
    /// each step until it reports finished, and reads the movement it made for the UX.
    /// </summary>
    public abstract class UnitOrder
    {
        public RTSBattleObject Unit;
        public RTSBattleSim Sim;

        /// <summary>
        /// Where the order leads.
        /// </summary>
        public FVector2 Location = FVector2.NegativeOne;

        /// <summary>
        /// Given by the player (a squad sent somewhere), not by the unit's own AI.
        /// </summary>
        public bool IsPlayerOrder;

        /// <summary>
        /// A moving target's order may go through walls and buildings it would have to break.
        /// </summary>
        public bool CanTargetObstructions;

        /// <summary>
        /// The movement of the last update (invalid when the unit did not move).
        /// </summary>
        public UnitMovementData Movement;

        protected GridPathFollower mPathFollower;

        private bool mFinished;
        private bool mCanceled;

        protected UnitOrder()
        {
        }

        public bool IsPostInitialized { get; protected set; }

        public bool IsFinished
        {
            get { return mFinished; }
        }

        public bool IsFinishedOrCanceled
        {
            get { return mFinished || mCanceled; }
        }

        /// <summary>
        /// The point the unit walks to next.
        /// </summary>
        public FVector2 NextPathLocation
        {
            get { return mPathFollower != null ? mPathFollower.NextLocation : Location; }
        }

        /// <summary>
        /// Runs one step of the order; it finishes when UpdateOrder says so.
        /// </summary>
        public void Update()
        {
            Movement = UnitMovementData.Invalid;
            if (mFinished || mCanceled)
            {
                return;
            }

            if (UpdateOrder())
            {
                mFinished = true;
            }
        }

        /// <summary>
        /// Stops the order where the unit stands.
        /// </summary>
        public void Cancel()
        {
            if (mFinished || mCanceled)
            {
                return;
            }

            mCanceled = true;
            Movement = UnitMovementData.Step(Unit != null ? Unit.Position : Location, FixedPointNumber.Zero);
            Movement.CanceledMovement = true;
        }

        /// <summary>
        /// One step of the order; true when it is done.
        /// </summary>
        protected abstract bool UpdateOrder();

        /// <summary>
        /// Walks the unit one step along the path being followed.
        /// </summary>
        protected void UpdatePathFollower(bool updatedPathToMovingTarget)
        {
            if (mPathFollower == null || Unit == null || Sim == null)
            {
                return;
            }

            FixedPointNumber seconds = FixedPointNumber.FromTimeSpan(Sim.GameTimeDelta);
            Movement = mPathFollower.Update(Unit.MoveSpeed, seconds);
            if (Movement.IsValid)
            {
                Movement.UpdatedPathToMovingTarget = updatedPathToMovingTarget;
            }
        }

        /// <summary>
        /// The path the order walks, if it walks one.
        /// </summary>
        public virtual GridPath GetUnderlyingPath()
        {
            return mPathFollower != null ? mPathFollower.Path : null;
        }

        /// <summary>
        /// The path that leads to the destination itself (the last leg of a shared path).
        /// </summary>
        public virtual GridPath GetDestinationPath()
        {
            return GetUnderlyingPath();
        }

        /// <summary>
        /// The cell the order ends on, or NegativeOne when it has none.
        /// </summary>
        public Vec2i16 GetDestinationPosition()
        {
            GridPath path = GetDestinationPath();
            if (path != null && path.Count > 0)
            {
                return path.EndPosition;
            }

            return Location == FVector2.NegativeOne ? Vec2i16.NegativeOne : Location.ToVec2i16();
        }

        public virtual void Reset()
        {
            Location = FVector2.NegativeOne;
            IsPlayerOrder = false;
            CanTargetObstructions = false;
            Movement = UnitMovementData.Invalid;
            IsPostInitialized = false;
            mFinished = false;
            mCanceled = false;
            if (mPathFollower != null)
            {
                mPathFollower.Reset();
            }
        }

        public virtual void Dispose()
        {
            if (mPathFollower != null)
            {
                mPathFollower.Reset();
            }

            Unit = null;
            Sim = null;
        }
    }
}
