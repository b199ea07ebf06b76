/*
 * Captures a snapshot of the builder sim so client and server state can be checked for agreement:
 * the table of placed instances keyed by id, the ids of active quests and the ids of completed
 * quests. The snapshot is taken in the constructor and carried through Save and Load, and
 * CompareProtoIds reports where two id lists differ. Unlike the other commands here, no version
 * number is written.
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
    public sealed class DebugSyncCheckCommand : BuilderUserCommand
    {
        private Dictionary<int, RTSSimObject> mBuildingsPlaced;
        private List<ProtoId> mActiveQuestIds;
        private List<ProtoId> mCompletedQuestIds;

        public DebugSyncCheckCommand()
            : base()
        { }

        public DebugSyncCheckCommand(RTSBuilderSim sim)
        {
            // Copies the instance table into a new dictionary so later changes to the sim don't
            // alter the snapshot.
            mBuildingsPlaced = new Dictionary<int, RTSSimObject>(sim.InstanceTable.mIDTable);

            List<QuestInstance> activeQuestInstances = null;
            sim.QuestManager.GetActiveQuests(ref activeQuestInstances);
            // If GetActiveQuests leaves the list null, mActiveQuestIds stays null.
            if (activeQuestInstances != null)
            {
                mActiveQuestIds = activeQuestInstances.BFSelect(q => q.Proto.Id);
            }

            mCompletedQuestIds = new List<ProtoId>(sim.QuestManager.CompletedQuestIds);
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
        }

        private void CompareProtoIds(List<ProtoId> client, List<ProtoId> server, string name, List<string> errors)
        {
            // Null lists count as empty, so a null list and an empty list match.
            client = client ?? new List<ProtoId>(0);
            server = server ?? new List<ProtoId>(0);
            bool succeeded = client.Count == server.Count;
            // Order-sensitive: the update step compares position i and then advances. Example:
            // client [A,B] and server [A,C] have equal counts, index 0 matches, index 1 does not,
            // the loop stops and the error lists both sides.
            for (int i = 0; succeeded && i < client.Count; succeeded = client[i] == server[i], i++) { }
            if (!succeeded)
            {
                errors.Add(string.Format("{0} don't match\n  client: {1}\n  server:{2}", 
                    name, 
                    client.BFSelect(i => i.ToString()).Join(", "),
                    server.BFSelect(i => i.ToString()).Join(", ")));
            }
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);

            // Written in a fixed order with no version number before them; Load must read the
            // dictionary and both lists in this same order.
            registry.WriteDictionary(writer, mBuildingsPlaced);
            registry.WriteList(writer, mActiveQuestIds);
            registry.WriteList(writer, mCompletedQuestIds);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);

            mBuildingsPlaced = registry.ReadDictionary<int, RTSSimObject>(reader, false, null);
            mActiveQuestIds = registry.ReadList<ProtoId>(reader, true, null);
            mCompletedQuestIds = registry.ReadList<ProtoId>(reader, true, null);
        }
    }
}
