/*
 * Claims the daily reward as a builder command with no payload. The requirement check passes the
 * sim's daily-reward readiness test through unchanged, and execution calls the sim's consume
 * routine. Save and Load handle only the base data plus a version number.
 */
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using static EVVONEX.PELMEVEL.RTS.ProtoData.RTSData;
using EVVONEX.PELMEVEL.RTS;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class ConsumeDailyRewardCommand : BuilderUserCommand
    {
        private const ushort cVersion = 1;

        public ConsumeDailyRewardCommand() : base() { }

        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            // No error text is added when the reward is not ready.
            return builderSim.IsDailyRewardReady();
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            // The sim's routine does all the work; the command holds no state to pass along.
            builderSim.ConsumeDailyReward();
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);

            // Written after the base fields; Load reads it back in that same position.
            writer.Write(cVersion);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);

            ushort version = reader.ReadVersion(cVersion, null);
        }
    }
}
