using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// An active quest of the player: its counters, whether it is done, and the rewards rolled
    /// for it when it was done (granted when they are claimed).
    /// </summary>
    public sealed class QuestInstance : IRegisteredSerializable
    {
        private const ushort cVersion = 1;

        private ProtoId mQuestId = ProtoId.Null;
        private Dictionary<string, int> mCounters = new Dictionary<string, int>();

        public bool HasBeenViewed;
        public bool Completed;
        public List<RandomItemResult> RewardsToGrantOnCompletion = new List<RandomItemResult>();

        public QuestInstance()
        {
        }

        public QuestInstance(ProtoQuest proto)
        {
            mQuestId = proto.Id;
        }

        public ProtoQuest Proto
        {
            get { return mQuestId.Proto as ProtoQuest; }
        }

        public ProtoId QuestId
        {
            get { return mQuestId; }
        }

        public int GetCounter(string name)
        {
            int value;
            return mCounters.TryGetValue(name, out value) ? value : 0;
        }

        public bool IsCounterComplete(string name)
        {
            ProtoQuestCounter counter = Proto.GetProtoCounter(name);
            return counter != null && GetCounter(name) >= counter.TargetValue;
        }

        /// <summary>
        /// What a counter row shows: the counter's description and image, its count and target
        /// (empty texts and zeros for a counter the quest lacks).
        /// </summary>
        public void GetCounterInfo(string name, out string description, out string image, out int current, out int target)
        {
            ProtoQuestCounter counter = Proto != null ? Proto.GetProtoCounter(name) : null;
            description = counter != null ? (string)counter.Description : string.Empty;
            image = counter != null ? counter.Image : string.Empty;
            current = GetCounter(name);
            target = counter != null ? counter.TargetValue : 0;
        }

        /// <summary>
        /// Done when its completion requirements hold; a quest without them is done when every
        /// counter has reached its target.
        /// </summary>
        public bool IsComplete(RTSBuilderSim sim)
        {
            ProtoQuest proto = Proto;
            if (proto.CompletionRequirementsNode != null)
            {
                return proto.CompletionRequirementsNode.IsNodeComplete(sim, this);
            }

            if (proto.Counters == null)
            {
                return true;
            }

            for (int i = 0; i < proto.Counters.Count; i++)
            {
                if (!IsCounterComplete(proto.Counters[i].Name))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Counts an event on each counter it matches: by one, or by the quantity the event
        /// carries; a counter that uses the total takes the quantity as its value.
        /// </summary>
        public bool CountEvent(EventDescription evt)
        {
            ProtoQuest proto = Proto;
            bool counted = false;
            if (proto == null || proto.Counters == null)
            {
                return false;
            }

            for (int i = 0; i < proto.Counters.Count; i++)
            {
                ProtoQuestCounter counter = proto.Counters[i];
                int amount = counter.EventDesc.Matches(evt);
                if (amount <= 0)
                {
                    continue;
                }

                mCounters[counter.Name] = counter.UseTotal ? Math.Max(amount, GetCounter(counter.Name)) : GetCounter(counter.Name) + amount;
                counted = true;
            }

            return counted;
        }

        /// <summary>
        /// Sets every counter back to zero.
        /// </summary>
        public void ResetCounters()
        {
            mCounters.Clear();
        }

        public void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            writer.Write(cVersion);
            writer.Write(mQuestId);
            writer.WriteDictionary(mCounters);
            writer.Write(HasBeenViewed);
            writer.Write(Completed);
            registry.WriteList(writer, RewardsToGrantOnCompletion);
        }

        public void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            ushort version = reader.ReadVersion(cVersion);
            if (version >= 1)
            {
                mQuestId = reader.Read<ProtoId>();
                reader.ReadDictionary(out mCounters);
                HasBeenViewed = reader.ReadBoolean();
                Completed = reader.ReadBoolean();
                RewardsToGrantOnCompletion = registry.ReadList<RandomItemResult>(reader);
            }
        }
    }
}
