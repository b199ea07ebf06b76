namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Base of the events the battle sim raises for its UX; Type holds an RTSBattleSim.SimEvent.
    /// </summary>
    public abstract class RTSBattleSimUxEvent : RTSSimEvent
    {
        /// <summary>
        /// The Type as the battle's event enum.
        /// </summary>
        public RTSBattleSim.SimEvent EventType
        {
            get { return (RTSBattleSim.SimEvent)Type; }
        }
    }
}
