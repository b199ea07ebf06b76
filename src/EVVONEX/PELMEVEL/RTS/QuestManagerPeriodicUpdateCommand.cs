/*
 * Command with no payload that makes the builder simulation's quest manager apply its periodic
 * update; Save writes the base command data followed by a version number.
 */
using EVVONEX.Core;
using EVVONEX.Core.Serialization;
using System.IO;
using UnityEngine;

namespace EVVONEX.PELMEVEL.RTS {
    public sealed class QuestManagerPeriodicUpdateCommand : BuilderUserCommand {
        private const ushort cVersion = 1;

        public QuestManagerPeriodicUpdateCommand() {
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim) {
            builderSim.QuestManager.ApplyPeriodicUpdate();
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer) {
            base.Save(registry, writer);
            writer.Write(cVersion);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader) {
            base.Load(registry, reader);
            // The version is read so the stream stays aligned with what Save wrote, even though no
            // field depends on it.
            var version = reader.ReadVersion(cVersion);
        }
    }
}
