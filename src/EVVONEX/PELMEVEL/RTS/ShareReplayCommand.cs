/*
 * Checks that an attack record exists and may be shared, then stamps its shared time with the sim
 * clock and fires a replay-share quest event. BuilderRequirementsMet and BuilderExecute each look
 * the record up by the stored id. Save and Load handle the base data, then a version, then that
 * id, and must keep that order.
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
    /// Shares the replay of an attack record; a record can be shared again only eight hours
    /// later.
    /// </summary>
    public sealed class ShareReplayCommand : BuilderUserCommand
    {
        private const ushort cVersion = 1;

        /// <summary>
        /// The only state the command carries, and the only field that is serialized.
        /// </summary>
        private long mRecordId;

        public ShareReplayCommand() { }

        public ShareReplayCommand(long recordId)
        {
            mRecordId = recordId;
        }

        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            AttackRecord record = builderSim.AttackRecordManager.GetRecord(mRecordId);
            if (record == null)
            {
                errors.ConditionallyAdd("No attack record " + mRecordId);
                return false;
            }

            // CanShare decides whether the wait has passed, and setting SharedTime in
            // BuilderExecute is what starts the next wait.
            if (!record.CanShare(builderSim))
            {
                errors.ConditionallyAdd("Replay shared too recently.");
                return false;
            }

            return true;
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            // The record is used without a null check, so this step depends on
            // BuilderRequirementsMet having found it first.
            AttackRecord record = builderSim.AttackRecordManager.GetRecord(mRecordId);
            record.SharedTime = builderSim.Now;
            builderSim.QuestManager.OnEventFired(new EventDescription("replay", "share", string.Empty, "1"));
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
            // A version below 1 leaves mRecordId at zero.
            if (version >= 1)
            {
                mRecordId = reader.ReadInt64();
            }
        }
    }
}
