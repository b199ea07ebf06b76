/*
 * Passes a UI or game event, given as an EventDescription, to the quest manager's OnEventFired.
 * BuilderRequirementsMet accepts the command only when the description's first field exactly
 * matches one of a fixed list of event names, and any other name rejects it. The description is
 * saved through the type registry after the base data and the version.
 */
using EVVONEX.Core;
using EVVONEX.Core.Serialization;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace EVVONEX.PELMEVEL.RTS {
    public sealed class UxTrackClickCommand : BuilderUserCommand {
        /// <summary>
        /// Null after the parameterless constructor until Load reads it, and the requirement check
        /// indexes its Fields, so it must be set before that check runs.
        /// </summary>
        private EventDescription mEventDescription;

        #region Fields

        private const ushort cVersion = 1;

        #endregion

        #region Constructors and Destructors

        public UxTrackClickCommand() {
        }

        public UxTrackClickCommand(EventDescription ed) {
            mEventDescription = ed;
        }

        public UxTrackClickCommand(string domain, string kingdom, string phylum, string family) {
            mEventDescription = new EventDescription(domain, kingdom, phylum, family);
        }

        #endregion

        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null) {
            // The string switch compares exactly and is case-sensitive, so "uiClick" passes while
            // "UIClick" falls through to false.
            switch (mEventDescription.Fields[0]) {
                case "social_follow":
                case "invite_guild":
                case "uninvite_guild":
                case "accept_guild_invite":
                case "decline_guild_invite":
                case "kick_guild":
                case "battle_action":
                case "join_guild":
                case "uiClick":
                case "tapGroundNearTarget":
                case "tapGroundAwayFromTarget":
                case "unitKilled":
                case "bldgSelect":
                case "returnFromBattle":
                case "view_replay":
                case "following":
                case "followers":
                case "leave_guild":
                case "battle_star":
                case "godPowerCharged":
                case "uiBattleLoaded":
                case "openCardPack":
                case "rewardCardFlip":
                case "uiDialogShown":
                case "nameChange":
                case "titleDismiss":
                case "selectSharedCardDialog":
                case "battleResultsFinished":
                case "fuseTempleTooLow":
                case "questMessageClose":
                case "enterScoutMode":
                case "enterPVE":
                    return true;
            }
            return false;
        }

        #region Functions

        protected override void BuilderExecute(RTSBuilderSim builderSim) {
            builderSim.QuestManager.OnEventFired(mEventDescription);
        }

        #endregion

        #region Overrides

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer) {
            base.Save(registry, writer);
            writer.Write(cVersion);
            // Written through the registry rather than the BinaryWriter, so Load must read it with
            // registry.Read at the same position.
            registry.Write(writer, mEventDescription);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader) {
            base.Load(registry, reader);
            var version = reader.ReadVersion(cVersion);

            if (version >= 1) {
                mEventDescription = registry.Read<EventDescription>(reader);
            }
        }

        #endregion
    }
}
