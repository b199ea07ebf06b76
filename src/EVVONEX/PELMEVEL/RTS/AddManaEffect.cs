/*
 * Raises the attacking army's MaxPowerPoints by a fixed amount when cast, then reinitialises its
 * power points. It overrides Cast directly and always reports success.
 */
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class AddManaEffect : RTSBaseEffect
    {
        #region Fields (1) 

        public FixedPointNumber AmountToAdd;

        #endregion Fields 

        #region Constructors (1) 

        public AddManaEffect(RTSAbility parentAbility, ProtoAbilityAddManaEffect protoEffect)
            : base(parentAbility, protoEffect)
        {
            AmountToAdd = protoEffect.Amount;
        }

        #endregion Constructors 

        #region Methods (1) 
        // Public Methods (1) 

        public override bool Cast(RTSBattleSim sim, RTSEffectArgs args)
        {
            // The maximum must be raised before InitPowerPoints runs, so the reinitialisation sees
            // the new maximum.
            sim.mAttackingArmy.MaxPowerPoints += AmountToAdd;
            sim.mAttackingArmy.InitPowerPoints();

            return true;
        }
        #endregion Methods 
    }
}
