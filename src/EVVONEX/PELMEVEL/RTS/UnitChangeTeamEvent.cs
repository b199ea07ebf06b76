
namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A unit moved from one team to another.
    /// </summary>
    public sealed class UnitChangeTeamEvent : RTSBattleSimUxEvent
    {
        public int UnitId = -1;
        public Team OldTeam;
        public Team NewTeam;
    }
}
