using System;
using System.Collections.Generic;

using EVVONEX.Core.Math;
using EVVONEX.Core.Time;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>simulation object</summary>
    public sealed partial class RTSBattleObject : RTSSimObject
    {
        /// <summary>
        /// Places the unit at pos with no pathing, faces it along the step taken and refreshes its
        /// grid cell. If pos equals the current position the delta is zero before Normalize, so the
        /// resulting facing depends on how FVector2.Normalize treats a zero vector.
        /// </summary>
        public void MoveTo(FVector2 pos)
        {
            // Set before the move so UpdateMove skips turning toward the target this tick;
            // UpdateMove clears the flag again afterwards.
            MovedDirectly = true;
            var lastPosition = this.Position;
            this.Position = pos;
            var delta = pos - lastPosition;
            delta = delta.Normalize();
            this.Facing = delta;
            // Only a change of whole cell touches the grid, so small moves inside one cell cost
            // nothing here.
            UpdateGridIfNeeded(lastPosition);
        }

        /// <summary>
        /// Returns targetPosition shifted by an offset taken from InstanceID. Each axis moves by
        /// Cos or Sin of the ID minus one quarter, so the shift is in [-1.25, 0.75]. The result is
        /// clamped so it is never negative on either axis.
        /// </summary>
        internal FVector2 GetFudgedTargetPosition(FVector2 targetPosition)
        {
            // unit's ID will be used to "randomly" move them slightly so they never viciously collide to never
            // move. But the same units will stil end up in the same "non-colliding" locations.
            FixedPointNumber rand = InstanceID;
            // With Cos(rand) = 1 this adds 0.75 to x; with Cos(rand) = -1 it subtracts 1.25.
            targetPosition.x += -FixedPointNumber.OneQuarter + FixedPointNumber.Cos(rand);
            targetPosition.y += -FixedPointNumber.OneQuarter + FixedPointNumber.Sin(rand);
            // Clamping keeps the shifted point from leaving the map past the zero edge. The far
            // edges are not clamped here.
            if (targetPosition.y < FixedPointNumber.Zero)
                targetPosition.y = FixedPointNumber.Zero;
            if (targetPosition.x < FixedPointNumber.Zero)
                targetPosition.x = FixedPointNumber.Zero;

            return targetPosition;
        }

        // Assumes that the Simulation has been notified that we are moving.
        void UpdateGridIfNeeded(FVector2 lastPosition)
        {
            // Cells come from truncating the position to 16-bit integer coordinates, so both
            // positions must map the same way for the compare to mean a real cell change.
            var lastCell = lastPosition.ToVec2i16();
            var currentCell = this.Position.ToVec2i16();
            if (lastCell != currentCell)
            {
                if (!mSimulation.Map.IsCellInGrid(currentCell))
                {
                    // Leaving the grid is only reported. The grid is still updated with the new
                    // position afterwards.
                    BFDebug.Assert("Moved {0} out of the grid: {1} -> {2}", this, lastPosition, this.Position);
                }
                mSimulation.Grid.UpdateForNewPosition(this);
            }
        }

        /// <summary>
        /// Releases this unit's reserved destination cell, if it holds one. HasReservedDestination
        /// stays true when UnReserve reports failure, so the flag keeps following the pather's
        /// table rather than the request. debugReason is not read in this body.
        /// </summary>
        public void DropAttackReservedDestination(string debugReason = "drop")
        {
            if (!this.UseReservedDestinations
                || !HasReservedDestination)
            {
                return;
            }

            var reservedDests = mSimulation.Grid.Pather.ReservedDestinations;
            // The reserved cell is looked up before unreserving but is not used afterwards in this
            // body.
            var reservedFor = reservedDests.QueryReservedDestination(InstanceID);
            Vec2i16 reservedCell = reservedFor.Key;

            var didUnreserve = reservedDests.UnReserve(this.InstanceID);
            if (!didUnreserve)
            {
                return;
            }

            HasReservedDestination = false;
        }

        /// <summary>
        /// Reserves the cell this unit is heading to: the current order's destination when it has
        /// one, otherwise the cell it stands on. Any older reservation is dropped first, so a unit
        /// holds at most one cell through this path. readd is not read in this body.
        /// </summary>
        public void AddAttackReservedDestination(bool readd = false)
        {
            if (!this.UseReservedDestinations)
            {
                return;
            }

            if (HasReservedDestination)
            {
                DropAttackReservedDestination("drop");
            }

            var cellPos = this.Position.ToVec2i16();
            if (this.CurrentOrder != null)
            {
                var destCell = this.CurrentOrder.GetDestinationPosition();
                // NegativeOne marks an order with no destination cell; in that case the unit's own
                // cell is reserved.
                if (destCell != Vec2i16.NegativeOne)
                    cellPos = destCell;
            }
            var reservedDests = mSimulation.Grid.Pather.ReservedDestinations;
            bool added = reservedDests.Reserve(this, cellPos);

            // The flag is only set when Reserve succeeds, for example not when another unit
            // already holds the cell, so a failed reservation leaves the unit with none.
            if (added)
            {
                HasReservedDestination = true;
            }
        }

        /// <summary>
        /// Keeps the reserved cell in step with the AI state. Moving to a target reserves the
        /// order's destination; attacking pins the reservation to the cell where the unit now
        /// stands; moving to idle releases it. Other states leave it as it is.
        /// </summary>
        void UpdateAttackReservedDestination()
        {
            if (!this.UseReservedDestinations)
            {
                return;
            }

            switch (this.AIState)
            {
                case AIStateType.MovingToTarget:
                    AddAttackReservedDestination();
                    break;

                case AIStateType.Attacking:
                {
                    var cellPos = this.Position.ToVec2i16();
                    var reservedDests = mSimulation.Grid.Pather.ReservedDestinations;
                    var reservedFor = reservedDests.QueryReservedDestination(InstanceID);
                    Vec2i16 reservedCell = reservedFor.Key;
                    // Already reserved where we stand, so nothing to change.
                    if (reservedCell == cellPos)
                    {
                        break;                    
                    }

                    // NegativeOne means no reservation exists, so a fresh one is made. Otherwise
                    // SwapReservation moves the existing one to this cell.
                    if (reservedCell == Vec2i16.NegativeOne)
                    {
                        bool added = reservedDests.Reserve(this, cellPos);
                        if (added)
                        {
                            HasReservedDestination = true;
                        }
                    }
                    else
                    {
                        bool swapped = reservedDests.SwapReservation(this.InstanceID, cellPos);
                        if (swapped)
                        {
                            HasReservedDestination = true;
                        }
                    }
                    break;
                }

                case AIStateType.MovingToIdle:
                {
                    if (!this.HasReservedDestination)
                        break;

                    DropAttackReservedDestination("MovingToIdle");
                    break;
                }
            }
        }

        /// <summary>
        /// Stunned or distracted units do not advance their order, so no movement event goes out
        /// for them this tick.
        /// </summary>
        public void UpdateOrders()
        {
            if (IsStunned)
                return;

            if (IsDistracted)
                return;

            if (CurrentOrder != null)
            {
                CurrentOrder.Update();

                if (CurrentOrder.Movement.IsValid)
                {
                    // The movement is passed by ref into the UX event; it is only sent when the
                    // order produced a valid move this update.
                    mSimulation.UxEventUnitMove(this, ref CurrentOrder.Movement);
                }
            }
        }

        // Special case for Defenders in Mythshard. They always need
        // to immediately be looking for targets so they know when to
        // swap targeting priorities. Simply instantly finding a better
        // target once one becomes available is vastly easier and resource
        // cheaper than scheduling a exponentially more complicated swap
        // off of once events that will probably be missed for all types of 
        // fo=uck ups in logic and coding
        void SetNextSearchTime()
        {
            // Special Case for Defenders in Mythshard
            if (IsMythDefender)
            {
                // Skipping just one update makes these defenders search almost every tick.
                mSkipSearchUpdates = 1;
            }
            else
            {
                // Others wait 5 to 11 updates. Spreading by InstanceID keeps units spawned
                // together from all searching on the same tick, e.g. ID 15 gives 5 + 1 = 6.
                mSkipSearchUpdates = 5 + InstanceID % 7;
            }
        }

        /// <summary>
        /// Works out the launch, impact and end times of the ability at abilityIndex, sets its
        /// cooldown and schedules its cast. Cast time and duration are both scaled by
        /// SpeedModifierScalar.
        /// </summary>
        AbilityStartResult OnAbilityStarted(int abilityIndex)
        {
            // Any ability start ends brief invisibility, even when the call returns early further
            // down.
            IsBrieflyInvisible = false;
            var currentAbility = this.Abilities[abilityIndex];
            var speedModifier = this.SpeedModifierScalar;
            var result = new AbilityStartResult(false);
            var abilityEnd = mSimulation.CurrentGameTime;
            var abilityCompletionWaitTime = mSimulation.CurrentGameTime;

            var abilityCastTime = currentAbility.CastTime;
            abilityCastTime *= speedModifier;
            var abilityDelay = TimeUtils.ToTimeSpan(abilityCastTime);

            var abilityDuration = currentAbility.Proto.Duration;
            abilityDuration *= speedModifier;
            var abilityNotCancelableDuration = TimeUtils.ToTimeSpan(abilityDuration);

            // if we are chanrging our target and the ability doesn't ignore the charge, the 
            // delay goes away since we are charging the target.
            if (!this.IsChargingTarget)
            {
                // Launch comes after the cast delay. A charging unit launches at once with no
                // delay.
                abilityEnd += abilityDelay;
            }
            else
            {
                // charging takes out the delay
                abilityDelay = TimeSpan.Zero;
            }

            // event stuff
            result.AttackLaunchTime = abilityEnd;
            // Impact starts equal to launch and only grows below when a projectile has to fly.
            result.AttackImpactTime = abilityEnd;

            // projectile fudging
            var projectileSpeed = currentAbility.Proto.ProjectileSpeed;
            // A ground-targeting ability with a lock time keeps its ground point fixed for that
            // long; any other ability clears the lock.
            if (currentAbility.Proto.TargetGround &&
                currentAbility.Proto.LockGroundTargetTime.IsGreaterThanZero)
            {
                mLockGroundTargetTime = mSimulation.GameTimerCreate(
                    currentAbility.Proto.LockGroundTargetTime);
            }
            else
            {
                mLockGroundTargetTime = RTSSimulation.cInvalidGameTime;
            }

            if (this.Target != null) 
            {
                this.LastAbilityStartedOnUnitId = Target.InstanceID;
            }

            // A building casting a radiating ability drops its target and aims at its own centre
            // instead; effectArgs.TargetPosition is set to match further down.
            bool cancelTargetForRadiateOrbital = this.IsBuilding && currentAbility.Proto.SpellUsage.Radiate;
            if (cancelTargetForRadiateOrbital)
            {
                this.Target = null;
            }
            else if (projectileSpeed.IsGreaterThanZero)
            {
                // Reaching this branch requires Target to be non-null, since its CenterPoint is
                // read.
                var projectileStart = CenterPoint;
                var projectileEnd = Target.CenterPoint;

                var distance = FVector2.Distance(projectileStart, projectileEnd);

                // Flight time is distance over speed, e.g. distance 10 at speed 5 adds 2 seconds
                // to both impact and end.
                var delay = TimeUtils.ToTimeSpan(distance / projectileSpeed);

                result.AttackImpactTime += delay;

                abilityEnd += delay;
            }

            // abilityCompletionWaitTime leaves out the cast delay and the flight time; it starts
            // from now plus the duration, and the cooldown is added to it below.
            abilityEnd += abilityNotCancelableDuration;
            abilityCompletionWaitTime += abilityNotCancelableDuration;
            result.EndTime = abilityEnd;

            // we are still inside the previous ability and are waiting for it to complete, or we are 
            // adding more work to queue. Just record the result and return.
            if (abilityEnd < mAbilityCompletionTime)
            {
                return result;
            }

            // The completion timer covers cast delay plus duration but not projectile flight, so
            // the unit may start its next ability before this projectile lands.
            mAbilityCompletionTime = mSimulation.GameTimerCreate(abilityDelay + abilityNotCancelableDuration);

            // cooldown time
            if (currentAbility.RespondsToTrigger(ProtoAbility.AbilityTrigger.OnUserActivatedAbility))
            {
                // User-activated abilities always take their adjusted cooldown from the wait time
                // and skip the target retention update.
                var adjustedCooldown = currentAbility.GetCooldownTimeSpan(this);
                abilityCompletionWaitTime += adjustedCooldown;
                currentAbility.SetReadyTimer(abilityCompletionWaitTime);
            }
            else
            {
                // update target retention
                this.UpdateTargetRetention(1);

                // update cooldown time
                if (currentAbility.CooldownTimeSpan != TimeSpan.Zero)
                {
                    TimeSpan adjustedCooldown = currentAbility.GetCooldownTimeSpan(this);
                    abilityCompletionWaitTime += adjustedCooldown;
                    currentAbility.SetReadyTimer(abilityCompletionWaitTime);
                }
                else
                {
                    // With no cooldown, readiness is set from the ability's duration and the
                    // unit's work rate instead.
                    currentAbility.AdjustReadyTimeWithWorkRate(mSimulation, this, abilityDuration);
                }
            }

            if (this.Target != null) 
            {
                // The ground position is taken from the target at cast start, so later target
                // movement does not change it.
                this.TargetGroundPosition = this.Target.CenterPoint;
            }

            var effectArgs = RTSEffectArgs.Empty;
            effectArgs.SetSourceAbility(currentAbility);
            effectArgs.SourceId = this.InstanceID;
            effectArgs.SetTarget(this.Target);
            effectArgs.Trigger = currentAbility.Proto.Trigger;
            if (cancelTargetForRadiateOrbital)
            {
                effectArgs.TargetPosition = this.CenterPoint.ToVec2i16();
            }

            // The cast fires after abilityDelay, which is zero while charging. The timer is
            // tracked so it can be cancelled if the unit is interrupted.
            var scheduledTimer = mSimulation.ScheduleAbilityCast(
                abilityDelay,
                currentAbility,
                effectArgs);

            AddScheduledAbilityCast(scheduledTimer, currentAbility.Proto);

            this.AttackingWithAbility = true;
            result.UseAbility = true;

            // clear the desired ability once it has been started
            if (abilityIndex == this.CurrentAbilityUsage.DesiredAbilityIndex)
            {
                // Once the player-requested ability has actually started, the request is done and
                // cleared.
                CurrentAbilityUsage.DesiredAbilityIndex = -1;
            }

            return result;
        }

        /// <summary>
        /// Ends the current ability and sets the completion time to now so another attack can
        /// launch straight away. becausePlayerOrder is not read in this body.
        /// </summary>
        void OnAbilityFinished(bool becausePlayerOrder = false)
        {
            var currentAbility = CurrentAbility;
            if (currentAbility != null)
            {
                if (currentAbility.Proto.SelectRandomTarget)
                {
                    // Carpet Bombing only stops if the player stops attacking,
                    // but still needs to end up having a Target
                    Target = null;
                    // Random-target abilities drop the target and head to idle after each use, so
                    // every cast picks a target again.
                    AIState = AIStateType.MovingToIdle;
                }
            }

            // non-looping abilities finish
            if (!this.UnitBehavior.AttackTargetUntilDead)
            {
                // Units that keep attacking their target until it dies keep their current ability
                // so it repeats.
                this.SetCurrentAbility(-1);
            }

            this.AttackingWithAbility = false;

            // reset the completion time so that a new attack can be launched
            mAbilityCompletionTime = mSimulation.CurrentGameTime;
        }

        /// <summary>
        /// Gives up on the current ability when no acceptable target exists and makes it ready now,
        /// so another one can be chosen. A unit with at most one non-passive ability keeps its
        /// ability, since there is nothing to switch to.
        /// </summary>
        void AbortCurrentNonPassiveAbilityDueToNoAcceptableTargets()
        {
            if (this.NonPassiveAbilitiesCount <= 1)
            {
                return;
            }

            var currentAbility = this.CurrentAbility;
            currentAbility.SetReadyTimer(mSimulation.CurrentGameTime);
            this.SetCurrentAbility(-1);
        }

        /// <summary>
        /// Tracks a cast timer in one of two slot lists, kept apart so user-activated casts can
        /// survive a cancel. Free (null) slots are reused before the list grows.
        /// mScheduledAbilityCastsActive counts filled slots across both lists.
        /// </summary>
        void AddScheduledAbilityCast(RTSTimerBase timer, ProtoAbility ability)
        {
            if (timer == null)
                return;

            if (mScheduledAbilityCasts == null)
                mScheduledAbilityCasts = new List<RTSTimerBase>();

            if (mScheduledActivatedAbilityCasts == null)
                mScheduledActivatedAbilityCasts = new List<RTSTimerBase>();

            // This compares the proto's Trigger field only, whereas OnAbilityStarted asks
            // RespondsToTrigger; the two may disagree.
            var isUserActivated = (ability.Trigger == ProtoAbility.AbilityTrigger.OnUserActivatedAbility);
            if (isUserActivated)
            {
                for (int i = 0; i < mScheduledActivatedAbilityCasts.Count; ++i)
                {
                    if (mScheduledActivatedAbilityCasts[i] != null)
                        continue;

                    mScheduledActivatedAbilityCasts[i] = timer;
                    mScheduledAbilityCastsActive++;
                    return; // found an empty slot and re-used it
                }
            }
            else
            {
                for (int i = 0; i < mScheduledAbilityCasts.Count; ++i)
                {
                    if (mScheduledAbilityCasts[i] != null)
                        continue;

                    mScheduledAbilityCasts[i] = timer;
                    mScheduledAbilityCastsActive++;
                    return; // found an empty slot and re-used it
                }
            }

            if (isUserActivated)
                mScheduledActivatedAbilityCasts.Add(timer);
            else
                mScheduledAbilityCasts.Add(timer);

            mScheduledAbilityCastsActive++;
        }

        /// <summary>
        /// Cancels every pending normal cast, and user-activated casts too when asked. The normal
        /// list is always reset to null and the count to zero, so it is rebuilt on the next cast.
        /// The user-activated list is kept.
        /// </summary>
        void CancelScheduledAbilityCasts(bool cancelActivatedAbilities)
        {
            // A zero count means no normal slot holds a timer, so the normal cancel loop is skipped.
            if (mScheduledAbilityCastsActive != 0)
            {
                for (int i = 0; i < mScheduledAbilityCasts.Count; ++i)
                {
                    var timer = mScheduledAbilityCasts[i];
                    if (timer == null)
                        continue;

                    timer.Cancel();
                }
            }

            if (cancelActivatedAbilities && mScheduledActivatedAbilityCasts != null)
            {
                for (int i = 0; i < mScheduledActivatedAbilityCasts.Count; ++i)
                {
                    var timer = mScheduledActivatedAbilityCasts[i];
                    if (timer == null)
                        continue;

                    timer.Cancel();
                }
            }

            mScheduledAbilityCasts = null;
            mScheduledAbilityCastsActive = 0;
        }

        /// <summary>
        /// Frees slots of normal casts whose timers have stopped so they can be reused.
        /// User-activated slots are not checked here.
        /// </summary>
        void UpdateScheduledAbilityCasts()
        {
            if (!(mScheduledAbilityCastsActive != 0))
                return;

            // find the finished timers and remove them
            for (int i = 0; i < mScheduledAbilityCasts.Count; ++i)
            {
                var timer = mScheduledAbilityCasts[i];
                if (timer == null || timer.IsRunning)
                    continue;

                mScheduledAbilityCasts[i] = null;
                mScheduledAbilityCastsActive--;
            }
        }

        void InitializeCurrentAbilityUsage()
        {
            // -1 means no ability is current and none is desired.
            this.CurrentAbilityUsage.AbilityIndex = -1;
            this.CurrentAbilityUsage.DesiredAbilityIndex = -1;
        }

        void SetCurrentAbility(RTSAbility ability)
        {
            // Index via the ability's handle; ability must not be null.
            SetCurrentAbility(ability.Handle.Index);
        }
        /// <summary>
        /// Only a real change reaches TargetingHandleAbilityChange, which gets the old and the new
        /// index in that order.
        /// </summary>
        void SetCurrentAbility(int abilityIndex)
        {
            if (this.CurrentAbilityUsage.AbilityIndex == abilityIndex)
            {
                return;
            }

            TargetingHandleAbilityChange(CurrentAbilityUsage.AbilityIndex, abilityIndex);

            this.CurrentAbilityUsage.AbilityIndex = abilityIndex;
        }
        /// <summary>
        /// Queues a player-requested ability. The request fails when the ability has no uses left
        /// or is on cooldown. Asking again for the one already desired succeeds without any checks.
        /// desiredAbilityIndex must be a valid index into Abilities.
        /// </summary>
        public InvokeUserActivatedAbilityResult TrySetDesiredAbility(int desiredAbilityIndex)
        {
            // if we already have the desired ability, just return success
            if (this.CurrentAbilityUsage.DesiredAbilityIndex == desiredAbilityIndex)
            {
                return InvokeUserActivatedAbilityResult.Success;
            }

            RTSAbility ability = Abilities[desiredAbilityIndex];
            if (!ability.IsAbilityStillUsable)
            {
                return InvokeUserActivatedAbilityResult.FailedNoMoreUses;
            }

            if (ability.IsAbilityOnCooldown(mSimulation.CurrentGameTime))
            {
                return InvokeUserActivatedAbilityResult.FailedStillOnCooldown;
            }

            // cancel all other ablities
            CancelCurrentAbilityForDesiredAbility(desiredAbilityIndex);

            return InvokeUserActivatedAbilityResult.Success;
        }

        /// <summary>
        /// Clears targets, AI orders and the current ability so the desired one is picked next.
        /// Idle units stay idle, and every other state goes to MovingToIdle.
        /// </summary>
        public void CancelCurrentAbilityForDesiredAbility(int desiredAbilityIndex)
        {
            ClearAllTargetsFromStack();
            ClearTargetWithoutPrevTracking();
            ClearAIOrders(true);
            SetCurrentAbility(-1);
            this.CurrentAbilityUsage.DesiredAbilityIndex = desiredAbilityIndex;
            if (AIState != AIStateType.Idle)
            {
                AIState = AIStateType.MovingToIdle;
            }
        }

        /// <summary>
        /// Range check for the current ability, or for the first non-passive one when none is
        /// current.
        /// </summary>
        public ShapeRangeResultData GetRangeResultForCurrentAbility(Shape myObs, Shape targetObs, bool useTargetCenter)
        {
            var result = GetRangeResultForAbility(myObs, targetObs, CurrentAbilityUsageOrFirstNonPassiveAbilityIndex, useTargetCenter);
            return result;
        }


        public ShapeRangeResultData GetMaxRangeResultForCurrentAbility(Shape myObs, Shape targetObs, bool useTargetCenter)
        {
            var result = GetMaxRangeResultForAbility(myObs, targetObs, CurrentAbilityUsageOrFirstNonPassiveAbilityIndex, useTargetCenter);
            return result;
        }

        /// <summary>
        /// Tests targetObs against the ability's min and max range. When useCenter is set, only the
        /// target's centre point is tested, which matters for large targets. A bad index returns
        /// the invalid result instead of throwing.
        /// </summary>
        public ShapeRangeResultData GetRangeResultForAbility(Shape myObs, Shape targetObs, int abilityIndex, bool useCenter)
        {
            if (abilityIndex < 0 || abilityIndex >= Abilities.Count)
            {
                BFDebug.Assert("invalid ability index: {0}, {1}", this, abilityIndex);
                return ShapeRangeTest.InvalidShapeRangeResultData;
            }

            // If the target is the same as me then I'm in range of my self.
            if (targetObs == myObs)
            {
                return new ShapeRangeResultData(ShapeRangeResult.InRange, FixedPointNumber.Zero);
            }

            var ability = Abilities[abilityIndex];
            FixedPointNumber maxRange = ability.MaxRange;
            FixedPointNumber minRange = ability.MinRange;

            if (useCenter) 
            {
                return ShapeRangeTest.GetRangeResult(myObs, new Point(targetObs.Center), maxRange, minRange);
            }

            return ShapeRangeTest.GetRangeResult(myObs, targetObs, maxRange, minRange);
        }

        /// <summary>
        /// Like GetRangeResultForAbility but with a minimum range of zero, so a target too close
        /// still counts as in range.
        /// </summary>
        public ShapeRangeResultData GetMaxRangeResultForAbility(Shape myObs, Shape targetObs, int abilityIndex, bool useCenter)
        {
            if (abilityIndex < 0 || abilityIndex >= Abilities.Count)
            {
                BFDebug.Assert("invalid ability index: {0}, {1}", this, abilityIndex);
                return ShapeRangeTest.InvalidShapeRangeResultData;
            }

            // If the target is the same as me then I'm in range of my self.
            if (targetObs == myObs)
            {
                return new ShapeRangeResultData(ShapeRangeResult.InRange, FixedPointNumber.Zero);
            }

            var ability = Abilities[abilityIndex];
            FixedPointNumber maxRange = ability.MaxRange;
            if (useCenter) 
            {
                return ShapeRangeTest.GetRangeResult(myObs, new Point(targetObs.Center), maxRange, FixedPointNumber.Zero);
            }

            return ShapeRangeTest.GetRangeResult(myObs, targetObs, maxRange, FixedPointNumber.Zero);
        }


        /// <summary>
        /// Ranged attackers aim at a building's centre, not its edge.
        /// </summary>
        public bool ShouldAttackTargetCenter(bool targetIsBuilding)
        {
            return IsRangedAttacker && targetIsBuilding;
        }

        // Called from both Move and Idle AI States
        void UpdateMove()
        {
            if (IsStunned)
                return;

            if (IsDistracted)
                return;

            // We don't want to set our facing during a melee attack
            // because the attack will drift to the left or right.
            if (!MovedDirectly && Target != null)
            {
                FVector2 deltaPos;
                // Targets with an obstruction are faced by centre point, others by position.
                if (Target.Obstruction != null)
                {
                    deltaPos = Target.CenterPoint - CenterPoint;
                }
                else
                {
                    deltaPos = Target.Position - Position;
                }
                    
                // A zero delta would leave no direction, so the facing is kept as it was.
                if (deltaPos != FVector2.Zero)
                {
                    this.Facing = deltaPos;
                }
            }
                
            // Reset each update so one direct move only blocks facing for one update.
            MovedDirectly = false;
        }

        const int cInvalidTargetIndex = -1;

        /// <summary>
        /// ID of the best-ranked possible target, or -1 when the list is empty or not yet built.
        /// </summary>
        int FirstPossibleTargetId
        {
            get
            {
                if (mPossibleTargetScanOrder != null
                    && mPossibleTargetScanOrder.Count >= 1)
                {
                    return mPossibleTargets[mPossibleTargetScanOrder[0]].TargetId;
                }

                return -1;
            }
        }

        FixedPointNumber FirstPossibleTargetPriority
        {
            get
            {
                if (mPossibleTargetScanOrder != null
                    && mPossibleTargetScanOrder.Count >= 1)
                {
                    return mPossibleTargets[mPossibleTargetScanOrder[0]].Priority;
                }
                return ProtoUnitBehavior.cInitialTargetPriority;
            }
        }

        /// <summary>
        /// Swaps a random entry into first place in the scan order; the rest of the order is kept.
        /// With a random index of 0 nothing changes. The list must not be null.
        /// </summary>
        void RandomizeFirstPossibleTarget()
        {
            int randTgtIndex = mSimulation.Rand.Range(0, mPossibleTargetScanOrder.Count);
            if (randTgtIndex == 0)
                return;

            var first = 0;
            var randomized = randTgtIndex;
            int tmpScanIndex = mPossibleTargetScanOrder[first];
            int tmpRandIndex = mPossibleTargetScanOrder[randomized];
            mPossibleTargetScanOrder[first] = tmpRandIndex;
            mPossibleTargetScanOrder[randomized] = tmpScanIndex;
        }

        /// <summary>
        /// Moves psblTargetIndex one step through the scan order and returns that entry. At the
        /// end, or on inconsistent lists, the index goes back to -1 and false is returned, so a new
        /// scan starts on the next call.
        /// </summary>
        bool TryGetNextPossibleTargetData(ref int psblTargetIndex, 
                                          out int targetId, 
                                          out FixedPointNumber targetPriority)
        {
            targetId = -1;
            targetPriority = ProtoUnitBehavior.cInitialTargetPriority;

            if (mPossibleTargetScanOrder == null 
                || (psblTargetIndex = psblTargetIndex + 1) >= mPossibleTargetScanOrder.Count)
            {
                psblTargetIndex = -1;
                return false;
            }

            // Scan order holds one index into mPossibleTargets per entry, so the two lists must
            // always have the same count.
            if (mPossibleTargetScanOrder.Count != mPossibleTargets.Count)
            {
                BFDebug.Assert("mPossibleTargetScanOrder.Count == mPossibleTargets.Count: {0} != {1}", 
                                mPossibleTargetScanOrder.Count, 
                                mPossibleTargets.Count);
                psblTargetIndex = -1;
                return false;
            }

            int potentialTargetDataIndex = mPossibleTargetScanOrder[psblTargetIndex];
            if (potentialTargetDataIndex < 0
                || potentialTargetDataIndex >= mPossibleTargets.Count)
            {
                BFDebug.Assert("Bad target index in scan order list: {0} at #{1}, [0, {2})",
                                potentialTargetDataIndex, psblTargetIndex, mPossibleTargets.Count);
                psblTargetIndex = -1;
                return false;
            }
            var pptd = mPossibleTargets[potentialTargetDataIndex];
            targetId = pptd.TargetId;
            targetPriority = pptd.Priority;
            return true;
        }

        /// <summary>
        /// Allocates both lists on first use with room for the expected count, and clears them on
        /// later calls.
        /// </summary>
        void ClearPossibleTargets(int totalPossibleTargets)
        {
            if (mPossibleTargets == null)
            {
                mPossibleTargets = new List<PossibleTargetData>(totalPossibleTargets);
                mPossibleTargetScanOrder = new List<int>(totalPossibleTargets);
            }
            else
            {
                mPossibleTargets.Clear();
                mPossibleTargetScanOrder.Clear();
            }
        }

        /// <summary>
        /// Rebuilds the ranked possible-target list for the current or first non-passive ability.
        /// Returns the count, 0 when there is no ability or nothing to query, and -1 when no
        /// behavior or no target priorities exist. Callers treat both 0 and -1 as no target.
        /// </summary>
        int AcquirePossibleTargets()
        {
            var protoAbility = CurrentAbilityUsageOrFirstNonPassiveAbility;
            if (protoAbility == null)
            {
                return 0;
            }
            var protoAbilityData = protoAbility.Proto;
            if (UnitBehavior == null ||
                protoAbilityData.TargetPriorities.Count == 0)
            {
                return -1;
            }

            // the dictionary may not be initialized if the simulation gets restarted
            List<int> potentialTargets, potentialTargetsMobileOnly;
            int totalPossibleTargets = TargetsFinder.QueryPossibleTargets(out potentialTargets, out potentialTargetsMobileOnly);
            if (totalPossibleTargets == 0)
            {
                return 0;
            }

            // prepare possible targets
            ClearPossibleTargets(totalPossibleTargets);

            // add potential targets to our possible list
            AddPossibleTargets(potentialTargets, protoAbilityData, UnitBehavior);
            // The mobile-only candidates are skipped for abilities limited to near targets, and
            // when the taunting unit is already kept as the only target.
            if (!protoAbilityData.NearTargetsOnly
                && !(TauntTarget != null
                     && mPossibleTargets.Count == 1
                     && FirstPossibleTargetId == TauntTarget.InstanceID))
            {
                AddPossibleTargets(potentialTargetsMobileOnly, protoAbilityData, UnitBehavior);
            }

            AcquirePossibleTargetsPostprocessing();
            return mPossibleTargets.Count;
        }

        /// <summary>
        /// Ranks each usable candidate into the possible-target lists. A taunting unit, if found,
        /// ends up as the only entry.
        /// </summary>
        void AddPossibleTargets(List<int> potentialTargets, ProtoAbility protoAbility, ProtoUnitBehavior protoBehavior)
        {
            if (potentialTargets == null)
            {
                return;
            }

            var instanceTable = mSimulation.InstanceTable;

            PossibleTargetData busyTarget = new PossibleTargetData();
            List<PossibleTargetData> busyTargetList = null;
            List<int> busyScanOrder = null;

            foreach (var potentialTargetID in potentialTargets)
            {
                RTSBattleObject potentialTargetObj = instanceTable.GetUnitByInstanceID(
                    potentialTargetID);

                if (IsImpossibleTarget(potentialTargetID, protoAbility))
                {
                    continue;
                }

                // Units still being summoned are not yet targetable.
                if (potentialTargetObj.IsBeingSummoned)
                {
                    continue;
                }

                RelationType relType;
                bool mobileOnly;
                FixedPointNumber distPriority = protoAbility.GetTargetPriorityAdjustment(this.Team,
                                                                                potentialTargetObj.ProtoUnit,
                                                                                potentialTargetObj.Team,
                                                                                potentialTargetObj.HitpointsFraction,
                                                                                out relType,
                                                                                out mobileOnly,
                                                                                potentialTargetObj);
                // A negative priority rejects the target. Mobile-only rejections are also recorded
                // as impossible targets.
                if (distPriority.IsNegative)
                {
                    if (mobileOnly)
                    {
                        AddImpossibleTarget(potentialTargetObj, protoAbility, mobileOnly, false);                        
                    }
                    continue;
                }

                if (!AcquirePossibleTargetsExtraFiltering(potentialTargetObj))
                {
                    continue;
                }

                // Squared distance avoids a square root; it is used only for ordering, so
                // comparing squares gives the same order.
                var distSq = ShapeDistance.SqrDistanceCenterToEdge(ActionObstruction, potentialTargetObj.ActionObstruction);
                FixedPointNumber distRingNumber;
                if (protoBehavior != null)
                {
                    // Every target in one call gets the same ring number, because it comes only
                    // from the behavior and the ability's range.
                    distRingNumber = protoBehavior.GetPerceptionRadius(protoAbility.MaxRange);
                }
                else
                {
                    distRingNumber = FixedPointNumber.Zero;
                }

                PossibleTargetData currentData = new PossibleTargetData(potentialTargetObj, distPriority, distSq, distRingNumber);

                // if this is a taunt, remember it so it can be kept as the only target
                if (TauntTarget != null && TauntTarget == potentialTargetObj)
                {
                    // Copied by value, so busyTarget keeps the taunt's data after the lists are
                    // cleared below.
                    busyTarget = currentData;
                    busyTargetList = mPossibleTargets;
                    busyScanOrder = mPossibleTargetScanOrder;
                }

                AddPossibleTarget(currentData, 
                                  mPossibleTargets, 
                                  mPossibleTargetScanOrder);
            }

            // re-add the busy target to the crowds
            if (busyTargetList != null)
            {
                // The lists are emptied and only the taunt is added back, so taunted units
                // consider nothing else.
                ClearPossibleTargets(1);
                AddPossibleTarget(busyTarget, 
                                  mPossibleTargets, 
                                  busyScanOrder);
            }
        }

        /// <summary>
        /// Updates the waiting-for-targets state after a scan and may shuffle the first target for
        /// random-target abilities.
        /// </summary>
        void AcquirePossibleTargetsPostprocessing()
        {
            // game is about the enemies, not temporary impossible targets. Temporary
            // impossible targets are used when a normal creep can't attack a unit that is attacking it
            // because it is a flying unit, or a tower, etc.  When this occurs, they increment that
            // target's impossible target time.  When they have an impossible target time and no valid targets
            // we need to make sure they don't get stuck, and we need to cycle the units.
            // the same wave of units were being spawned, so they would start attacking the new flying tower
            // wall. Eventually all of them would get stuck in the crowd.
            // this sets the waiting for target state if the creep has an impossible temp target that it cannot attack
            // until it knows that all nearby beehaviors are idle.
            if (mPossibleTargets.Count > 0)
            {
                // Any real target ends the temporary impossible-target tracking.
                ClearImpossibleTemporaryTargets();
            }
            else if (!HasImpossibleTempTargets
                && Team == Team.Attacker
                && !IsWaitingForTargets
                && Team == Team.Attacker
                && !HasReadyAbilities
                && Abilities.Count == 1)
            {
                // An offense unit with one ability, no ready abilities and nothing to attack
                // waits. UpdateImpossibleTargets clears the wait again.
                IsWaitingForTargets = true;
            }

            // prepare ================================
            if (mPossibleTargets.Count == 0)
            {
                return;
            }

            var protoAbility = CurrentAbilityUsageOrFirstNonPassiveAbility;
            // if we have a list of targets, we can randomize the selection and we have more than one target.

            if (mPossibleTargets.Count > 1
                && protoAbility.Proto.SelectRandomTarget)
            {
                RandomizeFirstPossibleTarget();
            }
        }

        bool AcquirePossibleTargetsExtraFiltering(RTSBattleObject targetObj)
        {
            return true;
        }

        /// <summary>
        /// Appends currentData to targetList and inserts its index into scanOrder at its ranked
        /// position. targetList itself is never reordered; only scanOrder is sorted.
        /// </summary>
        void AddPossibleTarget(PossibleTargetData currentData, List<PossibleTargetData> targetList, List<int> scanOrder)
        {
            var protoAbility = CurrentAbilityUsageOrFirstNonPassiveAbility;
            if (protoAbility == null)
            {
                return;
            }
            // create a target
            // assumes we don't have a target

            // apply targeting rules
            // for right now we don't have any rules, so we want to add it as our target

            // add to middle of list before first thing we find that is further from us or 
            targetList.Add(currentData);
            var lastTargetIndex = targetList.Count - 1;

            // search for where we fit in:
            var ranking = protoAbility.Proto.SortOrder;
            int targetIter = 0;
            // Default order: nearer perception ring first, then higher priority, then closer
            // distance. A tie goes ahead of existing entries.
            if (ranking == TargetingPrioritySortOrder.Priority)
            {
                for (; targetIter < scanOrder.Count; ++targetIter)
                {
                    PossibleTargetData potentialTarget = targetList[scanOrder[targetIter]];

                    if (currentData.DistRingNumber > potentialTarget.DistRingNumber)
                        continue;

                    if (currentData.DistRingNumber < potentialTarget.DistRingNumber)
                        break;


                    if (currentData.Priority > potentialTarget.Priority)
                        break;

                    if (currentData.Priority == potentialTarget.Priority
                        && currentData.DistSq <= potentialTarget.DistSq)
                    {
                        break;
                    }
                }
            }
            else
            {
                for (; targetIter < scanOrder.Count; ++targetIter)
                {
                    PossibleTargetData potentialTarget = targetList[scanOrder[targetIter]];

                    if (ranking == TargetingPrioritySortOrder.Distance)
                    {
                        // The first test already breaks on any distance that is less or equal, so
                        // the equidistant check below it never changes the result.
                        if (currentData.DistSq <= potentialTarget.DistSq)
                        {
                            break;
                        }

                        // Equidistant
                        if (currentData.DistSq <= potentialTarget.DistSq
                            && currentData.Priority > potentialTarget.Priority)
                        {
                            break;
                        }
                    }
                    else if (ranking == TargetingPrioritySortOrder.Furthest)
                    {
                        // Furthest puts the largest distance first. Its second check adds nothing,
                        // for the same reason as above.
                        if (currentData.DistSq >= potentialTarget.DistSq)
                        {
                            break;
                        }

                        // Equidistant
                        if (currentData.DistSq >= potentialTarget.DistSq
                            && currentData.Priority > potentialTarget.Priority)
                        {
                            break;
                        }

                    }
                    else if (ranking == TargetingPrioritySortOrder.Damage)
                    {
                        // Damage puts the lowest health fraction first, so wounded targets are
                        // picked before healthy ones.
                        if (currentData.HealthFraction <= potentialTarget.HealthFraction)
                        {
                            break;
                        }

                        // Equal health
                        if (currentData.HealthFraction == potentialTarget.HealthFraction
                            && currentData.Priority > potentialTarget.Priority)
                        {
                            break;
                        }
                    }
                }
            }
            // If nothing broke the loop, the new index goes at the end and this target ranks last.
            scanOrder.Insert(targetIter, lastTargetIndex);
        }

        /// <summary>
        /// Rescans and takes the top-ranked target. The current target is left unchanged when
        /// nothing is found.
        /// </summary>
        public bool SelectFirstPossibleTarget()
        {
            if (AcquirePossibleTargets() <= 0)
            {
                return false;
            }

            // if we find a better target choose it, otherwise we stick with our current target
            int targetId = FirstPossibleTargetId;
            this.Target = this.mSimulation.InstanceTable.GetUnitByInstanceID(targetId);
            this.mTargetPriority = FirstPossibleTargetPriority;
            return true;
        }

        /// <summary>
        /// Walks the ranked list one entry per call. A negative index starts a fresh scan first.
        /// </summary>
        bool SelectNextPossibleTarget(ref int psblTargetIndex, out RTSBattleObject psblTarget, out FixedPointNumber psblTargetPriority)
        {
            psblTarget = null;
            psblTargetPriority = FixedPointNumber.MinValue;

            if (psblTargetIndex < 0)
            {
                psblTargetIndex = cInvalidTargetIndex;
                if (AcquirePossibleTargets() <= 0)
                {
                    return false;
                }
            }

            int targetId;
            var success = TryGetNextPossibleTargetData(ref psblTargetIndex,
                                                        out targetId,
                                                        out psblTargetPriority);
            if (!success)
            {
                return false;
            }

            psblTarget = mSimulation.InstanceTable.GetUnitByInstanceID(targetId);
            return true;
        }

        bool SelectNextPossibleTarget(ref int psblTargetIndex)
        {
            RTSBattleObject nextTarget;
            FixedPointNumber targetPriority;
            var success = SelectNextPossibleTarget(ref psblTargetIndex,
                                                     out nextTarget,
                                                     out targetPriority);

            if (success)
            {
                this.Target = nextTarget;
                this.mTargetPriority = targetPriority;
            }

            return success;
        }

        /// <summary>
        /// True if any ability can target the unit. Every ability is checked as a player order; the
        /// isPlayerOrder argument is not read.
        /// </summary>
        public bool CanTargetExplicitUnit(RTSBattleObject target, bool isPlayerOrder)
        {
            foreach (var a in Abilities)
            {
                if (CanTargetExplicitUnit(target, a, true))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks relation and priority rules only. Range and reachability are not tested here.
        /// </summary>
        bool CanTargetExplicitUnit(RTSBattleObject target, RTSAbility ability, bool isPlayerOrder)
        {
            if (target == null)
            {
                BFDebug.Assert("target != null");
                return false;
            }

            if (ability == null) 
            {
                return false;
            }

            // Don't target unauthorized types, but also don't exit
            // yet since something might have an inverted rule
            if (!ability.Proto.RelationTypes.TestRelation(this.Team, target.Team))
            {
                // A target priority whose own relation rule matches can allow a target that the
                // ability's main relation rule rejects.
                bool targetIsInverted = false;
                for (int i = 0; i < ability.Proto.TargetPriorities.Count; ++i)
                {
                    if (ability.Proto.TargetPriorities[i].RelationTypes.TestRelation(this.Team, target.Team))
                    {
                        targetIsInverted = true;
                    }
                }

                if (!targetIsInverted)
                {
                    return false;
                }
            }

            if (ability.Proto.TargetPriorities.Count == 0)
            {
                BFDebug.Assert("ability.TargetPriorities.Count != 0. {0}, {1}", this, ability);
                return false;
            }

            RelationType relType;
            bool mobileOnly;
            FixedPointNumber distPriority = ability.Proto.GetTargetPriorityAdjustment(this.Team,
                                                                            target.ProtoUnit,
                                                                            target.Team,
                                                                            target.HitpointsFraction,
                                                                            out relType,
                                                                            out mobileOnly,
                                                                            target);
            // negative priority is invalid
            if (distPriority < FixedPointNumber.Zero)
            {
                return false;
            }

            if (!AcquirePossibleTargetsExtraFiltering(target))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Responds to a new unit appearing so nearby units react without waiting for their next
        /// scheduled search.
        /// </summary>
        void TargetingHandleSpawnedUnit(RTSBattleObject otherUnit)
        {
            // Case 1
            // idle defenders which have no targets currently aggro'd need to check for targets once new targets show up
            if (this.Team != otherUnit.Team
                && this.AIState == AIStateType.Idle)
            {
                // Zero skips makes an idle unit search on its next update.
                this.mSkipSearchUpdates = 0;
            }

            // Case 2
            // units waiting for targets won't get it until they scan, so let them instantly search
            if (!this.IsWaitingForTargets)
            {
                return;
            }

            if (CanTargetExplicitUnit(otherUnit, CurrentAbility, false))
            {
                this.IsWaitingForTargets = false;
            }
        }

        // This is completely separate from the temporary impossible targets. This list is only aware of navigable units.
        // This list is display for the player to see who is blocking the route, for every navigable unit on the map of the opposite team. 
        // This is just a flat list of the units that are now navigable so we can see at a glance what is busy to help diagnose problems.
        // This has nothing to do with unit behaviors because those are games systems' business. This system simply records its decisions
        // and can report that allowing the user to see it.
        public bool HasImpossibleTargets 
        {
            get { 
                return ((mImpossibleTargets != null && mImpossibleTargets.Count > 0)
                    || (mImpossibleMobileTargets != null && mImpossibleMobileTargets.Count > 0));
            }
        }

        public bool HasImpossibleTempTargets
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Expires impossible targets at most once per game second. Mobile targets use the normal
        /// timeout and static ones the extended one.
        /// </summary>
        void UpdateImpossibleTargets()
        {
            if ((mSimulation.CurrentGameTime - this.mLastImpossibleTargetsUpdate).TotalSeconds >= 1)
            {
                this.mLastImpossibleTargetsUpdate = mSimulation.CurrentGameTime;

                // ClearAll ImpossibleTargets
                ImpossibleTargetData.Clear(this.mSimulation, 
                                           this.mImpossibleMobileTargets,
                                           false /* Extended Time */, 
                                           true /* Mobile */);


                ImpossibleTargetData.Clear(this.mSimulation, 
                                           this.mImpossibleTargets, 
                                           true /* Extended Time */, 
                                           false /* Mobile */);

                // If only defenders are left that can be hit but can't shoot back then they are waiting for targets.
                if (IsWaitingForTargets)
                {
                    // This only keeps waiting if the unit is both Defender and Offense at once,
                    // which cannot happen, so any waiting unit stops waiting here.
                    if (Team != Team.Defender 
                        || !mSimulation.AllUnitsOnOffenseAreIdle
                        || Team != Team.Attacker 
                        || !mSimulation.AllUnitsOnDefenseAreIdle)
                    {
                        this.IsWaitingForTargets = false;
                    }
                }
            }
        }
    }
}
