using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Recharge all cards in the target's deck that are currently on cooldown
    /// </summary>
    public sealed class DeckReadyEffect : RTSBaseEffect
    {
        public DeckReadyEffect(RTSAbility parentAbility, ProtoAbilityEffect protoEffect) : base(parentAbility, protoEffect)
        {
        }

        /// <summary>
        /// Readies the deck on the simulation as a whole; the target in args is not used.
        /// </summary>
        protected override bool Execute(RTSBattleSim sim, RTSEffectArgs args)
        {
            sim.SetAllCardsInDeckAsReady();

            return true;
        }
    }
}
