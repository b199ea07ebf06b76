using System;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// The attackers have stopped fighting: the countdown to the end of the battle started, was
    /// canceled (a unit or card became active again) or ran out.
    /// </summary>
    public sealed class BattleEndingDueToIdleUnitsEvent : RTSBattleSimUxEvent
    {
        public enum Lifecycle
        {
            Started,
            Canceled,
            Finished,
        }

        public Lifecycle State;

        /// <summary>
        /// The game time at which the battle ends, or cInvalidGameTime when none is set.
        /// </summary>
        public TimeSpan Time = RTSSimulation.cInvalidGameTime;
    }
}
