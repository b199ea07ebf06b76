namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Quest event domains raised by name from the town's commands.
    /// </summary>
    public enum QuestEventType
    {
        buildingMove,
    }
}
