/*
 * Marks a list of quests as viewed. The ids come from the constructor or from Load, and execution
 * looks each one up in the quest manager and sets HasBeenViewed on the instances it finds. There
 * is no requirement override, and the id list is saved after the version.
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
    public sealed class QuestViewedCommand : BuilderUserCommand
    {
        private const ushort cVersion = 1;

        private List<ProtoId> mProtoIds;

        public QuestViewedCommand()
            : base()
        { }

        public QuestViewedCommand(List<ProtoId> ids)
        {
            mProtoIds = ids;
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            foreach (var id in mProtoIds)
            {
                // Ids with no matching instance are skipped without error.
                QuestInstance instance = builderSim.QuestManager.GetInstance(id, true);
                if (instance != null)
                {
                    instance.HasBeenViewed = true;
                }
            }
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);

            writer.Write(cVersion);
            writer.WriteList<ProtoId>(mProtoIds);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);

            ushort version = reader.ReadVersion(cVersion, null);

            if (version >= 1)
            {
                // Read only for version 1 and later, in the position Save wrote it.
                mProtoIds = reader.ReadList<ProtoId>((List<ProtoId>)null);
            }
        }
    }
}
