/*
 * Drives a unit along a grid path toward another battle object, keeping the path registered with
 * the grid pather while the order owns it. UpdateOrder ends the order when either side is gone or
 * dead. Otherwise it finishes any deferred setup, redraws the path only when the target's cell has
 * changed, and then advances the path follower, whose DonePathing flag ends the order.
 */
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Walks a unit towards a target that moves: the path is redrawn when the target has left the
    /// cell the path was made for, and the order ends when the target is in range or gone.
    /// </summary>
    public sealed class MoveWithTargetPathOrder : UnitOrder
    {
        public RTSBattleObject TargetUnit;
        public GridPath Path;

        /// <summary>
        /// This is the target's grid cell when the current path was made; comparing against it is
        /// what triggers a redraw.
        /// </summary>
        private Vec2i16 mTargetCell;

        /// <summary>
        /// With delayPostInit, or a null path, registration waits for PostInitialize, which is
        /// called explicitly or on the first UpdateOrder.
        /// </summary>
        public MoveWithTargetPathOrder(RTSBattleObject unit, RTSBattleObject target, GridPath reachablePath, bool delayPostInit = false)
            : base()
        {
            mPathFollower = new GridPathFollower();
            Unit = unit;
            Sim = unit.mSimulation;
            TargetUnit = target;
            Location = target.CenterPoint;
            Path = reachablePath;
            mTargetCell = target.Position.ToVec2i16();
            if (Path != null && !delayPostInit)
            {
                PostInitialize();
            }
        }

        public override GridPath GetUnderlyingPath()
        {
            return Path;
        }

        public void PostInitialize()
        {
            // The guard keeps the path from being registered twice when PostInitialize is reached
            // both from the constructor and from the update.
            if (IsPostInitialized)
            {
                return;
            }

            Sim.Grid.Pather.RegisterActivePath(Unit, Path);
            mPathFollower.Initialize(Path, Unit);
            IsPostInitialized = true;
        }

        public override void Reset()
        {
            base.Reset();
            TargetUnit = null;
            Path = null;
        }

        public override void Dispose()
        {
            // A path is unregistered only if PostInitialize registered it.
            if (Sim != null && Path != null && IsPostInitialized)
            {
                Sim.Grid.Pather.UnregisterActivePath(Unit, Path);
            }

            Path = null;
            TargetUnit = null;
            base.Dispose();
        }

        protected override bool UpdateOrder()
        {
            // Returning true reports the order as finished.
            if (Unit == null || Unit.IsDead || TargetUnit == null || TargetUnit.IsDead)
            {
                return true;
            }

            if (!IsPostInitialized)
            {
                PostInitialize();
            }

            bool repathed = false;
            Vec2i16 targetCell = TargetUnit.Position.ToVec2i16();
            // A target moving within its cell causes no repath; moving from cell (3,4) to (4,4)
            // does.
            if (targetCell != mTargetCell)
            {
                // The stored cell is updated even if no path is found, so the search is not
                // retried until the target moves to another cell.
                mTargetCell = targetCell;
                GridPath newPath;
                RTSGridPather pather = Sim.Grid.Pather;
                // The shared pather is reset and given this unit's footprint before each query.
                pather.Initialize();
                pather.SetFootprint(Unit);
                // When no reachable path is found, the old path, its registration and the old
                // Location stay in place.
                if (pather.ReachablePath(Unit, TargetUnit, out newPath))
                {
                    pather.UnregisterActivePath(Unit, Path);
                    Path = newPath;
                    pather.RegisterActivePath(Unit, Path);
                    mPathFollower.Initialize(Path, Unit);
                    Location = TargetUnit.CenterPoint;
                    repathed = true;
                }
            }

            // This tells the follower whether it has just been re-initialized on a new path.
            UpdatePathFollower(repathed);
            return mPathFollower.DonePathing;
        }
    }
}
