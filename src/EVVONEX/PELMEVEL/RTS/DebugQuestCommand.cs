/*
 * Debug quest command that carries one DebugActions choice and a restart flag. Its requirement
 * check always passes and its execute body is empty, so the two fields exist here only as
 * serialized data, written after the base command's data.
 */
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class DebugQuestCommand : BuilderUserCommand
    {
        /// <summary>
        /// Saved as its integer value, so reordering or inserting members changes which action
        /// older saved commands load as.
        /// </summary>
        public enum DebugActions
        {
            CompleteCurrentFTUEQuest,
            CompleteCurrentProgressQuest,
            CompleteFTUE,
            CompleteFTUEAndJitFTUE,
            ResetQuests,
            ResetGameFeedQuests,
            Sandbox
        }

        private DebugActions mAction;
        /// <summary>
        /// Defaults to true, so a command built with the parameterless constructor keeps true until
        /// Load.
        /// </summary>
        private bool Restart = true;
        private const ushort cVersion = 1;

        public DebugQuestCommand(): base()
        {
        }

        public DebugQuestCommand(DebugActions action, bool restart = true): this()
        {
            mAction = action;
            Restart = restart;
        }

        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            return true;
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);

            writer.Write(cVersion);
            // The action is written first, then the flag; Load must read them in this order.
            writer.Write7BitEncodedInt32((int)mAction);
            writer.Write((bool)Restart);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);

            ushort ver = reader.ReadVersion(cVersion);

            // Data older than version 1 leaves the defaults: the first action and restart true.
            if (ver >= 1)
            {
                mAction = (DebugActions)reader.Read7BitEncodedInt32();
                Restart = reader.ReadBoolean();
            }
        }
    }
}
