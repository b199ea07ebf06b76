
namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// The attacker's mana changed by Amount.
    /// </summary>
    public sealed class BattleManaChangeEvent : RTSBattleSimUxEvent
    {
        public int Amount;
    }
}
