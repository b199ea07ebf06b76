/*
 * Carries an ability cast as a user command: which trigger fired, which ability and source object
 * cast it, and the target object or cell. Each field defaults to its invalid or -1 value. Save
 * writes the base data, a version and the fields, and Load reads them in the same order.
 */
using System.IO;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Casts a card's or spell's ability (deploying its units) at a target unit or cell.
    /// </summary>
    public sealed class CastAbilityCommand : BattleUserCommand
    {
        private const ushort cVersion = 1;

        public ProtoAbility.AbilityTrigger Trigger = ProtoAbility.AbilityTrigger.Invalid;
        public RTSAbilityHandle SourceAbilityHandle = RTSAbilityHandle.Null;
        public int SourceInstanceId = -1;
        public int TargetInstanceId = -1;
        public Vec2i16 TargetPosition = Vec2i16.NegativeOne;

        public CastAbilityCommand()
            : base()
        {
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);
            writer.Write(cVersion);
            // The enum is stored as its int value, so reordering AbilityTrigger members would
            // change what saved commands load as.
            writer.Write7BitEncodedInt32((int)Trigger);
            writer.Write(SourceAbilityHandle);
            writer.WriteNoneOrPositiveInt32(SourceInstanceId);
            writer.WriteNoneOrPositiveInt32(TargetInstanceId);
            writer.Write(TargetPosition);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);
            int version = reader.ReadVersion(cVersion);
            // A stream older than version 1 raises the assert and stops reading, leaving every
            // field at its default.
            if (version < 1)
            {
                BFDebug.Assert("This replay is no longer supported");
                return;
            }

            Trigger = (ProtoAbility.AbilityTrigger)reader.Read7BitEncodedInt32();
            SourceAbilityHandle = reader.Read<RTSAbilityHandle>();
            SourceInstanceId = reader.ReadNoneOrPositiveInt32();
            TargetInstanceId = reader.ReadNoneOrPositiveInt32();
            TargetPosition = reader.Read<Vec2i16>();
        }
    }
}
