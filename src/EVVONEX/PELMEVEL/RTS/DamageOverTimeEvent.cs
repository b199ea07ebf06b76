
namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A damage over time started or finished on a unit.
    /// </summary>
    public sealed class DamageOverTimeEvent : RTSBattleSimUxEvent
    {
        public enum EventKind
        {
            None,
            Started,
            Finished,
        }

        public EventKind Kind;
        public BattleEventInstigatorData Instigator = BattleEventInstigatorData.Null;
        public int TargetId = -1;
        public EffectLifeTimeHandle ExpirationHandle = EffectLifeTimeHandle.Null;
        public bool FinishedDueToClearAll;
    }
}
