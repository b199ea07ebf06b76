/*
 * Turns on the simulation's TacticianEnabled flag when executed. It reports success even if the
 * flag was already on.
 */
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class AbilityTacticianEffect : RTSBaseEffectWithQuery
    {
        #region Constructors (1) 

        public AbilityTacticianEffect(RTSAbility parentAbility, ProtoAbilityTacticianEffect protoEffect)
            : base(parentAbility, protoEffect)
        {
        }

        #endregion Constructors 

        #region Methods (1) 

        protected override bool Execute(RTSBattleSim sim, RTSEffectArgs args)
        {
            // Nothing in this class sets the flag back to false.
            sim.TacticianEnabled = true;

            return true;
        }

        #endregion Methods 
    }
}
