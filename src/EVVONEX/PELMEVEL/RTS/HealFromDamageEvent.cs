using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A unit's heal-from-damage indicator turned on or off.
    /// </summary>
    public sealed class HealFromDamageEvent : RTSBattleSimUxEvent
    {
        public int TargetID = -1;
        public ProtoId ProtoAbilityUX = ProtoId.Null;
        public bool Healing;
        public BattleEventInstigatorData Instigator = BattleEventInstigatorData.Null;
    }
}
