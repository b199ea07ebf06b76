/*
 * Claims the reward of one quest, identified by a ProtoId carried in the command. The requirement
 * check asks the quest manager whether that quest is ready to be claimed and records the id in an
 * error message if not. Execution claims the reward and then refreshes which battles are unlocked.
 * The id is saved after the version and read back for version 1 and later.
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
    public sealed class ClaimQuestRewardCommand : BuilderUserCommand
    {
        private const ushort cVersion = 1;

        /// <summary>
        /// Stays ProtoId.Null when the parameterless constructor is used, until Load fills it.
        /// </summary>
        private ProtoId mProtoId = ProtoId.Null;

        public ClaimQuestRewardCommand()
            : base()
        { }

        public ClaimQuestRewardCommand(ProtoId id)
        {
            mProtoId = id;
        }

        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            bool retval = builderSim.QuestManager.IsQuestReadyToBeClaimed(mProtoId);
            if (!retval)
            {
                errors.ConditionallyAdd(string.Format("Quest not ready to be claimed. {0}", mProtoId), true);
            }

            return retval;
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            builderSim.QuestManager.ClaimQuestReward(mProtoId);
            // Runs after the claim so the battle unlock refresh sees the state the claim left
            // behind.
            builderSim.UpdateUnlockedBattles();
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);

            writer.Write(cVersion);
            writer.Write(mProtoId);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);

            ushort version = reader.ReadVersion(cVersion, null);

            if (version >= 1)
            {
                // Read in the same position Save wrote it, right after the version.
                mProtoId = reader.Read<ProtoId>(default(ProtoId));
            }
        }
    }
}
