using System;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// An attack left its attacker: the projectile's path, launch and hit times, and the damage estimate.
    /// </summary>
    public sealed class AttackEvent : RTSBattleSimUxEvent
    {
        public BattleEventInstigatorData Attacker = BattleEventInstigatorData.Null;
        public int TargetId = -1;
        public FVector2 StartPoint;
        public FVector2 EndPoint;
        public TimeSpan BulletLaunchTime = RTSSimulation.cInvalidGameTime;
        public TimeSpan BulletHitTime = RTSSimulation.cInvalidGameTime;
        public DamageValue EstimatedDamagePercentage;
    }
}
