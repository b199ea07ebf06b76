
namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A unit's health changed by damage or healing.
    /// </summary>
    public sealed class ModifyHealthEvent : RTSBattleSimUxEvent
    {
        public int TargetId = -1;
        public DamageValue Damage;
        public BattleEventInstigatorData Instigator = BattleEventInstigatorData.Null;
    }
}
