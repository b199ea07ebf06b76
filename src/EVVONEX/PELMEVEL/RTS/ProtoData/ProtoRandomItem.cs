/*
 * Defines the building blocks of weighted random loot. A ProtoRandomItem is one table entry. Its
 * roll band, either MinRange/MaxRange or the runtime dynamic band, decides whether a roll picks
 * it. Roll then appends one RandomItemResult with its proto, type, quantity, star and fusability
 * to the caller's list. ProtoRandomCardStarWeights turns a second roll into a card star from
 * per-star weights. DynamicRandomTable builds its ranges at runtime from a weight list and hands
 * the rolling to ProtoRandomTable. The first two types save and load field by field, in one fixed
 * order that Save and Load share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using System.Linq;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    //------------------------------------------------------------------------------
    // A generic random-loot-generating unit that can be used to define prototype ingredients
    public sealed class ProtoRandomItem : IStreamSerializable
    {
        // = ENUMS =====================================
        public enum ItemType
        {
            /// <summary>
            /// Zero value of the enum, so a fresh item, or a 0 read from data, counts as None.
            /// </summary>
            None,
            unit,
            building,
            card,
            card_rarity,
            table,
            resource,
            playerXp,
            godXp,
            chest
        }
        
        // = CONSTANTS =================================

        // = FIELDS ====================================

        public ItemType Type;
        /// <summary>
        /// The ProtoAs* properties cast the referenced Proto to a concrete class, so the
        /// prototype's kind has to match Type or the cast throws.
        /// </summary>
        public ProtoId ProtoId = ProtoId.Null;        
        public int ItemQtyMin;
        /// <summary>
        /// Int32.MinValue marks a fixed quantity: Roll then yields ItemQtyMin as it is instead of
        /// rolling between the two. Example: min 5 with max left unset gives 5 on every roll.
        /// </summary>
        public int ItemQtyMax = Int32.MinValue;
        
        /// <summary>
        /// The band of roll values that selects this item, as checked by IsRollInRange. Whether the
        /// top value is included depends on whether the parent table is weighted.
        /// </summary>
        public int MinRange;
        public int MaxRange;

        // Runtime values to roll in the lowest difficulty when the player has free chests pending
        internal bool DynamicExclusion;
        /// <summary>
        /// Read in place of MinRange/MaxRange when IsRollInRange gets checkDynamicRange true. Save
        /// does not write any of the dynamic fields, so they exist only at runtime.
        /// </summary>
        internal int DynamicMinRange;
        internal int DynamicMaxRange;

        public string Value = string.Empty; // for easier debugging, the identifier which identifies what this item is in raw data  
        /// <summary>
        /// Copied into every result. UsesStar limits its meaning to card and card_rarity items.
        /// </summary>
        public int Star = 1;           // if not 0, the Star value of the card that will be generated 
        public bool Unfusable;

        // Used when editing in Google Sheets 
        public int TableMultiplier = 1;

        // only used in RawData and only during RawDataImport.cs is the export phase, where we may rebalance the weights
        internal int RawDataWeight = -1;
        /// <summary>
        /// Save writes this list only when HasConditions is true, meaning it is non-null and
        /// non-empty. An empty list therefore loads back as null on a freshly constructed item.
        /// </summary>
        public List<ProtoRandomItemCondition> Conditions;

        // = FUNCTIONS =================================

        //------------------------------------------------------
        // Constructor
        public ProtoRandomItem()
        {
        }
        //------------------------------------------------------
        public bool HasConditions
        {
            get { return Conditions != null && Conditions.Count > 0; }
        }
        //------------------------------------------------------
        /// <param name="checkDynamicRange">If true, then this item has no sub-conditions, but uses the dynamic values instead  
        /// so we have a speed-up concept where we don't check the conditions when they won't match anyway</param>
        public bool IsRollInRange(bool isParentTableWeighted, int rollRange, out int minRange, out int maxRange, bool checkDynamicRange = false)
        {
            // The dynamic pair replaces the static pair both for the test and for the out values,
            // so callers get the band that was actually used.
            minRange = checkDynamicRange ? DynamicMinRange : MinRange;
            maxRange = checkDynamicRange ? DynamicMaxRange : MaxRange;
            if (rollRange < minRange)
            {
                return false;
            }
            // Weighted tables use a half-open band [min, max); unweighted ones use a closed band
            // [min, max]. Example: with min 10 and max 20, a roll of 20 fails when weighted and
            // passes when not; a roll of 9 fails either way.
            if (isParentTableWeighted)
            {
                return rollRange < maxRange;
            }
            return rollRange <= maxRange;
        }
        //------------------------------------------------------
        public void Roll(EVVONEX.Core.Random rand, List<RandomItemResult> results)
        {
            int rolledQty = 0;
            if (ItemQtyMax != int.MinValue)
            {
                // we have a min and max
                rolledQty = rand.Range(ItemQtyMin, ItemQtyMax);
            }
            else
            {
                // this item qty is not rolled
                rolledQty = ItemQtyMin;
            }
            // Appends exactly one result and never clears the list, so repeated rolls accumulate
            // in the caller's list.
            results.Add(new RandomItemResult(ProtoId, Type, rolledQty, Value, Star, Unfusable));
        }
        //------------------------------------------------------
        public bool RequiresProtoId
        {
            get
            {
                // True for every type that names a prototype through ProtoId. None, playerXp and
                // godXp fall through to false.
                switch (Type)
                {
                    case ItemType.unit:
                    case ItemType.building:
                    case ItemType.card:
                    case ItemType.card_rarity:
                    case ItemType.table:
                    case ItemType.resource:
                    case ItemType.chest:
                        return true;
                }
                return false;
            }
        }
        //------------------------------------------------------
        public bool UsesStar
        {
            get
            {
                return Type == ItemType.card || Type == ItemType.card_rarity;
            }
        }
        //------------------------------------------------------
        public ProtoId CardRarityId
        {
            get
            {
                // For a card, the rarity is read from the card prototype, which needs ProtoId to
                // resolve to a ProtoCard. For card_rarity the id itself is the rarity. Every other
                // type has none.
                if (Type == ItemType.card)
                {
                    ProtoCard card = ProtoAsCard;
                    return card.Rarity;
                }
                else if (Type == ItemType.card_rarity)
                {
                    return ProtoId;
                }
                return ProtoId.Null;
            }
        }
        //------------------------------------------------------
        public ProtoUnit ProtoAsUnit => (ProtoUnit)ProtoId.Proto;
        //------------------------------------------------------
        public ProtoBuilding ProtoAsBuilding => (ProtoBuilding)ProtoId.Proto;
        //------------------------------------------------------
        public ProtoCard ProtoAsCard => (ProtoCard)ProtoId.Proto;
        //------------------------------------------------------
        public ProtoCardRarity ProtoAsCardRarity => (ProtoCardRarity)ProtoId.Proto;
        //------------------------------------------------------
        public ProtoRandomTable ProtoAsRandomTable => (ProtoRandomTable)ProtoId.Proto;
        //------------------------------------------------------
        public ProtoResource ProtoAsResource => (ProtoResource)ProtoId.Proto;
        //------------------------------------------------------
        public ProtoChest ProtoAsChest => (ProtoChest)ProtoId.Proto;

        // = Save and Load =============================

        //------------------------------------------------------
        public void Save(BinaryWriter writer)
        {
            // Nothing tags the values, so Load must read them back in exactly this order; a new
            // field goes at the same spot in both methods.
            writer.Write7BitEncodedUInt32((uint)Type);
            writer.WriteId(Value);
            writer.Write(ProtoId);
            writer.WritePositiveInt32(ItemQtyMin);
            writer.WritePositiveInt32(ItemQtyMax);
            writer.WritePositiveInt32(MinRange);
            writer.WritePositiveInt32(MaxRange);
            writer.WritePositiveInt32(Star);
            writer.Write(Unfusable);
            writer.WriteNoneOrPositiveInt32(RawDataWeight);
            writer.WritePositiveInt32(TableMultiplier);
            // The flag lets Load skip the list entirely when there are no conditions.
            writer.Write(HasConditions);
            if (HasConditions)
            {
                writer.WriteList(Conditions);
            }
        }

        //------------------------------------------------------
        public void Load(BinaryReader reader)
        {
            Type = (ItemType)reader.Read7BitEncodedUInt32();
            Value = reader.ReadId();
            ProtoId = reader.Read<ProtoId>();
            ItemQtyMin = reader.ReadPositiveInt32();
            ItemQtyMax = reader.ReadPositiveInt32();
            MinRange = reader.ReadPositiveInt32();
            MaxRange = reader.ReadPositiveInt32();
            Star = reader.ReadPositiveInt32();
            Unfusable = reader.ReadBoolean();
            RawDataWeight = reader.ReadNoneOrPositiveInt32();
            TableMultiplier = reader.ReadPositiveInt32();
            bool hasConditions = reader.ReadBoolean();
            if (hasConditions)
            {
                Conditions = reader.ReadList(Conditions);
            }
        }

        // = OVERRIDES =================================
        //------------------------------------------------------
        public override string ToString()
        {
            // Example: a card item with quantities 1 and 3 prints as "card #[1, 3] " followed by
            // the proto's name. An item with a fixed quantity shows -2147483648 as the second
            // number.
            return String.Format("{0} #[{1}, {2}] {3}", Type, ItemQtyMin, ItemQtyMax, ProtoId.Name);
        }
    }

    //------------------------------------------------------------------------------
    // Represents star (aka rank) rarity weights for a single rarity
    // The star weight determines how likely a card's star value is. For example, 5-star cards are rarer than common 1-star cards.
    // Star weights may be different for each rarity. 
    public sealed class ProtoRandomCardStarWeights : IStreamSerializable
    {
        // = FIELDS ====================================
        public ProtoId CardRarityId;
        /// <summary>
        /// Weights are relative, not percentages. A star can come up only when its weight is above
        /// zero, which both HasStarWeight and GetStarForRoll check.
        /// </summary>
        public int Star1Weight;
        public int Star2Weight;
        public int Star3Weight;
        public int Star4Weight;
        public int Star5Weight;

        // = FUNCTIONS =================================

        //------------------------------------------------------
        // Constructor
        public ProtoRandomCardStarWeights()
        {
        }
        //------------------------------------------------------
        public int TotalWeight => Star1Weight + Star2Weight + Star3Weight + Star4Weight + Star5Weight;

        // = Save and Load =============================

        //------------------------------------------------------
        public void Save(BinaryWriter writer)
        {
            writer.Write(CardRarityId);
            writer.WritePositiveInt32(Star1Weight);
            writer.WritePositiveInt32(Star2Weight);
            writer.WritePositiveInt32(Star3Weight);
            writer.WritePositiveInt32(Star4Weight);
            writer.WritePositiveInt32(Star5Weight);
        }
        //------------------------------------------------------
        public void Load(BinaryReader reader)
        {
            CardRarityId = reader.Read<ProtoId>();
            Star1Weight = reader.ReadPositiveInt32();
            Star2Weight = reader.ReadPositiveInt32();
            Star3Weight = reader.ReadPositiveInt32();
            Star4Weight = reader.ReadPositiveInt32();
            Star5Weight = reader.ReadPositiveInt32();
        }
        //------------------------------------------------------
        public bool HasStarWeight(int cardStar)
        {
            // Only stars 1 to 5 exist here; any other value returns false.
            switch (cardStar)
            {
                case 1: return Star1Weight > 0;
                case 2: return Star2Weight > 0;
                case 3: return Star3Weight > 0;
                case 4: return Star4Weight > 0;
                case 5: return Star5Weight > 0;
            }
            return false;
        }
        //------------------------------------------------------
        public int GetStarForRoll(int rollResult)
        {
            // Each weight is compared to the roll as a running total. For example, weights 50
            // and 30 with a roll of 40 give star 1, and a roll of 60 gives star 2.
            if (Star1Weight > 0 && rollResult < Star1Weight)
            {
                return 1;
            }
            else if (Star2Weight > 0 && rollResult < Star1Weight + Star2Weight)
            {
                return 2;
            }
            else if (Star3Weight > 0 && rollResult < Star1Weight + Star2Weight + Star3Weight)
            {
                return 3;
            }
            else if (Star4Weight > 0 && rollResult < Star1Weight + Star2Weight + Star3Weight + Star4Weight)
            {
                return 4;
            }
            else if (Star5Weight > 0 && rollResult < TotalWeight)
            {
                // A star with zero weight is skipped even though the running sum still spans it,
                // and a roll at or above TotalWeight falls through to star 1. Example: weights 0,
                // 30, 0, 0, 0 with a roll of 10 give star 2, while a roll of 30 gives star 1
                // despite its zero weight.
                return 5;
            }

            // should not happen
            return 1;
        }
    }

    //------------------------------------------------------------------------------
    // A weighted random table that is built at runtime from a list of possible results
    public struct DynamicRandomTable<T>
    {
        // = FIELDS ====================================
        public List<int> Weights;
        /// <summary>
        /// The sum of Weights, unless the caller passed a non-negative total to the constructor;
        /// that value is then kept as given.
        /// </summary>
        public int TotalWeight;
        public List<int> MinRanges;
        public List<int> MaxRanges;
        public List<T> PossibleResults;
        public List<T> Results;                                                     // re-used between rolls

        // = FUNCTIONS =================================

        //------------------------------------------------------
        // Constructor
        public DynamicRandomTable(List<T> possibleResults, List<int> weights, int totalWeight = -1)
        {
            Weights = weights;
            TotalWeight = totalWeight;
            // A struct constructor has to assign every field before it can call an instance method
            // such as CalculateRanges. CalculateRanges then fills both range lists.
            MinRanges = MaxRanges = null;
            PossibleResults = possibleResults;
            Results = null;
            // A negative total, including the default -1, means it is computed from the weights.
            // Example: weights 5, 3 and 2 give 10.
            if (totalWeight < 0)
            {
                CalculateTotalWeight();
            }
            CalculateRanges();
        }
        //------------------------------------------------------
        public bool IsInvalid
        {
            // True when no weights were supplied, because CalculateRanges then leaves both range
            // lists null. TotalWeight is not part of this check.
            get { return Weights == null || MinRanges == null || MaxRanges == null || PossibleResults == null; }
        }
        //------------------------------------------------------
        public void CalculateTotalWeight()
        {
            if (Weights == null)
            {
                // With no weights, TotalWeight keeps whatever value the constructor stored.
                BFDebug.Assert("Weights != null");
                return;
            }
            TotalWeight = 0;
            for (int i = 0; i < Weights.Count; ++i)
            {
                TotalWeight += Weights[i];
            }
        }
        //------------------------------------------------------
        public void CalculateRanges()
        {
            if (Weights == null)
            {
                BFDebug.Assert("Weights != null");
                return;
            }
            ProtoRandomTable.CalculateRangesFromWeights(Weights, TotalWeight, out MinRanges, out MaxRanges);
        }
        //------------------------------------------------------
        public List<T> Roll(EVVONEX.Core.Random rand, int numRolls = 1, bool exclusive = false)
        {
            if (IsInvalid)
            {
                BFDebug.Assert("!IsInvalid");
                return null;
            }
            // Results is created on first use and cleared on later rolls, so the list returned by
            // one roll is emptied and refilled by the next; callers that need to keep a result
            // must copy it. Because this is a struct, a list created here stays only with the
            // instance Roll was called on.
            if (Results == null)
            {
                Results = new List<T>();
            }
            else
            {
                Results.Clear();
            }
            ProtoRandomTable.RandomRoll<T>(rand, PossibleResults, Results, TotalWeight, MinRanges, MaxRanges, numRolls, exclusive);
            return Results;
        }
    }
}
