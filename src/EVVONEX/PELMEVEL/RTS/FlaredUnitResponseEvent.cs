
namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A unit answered a flare and turned to the flared target.
    /// </summary>
    public sealed class FlaredUnitResponseEvent : RTSBattleSimUxEvent
    {
        public int ResponderInstanceID = -1;
    }
}
