namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// The builder's event types as int constants, for the UX's switch on RTSSimEvent.Type. Each
    /// mirrors an RTSBuilderEvents.BuilderEvents member.
    /// </summary>
    public static class RTSSimEventType
    {
        public const int GodUnlock = (int)RTSBuilderEvents.BuilderEvents.GodUnlock;
    }
}
