using System;
using System.Collections.Generic;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// The AI state machine part of a battle unit: its state and flags, its orders, the stack of
    /// targets it means to attack (with the path to each), the start of attacks, and the AIs of
    /// towers, sappers and wall breakers.
    /// </summary>
    public sealed partial class RTSBattleObject
    {
        #region AI flags and state

        public bool IsIdle
        {
            get { return mAIFlags[(int)AIFlags.IsIdle]; }
            private set { mAIFlags[(int)AIFlags.IsIdle] = value; }
        }

        /// <summary>
        /// Walls count as targets of this unit (its card says so for its team).
        /// </summary>
        public bool CanAttackWalls
        {
            get { return mAIFlags[(int)AIFlags.CanAttackWalls]; }
            set { mAIFlags[(int)AIFlags.CanAttackWalls] = value; }
        }

        public bool IgnoreWallBattleCostMovementMultiplier
        {
            get { return mAIFlags[(int)AIFlags.IgnoreWallBattleCostMovementMultiplier]; }
            set { mAIFlags[(int)AIFlags.IgnoreWallBattleCostMovementMultiplier] = value; }
        }

        public bool IsMobileDefender
        {
            get { return mAIFlags[(int)AIFlags.IsMobileDefender]; }
            private set { mAIFlags[(int)AIFlags.IsMobileDefender] = value; }
        }

        public bool IsMythDefender
        {
            get { return mAIFlags[(int)AIFlags.IsMythDefender]; }
            set { mAIFlags[(int)AIFlags.IsMythDefender] = value; }
        }

        /// <summary>
        /// No target could be found: the unit waits until a unit spawns or a target changes.
        /// </summary>
        public bool IsWaitingForTargets
        {
            get { return mAIFlags[(int)AIFlags.IsWaitingForTargets]; }
            set { mAIFlags[(int)AIFlags.IsWaitingForTargets] = value; }
        }

        public bool PauseTargetSearching
        {
            get { return mAIFlags[(int)AIFlags.PauseTargetSearching]; }
            set { mAIFlags[(int)AIFlags.PauseTargetSearching] = value; }
        }

        public bool IgnoreFlareChecksUntilAfterCurrentTarget
        {
            get { return mAIFlags[(int)AIFlags.IgnoreFlareChecksUntilAfterCurrentTarget]; }
            set { mAIFlags[(int)AIFlags.IgnoreFlareChecksUntilAfterCurrentTarget] = value; }
        }

        public bool SkipImpossibleStaticTargetsCheck
        {
            get { return mAIFlags[(int)AIFlags.SkipImpossibleStaticTargetsCheck]; }
            set { mAIFlags[(int)AIFlags.SkipImpossibleStaticTargetsCheck] = value; }
        }

        public UnitAIType AIType
        {
            get { return mAIType; }
        }

#pragma warning disable 618
        /// <summary>
        /// The state of the unit's AI; a change is told to the UX.
        /// </summary>
        public AIStateType AIState
        {
            get { return mAIState; }
            set
            {
                AIStateType old = mAIState;
                if (old == value)
                {
                    return;
                }

                mAIState = value;
                IsIdle = value == AIStateType.Idle;
                if (mSimulation != null)
                {
                    mSimulation.UxEventAIStateChange(this, old, value);
                }
            }
        }
#pragma warning restore 618

        /// <summary>
        /// The AI runs (it is past its summoning pause).
        /// </summary>
        public bool IsAIReady
        {
            get { return AIType != UnitAIType.None && AIState != AIStateType.None && AIState != AIStateType.SummonPause; }
        }

        /// <summary>
        /// Still coming down after being summoned.
        /// </summary>
        public bool IsBeingSummoned
        {
            get { return mSimulation != null && !UtilityExtensions.GameTimerHasFinished(mSpawnFinishTime, (RTSSimulation)mSimulation); }
        }

        public PotentialTargetsFinder TargetsFinder { get; private set; }

        public bool HasTargetsInStack
        {
            get { return mTargetsStack != null && mTargetsStack.Count > 0; }
        }

        /// <summary>
        /// The unit is dropped back to idle: orders and the current target go, the stack stays.
        /// </summary>
        public void AbortToIdleState()
        {
            ClearAIOrders(false);
            ClearTargetWithoutPrevTracking();
            if (AttackingWithAbility)
            {
                OnAbilityFinished();
            }

            AIState = AIStateType.Idle;
        }

        /// <summary>
        /// Drops the current order and (with clearTargets) every target the unit meant to attack.
        /// </summary>
        public void ClearAIOrders(bool clearTargets)
        {
            ClearCurrentOrder();
            if (clearTargets)
            {
                ClearAllTargetsFromStack();
                SwitchCurrentTargetStackData(-1);
            }
        }

        public void ClearCurrentOrder()
        {
            if (mCurrentOrder == null)
            {
                return;
            }

            UnitOrder order = mCurrentOrder;
            mCurrentOrder = null;
            order.Dispose();
        }

        private void ClearAIState()
        {
            ClearAIOrders(true);
            IsWaitingForTargets = false;
            PauseTargetSearching = false;
            mTargetsStack = null;
        }

        /// <summary>
        /// Leaves the idle state for good (the unit is removed).
        /// </summary>
        private void RemoveFromIdleUnitState()
        {
            IsIdle = false;
        }

        /// <summary>
        /// A player order: walk to the cell, dropping what the unit was doing.
        /// </summary>
        public void OrderMoveTo(Vec2i16 location, bool playerOrder)
        {
            if (IsDead || IsBuilding || MoveSpeed <= FixedPointNumber.Zero)
            {
                return;
            }

            MoveWithPathOrder order = MoveWithPathOrder.Create(this, location.ToFVector2(), playerOrder);
            if (order == null)
            {
                return;
            }

            ClearAIOrders(true);
            order.IsPlayerOrder = playerOrder;
            order.PostInitialize();
            mCurrentOrder = order;
            AIState = AIStateType.MovingToLocation;
        }

        #endregion

        #region Target stack

        /// <summary>
        /// Puts a target on top of the stack (it is attacked next).
        /// </summary>
        public void AddTargetToStack(TargetStackData data)
        {
            if (mTargetsStack == null)
            {
                mTargetsStack = new List<TargetStackData>();
            }

            RTSBattleObject target = data.UnitId != -1 && mSimulation != null ? mSimulation.InstanceTable.GetUnitByInstanceID(data.UnitId) : null;
            if (target != null)
            {
                data.IsBuilding = target.IsBuilding;
                data.IsWall = target.IsWall;
            }

            mTargetsStack.Add(data);
            IsWaitingForTargets = false;
        }

        /// <summary>
        /// Makes the unit go for target next (an order from outside its own AI).
        /// </summary>
        public void AddTargetToStack(RTSBattleObject target)
        {
            if (target == null)
            {
                return;
            }

            AddTargetToStack(TargetStackData.ForUnitWithoutPath(this, target, FixedPointNumber.MaxValue));
            if (AIState == AIStateType.Attacking || AIState == AIStateType.MovingToTarget)
            {
                ClearAIOrders(false);
                ClearTargetWithoutPrevTracking();
                AIState = AIStateType.MovingToIdle;
            }
        }

        /// <summary>
        /// The stack index of the next target the unit can get at, or -1. A dead target on top is
        /// dropped; with an empty stack the best possible target is searched, and a path to a
        /// place in range is made (or, behind a wall, the wall goes on top as an obstruction).
        /// </summary>
        private int TryToReachNextTarget()
        {
            while (HasTargetsInStack)
            {
                TargetStackData top;
                int index = GetNextTargetFromStack(out top);
                if (top.IsLocationTarget)
                {
                    return index;
                }

                RTSBattleObject target = mSimulation.InstanceTable.GetUnitIfAlive(top.UnitId);
                if (target != null)
                {
                    return index;
                }

                RemoveTargetStackElement(index);
            }

            if (TargetsFinder == null)
            {
                return -1;
            }

            int psblTargetIndex = -1;
            RTSBattleObject candidate;
            FixedPointNumber priority;
            while (SelectNextPossibleTarget(ref psblTargetIndex, out candidate, out priority))
            {
                int abilityIndex = CurrentAbilityUsageOrFirstNonPassiveAbilityIndex;
                FixedPointNumber distance;
                if (IsTargetWithinRange(candidate, out distance, abilityIndex))
                {
                    TargetStackData inRange = TargetStackData.ForUnitWithoutPath(this, candidate, priority);
                    inRange.IsAlreadyInRange = true;
                    AddTargetToStack(inRange);
                    return mTargetsStack.Count - 1;
                }

                if (MoveSpeed <= FixedPointNumber.Zero)
                {
                    continue;
                }

                RTSGridPather pather = mSimulation.Grid.Pather;
                pather.Initialize();
                pather.SetFootprint(this);
                GridPath path;
                if (!pather.ReachablePath(this, candidate, out path))
                {
                    AddTemporaryImpossibleTarget(candidate);
                    continue;
                }

                if (path.BlockingObstructionId == -1)
                {
                    AddTargetToStack(TargetStackData.ForUnitAndReachablePath(this, candidate, priority, path));
                    return mTargetsStack.Count - 1;
                }

                RTSBattleObject obstruction = mSimulation.InstanceTable.GetUnitIfAlive(path.BlockingObstructionId);
                if (obstruction == null || !CanAttackWalls && obstruction.IsWall)
                {
                    AddTemporaryImpossibleTarget(candidate);
                    continue;
                }

                // The target goes under the obstruction blocking the way: the obstruction is
                // broken first (walking up to it along the path), then the target.
                AddTargetToStack(TargetStackData.ForUnitWithoutPath(this, candidate, priority));
                TargetStackData blocker = path.Count > 0
                    ? TargetStackData.ForUnitAndReachablePath(this, obstruction, priority, path)
                    : TargetStackData.ForUnitWithoutPath(this, obstruction, priority);
                blocker.IsObstruction = true;
                blocker.IsAlreadyInRange = path.Count == 0;
                AddTargetToStack(blocker);
                return mTargetsStack.Count - 1;
            }

            IsWaitingForTargets = true;
            return -1;
        }

        /// <summary>
        /// Goes for the current stack entry's unit: attacks at once when in range, else takes the
        /// entry's move order (or makes one) and walks.
        /// </summary>
        private void EngageCurrentUnitTarget()
        {
            RTSBattleObject target = mSimulation.InstanceTable.GetUnitIfAlive(mCurrentTargetStackData.UnitId);
            if (target == null)
            {
                AbortToIdleState();
                return;
            }

            if (mCurrentTargetStackData.IsObstruction && CanAttackWalls)
            {
                SetObstructionTarget(target, mCurrentTargetStackData.TargetPriority);
            }
            else
            {
                Target = target;
                mTargetPriority = mCurrentTargetStackData.TargetPriority;
            }

            if (mCurrentTargetStackData.IsAlreadyInRange || BeginAttackOnTarget(false))
            {
                if (AIState != AIStateType.Attacking)
                {
                    BeginAttackOnTarget(true);
                }

                return;
            }

            UnitOrder order = mCurrentTargetStackData.MoveOrder;
            mCurrentTargetStackData.MoveOrder = null;
            if (order == null)
            {
                GridPath path;
                RTSGridPather pather = mSimulation.Grid.Pather;
                pather.Initialize();
                pather.SetFootprint(this);
                if (MoveSpeed <= FixedPointNumber.Zero || !pather.ReachablePath(this, target, out path) || path.BlockingObstructionId != -1)
                {
                    AddTemporaryImpossibleTarget(target);
                    AbortToIdleState();
                    return;
                }

                order = target.MoveSpeed == FixedPointNumber.Zero
                    ? (UnitOrder)new MoveWithPathOrder(this, target, path, true)
                    : new MoveWithTargetPathOrder(this, target, path, true);
            }

            StartMoveOrder(order);
            AIState = AIStateType.MovingToTarget;
        }

        /// <summary>
        /// Walks to the current stack entry's location.
        /// </summary>
        private void EngageCurrentLocationTarget()
        {
            UnitOrder order = mCurrentTargetStackData.MoveOrder;
            mCurrentTargetStackData.MoveOrder = null;
            if (order == null)
            {
                AbortToIdleState();
                return;
            }

            ClearTargetWithoutPrevTracking();
            StartMoveOrder(order);
            AIState = AIStateType.MovingToLocation;
        }

        private void StartMoveOrder(UnitOrder order)
        {
            ClearCurrentOrder();
            MoveWithPathOrder pathOrder = order as MoveWithPathOrder;
            if (pathOrder != null)
            {
                pathOrder.PostInitialize();
            }

            MoveWithTargetPathOrder targetOrder = order as MoveWithTargetPathOrder;
            if (targetOrder != null)
            {
                targetOrder.PostInitialize();
            }

            MoveWithSharedPathOrder sharedOrder = order as MoveWithSharedPathOrder;
            if (sharedOrder != null)
            {
                sharedOrder.PostInitialize();
            }

            mCurrentOrder = order;
        }

        /// <summary>
        /// Starts attacking Target when it is in range of the unit's ability, when the walk to it
        /// has ended, or when forced: the walk stops and the unit turns to Attacking. False when
        /// it cannot attack yet.
        /// </summary>
        private bool BeginAttackOnTarget(bool force)
        {
            if (Target == null || Target.IsDead)
            {
                return false;
            }

            int abilityIndex = CurrentAbilityUsageOrFirstNonPassiveAbilityIndex;
            if (abilityIndex == -1)
            {
                return false;
            }

            // A unit whose walk has ended stands where the pather found it can attack from.
            bool arrived = mCurrentOrder != null && mCurrentOrder.IsFinished;
            FixedPointNumber distance;
            if (!force && !arrived && !IsTargetWithinRange(Target, out distance, abilityIndex))
            {
                return false;
            }

            // The path that brought the unit here may serve its squad for the same target.
            GridPath path = mCurrentOrder != null ? mCurrentOrder.GetUnderlyingPath() : null;
            if (path != null && AssignedUnitGroup != null)
            {
                AssignedUnitGroup.OnTargetEngaged(this, Target, Abilities[abilityIndex].Proto.Id, path);
            }

            ClearCurrentOrder();
            SetCurrentAbility(abilityIndex);

            AIState = AIStateType.Attacking;
            return true;
        }

        /// <summary>
        /// An idle unit whose order finished drops it.
        /// </summary>
        private void UpdateIdleUnitStateViaOrder()
        {
            if (mCurrentOrder != null && mCurrentOrder.IsFinishedOrCanceled)
            {
                ClearCurrentOrder();
            }
        }

        /// <summary>
        /// A moving target left the ability's range: it goes back on the stack and the unit
        /// follows up from idle.
        /// </summary>
        private bool UpdateMinionStateForTargetMovedOutOfRange()
        {
            if (Target == null || AttackingWithAbility || Target.MoveSpeed == FixedPointNumber.Zero)
            {
                return false;
            }

            FixedPointNumber distance;
            if (IsTargetWithinRange(Target, out distance, CurrentAbilityUsageOrFirstNonPassiveAbilityIndex))
            {
                return false;
            }

            AddTargetToStack(TargetStackData.ForUnitWithoutPath(this, Target, mTargetPriority));
            Target = null;
            ResetActiveAbilityStates(false);
            AIState = AIStateType.MovingToIdle;
            return true;
        }

        /// <summary>
        /// Attacked by a unit of higher priority than the target (a defender hitting a unit busy
        /// with a building): the attacker becomes the target.
        /// </summary>
        private bool UpdateMinionStateForAttackedResponse()
        {
            if (Target == null || AttackingWithAbility || LastAttackerSimId == -1 || LastAttackerSimId == Target.InstanceID)
            {
                return false;
            }

            RTSBattleObject attacker = mSimulation.InstanceTable.GetUnitIfAlive(LastAttackerSimId);
            if (attacker == null || attacker.Team == Team || attacker.IsBuilding || !Target.IsBuilding)
            {
                return false;
            }

            FixedPointNumber distance;
            if (!IsTargetWithinRange(attacker, out distance, CurrentAbilityUsageOrFirstNonPassiveAbilityIndex))
            {
                return false;
            }

            AddTargetToStack(TargetStackData.ForUnitWithoutPath(this, Target, mTargetPriority));
            TargetStackData response = TargetStackData.ForUnitWithoutPath(this, attacker, mTargetPriority + FixedPointNumber.One);
            response.IsAlreadyInRange = true;
            AddTargetToStack(response);
            Target = null;
            ResetActiveAbilityStates(false);
            AIState = AIStateType.MovingToIdle;
            return true;
        }

        /// <summary>
        /// Follows a flare: the flared target becomes the unit's next target (once, until the unit
        /// is done with it).
        /// </summary>
        private void UpdateFlaredTargetResponse()
        {
            RTSBattleObject flared = mSimulation.FlareAttackTarget;
            if (flared == null || flared.IsDead || IgnoreFlareChecksUntilAfterCurrentTarget || Team != Team.Attacker || Target == flared)
            {
                return;
            }

            if (mLastFlareUxTarget == flared.InstanceID)
            {
                return;
            }

            mLastFlareUxTarget = flared.InstanceID;
            TargetStackData data = TargetStackData.ForUnitWithoutPath(this, flared, FixedPointNumber.MaxValue);
            data.IsFlared = true;
            ClearAIOrders(false);
            ClearTargetWithoutPrevTracking();
            AddTargetToStack(data);
            AIState = AIStateType.MovingToIdle;
            mSimulation.UxEventUnitRespondingToFlare(this);
        }

        #endregion

        #region Other AIs

        /// <summary>
        /// A tower (a defense that cannot move) attacks the best target in range, keeps it while
        /// it stays in range and alive, and otherwise looks again.
        /// </summary>
        private void UpdateTowerAI()
        {
            if (AIState == AIStateType.SummonPause)
            {
                if (!IsBeingSummoned)
                {
                    AIState = AIStateType.Idle;
                }

                return;
            }

            int abilityIndex = CurrentAbilityUsageOrFirstNonPassiveAbilityIndex;
            if (abilityIndex == -1)
            {
                return;
            }

            FixedPointNumber distance;
            if (Target != null && !Target.IsDead && IsTargetWithinRange(Target, out distance, abilityIndex))
            {
                if (AIState != AIStateType.Attacking)
                {
                    BeginAttackOnTarget(true);
                }

                return;
            }

            if (Target != null)
            {
                ClearTargetWithoutPrevTracking();
                AIState = AIStateType.Idle;
            }

            if (PauseTargetSearching)
            {
                return;
            }

            int psblTargetIndex = -1;
            RTSBattleObject candidate;
            FixedPointNumber priority;
            while (SelectNextPossibleTarget(ref psblTargetIndex, out candidate, out priority))
            {
                if (IsTargetWithinRange(candidate, out distance, abilityIndex))
                {
                    Target = candidate;
                    mTargetPriority = priority;
                    BeginAttackOnTarget(true);
                    return;
                }
            }
        }

        /// <summary>
        /// A sapper supports its own side (its finder looks for allies and their buildings
        /// first); otherwise it fights like a minion.
        /// </summary>
        private void UpdateSapperAI()
        {
            UpdateMinionAI();
        }

        /// <summary>
        /// A wall breaker goes for walls while there are any in its way (its finder only returns
        /// walls), then for everything else like a minion.
        /// </summary>
        private void UpdateWallBreakerAI()
        {
            UpdateMinionAI();
        }

        /// <summary>
        /// The second wall breaker breaks the walls its path to the best target runs into: it
        /// never walks around a wall it could break.
        /// </summary>
        private void UpdateWallBreaker2AI()
        {
            IgnoreWallBattleCostMovementMultiplier = true;
            UpdateMinionAI();
        }

        /// <summary>
        /// A sapper may support a unit that fights on the ground for its side and is not a
        /// building, wall or elemental.
        /// </summary>
        public static bool PassesSapperSupportFilter(RTSBattleObject unit)
        {
            return unit != null && !unit.IsDead && !unit.IsBuilding && !unit.IsWall && !unit.IsElemental && unit.AIType != UnitAIType.None;
        }

        /// <summary>
        /// The unit will blow itself up after delay (its update then kills it as self destructed).
        /// </summary>
        public void BeginSelfDestruct(RTSBaseEffect effectInstigator, TimeSpan delay)
        {
            if (IsDead || RTSSimulation.IsGameTimeValid(mSelfDestructTime))
            {
                return;
            }

            mSelfDestructTime = mSimulation.GameTimerCreate(delay);
            mSimulation.UxEventUnitSelfDestruct(this, effectInstigator);
        }

        #endregion

        #region Panic and distraction

        /// <summary>
        /// The unit runs about at random (its orders and targets are dropped).
        /// </summary>
        public void PanicStart()
        {
            ClearAIOrders(true);
            if (AttackingWithAbility)
            {
                OnAbilityFinished();
            }

            ClearTargetWithoutPrevTracking();
            AIState = AIStateType.Panic;
        }

        public void PanicEnd()
        {
            mPanicEndTime = RTSSimulation.cInvalidGameTime;
            if (AIState != AIStateType.Panic)
            {
                return;
            }

            ClearCurrentOrder();
            AIState = AIStateType.Idle;
        }

        /// <summary>
        /// The unit is distracted by source until the handle expires: it stops and does nothing.
        /// </summary>
        public void BeginDistraction(RTSBaseEffect effectInstigator, RTSBattleObject source, EffectLifeTimeHandle handle)
        {
            mDistractionLifeTime = handle;
            mDistractionInstigatorId = source != null ? source.InstanceID : -1;
            IsDistracted = true;
            ClearCurrentOrder();
            if (source != null)
            {
                source.mDistractedNumberOfUnits++;
                if (source.mDistractedNumberOfUnits == 1)
                {
                    mSimulation.UxEventUnitPerformingDistraction(effectInstigator, source);
                }
            }

            mSimulation.UxEventUnitDistracted(this, effectInstigator, handle);
        }

        /// <summary>
        /// Ends a distraction whose time is up (or whose distractor died).
        /// </summary>
        private void UpdateDistractions()
        {
            if (!IsDistracted)
            {
                return;
            }

            RTSBattleObject distractor = mDistractionInstigatorId != -1 ? mSimulation.InstanceTable.GetUnitIfAlive(mDistractionInstigatorId) : null;
            if (!mDistractionLifeTime.IsNotNullAndHasExpired(mSimulation) && (mDistractionInstigatorId == -1 || distractor != null))
            {
                return;
            }

            IsDistracted = false;
            mDistractionLifeTime = EffectLifeTimeHandle.Null;
            if (distractor != null)
            {
                distractor.mDistractedNumberOfUnits--;
                if (distractor.mDistractedNumberOfUnits <= 0)
                {
                    distractor.mDistractedNumberOfUnits = 0;
                    mSimulation.UxEventUnitFinishedDistraction(distractor);
                }
            }

            mDistractionInstigatorId = -1;
            mSimulation.UxEventUnitNoLongerDistracted(this);
            if (IsAIReady)
            {
                AIState = AIStateType.MovingToIdle;
            }
        }

        #endregion
    }
}
