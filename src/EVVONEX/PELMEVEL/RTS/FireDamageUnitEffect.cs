/*
 * Sets targets on fire with a damage-over-time, or lengthens the burn on targets already burning.
 * A single random roll per cast decides whether unburnt targets catch fire. That roll is against
 * StartFireChance scaled by the source's ApplyElementChance. Burning targets are extended whatever
 * the roll gives. CacheCalculatedValues supplies Duration, DamagePerSec and Radius. Targets come
 * from the area query when Radius is positive, plus the effect's direct target.
 */
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Time;
using System;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Damages a target or all targets in an area by dealing Fire Damage Over Time.
    /// </summary>
    public sealed class FireDamageUnitEffect : RTSBaseEffectWithQuery
    {
        public FixedPointNumber Amount;
        public FixedPointNumber DamagePerSec;
        public TimeSpan Duration;
        public FixedPointNumber StartFireChance;
        public FixedPointNumber ExtendDamageAmount;

        public FireDamageUnitEffect(RTSAbility parentAbility,
                                    ProtoAbilityFireDamageEffect protoEffect)
            : base(parentAbility, protoEffect)
        {
            StartFireChance = protoEffect.StartFireChance;
            // This amount is passed to ExtendFireDOT for any target that is already on fire.
            ExtendDamageAmount = protoEffect.ExtendFireAmount;
            ObjectQuery.ExcludeCannotTakeDamage = true;
        }

        public override void CacheCalculatedValues()
        {
            base.CacheCalculatedValues();

            Duration = GetMainEffectDuration();
            Duration = CalculateFinalValue(ProtoAbilityEffectParameter.Duration, Duration);

            Amount = CalculateFinalDamageValue().BaseValue;

            // Spreads the total over the duration, e.g. 20 over 4 seconds gives 5 per second. A
            // zero Duration applies the full amount per second.
            DamagePerSec = Duration > TimeSpan.Zero ? Amount / TimeUtils.ToFixedPointNumber(Duration) : Amount;

            Radius = Proto.Radius;
            Radius = CalculateFinalValue(ProtoAbilityEffectParameter.Radius, Radius);
        }

        protected override bool Execute(RTSBattleSim sim, RTSEffectArgs args)
        {
            InstanceTable battleList = sim.InstanceTable;

            var targetUnitIDs = GetTargetUnitIdsContainer();

            // skill chance modified by the source's elemental chance
            RTSBattleObject source = args.GetSource(sim);
            // For example, a chance of 0.5 with ApplyElementChance 0.8 gives 0.4. A roll of 0.3
            // ignites and a roll of 0.6 does not. With no source, the base chance is used.
            FixedPointNumber startChance = StartFireChance;
            if (source != null)
            {
                startChance *= source.ApplyElementChance;
            }

            // The roll happens before targets are gathered, so sim.Rand advances even when Execute
            // later returns false.
            bool startFire = (startChance > sim.Rand.NextFPN);

            if (Radius > FixedPointNumber.Zero)
            {
                // The radius is scaled by ScaleAOERange. For example, 3 with a scale of 2 searches
                // 6.
                var radius = Radius * sim.ScaleAOERange;
                FVector2 atPosition = GetCenterOfEffect(sim, args);

                PrepareQueryForInvoke(sim, args);

                if (!QueryGetObjectsInCells(sim, atPosition, radius))
                {
                    return false;
                }
            }

            AddTargetToTargetUnitIdsContainer(sim, args);

            if (targetUnitIDs.Count == 0)
            {
                return false;
            }

            FixedPointNumber baseDamage = DamagePerSec;
            // One lifetime is created per cast and shared by every unit ignited in it. A zero
            // Duration passes cInvalidGameTime.
            TimeSpan lifetime =
                Duration > TimeSpan.Zero ? sim.GameTimerCreate(Duration) : RTSSimulation.cInvalidGameTime;

            foreach (int targetID in targetUnitIDs)
            {
                RTSBattleObject target = battleList.GetUnitByInstanceID(targetID);

                // Immune units are neither extended nor ignited.
                if(IsTargetImmune(target))
                    continue;

                // Extension does not depend on startFire, so a failed roll still lengthens
                // existing burns.
                if (target.IsOnFire)
                {
                    // extend the damage over time of a unit that is already burning
                    target.ExtendFireDOT(ExtendDamageAmount);
                }
                else if (startFire)
                {
                    FixedPointNumber modifier = GetDamageModifier(sim, target);
                    FixedPointNumber damage = baseDamage * modifier;

                    // Damage of zero or less starts no burn and leaves FireDOTDuration untouched.
                    if(damage <= FixedPointNumber.Zero)
                        continue;

                    EffectLifeTimeHandle handle = BuildLifeTimeHandle(sim, args, lifetime);
                    target.BeginDamageOverTime(this, handle, damage);
                    // The burn length is stored on the unit after the DOT starts.
                    target.FireDOTDuration = Duration;
                }
            }

            return true;
        }

        bool IsTargetImmune(RTSBattleObject target)
        {
            CachedUnitValues cachedValues = target.CachedValues.UnitValues;

            // Only the Fire slot of the immunity table is checked, whatever other immunities the
            // unit has.
            if (cachedValues.DamageOverTimeTypeImmunities[(int)ProtoData.DamageOverTimeType.Fire])
                return true;

            return false;
        }
    }
}
