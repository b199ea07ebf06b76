using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// The battle ended: its summary, how it ended and where the UX goes next.
    /// </summary>
    public sealed class BattleCompletedEvent : RTSBattleSimUxEvent
    {
        public BattleSummary BattleSummary;
        public GeneratedBattle GeneratedBattle;
        public bool Scouting;
        public bool Victorious;
        public ProtoId MapId = ProtoId.Null;
        public bool ReturnToBuilder = true;
    }
}
