namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Base of the battle commands the player gives (cards cast, the start), as opposed to the
    /// sim's internal ones; replays carry them.
    /// </summary>
    public abstract class BattleUserCommand : BattleSimCommand
    {
    }
}
