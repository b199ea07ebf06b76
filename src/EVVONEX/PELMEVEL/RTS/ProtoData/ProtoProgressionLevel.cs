/*
 * Serializes one progression level as its 7-bit minimum step followed by the two colour strings;
 * Load reads them in the same order.
 */
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    /// <summary>
    /// The colours a card shows from a progression step on.
    /// </summary>
    public sealed class ProtoProgressionLevel : IStreamSerializable
    {
        /// <summary>
        /// GetProgressionLevel in ProtoGameGlobals compares this value against a card's step when
        /// choosing a level.
        /// </summary>
        public int MinProgressionStep;
        public string DecorationColor = string.Empty;
        public string NameplateColor = string.Empty;

        public void Save(BinaryWriter writer)
        {
            // The write order here must match the read order in Load field for field.
            writer.Write7BitEncodedInt32(MinProgressionStep);
            writer.Write(DecorationColor);
            writer.Write(NameplateColor);
        }

        public void Load(BinaryReader reader)
        {
            MinProgressionStep = reader.Read7BitEncodedInt32();
            DecorationColor = reader.ReadString();
            NameplateColor = reader.ReadString();
        }
    }
}
