using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A destroyed building released a reward item.
    /// </summary>
    public sealed class RewardItemsReleasedEvent : RTSBattleSimUxEvent
    {
        public int TargetId = -1;
        public RandomItemResult Item;
    }
}
