using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A card or spell could not be cast, with the reason.
    /// </summary>
    public sealed class CastAbilityInvalidEvent : RTSBattleSimUxEvent
    {
        public AbilityCanInvokeResult CanInvokeResult;
        public ProtoAbility Ability;
    }
}
