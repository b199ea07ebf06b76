using System.Collections.Generic;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    /// <summary>
    /// Player rank lookups of the loaded database, by XP.
    /// </summary>
    public sealed partial class ProtoDatabase
    {
        List<ProtoPlayerRank> mRanksByXp;

        /// <summary>
        /// Player ranks ordered by the XP they require (lowest first).
        /// </summary>
        List<ProtoPlayerRank> RanksByXp
        {
            get
            {
                if (mRanksByXp == null)
                {
                    var ranks = new List<ProtoPlayerRank>();
                    foreach (ProtoPlayerRank rank in GetProtoInstances<ProtoPlayerRank>())
                    {
                        ranks.Add(rank);
                    }
                    ranks.Sort((a, b) => a.RequiredXp != b.RequiredXp ? a.RequiredXp.CompareTo(b.RequiredXp) : a.Level.CompareTo(b.Level));
                    mRanksByXp = ranks;
                }
                return mRanksByXp;
            }
        }

        /// <summary>
        /// The highest rank whose required XP is reached; the first rank below it.
        /// </summary>
        public ProtoPlayerRank GetPlayerRankForXp(int xp)
        {
            var ranks = RanksByXp;
            if (ranks.Count == 0)
            {
                BFDebug.Assert("No player ranks loaded");
                return null;
            }

            var result = ranks[0];
            foreach (var rank in ranks)
            {
                if (rank.RequiredXp > xp)
                {
                    break;
                }
                result = rank;
            }
            return result;
        }

        /// <summary>
        /// The rank after the one reached with this XP, or null at the top rank.
        /// </summary>
        public ProtoPlayerRank GetNextPlayerRankForXp(int xp)
        {
            foreach (var rank in RanksByXp)
            {
                if (rank.RequiredXp > xp)
                {
                    return rank;
                }
            }
            return null;
        }

        /// <summary>
        /// The XP a player level requires; the top rank's when the level is beyond the ranks.
        /// </summary>
        public int GetMinXpForPlayerLevel(int level)
        {
            var ranks = RanksByXp;
            if (ranks.Count == 0)
            {
                BFDebug.Assert("No player ranks loaded");
                return 0;
            }

            foreach (var rank in ranks)
            {
                if (rank.Level >= level)
                {
                    return rank.RequiredXp;
                }
            }
            return ranks[ranks.Count - 1].RequiredXp;
        }
    }
}
