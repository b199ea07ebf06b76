namespace EVVONEX.PELMEVEL.RTS
{
    using EVVONEX.Core;
    using EVVONEX.Core.Collections;
    using EVVONEX.Core.Math;
    using EVVONEX.Core.Time;
    using EVVONEX.PELMEVEL.RTS.ProtoData;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    #if UNITY_EDITOR
    using UnityEngine;
    #endif

    public sealed partial class RTSBattleObject : RTSSimObject
    {
        void AddImpossibleTarget(RTSBattleObject obj, ProtoAbility ability, bool negativePriority = false, bool dueToUnreachablePath = false)
        {
            if (IsImpossibleTarget(obj.InstanceID, ability))
                return;

            var targets = null as List<ImpossibleTargetData>;
            ImpossibleTargetData data;

            if (obj.IsBuilding) {
                if (IsBuilding && !negativePriority) {
                    BFDebug.Assert("Trying to add an impossible static target ({0}) to another static object ({1}), skipping", new object[] { obj, this });
                    return;
                }

                if (null == mImpossibleTargets)
                    mImpossibleTargets = new List<ImpossibleTargetData>();

                targets = mImpossibleTargets;

                data = new ImpossibleTargetData(obj.InstanceID, ability) {
                    HasDifferentPlacementArea = BuildingHasDifferentPlacementArea(obj),
                    DueToNegativeTargetPriority = negativePriority,
                    DueToUnreachablePath = dueToUnreachablePath
                };
            }
            else {
                if (null == mImpossibleMobileTargets)
                    mImpossibleMobileTargets = new List<ImpossibleTargetData>();

                targets = mImpossibleMobileTargets;

                data = new ImpossibleTargetData(obj.InstanceID, ability) {
                    HasDifferentPlacementArea = false,
                    DueToNegativeTargetPriority = negativePriority,
                    DueToUnreachablePath = dueToUnreachablePath,
                    LastPosition = obj.Position.ToVec2i16()
                };
            }

            targets.Add(data);
        }

        bool BuildingHasDifferentPlacementArea(RTSBattleObject obj)
        {
            var pathableAreas = UnitBehavior.PathableAreas;
            return obj.ProtoBuilding.PlaceableAreas.And(pathableAreas).IsAllClear;
        }

        void ClearImpossibleTemporaryTargets()
        {
        }

        bool IsImpossibleTarget(int objId, ProtoAbility ability)
        {
            // If we are skipping static targets, ignore all checks in mImpossibleTargets, otherwise AddImpossibleTarget will
            // eventually fail anyway, just slower
            if(!SkipImpossibleStaticTargetsCheck && IsImpossibleStaticTarget(objId, ability))
                return true;

            // order is important here as well
            if (ImpossibleTargetData.ContainsId(mImpossibleMobileTargets, objId, ability))
                return true;

            return false;
        }

        bool IsImpossibleStaticTarget(int objId, ProtoAbility ability)
        {
            // this should always come last, since it's a tiny list
            return ImpossibleTargetData.ContainsId(mImpossibleTargets, objId, ability);
        }

        public void AddTemporaryImpossibleTarget(RTSBattleObject obj)
        {
            AddImpossibleTarget(obj, null, false, true);
        }

        bool IsTargetWithinRange(RTSBattleObject target, out FixedPointNumber actualDist, int abilityIndex)
        {
            if (target == this)
            {
                actualDist = FixedPointNumber.Zero;
                return true;
            }

            var rangeResult = GetRangeResultForAbility(ActionObstruction, target.ActionObstruction, abilityIndex, ShouldAttackTargetCenter(target.IsBuilding));
            actualDist = rangeResult.DistanceCenterToEdge;

            return rangeResult.Result == ShapeRangeResult.InRange;
        }

        bool IsTargetWithinAdjustedRange(RTSBattleObject target, int abilityIndex, FVector2 position)
        {
            if (target == this)
                return true;

            var myClone = ActionObstruction.Clone();
            myClone.UpdatePosition(new FVector2(position.x, position.y));

            var result = GetRangeResultForAbility(myClone, target.ActionObstruction, abilityIndex, ShouldAttackTargetCenter(target.IsBuilding));
            return result.Result == ShapeRangeResult.InRange;
        }

        bool IsTargetWithinRangeOfDefense(RTSBattleObject target, out FixedPointNumber actualSqrDist)
        {
            if (target == this)
            {
                actualSqrDist = FixedPointNumber.Zero;
                return true;
            }

            actualSqrDist = FixedPointNumber.NegativeOne;

            if (target == null)
            {
                BFDebug.Assert("target != null");
                return false;
            }

            if (mDefendUnit == null)
            {
                BFDebug.Assert("mDefendUnit != null");
                return false;
            }

            var rangeResult = ShapeRangeTest.GetRangeResult(mDefendUnit.ActionObstruction, target.ActionObstruction, mDefendLeash, FixedPointNumber.Zero);

            return rangeResult.Result == ShapeRangeResult.InRange;
        }

        void ClearTarget()
        {
            ClearTargetWithoutPrevTracking();
        }


        void ClearTargetWithoutPrevTracking()
        {
            Target = null;
            mTargetPriority = ProtoUnitBehavior.cInitialTargetPriority;
            IsAttackingObstruction = false;

            mCurrentTargetStackData.Clear();
            mCurrentTargetStackData = TargetStackData.Invalid;
        }

        void HandleTargetDeath()
        {
            if (AIState != AIStateType.MovingToTarget
                && AIState != AIStateType.Attacking
                && AIState != AIStateType.Idle)
            {
                // i've played with this a bit and haven't been able to make it happen, but if this is in fact a bug it will sidestep crashes that may be popping up on devices
                BFDebug.Assert("Unit {0} tried to respond to {1}'s death but is currently in state {2}", new object[] {this, Target, AIState});
                return;
            }

            ClearTargetFromStack(Target);
            ClearTargetWithoutPrevTracking();
            ClearCurrentOrder();

            if (AIState != AIStateType.Idle)
            {
                AIState = AIStateType.MovingToIdle;
            }
        }

        private void SetObstructionTarget(RTSBattleObject obstructionTarget, FixedPointNumber targetPriority)
        {
            if (obstructionTarget == null)
            {
                BFDebug.Assert("obstructionTarget != null: {0}", this);
                return;
            }

            if (!CanAttackWalls)
            {
                BFDebug.Assert("Unit {0} tried to have its obstruction target set ({1}) but it's not allowed to target obstructions", new object[] {this, obstructionTarget});
                return;
            }

            bool saveIgnoreFlare = IgnoreFlareChecksUntilAfterCurrentTarget;

            Target = null; // This currently requires its priority to be MinValue, Since it's an invalid unit.
            Target = obstructionTarget;

            IgnoreFlareChecksUntilAfterCurrentTarget = saveIgnoreFlare;
            IsAttackingObstruction = true;

            if(targetPriority != FixedPointNumber.MinValue)
                mTargetPriority = targetPriority;
        }

        public void SetObstructionTarget(RTSBattleObject obstructionTarget)
        {
            var curAbility = CurrentAbilityUsageOrFirstNonPassiveAbility;
            var wallsPriority = curAbility != null ? curAbility.Proto.WallsTargetPriority : FixedPointNumber.MinValue;

            SetObstructionTarget(obstructionTarget, wallsPriority);
        }

        void ClearLastAttackedByData()
        {
            LastAttackedTime = RTSSimulation.cInvalidGameTime;
            LastAttackerSimId = mLogLastAttackerIgnoredSimId = -1;
        }

        [Conditional("UNITY_EDITOR")]
        void LogLastAttackerIgnored(string format, params object[] args)
        {
            // There are **a lot** of units, and we just want these to be logged once as to why we are ignoring the unit.
            if(mLogLastAttackerIgnoredSimId == LastAttackerSimId && mLogLastAttackerIgnoredFormat == format)
                return;

            mLogLastAttackerIgnoredSimId = LastAttackerSimId;
            mLogLastAttackerIgnoredFormat = format;
        }

        bool LastAttackerIsValid
        {
            get
            {
                if (LastAttackerSimId == -1)
                    return false;

                var attacker = mSimulation.InstanceTable.GetUnitByInstanceID(LastAttackerSimId);
                if (attacker == null || attacker.IsDead)
                {
                    LastAttackerSimId = -1;
                    return false;
                }

                return true;
            }
        }

        bool CanTargetAttackingUnit(out AttackingUnitData attacker)
        {
            attacker = new AttackingUnitData() { Priority = ProtoUnitBehavior.cInitialTargetPriority, Relation = RelationType.cMaxCount };
            attacker.Unit = mSimulation.InstanceTable.GetUnitByInstanceID(LastAttackerSimId);
            if (attacker.Unit == null)
            {
                BFDebug.Assert("attacker.Unit != null: You forgot to check LastAttackerIsValid before calling me, didn't you? {0}", this);
                return false;
            }

            if (attacker.Unit.UnitBehavior.NumbToAttacks)
                return false;

            if(attacker.Unit.IsBuilding)
                return false;

            if (Target != null && !Target.IsBuilding)
                return false;

            var curAbility = CurrentAbilityUsageOrFirstNonPassiveAbility;
            if (curAbility == null)
                return false;

            if (UnitBehavior == null || curAbility.Proto.TargetPriorities.Count == 0)
            {
                BFDebug.Assert("UnitBehavior != null && UnitBehavior.TargetPriorities.Count != 0. {0}, {1}", this, UnitBehavior);
                return false;
            }

            bool unused;
            attacker.Priority = curAbility.Proto.GetTargetPriorityAdjustment(Team, attacker.Unit.ProtoUnit,
                attacker.Unit.Team, attacker.Unit.HitpointsFraction, out attacker.Relation, out unused, attacker.Unit);

            if (attacker.Priority < FixedPointNumber.Zero)
                return false;

            // no additional test for the targeted unit being in the attackers AcquirePossibleTargets;
            // seems pointless when we just adopt the attacker as a target without checking his target priority

            if(!AcquirePossibleTargetsExtraFiltering(attacker.Unit))
                return false;

            return true;
        }


        /// <summary>
        /// Returns the number of Indices for the Units Targeting this unit.
        ///
        /// Note: some of these Indices might have -1 as a value, meaning that their reference to
        /// UnitList at that index has been Destroyed.
        /// </summary>
        public int NumberOfTargeters
        {
            get
            {
                return mTargeterUnitListIndices == null ? 0 : mTargeterUnitListIndices.Count;
            }
        }

        /// <summary>
        /// Accessor for all Targeters for this unit
        /// </summary>
        public List<int> TargeterUnitListIndices
        {
            get { return mTargeterUnitListIndices; }
        }

        public EnumeratorWrapper<RTSBattleObject, RTSBattleSim.UnitListIndicesEnumerator> TargeterUnits
        {
            get { return mSimulation.GetUnitListIndicesEnumerator(TargeterUnitListIndices); }
        }

        /// <summary>
        /// Adds a Unit to the List of people targeting this Unit. If the list does not exist it will be created.
        /// </summary>
        /// <param name="targeter"></param>
        public void AddTargeter(RTSBattleObject targeter)
        {
            if (targeter == null)
            {
                return;
            }

            if (mSignalingTargetersOfDeath)
            {
                BFDebug.Assert("Targeter tracking: {0} is signalling everyone he's dead yet {1} is trying to say its targetering them. Ignore", this, targeter);
                return;
            }

            if (IsDead)
            {
                BFDebug.Assert("Targeter tracking: {0} is already yet {1} is trying to say its targetering them. Ignore", this, targeter);
                return;
            }

            var targeterUnitListIndex = targeter.UnitListIndex;
            if (mTargeterUnitListIndices == null)
            {
                mTargeterUnitListIndices = new List<int>();
            }

            int invalidTargeterIndex = -1;

            //`Making sure we are not adding a unit that is already chasing us
            //(which sometimes happens if the unit is interrupted while chasing, then resumes)
            for (int i = 0 ; i < mTargeterUnitListIndices.Count ; i++)
            {
                if (mTargeterUnitListIndices[i] == targeterUnitListIndex)
                {
                    BFDebug.Assert("Targeter tracking: {0} is already tracking that {1} (#{2}) is attacking it", this, targeter, targeterUnitListIndex);
                    return;
                }

                if (mTargeterUnitListIndices[i] == -1)
                {
                    invalidTargeterIndex = i;
                }
            }

            if (DynamicObstructionData != null)
            {
                DynamicObstructionData.OnAttackerEngaging(targeter);
            }

            //Fill in the hole if there's an Invalidated Targeter index, otherwise add to the list
            if (invalidTargeterIndex == -1)
            {
                mTargeterUnitListIndices.Add(targeterUnitListIndex);
            }
            else
            {
                mTargeterUnitListIndices[invalidTargeterIndex] = targeterUnitListIndex;
            }

            // BuildingAttackers likes to listen in on the units that nearby buildings are currently targeting :)
            mSimulation.BuildingAttackers.OnUnitTargeted(this, targeter);
        }

        public void RemoveTargeter(RTSBattleObject targeter)
        {
            if (mSignalingTargetersOfDeath || targeter == null || mTargeterUnitListIndices == null || mTargeterUnitListIndices.Count == 0)
                return;

            if(DynamicObstructionData != null)
                DynamicObstructionData.OnAttackerDisengaging(targeter);

            // BuildingAttackers likes to listen in on the units that nearby buildings are currently targeting :)
            mSimulation.BuildingAttackers.OnUnitUnTargeted(this, targeter);

            var targeterUnitListIndex = targeter.UnitListIndex;

            //Find the targeter and invalidate its slot, so that the list won't need to get resized
            for (int i = 0; i < mTargeterUnitListIndices.Count; i++)
            {
                if (mTargeterUnitListIndices[i] == targeterUnitListIndex)
                {
                    mTargeterUnitListIndices[i] = -1;
                    return;
                }
            }
        }

        /// <summary>
        /// Signal that this object is dead, so that others targeting him can switch target.
        /// </summary>
        internal void SignalTargetersOfDeath()
        {
            if (NumberOfTargeters == 0)
                return;

            if (mSimulation.FlareAttackTarget == this)
            {
                mSimulation.FlareAttackTarget = null;
            }

            mSignalingTargetersOfDeath = true;

            var units = mSimulation.Units;
            foreach (int targeterIndex in mTargeterUnitListIndices)
            {
                //Removed targeters leave -1 in the list; skip them.
                if (targeterIndex == -1)
                    continue;

                var targeter = units[targeterIndex];
                targeter.HandleTargetDeath();
            }

            mTargeterUnitListIndices = null;

            mSignalingTargetersOfDeath = false;
        }

        private void UpdateStatusEffects()
        {
            if (mCannotTakeDamageLifetime.IsNotNullAndHasExpired(mSimulation))
            {
                ClearCannotTakeDamageStatus();
            }

            if (mCannotBeHealedLifetime.IsNotNullAndHasExpired(mSimulation))
            {
                ClearCannotBeHealedStatus();
            }

            if (mStunnedEndTime.GameTimerHasFinished(this.mSimulation))
            {
                FinishStun();
            }

            if (mPanicEndTime.GameTimerHasFinished(this.mSimulation))
            {
                PanicEnd();
            }

            if (UxOverrideId.IsNotNull && mUxOverrideEndTime.GameTimerHasFinished(this.mSimulation))
            {
                FinishChangeUX();
            }

            UpdateDamageOverTime();
        }

        #region SimEffects & StatusModifiers

        public void ChangeBehavior(ProtoUnitBehavior behavior)
        {
            UnitBehavior = behavior; 
        }

        public void BeginChangeUX(TimeSpan duration, ProtoUnitUx ux, RTSBaseEffect effectInstigator)
        {
            mUxOverrideEndTime = mSimulation.GameTimerCreate(duration);
            if (UxOverrideId == ux.Id)
            {
                return;
            }

            UxOverrideId = ux.Id;
            mSimulation.UxEventChangeUxStarted(this, ux.Id, mUxOverrideEndTime, effectInstigator.ParentAbility.Proto.Id);
        }

        public void FinishChangeUX()
        {
            mUxOverrideEndTime = RTSSimulation.cInvalidGameTime;
            if (UxOverrideId.IsNull)
            {
                return;
            }
            UxOverrideId = ProtoId.Null;
            mSimulation.UxEventUxChangeFinished(this, mSimulation.CurrentGameTime);
         }

        public void Flinch(RTSBaseEffect effect)
        {
            var args = new StunParameters() { IsFlinch = true };
            BeginStun(effect, TimeUtils.ToTimeSpan(UnitBehavior.KnockbackStunOverride), args);
        }

        public void Knockback(RTSBaseEffect effect, FVector2 source, Vec2i16 throwPos, FixedPointNumber force, TimeSpan stunDuration, bool throwUnit, int sourceID = -1, bool throwForward = false, bool cyclone = false)
        {
            Vec2i16 endPos;
            if (!mSimulation.GetKnockbackPosition(this, source, force, throwUnit && !throwForward, out endPos))
                return;

            if (AIState != AIStateType.Idle && AIState != AIStateType.MovingToIdle)
                AIState = AIStateType.MovingToIdle;

            ClearAIOrders(false);

            Position = endPos.ToFVector2();
            MovedDirectly = true;

            var args = new StunParameters() { EndPosition = Position, IsKnockback = true, IsFromGettingThrown = throwUnit, IsDueToHurricane = cyclone };
            BeginStun(effect, stunDuration, args, sourceID);
        }

        public void BeginPanic(RTSBaseEffect effectInstigator, TimeSpan stunTime)
        {
            if (IsBuilding)
                return;

            mPanicEndTime = mSimulation.GameTimerCreate(stunTime);
            PanicStart();
        }

        public void BeginStun(RTSBaseEffect effectInstigator, TimeSpan stunTime, StunParameters args = default(StunParameters), int stunInstigatorId = -1)
        {
            if (args.StunType != UnitStunTypes.kNone && CachedValues.UnitValues.StunEffectTypeImmunities[(int)args.StunType])
                return;

            // if we're already in stun-dead-mode, a new 'stun' (like from a lingering effect) won't do anything to the timer
            // end-point persists
            if (IsStunIndefinite)
                return;

            var stunEndTime = mSimulation.GameTimerCreate(stunTime);

            if (args.IsFromGettingThrown)
            {
                IsThrowVictim = true;
            }

            if (args.IsFromFinisherMove)
            {
                IsFinisherVictim = true;
            }

            if (args.CanBeShattered)
            {
                CanBeShattered = true;
            }

            if (!IsStunned || args.IsIndefinite)
            {
                StunAttackerId = stunInstigatorId;
                mStunnedEndTime = stunEndTime;
                StunSourceAbility = effectInstigator.ParentAbility.Proto;
                StunSourceEffect = effectInstigator;

                if (args.IsIndefinite)
                    IsStunIndefinite = true;

                mSimulation.UxEventStunStarted(this, effectInstigator, stunEndTime, args.EndPosition != null ? args.EndPosition.Value : Position,
                    args.IsKnockback, args.IsFlinch, args.IsFromGettingThrown, args.IsFromFinisherMove, args.IsDueToHurricane, args.IsIndefinite, args.StunType);

                CancelScheduledAbilityCasts(false);
            }
            else if (stunEndTime > mStunnedEndTime)
            {
                StunAttackerId = stunInstigatorId;
                mStunnedEndTime = stunEndTime;
                StunSourceAbility = effectInstigator.ParentAbility.Proto;
                StunSourceEffect = effectInstigator;

                mSimulation.UxEventStunExtended(this, effectInstigator, stunEndTime, args.StunType);
            }
        }

        /// <summary>
        /// For stuns only, predicts whether or not the unit will die once the stun is over
        /// </summary>
        public bool WillDieWhenStunEnds()
        {
            if (!IsStunned)
                return false;

            var knockback = StunSourceEffect as KnockbackUnitEffect;
            if (null != knockback && knockback.Damage != FixedPointNumber.Zero)
            {
                var exactDamage = CurrentDamageReceived(knockback.Damage);
                return exactDamage >= (mHitpoints + Armor);
            }

            return false;
        }

        public void FinishStun()
        {
            if (!IsStunned)
                return;

            var knockback = StunSourceEffect as KnockbackUnitEffect;
            if (null != knockback && knockback.Damage != FixedPointNumber.Zero)
            {
                var dmgValue = knockback.GetDamage(knockback.Damage, mSimulation, this, false);
                ApplyAttackManual(dmgValue, StunAttackerId, StunSourceEffect);
            }

            mSimulation.UxEventStunFinished(this, mSimulation.CurrentGameTime);

            mStunnedEndTime = RTSSimulation.cInvalidGameTime;

            ResetAbilityTimers();

            CanBeShattered = false;
            IsThrowVictim = false;
            StunSourceAbility = null;
            StunSourceEffect = null;
            StunAttackerId = -1;
        }

        public void ChangeCharmStatus(bool charmed, Team newTeam, RTSBaseEffect effectInstigator)
        {
            IsCharmed = charmed;
            mSimulation.ChangeTeamOfUnit(this, newTeam);
            mSimulation.UxEventUnitCharmed(this, charmed, effectInstigator.ParentProtoAbility.UxId);
        }

        public void SetCannotTakeDamageStatus(RTSBaseEffect effectInstigator, EffectLifeTimeHandle lifetimeHandle, bool ftueHack = false)
        {
            if (CannotTakeDamage && mCannotTakeDamageLifetime.IsNull)
            {
                // ignore permanent statuses
                return;
            }

            if (lifetimeHandle.IsNull)
            {
                ClearCannotTakeDamageStatus();
                return;
            }

            // trying to override an existing expiration?
            if (mCannotTakeDamageLifetime.IsNotNull)
            {
                mCannotTakeDamageLifetime = lifetimeHandle;
                return;
            }

            mCannotTakeDamageLifetime = lifetimeHandle;
            CannotTakeDamage = true;
            CannotTakeDamageFtueHack = ftueHack;
            if (CannotTakeDamage)
            {
                mSimulation.UxEventUnitPropertyChanged(null, InstanceID, UnitSetPropertyType.CannotTakeDamage, FixedPointNumber.One);
            }

            if (CannotTakeDamageFtueHack)
            {
                mSimulation.UxEventUnitPropertyChanged(null, InstanceID, UnitSetPropertyType.CannotTakeDamageFtueHack, FixedPointNumber.One);
            }
        }

        void ClearCannotTakeDamageStatus()
        {
            if (CannotTakeDamage)
            {
                mSimulation.UxEventUnitPropertyChanged(null, InstanceID, UnitSetPropertyType.CannotTakeDamage, FixedPointNumber.Zero);
            }

            if (CannotTakeDamageFtueHack)
            {
                mSimulation.UxEventUnitPropertyChanged(null, InstanceID, UnitSetPropertyType.CannotTakeDamageFtueHack, FixedPointNumber.Zero);
            }

            mCannotTakeDamageLifetime = EffectLifeTimeHandle.Null;
            CannotTakeDamage = false;
            CannotTakeDamageFtueHack = false;
        }

        public void SetCannotBeHealedStatus(RTSBaseEffect effectInstigator, EffectLifeTimeHandle lifetimeHandle)
        {
            if (CannotBeHealed && mCannotBeHealedLifetime.IsNull)
            {
                // ignore permanent statuses
                return;
            }

            if (lifetimeHandle.IsNull)
            {
                ClearCannotBeHealedStatus();
                return;
            }

            // trying to override an existing expiration?
            if (mCannotBeHealedLifetime.IsNotNull)
            {
                mCannotBeHealedLifetime = lifetimeHandle;
                return;
            }

            mCannotBeHealedLifetime = lifetimeHandle;
            CannotBeHealed = true;
            mSimulation.UxEventUnitPropertyChanged(effectInstigator, InstanceID, UnitSetPropertyType.CannotBeHealed, FixedPointNumber.One);
        }

        void ClearCannotBeHealedStatus()
        {
            if (CannotBeHealed)
            {
                mSimulation.UxEventUnitPropertyChanged(null, InstanceID, UnitSetPropertyType.CannotBeHealed, FixedPointNumber.Zero);
            }

            mCannotBeHealedLifetime = EffectLifeTimeHandle.Null;
            CannotBeHealed = false;
        }

        public void SetIsProtectedFromSpells(RTSBaseEffect effectInstigator, bool isProtected)
        {
            if (IsProtectedFromSpells == isProtected)
                return;

            IsProtectedFromSpells = isProtected;
            mSimulation.UxEventUnitPropertyChanged(effectInstigator, InstanceID, UnitSetPropertyType.IsProtectedFromSpellsByAbilityCaster, IsProtectedFromSpells ? FixedPointNumber.One : FixedPointNumber.Zero);
        }

        #endregion

        private void UpdateDamageOverTime()
        {
            if(mDOTs == null || mDOTs.Count == 0)
                return;

            var dotUpdateTime = mLastDamageOverTimeUpdate + mUpdateDamageOverTimeRate;
            if(!dotUpdateTime.GameTimerHasFinished(mSimulation))
                return;

            mLastDamageOverTimeUpdate = mSimulation.CurrentGameTime;

            var foundFinishedDOT = false;
            var entryEnumerator = mDOTs.GetEnumerator();
            while (entryEnumerator.MoveNext())
            {
                var entry = entryEnumerator.Current.Value;
                if (!entry.ExpirationHandle.HasExpired(mSimulation))
                    continue;
                foundFinishedDOT = true;
                break;
            }

            if(foundFinishedDOT)
                RemoveFinishedDOTs();

            var damageDOT = StatModifiers.GetValue(this, UnitStatType.DamageOverTime);
            var poisonDOT = StatModifiers.GetValue(this, UnitStatType.PoisonOverTime);
            var fireDOT   = StatModifiers.GetValue(this, UnitStatType.FireOverTime);
            var dotDamage = new DamageValue(damageDOT + poisonDOT + fireDOT);

            mSimulation.AddPendingDOTAttack(mSimulation.CurrentGameTime, InstanceID, dotDamage);
        }

        void RemoveFinishedDOTs()
        {
            if(mRemoveFinishedDOTs == null)
                mRemoveFinishedDOTs = new List<DamageOverTimeData>(mDOTs.Count);
            else mRemoveFinishedDOTs.Clear();

            var entryEnumerator = mDOTs.GetEnumerator();
            while (entryEnumerator.MoveNext())
            {
                var entry = entryEnumerator.Current.Value;
                if (!entry.ExpirationHandle.HasExpired(mSimulation))
                    continue;

                mRemoveFinishedDOTs.Add(entry);
                mSimulation.UxEventDotFinished(this, entry.EffectInstigator, entry.ExpirationHandle);
            }

            var dotEnumerator = mRemoveFinishedDOTs.GetEnumerator();
            while (dotEnumerator.MoveNext())
            {
                var dot = dotEnumerator.Current;
                StatModifiers.RemoveModifier(dot.StatModTokenId);
                mDOTs.Remove(dot.EffectInstigator);
            }
        }

        public void ClearDamageOverTime(RTSBaseEffect effectInstigator, BitVector32 dmgTypesCleared)
        {
            if(mDOTs == null || mDOTs.Count == 0 || dmgTypesCleared.IsAllClear)
                return;

            var finishedAt = EffectLifeTimeHandle.FromGameTime(mSimulation.CurrentGameTime);

            int dmgTypesClearedCount = 0;
            var entryEnumerator = mDOTs.GetEnumerator();
            while (entryEnumerator.MoveNext())
            {
                var entry = entryEnumerator.Current.Value;
                if(!dmgTypesCleared[(int)entry.DotType])
                    continue;

                entry.ExpirationHandle = finishedAt;
                ++dmgTypesClearedCount;
            }

            if (dmgTypesClearedCount > 0)
            {
                RemoveFinishedDOTs();
            }
        }


        /// <summary>
        /// Extends the Fire DOT count if it has been applied on this unit. Makes it last longer or adds to the current amount of damage being done per-second.
        /// </summary>
        /// <returns>Whether or not there as a Fire DOT to extend</returns>
        public bool ExtendFireDOT(FixedPointNumber damageAmount)
        {
            if(mDOTs == null)
                return false;

            RTSBaseEffect effect = null;
            foreach(var kvp in mDOTs)
            {
                if(kvp.Value.DotType == DamageOverTimeType.Fire)
                {
                    effect = kvp.Key;
                    break;
                }
            }

            if(effect == null)
                return false;

            var dotData = mDOTs[effect];

            // length
            dotData.ExpirationHandle.ExpirationGameTime = mSimulation.GameTimerCreate(FireDOTDuration);

            // damage extension
            var unitModifier = new UnitStatModifier();
            if (StatModifiers.GetModifier(dotData.StatModTokenId, ref unitModifier))
            {
                unitModifier.Value += damageAmount;
                unitModifier.Value = FixedPointNumber.Min(unitModifier.Value, ProtoUnit.MaxFireDOT);

                StatModifiers.ChangeModifier(dotData.StatModTokenId, unitModifier);
            }

            mDOTs[effect] = dotData;

            return true;
        }

        // Only used from unitffect. Damage per Second                                                                
        public bool BeginDamageOverTime(RTSBaseEffect effectInstigator, EffectLifeTimeHandle expirationHandle,  FixedPointNumber dmgPerSecond)
        {
            DamageOverTimeData dotData;
            var previouslyContains = mDOTs != null && mDOTs.TryGetValue(effectInstigator, out dotData);

            if (previouslyContains)
            {
                return false;
            }

            var dotType = DamageOverTimeType.Damage;
            if (effectInstigator.Proto.Type == ProtoAbilityEffect.EffectType.DamageOverTime)
                dotType = ((DamageOverTimeUnitEffect)effectInstigator).DotType;
            else if (effectInstigator.Proto.Type == ProtoAbilityEffect.EffectType.FireDamage)
                dotType = DamageOverTimeType.Fire;

            var dotStatType = dotType.ToUnitStatType();

            var tokenId = StatModifiers.AddModifier(new UnitStatModifier(dotStatType, dmgPerSecond, EffectRelativityType.Absolute));
            mSimulation.RemoveUnitFromNoUpdateList(this);
            var sourceAbility = effectInstigator.ParentAbility.Proto;

            if (tokenId == -1)
            {
                BFDebug.Assert("Damage: OverTime failed on {0} at {1}dmg/sec, src={2}", new object[] {this, dmgPerSecond, sourceAbility});
                return false;
            }


            if(mDOTs == null)
                mDOTs = new Dictionary<RTSBaseEffect, DamageOverTimeData>();

            var dmgOverTimeData = new DamageOverTimeData() {
                EffectInstigator=effectInstigator,
                ExpirationHandle=expirationHandle,
                DotType=dotType,
                StatModTokenId=tokenId
            };
            mDOTs.Add(effectInstigator, dmgOverTimeData);

            mSimulation.UxEventDotStarted(this, effectInstigator, expirationHandle);

            return true;
        }

        private void UpdateChargingMovement()
        {
            if(CachedValues == null) return;

            if(!IsChargingTarget)
                return;
        }

    }
}
