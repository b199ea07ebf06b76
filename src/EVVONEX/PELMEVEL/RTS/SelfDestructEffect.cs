/*
 * Starts a delayed self destruction on the ability's caster, using a duration computed once when
 * values are cached.
 */
using System;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Makes the caster blow itself up after Duration (its self destruction then triggers its
    /// on-self-destruct abilities).
    /// </summary>
    public sealed class SelfDestructEffect : RTSBaseEffect
    {
        public TimeSpan Duration;

        public SelfDestructEffect(RTSAbility parentAbility, ProtoAbilitySelfDestructEffect protoEffect)
            : base(parentAbility, protoEffect)
        {
        }

        public override void CacheCalculatedValues()
        {
            base.CacheCalculatedValues();
            // The Duration parameter is applied with the main effect duration as its base value.
            Duration = CalculateFinalValue(ProtoAbilityEffectParameter.Duration, GetMainEffectDuration());
        }

        protected override bool Execute(RTSBattleSim sim, RTSEffectArgs args)
        {
            // A missing or dead source fails without effect; otherwise the caster's
            // BeginSelfDestruct receives this effect and the cached Duration.
            RTSBattleObject source = args.GetSource(sim);
            if (source == null || source.IsDead)
            {
                return false;
            }

            source.BeginSelfDestruct(this, Duration);
            return true;
        }
    }
}
