
/*
 * Carries one armor change from the battle sim to the UX: which unit, how much, and who caused it.
 */
namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A unit's armor changed.
    /// </summary>
    public sealed class ModifyArmorEvent : RTSBattleSimUxEvent
    {
        /// <summary>
        /// Stays -1 until a target is assigned.
        /// </summary>
        public int TargetId = -1;
        public DamageValue Damage;
        public BattleEventInstigatorData Instigator = BattleEventInstigatorData.Null;
    }
}
