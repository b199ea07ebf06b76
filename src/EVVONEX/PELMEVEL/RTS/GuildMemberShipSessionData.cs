using System;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A player's guild membership as the server reports it in the session data.
    /// </summary>
    public sealed class GuildMemberShipSessionData
    {
        /// <summary>
        /// The server reports no guild.
        /// </summary>
        public static readonly GuildMemberShipSessionData NoGuild = new GuildMemberShipSessionData(-1);

        public GuildMemberShipSessionData(long gid)
        {
            GID = gid;
        }

        public long GID { get; private set; }
    }
}
