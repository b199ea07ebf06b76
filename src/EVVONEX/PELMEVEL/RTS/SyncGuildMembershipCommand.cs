using EVVONEX.Core;
using EVVONEX.Core.Serialization;
using System.Collections.Generic;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// The user command used by the client to synchronize guild membership
    /// </summary>
    public class SyncGuildMembershipCommand : BuilderUserCommand
    {
        public SyncGuildMembershipCommand() : base() { }

        #region RequirementsMet
        /// <summary>
        /// Requires guild_membership session data holding an entry keyed by this player's BFID
        /// string.
        /// </summary>
        protected override bool BuilderRequirementsMet(
            RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            var requirementsAreMet = true;
            //Guild membership collected from commands issued to the server
            var membershipData = builderSim.GetSessionData<Dictionary<string, object>>("guild_membership");

            if (membershipData == null || !membershipData.ContainsKey(builderSim.Player.BFID.ToString()))
            {
                errors.ConditionallyAdd("session data does not have guild_membership for this player");
                requirementsAreMet = false;
            }

            return requirementsAreMet;
        }
        #endregion

        #region Execution
        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            GuildMemberShipSessionData commandSessionData;

            //Run from BuilderExecute not UserCommands, we make an exclusion in GetSessionData to make this okay.
            if (SessionDataHelpers.TryGetGuildMemebershipSessionData(builderSim, builderSim.Player.BFID, sessOptional: true, out commandSessionData))
            {
                // NoGuild means the server reports no membership, so the client drops its guild id
                // to -1 and records a leave.
                if (commandSessionData == GuildMemberShipSessionData.NoGuild)
                {
                    //Client thinks guild got deleted on the server?
                    builderSim.Player.GuildID = -1;
                    builderSim.SimStats.StoreLeaveGuild();
                }
                else if (builderSim.Player.GuildID != commandSessionData.GID)
                {
                    //Our membership on the server is out of sync with the client
                    builderSim.Player.GuildID = commandSessionData.GID;
                    builderSim.SimStats.StoreJoinGuild();
                }
            }
            else
            {
                // Reached only if the data vanished after the requirement check passed.
                BFDebug.Assert("session data does not have guild_membership for this player");
            }
        }
        #endregion
    }
}
