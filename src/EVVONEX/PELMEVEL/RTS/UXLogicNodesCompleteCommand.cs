/*
 * Four builder commands that drive quest progression through the simulation's quest manager. They
 * replace the set of passed UX logic nodes and re-evaluate quests, check for quests to activate,
 * or reset sub-quest progress for a quest flagged IsFTUE or IsJitftue. Each command saves the base
 * data, then a version, then its own payload, and Load reads them back in the same order.
 */
using EVVONEX.Core;
using EVVONEX.Core.Serialization;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class UXLogicNodesCompleteCommand : BuilderUserCommand
    {
        #region Fields

        /// <summary>
        /// Kept as a set, but saved as a list and rebuilt into a set on Load.
        /// </summary>
        private HashSet<int> mNodes;

        private const ushort cVersion = 1;

        #endregion

        #region Constructors and Destructors

        public UXLogicNodesCompleteCommand()
        {
        }

        /// <summary>
        /// Stores the caller's set by reference, so later changes to it by the caller change what
        /// gets executed and saved.
        /// </summary>
        public UXLogicNodesCompleteCommand(HashSet<int> nodes)
        {
            this.mNodes = nodes;
        }

        #endregion

        #region Functions

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            var questManager = builderSim.QuestManager;
            // Clearing before the union replaces the passed-node set rather than adding to it. For
            // example, passed {1,2} with mNodes {2,3} becomes {2,3}.
            questManager.mUXLogicNodePassed.Clear();
            questManager.mUXLogicNodePassed.UnionWith(mNodes);

            // Active quests are updated against the new node set first, and then quests that may
            // now activate are checked.
            questManager.UpdateActiveQuests();
            questManager.CheckForQuestsToActivate();
        }

        #endregion

        #region Overrides

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);
            writer.Write(cVersion);

            // The set is copied into a list for the list writer. HashSet enumeration order is not
            // specified, so the saved order may vary between runs.
            writer.WriteList(new List<int>(mNodes));
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);
            var version = reader.ReadVersion(cVersion);

            if (version >= 1)
            {
                var tempList = new List<int>();
                reader.ReadList(tempList);
                // Duplicates in the read list collapse here, so [4,4,7] becomes {4,7}.
                mNodes = new HashSet<int>(tempList);
            }
        }

        #endregion
    }

    public sealed class CheckForQuestsToActivateCommand : BuilderUserCommand
    {
        #region Fields

        private const ushort cVersion = 1;

        #endregion

        #region Constructors and Destructors

        public CheckForQuestsToActivateCommand()
        {
        }

        #endregion

        #region Functions

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            builderSim.QuestManager.CheckForQuestsToActivate();
        }

        #endregion

        #region Overrides

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);
            writer.Write(cVersion);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);
            var version = reader.ReadVersion(cVersion);
        }

        #endregion
    }

    public sealed class ResetQuestlineCommand : BuilderUserCommand
    {
        #region Fields

        /// <summary>
        /// BuilderExecute calls ResetSubQuestProgress without this id, so the id only gates the
        /// command through BuilderRequirementsMet.
        /// </summary>
        private ProtoData.ProtoId mQuestToReset;

        private const ushort cVersion = 1;

        #endregion

        #region Constructors and Destructors

        public ResetQuestlineCommand()
        {
        }

        public ResetQuestlineCommand(ProtoData.ProtoId questToReset)
        {
            mQuestToReset = questToReset;
        }

        #endregion

        #region Functions
        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            // The check fails when the id does not resolve to a ProtoQuest, and also when the
            // quest has neither flag set. The errors lists are not filled in either case.
            if (!(mQuestToReset.Proto is ProtoData.ProtoQuest quest))
                return false;
            if (!quest.IsFTUE && !quest.IsJitftue)
                return false;
            return true;
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            builderSim.QuestManager.ResetSubQuestProgress();
        }

        #endregion

        #region Overrides

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);
            writer.Write(cVersion);
            writer.Write<ProtoData.ProtoId>(mQuestToReset);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);
            var version = reader.ReadVersion(cVersion);

            if (version >= 1)
            {
                // The default ProtoId argument only tells the generic Read which type to read.
                mQuestToReset = reader.Read(default(ProtoData.ProtoId));
            }
        }

        #endregion
    }
}
