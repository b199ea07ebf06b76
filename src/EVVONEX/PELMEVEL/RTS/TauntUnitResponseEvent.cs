
namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A unit answered a taunt and turned to the taunter.
    /// </summary>
    public sealed class TauntUnitResponseEvent : RTSBattleSimUxEvent
    {
        public int ResponderInstanceID = -1;
    }
}
