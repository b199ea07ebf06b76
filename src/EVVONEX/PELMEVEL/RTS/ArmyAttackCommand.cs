/*
 * Carries an army order through the command stream. Save writes the base command's data, then the
 * version, then each field, and Load reads them back in exactly that order.
 */
using System.IO;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// An internal order for the attacking army: move a squad (SquadIndex, -1 for all) to
    /// Location, or (InternalAttack) have unit UnitId attack TargetId for Duration seconds.
    /// </summary>
    public sealed class ArmyAttackCommand : BattleSimCommand
    {
        private const ushort cVersion = 1;

        /// <summary>
        /// Every field starts at its none value (-1, NegativeOne or zero). A command that sets only
        /// the move fields, or only the attack fields, still round-trips.
        /// </summary>
        public int SquadIndex = -1;
        public Vec2i16 Location = Vec2i16.NegativeOne;
        public int TargetId = -1;
        public int UnitId = -1;
        public FixedPointNumber Duration = FixedPointNumber.Zero;

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);
            writer.Write(cVersion);
            writer.Write7BitEncodedInt32(SquadIndex);
            writer.Write(Location);
            // The two ids go through the none-or-positive writer, matching their -1 defaults.
            writer.WriteNoneOrPositiveInt32(TargetId);
            writer.WriteNoneOrPositiveInt32(UnitId);
            writer.Write(Duration);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);
            reader.ReadVersion(cVersion);
            SquadIndex = reader.Read7BitEncodedInt32();
            Location = reader.Read<Vec2i16>();
            TargetId = reader.ReadNoneOrPositiveInt32();
            UnitId = reader.ReadNoneOrPositiveInt32();
            Duration = reader.Read<FixedPointNumber>();
        }
    }
}
