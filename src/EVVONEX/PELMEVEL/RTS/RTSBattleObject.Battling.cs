/*
 * Sets up and runs unit AI for battle objects. InitializeAI maps the behavior's proto AI type and
 * the unit's team to a runtime UnitAIType and builds a matching targets finder, and UpdateAI then
 * calls one per-type update each tick. While a unit moves, UpdateMovingRetargetting calls
 * CheckForBetterTarget on a timer. That method filters candidates from SelectNextPossibleTarget,
 * fills the simulation's shared scratch cell map with pathable cells, and runs
 * BetterTargetLOSTest, a line walk over that map. If a candidate passes, the target stack is
 * replaced and the current path's endpoint is moved. The file also holds the value types used for
 * target stack entries, hit counting, possible-target ranking and impossible-target bookkeeping,
 * plus a sapper targets finder that retries its query with the base options when the first query
 * finds nothing.
 */
#define CODE_COVERAGE
#define CP_UNIT_CHARGE
#define DEVELOPMENT
#define ENABLE_CANVAS
#define ENABLE_EDITOR
#define ENABLE_GCX
#define ENABLE_MICROPHONE
#define ENABLE_PROFILER
#define ENABLE_UI_NEW_WRAP_STYLE
#define ENABLE_VERSION_UI_V2
#define GRID_COLORING
#define OVERRIDE_JIT
#define OVERRIDE_JIT_2017_2_2
#define OVERRIDE_MONO
#define OVERRIDE_MONO_2017_2_2
#define PLAYMAKER
#define STATS
#define STATS_MOD_TOKEN_MEM_GUARD
#define TIMING_LOG
#define UNITY_5_6_OR_NEWER
#define UNITY_2017_2_OR_NEWER
#define UNITY_2017_1_OR_NEWER
#define UNITY_2017_OR_NEWER
#define UNITY_EDITOR
#define UNITY_EDITOR_WIN
#define UNITY_2016_1_OR_NEWER
#define UNITY_2016_OR_NEWER
#define ENABLE_PROFILER
#define UNITY_EDITOR
#define UNITY_EDITOR_WIN
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using System;
using System.Collections.Generic;
namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// An object in an RTS game involved in battle.
    /// </summary>
    public sealed partial class RTSBattleObject : RTSSimObject
    {   // ---------------------------------------------------------------------
        // The battling
        #region The battling
        private void InitializeAI()
        {
            // Without a behavior, or with proto AI type None, the method returns before touching
            // mAIType or TargetsFinder.
            if (UnitBehavior == null)
                return;

            if (UnitBehavior.AIType == ProtoAIType.None)
                return;

            // Reset first, so any case below that sets nothing (default, an attacker tower or
            // spawner outside sandbox, a fighter on a team that is neither attacker nor defender)
            // leaves the unit with no runtime AI.
            mAIType = UnitAIType.None;

            switch (UnitBehavior.AIType)
            {
                case ProtoAIType.Fighter:
                    // Fighters become minions on the attacking team, in sandbox mode, or when
                    // their group came from a spawn-unit effect, even on the defending team.
                    // Otherwise only defenders get Defender AI. A fighter left at None is not
                    // reported by the assertion below.
                    if (Team == Team.Attacker || mSimulation.SandboxMode || (AssignedUnitGroup != null && AssignedUnitGroup.IsFromSpawnUnitEffect))
                    {
                        mAIType = UnitAIType.Minion;
                    }
                    else if (Team == Team.Defender)
                    {
                        mAIType = UnitAIType.Defender;
                    }
                    break;

                case ProtoAIType.Healer:
                    mAIType = UnitAIType.Healer;
                    break;

                case ProtoAIType.Sapper:
                    // Sappers, wall breakers and wall breakers 2 all switch to Defender AI when on
                    // the defending team. The finder built below still follows the proto type, so
                    // a defending sapper keeps the sapper finder.
                    if (Team == Team.Defender)
                        mAIType = UnitAIType.Defender;
                    else
                        mAIType = UnitAIType.Sapper;
                    break;

                case ProtoAIType.WallBreaker:
                    if (Team == Team.Defender)
                        mAIType = UnitAIType.Defender;
                    else
                        mAIType = UnitAIType.WallBreaker;
                    break;

                case ProtoAIType.WallBreaker2:
                    if (Team == Team.Defender)
                        mAIType = UnitAIType.Defender;
                    else
                        mAIType = UnitAIType.WallBreaker2;
                    break;

                case ProtoAIType.Tower:
                    // Outside sandbox mode an attacking tower breaks out with None, which triggers
                    // the assertion below; the finder is still created.
                    if (Team == Team.Attacker && !mSimulation.SandboxMode)
                        break;

                    mAIType = UnitAIType.Tower;
                    break;

                case ProtoAIType.Spawner:
                    // A spawner on the attacking team outside sandbox falls through to the
                    // assertion with None. In every other case the method returns here, so no
                    // finder is built and mAIType stays None.
                    if (Team == Team.Attacker && !mSimulation.SandboxMode)
                        break;

                    return;

                default:
                    break;
            }

            // Reports any non-fighter proto type that ended without a runtime AI type; execution
            // continues afterwards.
            if (mAIType == UnitAIType.None && UnitBehavior.AIType != ProtoAIType.Fighter)
                BFDebug.Assert("{0}  on team {1} uses behavior {2} with unsupported AI type {3}", this, Team, UnitBehavior.Name, UnitBehavior.AIType);

            // The finder is chosen from the proto AI type, not the mapped runtime type.
            // ChangeContext binds it to this unit, and a null finder (unlisted types) is left
            // unbound.
            TargetsFinder = CreateTargetsFinderForAI(mSimulation, ProtoUnit, UnitBehavior.AIType);
            if (TargetsFinder != null)
            {
                TargetsFinder.ChangeContext(this);
            }
        }

        /// <summary>
        /// Returns the base finder for most AI types, special finders for Sapper and WallBreaker,
        /// and null for None or any other type.
        /// </summary>
        public static PotentialTargetsFinder CreateTargetsFinderForAI(RTSBattleSim sim, ProtoUnit unit, ProtoAIType type)
        {
            switch (type)
            {
                case ProtoAIType.Fighter:
                case ProtoAIType.Healer:
                case ProtoAIType.WallBreaker2:
                case ProtoAIType.Tower:
                case ProtoAIType.Spawner:
                    return new PotentialTargetsFinder(sim, unit);

                case ProtoAIType.Sapper:
                    return new SapperPotentialTargetsFinder(sim, unit);

                case ProtoAIType.WallBreaker:
                    return new WallBreakerPotentialTargetsFinder(sim, unit);
            }

            return null;
        }
        /// <summary>
        /// Used by the line walk below to swap coordinate components in place.
        /// </summary>
        private static void Swap<T>(ref T lhs, ref T rhs)
        {
            T temp = lhs;
            lhs = rhs;
            rhs = temp;
        }
        /// <summary>
        /// Walks cell by cell along a line between this unit and the target over pathableArea. It
        /// returns true when enough steps stay clear to close the distance down to the ability's
        /// max range, and newTargetPos receives the last cell visited. Flying units pass at once
        /// with newTargetPos unchanged.
        /// </summary>
        private bool BetterTargetLOSTest(RTSBattleObject target, RTSAbility ability, BitSet pathableArea, ref Vec2i16 newTargetPos)
        {
            if (ProtoUnit.Tags[ProtoUnitTag.Flying])
                return true;

            // Despite its name, this holds the ability's maximum range.
            FixedPointNumber minRange = ability.MaxRange;

            MapGrid grid = mSimulation.Grid;
            ProtoMap map = grid.ProtoMap;
            int numCells = map.CellCountTotal;

            FVector2 diff = target.Position - Position;
            // Magnitude gives the plain distance rather than a squared one, so the step budget
            // below is in cells. Example: distance 10 and range 3 leave 7 cells that must be
            // walked.
            FixedPointNumber distTargetSqr = diff.Magnitude();

            int remainingMinRangeSteps = (distTargetSqr - minRange).ToInt();

            Vec2i16 targetPos = target.Position.ToVec2i16();
            Vec2i16 objPos = Position.ToVec2i16();

            // For a steep line the axes are swapped, so x is always the major axis and each loop
            // iteration advances exactly one cell along it.
            bool swapped = System.Math.Abs(targetPos.y - objPos.y) > System.Math.Abs(targetPos.x - objPos.x);

            if (swapped)
            {
                Swap(ref objPos.x, ref objPos.y);
                Swap(ref targetPos.x, ref targetPos.y);
            }

            bool reversed = false;
            // The walk always runs with increasing x. When the endpoints are exchanged, the walk
            // starts at the target's end, and reversed records that.
            if (objPos.x > targetPos.x)
            {
                Swap(ref objPos.x, ref targetPos.x);
                Swap(ref objPos.y, ref targetPos.y);

                reversed = true;
            }

            int deltaX = targetPos.x - objPos.x;
            int deltaY = System.Math.Abs(targetPos.y - objPos.y);
            // Bresenham error term, starting at half the major delta so minor-axis steps fall near
            // the midpoints.
            int calcDelta = deltaX >> 1;
            int stepY = (objPos.y < targetPos.y) ? 1 : -1;

            int y = objPos.y;

            // Seeds the output with the walk's starting cell in case the loop ends before any cell
            // is recorded.
            newTargetPos = objPos;

            for (int x = objPos.x; x <= targetPos.x; ++x)
            {
                // Undoes the axis swap so the grid lookup uses real map coordinates.
                Vec2i16 cellLocation = (!swapped) ? new Vec2i16(x, y) : new Vec2i16(y, x);

                int index = map.ConvertGridCoordsToGridIndex(cellLocation);
                // Cells off the map or outside the pathable set block the line. On a forward walk,
                // a block ends the test, which passes only if the budget is already used up. On a
                // reversed walk, the budget is reset to the number of cells left to the end and
                // the walk continues.
                if (index < 0 || index >= numCells || !pathableArea[index])
                {
                    if (!reversed)
                        return (remainingMinRangeSteps <= 0);
                    else
                        remainingMinRangeSteps = (targetPos.x - x);
                }

                // Example with deltaX 4 and deltaY 2: the error goes 2, 0, -2 (y steps, back to
                // 2), 0, -2 (y steps), giving two minor steps over four major ones.
                calcDelta -= deltaY;
                if (calcDelta < 0)
                {
                    y += stepY;
                    calcDelta += deltaX;
                }

                // Recorded after the pathability check, so on a reversed walk the cell that caused
                // the reset is recorded too.
                newTargetPos = cellLocation;

                // one step forward
                --remainingMinRangeSteps;
            }

            // Reached when the whole line was walked; passes if the budget reached zero or below.
            return (remainingMinRangeSteps <= 0);
        }
        /// <summary>
        /// Runs a better-target search only on a timer, only when no flare attack target is set,
        /// and only when the behavior allows retargeting while moving.
        /// </summary>
        private void UpdateMovingRetargetting()
        {
            // Uses <=, so the check runs only once game time is strictly past the scheduled
            // moment.
            if (mSimulation.CurrentGameTime <= mNextCheckBetterTarget)
                return;

            if (mSimulation.FlareAttackTarget != null)
                return;

            if (!UnitBehavior.RetargetsWhileMoving)
                return;

            // The next check is scheduled before searching, so a search that finds nothing still
            // waits a full interval.
            mNextCheckBetterTarget = mSimulation.CurrentGameTime + RTSData.ProtoGlobals.Battle.CheckForBetterTargetTime;

            Vec2i16 newTarget;
            int newTargetId = CheckForBetterTarget(out newTarget);

            if (newTargetId == -1)
                return;

            // If the returned id no longer resolves to a unit, nothing changes.
            RTSBattleObject betterTarget = mSimulation.InstanceTable.GetUnitByInstanceID( newTargetId );
            if ( betterTarget != null )
            {
                // The stack is replaced by a single entry carrying only the unit id. Its priority,
                // ability, order and flags are left at their default values.
                ClearAllTargetsFromStack();

                TargetStackData data = new TargetStackData();
                data.UnitId = betterTarget.InstanceID;

                AddTargetToStack( data );
                Target = betterTarget;

                RTSGridPather pather = mSimulation.Grid.Pather;

                // The pather is reinitialized before use. The path endpoint moves to the cell
                // found by the line test only if the current order has an underlying path and the
                // pather accepts the update, and only then does the order's location change to
                // match.
                pather.Initialize();
                GridPath path = CurrentOrder.GetUnderlyingPath();
                if (path != null && pather.TryToUpdatePathEndpoint(this, Target, path, newTarget))
                    CurrentOrder.Location = newTarget.ToFVector2();
            }
        }
        /// <summary>
        /// Attacking units aiming at a wall drop their reserved attack destination and fall back to
        /// idle while moving to or attacking that target. Other teams, targets and states are
        /// untouched.
        /// </summary>
        public void OnWallDestroyed()
        {
            if ( Team == Team.Attacker && Target != null && Target.IsWall  )
            {
                switch ( AIState )
                {
                    case AIStateType.MovingToTarget:
                    case AIStateType.Attacking:
                        {
                            DropAttackReservedDestination("drop");
                            AbortToIdleState();
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Returns the instance id of a closer, at-least-equal-priority target that passes the line
        /// test, or -1. newTarget is meaningful only with a valid id, because failing candidates
        /// may also write to it.
        /// </summary>
        private int CheckForBetterTarget(out Vec2i16 newTarget)
        {
            newTarget = Vec2i16.Zero;
            
            if (Target == null)
                return -1;

            RTSAbility ability = CurrentAbilityUsageOrFirstNonPassiveAbility;
            if (ability == null)
                return -1;

            ProtoAbility prettyBadAbility = ability.Proto;
            // Abilities without target priorities never retarget.
            if (UnitBehavior == null || prettyBadAbility.TargetPriorities.Count == 0)
                return -1;

            RelationType currentTargetRelation;
            bool currentTargetIsDemigod;

            // The current target's priority is the bar candidates must reach. The relation and
            // demigod outputs are not used afterwards.
            FixedPointNumber currentTargetPriority =
                prettyBadAbility.GetTargetPriorityAdjustment(Team, Target.ProtoUnit, Target.Team, Target.HitpointsFraction, out currentTargetRelation, out currentTargetIsDemigod, Target);
            // Squared distance, compared against squared candidate distances below, so no square
            // root is needed.
            FixedPointNumber distToCurrentTargetSqr = (Target.Position - Position).SqrMagnitude();

            // The simulation's shared scratch map is overwritten here, so its earlier contents are
            // lost and it holds this unit's pathable cells afterwards.
            BitSet badUnits = mSimulation.ScratchCellMap;

            // -1 to start at first element
            int index = -1;

            // The pathable-cell map is built lazily, at most once per call, and only when some
            // candidate survives the cheaper filters.
            bool haveTerrans = false;

            RTSBattleObject possibleTarget;
            FixedPointNumber priority;
            // Candidates come from SelectNextPossibleTarget. Reaching the current target in that
            // sequence ends the search with no change.
            while (SelectNextPossibleTarget(ref index, out possibleTarget, out priority))
            {
                // if we've gotten to our own target then we're done
                if (possibleTarget == Target)
                    return -1;

                if (possibleTarget.ProtoUnit.Tags[ProtoUnitTag.Unselectable])
                    continue;

                if (!mSimulation.BuildingAttackers.CanAttackerTargetUnit(this, possibleTarget))
                    continue;

                // Equal priority is allowed, so a strictly closer candidate of the same priority
                // can win.
                if (priority < currentTargetPriority)
                    continue;

                // don't bother with anything that isn't closer then our current target
                FixedPointNumber distToPossibleTarget = (possibleTarget.Position - Position).SqrMagnitude();

                // Only strictly closer candidates are kept; an equally distant one is skipped.
                if (distToPossibleTarget >= distToCurrentTargetSqr)
                    continue;

                // Defenders only consider candidates within their defense range. The distance
                // output is ignored.
                bool isDefender = AIType == UnitAIType.Defender;

                if (isDefender)
                {
                    FixedPointNumber distSq;
                    bool targetWithinRangeOfDefense = IsTargetWithinRangeOfDefense(possibleTarget, out distSq);

                    if (!targetWithinRangeOfDefense)
                        continue;
                }

                if (!haveTerrans)
                {
                    haveTerrans = true;

                    badUnits.Clear();

                    // Defenders read the defender terrain set; everyone else reads the regular
                    // dynamic terrains.
                    MapGridTerrain[] terrains = isDefender
                        ? mSimulation.Grid.DynamicDefenderTerrains
                        : mSimulation.Grid.DynamicTerrains;

                    // Marks the union of pathable cells for every area bit set in the behavior,
                    // using the unit's footprint width. Area values beyond the terrain array are
                    // skipped.
                    foreach (int areaVal in UnitBehavior.PathableAreas.SetBitIndices)
                    {
                        UnitPathableAreas pathableArea = (UnitPathableAreas)areaVal;

                        if (terrains.Length <= (int)pathableArea)
                            continue;

                        MapGridTerrain dynamicTerrain = terrains[(int)pathableArea];

                        dynamicTerrain.PopulatePathableCells(badUnits, ProtoUnit.Footprint.x);
                    }
                }

                // The first candidate passing the line test is returned. Later candidates are
                // never compared with it.
                if (!BetterTargetLOSTest(possibleTarget, ability, badUnits, ref newTarget))
                    continue;

                return possibleTarget.InstanceID;
            }

            return -1;
        }

        /// <summary>
        /// Does nothing for units without an AI type or while stunned, distracted or under
        /// construction.
        /// </summary>
        private void UpdateAI()
        {
            if (AIType == UnitAIType.None || IsStunned || IsDistracted || IsUnderConstruction)
                return;

            // A living unit with no state starts in SummonPause until its spawn finish time has
            // passed, then Idle. A dead unit keeps None but is still dispatched below.
            if (AIState == AIStateType.None && !IsDead)
            {
                if (!UtilityExtensions.GameTimerHasFinished(mSpawnFinishTime, mSimulation))
                    AIState = AIStateType.SummonPause;
                else
                    AIState = AIStateType.Idle;
            }

            switch (AIType)
            {
                case UnitAIType.Healer:
                    UpdateHealerAI();
                    break;

                case UnitAIType.Minion:
                    UpdateMinionAI();
                    break;

                case UnitAIType.WallBreaker:
                    UpdateWallBreakerAI();
                    break;

                case UnitAIType.WallBreaker2:
                    UpdateWallBreaker2AI();
                    break;

                case UnitAIType.Sapper:
                    UpdateSapperAI();
                    break;

                case UnitAIType.Defender:
                    UpdateDefenderAI();
                    break;

                case UnitAIType.Tower:
                    UpdateTowerAI();
                    break;

                // Spawner AI has no per-tick update here.
                case UnitAIType.Spawner:
                    break;
            }
        }
        /// <summary>
        /// One entry of a unit's target stack. It is either a unit target (UnitId not -1) or a
        /// location target (UnitId -1 with a move order). With neither, both predicates are false.
        /// </summary>
        public struct TargetStackData
        {
            /// <summary>
            /// Bit positions inside mFlags; cMaxCount counts the flags and is never used as one.
            /// </summary>
            private enum Flags { IsInvalid, CantGetInRangeWithOrder, IsAlreadyInRange, IsBuilding, IsWall, IsObstruction, IsFlared, IsFlareObstruction, UsesSharedPath, cMaxCount }
            private BitVector32 mFlags;

            public int UnitId;
            public UnitOrder MoveOrder;
            public RTSAbility Ability;
            public FixedPointNumber TargetPriority;
            public TimeSpan AcquiredTime;

            public bool IsInvalid { get { return mFlags[(int)Flags.IsInvalid]; } private set { mFlags[(int)Flags.IsInvalid] = value; } }
            public bool IsNotInvalid { get { return !mFlags[(int)Flags.IsInvalid]; } }
            public bool CantGetInRangeWithOrder { get { return mFlags[(int)Flags.CantGetInRangeWithOrder]; } set { mFlags[(int)Flags.CantGetInRangeWithOrder] = value; } }
            public bool IsAlreadyInRange { get { return mFlags[(int)Flags.IsAlreadyInRange]; } set { mFlags[(int)Flags.IsAlreadyInRange] = value; } }
            public bool IsBuilding { get { return mFlags[(int)Flags.IsBuilding]; } set { mFlags[(int)Flags.IsBuilding] = value; } }
            public bool IsWall { get { return mFlags[(int)Flags.IsWall]; } set { mFlags[(int)Flags.IsWall] = value; } }
            public bool IsObstruction { get { return mFlags[(int)Flags.IsObstruction]; } set { mFlags[(int)Flags.IsObstruction] = value; } }
            public bool IsFlared { get { return mFlags[(int)Flags.IsFlared]; } set { mFlags[(int)Flags.IsFlared] = value; } }
            public bool IsFlareObstruction { get { return mFlags[(int)Flags.IsFlareObstruction]; } set { mFlags[(int)Flags.IsFlareObstruction] = value; } }
            public bool UsesSharedPath { get { return mFlags[(int)Flags.UsesSharedPath]; } set { mFlags[(int)Flags.UsesSharedPath] = value; } }
            public bool IsUnitTarget { get { return UnitId != -1; } }
            public bool IsLocationTarget { get { return MoveOrder != null && UnitId == -1; } }

            /// <summary>
            /// Disposes and drops the move order but leaves every other field. Because this is a
            /// struct, copies made earlier still reference the disposed order.
            /// </summary>
            public void Clear()
            {
                if (MoveOrder != null)
                {
                    MoveOrder.Dispose();
                    MoveOrder = null;
                }
            }

            public override string ToString()
            {
                return string.Format("{0} p:{1} o:{2} a:{3}", UnitId, TargetPriority, MoveOrder, Ability);
            }

            /// <summary>
            /// Builds a fresh sentinel each time: id -1, priority -1, invalid time and the
            /// IsInvalid flag. Within this struct it is the only code that sets IsInvalid.
            /// </summary>
            static public TargetStackData Invalid
            {
                get
                {
                    TargetStackData result = new TargetStackData
                    {
                        UnitId = -1,
                        TargetPriority = FixedPointNumber.NegativeOne,
                        AcquiredTime = RTSSimulation.cInvalidGameTime
                    };
                    result.IsInvalid = true;

                    return result;
                }
            }

            /// <summary>
            /// Compares flags, id, ability, priority and time but not MoveOrder, so entries with
            /// different orders can still compare equal.
            /// </summary>
            public bool IsEqual(ref TargetStackData other)
            {
                return mFlags == other.mFlags
                    && UnitId == other.UnitId
                    && Ability == other.Ability
                    && TargetPriority == other.TargetPriority
                    && AcquiredTime == other.AcquiredTime;
            }

            /// <summary>
            /// Keeps every field except the order, so the copy owns nothing to dispose.
            /// </summary>
            public TargetStackData CopyForUsePreviousObstructionTarget()
            {
                TargetStackData result = new TargetStackData
                {
                    mFlags = mFlags,
                    UnitId = UnitId,
                    MoveOrder = null,   // Only the primary needs the order, the secondary is only for fail-over.
                    Ability = Ability,
                    TargetPriority = TargetPriority,
                    AcquiredTime = AcquiredTime
                };

                return result;
            }

            /// <summary>
            /// The typed null local selects the overload that takes an ability, so the entry has
            /// neither ability nor order.
            /// </summary>
            static public TargetStackData ForUnitWithoutPath(RTSBattleObject attacker, RTSBattleObject target, FixedPointNumber priority)
            {
                RTSAbility ability = null;
                return ForUnit(attacker, ability, target, priority, null, attacker.mSimulation.CurrentGameTime);
            }

            static public TargetStackData ForUnitWithPath(
                RTSBattleObject attacker, RTSBattleObject target, FixedPointNumber priority, UnitOrder moveOrder)
            {
                // Uses the attacker's current or first non-passive ability, stamped with the
                // current game time.
                return ForUnit(attacker, target, priority, moveOrder, attacker.mSimulation.CurrentGameTime);
            }

            static public TargetStackData ForUnitAndUnReachablePath(RTSBattleObject attacker, RTSBattleObject target,
                                                                    FixedPointNumber priority, GridPath unreachablePath)
            {
                // Builds the entry exactly like a reachable path, then flips the flag that the
                // reachable builder clears.
                TargetStackData result = ForUnitAndReachablePath(attacker, target, priority, unreachablePath);
                // An unreachable path still carries its order, but the flag is set so callers
                // know the order cannot bring the unit into range.
                result.CantGetInRangeWithOrder = true;

                return result;
            }

            static public TargetStackData ForUnitAndReachablePath(RTSBattleObject attacker, RTSBattleObject target,
                                                                  FixedPointNumber priority, GridPath reachablePath)
            {
                // A null path only triggers the assertion; construction continues and the path is
                // passed on.
                if (reachablePath == null)
                    BFDebug.Assert("ForUnitAndReachablePath passed a null path.  unit:{0}  target:{1}", attacker, target);

                UnitOrder moveOrder;

                // A target with zero move speed gets a plain path order. A moving target gets a
                // target-tracking order, which may attack obstructions only for attacking units
                // that can attack walls.
                if (target.MoveSpeed == FixedPointNumber.Zero)
                    moveOrder = new MoveWithPathOrder(attacker, target, reachablePath, true);
                else
                {
                    moveOrder = new MoveWithTargetPathOrder(attacker, target, reachablePath, true);
                    moveOrder.CanTargetObstructions = attacker.Team == Team.Attacker && attacker.CanAttackWalls;
                }

                TargetStackData result = ForUnit(attacker, target, priority, moveOrder, attacker.mSimulation.CurrentGameTime);
                // Already clear from ForUnit's fresh flags; set explicitly so this builder's
                // result never carries the flag.
                result.CantGetInRangeWithOrder = false;

                return result;
            }

            static public TargetStackData ForUnit(RTSBattleObject attacker, RTSBattleObject target, FixedPointNumber priority,
                                                  UnitOrder moveOrder, TimeSpan acquiredTime)
            {
                RTSAbility ability = attacker.CurrentAbilityUsageOrFirstNonPassiveAbility;
                return ForUnit(attacker, ability, target, priority, moveOrder, acquiredTime);
            }

            /// <summary>
            /// All flags start clear, and only IsBuilding is copied from the target.
            /// </summary>
            static public TargetStackData ForUnit(RTSBattleObject attacker, RTSAbility ability, RTSBattleObject target,
                                                  FixedPointNumber priority, UnitOrder moveOrder, TimeSpan acquiredTime)
            {
                TargetStackData result = new TargetStackData
                {
                    mFlags = new BitVector32(),
                    UnitId = target.InstanceID,
                    MoveOrder = moveOrder,
                    Ability = ability,
                    TargetPriority = priority,
                    AcquiredTime = acquiredTime
                };

                result.IsBuilding = target.IsBuilding;

                return result;
            }

            /// <summary>
            /// Location entries carry no ability and zero priority. The id of -1 makes
            /// IsLocationTarget true whenever the order is non-null.
            /// </summary>
            static public TargetStackData ForLocation(UnitOrder moveOrder, TimeSpan acquiredTime)
            {
                TargetStackData result = new TargetStackData
                {
                    mFlags = new BitVector32(),
                    UnitId = -1,
                    MoveOrder = moveOrder,
                    TargetPriority = FixedPointNumber.Zero,
                    AcquiredTime = acquiredTime
                };

                return result;
            }
        }
        /// <summary>
        /// Pairs a blocked target's entry with the entry of the obstruction in its way. The pair
        /// counts as invalid when either half is invalid.
        /// </summary>
        struct PreviousObstructionData
        {
            public TargetStackData ObstructedTargetData;
            public TargetStackData ObstructionData;

            /// <summary>
            /// The bool argument only selects this constructor; its value is ignored.
            /// </summary>
            private PreviousObstructionData(bool dummy)
            {
                ObstructedTargetData = TargetStackData.Invalid;
                ObstructionData = TargetStackData.Invalid;
            }

            static public PreviousObstructionData Invalid { get { return new PreviousObstructionData(true); } }
            /// <summary>
            /// A default-initialized pair has both flag sets clear and so reads as valid; the
            /// Invalid property is what produces a sentinel.
            /// </summary>
            public bool IsInvalid { get { return ObstructedTargetData.IsInvalid || ObstructionData.IsInvalid; } }
            public bool IsNotInvalid { get { return ObstructedTargetData.IsNotInvalid && ObstructionData.IsNotInvalid; } }
        }
        /// <summary>
        /// A negative AbilityIndex means no ability is in use. A default instance (index 0) reads
        /// as valid.
        /// </summary>
        public struct AbilityUsageData
        {
            public int DesiredAbilityIndex;
            public int AbilityIndex;

            public bool IsValid { get { return AbilityIndex >= 0; } }
            public bool IsInvalid { get { return AbilityIndex < 0; } }
        }

        /// <summary>
        /// Counts consecutive hits on one target, overall and per ability. Clear marks the target
        /// and ability as none (-1).
        /// </summary>
        public struct LastAttackedTargetData
        {
            public int UnitId;
            public int TotalHitCount;

            public int AbilityIndex;
            public int AbilityHitCount;

            public void Clear()
            {
                UnitId = -1;

                TotalHitCount = 0;

                AbilityIndex = -1;
                AbilityHitCount = 0;
            }

            /// <summary>
            /// Example: two hits on unit 5 with ability 0 give 2 total and 2 ability hits. A hit
            /// with ability 1 on the same unit gives 3 total and 1 ability hit. A hit on unit 7
            /// clears everything, then records 1 total and 1 ability hit.
            /// </summary>
            public void SetFromAttack(int currentAbilityIndex, int currentTargetId)
            {
                if (UnitId != currentTargetId)
                {
                    Clear();
                    UnitId = currentTargetId;
                }

                ++TotalHitCount;

                if (AbilityIndex != currentAbilityIndex)
                {
                    AbilityIndex = currentAbilityIndex;
                    AbilityHitCount = 0;
                }

                ++AbilityHitCount;
            }
        }

        /// <summary>
        /// Timing of a started ability. The constructor marks all three times invalid until they
        /// are filled in.
        /// </summary>
        private struct AbilityStartResult
        {
            public TimeSpan AttackLaunchTime;
            public TimeSpan EndTime;
            public TimeSpan AttackImpactTime;
            public bool UseAbility;

            public AbilityStartResult(bool useAbility)
            {
                AttackLaunchTime = RTSSimulation.cInvalidGameTime;
                EndTime = RTSSimulation.cInvalidGameTime;
                AttackImpactTime = RTSSimulation.cInvalidGameTime;
                UseAbility = useAbility;
            }
        }

        /// <summary>
        /// Bit positions for AI state flags; cMaxCount counts them.
        /// </summary>
        private enum AIFlags { IsIdle, CanAttackWalls, IgnoreWallBattleCostMovementMultiplier, IsMobileDefender, IsMythDefender,
            IsWaitingForTargets, PauseTargetSearching, IgnoreFlareChecksUntilAfterCurrentTarget, SkipImpossibleStaticTargetsCheck, PauseAI, cMaxCount }

        /// <summary>
        /// Bit positions for the object's general state flags; cMaxCount counts them.
        /// </summary>
        private enum Flags { NeedsUpdates, IsForBuilderInspectionOnly, ContributesToVictoryPercent, IsDead, IsDeadBySelfDestruction, MovedDirectly, IsRangedAttacker, HasMinRangeAbilities,
            UseReservedDestinations, HasReservedDestination, AttackingWithAbility, IsAttackingObstruction, IsThrowVictim, IsElemental, IsFinisherVictim, IsCharmed, IsBrieflyInvisible, IsChargingTarget,
            CanBeShattered, IsStunIndefinite, IsDistractingUnits, IsDistracted, IgnoreCurrentFlaredTarget, CurrentFlareTargetTested, CannotTakeDamage, CannotTakeDamageFtueHack, CannotBeHealed, IsProtectedFromSpells, NextAttackCrit, NextAttackCharge,
            ImmuneToTaunt, ImmuneToStun, ImmuneToKnockback, IsFrozen, IsOnLightning, RecordNextPathfind, StartingArmorDepleted, IsWallOpen, cMaxCount }

        /// <summary>
        /// Describes how a stun is applied. The EndPosition below is null when no knockback end
        /// point is given.
        /// </summary>
        public struct StunParameters
        {
            public StunEffectType StunType;
            public bool IsKnockback;
            public bool IsFlinch;
            public bool IsFromFinisherMove;
            public bool IsFromGettingThrown;
            public bool IsDueToHurricane;
            public bool CanBeShattered;
            public bool IsIndefinite;

            public FVector2? EndPosition;        // optional set of end coordinates for knockback
        }

        public struct TryToReachTargetParams
        {
            public bool IsPlayerOrder;
            public bool ForceIgnorePathSharing;     // set to true when we want to force move a unit even if it is already in the middle of waylaying the target we specifically want to move it to attack
        }
        /// <summary>
        /// AI states of a unit. UpdateAI replaces None with SummonPause or Idle for living units.
        /// </summary>
        public enum AIStateType { None, SummonPause, Idle, Attacking, MovingToTarget, MovingToIdle, Panic, MovingToLocation }

        private struct AttackingUnitData
        {
            public RTSBattleObject Unit;
            public FixedPointNumber Priority;
            public RelationType Relation;
        }

        private struct DamageOverTimeData
        {
            public RTSBaseEffect EffectInstigator;
            public EffectLifeTimeHandle ExpirationHandle;
            public DamageOverTimeType DotType;

            public int StatModTokenId;
        }
        private struct ClearLightningArgs
        {
            public RTSBattleObject Obj;
        }
        /// <summary>
        /// Bit flags selecting which teams' AI is logged; All combines the three.
        /// </summary>
        [Flags]
        public enum LogFlagsForAI { Neutral = (1 << 0), Attacker = (1 << 1), Defender = (1 << 2), All = Neutral | Attacker | Defender }
        #endregion

        /// <summary>
        /// Snapshot of one candidate target used for ranking. DistRingNumber buckets the distance
        /// into perception rings.
        /// </summary>
        public struct PossibleTargetData
        {
            public int TargetId;
            public Vec2i16 PositionCenter;
            public FixedPointNumber Priority;
            public FixedPointNumber DistSq;
            public FixedPointNumber HealthFraction;
            public int DistRingNumber;

            public PossibleTargetData(RTSBattleObject target, FixedPointNumber priority, FixedPointNumber distSq, FixedPointNumber perceptionRadius)
            {
                TargetId = target.InstanceID;
                PositionCenter = target.CenterPoint.ToVec2i16();
                Priority = priority;
                DistSq = distSq;
                HealthFraction = target.HitpointsFraction;

                // Distance is recovered from the squared distance given by the caller.
                FixedPointNumber distSqrt = DistSq.Sqrt();

                ProtoUnitBehavior unitBehavior = target.ProtoUnit.BehaviorId.Proto as ProtoUnitBehavior;

                FixedPointNumber perceptionToUse;
                // Chooses the perception range in this order: the caller's radius when the global
                // switch is on and the radius is positive, then the target's own behavior range if
                // non-zero, then the global default.
                if (RTSData.ProtoGlobals.UsePerceptionRadius && perceptionRadius > FixedPointNumber.Zero)
                    perceptionToUse = perceptionRadius;
                else if (unitBehavior != null && unitBehavior.AdjacentPerceptionRange != FixedPointNumber.Zero)
                    perceptionToUse = unitBehavior.AdjacentPerceptionRange;
                else
                    perceptionToUse = RTSData.ProtoGlobals.Battle.AdjacentPerceptionRange;

                // Ring 0 is inside the perception range, and each further ring is
                // PerceptionRangeDelta wide. Example: distance 8, range 2 and delta 3 give 1 + 6/3
                // = ring 3.
                if (distSqrt < perceptionToUse)
                    DistRingNumber = 0;
                else
                    DistRingNumber = 1 + (int)((distSqrt - perceptionToUse) / RTSData.ProtoGlobals.Battle.PerceptionRangeDelta);
            }

            public override string ToString()
            {
                return string.Format("{0} p:{1} v:{2} c:{3}", TargetId, Priority, DistSq, PositionCenter);
            }
        }

        /// <summary>
        /// Records a target and ability pair found impossible to attack, with the reasons as flags.
        /// A LastPosition of (-1,-1) means no position was stored.
        /// </summary>
        private struct ImpossibleTargetData
        {
            private enum Flags { HasDifferentPlacementArea, DueToNegativeTargetPriority, DueToUnreachablePath }
            public BitVector32 mFlags;

            public int ObjectId;
            public ProtoAbility Ability;
            public Vec2i16 LastPosition;

            public ImpossibleTargetData(int objId, ProtoAbility ability)
            {
                ObjectId = objId;
                mFlags = new BitVector32();
                LastPosition = Vec2i16.NegativeOne;
                Ability = ability;
            }

            public bool HasLastPosition { get { return LastPosition != Vec2i16.NegativeOne; } }

            public bool HasDifferentPlacementArea
            {
                get { return mFlags[(int)Flags.HasDifferentPlacementArea]; }
                set { mFlags[(int)Flags.HasDifferentPlacementArea] = value; }
            }
            public bool DueToNegativeTargetPriority
            {
                get { return mFlags[(int)Flags.DueToNegativeTargetPriority]; }
                set { mFlags[(int)Flags.DueToNegativeTargetPriority] = value; }
            }
            public bool DueToUnreachablePath
            {
                get { return mFlags[(int)Flags.DueToUnreachablePath]; }
                set { mFlags[(int)Flags.DueToUnreachablePath] = value; }
            }

            /// <summary>
            /// Matches on both object id and ability; a null list contains nothing.
            /// </summary>
            static public bool ContainsId(List<ImpossibleTargetData> list, int objId, ProtoAbility ability)
            {
                if (list != null)
                {
                    foreach (ImpossibleTargetData data in list)
                    {
                        if (data.ObjectId == objId && data.Ability == ability)
                            return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Removes entries from the list, always keeping those due to negative priority. With
            /// the matching options it also keeps entries with different placement areas and
            /// entries whose target still sits on its recorded cell.
            /// </summary>
            static public void Clear(RTSBattleSim sim, List<ImpossibleTargetData> list, bool retainEntriesWithDiffAreas=false, bool retainEntriesWithSamePos=false)
            {
                if (list == null)
                    return;

                // Traverse backwards so we can remove entries without breaking the values of items we haven't visited.
                for (int index = list.Count - 1; index >= 0; --index)
                {
                    ImpossibleTargetData data = list[index];

                    if (data.DueToNegativeTargetPriority)
                        continue;
                    if (data.HasDifferentPlacementArea && retainEntriesWithDiffAreas)
                        continue;
                    if (data.HasLastPosition && retainEntriesWithSamePos)
                    {
                        RTSBattleObject target = sim.InstanceTable.GetUnitByInstanceID(data.ObjectId);
                        if (target.Position.ToVec2i16() == data.LastPosition)
                            continue;
                    }

                    list.RemoveAt(index);
                }
            }
        }
    }

    /// <summary>
    /// Some special rules for autoselecting targets for sapper AIs.
    /// </summary>
    public sealed class SapperPotentialTargetsFinder : PotentialTargetsFinder
    {
        /// <summary>
        /// Set when the support query found nothing, so the next option setup falls back to the
        /// base unit options.
        /// </summary>
        private bool mSapperSupportFailedToFindTargets;

        public SapperPotentialTargetsFinder(RTSBattleSim sim, ProtoUnit protoUnit)
            : base(sim, protoUnit)
        {
        }

        /// <summary>
        /// The first pass selects the faction being buffed and spawned entities, including walls.
        /// The retry pass uses the base class options.
        /// </summary>
        protected override void ModifyQueryWithUnitOptions(SimObjectQuery query)
        {
            // If the current search exhausted unreachable entities without finding anything, let's repeat once with only reachable entities.
            if (mSapperSupportFailedToFindTargets)
            {
                base.ModifyQueryWithUnitOptions(query);
                return;
            }

            // Select faction being buffed and spawned entities (including walls).
            query.PopulateOptionsForSapperSupport(Unit, Team);
            ModifyQueryForPossibleTargets(query);
        }

        /// <summary>
        /// Runs at most two queries. The flag is reset at the start of every call, so each call
        /// begins with the support query.
        /// </summary>
        public override int QueryPossibleTargets(out List<int> nearList, out List<int> farList)
        {
            mSapperSupportFailedToFindTargets = false;

            nearList = null;
            farList = null;

            int numTargets = 0;

            // Search for friendly buffs or spawn targets while ignoring unreachable entities.
            numTargets = QueryPossibleTargets();

            // If the current search exhausted unreachable entities without finding anything, let's repeat once with only reachable entities.
            if (numTargets == 0)
            {
                mSapperSupportFailedToFindTargets = true;
                numTargets = QueryPossibleTargets();
                // When both passes come up empty, the lists stay null and 0 is returned.
                if (numTargets == 0)
                    return 0;
            }

            // The returned lists are the finder's own fields, so the next query changes what the
            // caller sees.
            nearList = mNearTargets;
            farList = mFarTargets;

            return nearList.Count + farList.Count;
        }
    }    
}
