using System;
using EVVONEX.Server;

namespace EVVONEX.Session
{
    public partial class RTSSession
    {
        /// <summary>Mails the player a friend request; it becomes a friendship when accepted.</summary>
        public void SendFriendInvite(long bfid, Action<Response> callback)
        {
            Post("friend/invite", "SendFriendInvite", callback, "to", bfid);
        }

        /// <summary>Ends a friendship on both sides.</summary>
        public void RemoveFriend(long bfid, Action<Response> callback)
        {
            Post("friend/remove", "RemoveFriend", callback, "bfid", bfid);
        }
    }
}
