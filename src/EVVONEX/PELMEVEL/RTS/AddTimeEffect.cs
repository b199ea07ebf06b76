/*
 * Extends the battle clock by an amount computed in CacheCalculatedValues. That amount comes from
 * the main effect amount and is then adjusted by the Duration parameter mods.
 */
using System;
using EVVONEX.Core.Math;
using EVVONEX.Core.Time;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class AddTimeEffect : RTSBaseEffect
    {
        #region Fields (1) 
        public TimeSpan TimeToAdd;
        #endregion Fields 

        #region Constructors (1) 

        public AddTimeEffect(RTSAbility parentAbility, ProtoAbilityAddTimeEffect protoEffect)
            : base(parentAbility, protoEffect)
        {
        }

        #endregion Constructors 

        #region Methods (2) 
        // Public Methods (1) 

        public override void CacheCalculatedValues()
        {
            base.CacheCalculatedValues();
            // The main amount is converted to a TimeSpan before mods apply, so the Duration mods
            // act on a time value.
            TimeToAdd = GetMainEffectAmount().ToTimeSpan();
            TimeToAdd = CalculateFinalValue(ProtoAbilityEffectParameter.Duration, TimeToAdd);
        }
        // Protected Methods (1) 

        protected override bool Execute(RTSBattleSim sim, RTSEffectArgs args)
        {
            // This uses the cached value; if CacheCalculatedValues has not run, TimeToAdd is still
            // the default zero TimeSpan.
            sim.AddBattleTime(TimeToAdd);
            return true;
        }
        #endregion Methods 
    }
}
