namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Turns the attacker's mana recovery on during the first-time-user battle.
    /// </summary>
    public sealed class FTUEEnableManaRecoveryCommand : BattleSimCommand
    {
    }
}
