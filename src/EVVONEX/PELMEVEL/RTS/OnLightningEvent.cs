
namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A unit's lightning indicator turned on or off.
    /// </summary>
    public sealed class OnLightningEvent : RTSBattleSimUxEvent
    {
        public int TargetID = -1;
        public bool Active;
    }
}
