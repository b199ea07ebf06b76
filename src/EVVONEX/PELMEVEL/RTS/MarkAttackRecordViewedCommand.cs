/*
 * Sets the viewed flag on one attack record, looked up by id through AttackRecordManager. Only the
 * record's existence is checked, so viewing a record again is accepted and leaves it viewed.
 * Serialization stores a version and then the id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Marks an attack record as seen by the player.
    /// </summary>
    public sealed class MarkAttackRecordViewedCommand : BuilderUserCommand
    {
        private const ushort cVersion = 1;

        private long mRecordId;

        public MarkAttackRecordViewedCommand() { }

        public MarkAttackRecordViewedCommand(long recordId)
        {
            mRecordId = recordId;
        }

        /// <summary>
        /// The same lookup serves both the requirement check and the execute step.
        /// </summary>
        private AttackRecord FindRecord(RTSBuilderSim builderSim)
        {
            return builderSim.AttackRecordManager.GetRecord(mRecordId);
        }

        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            AttackRecord record = FindRecord(builderSim);
            // A missing id is the only failure case, reported with the id in the message.
            if (record == null)
            {
                errors.ConditionallyAdd("No attack record " + mRecordId);
                return false;
            }

            return true;
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            // This depends on the requirement check having found the record, since the result is
            // dereferenced directly.
            FindRecord(builderSim).Viewed = true;
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);
            writer.Write(cVersion);
            writer.Write(mRecordId);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);
            ushort version = reader.ReadVersion(cVersion);
            if (version >= 1)
            {
                // The id is read back as the same 64-bit value that Save wrote.
                mRecordId = reader.ReadInt64();
            }
        }
    }
}
