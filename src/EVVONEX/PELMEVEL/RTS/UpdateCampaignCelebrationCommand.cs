/*
 * A builder command that stores a celebration progress number for one campaign in the builder sim,
 * after checking that its id names a campaign proto. It serializes the base data, a version
 * number, the campaign id and the progress as a 7-bit encoded integer. Load reads these back in
 * the same order.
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
    /// Records how far the client has shown a campaign's unlock celebration, so it plays once.
    /// </summary>
    public sealed class UpdateCampaignCelebrationCommand : BuilderUserCommand
    {
        private const ushort cVersion = 1;

        private ProtoId mCampaignId = ProtoId.Null;
        private int mCelebration;

        public UpdateCampaignCelebrationCommand() { }

        public UpdateCampaignCelebrationCommand(ProtoId campaignId, int celebration)
        {
            mCampaignId = campaignId;
            mCelebration = celebration;
        }

        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            if (!(mCampaignId.Proto is ProtoCampaign))
            {
                // An id that resolves to no proto, or to a proto of another kind, fails this
                // check.
                errors.ConditionallyAdd("Not a campaign: " + mCampaignId);
                return false;
            }

            return true;
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            // This overwrites any earlier value for the campaign, so a later command can set the
            // progress lower as well as higher.
            builderSim.CampaignUnlockCelebrationProgress[mCampaignId] = mCelebration;
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);
            writer.Write(cVersion);
            writer.Write(mCampaignId);
            writer.Write7BitEncodedInt32(mCelebration);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);
            ushort version = reader.ReadVersion(cVersion);
            // The fields are read only for version 1 or later; an older stream keeps the defaults,
            // ProtoId.Null and 0.
            if (version >= 1)
            {
                mCampaignId = reader.Read<ProtoId>();
                mCelebration = reader.Read7BitEncodedInt32();
            }
        }
    }
}
