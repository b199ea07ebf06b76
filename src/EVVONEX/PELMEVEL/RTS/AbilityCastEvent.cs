
namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A card or spell was cast; PowerCast is the mana it cost.
    /// </summary>
    public sealed class AbilityCastEvent : RTSBattleSimUxEvent
    {
        public int PowerCast;
    }
}
