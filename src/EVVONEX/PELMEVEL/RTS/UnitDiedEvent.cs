
namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A unit or building died; the instigator names who killed it.
    /// </summary>
    public sealed class UnitDiedEvent : RTSBattleSimUxEvent
    {
        public int TargetId = -1;
        public BattleEventInstigatorData Instigator = BattleEventInstigatorData.Null;
        public bool Stoned;
    }
}
