using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A unit's charm indicator turned on or off.
    /// </summary>
    public sealed class CharmEvent : RTSBattleSimUxEvent
    {
        public int TargetID = -1;
        public ProtoId ProtoAbilityUX = ProtoId.Null;
        public bool Charmed;
    }
}
