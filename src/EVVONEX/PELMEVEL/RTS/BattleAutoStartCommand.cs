namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Starts the battle clock without a card being played (the player pressed start, or an AI
    /// battle began).
    /// </summary>
    public sealed class BattleAutoStartCommand : BattleUserCommand
    {
    }
}
