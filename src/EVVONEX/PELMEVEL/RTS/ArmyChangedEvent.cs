
namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// The attacking army changed (a squad deployed, a card used).
    /// </summary>
    public sealed class ArmyChangedEvent : RTSBattleSimUxEvent
    {
        public bool SquadDeployed;
    }
}
