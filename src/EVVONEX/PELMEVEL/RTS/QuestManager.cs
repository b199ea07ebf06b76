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
    public sealed partial class QuestManager : IRegisteredSerializable
    {
        private const ushort cVersion = 2;

        public RTSBuilderSim mSimulation;

        private List<QuestInstance> mActiveQuests = new List<QuestInstance>();
        private List<ProtoId> mCompletedQuestIds = new List<ProtoId>();
        private bool mIsFTUEComplete;
        private ProtoId mChosenFTUEGod = ProtoId.Null;

        /// <summary>
        /// The multiplayer tutorial has run.
        /// </summary>
        public bool HasDoneMultiplayerJitt;

        /// <summary>
        /// Feed types the finished quests suggest sharing, until the client acknowledges them.
        /// </summary>
        public List<ProtoId> mSuggestGameFeeds = new List<ProtoId>();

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

        public List<ProtoId> CompletedQuestIds
        {
            get { return mCompletedQuestIds; }
        }

        /// <summary>
        /// The god whose temple the player took while the FTUE ran, or Null.
        /// </summary>
        public ProtoId ChosenFTUEGod
        {
            get { return mChosenFTUEGod; }
        }

        /// <summary>
        /// Fills quests with the active quests; it stays null when there are none.
        /// </summary>
        public void GetActiveQuests(ref List<QuestInstance> quests)
        {
            for (int i = 0; i < mActiveQuests.Count; i++)
            {
                if (quests == null)
                {
                    quests = new List<QuestInstance>();
                }

                quests.Add(mActiveQuests[i]);
            }
        }

        public bool IsQuestCompleted(ProtoId questId)
        {
            return mCompletedQuestIds.Contains(questId);
        }

        /// <summary>
        /// The active quest of this id; with includeReadyToClaim, also one done and waiting to be
        /// claimed.
        /// </summary>
        public QuestInstance GetInstance(ProtoId questId, bool includeReadyToClaim = true)
        {
            for (int i = 0; i < mActiveQuests.Count; i++)
            {
                if (mActiveQuests[i].QuestId.Equals(questId) && (includeReadyToClaim || !mActiveQuests[i].Completed))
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
            if (!mIsFTUEComplete && evt.Fields[0] == "templeChange")
            {
                foreach (ProtoGod god in RTSData.LoadedData.GetProtoInstances<ProtoGod>())
                {
                    if (god.TempleProtoBuildingName == evt.Fields[1])
                    {
                        mChosenFTUEGod = god.Id;
                    }
                }
            }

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
            ApplyCompletionEffects(proto);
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

            SuggestGameFeedDefinition suggest = instance.Proto.SuggestGameFeedOnCompletion;
            if (suggest != null && suggest.FeedType != null && !mSuggestGameFeeds.Contains(suggest.FeedType.Id))
            {
                mSuggestGameFeeds.Add(suggest.FeedType.Id);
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
            ResetDailyQuestsOnNewDay();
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
                    ApplyActivationEffects(quest);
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
        /// A shared feed completes the quest the feed type is shown on.
        /// </summary>
        public void CompleteQuestForFeed(ProtoFeedType feed)
        {
            ProtoQuest quest = feed.ShowOnQuest.Proto as ProtoQuest;
            if (quest == null || IsQuestCompleted(quest.Id))
            {
                return;
            }

            QuestInstance instance = GetInstance(quest.Id);
            if (instance == null)
            {
                instance = new QuestInstance(quest);
                mActiveQuests.Add(instance);
            }

            if (!instance.Completed)
            {
                CompleteQuest(instance);
            }

            UpdateActiveQuests();
        }

        /// <summary>
        /// The timed check: active quests marked for periodic updates are checked again (their
        /// requirements can hold without an event), then new quests are looked for.
        /// </summary>
        public void ApplyPeriodicUpdate()
        {
            for (int i = 0; i < mActiveQuests.Count; i++)
            {
                QuestInstance instance = mActiveQuests[i];
                if (!instance.Completed && instance.Proto != null && instance.Proto.ForcePeriodicUpdate && instance.IsComplete(mSimulation))
                {
                    CompleteQuest(instance);
                }
            }

            CheckForQuestsToActivate();
        }

        /// <summary>
        /// Checks every active quest, then looks for new ones.
        /// </summary>
        public void RunUpdates()
        {
            UpdateActiveQuests();
        }

        /// <summary>
        /// A quest that needs a dialog open loses its progress when that dialog closes unfinished.
        /// </summary>
        public void OnRequiredDialogClosed(string dialogName)
        {
            for (int i = 0; i < mActiveQuests.Count; i++)
            {
                QuestInstance instance = mActiveQuests[i];
                if (!instance.Completed && instance.Proto != null && instance.Proto.RequiredOpenDialog == dialogName)
                {
                    instance.ResetCounters();
                }
            }
        }

        /// <summary>
        /// Starts the running FTUE steps over: their counters and the UX steps passed are cleared.
        /// </summary>
        public void ResetSubQuestProgress()
        {
            for (int i = 0; i < mActiveQuests.Count; i++)
            {
                QuestInstance instance = mActiveQuests[i];
                if (!instance.Completed && instance.Proto != null && (instance.Proto.IsFTUE || instance.Proto.IsJitftue))
                {
                    instance.ResetCounters();
                }
            }

            mUXLogicNodePassed.Clear();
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
            writer.Write(mChosenFTUEGod);
            writer.Write(HasDoneMultiplayerJitt);
            writer.WriteList(mSuggestGameFeeds);
            writer.WriteCount(mUXLogicNodePassed.Count);
            foreach (int uid in mUXLogicNodePassed)
            {
                writer.Write7BitEncodedInt32(uid);
            }

            SaveScreenState(writer);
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
                mChosenFTUEGod = reader.Read<ProtoId>();
                HasDoneMultiplayerJitt = reader.ReadBoolean();
                mSuggestGameFeeds = reader.ReadList(mSuggestGameFeeds);
                mUXLogicNodePassed.Clear();
                count = reader.ReadCount();
                for (int i = 0; i < count; i++)
                {
                    mUXLogicNodePassed.Add(reader.Read7BitEncodedInt32());
                }
            }

            if (version >= 2)
            {
                LoadScreenState(reader);
            }
        }
    }
}
