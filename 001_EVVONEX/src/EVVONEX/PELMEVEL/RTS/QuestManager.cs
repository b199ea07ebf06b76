using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// The player's quests: which are active, their counters fed by game events, which are done
    /// and waiting for their rewards to be claimed, which are finished, and the first-time
    /// (FTUE) progress.
    /// </summary>
    public sealed class QuestManager : IRegisteredSerializable
    {
        private const ushort cVersion = 1;

        public RTSBuilderSim mSimulation;

        private List<QuestInstance> mActiveQuests = new List<QuestInstance>();
        private List<ProtoId> mCompletedQuestIds = new List<ProtoId>();
        private bool mIsFTUEComplete;

        /// <summary>
        /// Uids of the UX logic nodes the client reported as passed.
        /// </summary>
        public HashSet<int> mUXLogicNodePassed = new HashSet<int>();

        public bool IsFTUEComplete
        {
            get { return mIsFTUEComplete; }
        }

        /// <summary>
        /// A just-in-time FTUE quest is active and not done.
        /// </summary>
        public bool AnyJitFTUEBlockers
        {
            get
            {
                for (int i = 0; i < mActiveQuests.Count; i++)
                {
                    if (mActiveQuests[i].Proto != null && mActiveQuests[i].Proto.IsJitftue && !mActiveQuests[i].Completed)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public bool IsQuestCompleted(ProtoId questId)
        {
            return mCompletedQuestIds.Contains(questId);
        }

        public QuestInstance GetInstance(ProtoId questId)
        {
            for (int i = 0; i < mActiveQuests.Count; i++)
            {
                if (mActiveQuests[i].QuestId.Equals(questId))
                {
                    return mActiveQuests[i];
                }
            }

            return null;
        }

        public bool IsQuestReadyToBeClaimed(ProtoId questId)
        {
            QuestInstance instance = GetInstance(questId);
            return instance != null && instance.Completed;
        }

        /// <summary>
        /// A game event: every active quest counts it, then the quests are checked.
        /// </summary>
        public void OnEventFired(EventDescription evt)
        {
            for (int i = 0; i < mActiveQuests.Count; i++)
            {
                if (!mActiveQuests[i].Completed)
                {
                    mActiveQuests[i].CountEvent(evt);
                }
            }

            UpdateActiveQuests();
        }

        /// <summary>
        /// Marks the active quests whose requirements now hold as done, then activates the quests
        /// this opens.
        /// </summary>
        public void UpdateActiveQuests()
        {
            for (int i = 0; i < mActiveQuests.Count; i++)
            {
                QuestInstance instance = mActiveQuests[i];
                if (!instance.Completed && instance.Proto != null && instance.IsComplete(mSimulation))
                {
                    CompleteQuest(instance);
                }
            }

            mActiveQuests.RemoveAll(q => q.Completed && q.RewardsToGrantOnCompletion.Count == 0 && mCompletedQuestIds.Contains(q.QuestId));
            CheckForQuestsToActivate();
        }

        /// <summary>
        /// A done quest rolls its completion rewards, to be claimed; without rewards it is finished
        /// at once.
        /// </summary>
        private void CompleteQuest(QuestInstance instance)
        {
            instance.Completed = true;
            ProtoQuest proto = instance.Proto;
            if (proto.CompleteFTUEOnCompletion)
            {
                mIsFTUEComplete = true;
            }

            ProtoRandomTable table = proto.RewardsToGrantOnCompletionId.IsNotNull ? proto.RewardsToGrantOnCompletionId.Proto as ProtoRandomTable : null;
            List<RandomItemResult> rewards = table != null ? mSimulation.Roll(table) : null;
            if (rewards != null)
            {
                instance.RewardsToGrantOnCompletion.AddRange(rewards);
            }

            if (instance.RewardsToGrantOnCompletion.Count == 0)
            {
                Finish(instance);
            }
        }

        private void Finish(QuestInstance instance)
        {
            if (!mCompletedQuestIds.Contains(instance.QuestId))
            {
                mCompletedQuestIds.Add(instance.QuestId);
            }

            RTSBuilderEvents.SimEventQuestMessage(mSimulation, false, instance.QuestId);
        }

        /// <summary>
        /// Grants the rolled rewards of a done quest and finishes it.
        /// </summary>
        public void ClaimQuestReward(ProtoId questId)
        {
            QuestInstance instance = GetInstance(questId);
            if (instance == null || !instance.Completed)
            {
                return;
            }

            Dictionary<string, object> details = new Dictionary<string, object>();
            details.Add("category", RTSBuilderSim.transactionType.Other);
            List<RandomItemResult> granted = new List<RandomItemResult>();
            for (int i = 0; i < instance.RewardsToGrantOnCompletion.Count; i++)
            {
                mSimulation.GrantItem(instance.RewardsToGrantOnCompletion[i], ref granted, details);
            }

            instance.RewardsToGrantOnCompletion.Clear();
            mActiveQuests.Remove(instance);
            Finish(instance);
            CheckForQuestsToActivate();
        }

        /// <summary>
        /// Activates each quest not yet active or finished whose required quests are finished and
        /// whose activation requirements hold, granting its activation rewards.
        /// </summary>
        public void CheckForQuestsToActivate()
        {
            bool activated = true;
            while (activated)
            {
                activated = false;
                foreach (ProtoQuest quest in RTSData.LoadedData.GetProtoInstances<ProtoQuest>())
                {
                    if (quest.Deleted || IsQuestCompleted(quest.Id) || GetInstance(quest.Id) != null || !CanActivate(quest))
                    {
                        continue;
                    }

                    QuestInstance instance = new QuestInstance(quest);
                    mActiveQuests.Add(instance);
                    activated = true;
                    RTSBuilderEvents.SimEventQuestMessage(mSimulation, true, quest.Id);

                    ProtoRandomTable table = quest.RewardsToGrantOnActivationId.IsNotNull ? quest.RewardsToGrantOnActivationId.Proto as ProtoRandomTable : null;
                    if (table != null)
                    {
                        List<RandomItemResult> granted = new List<RandomItemResult>();
                        mSimulation.RollAndGrant(table, ref granted, null);
                    }

                    if (instance.IsComplete(mSimulation))
                    {
                        CompleteQuest(instance);
                    }
                }
            }
        }

        private bool CanActivate(ProtoQuest quest)
        {
            if (quest.QuestIdsRequiredForActivation != null)
            {
                for (int i = 0; i < quest.QuestIdsRequiredForActivation.Count; i++)
                {
                    if (!IsQuestCompleted(quest.QuestIdsRequiredForActivation[i]))
                    {
                        return false;
                    }
                }
            }

            return quest.ActivationRequirementsNode == null || quest.ActivationRequirementsNode.IsNodeComplete(mSimulation, null);
        }

        /// <summary>
        /// Drops active quests whose proto is gone from the data.
        /// </summary>
        public void HandleQuestMigration()
        {
            mActiveQuests.RemoveAll(q => q.Proto == null || q.Proto.Deleted);
        }

        /// <summary>
        /// A new session finishes the quests that end on a restart, then checks the rest.
        /// </summary>
        public void OnSessionRestart()
        {
            for (int i = 0; i < mActiveQuests.Count; i++)
            {
                if (!mActiveQuests[i].Completed && mActiveQuests[i].Proto.CompleteOnSessionRestart)
                {
                    CompleteQuest(mActiveQuests[i]);
                }
            }

            UpdateActiveQuests();
        }

        public void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            writer.Write(cVersion);
            registry.WriteList(writer, mActiveQuests);
            writer.WriteCount(mCompletedQuestIds.Count);
            for (int i = 0; i < mCompletedQuestIds.Count; i++)
            {
                writer.Write(mCompletedQuestIds[i]);
            }

            writer.Write(mIsFTUEComplete);
            writer.WriteCount(mUXLogicNodePassed.Count);
            foreach (int uid in mUXLogicNodePassed)
            {
                writer.Write7BitEncodedInt32(uid);
            }
        }

        public void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            ushort version = reader.ReadVersion(cVersion);
            if (version >= 1)
            {
                mActiveQuests = registry.ReadList<QuestInstance>(reader) ?? new List<QuestInstance>();
                mCompletedQuestIds.Clear();
                int count = reader.ReadCount();
                for (int i = 0; i < count; i++)
                {
                    mCompletedQuestIds.Add(reader.Read<ProtoId>());
                }

                mIsFTUEComplete = reader.ReadBoolean();
                mUXLogicNodePassed.Clear();
                count = reader.ReadCount();
                for (int i = 0; i < count; i++)
                {
                    mUXLogicNodePassed.Add(reader.Read7BitEncodedInt32());
                }
            }
        }
    }
}
