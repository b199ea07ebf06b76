/*
 * Multiplies the living target's AttackPercentAtFullDamage by this effect's factor. It reports
 * success even when there is no living target.
 */
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class AttackScaledByDamageEffect : RTSBaseEffectWithQuery
    {
        #region Fields (1) 
        public FixedPointNumber AttackPercentAtFullDamage;
        #endregion Fields 

        #region Constructors (1) 

        public AttackScaledByDamageEffect(RTSAbility parentAbility, ProtoAbilityAttackScaledByDamageEffect protoEffect)
            : base(parentAbility, protoEffect)
        {
            AttackPercentAtFullDamage = protoEffect.AttackPercentAtFullDamage;
        }

        #endregion Constructors 

        #region Methods (2) 
        // Public Methods (1) 

        public override void CacheCalculatedValues()
        {
            // This adds no cached values of its own; the factor is taken unchanged from the proto.
            base.CacheCalculatedValues();
        }
        // Protected Methods (1) 

        protected override bool Execute(RTSBattleSim sim, RTSEffectArgs args)
        {
            RTSBattleObject target = args.GetAliveTarget(sim);
            // A dead or missing target is skipped, but Execute still returns true.
            if (target != null)
            {
                // Multiplication compounds across executions: a value of 1 multiplied by 0.5 twice
                // becomes 0.25.
                target.AttackPercentAtFullDamage *= AttackPercentAtFullDamage;
            }

            return true;
        }
        #endregion Methods 
    }
}
