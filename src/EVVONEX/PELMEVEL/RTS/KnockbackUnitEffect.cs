/*
 * Knocks back, throws or flings targets found around the effect's target centre, or the direct
 * target. Targets whose behavior marks them immune, or that have no behavior, are stunned or
 * flinched instead. Execute filters each target and hands the rest to ApplyKnockback. Targets are
 * dropped when AI is not ready, when a knockback immunity timer is still running, when the
 * ImmuneToKnockback flag is set, when the per-target roll fails, or when the target is a building.
 * ApplyKnockback finds a landing cell and derives an air time from distance and a randomized air
 * speed. It starts the knockback and sets the target's knockback immunity timer to that air time,
 * which is what the second filter checks. Damage and Radius come from CacheCalculatedValues; the
 * other fields are copied from the proto.
 */
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Math;
using EVVONEX.Core.Time;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class KnockbackUnitEffect : RTSBaseEffectWithQuery
    {
        /// <summary>
        /// Zero disables the effect entirely, and exactly one skips the roll.
        /// </summary>
        public FixedPointNumber PerTargetChance;
        public FixedPointNumber Force;
        public FixedPointNumber Damage;
        public bool ThrowUnit;
        public bool ThrowForward;
        public bool Cyclone;
        public FixedPointNumber AirSpeed;
        /// <summary>
        /// AirSpeedVariance is the half-width of the random range around AirSpeed.
        /// </summary>
        public FixedPointNumber AirSpeedVariance;

        public KnockbackUnitEffect(RTSAbility                 parentAbility,
                                   ProtoAbilityKnockbackEffect protoEffect)
            : base(parentAbility, protoEffect)
        {
            PerTargetChance = protoEffect.PerTargetChance;
            Force = protoEffect.Force;
            ThrowUnit = protoEffect.ThrowUnit;
            ThrowForward = protoEffect.ThrowForward;
            Cyclone = protoEffect.Cyclone;
            AirSpeed = protoEffect.AirSpeed;
            AirSpeedVariance = protoEffect.AirSpeedVariance;

            ObjectQuery.IgnoreElementals = true;
            ObjectQuery.IgnoreThrowVictims = true;
        }

        public override void CacheCalculatedValues()
        {
            base.CacheCalculatedValues();

            Damage = GetMainEffectAmount();
            Damage = CalculateFinalValue(ProtoAbilityEffectParameter.Amount, Damage);

            Radius = Proto.Radius;
            Radius = CalculateFinalValue(ProtoAbilityEffectParameter.Radius, Radius);
        }

        protected override bool Execute(RTSBattleSim  sim,
                                        RTSEffectArgs args)
        {
            // This returns before any random draw, so a disabled effect leaves sim.Rand untouched.
            if (PerTargetChance.IsZero)
            {
                return false;
            }

            RTSBattleObject    source    = args.GetSource(sim);
            InstanceTable      battleList = sim.InstanceTable;

            var targetUnitIDs = GetTargetUnitIdsContainer();

            if (Radius.IsGreaterThanZero)
            {
                // The centre comes from the args' target centre of effect, and Radius is used
                // without ScaleAOERange.
                FVector2 atPosition = args.GetTargetCenterOfEffect(sim);

                PrepareQueryForInvoke(sim, args);

                if (!QueryGetObjectsInCells(sim, atPosition, Radius))
                {
                    return false;
                }
            }

            AddTargetToTargetUnitIdsContainer(sim, args);

            if (targetUnitIDs.Count == 0)
            {
                return false;
            }

            foreach (int targetId in targetUnitIDs)
            {
                RTSBattleObject target = battleList.GetUnitByInstanceID(targetId);

                if (!target.IsAIReady)
                {
                    continue;
                }

                // can't knockback again if the unit is already knocked back
                if (target.KnockbackImumeTime.GameTimerIsValid() &&
                    !target.KnockbackImumeTime.GameTimerHasFinished(sim))
                {
                    continue;
                }

                // Units flagged here are skipped without a stun; immunity set on the behavior is
                // handled in ApplyKnockback with a stun or flinch.
                if (target.ImmuneToKnockback)
                    continue;

                if (PerTargetChance != FixedPointNumber.One)
                {
                    // Throw the dice!
                    FixedPointNumber dice = sim.Rand.NextFPN;

                    // For example, with a chance of 0.3 a roll of 0.25 passes and 0.4 skips. A
                    // roll equal to the chance passes.
                    if (dice > PerTargetChance)
                    {
                        continue;
                    }
                }

                // Buildings are rejected after the roll, so they still use up a random draw.
                if (target.IsBuilding)
                {
                    continue;
                }

                ApplyKnockback(sim, target, source, args.TargetPosition.ToFVector2());
            }

            return true;
        }
        
        private void ApplyKnockback(RTSBattleSim    sim,
                                    RTSBattleObject target,
                                    RTSBattleObject source,
                                    FVector2        impactPos)
        {
            ProtoUnitBehavior behavior = target.UnitBehavior;

            // What to do when a unit with the ImmuneToKnockback behavior flag on is asked to Knockback
            if (behavior == null || behavior.ImmuneToKnockback)
            {
                // Both a missing behavior and a behavior marked immune end here. A nonzero
                // KnockbackStunOverride on an existing behavior flinches the unit; otherwise it is
                // stunned for KnockbackGetupTime.
                if (behavior != null && behavior.KnockbackStunOverride.IsNotZero)
                {
                    target.Flinch(this);
                }
                else
                {
                    // Stun the unit for the knockback getup time instead
                    target.BeginStun(this, TimeUtils.ToTimeSpan(RTSData.ProtoGlobals.Battle.KnockbackGetupTime), new RTSBattleObject.StunParameters(), -1);
                }

                // Unit is Immune
                return;
            }

            // A forward throw starts from the source when there is one.
            FVector2 startPos = (ThrowForward && source != null) ? source.CenterPoint : target.CenterPoint;

            // Calculate the destination for this object
            Vec2i16 destPos;
            // The flag is true only for a throw that is not forward. If no landing cell is found,
            // nothing happens and no immunity timer is set.
            if (!sim.GetKnockbackPosition(target, startPos, Force, (ThrowUnit && !ThrowForward), out destPos))
                return;

            // Distance is measured from the target's current Position, not from startPos.
            FixedPointNumber distance = (target.Position - destPos.ToFVector2()).Magnitude();

            // This spreads the speed evenly around AirSpeed. For example, AirSpeed 10 with
            // variance 2 and a roll of 0.25 gives 10 + 1 - 2 = 9.
            FixedPointNumber airSpeed = AirSpeed + (sim.Rand.NextFPN * AirSpeedVariance * FixedPointNumber.Two - AirSpeedVariance);
            System.TimeSpan timeInAir;

            if (airSpeed.IsNotZero)
            {
                // Air time is travel time plus the getup time. For example, a distance of 18 at
                // speed 9 with a getup of 0.5 gives 2.5 seconds.
                timeInAir = TimeUtils.ToTimeSpan(distance / airSpeed + RTSData.ProtoGlobals.Battle.KnockbackGetupTime);
            }
            else
            {
                // A zero speed would divide by zero, so a fixed one second is used instead.
                timeInAir = TimeUtils.ToTimeSpan(FixedPointNumber.One);
            }

            // -1 stands for no source.
            target.Knockback(this, startPos, destPos, Force, timeInAir, ThrowUnit, source == null ? -1 : source.InstanceID, ThrowForward, Cyclone);
            // Blocks another knockback for the same span as this one's air time.
            target.KnockbackImumeTime = sim.GameTimerCreate(timeInAir);
        }
    }
}
