/*
 * Adds this effect's unit tags to the simulation-wide DeployAnywhereUnitTags set whenever it
 * executes. Execution always reports success, and this code never clears those tags.
 */
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class AbilityDeployAnywhereEffect : RTSBaseEffectWithQuery
    {
        #region Fields (1) 
        private Core.Collections.BitVector64 UnitTags;
        #endregion Fields 

        #region Constructors (1) 

        public AbilityDeployAnywhereEffect(RTSAbility parentAbility, ProtoAbilityDeployAnywhereEffect protoEffect)
            : base(parentAbility, protoEffect)
        {
            UnitTags = protoEffect.UnitTags;
        }

        #endregion Constructors 

        #region Methods (1) 

        protected override bool Execute(RTSBattleSim sim, RTSEffectArgs args)
        {
            // A bitwise OR keeps tags set by earlier executions or other effects, so running twice
            // with the same tags changes nothing.
            sim.DeployAnywhereUnitTags |= UnitTags;

            return true;
        }
        #endregion Methods 
    }
}
