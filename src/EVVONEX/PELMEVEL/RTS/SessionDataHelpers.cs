using System;
using System.Collections.Generic;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Reads what the server put in the sim's session data.
    /// </summary>
    public static class SessionDataHelpers
    {
        public const string cGuildMembershipKey = "guild_membership";

        /// <summary>
        /// The guild membership the server sent for a player ("guild_membership", keyed by the
        /// BFID string, each entry holding a "gid"; none or a gid below 1 is no guild). False
        /// when the server sent nothing for the player; unless sessOptional, that is a fault.
        /// </summary>
        public static bool TryGetGuildMemebershipSessionData(RTSBuilderSim sim, long bfid, bool sessOptional, out GuildMemberShipSessionData data)
        {
            data = null;
            Dictionary<string, object> membership = sim.GetSessionData<Dictionary<string, object>>(cGuildMembershipKey);
            object entry;
            if (membership == null || !membership.TryGetValue(bfid.ToString(), out entry))
            {
                if (!sessOptional)
                {
                    BFDebug.Assert("No guild membership in the session data for {0}", bfid);
                }

                return false;
            }

            Dictionary<string, object> fields = entry as Dictionary<string, object>;
            object gid;
            if (fields != null && fields.TryGetValue("gid", out gid) && gid is long && (long)gid > 0)
            {
                data = new GuildMemberShipSessionData((long)gid);
            }
            else
            {
                data = GuildMemberShipSessionData.NoGuild;
            }

            return true;
        }
    }
}
