using System;
using System.Collections.Generic;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// The combat part of a battle unit: its abilities and their timing, damage and healing taken,
    /// death, the garrison it releases and a tower's socketed spell.
    /// </summary>
    public sealed partial class RTSBattleObject
    {
        private RTSUnitSpawner mUnitSpawner;

        #region Stats and abilities

        /// <summary>
        /// The stat modifiers start from the card's cached values.
        /// </summary>
        private void InitializeStatModifiers()
        {
            if (StatModifiers == null && CachedValues != null)
            {
                StatModifiers = new UnitStatModifiers(CachedValues);
            }

            SetupInitialStats();
        }

        /// <summary>
        /// Full health and the starting armor.
        /// </summary>
        private void SetupInitialStats()
        {
            mHitpoints = MaxHP;
            Armor = CachedValues != null && CachedValues.UnitValues != null ? CachedValues.UnitValues.StartingArmor : ProtoUnit.Armor;
        }

        /// <summary>
        /// One runtime ability per ability of the unit (and per ability its card's skills add),
        /// sorted into passive (on update), attack, on-deal-damage and on-ability-executed sets;
        /// each is ready after its warmup.
        /// </summary>
        private void InitializeAbilities()
        {
            Abilities.Clear();
            mPassiveAbilities = new BitVector32();
            mNonPassiveAbilities = new BitVector32();
            mOnDealDamageAbilities = new BitVector32();
            mOnDealCriticalDamageAbilities = new BitVector32();
            mAbilityExecutedAbilities = new BitVector32();
            if (ProtoUnit == null)
            {
                return;
            }

            for (int i = 0; i < ProtoUnit.AbilityIds.Count; i++)
            {
                AddAbility(ProtoUnit.AbilityIds[i].Proto as ProtoAbility);
            }

            if (CachedValues != null)
            {
                for (int i = 0; i < CachedValues.AddedAbilities.Count; i++)
                {
                    AddAbility(CachedValues.AddedAbilities[i].Proto as ProtoAbility);
                }
            }
        }

        private RTSAbility AddAbility(ProtoAbility proto)
        {
            if (proto == null || Abilities.Count >= MaxSupportedAbilities)
            {
                return null;
            }

            int index = Abilities.Count;
            RTSAbility ability = new RTSAbility(this, proto);
            RTSAbilityHandle handle = RTSAbilityHandle.Null;
            handle.Target = RTSAbilityHandleTarget.Unit;
            handle.Team = Team;
            handle.Index = InstanceID;
            handle.SpellPassiveIndex = index;
            ability.Handle = handle;
            if (CachedValues != null)
            {
                ability.SetCachedValues(CachedValues, CachedValues.GetAbilityValues(proto));
            }

            // A new ability's ready time is invalid, which counts as a cooldown that never ends:
            // it is first ready once its warmup is over (at once without one).
            TimeSpan warmup = ability.WarmupTimeSpan;
            ability.SetReadyTimer(warmup > TimeSpan.Zero ? mSimulation.GameTimerCreate(warmup) : mSimulation.CurrentGameTime);
            Abilities.Add(ability);
            mPassiveAbilities[index] = ability.RespondsToTrigger(cPassiveAbilityTriggerType);
            mNonPassiveAbilities[index] = ability.RespondsToTrigger(cNonPassiveAbilityTriggerType);
            mOnDealDamageAbilities[index] = ability.RespondsToTrigger(ProtoAbility.AbilityTrigger.OnDealDamage);
            mOnDealCriticalDamageAbilities[index] = ability.RespondsToTrigger(ProtoAbility.AbilityTrigger.OnDealCriticalDamage);
            mAbilityExecutedAbilities[index] = ability.RespondsToTrigger(ProtoAbility.AbilityTrigger.OnAbilityExecutedAbility);
            return ability;
        }

        /// <summary>
        /// An ability an effect gives the unit for the rest of the battle.
        /// </summary>
        public void AddAdditionalAbility(RuntimeAbilityReference ability)
        {
            RTSAbility added = AddAbility(ability.Ability);
            if (added != null && !NeedsUpdates)
            {
                NeedsUpdates = true;
                mSimulation.RemoveUnitFromNoUpdateList(this);
            }
        }

        private void DisposeAbilities()
        {
            CancelScheduledAbilityCasts(true);
            if (Abilities == null)
            {
                return;
            }

            for (int i = 0; i < Abilities.Count; i++)
            {
                Abilities[i].Dispose();
            }

            Abilities.Clear();
        }

        /// <summary>
        /// Casts the abilities that trigger on spawn (now or after their warmup).
        /// </summary>
        private void ScheduleAbilitiesForOnSpawn()
        {
            for (int i = 0; i < Abilities.Count; i++)
            {
                RTSAbility ability = Abilities[i];
                if (!ability.RespondsToTrigger(ProtoAbility.AbilityTrigger.OnSpawn))
                {
                    continue;
                }

                RTSEffectArgs args = RTSEffectArgs.Empty;
                args.SetSourceAbility(ability);
                args.SourceId = InstanceID;
                args.TargetId = InstanceID;
                args.TargetPosition = CenterPoint.ToVec2i16();
                args.Trigger = ProtoAbility.AbilityTrigger.OnSpawn;
                AddScheduledAbilityCast(mSimulation.ScheduleAbilityCast(TimeSpan.Zero, ability, args), ability.Proto);
            }
        }

        /// <summary>
        /// Casts this unit's on-ability-executed abilities at the target of the ability that ran.
        /// </summary>
        public void ScheduleAbilityExecutedAbility(RTSEffectArgs args, ProtoAbility executed)
        {
            for (int i = 0; i < Abilities.Count; i++)
            {
                if (!mAbilityExecutedAbilities[i])
                {
                    continue;
                }

                RTSAbility ability = Abilities[i];
                if (executed != null && ability.Proto == executed)
                {
                    continue;
                }

                RTSEffectArgs castArgs = args.Clone();
                castArgs.SetSourceAbility(ability);
                castArgs.SourceId = InstanceID;
                castArgs.Trigger = ProtoAbility.AbilityTrigger.OnAbilityExecutedAbility;
                AddScheduledAbilityCast(mSimulation.ScheduleAbilityCast(TimeSpan.Zero, ability, castArgs), ability.Proto);
            }
        }

        /// <summary>
        /// Every ability is ready again now.
        /// </summary>
        private void ResetAbilityTimers()
        {
            for (int i = 0; i < Abilities.Count; i++)
            {
                Abilities[i].SetReadyTimer(mSimulation.CurrentGameTime);
            }

            mAbilityCompletionTime = mSimulation.CurrentGameTime;
        }

        /// <summary>
        /// Stops the ability being used (its scheduled casts too; user-activated ones only with
        /// cancelActivated).
        /// </summary>
        private void ResetActiveAbilityStates(bool cancelActivated)
        {
            CancelScheduledAbilityCasts(cancelActivated);
            if (AttackingWithAbility)
            {
                OnAbilityFinished();
            }

            mAbilityCompletionTime = mSimulation.CurrentGameTime;
        }

        /// <summary>
        /// A different ability means a different range: targets picked for the old one are
        /// dropped from the stack, and a target out of the new range is walked to again.
        /// </summary>
        private void TargetingHandleAbilityChange(int oldAbilityIndex, int newAbilityIndex)
        {
            if (newAbilityIndex == -1 || oldAbilityIndex == newAbilityIndex)
            {
                return;
            }

            RemoveNonMatchingAbilitiesFromTargetStack(newAbilityIndex);
            if (TargetsFinder != null)
            {
                TargetsFinder.UpdateAbilityReference();
            }
        }

        /// <summary>
        /// Counts hits on the same target for the target-retention bonus: after enough hits in a
        /// row the unit works faster (a speed modifier), until the target changes.
        /// </summary>
        private void UpdateTargetRetention(int hits)
        {
            if (Target == null || CachedValues == null || CachedValues.UnitValues == null || !CachedValues.UnitValues.HasTargetRetentionBonus)
            {
                return;
            }

            if (mTargetRetentionBonusTarget != Target)
            {
                if (mTargetRetentionBonusStatTokenId != -1)
                {
                    StatModifiers.RemoveModifier(mTargetRetentionBonusStatTokenId);
                    mTargetRetentionBonusStatTokenId = -1;
                }

                mTargetRetentionBonusTarget = Target;
                mLastAttackedTarget.Clear();
                mLastAttackedTarget.UnitId = Target.InstanceID;
            }

            mLastAttackedTarget.TotalHitCount += hits;
            UnitTargetRetentionBonusData bonus = CachedValues.UnitValues.TargetRetentionBonus;
            if (mTargetRetentionBonusStatTokenId == -1 && mLastAttackedTarget.TotalHitCount >= bonus.ActivationHitCount)
            {
                mTargetRetentionBonusStatTokenId = StatModifiers.AddModifier(new UnitStatModifier(UnitStatType.SpeedMod, bonus.WorkSpeedModifier, EffectRelativityType.Absolute));
            }
        }

        /// <summary>
        /// Each step: passive abilities fire when ready; an attacking unit starts its ability at
        /// the target when it is ready and in range, and finishes it when its time is up. A
        /// stunned unit does none of it until the stun ends.
        /// </summary>
        private void UpdateAbilities()
        {
            if (IsStunned)
            {
                return;
            }

            UpdateScheduledAbilityCasts();
            for (int i = 0; i < Abilities.Count; i++)
            {
                if (!mPassiveAbilities[i])
                {
                    continue;
                }

                RTSAbility passive = Abilities[i];
                if (!passive.IsAbilityReady(this, mSimulation))
                {
                    continue;
                }

                RTSEffectArgs args = RTSEffectArgs.Empty;
                args.SetSourceAbility(passive);
                args.SourceId = InstanceID;
                args.SetTarget(this);
                args.Trigger = cPassiveAbilityTriggerType;
                passive.AdjustReadyTimeWithCooldown(mSimulation);
                passive.CastEffectsByTrigger(mSimulation, args);
            }

            if (AttackingWithAbility)
            {
                if (!IsUsingAbility)
                {
                    OnAbilityFinished();
                }

                return;
            }

            if (AIState != AIStateType.Attacking || Target == null)
            {
                return;
            }

            if (Target.IsDead)
            {
                HandleTargetDeath();
                return;
            }

            int abilityIndex = CurrentAbilityUsageOrFirstNonPassiveAbilityIndex;
            if (abilityIndex == -1)
            {
                return;
            }

            RTSAbility ability = Abilities[abilityIndex];
            FixedPointNumber distance;
            if (!ability.IsAbilityReady(this, mSimulation) || !IsTargetWithinRange(Target, out distance, abilityIndex))
            {
                return;
            }

            SetCurrentAbility(abilityIndex);
            AbilityStartResult result = OnAbilityStarted(abilityIndex);
            if (result.UseAbility)
            {
                mLastAttackTime = mSimulation.CurrentGameTime;
                mSimulation.UxEventAttack(this, Target, result.AttackLaunchTime, result.AttackImpactTime, abilityIndex);
            }
        }

        #endregion

        #region Damage, healing and death

        /// <summary>
        /// The damage this unit takes from a raw amount, scaled by its defense modifier: a
        /// multiplier whose base value is One (UnitStats), so an unmodified unit takes it all.
        /// </summary>
        public FixedPointNumber CurrentDamageReceived(FixedPointNumber damage)
        {
            FixedPointNumber defense = StatModifiers != null ? StatModifiers.GetCurrentValue(UnitStatType.DefenseMod) : FixedPointNumber.One;
            FixedPointNumber factor = FixedPointNumber.Max(FixedPointNumber.Zero, defense);
            return damage * factor;
        }

        /// <summary>
        /// Takes a hit: armor absorbs first, then health; the unit dies at zero health. A unit
        /// immune to a damage type the hitting effect's card deals takes nothing. Returns whether
        /// the hit killed it.
        /// </summary>
        public bool ApplyAttackManual(DamageValue damage, int attackerId, RTSBaseEffect effect)
        {
            if (IsDead || CannotTakeDamage || (effect != null && effect.IsTargetImmuneToEffects(this)))
            {
                return false;
            }

            FixedPointNumber amount = CurrentDamageReceived(damage.FinalValue);
            if (amount <= FixedPointNumber.Zero)
            {
                return false;
            }

            if (Armor > FixedPointNumber.Zero)
            {
                FixedPointNumber absorbed = FixedPointNumber.Min(Armor, amount);
                Armor -= absorbed;
                amount -= absorbed;
            }

            mHitpoints -= amount;
            LastAttackedTime = mSimulation.CurrentGameTime;
            LastAttackerSimId = attackerId;
            bool died = mHitpoints <= FixedPointNumber.Zero;
            mSimulation.UxEventDamageDone(attackerId, effect, InstanceID, damage, died);
            if (died)
            {
                Kill(attackerId, false, effect, false);
            }

            return died;
        }

        /// <summary>
        /// Heals health (up to the maximum) or, with armor, adds armor.
        /// </summary>
        public void ApplyHeal(DamageValue amount, int healerId, RTSBaseEffect effect, bool armor = false)
        {
            if (IsDead || CannotBeHealed)
            {
                return;
            }

            FixedPointNumber value = amount.FinalValue;
            if (value <= FixedPointNumber.Zero)
            {
                return;
            }

            if (armor)
            {
                Armor += value;
                mSimulation.UxEventArmorRegen(healerId, effect, InstanceID, amount);
                return;
            }

            mHitpoints = FixedPointNumber.Min(MaxHP, mHitpoints + value);
            mSimulation.UxEventHealthRegen(healerId, effect, InstanceID, amount);
        }

        /// <summary>
        /// The unit dies: its targeters let go, its orders and abilities stop, and the battle takes
        /// it out of play (a building counts towards the destruction).
        /// </summary>
        public void Kill(int attackerId, bool killedByStone, RTSBaseEffect effect, bool silent)
        {
            if (IsDead)
            {
                return;
            }

            if (IsDeadBySelfDestruction)
            {
                CastOnSelfDestructAbilities();
            }

            mHitpoints = FixedPointNumber.Zero;
            IsDead = true;
            if (CachedValues != null)
            {
                CachedValues.HandleOnDeath(this);
            }

            SignalTargetersOfDeath();
            CancelScheduledAbilityCasts(true);
            if (AttackingWithAbility)
            {
                OnAbilityFinished();
            }

            ClearAIOrders(true);
            ClearTargetWithoutPrevTracking();
            RemoveFromIdleUnitState();
            mSimulation.OnUnitDied(this, attackerId, effect != null ? effect.ParentAbility : null);
        }

        /// <summary>
        /// A self-destructing unit's blast: its on-self-destruct abilities are cast from it, while it
        /// still stands, around its centre.
        /// </summary>
        private void CastOnSelfDestructAbilities()
        {
            for (int i = 0; i < Abilities.Count; i++)
            {
                RTSAbility ability = Abilities[i];
                if (!ability.RespondsToTrigger(ProtoAbility.AbilityTrigger.OnSelfDestruct))
                {
                    continue;
                }

                RTSEffectArgs args = RTSEffectArgs.Empty;
                args.SetSourceAbility(ability);
                args.SourceId = InstanceID;
                args.TargetPosition = CenterPoint.ToVec2i16();
                args.Trigger = ProtoAbility.AbilityTrigger.OnSelfDestruct;
                ability.ForceCastEffects(mSimulation, args);
            }
        }

        /// <summary>
        /// Dies at once (self destruction, debug): its own death, by nobody else.
        /// </summary>
        public void InstaKill(bool silent = false)
        {
            Kill(InstanceID, false, null, silent);
        }

        #endregion

        #region Spawner and tower spell

        /// <summary>
        /// The garrison this building releases, or null.
        /// </summary>
        public RTSUnitSpawner UnitSpawner
        {
            get { return mUnitSpawner; }
        }

        public bool HasUnitSpawner
        {
            get { return mUnitSpawner != null; }
        }

        /// <summary>
        /// The building releases units of the socketed card.
        /// </summary>
        private void InitializeSpawnerParameters(RuntimeCardReference unitCard)
        {
            mUnitSpawner = new RTSUnitSpawner(this, unitCard);
        }

        /// <summary>
        /// Starts the garrison's timing once every defender stands.
        /// </summary>
        private void OnPostInitializeSetupUnitSpawner()
        {
            if (mUnitSpawner != null)
            {
                mUnitSpawner.Start();
                if (!NeedsUpdates)
                {
                    NeedsUpdates = true;
                    mSimulation.RemoveUnitFromNoUpdateList(this);
                }
            }
        }

        /// <summary>
        /// The spell a tower casts from its socket.
        /// </summary>
        public RuntimeSpellReference TowerDynamicSpell
        {
            get { return mTowerDynamicSpell; }
        }

        /// <summary>
        /// Gives the tower its socketed spell as an extra ability.
        /// </summary>
        private void TowerSetDynamicSpell(RuntimeSpellReference spell)
        {
            mTowerDynamicSpell = spell;
            if (spell.IsNotNull && spell.Spell.Ability != null)
            {
                AddAdditionalAbility(new RuntimeAbilityReference(spell.Spell.Ability, spell.Stars));
            }
        }

        #endregion
    }
}
