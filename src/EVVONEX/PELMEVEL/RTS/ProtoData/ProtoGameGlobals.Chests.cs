namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    /// <summary>
    /// The random tables the globals name.
    /// </summary>
    public sealed partial class ProtoGameGlobals
    {
        /// <summary>
        /// The table a defense chest is rolled from.
        /// </summary>
        public ProtoRandomTable DefenseRewardChest
        {
            get { return DefenseRewardChestId.Proto as ProtoRandomTable; }
        }
    }
}
