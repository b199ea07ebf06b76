using System.Collections.Generic;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// The stars earned so far, one flag per star condition.
    /// </summary>
    public sealed class BattleStarGainedEvent : RTSBattleSimUxEvent
    {
        public List<bool> StarList;
    }
}
