
namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A unit moved; Movement holds the step.
    /// </summary>
    public sealed class UnitMoveEvent : RTSBattleSimUxEvent
    {
        public int UnitId = -1;
        public UnitMovementData Movement;
    }
}
