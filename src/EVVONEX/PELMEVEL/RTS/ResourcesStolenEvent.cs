
namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// The attacker took resources out of a building.
    /// </summary>
    public sealed class ResourcesStolenEvent : RTSBattleSimUxEvent
    {
        public int InstanceId = -1;
        public int FoodStolen;
        public int GoldStolen;
        public int WoodStolen;
    }
}
