/*
 * Runs the per-update AI state machines for battle units: defender, healer and minion variants
 * each dispatch on AIState to a handler for the current state, and the handlers move the unit
 * between SummonPause, Idle, Panic, MovingToTarget, Attacking, MovingToIdle and MovingToLocation.
 * The handlers share the target stack, mCurrentTargetStackData, Target, mCurrentOrder and AIState.
 * Idle handlers pull the next reachable target from the stack and engage it, while the range
 * checks push targets back onto the stack and drop to MovingToIdle so a later idle update can
 * retry. Defenders need SetDefendLocation called first, because their handlers read mDefendUnit,
 * mDefendPosition and the return flag it stores.
 */
namespace EVVONEX.PELMEVEL.RTS {
    using EVVONEX.Core.Collections;
    using EVVONEX.Core.Math;
    using EVVONEX.Core.Time;
    public sealed partial class RTSBattleObject : RTSSimObject {
        /// <summary>
        /// Defender state set together by SetDefendLocation: the unit being defended, the leash
        /// distance, the spot to walk back to, and whether idle defenders walk back to it.
        /// </summary>
        private RTSBattleObject mDefendUnit;
        private FixedPointNumber mDefendLeash;
        private FVector2 mDefendPosition;
        private bool mDefenderReturnsToDefendPosition;
        /// <summary>
        /// Ally queries and their result lists are created on first use and then reused on later
        /// calls, with each result list cleared before the query runs.
        /// </summary>
        private SimObjectQuery mMoveHealerToNearestAllyQuery;
        private System.Collections.Generic.List<int> mMoveHealerToNearestAllyQueryResults;
        private SimObjectQuery mFindFollowTargetAllyQuery;
        private System.Collections.Generic.List<int> mFindFollowTargetAllyQueryResults;
        /// <summary>
        /// Used in two places: as the interval between mercenary follow-target searches and as the
        /// window, in seconds, in which a recent hit still counts for the defender
        /// attacked-response check.
        /// </summary>
        private const int cMercenaryFollowerCheckSeconds = 1;
        private System.Collections.Generic.List<TargetStackData> mTargetsStack;
        private EVVONEX.PELMEVEL.RTS.ProtoData.RuntimeSpellReference mTowerDynamicSpell = EVVONEX.PELMEVEL.RTS.ProtoData.RuntimeSpellReference.Null;
        private TargetStackData mCurrentTargetStackData = TargetStackData.Invalid;
        private PreviousObstructionData mPrevObstructionData = PreviousObstructionData.Invalid;
        private SimObjectQuery mTauntQuery;
        private System.Collections.Generic.List<int> mTauntQueryResults;
        public RTSBattleObject TauntTarget;
        public EVVONEX.PELMEVEL.RTS.ProtoData.ProtoAbility TauntProtoAbility;
        public System.TimeSpan TauntVictimDuration;
        /// <summary>
        /// RTSSimulation.cInvalidGameTime marks these timers as unset; the UtilityExtensions timer
        /// helpers test for it.
        /// </summary>
        private System.TimeSpan mTauntVictimExpire = RTSSimulation.cInvalidGameTime;
        public System.TimeSpan TauntTimer = RTSSimulation.cInvalidGameTime;
        public FixedPointNumber TauntRadius = EVVONEX.Core.Math.FixedPointNumber.Zero;
        private BitVector64 mFlags = new BitVector64();
        private System.TimeSpan mNextPassiveAbilityEffectTime = RTSSimulation.cInvalidGameTime;
        public const int cInvalidUnitListIndex = -1;
        public int UnitListIndex = -1;
        public RTSBuilderObject BuilderObject;
        private System.Collections.Generic.Dictionary<RTSBaseEffect, DamageOverTimeData> mDOTs;
        private int mLastFlareUxTarget = -1;
        private RTSTimerBase mClearLightningFlagTimer;
        private System.TimeSpan mStunnedEndTime = RTSSimulation.cInvalidGameTime;
        private System.TimeSpan mPanicEndTime = RTSSimulation.cInvalidGameTime;
        private System.TimeSpan mUxOverrideEndTime = RTSSimulation.cInvalidGameTime;
        public System.TimeSpan KnockbackImumeTime = RTSSimulation.cInvalidGameTime;
        private System.TimeSpan mSpawnFinishTime = RTSSimulation.cInvalidGameTime;
        private System.TimeSpan mLastDamageOverTimeUpdate = RTSSimulation.cInvalidGameTime;
        private System.TimeSpan mSelfDestructTime = RTSSimulation.cInvalidGameTime;
        public System.TimeSpan FireDOTDuration;
        public FixedPointNumber Armor = EVVONEX.Core.Math.FixedPointNumber.Zero;
        public System.TimeSpan mLastAttackTime = RTSSimulation.cInvalidGameTime;
        private System.TimeSpan mNextCheckForFollowTarget = RTSSimulation.cInvalidGameTime;
        private System.TimeSpan mNextCheckBetterTarget = RTSSimulation.cInvalidGameTime;
        public FVector2 TargetGroundPosition = FVector2.NegativeOne;
        public FixedPointNumber AttackPercentAtFullDamage = EVVONEX.Core.Math.FixedPointNumber.One;
        private BitVector32 mPassiveAbilities = new BitVector32();
        private BitVector32 mNonPassiveAbilities = new BitVector32();
        private BitVector32 mOnDealDamageAbilities = new BitVector32();
        private BitVector32 mOnDealCriticalDamageAbilities = new BitVector32();
        private BitVector32 mAbilityExecutedAbilities = new BitVector32();
        private System.TimeSpan mAbilityCompletionTime = RTSSimulation.cInvalidGameTime;
        private System.TimeSpan mLockGroundTargetTime = RTSSimulation.cInvalidGameTime;
        internal int LastAbilityStartedOnUnitId = -1;
        private BitVector32 mAIFlags = new BitVector32();
        /// <summary>
        /// The Obsolete attribute makes any direct use of this field raise a compiler warning; the
        /// code here reads and writes the AIState property instead.
        /// </summary>
        [System.ObsoleteAttribute("Do. Not. Touch. Me. Directly. Without reason.")]
        private AIStateType mAIState;
        private System.TimeSpan mUpdateDamageOverTimeRate = EVVONEX.Core.Time.TimeUtils.FromSeconds(1);
        private int mLogLastAttackerIgnoredSimId = -1;
        private string mLogLastAttackerIgnoredFormat;
        private bool mSignalingTargetersOfDeath;
        private System.Collections.Generic.List<DamageOverTimeData> mRemoveFinishedDOTs;
        private RTSBattleObject mTargetRetentionBonusTarget;
        private int mTargetRetentionBonusStatTokenId = -1;
        private EffectLifeTimeHandle mCannotTakeDamageLifetime = EffectLifeTimeHandle.Null;
        private EffectLifeTimeHandle mCannotBeHealedLifetime = EffectLifeTimeHandle.Null;
        private EffectLifeTimeHandle mDistractionLifeTime = EffectLifeTimeHandle.Null;
        private int mDistractionInstigatorId = -1;
        private int mDistractedNumberOfUnits;
        private UnitOrder mCurrentOrder;
        private UnitAIType mAIType;
        private System.TimeSpan mLastImpossibleTargetsUpdate;
        public const bool cAIDebugLogProblemsAsErrors = false;
        private FixedPointNumber mHitpoints;
        private LastAttackedTargetData mLastAttackedTarget;
        private System.Collections.Generic.List<int> mTargeterUnitListIndices;
        public RTSBattleSim mSimulation;
        /// <summary>
        /// Idle-update throttle for defenders: it is decremented on every idle update, and a target
        /// search runs only once it drops below zero.
        /// </summary>
        private int mSkipSearchUpdates;
        private RTSBattleObject mTarget;
        private RTSBattleObject mFollowTarget;
        private FixedPointNumber mTargetPriority;
        private System.Collections.Generic.List<RTSAbility> mReadyAbilityQueue;
        public AbilityUsageData CurrentAbilityUsage;
        private System.Collections.Generic.List<RTSTimerBase> mScheduledAbilityCasts;
        private System.Collections.Generic.List<RTSTimerBase> mScheduledActivatedAbilityCasts;
        private int mScheduledAbilityCastsActive;
        private const EVVONEX.PELMEVEL.RTS.ProtoData.ProtoAbility.AbilityTrigger cNonPassiveAbilityTriggerType = EVVONEX.PELMEVEL.RTS.ProtoData.ProtoAbility.AbilityTrigger.OnAttack;
        private const EVVONEX.PELMEVEL.RTS.ProtoData.ProtoAbility.AbilityTrigger cPassiveAbilityTriggerType = EVVONEX.PELMEVEL.RTS.ProtoData.ProtoAbility.AbilityTrigger.OnUpdate;
        private System.Collections.Generic.List<PossibleTargetData> mPossibleTargets;
        private System.Collections.Generic.List<int> mPossibleTargetScanOrder;
        private System.Collections.Generic.List<ImpossibleTargetData> mImpossibleTargets;
        private System.Collections.Generic.List<ImpossibleTargetData> mImpossibleMobileTargets;
        /// <summary>
        /// Starts with no team, no unit-group slot, an empty ability list and cleared last-attacked
        /// and last-attacked-by data.
        /// </summary>
        public RTSBattleObject() {
            UxOverrideId = EVVONEX.PELMEVEL.RTS.ProtoData.ProtoId.Null;
            this.Team = EVVONEX.PELMEVEL.RTS.Team.None;
            PositionInUnitGroup = -1;
            Abilities = new System.Collections.Generic.List<RTSAbility>();
            mLastAttackedTarget.Clear();
            ClearLastAttackedByData();
        }
        public RTSBattleObject DefendUnit {
            get { return mDefendUnit; }
        }
        public FixedPointNumber DefendLeash {
            get { return mDefendLeash; }
        }
        /// <summary>
        /// Marks the unit as a mobile defender. Returning to the defend position is on by default,
        /// and the UnitBehavior setting replaces that default when a behavior is present.
        /// </summary>
        public void SetDefendLocation(RTSBattleObject unitToDefend, FixedPointNumber dist, FVector2 position) {
            IsMobileDefender = true;
            mDefendUnit = unitToDefend;
            mDefendLeash = dist;
            mDefendPosition = position;
            mDefenderReturnsToDefendPosition = true;
            if (UnitBehavior != null) {
                mDefenderReturnsToDefendPosition = UnitBehavior.SpawnedUnitsReturnToDefenderPosition;
            }
        }
        /// <summary>
        /// Elementals may run without a unit to defend; any other defender without one only raises
        /// an assert and does nothing. States without a case here, such as MovingToLocation, leave
        /// the defender untouched for this update.
        /// </summary>
        private void UpdateDefenderAI() {
            if (mDefendUnit == null && !IsElemental) {
                BFDebug.Assert("mDefendUnit != null: {0}", this);
                return;
            }
            if ((CurrentOrder != null) && CurrentOrder.IsPlayerOrder) {
                BFDebug.Assert("!CurrentOrder.IsPlayerOrder: Defenders shouldn't be controllable. {0}", this);
                return;
            }
            switch (AIState) {
                case AIStateType.SummonPause:
                UpdateDefenderSummonPauseState();
                break;
                case AIStateType.Idle:
                UpdateDefenderIdleState();
                break;
                case AIStateType.Panic:
                UpdateDefenderPanicState();
                break;
                case AIStateType.Attacking:
                UpdateDefenderAttackingState();
                break;
                case AIStateType.MovingToTarget:
                UpdateDefenderMovingToTargetState();
                break;
                case AIStateType.MovingToIdle:
                UpdateDefenderMovingToIdleState();
                break;
            }
        }
        private void UpdateDefenderSummonPauseState() {
            // Nothing happens until the spawn timer stored in mSpawnFinishTime has run out.
            if (!UtilityExtensions.GameTimerHasFinished(mSpawnFinishTime, (RTSSimulation)mSimulation)) {
                return;
            }
            // Units that do not spawn inside a defense building need no walk out, so they go
            // straight to Idle.
            if (!UnitBehavior.SpawnsInsideDefenseBuilding) {
                AIState = AIStateType.Idle;
                return;
            }
            // The first update after the pause starts the walk to the defend position if needed.
            // The comparison is made after ToVec2i16 conversion, so positions that convert to the
            // same value count as already arrived.
            if (CurrentOrder == null) {
                if (Position.ToVec2i16() != mDefendPosition.ToVec2i16()) {
                    BeginDefenderMoveBackToIdle();
                } else {
                    AIState = AIStateType.Idle;
                }
            } else if (UpdateDefenderMoveBackToIdle()) {
                AIState = AIStateType.Idle;
                return;
            }
        }
        /// <summary>
        /// Whenever the unit has no live order, it gets a new random path of 10 tiles with a speed
        /// randomization range of one tenth. If CreateRandom returns null, the unit keeps no order
        /// and tries again on the next update.
        /// </summary>
        private void UpdateDefenderPanicState() {
            if ((mCurrentOrder == null) || mCurrentOrder.IsFinishedOrCanceled) {
                ClearAIOrders(true);
                var numTiles = 10;
                FixedPointNumber moveSpeedRandomizeRange = EVVONEX.Core.Math.FixedPointNumber.One / EVVONEX.Core.Math.FixedPointNumber.Ten;
                var newMoveOrder = MoveWithPathOrder.CreateRandom(this, numTiles, moveSpeedRandomizeRange);
                if (newMoveOrder == null) {
                    return;
                }
                // Unlike the minion panic handler, the defender version also raises the
                // flare-response UX event for this unit.
                RTSBattleSimExtensions.UxEventUnitRespondingToFlare(mSimulation, this);
                newMoveOrder.IsPlayerOrder = false;
                newMoveOrder.PostInitialize();
                mCurrentOrder = newMoveOrder;
                ClearTargetWithoutPrevTracking();
            }
        }
        private void UpdateDefenderIdleState() {
            if (PauseTargetSearching) {
                return;
            }
            // Example: with mSkipSearchUpdates at 2, the next two updates decrement it to 1 and 0
            // and return early, and the third reaches -1 and searches.
            --mSkipSearchUpdates;
            if (mSkipSearchUpdates >= 0) {
                return;
            }
            // A finished return walk is cleared here, and the unit turns to face the spawner,
            // before the search looks for a new target.
            if (mDefenderReturnsToDefendPosition) {
                UpdateDefenderMoveBackToIdle();
            }
            // TryToReachNextTarget returns -1 when no target on the stack can be reached.
            var validatedTarget = TryToReachNextTarget();
            if (validatedTarget != -1) {
                // Any return-walk order is dropped before engaging, so the engagement starts
                // without an active order.
                ClearCurrentOrder();
                SwitchCurrentTargetStackData(validatedTarget);
                if (mCurrentTargetStackData.IsUnitTarget) {
                    EngageCurrentUnitTarget();
                } else {
                    // Defenders only engage unit targets; a location target reaching this point
                    // only raises an assert.
                    BFDebug.Assert("Unreachable: {0} - {1}", this, mCurrentTargetStackData);
                }
            } else if (CurrentAbilityUsage.AbilityIndex != -1) {
                AbortCurrentNonPassiveAbilityDueToNoAcceptableTargets();
            }
            // The unit walks back only when it found no target and has no order in progress.
            if ((validatedTarget == -1) && (CurrentOrder == null)) {
                if (Position.ToVec2i16() != mDefendPosition.ToVec2i16()) {
                    var shouldMoveBackToDefendPosition = true;
                    // Myth defenders hold their current spot while the attacking team still has
                    // active units, even when returning is enabled.
                    if (IsMythDefender) {
                        if (mSimulation.HasActiveUnitsOnTeam(Team.Attacker)) {
                            shouldMoveBackToDefendPosition = false;
                        }
                    }
                    shouldMoveBackToDefendPosition = shouldMoveBackToDefendPosition && mDefenderReturnsToDefendPosition;
                    if (shouldMoveBackToDefendPosition) {
                        BeginDefenderMoveBackToIdle();
                    }
                }
            }
            // The next search time is set on every pass that gets past the throttle, whether or
            // not a target was found.
            SetNextSearchTime();
        }
        /// <summary>
        /// Checks run in a fixed order and stop at the first one that changes state: the target
        /// leaving defense range, then the target being beyond the defend unit's range, then the
        /// shared minion range check.
        /// </summary>
        private void UpdateDefenderAttackingState() {
            if (Target == null) {
                BFDebug.Assert("Target != null: When attacking, we should have a target. Switching {0} to Idle", this);
                AbortToIdleState();
                return;
            }
            if (UpdateDefenderStateForTargetMovedOutOfRange()) {
                return;
            }
            // The distance output is required by the call signature but is not read here.
            FixedPointNumber targetSqrDist;
            if (UpdateDefenderStateForTargetOutOfRangeOfDefendUnit(out targetSqrDist)) {
                return;
            }
            if (UpdateMinionStateForTargetMovedOutOfRange()) {
                return;
            }
        }
        /// <summary>
        /// Each update retargets while moving, abandons the chase if the target is outside the
        /// defended range, and otherwise tries to start the attack.
        /// </summary>
        private void UpdateDefenderMovingToTargetState() {
            if (CurrentOrder == null) {
                BFDebug.Assert("CurrentOrder != null: When moving to target, we should have an order. Switching {0} to Idle", this);
                AbortToIdleState();
                return;
            }
            UpdateMovingRetargetting();
            FixedPointNumber targetSqrDist;
            if (UpdateDefenderStateForTargetOutOfRangeOfDefendUnit(out targetSqrDist)) {
                return;
            }
            if (BeginDefenderAttackOnTarget()) {
                return;
            }
        }
        private void UpdateDefenderMovingToIdleState() {
            // A Target left over in this state only raises an assert and is then cleared, so the
            // idle search starts fresh.
            if (Target != null) {
                BFDebug.Assert("Target == null: When moving to idle, we shouldn't reference a target still. Removing {0}'s reference to {1}", this, Target);
                Target = null;
            }
            // The state change waits while an ability attack is still playing out.
            if (AttackingWithAbility) {
                return;
            }
            if ((CurrentOrder == null) || CurrentOrder.IsFinished) {
                ClearCurrentOrder();
                AIState = AIStateType.Idle;
            }
        }
        /// <summary>
        /// Returns true only when there is an order and it has finished; that order is then cleared
        /// and the unit turns to face its spawner. With no order, or an order still running, it
        /// returns false.
        /// </summary>
        private bool UpdateDefenderMoveBackToIdle() {
            if ((CurrentOrder == null) || !CurrentOrder.IsFinished) {
                return false;
            }
            ClearCurrentOrder();
            DefenderTryToUpdateFacingTowardsSpawner();
            return true;
        }
        private void DefenderTryToUpdateFacingTowardsSpawner() {
            // Relies on mDefendUnit being set; when it has no spawner, the unit's facing is left
            // unchanged.
            if (mDefendUnit.UnitSpawner != null) {
                var forwardTarget = mDefendUnit.UnitSpawner.GetForwardForDefensivePosition(CenterPoint);
                Facing = forwardTarget;
            }
        }
        /// <summary>
        /// Starts a path walk to mDefendPosition and returns whether an order was issued. It
        /// refuses while another order is active, so callers clear orders first.
        /// </summary>
        private bool BeginDefenderMoveBackToIdle() {
            if (mDefendUnit == null) {
                BFDebug.Assert("mDefendUnit != null: Can't move unit {0} to defensive position", this);
                return false;
            }
            if ((AIState != AIStateType.Idle) && (AIState != AIStateType.MovingToIdle) && (AIState == AIStateType.SummonPause && !UnitBehavior.SpawnsInsideDefenseBuilding)) {
                BFDebug.Assert("Can't move unit {0} to defensive position from current state {1}", this, AIState);
                return false;
            }
            if (CurrentOrder != null) {
                BFDebug.Assert("CurrentOrder == null: Can't move unit {0} to defensive position, it still has an active order", this);
                return false;
            }
            FVector2 defensivePosition = mDefendPosition;
            MoveWithPathOrder newMoveOrder = MoveWithPathOrder.Create(this, defensivePosition, false, true);
            if (newMoveOrder == null) {
                return false;
            }
            // The order is post-initialized before it becomes the current order.
            newMoveOrder.PostInitialize();
            mCurrentOrder = newMoveOrder;
            return true;
        }
        /// <summary>
        /// Reacts only to a hit taken within the last cMercenaryFollowerCheckSeconds. Example: hit
        /// at 10.0 s and now 10.8 s gives 0.8, which is not over 1, so the checks continue; at 11.5
        /// s the gap is 1.5 and the method returns false.
        /// </summary>
        private bool UpdateDefenderStateForAttackedResponse() {
            if (UtilityExtensions.GameTimerIsInvalid(LastAttackedTime)) {
                return false;
            }
            if ((mSimulation.CurrentGameTime - LastAttackedTime).TotalSeconds > cMercenaryFollowerCheckSeconds) {
                return false;
            }
            if (!LastAttackerIsValid) {
                return false;
            }
            var legacyUnitBehavior = ProtoUnit.BehaviorId.Proto as EVVONEX.PELMEVEL.RTS.ProtoData.ProtoUnitBehavior;
            if (legacyUnitBehavior != null && legacyUnitBehavior.IgnoresAttacks) {
                return false;
            }
            // Being hit by the unit already targeted needs no switch.
            if (Target != null && LastAttackerSimId == Target.InstanceID) {
                return false;
            }
            AttackingUnitData attackingUnitData;
            if (!CanTargetAttackingUnit(out attackingUnitData)) {
                return false;
            }
            // The attacker must have at least the current target priority and deal more damage
            // than the current target.
            if (attackingUnitData.Priority < mTargetPriority) {
                return false;
            }
            if (attackingUnitData.Unit.Damage <= Target.Damage) {
                return false;
            }
            FixedPointNumber targetSqrDist;
            if (!IsTargetWithinRangeOfDefense(attackingUnitData.Unit, out targetSqrDist)) {
                return false;
            }
            // When the current target deals damage, the switch happens only if the attacker is
            // strictly closer; an equal distance keeps the current target.
            if (Target.Damage != EVVONEX.Core.Math.FixedPointNumber.Zero) {
                var curToTargetSqrDist = ShapeDistance.SqrDistanceCenterToEdge(ActionObstruction, Target.ActionObstruction);
                if (targetSqrDist >= curToTargetSqrDist) {
                    return false;
                }
            }
            // The attacker is pushed onto the stack without a path, and the unit drops to
            // MovingToIdle so a later idle update picks it from the stack.
            var newTarget = TargetStackData.ForUnitWithoutPath(this, attackingUnitData.Unit, attackingUnitData.Priority);
            AddTargetToStack(newTarget);
            Target = null;
            AIState = AIStateType.MovingToIdle;
            return true;
        }
        private bool UpdateDefenderStateForTargetMovedOutOfRange() {
            if (AttackingWithAbility) {
                return false;
            }
            // Targets with zero move speed are never dropped by this check, since they cannot
            // leave range on their own.
            if (Target.MoveSpeed == EVVONEX.Core.Math.FixedPointNumber.Zero) {
                return false;
            }
            FixedPointNumber targetSqrDist;
            bool currentTargetWithinRange = IsTargetWithinRangeOfDefense(Target, out targetSqrDist);
            if (currentTargetWithinRange) {
                return false;
            }
            // The fled target goes back on the stack with zero priority, so it can be picked up
            // again if it returns.
            var newTargetWithoutPath = TargetStackData.ForUnitWithoutPath(this, Target, EVVONEX.Core.Math.FixedPointNumber.Zero);
            AddTargetToStack(newTargetWithoutPath);
            Target = null;
            ResetActiveAbilityStates(false);
            AIState = AIStateType.MovingToIdle;
            return true;
        }
        private bool UpdateDefenderStateForTargetOutOfRangeOfDefendUnit(out FixedPointNumber targetSqrDist) {
            var shouldChangeState = false;
            var currentTargetIsOutOfRange = !IsTargetWithinRangeOfDefense(Target, out targetSqrDist);
            if (currentTargetIsOutOfRange) {
                shouldChangeState = true;
            }
            if (shouldChangeState) {
                // MovingToIdle is set first because the BeginDefenderMoveBackToIdle state guard
                // accepts it. Orders are cleared first because that call returns false while
                // CurrentOrder is set.
                AIState = AIStateType.MovingToIdle;
                ClearAIOrders(false);

                if (mDefenderReturnsToDefendPosition) {
                    BeginDefenderMoveBackToIdle();
                } else {
                    // Defenders that do not return to their post go straight to Idle and search
                    // again from where they stand.
                    AIState = AIStateType.Idle;
                }
            }
            return shouldChangeState;

        }
        private bool BeginDefenderAttackOnTarget() {
            return BeginAttackOnTarget(false);
        }
        /// <summary>
        /// Healers reuse the minion handlers for every state except Idle. In MovingToIdle they
        /// switch to Idle and run the healer idle search in the same update, unless an ability
        /// attack is still in progress.
        /// </summary>
        private void UpdateHealerAI() {
            switch (AIState) {
                case AIStateType.SummonPause:
                UpdateMinionSummonPauseState();
                break;
                case AIStateType.Idle:
                UpdateHealerIdleState();
                break;
                case AIStateType.Panic:
                UpdateMinionPanicState();
                break;
                case AIStateType.Attacking:
                UpdateMinionAttackingState();
                break;
                case AIStateType.MovingToTarget:
                UpdateMinionMovingToTargetState();
                break;
                case AIStateType.MovingToIdle:
                if (Target != null) {
                    BFDebug.Assert("Target == null: When moving to idle, we shouldn't reference a target still. Removing {0}'s reference to {1}", this, Target);
                    Target = null;
                }
                if (AttackingWithAbility) {
                    break;
                }
                AIState = AIStateType.Idle;
                UpdateHealerIdleState();
                break;
                case AIStateType.MovingToLocation:
                UpdateMinionMovingToLocationState();
                break;
            }
        }
        private void UpdateHealerIdleState() {
            if (!PauseTargetSearching && !IsWaitingForTargets) {
                int validatedTarget = TryToReachNextTarget();
                if (validatedTarget != -1) {
                    SwitchCurrentTargetStackData(validatedTarget);
                    if (mCurrentTargetStackData.IsUnitTarget) {
                        EngageCurrentUnitTarget();
                    } else if (mCurrentTargetStackData.IsLocationTarget) {
                        EngageCurrentLocationTarget();
                    } else {
                        BFDebug.Assert("Unreachable: {0} - {1}", this, mCurrentTargetStackData);
                    }
                } else {
                    if (CurrentAbilityUsage.AbilityIndex != -1) {
                        AbortCurrentNonPassiveAbilityDueToNoAcceptableTargets();
                    }
                    // A healer with nothing to target walks toward an ally instead of standing
                    // still.
                    if (IsIdle) {
                        MoveHealerToNearestAlly();
                    }
                }
                UpdateIdleUnitStateViaOrder();
            }
        }
        private void MoveHealerToNearestAlly() {
            // The first ability is selected while allies are evaluated, so the range test below
            // uses it; the previous ability index is restored at the end.
            int prevAbilityIndex = CurrentAbilityUsage.AbilityIndex;
            SetCurrentAbility(0);
            if (mMoveHealerToNearestAllyQuery == null) {
                mMoveHealerToNearestAllyQuery = new SimObjectQuery();
                mMoveHealerToNearestAllyQuery.TeamToRelate = Team;
                mMoveHealerToNearestAllyQuery.SelfObject = this;
                mMoveHealerToNearestAllyQuery.ToggleRelation(RelationType.Ally, true);
            }
            if (mMoveHealerToNearestAllyQueryResults == null) {
                mMoveHealerToNearestAllyQueryResults = new System.Collections.Generic.List<int>();
            } else {
                mMoveHealerToNearestAllyQueryResults.Clear();
            }
            // The grid query returns ally instance IDs relative to this unit's team.
            if (mSimulation.Grid.GetObjectsInCells(mMoveHealerToNearestAllyQuery, mMoveHealerToNearestAllyQueryResults) > 0) {
                FixedPointNumber bestSqrDist = EVVONEX.Core.Math.FixedPointNumber.MaxValue;
                foreach (var potId in mMoveHealerToNearestAllyQueryResults) {
                    var unit = mSimulation.InstanceTable.GetUnitByInstanceID(potId);
                    var proHealer = unit.ProtoUnit.BehaviorId.Proto as EVVONEX.PELMEVEL.RTS.ProtoData.ProtoUnitBehavior;
                    // Other healers are skipped, so healers never pick each other as the ally to
                    // walk to.
                    if (proHealer != null && proHealer.AIType == EVVONEX.PELMEVEL.RTS.ProtoData.ProtoAIType.Healer) {
                        continue;
                    }
                    var sqrDist = (unit.CenterPoint - CenterPoint).SqrMagnitude();
                    // Each new order must be for an ally strictly closer than the best so far.
                    // Example: allies at squared distances 25 then 9 each get an order in turn and
                    // the unit ends up heading to the one at 9. If the one at 9 comes first, the
                    // one at 25 is skipped.
                    if (sqrDist >= bestSqrDist) {
                        continue;
                    }
                    FixedPointNumber unusedDistDelta;
                    GridPath hopefulPath;
                    // Only allies that are out of range but reachable get an order. bestSqrDist
                    // changes only when an order is issued, so an in-range or unreachable ally
                    // never blocks a farther one.
                    if (!IsTargetWithinRange(unit, out unusedDistDelta, 0) && mSimulation.Grid.Pather.ReachablePath(this, unit, out hopefulPath)) {
                        ClearAIOrders(true);
                        var newMoveOrder = new MoveWithPathOrder(this, unit, hopefulPath, false);
                        if (newMoveOrder != null) {
                            newMoveOrder.IsPlayerOrder = false;
                            newMoveOrder.PostInitialize();
                            mCurrentOrder = newMoveOrder;
                            ClearTargetWithoutPrevTracking();
                            bestSqrDist = sqrDist;
                            // MovingToLocation hands the walk to
                            // UpdateMinionMovingToLocationState, which returns the unit to idle
                            // once the order finishes.
                            AIState = AIStateType.MovingToLocation;
                        }
                    }
                }
            }
            SetCurrentAbility(prevAbilityIndex);
        }
        private void UpdateMinionAI() {
            switch (AIState) {
                case AIStateType.SummonPause:
                UpdateMinionSummonPauseState();
                break;
                case AIStateType.Idle:
                UpdateMinionIdleState();
                break;
                case AIStateType.Panic:
                UpdateMinionPanicState();
                break;
                case AIStateType.Attacking:
                UpdateMinionAttackingState();
                break;
                case AIStateType.MovingToTarget:
                UpdateMinionMovingToTargetState();
                break;
                case AIStateType.MovingToIdle:
                if (Target != null) {
                    BFDebug.Assert("Target == null: When moving to idle, we shouldn't reference a target still. Removing {0}'s reference to {1}", this, Target);
                    Target = null;
                }
                if (AttackingWithAbility) {
                    break;
                }
                AIState = AIStateType.Idle;
                UpdateMinionIdleState();
                break;
                case AIStateType.MovingToLocation:
                UpdateMinionMovingToLocationState();
                break;
            }
        }
        /// <summary>
        /// While waiting out the spawn timer, defender-team minions turn each update to face the
        /// first building tagged as headquarters, if one exists.
        /// </summary>
        private void UpdateMinionSummonPauseState() {
            if (Team == Team.Defender) {
                var hq = mSimulation.InstanceTable.GetFirstBuildingByTag(EVVONEX.PELMEVEL.RTS.ProtoData.ProtoUnitTag.Headquarters);
                if (hq != null) {
                    Facing = hq.CenterPoint - CenterPoint;
                }
            }
            if (UtilityExtensions.GameTimerHasFinished(mSpawnFinishTime, (RTSSimulation)mSimulation)) {
                AIState = AIStateType.Idle;
            }
        }
        private void UpdateMinionPanicState() {
            if ((mCurrentOrder == null) || mCurrentOrder.IsFinishedOrCanceled) {
                ClearAIOrders(true);
                int numTiles = 10;
                FixedPointNumber moveSpeedRandomizeRange = EVVONEX.Core.Math.FixedPointNumber.One / EVVONEX.Core.Math.FixedPointNumber.Ten;
                var newMoveOrder = MoveWithPathOrder.CreateRandom(this, numTiles, moveSpeedRandomizeRange);
                if (newMoveOrder == null) {
                    return;
                }
                newMoveOrder.IsPlayerOrder = false;
                newMoveOrder.PostInitialize();
                mCurrentOrder = newMoveOrder;
                ClearTargetWithoutPrevTracking();
            }
        }
        /// <summary>
        /// Picks the nearest living ally that is not itself a mercenary; mFollowTarget stays null
        /// when no ally qualifies.
        /// </summary>
        private void FindNewFollowTarget() {
            mFollowTarget = null;
            if (mFindFollowTargetAllyQuery == null) {
                mFindFollowTargetAllyQuery = new SimObjectQuery();
                mFindFollowTargetAllyQuery.TeamToRelate = Team;
                mFindFollowTargetAllyQuery.SelfObject = this;
                mFindFollowTargetAllyQuery.ToggleRelation(RelationType.Ally, true);
            }
            if (mFindFollowTargetAllyQueryResults == null) {
                mFindFollowTargetAllyQueryResults = new System.Collections.Generic.List<int>();
            } else {
                mFindFollowTargetAllyQueryResults.Clear();
            }
            if (mSimulation.Grid.GetObjectsInCells(mFindFollowTargetAllyQuery, mFindFollowTargetAllyQueryResults) > 0) {
                FixedPointNumber bestSqrDist = EVVONEX.Core.Math.FixedPointNumber.MaxValue;
                foreach (var id in mFindFollowTargetAllyQueryResults) {
                    var unit = mSimulation.InstanceTable.GetUnitByInstanceID(id);
                    if (unit.IsDead || unit.CachedValues.UnitValues.MercenaryBehavior) {
                        continue;
                    }
                    var sqrDist = (unit.CenterPoint - CenterPoint).SqrMagnitude();
                    if (sqrDist < bestSqrDist) {
                        bestSqrDist = sqrDist;
                        mFollowTarget = unit;
                    }
                }
            }
        }
        private void UpdateMinionIdleState() {
            if (CachedValues.UnitValues.MercenaryBehavior) {
                // Mercenaries try to follow and attack what followers are attacking
                if (mFollowTarget == null || mFollowTarget.IsDead) {
                    // A missing or dead follow target is searched for at most once per
                    // cMercenaryFollowerCheckSeconds. Example: a search at 5.0 s sets the next
                    // check to 6.0 s, so updates at 5.5 s skip it and the first update after 6.0 s
                    // searches again.
                    if (UtilityExtensions.GameTimerIsInvalid(mNextCheckForFollowTarget) || mSimulation.CurrentGameTime > mNextCheckForFollowTarget) {
                        mNextCheckForFollowTarget = mSimulation.CurrentGameTime;
                        mNextCheckForFollowTarget = mNextCheckForFollowTarget.Add(new System.TimeSpan(0, 0, cMercenaryFollowerCheckSeconds));
                        FindNewFollowTarget();
                    }
                }
                // Each idle update replaces the whole target stack with the follow target's
                // current target. The new entry has only its UnitId set, and its other fields keep
                // their default values.
                if (mFollowTarget != null && mFollowTarget.Target != null) {
                    ClearAllTargetsFromStack();
                    var newTarget = new TargetStackData();
                    newTarget.UnitId = mFollowTarget.Target.InstanceID;
                    AddTargetToStack(newTarget);
                }
            }
            // Target searching is skipped entirely while it is paused or the unit is waiting for
            // targets.
            if (!PauseTargetSearching && !IsWaitingForTargets) {
                var validatedTarget = TryToReachNextTarget();
                if (validatedTarget != -1) {
                    SwitchCurrentTargetStackData(validatedTarget);
                    if (mCurrentTargetStackData.IsUnitTarget) {
                        EngageCurrentUnitTarget();
                    } else if (mCurrentTargetStackData.IsLocationTarget) {
                        EngageCurrentLocationTarget();
                    } else {
                        BFDebug.Assert("Unreachable: {0} - {1}", this, mCurrentTargetStackData);
                    }
                } else if (CurrentAbilityUsage.AbilityIndex != -1) {
                    AbortCurrentNonPassiveAbilityDueToNoAcceptableTargets();
                }
                UpdateIdleUnitStateViaOrder();
            }
        }
        private void UpdateMinionAttackingState() {
            if (Target == null) {
                BFDebug.Assert("Target != null: When attacking, we should have a target. Switching {0} to Idle", this);
                AbortToIdleState();
                return;
            }
            // Without an active ability usage there is nothing to check this update.
            if (CurrentAbilityUsage.IsInvalid) {
                return;
            }
            // A recent attacker is considered before the range check, so switching to the attacker
            // takes precedence.
            if (UpdateMinionStateForAttackedResponse()) {
                return;
            }
            if (UpdateMinionStateForTargetMovedOutOfRange()) {
                return;
            }
        }
        private void UpdateMinionMovingToTargetState() {
            if (CurrentOrder == null) {
                BFDebug.Assert("CurrentOrder != null: When moving to target, we should have an order. Switching {0} to Idle", this);
                AbortToIdleState();
                return;
            }
            // A missing ability only raises an assert; the update still retargets and tries to
            // attack.
            if (CurrentAbilityUsageOrFirstNonPassiveAbilityIndex == -1) {
                BFDebug.Assert("CurrentAbilityUsageOrFirstNonPassiveAbilityIndex != -1: When moving to attack, we should have an ability. {0}", this);
            }
            UpdateMovingRetargetting();
            if (BeginAttackOnTarget(false)) {
                return;
            }
        }
        private void UpdateMinionMovingToLocationState() {
            if (CurrentOrder == null) {
                BFDebug.Assert("CurrentOrder != null: When moving to location, we should have an order. Switching {0} to Idle.", this);
                AbortToIdleState();
                return;
            }
            // A finished walk goes through MovingToIdle, which the healer and minion dispatchers
            // turn into Idle on the next update.
            if (CurrentOrder.IsFinished) {
                AIState = AIStateType.MovingToIdle;
                ClearCurrentOrder();
            }
        }
    }
}
