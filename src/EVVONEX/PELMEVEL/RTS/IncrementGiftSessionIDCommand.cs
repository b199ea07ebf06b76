/*
 * Advances the gift session id kept in the sim stats, as a command with no payload. The
 * requirement check passes while the current id is zero or greater, and execution calls the stats'
 * increment routine. Only a version follows the base data.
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
    public class IncrementGiftSessionIDCommand : BuilderUserCommand
    {
        private const ushort cVersion = 1;

        public IncrementGiftSessionIDCommand() : base() { }

        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            long GiftSessionID = builderSim.SimStats.GiftSessionID;
            // A negative id fails the check, so an id of -1 blocks the increment while 0 allows
            // it; no error text is added.
            return GiftSessionID >= 0;
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            builderSim.SimStats.IncrementGiftSessionID();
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
