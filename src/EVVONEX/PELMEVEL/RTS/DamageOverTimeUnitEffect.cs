/*
 * Starts a damage-over-time on one target or on every unit the area query finds, and can repeat
 * the area pass for a while after the cast. CacheCalculatedValues must run first: it fills
 * Duration, Amount, DamagePerSec and Radius, which ApplyDOTArea reads. Execute packs the sim, the
 * args and PersistantAOEDuration into one DOTAreaArgs and calls ApplyDOTAreaStatic. That method
 * applies once and, while time remains, schedules itself again every tenth of a second with the
 * same object. Its UnitsAffected set therefore spans every pass of one cast, so each unit is
 * considered at most once per cast.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using EVVONEX.Core.Time;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Damages a target or all targets in an area.
    /// </summary>
    public sealed class DamageOverTimeUnitEffect : RTSBaseEffectWithQuery
    {
        /// <summary>
        /// A class rather than a struct, so each delayed callback gets the same instance and sees
        /// the lowered TimeRemaining and the growing UnitsAffected set.
        /// </summary>
        private sealed class DOTAreaArgs
        {
            public DamageOverTimeUnitEffect AbilityEffect;
            public RTSBattleSim BattleSim;
            public RTSEffectArgs EffectArgs;
            public FixedPointNumber TimeRemaining;
            /// <summary>
            /// Holds the instance IDs already considered during this cast, including units skipped
            /// as immune or already poisoned.
            /// </summary>
            public HashSet<int> UnitsAffected = new HashSet<int>();
        }

        public ProtoData.DamageOverTimeType DotType;
        public FixedPointNumber Amount;
        public bool AmountIsPercent;
        public FixedPointNumber DamagePerSec;
        public TimeSpan Duration;
        public Team TeamOverride;
        /// <summary>
        /// Seconds of repeated area passes after the first one; zero or less gives a single pass.
        /// </summary>
        public FixedPointNumber PersistantAOEDuration;

        public DamageOverTimeUnitEffect(RTSAbility     parentAbility,
                                        ProtoAbilityDamageOverTimeEffect protoEffect)
            : base(parentAbility, protoEffect)
        {
            DotType = protoEffect.DotType;
            AmountIsPercent = protoEffect.AmountIsPercent;
            TeamOverride = protoEffect.TeamToRelateOverride;
            PersistantAOEDuration = protoEffect.PersistantAOEDuration;

            ObjectQuery.ExcludeCannotTakeDamage = true;
        }

        public override void CacheCalculatedValues()
        {
            base.CacheCalculatedValues();

            Duration = GetMainEffectDuration();
            Duration = CalculateFinalValue(ProtoAbilityEffectParameter.Duration, Duration);

            // In percent mode Amount skips CalculateFinalDamageValue and is later multiplied by
            // the target's MaxHP. For example, 0.3 over 3 seconds gives 0.1 per second, which
            // becomes 50 per second on a 500 MaxHP target with modifier 1.
            if (AmountIsPercent)
            {
                Amount = GetMainEffectAmount();
            }
            else
            {
                Amount = CalculateFinalDamageValue().BaseValue;
            }

            // Spreads the total over the duration, e.g. 30 damage over 3 seconds gives 10 per
            // second. A zero Duration keeps the whole amount as the rate.
            DamagePerSec = Duration > TimeSpan.Zero ? Amount / TimeUtils.ToFixedPointNumber(Duration) : Amount;

            Radius = Proto.Radius;
            Radius = CalculateFinalValue(ProtoAbilityEffectParameter.Radius, Radius);
        }

        /// <summary>
        /// One tick period shared by every instance: it is the callback delay and the amount taken
        /// off TimeRemaining on each pass.
        /// </summary>
        private static FixedPointNumber DOTOverTimeUpdateFrequency = FixedPointNumber.OneTenth;

        private static void ApplyDOTAreaStatic(DOTAreaArgs args)
        {
            args.AbilityEffect.ApplyDOTArea(args.BattleSim, args.EffectArgs, args.UnitsAffected);

            // Schedule a call back to reapply the AOE if it is persistant.
            if (args.TimeRemaining > FixedPointNumber.Zero)
            {
                // For example, a remaining time of 0.5 gives passes at about 0.5, 0.4, 0.3, 0.2,
                // 0.1 and 0.0 remaining, which is six in all.
                args.TimeRemaining -= DOTOverTimeUpdateFrequency;

                // Rescheduling does not depend on whether ApplyDOTArea found any targets, so an
                // empty pass does not end the repetition.
                args.BattleSim.TimerManager.DelayedCallback(TimeUtils.ToTimeSpan(DOTOverTimeUpdateFrequency), ApplyDOTAreaStatic, args);
            }
        }

        private void ApplyDOTArea(RTSBattleSim         sim,
                                  RTSEffectArgs        args,
                                  HashSet<int> unitsAffected)
        {
            InstanceTable battleList = sim.InstanceTable;

            // The query and AddTargetToTargetUnitIdsContainer below add to this list, and the
            // count check reads the same list.
            List<int> targetUnitIDs = GetTargetUnitIdsContainer();

            if (Radius > FixedPointNumber.Zero)
            {
                // The search radius is scaled per sim. For example, Radius 4 with ScaleAOERange
                // 1.5 searches 6.
                FixedPointNumber   radius   = Radius * sim.ScaleAOERange;
                FVector2 atPosition = GetCenterOfEffect(sim, args);

                PrepareQueryForInvoke(sim, args);

                // This is set after PrepareQueryForInvoke, so it is the last team value written
                // before the query runs.
                if (TeamOverride != Team.None)
                    ObjectQuery.TeamToRelate = TeamOverride;

                if (!QueryGetObjectsInCells(sim, atPosition, radius))
                {
                    return;
                }
            }

            AddTargetToTargetUnitIdsContainer(sim, args);

            if (targetUnitIDs.Count == 0)
            {
                return;
            }

            FixedPointNumber   baseDamage = DamagePerSec;
            // A new lifetime is created on each pass, so units reached on a later pass still get
            // the full Duration. A zero Duration passes cInvalidGameTime.
            TimeSpan lifetime =
                Duration > TimeSpan.Zero ? sim.GameTimerCreate(Duration) : RTSSimulation.cInvalidGameTime;

            foreach (int targetID in targetUnitIDs)
            {
                if (unitsAffected.Contains(targetID))
                    continue;

                // The ID is recorded before the immunity and poison checks, so a skipped unit is
                // not checked again on later passes.
                unitsAffected.Add(targetID);

                RTSBattleObject target = battleList.GetUnitByInstanceID(targetID);

                if (IsTargetImmune(target))
                    continue;

                // only one concurrent poison DOT per enemy
                if (DotType == ProtoData.DamageOverTimeType.Poison && target.IsPoisoned)
                    continue;

                FixedPointNumber modifier = GetDamageModifier(sim, target);
                FixedPointNumber damage = baseDamage * modifier;

                // Percent mode turns the per-second fraction into hit points by using the target's
                // MaxHP after the modifier is applied.
                if (AmountIsPercent)
                {
                    damage *= target.MaxHP;
                }

                if (damage > FixedPointNumber.Zero)
                {
                    // Each target gets its own handle, built from the lifetime shared by this
                    // pass.
                    EffectLifeTimeHandle handle = BuildLifeTimeHandle(sim, args, lifetime);

                    target.BeginDamageOverTime(this, handle, damage);
                }
            }
        }

        protected override bool Execute(RTSBattleSim  sim,
                                        RTSEffectArgs args)
        {
            var effectparams = new DOTAreaArgs
            {
                AbilityEffect = this,
                BattleSim = sim,
                EffectArgs = args,
                TimeRemaining = PersistantAOEDuration
            };

            ApplyDOTAreaStatic(effectparams);

            // Returns true even when no unit was hit, because targets are gathered inside the
            // pass.
            return true;
        }

        bool IsTargetImmune(RTSBattleObject target)
        {
            CachedUnitValues cachedValues = target.CachedValues.UnitValues;

            // The immunity table is indexed by the integer value of DotType.
            if (cachedValues.DamageOverTimeTypeImmunities[(int)DotType])
                return true;

            return false;
        }
    }
}
