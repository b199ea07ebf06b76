using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Plays an ability's effect at a point of the battlefield.
    /// </summary>
    public sealed class PlayEffectInWorldEvent : RTSBattleSimUxEvent
    {
        public FVector2 TargetPos;
        public RTSAbility Ability;
        public ProtoAbilityUx AbilityUx;
    }
}
