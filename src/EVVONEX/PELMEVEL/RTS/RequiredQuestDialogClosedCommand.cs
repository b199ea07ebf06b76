/*
 * When executed, this command passes the name of a closed dialog to the quest manager's
 * OnRequiredDialogClosed. Save writes the base data, then the version, then the name, and Load
 * reads them back in that same order, so the two methods must change together.
 */
using EVVONEX.Core;
using EVVONEX.Core.Serialization;
using System.IO;
using UnityEngine;

namespace EVVONEX.PELMEVEL.RTS {
    public sealed class RequiredQuestDialogClosedCommand : BuilderUserCommand {
        #region Fields

        /// <summary>
        /// Stays null after the parameterless constructor until Load sets it.
        /// </summary>
        private string mDialogName;

        private const ushort cVersion = 1;

        #endregion

        #region Constructors and Destructors

        public RequiredQuestDialogClosedCommand() {
        }

        public RequiredQuestDialogClosedCommand(string dialogName) {
            mDialogName = dialogName;
        }

        #endregion

        #region Functions

        protected override void BuilderExecute(RTSBuilderSim builderSim) {
            builderSim.QuestManager.OnRequiredDialogClosed(mDialogName);
        }

        #endregion

        #region Overrides

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer) {
            base.Save(registry, writer);
            writer.Write(cVersion);

            // BinaryWriter.Write(string) throws on null, so a command built without a name cannot
            // be saved.
            writer.Write(mDialogName);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader) {
            base.Load(registry, reader);
            var version = reader.ReadVersion(cVersion);

            // Version 1 is the first format that carries the name, and any later version still
            // reads it here.
            if (version >= 1) {
                mDialogName = reader.ReadString();
            }
        }

        #endregion
    }
}
