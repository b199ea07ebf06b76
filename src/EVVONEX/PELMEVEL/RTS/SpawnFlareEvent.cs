using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A flare was dropped on a location or a target.
    /// </summary>
    public sealed class SpawnFlareEvent : RTSBattleSimUxEvent
    {
        public int TargetId = -1;
        public FVector2 Location;
    }
}
