/*
 * Schedules a shower of delayed meteor strikes around an effect's centre and damages units where
 * each one lands. CacheCalculatedValues stores the radius and damage amount. Execute draws a
 * meteor count, a duration and one point per meteor from sim.Rand, then registers a timer callback
 * for each meteor. The static MeteorLands callback plays the visual effect, runs the base query
 * around its point and queues an attack for each live unit found.
 */
using System;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Rains meteors on the area: between the least and most meteors, spread over a duration
    /// between the least and most, each at a random point within the radius, each hitting the
    /// enemies within one cell of it after the meteors' cast time. All the randomness comes from
    /// the sim's stream.
    /// </summary>
    public sealed class RTSMeteorShowerEffect : RTSBaseEffectWithQuery
    {
        private readonly ProtoAbilityMeteorShowerEffect mProtoMeteors;
        public FixedPointNumber Amount;

        public RTSMeteorShowerEffect(RTSAbility parentAbility, ProtoAbilityMeteorShowerEffect protoEffect)
            : base(parentAbility, protoEffect)
        {
            mProtoMeteors = protoEffect;
        }

        public override void CacheCalculatedValues()
        {
            base.CacheCalculatedValues();
            Radius = CalculateFinalValue(ProtoAbilityEffectParameter.Radius, Proto.Radius);
            // MeteorLands reads Amount when the timer fires, so it uses whatever value the most
            // recent call here stored.
            Amount = CalculateFinalDamageValue().BaseValue;
        }

        protected override bool Execute(RTSBattleSim sim, RTSEffectArgs args)
        {
            FVector2 centre = GetCenterOfEffect(sim, args);
            int count = sim.Rand.Range(mProtoMeteors.MeteorMinCount, mProtoMeteors.MeteorMaxCount + 1);
            FixedPointNumber duration = mProtoMeteors.DurationMin + sim.Rand.NextFPN * (mProtoMeteors.DurationMax - mProtoMeteors.DurationMin);
            FixedPointNumber radius = Radius * sim.ScaleAOERange;
            for (int i = 0; i < count; i++)
            {
                FixedPointNumber angle = sim.Rand.NextFPN * (FixedPointNumber.Create(710) / 113);
                FixedPointNumber distance = sim.Rand.NextFPN * radius;
                FVector2 point = centre + new FVector2(FixedPointNumber.Cos(angle) * distance, FixedPointNumber.Sin(angle) * distance);
                // Meteors are spread evenly across the duration. For example, count 5 and duration
                // 2 give offsets 0, 0.5, 1, 1.5 and 2, each plus the cast time. A single meteor
                // skips the division by zero and lands after the cast time alone.
                FixedPointNumber delay = (count > 1 ? duration * i / (count - 1) : FixedPointNumber.Zero) + mProtoMeteors.MeteorCastTime;
                sim.TimerManager.DelayedCallback(delay.ToTimeSpan(), MeteorLands, new MeteorParams { Sim = sim, Effect = this, Point = point, Args = args.Clone() });
            }

            // Execute reports success only when at least one meteor was scheduled.
            return count > 0;
        }

        private static void MeteorLands(MeteorParams meteor)
        {
            RTSBattleSim sim = meteor.Sim;
            RTSMeteorShowerEffect effect = meteor.Effect;
            sim.UxEventPlayEffectInWorld(meteor.Point, effect.ParentAbility, effect.mProtoMeteors.MeteorUX.Proto as ProtoAbilityUx);
            // The shared list is made (and cleared) before the query fills it.
            var targetIds = effect.GetTargetUnitIdsContainer();
            effect.PrepareQueryForInvoke(sim, meteor.Args);
            // A failed query ends this meteor without queuing any attack.
            if (!effect.QueryGetObjectsInCells(sim, meteor.Point, FixedPointNumber.One))
            {
                return;
            }

            foreach (int id in targetIds)
            {
                RTSBattleObject target = sim.InstanceTable.GetUnitIfAlive(id);
                if (target != null)
                {
                    // Damage is computed separately for each target when the meteor lands, and the
                    // attack is queued at the current game time.
                    sim.AddPendingAttack(sim.CurrentGameTime, id, meteor.Args.SourceId, effect, effect.ParentAbility.GetDamage(effect.Amount, sim, target, effect));
                }
            }

            effect.CleanupQueryAfterInvoke();
        }

        private struct MeteorParams
        {
            public RTSBattleSim Sim;
            public RTSMeteorShowerEffect Effect;
            public FVector2 Point;
            public RTSEffectArgs Args;
        }
    }
}
