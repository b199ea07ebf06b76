namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public partial class ProtoCampaign
    {
        /// <summary>
        /// How far a campaign's celebration has been shown; stored as an int in
        /// RTSBuilderSim.CampaignUnlockCelebrationProgress (0 when unlocked, the world map and
        /// builder overlay set 1 once they played the unlock animation).
        /// </summary>
        public enum Celebration
        {
            Unlocked = 0,
            UnlockShown = 1,
            NewlyCompleted = 2,
        }
    }
}
