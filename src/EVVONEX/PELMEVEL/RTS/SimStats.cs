/*
 * Keeps a player's running lifetime statistics for an RTSBuilderSim. Store methods add to int
 * counters, fixed-point resource totals and per-key dictionaries. Many of them then call
 * StatsLogPlayerSnapshot, which gathers live sim values such as rank, temple level, trophies and
 * building counts, together with these totals, into a dictionary keyed by stat name. Session
 * tracking shares the last-session fields between three methods: StoreLastSessionInfo records a
 * finished session only while mLastSessionId is null, and StatsLogLastSessionDuration clears it
 * again. Save writes every field in a fixed order after a version number; Load reads them back in
 * version-gated blocks, and PostDeserialize then reattaches the sim.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Implements IRegisteredSerializable through Save, Load and PostDeserialize, while the public
    /// Store and Increment methods feed the counters between saves.
    /// </summary>
    public sealed class SimStats : IRegisteredSerializable
    {
        /// <summary>
        /// Written first by Save and handed to ReadVersion by Load. A format change appends its
        /// writes at the end of Save, adds a matching version block at the end of Load and raises
        /// this value, so older saves still load with the newer fields left as they were.
        /// </summary>
        private const UInt16 cVersion = 18; // increment every time format changes

        /// <summary>
        /// Source of every live value in StatsLogPlayerSnapshot. It stays null after the
        /// parameterless constructor until PostDeserialize sets it, and a null sim makes the
        /// snapshot assert and return.
        /// </summary>
        private RTSBuilderSim mSim;

        private string mSessionId;
        private DateTime mSessionStartTime;

        /// <summary>
        /// Copy of the previous session taken by StoreLastSessionInfo. A non-null mLastSessionId
        /// blocks further copies until StatsLogLastSessionDuration clears it.
        /// </summary>
        private string mLastSessionId;
        private DateTime mLastSessionStartTime;
        private DateTime mLastSessionFinalActionTime;

        /// <summary>
        /// Sum, in whole seconds, of every session length captured by StoreLastSessionInfo.
        /// </summary>
        private int mTotalSessionLength;
        private int mTotalSessions;
        /// <summary>
        /// Raised by StoreThisSessionInfo when a new session starts on a different calendar day
        /// than mLastSessionStartTime.
        /// </summary>
        private int mUniqueLogInDays;

        private int mNumPVPBattlesFought;
        private int mNumPVEBattlesFought;
        private int mNumPVPBattlesWon;
        private int mNumPVEBattlesWon;

        private int mGemsSpentOnSpeedUps;

        private int mGemsPurchased;

        private int mTotalGiftsPurchased;
        private int mTotalGiftsGiven;
        private int mTotalGiftsReceived;
        private int mTotalGiftsClaimedByOthers;

        /// <summary>
        /// Total of the amounts passed to StoreIAPPurchase; mIAPTransactionCnt counts the calls
        /// separately, whatever the amount.
        /// </summary>
        private FixedPointNumber mIAPCurrencySpent;
        private int mIAPTransactionCnt;

        private int mTotalCardsCollected;
        private int mTotalXPUsed;
        private int mTotalChestsOpened;
        private int mTotalFriendCardsUsed;
        private int mTotalThanksReceived;
        private int mTotalGamefeedLikes;
        private int mTotalGamefeedShared;
        private int mTotalCardsFused;
        private int mTotalConsumableCardsUsed;

        private int mTotalFindPVPOpponents;

        private int mTotalGuildsCreated;
        private int mTotalGuildsJoined;
        private int mTotalGuildsLeave;
        private int mTotalGuildChatSent;

        /// <summary>
        /// One running estimated-booking sum for each currency string passed to
        /// StoreIAPEstimatedBooking.
        /// </summary>
        private Dictionary<string, FixedPointNumber> mIAPEstimatedBooking = new Dictionary<string, FixedPointNumber>();

        /// <summary>
        /// Exposed as the same instance through PurchaseQuantities and saved and loaded as a whole
        /// dictionary from version 17 on.
        /// </summary>
        private Dictionary<string, int> mPurchaseQuantities = new Dictionary<string, int>();

        private FixedPointNumber mTotalGoldCollected = FixedPointNumber.Zero;
        private FixedPointNumber mTotalGoldConsumed = FixedPointNumber.Zero;

        private FixedPointNumber mTotalWoodCollected = FixedPointNumber.Zero;
        private FixedPointNumber mTotalWoodConsumed = FixedPointNumber.Zero;

        private FixedPointNumber mTotalFoodCollected = FixedPointNumber.Zero;
        private FixedPointNumber mTotalFoodConsumed = FixedPointNumber.Zero;

        private FixedPointNumber mTotalGemsConsumed = FixedPointNumber.Zero;

        private FixedPointNumber mTotalAetherCollected = FixedPointNumber.Zero;
        private FixedPointNumber mTotalAetherConsumed = FixedPointNumber.Zero;

        private FixedPointNumber mTotalGloryConsumed = FixedPointNumber.Zero;
        private FixedPointNumber mTotalGloryCollected = FixedPointNumber.Zero;

        /// <summary>
        /// Counters advanced by IncrementMarketID and IncrementGiftSessionID, stored as 64-bit
        /// values in the version 15 and 16 blocks.
        /// </summary>
        private long mMarketID;
        private long mGiftSessionID;

        public static bool ServerLoggingEnabled = false;

        /// <summary>
        /// ConditionalAttribute removes every call to these overloads, argument evaluation
        /// included, unless UNITY_EDITOR or SERVER_WRAPPER is defined; when compiled in, they do
        /// nothing while ServerLoggingEnabled is false.
        /// </summary>
        [Conditional("UNITY_EDITOR"), Conditional("SERVER_WRAPPER")]
        private static void LogServer(string format, params object[] args)
        {
            if (ServerLoggingEnabled)
            {
            }
        }

        [Conditional("UNITY_EDITOR"), Conditional("SERVER_WRAPPER")]
        private static void LogServer(string message)
        {
            if (ServerLoggingEnabled)
            {
            }
        }

        /// <summary>
        /// Creates the unit dictionary with ProtoId.Comparer but leaves mSim null, so an object
        /// made this way needs PostDeserialize before any snapshot.
        /// </summary>
        public SimStats()
        {
            mUnitsTakenToBattle = new Dictionary<ProtoId, int>(ProtoId.Comparer);
        }
        /// <summary>
        /// Chains to the parameterless constructor so the unit dictionary exists before the sim is
        /// attached.
        /// </summary>
        public SimStats(RTSBuilderSim sim) : this()
        {
            mSim = sim;
        }

        public int NumPVPBattlesFought { get { return mNumPVPBattlesFought; } }

        public int GemsPurchased { get { return mGemsPurchased; } }

        public int TotalGiftsPurchased { get { return mTotalGiftsPurchased; } }
        public int TotalGiftsGiven { get { return mTotalGiftsGiven; } }
        public int TotalGiftsReceived { get { return mTotalGiftsReceived; } }
        public int TotalGiftsClaimedByOthers { get { return mTotalGiftsClaimedByOthers; } }

        public FixedPointNumber IAPCurrencySpent { get { return mIAPCurrencySpent; } }
        public int IAPTransactionCnt { get { return mIAPTransactionCnt; } }

        /// <summary>
        /// Returns the stored dictionary itself, so changes made by callers are what Save later
        /// writes.
        /// </summary>
        public Dictionary<string, FixedPointNumber> IAPEstimatedBooking { get { return mIAPEstimatedBooking; } }

        public Dictionary<string, int> PurchaseQuantities { get { return mPurchaseQuantities; } }

        public int TotalCardsCollected { get { return mTotalCardsCollected; } }
        public int TotalXPUsed { get { return mTotalXPUsed; } }
        public int TotalChestsOpened { get { return mTotalChestsOpened; } }
        public int TotalFriendCardsUsed { get { return mTotalFriendCardsUsed; } }
        public int TotalThanksReceived { get { return mTotalThanksReceived; } }
        public int TotalGamefeedLikes { get { return mTotalGamefeedLikes; } }
        public int TotalGamefeedShared { get { return mTotalGamefeedShared; } }
        public int TotalCardsFused { get { return mTotalCardsFused; } }
        public int TotalConsumableCardsUsed { get { return mTotalConsumableCardsUsed; } }

        public FixedPointNumber TotalGoldCollected { get { return mTotalGoldCollected; } }
        public FixedPointNumber TotalGoldConsumed { get { return mTotalGoldConsumed; } }
        public FixedPointNumber TotalWoodCollected { get { return mTotalWoodCollected; } }
        public FixedPointNumber TotalWoodConsumed { get { return mTotalWoodConsumed; } }
        public FixedPointNumber TotalFoodCollected { get { return mTotalFoodCollected; } }
        public FixedPointNumber TotalFoodConsumed { get { return mTotalFoodConsumed; } }
        public FixedPointNumber TotalGemsConsumed { get { return mTotalGemsConsumed; } }
        public FixedPointNumber TotalAetherCollected { get { return mTotalAetherCollected; } }
        public FixedPointNumber TotalAetherConsumed { get { return mTotalAetherConsumed; } }
        public FixedPointNumber TotalGloryConsumed { get { return mTotalGloryConsumed; } }
        public FixedPointNumber TotalGloryCollected { get { return mTotalGloryCollected; } }

        public int TotalFindPVPOpponents { get { return mTotalFindPVPOpponents; } }

        public int TotalGuildsCreated { get { return mTotalGuildsCreated; } }
        public int TotalGuildsJoined { get { return mTotalGuildsJoined; } }
        public int TotalGuildsLeave { get { return mTotalGuildsLeave; } }
        public int TotalGuildChatSent { get { return mTotalGuildChatSent; } }

        public long MarketID { get { return mMarketID; } }
        public long GiftSessionID { get { return mGiftSessionID; } }

        public string SessionId { get { return mSessionId; } }
        public DateTime SessionStartTime { get { return mSessionStartTime; } }
        public int TotalSessions { get { return mTotalSessions; } }

        public void StoreJoinGuild() { mTotalGuildsJoined++; }
        public void StoreCreateGuild() { mTotalGuildsCreated++; }
        public void StoreLeaveGuild() { mTotalGuildsLeave++; }

        public void StoreCardsFused(int numCards) { mTotalCardsFused += numCards; }

        public void IncrementMarketID() { mMarketID++; }
        public void IncrementGiftSessionID() { mGiftSessionID++; }

        /// <summary>
        /// Adds to the collected total for gold, wood, food, aether or glory. Any other RTSResource
        /// value, trophies among them, is ignored, and no snapshot is taken here.
        /// </summary>
        public void StoreAddResource(RTSResource type, FixedPointNumber amount)
        {
            switch(type)
            {
                case RTSResource.gold: mTotalGoldCollected += amount; break;
                case RTSResource.wood: mTotalWoodCollected += amount; break;
                case RTSResource.food: mTotalFoodCollected += amount; break;
                case RTSResource.aether: mTotalAetherCollected += amount; break;
                case RTSResource.glory: mTotalGloryCollected += amount; break;
                default: break;
            }
        }

        /// <summary>
        /// Mirrors StoreAddResource for spending, with the same five types and the same silent skip
        /// of every other type.
        /// </summary>
        public void StoreConsumeResource(RTSResource type, FixedPointNumber amount)
        {
            switch(type)
            {
                case RTSResource.gold: mTotalGoldConsumed += amount; break;
                case RTSResource.wood: mTotalWoodConsumed += amount; break;
                case RTSResource.food: mTotalFoodConsumed += amount; break;
                case RTSResource.aether: mTotalAetherConsumed += amount; break;
                case RTSResource.glory: mTotalGloryConsumed += amount; break;
                default: break;
            }
        }

        /// <summary>
        /// Captures the running session as the last session, given the time of its final action.
        /// Example: a start of 10:00:00 and a final action at 10:05:30 add 330 to
        /// mTotalSessionLength. Convert.ToInt32 rounds the double seconds and throws
        /// OverflowException beyond int range.
        /// </summary>
        public void StoreLastSessionInfo(DateTime finalActionTime)
        {
            // A capture that StatsLogLastSessionDuration has not yet cleared stays in place, and
            // this call leaves it alone.
            if (mLastSessionId != null)
            {
                return;
            }

            // Zero ticks is the default DateTime, meaning StoreThisSessionInfo has not set a
            // start. A final action at or before the start would give a zero or negative length.
            if (finalActionTime <= mSessionStartTime ||
                mSessionStartTime.Ticks == 0)
            {
                return;
            }

            mLastSessionId = mSessionId;
            mLastSessionStartTime = mSessionStartTime;
            mLastSessionFinalActionTime = finalActionTime;

            // When the session id is null, mLastSessionId stays null, so no length is added and
            // the first guard will not block a later call.
            if (mSessionId != null)
            {
                mTotalSessionLength += Convert.ToInt32((mLastSessionFinalActionTime - mLastSessionStartTime).TotalSeconds);
            }
        }

        /// <summary>
        /// Begins a new session. Call StoreLastSessionInfo before this, because this overwrites the
        /// id and start time that it copies.
        /// </summary>
        public void StoreThisSessionInfo(DateTime now, string sessionId)
        {
            mSessionId = sessionId;
            mSessionStartTime = now;
            mTotalSessions++;

            // Compares against the previous session's start. Two sessions on day-of-year 45 of one
            // year count one day, while day 45 of the next year counts again. When nothing has
            // been captured, mLastSessionStartTime is the default DateTime in year 1, so the first
            // session counts.
            if (mSessionStartTime.DayOfYear != mLastSessionStartTime.DayOfYear ||
                mSessionStartTime.Year != mLastSessionStartTime.Year)
            {
                mUniqueLogInDays++;
            }
        }

        /// <summary>
        /// Counts the search and then takes a player snapshot; many Store methods below follow this
        /// same increment-then-snapshot pattern.
        /// </summary>
        public void StoreFindPVPOpponent()
        {
            mTotalFindPVPOpponents++;
            StatsLogPlayerSnapshot();
        }

        /// <summary>
        /// Feeds gems_speedup, which the snapshot taken right after reports.
        /// </summary>
        public void StoreGemExpenditure(int amount)
        {
            mGemsSpentOnSpeedUps += amount;

            StatsLogPlayerSnapshot();
        }

        public void StoreXPExpenditure(int amount)
        {
            mTotalXPUsed += amount;

            StatsLogPlayerSnapshot();
        }

        /// <summary>
        /// Unlike most of its neighbours, this updates the total without taking a snapshot.
        /// </summary>
        public void StoreCardsCollected(int amount)
        {
            mTotalCardsCollected += amount;
        }

        public void StoreChestsOpened(int amount)
        {
            mTotalChestsOpened += amount;

            StatsLogPlayerSnapshot();
        }

        public void StoreGemPurchase(int amount)
        {
            mGemsPurchased += amount;

            StatsLogPlayerSnapshot();
        }

        public void StoreGiftPurchased()
        {
            mTotalGiftsPurchased++;

            StatsLogPlayerSnapshot();
        }

        public void StoreGiftReceived()
        {
            mTotalGiftsReceived++;

            StatsLogPlayerSnapshot();
        }

        /// <summary>
        /// Adds a given count rather than one, unlike the other gift methods.
        /// </summary>
        public void StoreGiftClaimedByOthers(int amount)
        {
            mTotalGiftsClaimedByOthers += amount;

            StatsLogPlayerSnapshot();
        }

        public void StoreGiftSent()
        {
            mTotalGiftsGiven++;

            StatsLogPlayerSnapshot();
        }

        /// <summary>
        /// The amount goes into the fixed-point total while the count rises by one per call, so
        /// calls with 500 and 0 leave a total of 500 and a count of 2.
        /// </summary>
        public void StoreIAPPurchase(int amount)
        {
            mIAPCurrencySpent += amount;
            mIAPTransactionCnt++;

            StatsLogPlayerSnapshot();
        }

        /// <summary>
        /// Seeds a new currency with zero so the addition below has an entry to add to; a null
        /// currency makes the dictionary throw ArgumentNullException.
        /// </summary>
        public void StoreIAPEstimatedBooking(FixedPointNumber amount, string currency)
        {
            if(!mIAPEstimatedBooking.ContainsKey(currency))
            {
                mIAPEstimatedBooking.Add(currency, FixedPointNumber.Zero);
            }

            mIAPEstimatedBooking[currency] += amount;
        }

        public void StoreFriendCardUsed()
        {
            mTotalFriendCardsUsed++;

            StatsLogPlayerSnapshot();
        }

        public void StoreThankYouReceived(int numThanks)
        {
            mTotalThanksReceived += numThanks;

            StatsLogPlayerSnapshot();
        }

        public void StoreGamefeedLike()
        {
            mTotalGamefeedLikes++;

            StatsLogPlayerSnapshot();
        }

        public void StoreGamefeedShare()
        {
            mTotalGamefeedShared++;

            StatsLogPlayerSnapshot();
        }

        public void StoreConsumableCardsUsed()
        {
            mTotalConsumableCardsUsed++;

            StatsLogPlayerSnapshot();
        }

        /// <summary>
        /// Every battle type other than PVP is counted as PVE, and a win is counted only together
        /// with its fought battle.
        /// </summary>
        public void StoreBattleResults(RTSBattleInstanceData.BattleTypes type, bool won, RTSArmy army)
        {
            if (type == RTSBattleInstanceData.BattleTypes.PVP)
            {
                mNumPVPBattlesFought++;
                if (won)
                {
                    mNumPVPBattlesWon++;
                }
            }
            else
            {
                mNumPVEBattlesFought++;
                if (won)
                {
                    mNumPVEBattlesWon++;
                }
            }

            StatsLogPlayerSnapshot();
        }

        /// <summary>
        /// No snapshot follows this count.
        /// </summary>
        public void StoreGuildChatSent()
        {
            mTotalGuildChatSent++;
        }

        /// <summary>
        /// Closes the cycle that StoreLastSessionInfo starts: clearing mLastSessionId lets the next
        /// StoreLastSessionInfo record again. The assert expects the stored start time to be UTC.
        /// </summary>
        public void StatsLogLastSessionDuration()
        {
            if (mLastSessionId != null)
            {
                var seconds = Convert.ToInt32((mLastSessionFinalActionTime - mLastSessionStartTime).TotalSeconds);
                BFDebug.Assert(mLastSessionStartTime.Kind == DateTimeKind.Utc, "Session time is not UTC");

                mLastSessionId = null;
            }
        }

        /// <summary>
        /// Cuts the name at its last underscore: 'archer_3' gives 'archer' and 'a_b_2' gives 'a_b'.
        /// 'archer' and '_x' come back unchanged, because the index must be above zero.
        /// </summary>
        string TrimLevelFromName(string name)
        {
            int index = name.LastIndexOf('_');
            if (index > 0)
            {
                name = name.Substring(0, index);
            }
            return name;
        }

        /// <summary>
        /// Per-unit counts keyed by ProtoId, saved in the version 1 block and summed by base name
        /// in StatsLogPlayerSnapshot.
        /// </summary>
        Dictionary<ProtoId, int> mUnitsTakenToBattle;

        /// <summary>
        /// Builds a name-to-value dictionary of the current player state, with live values from
        /// mSim and lifetime counters from this object.
        /// </summary>
        public void StatsLogPlayerSnapshot()
        {
            // Without a sim none of the live values can be read, so the snapshot is skipped after
            // the assert.
            if (mSim == null)
            {
                BFDebug.Assert("StatsLogPlayerSnapshot: No sim set");
                return;
            }

            // Fallbacks mark missing data: bfid is -2 when there is no Player, level is -1 when no
            // rank matches the XP, and bldg_available is -1 when there is no CardManager.
            ProtoPlayerRank rank = RTSData.LoadedData.GetPlayerRankForXp(mSim.PlayerXp);
            var otherStatsDict = new Dictionary<string, object> {
                { "bfid", mSim.Player != null ? mSim.Player.BFID : -2 },
                { "level", rank != null ? rank.Level : -1 },
                { "hq_level", mSim.GetTempleLevel() },
                { "trophies", mSim.GetResourceAmount(RTSResource.trophies).ToInt() },
                { "patron", mSim.GetCurrentGodName() },
                { "sessions_length", mTotalSessionLength },
                { "sessions_count", mTotalSessions },
                { "sessions_days", mUniqueLogInDays },
                { "battles_fought_pvp", mNumPVPBattlesFought },
                { "battles_fought_pve", mNumPVEBattlesFought },
                { "battles_won_pvp", mNumPVPBattlesWon },
                { "battles_won_pve", mNumPVEBattlesWon },
                { "gems_speedup", mGemsSpentOnSpeedUps },
                { "gems_purchased", mGemsPurchased },
                { "bldg_available", mSim.CardManager != null ? mSim.CardManager.GetCountOfBuildingsAvailableToBuild(): -1 },
                { "bldg_all", mSim.GetBuildingCountWithTag(ProtoUnitTag.Building) },
                { "bldg_defenses", mSim.GetBuildingCountWithTag(ProtoUnitTag.Defense) },
                { "bldg_resources", mSim.GetBuildingCountWithTag(ProtoUnitTag.Resource) },
                { "bldg_temples", mSim.GetBuildingCountWithTag(ProtoUnitTag.Temple) },
                { "bldg_barracks", mSim.GetBuildingCountWithTag(ProtoUnitTag.Barracks) },
            };

            // record unit info all nice and neat like
            foreach (var kvp in mUnitsTakenToBattle)
            {
                // Levels of one unit share a key: 'archer_1' with 2 and 'archer_2' with 3 end as
                // units_used_archer with 5.
                string name = "units_used_" + TrimLevelFromName(kvp.Key.Name);
                if (otherStatsDict.ContainsKey(name))
                {
                    // The cast holds because every value under a units_used_ key is an int count
                    // added in this loop, and no fixed key above starts that way.
                    otherStatsDict[name] = (int) otherStatsDict[name] + kvp.Value;
                }
                else
                {
                    otherStatsDict.Add(name,kvp.Value);
                }
            }
        }

        /// <summary>
        /// Reattaches the sim after Load. A sim that is not an RTSBuilderSim leaves mSim null and
        /// triggers the assert, and later snapshots then return early.
        /// </summary>
        public void PostDeserialize(RTSSimulation sim)
        {
            mSim = sim as RTSBuilderSim;
            if (mSim == null)
            {
                BFDebug.Assert("mSim == null");
            }
        }

        /// <summary>
        /// The write order here is the format. Each group matches a version block in Load, read in
        /// the same order, so moving or removing a write shifts every later read.
        /// </summary>
        public void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            writer.Write(cVersion);

            writer.WriteId(mSessionId);
            writer.Write(mSessionStartTime);

            writer.WriteId(mLastSessionId);
            writer.Write(mLastSessionStartTime);
            writer.Write(mLastSessionFinalActionTime);

            writer.Write7BitEncodedInt32(mTotalSessionLength);
            writer.Write7BitEncodedInt32(mTotalSessions);
            writer.Write7BitEncodedInt32(mUniqueLogInDays);

            writer.Write7BitEncodedInt32(mNumPVPBattlesFought);
            writer.Write7BitEncodedInt32(mNumPVEBattlesFought);
            writer.Write7BitEncodedInt32(mNumPVPBattlesWon);
            writer.Write7BitEncodedInt32(mNumPVEBattlesWon);

            writer.Write7BitEncodedInt32(mGemsSpentOnSpeedUps);

            // Written inside the version 1 group, before gems purchased, because Load reads it at
            // the end of its version 1 block.
            writer.WriteDictionary(mUnitsTakenToBattle);

            writer.Write7BitEncodedInt32(mGemsPurchased);

            writer.Write7BitEncodedInt32(mTotalCardsCollected);
            writer.Write7BitEncodedInt32(mTotalXPUsed);
            writer.Write7BitEncodedInt32(mTotalChestsOpened);

            writer.Write(mIAPCurrencySpent);

            writer.Write7BitEncodedInt32(mTotalGiftsGiven);
            writer.Write7BitEncodedInt32(mTotalGiftsPurchased);
            writer.Write7BitEncodedInt32(mTotalGiftsReceived);

            writer.Write7BitEncodedInt32(mTotalGiftsClaimedByOthers);
            writer.Write7BitEncodedInt32(mTotalFriendCardsUsed);
            writer.Write7BitEncodedInt32(mTotalGamefeedShared);
            writer.Write7BitEncodedInt32(mTotalGamefeedLikes);
            writer.Write7BitEncodedInt32(mTotalConsumableCardsUsed);
            // Goes through the property, which returns mTotalThanksReceived; this is the single
            // version 7 value.
            writer.Write7BitEncodedInt32(TotalThanksReceived);
            writer.Write7BitEncodedInt32(mIAPTransactionCnt);

            writer.Write(mTotalGoldCollected);
            writer.Write(mTotalGoldConsumed);
            writer.Write(mTotalWoodCollected);
            writer.Write(mTotalWoodConsumed);
            writer.Write(mTotalFoodCollected);
            writer.Write(mTotalFoodConsumed);

            // Guild joins and gems consumed sit among the version 9 resource totals because Load's
            // version 9 block reads them there.
            writer.Write7BitEncodedInt32(mTotalGuildsJoined);

            writer.Write(mTotalGemsConsumed);
            writer.Write7BitEncodedInt32(mTotalFindPVPOpponents);
            writer.Write7BitEncodedInt32(mTotalCardsFused);
            writer.Write7BitEncodedInt32(mTotalGuildChatSent);

            writer.WriteDictionary(mIAPEstimatedBooking);

            writer.Write(mTotalAetherCollected);
            writer.Write(mTotalAetherConsumed);

            writer.Write7BitEncodedInt32(mTotalGuildsCreated);
            writer.Write7BitEncodedInt32(mTotalGuildsLeave);

            writer.Write7BitEncodedInt64(mMarketID);
            writer.Write7BitEncodedInt64(mGiftSessionID);

            writer.WriteDictionary(mPurchaseQuantities);

            writer.Write(mTotalGloryCollected);
            writer.Write(mTotalGloryConsumed);
        }

        /// <summary>
        /// Reads blocks in ascending version order, and a block is read only if the saved version
        /// reaches it, so later fields keep the values they held before Load. On a freshly
        /// constructed object, a version 12 save reads through mTotalGuildChatSent and leaves the
        /// booking dictionary empty, the aether and glory totals Zero and both IDs 0.
        /// </summary>
        public void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            // The returned version, not cVersion, decides which blocks below are read.
            UInt16 version = reader.ReadVersion(cVersion);

            if(version >= 1)
            {
                mSessionId = reader.ReadId();
                mSessionStartTime = reader.ReadDateTime();

                mLastSessionId = reader.ReadId();
                mLastSessionStartTime = reader.ReadDateTime();
                mLastSessionFinalActionTime = reader.ReadDateTime();

                mTotalSessionLength = reader.Read7BitEncodedInt32();
                mTotalSessions = reader.Read7BitEncodedInt32();
                mUniqueLogInDays = reader.Read7BitEncodedInt32();

                mNumPVPBattlesFought = reader.Read7BitEncodedInt32();
                mNumPVEBattlesFought = reader.Read7BitEncodedInt32();
                mNumPVPBattlesWon = reader.Read7BitEncodedInt32();
                mNumPVEBattlesWon = reader.Read7BitEncodedInt32();

                mGemsSpentOnSpeedUps = reader.Read7BitEncodedInt32();

                // The out argument replaces the dictionary made by the constructor with the one
                // read from the stream.
                reader.ReadDictionary(out mUnitsTakenToBattle);
            }

            if (version >= 2)
            {
                mGemsPurchased = reader.Read7BitEncodedInt32();
            }

            if (version >= 3)
            {
                mTotalCardsCollected = reader.Read7BitEncodedInt32();
                mTotalXPUsed = reader.Read7BitEncodedInt32();
                mTotalChestsOpened = reader.Read7BitEncodedInt32();
            }

            if(version >= 4)
            {
                mIAPCurrencySpent = reader.Read<FixedPointNumber>();
            }

            if (version >= 5)
            {
                mTotalGiftsGiven = reader.Read7BitEncodedInt32();
                mTotalGiftsPurchased = reader.Read7BitEncodedInt32();
                mTotalGiftsReceived = reader.Read7BitEncodedInt32();
            }

            if (version >= 6)
            {
                mTotalGiftsClaimedByOthers = reader.Read7BitEncodedInt32();
                mTotalFriendCardsUsed = reader.Read7BitEncodedInt32();
                mTotalGamefeedShared = reader.Read7BitEncodedInt32();
                mTotalGamefeedLikes = reader.Read7BitEncodedInt32();
                mTotalConsumableCardsUsed = reader.Read7BitEncodedInt32();
            }

            if (version >= 7)
            {
                mTotalThanksReceived = reader.Read7BitEncodedInt32();
            }

            if (version >= 8)
            {
                mIAPTransactionCnt = reader.Read7BitEncodedInt32();
            }

            if(version >= 9)
            {
                mTotalGoldCollected = reader.Read<FixedPointNumber>();
                mTotalGoldConsumed = reader.Read<FixedPointNumber>();

                mTotalWoodCollected = reader.Read<FixedPointNumber>();
                mTotalWoodConsumed = reader.Read<FixedPointNumber>();

                mTotalFoodCollected = reader.Read<FixedPointNumber>();
                mTotalFoodConsumed = reader.Read<FixedPointNumber>();

                // Read at this position to match Save, even though it is a guild count inside the
                // resource block.
                mTotalGuildsJoined = reader.Read7BitEncodedInt32();
                mTotalGemsConsumed = reader.Read<FixedPointNumber>();
            }

            if(version >= 10)
            {
                mTotalFindPVPOpponents = reader.Read7BitEncodedInt32();
            }

            if (version >= 11)
            {
                mTotalCardsFused = reader.Read7BitEncodedInt32();
            }

            if (version >= 12)
            {
                mTotalGuildChatSent = reader.Read7BitEncodedInt32();
            }

            if (version >= 13)
            {
                reader.ReadDictionary(out mIAPEstimatedBooking);
            }

            if (version >= 14)
            {
                mTotalAetherCollected = reader.Read<FixedPointNumber>();
                mTotalAetherConsumed = reader.Read<FixedPointNumber>();

                mTotalGuildsCreated = reader.Read7BitEncodedInt32();
                mTotalGuildsLeave = reader.Read7BitEncodedInt32();
            }

            if (version >= 15)
            {
                mMarketID = reader.Read7BitEncodedInt64();
            }

            if (version >= 16)
            {
                mGiftSessionID = reader.Read7BitEncodedInt64();
            }
            if (version >= 17)
            {
                reader.ReadDictionary(out mPurchaseQuantities);
            }
            // Version 18 is the newest block and matches cVersion; the next format change adds a
            // version 19 block after this one.
            if (version >= 18)
            {
                mTotalGloryCollected = reader.Read<FixedPointNumber>();
                mTotalGloryConsumed = reader.Read<FixedPointNumber>();
            }
        }
    }
}
