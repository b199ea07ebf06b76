namespace EVVONEX.PELMEVEL.RTS
{
    public abstract partial class RTSSimEvent
    {
        /// <summary>
        /// The builder overlay's names for the builder events it handles, as int constants for a
        /// switch on Type; each is an RTSBuilderEvents.BuilderEvents value.
        /// </summary>
        public static class EventType
        {
            /// <summary>An item granted, carried by an RTSCraftSimEvent.</summary>
            public const int CRAFT = (int)RTSBuilderEvents.BuilderEvents.ItemGranted;
            public const int GRANT_ITEM = (int)RTSBuilderEvents.BuilderEvents.RewardsEarned;
            public const int LOOT_POUCHES = (int)RTSBuilderEvents.BuilderEvents.PandorasBoxItemsGranted;
            public const int PENDING_RESOURCE_CHANGED = (int)RTSBuilderEvents.BuilderEvents.ResourcesCollected;
            public const int GOD_CHANGED = (int)RTSBuilderEvents.BuilderEvents.TempleChanged;
            public const int PATRON_GOD = (int)RTSBuilderEvents.BuilderEvents.GodUnlock;
            public const int TUTORIAL_COMMAND = (int)RTSBuilderEvents.BuilderEvents.QuestUpdate;
            /// <summary>A building the client shows changed (its upgrade completed).</summary>
            public const int ClientUx = (int)RTSBuilderEvents.BuilderEvents.BuildingUpgradeComplete;
            /// <summary>The first-time experience is over: the player's own game starts.</summary>
            public const int INITIAL = (int)RTSBuilderEvents.BuilderEvents.FTUEComplete;
        }
    }
}
