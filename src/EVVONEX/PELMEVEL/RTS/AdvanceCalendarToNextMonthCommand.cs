/*
 * Queues a calendar month rollover as a builder command that carries no data of its own. The
 * requirement check defers to the sim's readiness test for advancing the calendar, and execution
 * calls the sim's month-advance routine. Only a version number follows the base data when the
 * command is saved.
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
    public sealed class AdvanceCalendarToNextMonthCommand : BuilderUserCommand
    {
        private const ushort cVersion = 1;

        public AdvanceCalendarToNextMonthCommand() : base() { }

        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            // Returns the sim's answer directly and adds nothing to either error list.
            return builderSim.IsCalendarReadyToAdvanceToNextMonth();
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            builderSim.CalandarRewardMaybeAdvanceToNextMonth();
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);

            // Load reads this version right after the base fields, so Save and Load must keep the
            // same order.
            writer.Write(cVersion);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);

            ushort version = reader.ReadVersion(cVersion, null);
        }
    }
}
