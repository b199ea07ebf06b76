/*
 * Describes a leaderboard tier loaded from a binary stream. A tier holds a trophy threshold,
 * matchmaking trophy bounds, instant gold and wood bonuses, reward table ids and a league category
 * id. Static helpers search all loaded tier instances to find the tier for a trophy count, a tier
 * by number, or the next tier above a count. Each instance can look up its league among the global
 * leagues by category id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using EVVONEX.Core.Localization;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [ProtoDataCategoryName("leaderboard_tier")]
    public sealed class ProtoLeaderboardTier : ProtoBase
    {
        public LocalizedString FriendlyName = LocalizedString.Uninitialized;
        public string Icon = string.Empty;
        public int Tier;
        public int TrophyMin;
        public int MatchmakingStartMaxTrophies;
        public int MatchmakingStartMinTrophies;
        public int MatchmakingAbsoluteMaxTrophies;
        public int MatchmakingAbsoluteMinTrophies;
        public int BonusInstantGold;
        public int BonusInstantWood;


        private List<ProtoId> mBattleChestTableIds = new List<ProtoId>();
        public int BattleTime;

        public ProtoId WeeklyRewardTable;

        public string CategoryId;
        public List<ProtoId> BattleChestTableIds
        {
            get { return mBattleChestTableIds; }
        }

        /// <summary>
        /// The stream order differs from the field order: icon, tier, trophy minimum, weekly reward
        /// table and category id come before the chest table list and the matchmaking bounds. This
        /// order must match the writer.
        /// </summary>
        public override void Load(BinaryReader reader)
        {
            base.Load(reader);

            FriendlyName.Load(reader);
            Icon = reader.ReadId();
            Tier = reader.Read7BitEncodedInt32();
            TrophyMin = reader.Read7BitEncodedInt32();
            WeeklyRewardTable = reader.Read<ProtoId>();
            CategoryId = reader.ReadString();

            mBattleChestTableIds = reader.ReadList(mBattleChestTableIds);
            MatchmakingAbsoluteMaxTrophies = reader.Read7BitEncodedInt32();
            MatchmakingAbsoluteMinTrophies = reader.Read7BitEncodedInt32();
            MatchmakingStartMaxTrophies = reader.Read7BitEncodedInt32();
            MatchmakingStartMinTrophies = reader.Read7BitEncodedInt32();
            BonusInstantGold = reader.Read7BitEncodedInt32();
            BonusInstantWood = reader.Read7BitEncodedInt32();
            BattleTime = reader.Read7BitEncodedInt32();
        }

        /// <summary>
        /// Picks the qualifying tier with the highest TrophyMin. A tier qualifies if its minimum is
        /// at most trophies or is zero, so a zero-minimum tier matches even negative counts. With
        /// tiers at 0, 100 and 300, 150 trophies gives the 100 tier. On equal minimums the first
        /// enumerated is kept, and with no tiers the result is null.
        /// </summary>
        public static ProtoLeaderboardTier GetTierForTrophies(int trophies)
        {
            ProtoLeaderboardTier tier = null;
            foreach (ProtoLeaderboardTier protoTier in RTSData.LoadedData.GetProtoInstances<ProtoLeaderboardTier>())
            {
                if (protoTier.TrophyMin <= trophies || protoTier.TrophyMin == 0)
                {
                    if (tier == null || protoTier.TrophyMin > tier.TrophyMin)
                    {
                        tier = protoTier;
                    }
                }
            }
            return tier;
        }

        /// <summary>
        /// Returns the first tier whose number matches, or null.
        /// </summary>
        public static ProtoLeaderboardTier GetProtoTierByNumber(int num)
        {
            foreach (ProtoLeaderboardTier protoTier in RTSData.LoadedData.GetProtoInstances<ProtoLeaderboardTier>())
            {
                if (protoTier.Tier == num)
                {
                    return protoTier;
                }
            }
            return null;
        }

        public static ProtoLeaderboardTier ReturnNextTierForTrophies(int trophies)
        {
            ProtoLeaderboardTier nextTier = null;
            // Returns the tier with the lowest nonzero TrophyMin above trophies, regardless of
            // the order in which the instances are enumerated, or null if there is none.
            foreach (ProtoLeaderboardTier protoTier in RTSData.LoadedData.GetProtoInstances<ProtoLeaderboardTier>())
            {
                // With tiers at 0, 100 and 300, 150 trophies gives the 300 tier and 300 trophies
                // gives null.
                if ((protoTier.TrophyMin > trophies) && (protoTier.TrophyMin != 0) && (nextTier == null || protoTier.TrophyMin < nextTier.TrophyMin))
                {
                    nextTier = protoTier;
                }
            }
            return nextTier;
        }

        /// <summary>
        /// Matches each league's Id against CategoryId and returns null if none matches.
        /// </summary>
        public ProtoLeaderboardLeague GetLeague()
        {
            foreach (ProtoLeaderboardLeague league in RTSData.ProtoGlobals.LeaderboardLeagues)
            {
                if (league.Id == CategoryId)
                {
                    return league;
                }
            }
            return null;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property,
        AllowMultiple = false)]
    [Conditional("UNITY_EDITOR")]
    [Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public sealed class ProtoLeaderboardTierReferenceAttribute : ProtoDataReferenceAttribute
    {
    }
}
