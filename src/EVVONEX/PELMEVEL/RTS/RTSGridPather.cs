using System;
using System.Collections.Generic;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Finds paths for units over the map grid (A*, eight directions, no cutting of corners).
    /// Static obstructions never let a unit through; standing buildings and walls do not either,
    /// except that when no clean path exists a path may run up to the cheapest obstruction in the
    /// way (the unit must break it). The settings of one search (footprint, reserved cells,
    /// active paths) are set after Initialize.
    /// </summary>
    public sealed class RTSGridPather
    {
        /// <summary>
        /// The extra cost of walking through a wall or building when a search may break through.
        /// </summary>
        private static readonly FixedPointNumber cObstructionCost = FixedPointNumber.Create(20);

        /// <summary>
        /// The extra cost of a cell another unit's active path goes through, so squads spread.
        /// </summary>
        private static readonly FixedPointNumber cActivePathCost = FixedPointNumber.OneTenth;

        /// <summary>
        /// The cost of a diagonal step (the square root of two).
        /// </summary>
        private static readonly FixedPointNumber cDiagonalCost = FixedPointNumber.Two.Sqrt();

        private static readonly int[] sStepX = { 1, -1, 0, 0, 1, 1, -1, -1 };
        private static readonly int[] sStepY = { 0, 0, 1, -1, 1, -1, 1, -1 };

        private readonly Dictionary<int, GridPath> mActivePaths = new Dictionary<int, GridPath>();
        private readonly Dictionary<int, int> mActivePathCellUse = new Dictionary<int, int>();
        private RTSBattleObject mReservedCellsUnit;
        private FixedPointNumber[] mCost;
        private int[] mParent;
        private int[] mVisitStamp;
        private int mStamp;

        public RTSGridPather(MapGrid grid)
        {
            Grid = grid;
            ReservedDestinations = new ReservedDestinationsData();
            Footprint = new Vec2i16(1, 1);
        }

        public MapGrid Grid { get; private set; }

        /// <summary>
        /// The cells the units of the battle mean to stand on when they arrive.
        /// </summary>
        public ReservedDestinationsData ReservedDestinations { get; private set; }

        public Vec2i16 Footprint { get; private set; }

        /// <summary>
        /// The search ignores other units' active paths (no spreading).
        /// </summary>
        public bool IgnoreActivePaths { get; set; }

        /// <summary>
        /// The search treats standing buildings and walls as blocking even when it could break
        /// through them (a player's order first tries to walk around everything).
        /// </summary>
        public bool ForceIncludeDynamicObstructions { get; set; }

        /// <summary>
        /// Whether the last search found a place from which the target can be attacked.
        /// </summary>
        public bool CanGetInAttackRangeOfTarget { get; private set; }

        /// <summary>
        /// Puts the settings of a search back to their defaults.
        /// </summary>
        public void Initialize()
        {
            Footprint = new Vec2i16(1, 1);
            IgnoreActivePaths = false;
            ForceIncludeDynamicObstructions = false;
            CanGetInAttackRangeOfTarget = false;
            mReservedCellsUnit = null;
        }

        public void SetFootprint(RTSBattleObject unit)
        {
            Vec2i16 footprint = unit.ProtoUnit != null ? unit.ProtoUnit.Footprint : new Vec2i16(1, 1);
            Footprint = new Vec2i16(Math.Max(1, (int)footprint.x), Math.Max(1, (int)footprint.y));
        }

        /// <summary>
        /// Cells other units have reserved as their destination are not ends of this unit's path.
        /// </summary>
        public void UseReservedDestinationCells(RTSBattleObject unit)
        {
            mReservedCellsUnit = unit;
        }

        #region Active paths

        public void RegisterActivePath(RTSBattleObject unit, GridPath path)
        {
            if (unit == null || path == null)
            {
                return;
            }

            UnregisterActivePath(unit, null);
            mActivePaths[unit.InstanceID] = path;
            for (int i = 0; i < path.Count; i++)
            {
                int index = path.RawPathWaypoints[i].Index;
                int count;
                mActivePathCellUse.TryGetValue(index, out count);
                mActivePathCellUse[index] = count + 1;
            }
        }

        /// <summary>
        /// Drops the unit's active path (the given one, or whichever it has when null).
        /// </summary>
        public void UnregisterActivePath(RTSBattleObject unit, GridPath path)
        {
            GridPath active;
            if (unit == null || !mActivePaths.TryGetValue(unit.InstanceID, out active) || (path != null && active != path))
            {
                return;
            }

            mActivePaths.Remove(unit.InstanceID);
            for (int i = 0; i < active.Count; i++)
            {
                int index = active.RawPathWaypoints[i].Index;
                int count;
                if (mActivePathCellUse.TryGetValue(index, out count))
                {
                    if (count <= 1)
                    {
                        mActivePathCellUse.Remove(index);
                    }
                    else
                    {
                        mActivePathCellUse[index] = count - 1;
                    }
                }
            }
        }

        #endregion

        #region Paths

        /// <summary>
        /// A path to the cell of position (or as close as can be reached when a defender walks
        /// back to its post). Null when there is none.
        /// </summary>
        public GridPath Path(RTSBattleObject unit, FVector2 position, bool forDefensivePosition)
        {
            Vec2i16 goal = position.ToVec2i16();
            Grid.ProtoMap.ClampGridCoordsToSize(ref goal);
            int goalIndex = Grid.ProtoMap.ConvertGridCoordsToGridIndex(goal);
            bool reached;
            GridPath path = Search(unit, goal, delegate (Vec2i16 cell, int index) { return index == goalIndex; }, null, !ForceIncludeDynamicObstructions, forDefensivePosition, out reached);
            if (path != null)
            {
                path.ReachesTarget = reached;
            }

            return reached || forDefensivePosition ? path : null;
        }

        /// <summary>
        /// A path to a place from which the unit can attack target. Without a clean one, the path
        /// leads up to the cheapest wall or building in the way (BlockingObstructionId); false when
        /// even that does not exist.
        /// </summary>
        public bool ReachablePath(RTSBattleObject unit, RTSBattleObject target, out GridPath path)
        {
            path = null;
            if (unit == null || target == null)
            {
                return false;
            }

            bool reached;
            path = Search(unit, target.Position.ToVec2i16(), delegate (Vec2i16 cell, int index) { return IsInAttackRange(unit, target, cell); }, target, !ForceIncludeDynamicObstructions, false, out reached);
            CanGetInAttackRangeOfTarget = reached && path != null && path.BlockingObstructionId == -1;
            if (path != null)
            {
                path.ReachesTarget = reached;
            }

            return path != null && (reached || path.BlockingObstructionId != -1);
        }

        /// <summary>
        /// A path from the unit to the nearest waypoint of an existing path (startIndex is that
        /// waypoint), so the unit can join a squad's path.
        /// </summary>
        public GridPath PathToExistingPath(RTSBattleObject unit, RTSBattleObject target, GridPath existingPath, out int startIndex)
        {
            startIndex = -1;
            if (existingPath == null || existingPath.Count == 0)
            {
                return null;
            }

            Dictionary<int, int> waypointByCell = new Dictionary<int, int>();
            for (int i = 0; i < existingPath.Count; i++)
            {
                int index = existingPath.RawPathWaypoints[i].Index;
                if (!waypointByCell.ContainsKey(index))
                {
                    waypointByCell.Add(index, i);
                }
            }

            Vec2i16 from = unit.Position.ToVec2i16();
            int fromIndex = Grid.ProtoMap.ConvertGridCoordsToGridIndex(from);
            int onPath;
            if (waypointByCell.TryGetValue(fromIndex, out onPath))
            {
                startIndex = onPath;
                return new GridPath(this);
            }

            bool reached;
            GridPath path = Search(unit, existingPath.RawPathWaypoints[0].Position, delegate (Vec2i16 cell, int index) { return waypointByCell.ContainsKey(index); }, null, false, false, out reached);
            if (path == null || !reached)
            {
                return null;
            }

            int endIndex = path.Count > 0 ? path.RawPathWaypoints[path.Count - 1].Index : fromIndex;
            startIndex = waypointByCell[endIndex];
            path.ReachesTarget = true;
            return path;
        }

        /// <summary>
        /// The part of an existing path this unit walks from startIndex on: up to the first
        /// waypoint from which it can attack target, then (variantStartIndex) its own last leg.
        /// </summary>
        public GridPath PathVariantForExistingPath(RTSBattleObject unit, RTSBattleObject target, GridPath existingPath, int startIndex, out int variantStartIndex)
        {
            variantStartIndex = -1;
            CanGetInAttackRangeOfTarget = false;
            if (existingPath == null || startIndex < 0 || startIndex >= existingPath.Count)
            {
                return null;
            }

            int stop = existingPath.Count - 1;
            for (int i = startIndex; i < existingPath.Count; i++)
            {
                if (IsInAttackRange(unit, target, existingPath.RawPathWaypoints[i].Position))
                {
                    stop = i;
                    break;
                }
            }

            variantStartIndex = stop - startIndex;
            GridPath variant = new GridPath(this);
            Vec2i16 end = existingPath.RawPathWaypoints[stop].Position;
            variant.AddWaypoint(existingPath.RawPathWaypoints[stop].Index, end);
            if (!IsInAttackRange(unit, target, end))
            {
                bool reached;
                GridPath rest = SearchFrom(unit, end, target.Position.ToVec2i16(), delegate (Vec2i16 cell, int index) { return IsInAttackRange(unit, target, cell); }, target, false, false, out reached);
                if (rest == null || !reached)
                {
                    return null;
                }

                for (int i = 0; i < rest.Count; i++)
                {
                    variant.AddWaypoint(rest.RawPathWaypoints[i].Index, rest.RawPathWaypoints[i].Position);
                }
            }

            variant.ReachesTarget = true;
            CanGetInAttackRangeOfTarget = true;
            return variant;
        }

        /// <summary>
        /// A wander of up to distance cells inside the box, turning with turnChance at each step
        /// (panic, idle elementals); the turns come from the sim's random stream.
        /// </summary>
        public GridPath RandomPath(RTSBattleObject unit, int distance, FixedPointNumber turnChance, Vec2i16 gridMin, Vec2i16 gridMax)
        {
            RTSBattleSim sim = unit.mSimulation;
            GridPath path = new GridPath(this);
            Vec2i16 cell = unit.Position.ToVec2i16();
            int direction = sim.Rand.Range(0, 8);
            for (int step = 0; step < distance; step++)
            {
                if (sim.Rand.NextFPN < turnChance)
                {
                    direction = sim.Rand.Range(0, 8);
                }

                bool moved = false;
                for (int attempt = 0; attempt < 8 && !moved; attempt++)
                {
                    int d = (direction + attempt) % 8;
                    Vec2i16 next = new Vec2i16(cell.x + sStepX[d], cell.y + sStepY[d]);
                    if (next.x < gridMin.x || next.y < gridMin.y || next.x > gridMax.x || next.y > gridMax.y)
                    {
                        continue;
                    }

                    if (CanStep(cell, next, d, null, false))
                    {
                        cell = next;
                        direction = d;
                        path.AddWaypoint(Grid.ProtoMap.ConvertGridCoordsToGridIndex(cell), cell);
                        moved = true;
                    }
                }

                if (!moved)
                {
                    break;
                }
            }

            return path.Count > 0 ? path : null;
        }

        /// <summary>
        /// Moves the end of a path to a new cell of a moving target when the unit can attack it
        /// from there; returns false (path unchanged) otherwise.
        /// </summary>
        public bool TryToUpdatePathEndpoint(RTSBattleObject unit, RTSBattleObject target, GridPath path, Vec2i16 newTarget)
        {
            if (path == null || path.Count == 0 || !Grid.ProtoMap.IsCellInGrid(newTarget))
            {
                return false;
            }

            Vec2i16 end = path.EndPosition;
            int d = DirectionOf(end, newTarget);
            if (end == newTarget || (d >= 0 && CanStep(end, newTarget, d, target, false)))
            {
                if (end != newTarget)
                {
                    path.AddWaypoint(Grid.ProtoMap.ConvertGridCoordsToGridIndex(newTarget), newTarget);
                }

                return true;
            }

            return false;
        }

        #endregion

        #region Search

        private delegate bool GoalTest(Vec2i16 cell, int index);

        private GridPath Search(RTSBattleObject unit, Vec2i16 heuristicTarget, GoalTest isGoal, RTSBattleObject target, bool mayBreakThrough, bool allowClosest, out bool reached)
        {
            return SearchFrom(unit, unit.Position.ToVec2i16(), heuristicTarget, isGoal, target, mayBreakThrough, allowClosest, out reached);
        }

        /// <summary>
        /// A* from start until a goal cell. First without going through anything; then, when
        /// allowed, through the cheapest obstructions (the path is cut before the first). With
        /// allowClosest, a failed search ends at the cell nearest to the heuristic target.
        /// </summary>
        private GridPath SearchFrom(RTSBattleObject unit, Vec2i16 start, Vec2i16 heuristicTarget, GoalTest isGoal, RTSBattleObject target, bool mayBreakThrough, bool allowClosest, out bool reached)
        {
            GridPath path = RunSearch(unit, start, heuristicTarget, isGoal, target, false, allowClosest && !mayBreakThrough, out reached);
            if (reached || !mayBreakThrough)
            {
                return path;
            }

            return RunSearch(unit, start, heuristicTarget, isGoal, target, true, allowClosest, out reached);
        }

        private GridPath RunSearch(RTSBattleObject unit, Vec2i16 start, Vec2i16 heuristicTarget, GoalTest isGoal, RTSBattleObject target, bool throughObstructions, bool allowClosest, out bool reached)
        {
            reached = false;
            ProtoMap map = Grid.ProtoMap;
            if (!map.IsCellInGrid(start))
            {
                return null;
            }

            EnsureBuffers(map.CellCountTotal);
            mStamp++;
            int startIndex = map.ConvertGridCoordsToGridIndex(start);
            SearchHeap open = new SearchHeap();
            mVisitStamp[startIndex] = mStamp;
            mCost[startIndex] = FixedPointNumber.Zero;
            mParent[startIndex] = -1;
            open.Push(startIndex, Heuristic(start, heuristicTarget));

            int goalIndex = -1;
            int closestIndex = startIndex;
            FixedPointNumber closestDistance = Heuristic(start, heuristicTarget);
            while (open.Count > 0)
            {
                FixedPointNumber priority;
                int current = open.Pop(out priority);
                Vec2i16 cell;
                map.ConvertGridIndexToGridCoords(current, out cell);
                if (priority > mCost[current] + Heuristic(cell, heuristicTarget))
                {
                    continue;
                }

                if (isGoal(cell, current) && IsDestinationFree(unit, cell))
                {
                    goalIndex = current;
                    break;
                }

                FixedPointNumber distance = Heuristic(cell, heuristicTarget);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestIndex = current;
                }

                for (int d = 0; d < 8; d++)
                {
                    Vec2i16 next = new Vec2i16(cell.x + sStepX[d], cell.y + sStepY[d]);
                    if (!map.IsCellInGrid(next) || !CanStep(cell, next, d, target, throughObstructions))
                    {
                        continue;
                    }

                    int nextIndex = map.ConvertGridCoordsToGridIndex(next);
                    FixedPointNumber cost = mCost[current] + (d < 4 ? FixedPointNumber.One : cDiagonalCost) + CellCost(next, target, throughObstructions);
                    if (mVisitStamp[nextIndex] == mStamp && cost >= mCost[nextIndex])
                    {
                        continue;
                    }

                    mVisitStamp[nextIndex] = mStamp;
                    mCost[nextIndex] = cost;
                    mParent[nextIndex] = current;
                    open.Push(nextIndex, cost + Heuristic(next, heuristicTarget));
                }
            }

            if (goalIndex == -1)
            {
                if (!allowClosest || closestIndex == startIndex)
                {
                    return null;
                }

                goalIndex = closestIndex;
            }
            else
            {
                reached = true;
            }

            return BuildPath(goalIndex, target, throughObstructions, ref reached);
        }

        /// <summary>
        /// The cells from the start (excluded) to the goal; a path through obstructions stops
        /// before the first one and names it.
        /// </summary>
        private GridPath BuildPath(int goalIndex, RTSBattleObject target, bool throughObstructions, ref bool reached)
        {
            List<int> cells = new List<int>();
            for (int index = goalIndex; mParent[index] != -1; index = mParent[index])
            {
                cells.Add(index);
            }

            cells.Reverse();
            GridPath path = new GridPath(this);
            ProtoMap map = Grid.ProtoMap;
            for (int i = 0; i < cells.Count; i++)
            {
                Vec2i16 cell;
                map.ConvertGridIndexToGridCoords(cells[i], out cell);
                if (throughObstructions)
                {
                    RTSSimObject blocker = GetBlockingObject(cell, target);
                    if (blocker != null)
                    {
                        path.BlockingObstructionId = blocker.InstanceID;
                        reached = false;
                        break;
                    }
                }

                path.AddWaypoint(cells[i], cell);
            }

            return path;
        }

        private void EnsureBuffers(int count)
        {
            if (mCost == null || mCost.Length != count)
            {
                mCost = new FixedPointNumber[count];
                mParent = new int[count];
                mVisitStamp = new int[count];
                mStamp = 0;
            }
        }

        private static FixedPointNumber Heuristic(Vec2i16 a, Vec2i16 b)
        {
            int dx = Math.Abs(a.x - b.x);
            int dy = Math.Abs(a.y - b.y);
            int straight = Math.Abs(dx - dy);
            int diagonal = Math.Min(dx, dy);
            return (FixedPointNumber)straight + cDiagonalCost * diagonal;
        }

        private static int DirectionOf(Vec2i16 from, Vec2i16 to)
        {
            for (int d = 0; d < 8; d++)
            {
                if (from.x + sStepX[d] == to.x && from.y + sStepY[d] == to.y)
                {
                    return d;
                }
            }

            return -1;
        }

        /// <summary>
        /// A step into next (direction d) is allowed when the unit's footprint fits there and, on
        /// a diagonal, both side cells are open too (no cutting corners).
        /// </summary>
        private bool CanStep(Vec2i16 from, Vec2i16 next, int d, RTSBattleObject target, bool throughObstructions)
        {
            if (!FootprintFits(next, target, throughObstructions))
            {
                return false;
            }

            if (d >= 4)
            {
                Vec2i16 sideA = new Vec2i16(from.x + sStepX[d], from.y);
                Vec2i16 sideB = new Vec2i16(from.x, from.y + sStepY[d]);
                if (!FootprintFits(sideA, target, throughObstructions) || !FootprintFits(sideB, target, throughObstructions))
                {
                    return false;
                }
            }

            return true;
        }

        private bool FootprintFits(Vec2i16 cell, RTSBattleObject target, bool throughObstructions)
        {
            ProtoMap map = Grid.ProtoMap;
            for (int y = 0; y < Footprint.y; y++)
            {
                for (int x = 0; x < Footprint.x; x++)
                {
                    Vec2i16 c = new Vec2i16(cell.x + x, cell.y + y);
                    if (!map.IsCellInGrid(c))
                    {
                        return false;
                    }

                    int index = map.ConvertGridCoordsToGridIndex(c);
                    if (Grid.PathingCellObstructions[index])
                    {
                        return false;
                    }

                    if (!throughObstructions && GetBlockingObject(c, target) != null)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The standing building or wall on a cell (the target itself does not block), or null.
        /// </summary>
        private RTSSimObject GetBlockingObject(Vec2i16 cell, RTSBattleObject target)
        {
            MapGridCell gridCell = Grid.GetCell(cell);
            if (gridCell == null)
            {
                return null;
            }

            for (int i = 0; i < gridCell.Count; i++)
            {
                RTSBattleObject obj = gridCell[i] as RTSBattleObject;
                if (obj != null && obj != target && obj.IsBuilding && !obj.IsDead && !obj.IsDecoration && !obj.IsWallOpen)
                {
                    return obj;
                }
            }

            return null;
        }

        private FixedPointNumber CellCost(Vec2i16 cell, RTSBattleObject target, bool throughObstructions)
        {
            FixedPointNumber cost = FixedPointNumber.Zero;
            if (throughObstructions && GetBlockingObject(cell, target) != null)
            {
                cost += cObstructionCost;
            }

            if (!IgnoreActivePaths)
            {
                int uses;
                if (mActivePathCellUse.TryGetValue(Grid.ProtoMap.ConvertGridCoordsToGridIndex(cell), out uses))
                {
                    cost += cActivePathCost * uses;
                }
            }

            return cost;
        }

        /// <summary>
        /// With reserved cells in use, a cell another unit reserved is no destination.
        /// </summary>
        private bool IsDestinationFree(RTSBattleObject unit, Vec2i16 cell)
        {
            if (mReservedCellsUnit == null)
            {
                return true;
            }

            int holder = ReservedDestinations.QueryReservedBy(cell);
            return holder == -1 || holder == mReservedCellsUnit.InstanceID;
        }

        /// <summary>
        /// Whether a unit standing on cell has target within the range of its current ability,
        /// measured as the unit measures it to attack (IsTargetWithinRange): from its action shape
        /// on the cell to the target's edge, or to a building's centre for a ranged attacker.
        /// </summary>
        private static bool IsInAttackRange(RTSBattleObject unit, RTSBattleObject target, Vec2i16 cell)
        {
            Shape shape = unit.ActionObstruction.Clone();
            shape.UpdatePosition(cell.ToFVector2());
            return unit.GetRangeResultForCurrentAbility(shape, target.ActionObstruction, unit.ShouldAttackTargetCenter(target.IsBuilding)).Result == ShapeRangeResult.InRange;
        }

        #endregion

        /// <summary>
        /// The open list of a search: a binary heap by priority, then by order of insertion, so
        /// equal priorities pop the same way every run.
        /// </summary>
        private sealed class SearchHeap
        {
            private readonly List<int> mCells = new List<int>();
            private readonly List<FixedPointNumber> mPriorities = new List<FixedPointNumber>();
            private readonly List<int> mOrder = new List<int>();
            private int mNextOrder;

            public int Count
            {
                get { return mCells.Count; }
            }

            public void Push(int cell, FixedPointNumber priority)
            {
                mCells.Add(cell);
                mPriorities.Add(priority);
                mOrder.Add(mNextOrder++);
                int i = mCells.Count - 1;
                while (i > 0)
                {
                    int parent = (i - 1) / 2;
                    if (!Less(i, parent))
                    {
                        break;
                    }

                    Swap(i, parent);
                    i = parent;
                }
            }

            public int Pop(out FixedPointNumber priority)
            {
                int cell = mCells[0];
                priority = mPriorities[0];
                int last = mCells.Count - 1;
                Swap(0, last);
                mCells.RemoveAt(last);
                mPriorities.RemoveAt(last);
                mOrder.RemoveAt(last);
                int i = 0;
                while (true)
                {
                    int left = 2 * i + 1;
                    int right = left + 1;
                    int smallest = i;
                    if (left < mCells.Count && Less(left, smallest))
                    {
                        smallest = left;
                    }

                    if (right < mCells.Count && Less(right, smallest))
                    {
                        smallest = right;
                    }

                    if (smallest == i)
                    {
                        break;
                    }

                    Swap(i, smallest);
                    i = smallest;
                }

                return cell;
            }

            private bool Less(int a, int b)
            {
                if (mPriorities[a] != mPriorities[b])
                {
                    return mPriorities[a] < mPriorities[b];
                }

                return mOrder[a] < mOrder[b];
            }

            private void Swap(int a, int b)
            {
                int cell = mCells[a];
                mCells[a] = mCells[b];
                mCells[b] = cell;
                FixedPointNumber priority = mPriorities[a];
                mPriorities[a] = mPriorities[b];
                mPriorities[b] = priority;
                int order = mOrder[a];
                mOrder[a] = mOrder[b];
                mOrder[b] = order;
            }
        }

        /// <summary>
        /// The cell each unit means to stand on when it arrives, so units spread around a target
        /// instead of piling on one cell.
        /// </summary>
        public sealed class ReservedDestinationsData
        {
            private readonly Dictionary<int, Vec2i16> mByUnit = new Dictionary<int, Vec2i16>();
            private readonly Dictionary<Vec2i16, int> mByCell = new Dictionary<Vec2i16, int>(Vec2i16.Comparer);

            /// <summary>
            /// Moving attackers that fight on the ground reserve cells; buildings never do.
            /// </summary>
            public bool ShouldUseReservedDestinations(RTSBattleObject unit)
            {
                return unit != null && !unit.IsBuilding && unit.ProtoUnit != null && unit.MoveSpeed > FixedPointNumber.Zero;
            }

            /// <summary>
            /// Reserves cell for the unit; false when another unit holds it.
            /// </summary>
            public bool Reserve(RTSBattleObject unit, Vec2i16 cell)
            {
                int holder;
                if (mByCell.TryGetValue(cell, out holder) && holder != unit.InstanceID)
                {
                    return false;
                }

                UnReserve(unit.InstanceID);
                mByCell[cell] = unit.InstanceID;
                mByUnit[unit.InstanceID] = cell;
                return true;
            }

            public bool UnReserve(int unitId)
            {
                Vec2i16 cell;
                if (!mByUnit.TryGetValue(unitId, out cell))
                {
                    return false;
                }

                mByUnit.Remove(unitId);
                mByCell.Remove(cell);
                return true;
            }

            /// <summary>
            /// The cell the unit reserved and the unit, or (NegativeOne, -1).
            /// </summary>
            public KeyValuePair<Vec2i16, int> QueryReservedDestination(int unitId)
            {
                Vec2i16 cell;
                if (mByUnit.TryGetValue(unitId, out cell))
                {
                    return new KeyValuePair<Vec2i16, int>(cell, unitId);
                }

                return new KeyValuePair<Vec2i16, int>(Vec2i16.NegativeOne, -1);
            }

            /// <summary>
            /// The unit holding cell, or -1.
            /// </summary>
            public int QueryReservedBy(Vec2i16 cell)
            {
                int holder;
                return mByCell.TryGetValue(cell, out holder) ? holder : -1;
            }

            /// <summary>
            /// Moves the unit's reservation to cell when that is free.
            /// </summary>
            public bool SwapReservation(int unitId, Vec2i16 cell)
            {
                int holder;
                if (mByCell.TryGetValue(cell, out holder) && holder != unitId)
                {
                    return false;
                }

                Vec2i16 old;
                if (mByUnit.TryGetValue(unitId, out old))
                {
                    mByCell.Remove(old);
                }

                mByCell[cell] = unitId;
                mByUnit[unitId] = cell;
                return true;
            }
        }
    }
}
