/*
 * Event data for a unit's look change; the defaults mean no unit (-1), no look (a null id) and no
 * final tick (the invalid game time).
 */
using System;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A unit's look was overridden or restored.
    /// </summary>
    public sealed class UxChangedEvent : RTSBattleSimUxEvent
    {
        public enum EventKind
        {
            None,
            Started,
            Finished,
        }

        public EventKind Kind;
        public int TargetId = -1;
        public ProtoId NewUxId = ProtoId.Null;
        public TimeSpan FinalTick = RTSSimulation.cInvalidGameTime;
    }
}
