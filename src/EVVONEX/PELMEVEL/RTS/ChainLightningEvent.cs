using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// One jump of a chain lightning from a source unit to a target.
    /// </summary>
    public sealed class ChainLightningEvent : RTSBattleSimUxEvent
    {
        public int SourceID = -1;
        public int TargetID = -1;
        public FixedPointNumber ProjectileSpeed = FixedPointNumber.Zero;
        public BattleEventInstigatorData Instigator = BattleEventInstigatorData.Null;
    }
}
