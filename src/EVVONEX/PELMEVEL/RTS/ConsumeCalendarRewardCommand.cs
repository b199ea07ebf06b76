/*
 * Consumes the current calendar reward. The requirement check defers to the sim's calendar-reward
 * readiness test. Execution first runs the month-advance routine and then consumes the reward, so
 * any month rollover is applied before consumption. Only a version follows the base data when
 * saved.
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
    public sealed class ConsumeCalendarRewardCommand : BuilderUserCommand
    {
        private const ushort cVersion = 1;

        public ConsumeCalendarRewardCommand() : base() { }

        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            return builderSim.IsCalendarRewardReady();
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            // Keep this call ahead of ConsumeCalendarReward; swapping them would consume against
            // the calendar state from before a possible rollover.
            builderSim.CalandarRewardMaybeAdvanceToNextMonth();
            builderSim.ConsumeCalendarReward();
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);

            writer.Write(cVersion);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);

            ushort version = reader.ReadVersion(cVersion, null);
        }
    }
}
