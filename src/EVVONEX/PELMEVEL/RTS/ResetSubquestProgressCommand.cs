/*
 * Runs the quest manager's update pass as a builder command with no payload and no requirement
 * check. Execution calls RunUpdates and nothing else; Save and Load handle the base data plus a
 * version number, and Load discards the version it reads.
 */
using System.IO;
using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using static EVVONEX.PELMEVEL.RTS.ProtoData.RTSData;
using EVVONEX.PELMEVEL.RTS;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class ResetSubquestProgressCommand : BuilderUserCommand
    {
        private const ushort cVersion = 1;

        public ResetSubquestProgressCommand()
            : base()
        { }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            builderSim.QuestManager.RunUpdates();
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);

            writer.Write(cVersion);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);

            reader.ReadVersion(cVersion, null);
        }
    }
}
