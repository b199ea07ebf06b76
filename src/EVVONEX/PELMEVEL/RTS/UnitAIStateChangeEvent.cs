/*
 * Carries a unit's AI state change for presentation: the old and new states with the unit's proto,
 * id, team and AI type.
 */
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A unit's AI state changed.
    /// </summary>
    public sealed class UnitAIStateChangeEvent : RTSBattleSimUxEvent
    {
        public ProtoUnit ProtoUnit;
        public int UnitId = -1;
        public Team Team;
        public UnitAIType AIType;
        public RTSBattleObject.AIStateType OldState;
        public RTSBattleObject.AIStateType NewState;
    }
}
