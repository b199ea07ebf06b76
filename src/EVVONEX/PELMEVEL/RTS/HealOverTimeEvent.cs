using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A unit's heal-over-time indicator turned on or off.
    /// </summary>
    public sealed class HealOverTimeEvent : RTSBattleSimUxEvent
    {
        public int TargetID = -1;
        public ProtoId ProtoAbilityUX = ProtoId.Null;
        public bool Healing;
    }
}
