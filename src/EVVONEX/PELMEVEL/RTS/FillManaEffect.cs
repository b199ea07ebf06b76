/*
 * Adds power points to the attacking army as a percentage of its MaxPowerPoints. The total may
 * pass the maximum only when the parent ability's proto allows mana overflow.
 */
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// This effect is used to add or remove mana from the attacking army.
    /// </summary>
    public sealed class FillManaEffect : RTSBaseEffect
    {
        public FixedPointNumber PercentageToFill;

        public FillManaEffect(RTSAbility parentAbility,
                              ProtoAbilityFillManaEffect protoEffect) :
            base(parentAbility, protoEffect)
        {
            PercentageToFill = protoEffect.Amount;
        }

        public FixedPointNumber GetPointsToAdd(RTSBattleSim sim)
        {
            // The percentage is converted to a fraction before scaling. For example,
            // MaxPowerPoints 200 with PercentageToFill 25 gives 200 * 0.25 = 50. A negative
            // percentage yields a negative amount.
            return sim.mAttackingArmy.MaxPowerPoints * (PercentageToFill / FixedPointNumber.OneHundred);
        }

        protected override bool Execute(RTSBattleSim  sim,
                                        RTSEffectArgs args)
        {
            bool allowOverflow = false;

            // With no parent ability, overflow stays off.
            if (ParentAbility != null && ParentAbility.Proto.AllowManaOverflow)
            {
                allowOverflow = true;
            }

            sim.mAttackingArmy.AddPowerPoints(GetPointsToAdd(sim), sim, allowOverflow);

            return true;
        }
    }
}
