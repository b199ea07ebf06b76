/*
 * Holds one temple-level row of game data, filled from a binary stream by Load and then read
 * through public fields and getters. The lookup methods scan every loaded ProtoTempleLevel from
 * RTSData.LoadedData in enumeration order and return the first match. Their answers therefore
 * depend on that order and not only on the Level values. Each field this class declares keeps its
 * initializer value until Load runs, and Load then sets every one of them from the stream.
 */
#region 

#endregion

using System;
using System.Runtime.CompilerServices;
using EVVONEX.Core.Math;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData {
    [ProtoDataCategoryName("temple_level")]
    public sealed class ProtoTempleLevel : ProtoBase {
        public ProtoId RewardId;

        public const int MaxTempleLevel = 12;

        public int Level;
        int mResourceCost;
        int mGoldCostRefreshOpponent;
        int mWoodCostRefreshOpponent;
        public FixedPointNumber ManaAvailableInBattle;
        public FixedPointNumber ManaInitialValue;
        public FixedPointNumber ManaAvailableInBuilder;
        int mGoldLossCap;
        int mWoodLossCap;
        int mXpReward;
        public int NumberOfCardsInDeck;
        public int NumberOfConsumableCardsInHand;
        public int ExpansionLimit;
        public int InteriorWallCap;
        public int MatchmakingStartMaxTemple;   // Represents the maximum level of temple an opponent may randomly match with
        public int MatchmakingStartMinTemple;   // Represents the minimum level of temple an opponent may randomly match with
        public int MatchmakingAbsoluteMaxTemple;   // Represents the maximum level of temple an opponent may be matched with
        public int MatchmakingAbsoluteMinTemple;   // Represents the minimum level of temple an opponent may be matched with
        public int BuildingLimit;

        /// <summary>
        /// Stays at cMaxResources until Load overwrites it with the integer read from the stream.
        /// </summary>
        RTSResource mResourceId = RTSResource.cMaxResources;
        public RTSResource AttackResource { get { return mResourceId; } }
        public int AttackCost { get { return mResourceCost; } }

        /// <summary>
        /// The 500 default holds only until Load, which always overwrites it.
        /// </summary>
        int mFoodCap = 500;
        public int FoodCap { get { return mFoodCap; } }
        public int GoldCostRefreshOpponent { get { return mGoldCostRefreshOpponent; } }
        public int WoodCostRefreshOpponent { get { return mWoodCostRefreshOpponent; } }
        public int GoldLossCap { get { return mGoldLossCap; } }
        public int WoodLossCap { get { return mWoodLossCap; } }
        public int XpReward { get { return mXpReward; } }

        /// <summary>
        /// Returns the Level of the first enumerated row whose ExpansionLimit exceeds this row's,
        /// or -1 when none does. For example, suppose this row has limit 3 and the rows enumerate
        /// with limits 2, 3 and 4 at levels 1, 2 and 3; the answer is then 3. The result is the
        /// next higher level only when rows enumerate in ascending Level.
        /// </summary>
        public int GetNextPlayerRankExpansionIncrease() {
            foreach (ProtoTempleLevel protoLevel in RTSData.LoadedData.GetProtoInstances<ProtoTempleLevel>()) {
                if ((protoLevel.ExpansionLimit > ExpansionLimit)) {
                    return protoLevel.Level;
                }
            }
            return -1;
        }
        /// <summary>
        /// Returns the Level of the first enumerated row whose NumberOfCardsInDeck is strictly
        /// greater than lockSlot, or -1 when no row qualifies. For example, with lockSlot 2 the
        /// first row holding 3 or more cards wins.
        /// </summary>
        public static int GetBattleDeckSlotUnlockRank(int lockSlot) {
            foreach (ProtoTempleLevel protoLevel in RTSData.LoadedData.GetProtoInstances<ProtoTempleLevel>()) {
                if ((protoLevel.NumberOfCardsInDeck > lockSlot)) {
                    return protoLevel.Level;
                }
            }
            return -1;
        }

        /// <summary>
        /// Linear scan that returns null when no row has that Level; if several rows share a Level,
        /// the first one enumerated wins.
        /// </summary>
        public static ProtoTempleLevel GetLevel(int level) {
            foreach (ProtoTempleLevel testLevel in RTSData.LoadedData.GetProtoInstances<ProtoTempleLevel>()) {
                if (testLevel.Level == level) {
                    return testLevel;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the fields in a fixed stream order after the base fields, so any reorder,
        /// insertion or removal must match the writer or every later value is misread. The
        /// matchmaking values come absolute max and min before start max and min, which is not
        /// their declaration order.
        /// </summary>
        public override void Load(BinaryReader reader) {
            base.Load(reader);
            Level = reader.Read7BitEncodedInt32();
            RewardId = reader.Read<ProtoId>();
            mFoodCap = reader.Read7BitEncodedInt32();
            mResourceId = (RTSResource)reader.Read7BitEncodedInt32();
            mResourceCost = reader.Read7BitEncodedInt32();
            mGoldLossCap = reader.Read7BitEncodedInt32();
            mWoodLossCap = reader.Read7BitEncodedInt32();
            mXpReward = reader.Read7BitEncodedInt32();
            ManaAvailableInBattle = reader.Read<FixedPointNumber>();
            NumberOfCardsInDeck = reader.Read7BitEncodedInt32();
            NumberOfConsumableCardsInHand = reader.Read7BitEncodedInt32();
            ManaInitialValue = reader.Read<FixedPointNumber>();
            ExpansionLimit = reader.Read7BitEncodedInt32();
            InteriorWallCap = reader.Read7BitEncodedInt32();
            mGoldCostRefreshOpponent = reader.Read7BitEncodedInt32();
            mWoodCostRefreshOpponent = reader.Read7BitEncodedInt32();
            BuildingLimit = reader.Read7BitEncodedInt32();
            ManaAvailableInBuilder = reader.Read<FixedPointNumber>();
            MatchmakingAbsoluteMaxTemple = reader.Read7BitEncodedInt32();
            MatchmakingAbsoluteMinTemple = reader.Read7BitEncodedInt32();
            MatchmakingStartMaxTemple = reader.Read7BitEncodedInt32();
            MatchmakingStartMinTemple = reader.Read7BitEncodedInt32();
        }

    }

    /// <summary>
    /// Because the attribute class is marked Conditional, the compiler keeps its uses in metadata
    /// only when UNITY_EDITOR or BF_PROTO_RAWDATA_SERIALIZATION is defined.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    [System.Diagnostics.Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public sealed class ProtoTempleLevelReferenceAttribute : ProtoDataReferenceAttribute {
    }
}
