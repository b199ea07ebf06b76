using System;
using System.Collections.Generic;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed partial class RTSBuilderSim
    {
        #region PvP

        /// <summary>
        /// Sends what opponents see of this town to the server: trophies, level, temple level and,
        /// the first time or when asked, the town itself (base 64).
        /// </summary>
        public void PublishPvpState(bool immediate, bool includeTown)
        {
            Dictionary<string, object> state = new Dictionary<string, object>();
            state["trophies"] = GetResourceAmount(RTSResource.trophies).ToInt();
            state["level"] = GetPlayerLevel();
            state["temple_level"] = GetTempleLevel();
            state["immediate"] = immediate;
            if (includeTown || !PublishedTown)
            {
                state["town"] = SerializeToBase64();
                PublishedTown = true;
            }

            RaiseDependentAction("publish_pvp_state", state);
        }

        /// <summary>
        /// Grants the weekly reward of the leaderboard tier the last period ended in (the "tier"
        /// the server sent in the period results).
        /// </summary>
        public void ClaimPeriodRewardsFromSessionData()
        {
            Dictionary<string, object> results = GetSessionData<Dictionary<string, object>>("pvp_period_results", true);
            object tierValue;
            if (results == null || !results.TryGetValue("tier", out tierValue) || !(tierValue is long))
            {
                return;
            }

            ProtoLeaderboardTier tier = ProtoLeaderboardTier.GetProtoTierByNumber((int)(long)tierValue);
            ProtoRandomTable table = tier != null ? tier.WeeklyRewardTable.Proto as ProtoRandomTable : null;
            if (table == null)
            {
                return;
            }

            Dictionary<string, object> details = new Dictionary<string, object>();
            details.Add("category", transactionType.BattleRewardPVP);
            List<RandomItemResult> granted = new List<RandomItemResult>();
            RollAndGrant(table, ref granted, details);
        }

        #endregion
    }
}
