/*
 * Advances the market id kept in the sim stats, as a command with no payload. The requirement
 * check passes while the current id is not negative, and execution calls the stats' increment
 * routine. Save and Load carry only the base data and a version.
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
    public class IncrementMarketIDCommand : BuilderUserCommand
    {
        private const ushort cVersion = 1;

        public IncrementMarketIDCommand() : base() { }

        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            long marketID = builderSim.SimStats.MarketID;
            // Example: a MarketID of 0 or 5 passes, while -1 fails; no error message is recorded
            // either way.
            return marketID >= 0;
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            builderSim.SimStats.IncrementMarketID();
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
