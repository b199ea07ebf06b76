
namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// The mana rush became available.
    /// </summary>
    public sealed class BattleManaRushEvent : RTSBattleSimUxEvent
    {
    }
}
