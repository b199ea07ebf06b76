/*
 * Applies a stun of the proto's kind to every living target that is not immune to stuns.
 * CacheCalculatedValues works out Radius and Duration with modifiers applied, and Execute reads
 * both, so caching must happen before execution. For stone stuns the proto can set a health
 * fraction; a target at or below it is killed instead of stunned.
 */
using System;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Stuns the targets (in the radius, or the one target) for Duration with the stun's kind; a
    /// stone stun kills outright a target whose health is down to the kill fraction.
    /// </summary>
    public sealed class StunUnitEffect : RTSBaseEffectWithQuery
    {
        private readonly ProtoAbilityStunEffect mProtoStun;
        public TimeSpan Duration;

        public StunUnitEffect(RTSAbility parentAbility, ProtoAbilityStunEffect protoEffect)
            : base(parentAbility, protoEffect)
        {
            mProtoStun = protoEffect;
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
            // A zero radius skips the area query altogether.
            if (Radius.IsGreaterThanZero)
            {
                PrepareQueryForInvoke(sim, args);
                // The radius is scaled by the sim's area-of-effect factor, and a failed query ends
                // the effect as not applied.
                if (!QueryGetObjectsInCells(sim, args, Radius * sim.ScaleAOERange))
                {
                    return false;
                }
            }

            // Runs whether or not a radius is set, adding the args' target alongside any area
            // results.
            AddTargetToTargetUnitIdsContainer(sim, args);
            bool stunned = false;
            foreach (int id in targetIds)
            {
                RTSBattleObject target = sim.InstanceTable.GetUnitIfAlive(id);
                if (target == null || target.ImmuneToStun)
                {
                    continue;
                }

                // A zero kill fraction turns the instant kill off. Example: with a fraction of
                // 0.25, a target at 0.2 of its health is killed and one at 0.3 is stunned.
                if (mProtoStun.StunType == StunEffectType.Stoned && mProtoStun.InstantStoneKillHPPercent.IsGreaterThanZero
                    && target.HitpointsFraction <= mProtoStun.InstantStoneKillHPPercent)
                {
                    target.Kill(args.SourceId, true, this, false);
                    stunned = true;
                    continue;
                }

                RTSBattleObject.StunParameters stun = new RTSBattleObject.StunParameters();
                stun.StunType = mProtoStun.StunType;
                stun.CanBeShattered = mProtoStun.TargetsCanBeShattered;
                target.BeginStun(this, Duration, stun, args.SourceId);
                stunned = true;
            }

            CleanupQueryAfterInvoke();
            // True when at least one target was stunned or killed, and false when every target was
            // dead or immune.
            return stunned;
        }
    }
}
