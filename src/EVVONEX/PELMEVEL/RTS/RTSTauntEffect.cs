/*
 * Turns the ability's caster into a taunt source. The duration is computed once when values are
 * cached. Execute copies the proto's radius and victim duration onto the caster and starts its
 * taunt timer.
 */
using System;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// The caster taunts: for the taunt's duration every enemy within TauntRadius turns on it for
    /// TauntVictimDuration.
    /// </summary>
    public sealed class RTSTauntEffect : RTSBaseEffect
    {
        private readonly ProtoAbilityTauntEffect mProtoTaunt;
        public TimeSpan Duration;

        public RTSTauntEffect(RTSAbility parentAbility, ProtoAbilityTauntEffect protoEffect)
            : base(parentAbility, protoEffect)
        {
            mProtoTaunt = protoEffect;
        }

        public override void CacheCalculatedValues()
        {
            base.CacheCalculatedValues();
            // The Duration parameter is applied with the main effect duration as its base value.
            Duration = CalculateFinalValue(ProtoAbilityEffectParameter.Duration, GetMainEffectDuration());
        }

        protected override bool Execute(RTSBattleSim sim, RTSEffectArgs args)
        {
            RTSBattleObject source = args.GetSource(sim);
            // A missing or dead source makes the effect fail without changing anything.
            if (source == null || source.IsDead)
            {
                return false;
            }

            // The proto radius is scaled by the battle's AOE range factor, so a radius of 3 with a
            // factor of 2 gives 6.
            source.TauntRadius = mProtoTaunt.TauntRadius * sim.ScaleAOERange;
            source.TauntVictimDuration = mProtoTaunt.TauntVictimDuration;
            source.TauntProtoAbility = ParentProtoAbility;
            source.TauntTimer = sim.GameTimerCreate(Duration);
            // The UX event gets the parent ability's UxId, or a null id when there is no parent
            // proto ability.
            sim.UxEventUnitTaunt(source, true, ParentProtoAbility != null ? ParentProtoAbility.UxId : ProtoId.Null);
            return true;
        }
    }
}
