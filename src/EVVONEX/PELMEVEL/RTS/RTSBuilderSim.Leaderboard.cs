using System;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed partial class RTSBuilderSim
    {
        #region Leaderboard

        /// <summary>
        /// The leaderboard tier the player's trophies reach, or null with no tiers in the data.
        /// </summary>
        public ProtoLeaderboardTier GetProtoLeaderboardTier()
        {
            return ProtoLeaderboardTier.GetTierForTrophies(GetResourceAmount(RTSResource.trophies).ToInt());
        }

        /// <summary>
        /// The number of the tier the player's trophies reach, 0 with no tiers in the data.
        /// </summary>
        public int GetLeaderboardTier()
        {
            ProtoLeaderboardTier tier = GetProtoLeaderboardTier();
            return tier != null ? tier.Tier : 0;
        }

        #endregion
    }
}
