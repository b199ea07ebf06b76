/*
 * Carries what the presentation side needs when a temporary stat modifier starts or ends on a
 * unit: its cause, the target, the token, the modifier, the resulting value and the expiry handle.
 */
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A temporary stat modifier started or finished on a unit.
    /// </summary>
    public sealed class TemporaryUnitStatChangeEvent : RTSBattleSimUxEvent
    {
        public enum EventKind
        {
            None,
            Started,
            Finished,
        }

        public EventKind Kind;
        public BattleEventInstigatorData Instigator = BattleEventInstigatorData.Null;
        /// <summary>
        /// -1 marks an id the raiser has not set.
        /// </summary>
        public int TargetId = -1;
        public int ModTokenId = -1;
        public UnitStatModifier StartModifier;
        public FixedPointNumber NewValue = FixedPointNumber.Zero;
        public EffectLifeTimeHandle ExpirationHandle = EffectLifeTimeHandle.Null;
    }
}
