namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed partial class ProtoCard
    {
        /// <summary>
        /// How a card is played, as bits of TagBits: on grid cells (the spell bit, which every
        /// battle card carries) or on an object (the building bit: buildings go on foundations).
        /// </summary>
        public enum CardProtoTags : int
        {
            CardTargetsCells = (int)Tags.spell,
            CardTargetsObject = (int)Tags.building,
        }
    }
}
