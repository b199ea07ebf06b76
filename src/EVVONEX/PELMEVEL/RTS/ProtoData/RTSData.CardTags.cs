namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public static partial class RTSData
    {
        /// <summary>
        /// Card tags the commands test by bit index in ProtoCard.TagBits.
        /// </summary>
        public enum cRTSCardTag
        {
            Building = (int)ProtoCard.Tags.building,
            /// <summary>
            /// Cards played in battle (spells, and the units that deploy like spells) carry the
            /// spell tag.
            /// </summary>
            Battle = (int)ProtoCard.Tags.spell,
            Upgrade = (int)ProtoCard.Tags.material,
        }
    }
}
