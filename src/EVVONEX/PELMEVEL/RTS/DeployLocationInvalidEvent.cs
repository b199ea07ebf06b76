using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A card was cast where its units may not land.
    /// </summary>
    public sealed class DeployLocationInvalidEvent : RTSBattleSimUxEvent
    {
        public ProtoId UnitId = ProtoId.Null;
        public string TempDetails;
    }
}
