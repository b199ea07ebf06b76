
namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// The battle clock started.
    /// </summary>
    public sealed class BattleStartedEvent : RTSBattleSimUxEvent
    {
    }
}
