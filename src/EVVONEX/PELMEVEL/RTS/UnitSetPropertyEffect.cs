/*
 * Applies one status, chosen by the proto's Property, to every living unit gathered for the
 * effect: the units found in the effect's radius, scaled by the sim's area-of-effect factor, plus
 * the args' own target. Each status gets a lifetime handle. Its expiration is a game timer
 * Duration ahead, or the invalid game time when Duration is not positive. CacheCalculatedValues
 * must run before Execute so that Radius and Duration hold their final values.
 */
using System;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Turns a property on for the targets (cannot take damage, cannot be healed, protected from
    /// spells) for Duration, or for good when it has none.
    /// </summary>
    public sealed class UnitSetPropertyEffect : RTSBaseEffectWithQuery
    {
        private readonly ProtoAbilityUnitSetPropertyEffect mProtoProperty;
        public TimeSpan Duration;

        public UnitSetPropertyEffect(RTSAbility parentAbility, ProtoAbilityUnitSetPropertyEffect protoEffect)
            : base(parentAbility, protoEffect)
        {
            mProtoProperty = protoEffect;
        }

        public override void CacheCalculatedValues()
        {
            base.CacheCalculatedValues();
            Radius = CalculateFinalValue(ProtoAbilityEffectParameter.Radius, Proto.Radius);
            Duration = CalculateFinalValue(ProtoAbilityEffectParameter.Duration, GetMainEffectDuration());
        }

        protected override bool Execute(RTSBattleSim sim, RTSEffectArgs args)
        {
            var targetIds = GetTargetUnitIdsContainer();
            // With a zero radius no area query runs, and only the target added below is affected.
            if (Radius.IsGreaterThanZero)
            {
                PrepareQueryForInvoke(sim, args);
                if (!QueryGetObjectsInCells(sim, args, Radius * sim.ScaleAOERange))
                {
                    // A failed area query ends the effect before any target is touched.
                    return false;
                }
            }

            AddTargetToTargetUnitIdsContainer(sim, args);
            // All targets of one execution share this expiration, so a Duration of 5 seconds gives
            // every handle the same end tick.
            TimeSpan expiration = Duration > TimeSpan.Zero ? sim.GameTimerCreate(Duration) : RTSSimulation.cInvalidGameTime;
            bool set = false;
            foreach (int id in targetIds)
            {
                RTSBattleObject target = sim.InstanceTable.GetUnitIfAlive(id);
                if (target == null)
                {
                    continue;
                }

                EffectLifeTimeHandle handle = BuildLifeTimeHandle(sim, args, expiration);
                switch (mProtoProperty.Property)
                {
                    case UnitSetPropertyType.CannotTakeDamage:
                        target.SetCannotTakeDamageStatus(this, handle);
                        break;
                    case UnitSetPropertyType.CannotTakeDamageFtueHack:
                        target.SetCannotTakeDamageStatus(this, handle, true);
                        break;
                    case UnitSetPropertyType.CannotBeHealed:
                        target.SetCannotBeHealedStatus(this, handle);
                        break;
                    case UnitSetPropertyType.IsProtectedFromSpellsByAbilityCaster:
                        target.SetIsProtectedFromSpells(this, true);
                        break;
                    // An unknown property skips the target without counting the effect as applied.
                    default:
                        continue;
                }

                set = true;
            }

            CleanupQueryAfterInvoke();
            // False when no living target received a status.
            return set;
        }
    }
}
