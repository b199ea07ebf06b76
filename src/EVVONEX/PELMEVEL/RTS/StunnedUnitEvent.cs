/*
 * Carries what the presentation side needs when a unit's stun starts, is extended or ends: its
 * cause, the target, the end time, where the unit ends up and the kind of stun.
 */
using System;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A stun (knockback, flinch, throw, cyclone) started, was extended or finished on a unit.
    /// </summary>
    public sealed class StunnedUnitEvent : RTSBattleSimUxEvent
    {
        public enum EventKind
        {
            None,
            Started,
            Extended,
            Finished,
        }

        public EventKind Kind;
        public BattleEventInstigatorData Instigator = BattleEventInstigatorData.Null;
        /// <summary>
        /// -1 and cInvalidGameTime mark values the raiser has not set.
        /// </summary>
        public int TargetId = -1;
        public TimeSpan FinalTick = RTSSimulation.cInvalidGameTime;
        public FVector2 EndPos;
        public bool IsKnockback;
        public bool IsFlinch;
        public bool IsThrowUnit;
        public bool IsFinisherVictim;
        public bool IsCyclone;
        public bool IsIndefinite;
        public StunEffectType StunType;
    }
}
