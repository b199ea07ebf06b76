/*
 * Scales the simulation-wide AOE range by the proto's ScaleRadius each time it executes, always
 * reporting success.
 */
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class AbilityScaleAOEEffect : RTSBaseEffectWithQuery
    {
        #region Fields (1) 

        public ProtoAbilityScaleAOEEffect ProtoEffect;

        #endregion Fields 

        #region Constructors (1) 

        public AbilityScaleAOEEffect(RTSAbility parentAbility, ProtoAbilityScaleAOEEffect protoEffect)
            : base(parentAbility, protoEffect)
        {
            ProtoEffect = protoEffect;
        }

        #endregion Constructors 

        #region Methods (1) 

        protected override bool Execute(RTSBattleSim sim, RTSEffectArgs args)
        {
            // Multiplication makes repeated executions compound. For example, a range of 1 scaled
            // by 1.5 twice becomes 2.25, not 2.
            sim.ScaleAOERange = sim.ScaleAOERange * ProtoEffect.ScaleRadius;

            return true;
        }

        #endregion Methods 
    }
}
