/*
 * Rerolls the rotating shop. The requirement check passes only when the sim reports it is time to
 * reroll, and execution runs the sim's shop processing. The command has no payload; Save and Load
 * carry just the base data and a version number.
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
    public sealed class ProcessRotatingShopCommand : BuilderUserCommand
    {
        private const ushort cVersion = 1;

        public ProcessRotatingShopCommand() : base() { }

        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            // Adds no error text when it is not yet time.
            return builderSim.IsTimeToRerollRotatingShop();
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            builderSim.ProcessRotatingShop();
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
