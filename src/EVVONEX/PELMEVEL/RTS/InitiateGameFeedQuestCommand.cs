/*
 * Completes the quest that a feed type is tied to. The command holds both the feed type's id and
 * its proto; only the id is saved, and Load resolves the proto again from it. The requirement
 * check walks from the feed type to its ShowOnQuest proto and refuses when any step is missing or
 * the quest is already completed, and execution lets the quest manager complete the quest for that
 * feed.
 */
using System;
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
    public sealed class InitiateGameFeedQuestCommand : BuilderUserCommand
    {
        /// <summary>
        /// Shared by three failures: no quest id, an id that is not a quest, and a quest already
        /// completed.
        /// </summary>
        private const string cErrorQuestComplete = "Cannot activate quest on feed type with no quest";
        private ProtoId FeedTypeId;
        private ProtoFeedType FeedType;

        private const ushort cVersion = 1;

        public InitiateGameFeedQuestCommand() : base() { }
        public InitiateGameFeedQuestCommand(ProtoFeedType feedType)
        {
            FeedTypeId = feedType.Id;
            FeedType = feedType;
        }

        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            // Reached when Load could not resolve the id to a feed type, or when the parameterless
            // constructor was used without Load.
            if (FeedType == null)
            {
                errors.Add("Feed Type is null");
                return false;
            }

            if (FeedType.ShowOnQuest.IsNull)
            {
                errors.Add(cErrorQuestComplete);
                return false;
            }

            // The as-cast gives null when the id resolves to something other than a ProtoQuest.
            ProtoQuest quest = FeedType.ShowOnQuest.Proto as ProtoQuest;
            if (quest == null)
            {
                errors.Add(cErrorQuestComplete);
                return false;
            }

            if (builderSim.QuestManager.IsQuestCompleted(quest.Id))
            {
                errors.Add(cErrorQuestComplete);
                return false;
            }

            return true;
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            builderSim.QuestManager.CompleteQuestForFeed(FeedType);
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);

            writer.Write(cVersion);
            writer.Write(FeedTypeId);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);

            ushort version = reader.ReadVersion(cVersion, null);

            // Read without checking the version, directly after it, matching the order Save uses.
            FeedTypeId = reader.Read<ProtoId>(default(ProtoId));
            // If the id names a proto that is not a ProtoFeedType, FeedType becomes null and the
            // requirement check fails.
            FeedType = FeedTypeId.Proto as ProtoFeedType;
        }
    }
}
