using EVVONEX.PELMEVEL.RTS;

/// <summary>
/// The screens' side of the quests: a UI event that a quest may count (a dialog shown, a guild
/// joined, the battle results closed) is sent to the town's quest manager as a command.
/// </summary>
public class QuestManagerUX
{
    private static QuestManagerUX sInstance;

    public static QuestManagerUX Instance
    {
        get
        {
            if (sInstance == null)
            {
                sInstance = new QuestManagerUX();
            }
            return sInstance;
        }
    }

    /// <summary>
    /// Sends the event to the town, where the quests count it.
    /// </summary>
    public void FireEvent(EventDescription eventDescription)
    {
        if (EVVONEX.Anvil.Anvil.UxManager != null)
        {
            EVVONEX.Anvil.Anvil.UxManager.ProcessBuilderCommand(new UxTrackClickCommand(eventDescription));
        }
    }
}
