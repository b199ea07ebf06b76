using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A unit entered the battle (deployed, summoned or spawned).
    /// </summary>
    public sealed class SummonUnitEvent : RTSBattleSimUxEvent
    {
        public int InstanceId = -1;
        public ProtoId ProtoUnitId = ProtoId.Null;
    }
}
