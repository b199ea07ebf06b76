/*
 * Carries one unit id through the battle command stream, written after the base command's data as
 * a version number followed by the id.
 */
using System.IO;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Makes the defender building UnitId release its garrison during the first-time-user battle.
    /// </summary>
    public sealed class FTUEGarrisonSpawnCommand : BattleSimCommand
    {
        private const ushort cVersion = 1;

        /// <summary>
        /// -1 means no unit is set. Save writes the id with the none-or-positive encoding after the
        /// version, and Load reads them back in that same order.
        /// </summary>
        public int UnitId = -1;

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);
            writer.Write(cVersion);
            writer.WriteNoneOrPositiveInt32(UnitId);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);
            reader.ReadVersion(cVersion);
            UnitId = reader.ReadNoneOrPositiveInt32();
        }
    }
}
