/*
 * Schedules a unit's death: CacheCalculatedValues first works out Duration from the ability's
 * parameters, then Execute hands the sim's timer manager a static callback that kills the unit
 * once Duration has passed.
 */
using System;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Gives the target (a summoned creature) a life of Duration, after which it dies.
    /// </summary>
    public sealed class UnitLifespanEffect : RTSBaseEffect
    {
        public TimeSpan Duration;

        public UnitLifespanEffect(RTSAbility parentAbility, ProtoAbilityLifespanEffect protoEffect)
            : base(parentAbility, protoEffect)
        {
        }

        public override void CacheCalculatedValues()
        {
            base.CacheCalculatedValues();
            Duration = CalculateFinalValue(ProtoAbilityEffectParameter.Duration, GetMainEffectDuration());
        }

        protected override bool Execute(RTSBattleSim sim, RTSEffectArgs args)
        {
            // When there is no living target, the effect falls back to its source object.
            RTSBattleObject target = args.GetAliveTarget(sim) ?? args.GetSource(sim);
            if (target == null || Duration <= TimeSpan.Zero)
            {
                return false;
            }

            // The callback is given the unit's id rather than the object, so it looks the unit up
            // again when it fires; a non-positive Duration never reaches this point.
            sim.TimerManager.DelayedCallback(Duration, LifespanOver, new LifespanParams { Sim = sim, UnitId = target.InstanceID, Effect = this });
            return true;
        }

        private static void LifespanOver(LifespanParams args)
        {
            // This is null when the unit died or left the instance table before the timer fired,
            // and then nothing happens.
            RTSBattleObject unit = args.Sim.InstanceTable.GetUnitIfAlive(args.UnitId);
            if (unit != null)
            {
                unit.Kill(args.UnitId, false, args.Effect, false);
            }
        }

        private struct LifespanParams
        {
            public RTSBattleSim Sim;
            public int UnitId;
            public UnitLifespanEffect Effect;
        }
    }
}
