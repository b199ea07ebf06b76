/*
 * Marks the caster's next attack as a crit, and optionally as a charge too, when cast. It fails
 * only when the source cannot be resolved.
 */
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class ApplyCritNextAttackEffect : RTSBaseEffect
    {
        #region Fields (1) 
        bool ChargeToTarget;
        #endregion Fields 

        #region Constructors (1) 

        public ApplyCritNextAttackEffect(RTSAbility parentAbility, ProtoAbilityCritNextAttackEffect protoEffect)
            : base(parentAbility, protoEffect)
        {
            ChargeToTarget = protoEffect.ChargeToTarget;
        }

        #endregion Constructors 

        #region Methods (1) 
        // Public Methods (1) 

        public override bool Cast(RTSBattleSim sim, RTSEffectArgs args)
        {
            RTSBattleObject source = args.GetSource(sim);
            // Without a source there is nothing to flag, so the cast reports failure.
            if (source == null)
                return false;

            source.NextAttackCrit = true;

            // The charge flag is only ever set here, never cleared; a charge-free cast leaves an
            // earlier charge flag as it was.
            if (ChargeToTarget)
            {
                source.NextAttackCharge = true;
            }

            return true;
        }
        #endregion Methods 
    }
}
