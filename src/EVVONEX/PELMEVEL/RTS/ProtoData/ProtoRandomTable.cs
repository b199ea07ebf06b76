/*
 * Rolls items from data-driven random tables. ProtoRandomTable holds a table's items, its
 * weighting mode and optional card caps and star weights, all read from a binary stream by Load.
 * Roll creates a RandomTableRoller, which sets its caps and star weights from the root table and
 * hands the table to a RandomItemsRoller struct. That struct rolls one table level at a time and
 * recurses into nested tables. Each hit goes back to the RandomTableRoller, which applies caps and
 * star rolls and appends a RandomItemResult to one shared Results list. Item fields such as
 * DynamicExclusion and DynamicMinRange are rewritten on the table's own item objects during every
 * roll, so they only mean something for the roll in progress.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using EVVONEX.Core;
using EVVONEX.Core.Localization;
using Random=EVVONEX.Core.Random;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    /// <summary>
    /// A table is weighted when TotalWeight is zero or more, and items are then picked by
    /// back-to-back ranges over their weights. Otherwise a value is drawn below MaxRoll and each
    /// item's IsRollInRange decides with the weighted flag off.
    /// </summary>
    [ProtoDataCategoryName("random_tables")]
    public sealed class ProtoRandomTable : ProtoBase
    {
        /// <summary>
        /// Default roll bound for unweighted tables, also used by RandomItemsRoller until a table
        /// sets its own MaxRoll.
        /// </summary>
        public const int cMaxRoll = 1000;

        public List<ProtoRandomItem> Items = new List<ProtoRandomItem>();
        public string Icon;
        /// <summary>
        /// Only read from data when the table is unweighted; weighted tables roll against
        /// TotalWeight instead.
        /// </summary>
        public int MaxRoll = cMaxRoll;
        /// <summary>
        /// When set, every item that passes its conditions is granted on each roll, with no range
        /// check and no cap test.
        /// </summary>
        public bool AllItemsGuaranteed;

        /// <summary>
        /// -1 marks the table as unweighted until Load reads a value.
        /// </summary>
        int mTotalWeight = -1;

        /// <summary>
        /// Cap counts keyed by proto id. RandomTableRoller.Roll copies them into per-roll caps
        /// keyed by the resolved card or rarity.
        /// </summary>
        Dictionary<ProtoId, int> mProtoCardAllowances = new Dictionary<ProtoId, int>(ProtoId.Comparer);
        Dictionary<ProtoId, int> mProtoCardRarityAllowances = new Dictionary<ProtoId, int>(ProtoId.Comparer);
        /// <summary>
        /// Star weight tables per card rarity; the entry under ProtoId.Null serves as the fallback
        /// for rarities without their own entry.
        /// </summary>
        Dictionary<ProtoId, ProtoRandomCardStarWeights> mProtoCardRarityStarWeights
            = new Dictionary<ProtoId, ProtoRandomCardStarWeights>(ProtoId.Comparer);

        /// <summary>
        /// Returns the same list object as Items, not a copy.
        /// </summary>
        public List<ProtoRandomItem> mItems { get { return Items; } }

        public bool IsWeighted { get { return mTotalWeight >= 0; } }
        public int TotalWeight { get { return mTotalWeight; } }

        public bool HasProtoCardAllowances { get { return mProtoCardAllowances != null && mProtoCardAllowances.Count > 0; } }
        public Dictionary<ProtoId, int> ProtoCardAllowances { get { return mProtoCardAllowances; } }

        public bool HasProtoCardRarityAllowances { get { return mProtoCardRarityAllowances != null && mProtoCardRarityAllowances.Count > 0; } }
        public Dictionary<ProtoId, int> ProtoCardRarityAllowances { get { return mProtoCardRarityAllowances; } }

        public Dictionary<ProtoId, ProtoRandomCardStarWeights> ProtoCardRarityStarWeights { get { return mProtoCardRarityStarWeights; } }
        public bool HasProtoCardRarityStarWeights { get { return mProtoCardRarityStarWeights != null && mProtoCardRarityStarWeights.Count > 0; } }

        /// <summary>
        /// Scans items in order. A chest item returns its chest. The first table item met ends the
        /// scan with the result of searching that table, even if that result is null. Returns null
        /// when neither kind appears.
        /// </summary>
        public ProtoChest GetFirstChestInTable()
        {
            for(int tryI = 0; tryI < Items.Count; ++tryI)
            {
                var item = Items[tryI];

                if (item.Type == ProtoRandomItem.ItemType.chest)
                {
                    return Items[tryI].ProtoAsChest;
                }
                else if (item.Type == ProtoRandomItem.ItemType.table)
                {
                    return item.ProtoAsRandomTable.GetFirstChestInTable();
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null for a table with no items. Otherwise a fresh RandomTableRoller collects the
        /// results, using sim.Rand when rand is null. With returnTables set, nested table items are
        /// reported as results instead of being rolled.
        /// </summary>
        public List<RandomItemResult> Roll(RTSBuilderSim sim, int numRolls = 1, bool exclusive = false, bool mustGetNumberOfItems = false, bool returnTables = false, Random rand = null)
        {
            if (exclusive)
            {
                Assert.Unimplemented("Exclusive rolling not yet implemented");
            }

            if (mustGetNumberOfItems)
            {
                Assert.Unimplemented("MustGetNumberOfItems not yet implemented");
            }

            if (Items == null || Items.Count == 0)
            {
                return null;
            }

            var roller = new RandomTableRoller(sim, rand);
            roller.ReturnTables = returnTables;
            roller.Roll(this, numRolls);
            return roller.Results;
        }

        /// <summary>
        /// Rolls the table, then replaces each chest result with the results of rolling that
        /// chest's own table once. That roll goes through this same method, so the returned list
        /// holds no chests. Returns null when the top table has no items.
        /// </summary>
        public List<RandomItemResult> RollThroughChests(RTSBuilderSim sim, int numRolls = 1, bool exclusive = false, bool mustGetNumberOfItems = false, bool returnTables = false, Random rand = null)
        {
            var results = Roll(sim, numRolls, exclusive, mustGetNumberOfItems, returnTables, rand);
            if (results == null) return null;

            // Walking backward means RemoveAt shifts no unvisited entry. The appended chest
            // results land past the current index, so they are never visited again.
            for (int tryI = results.Count - 1; tryI >= 0; --tryI)
            {
                if (results[tryI].Type == ProtoRandomItem.ItemType.chest)
                {
                    var chestResults = ((ProtoRandomTable)results[tryI].ProtoAsChest.ChestTableId.Proto).RollThroughChests(sim, 1, false, false, returnTables, rand);

                    results.RemoveAt(tryI);
                    if (chestResults != null) results.AddRange(chestResults);
                }
            }
            return results;
        }

        /// <summary>
        /// Turns weights into back-to-back ranges, each minimum being the previous maximum. For
        /// example, weights 3, 5, 2 give minimums 0, 3, 8 and maximums 3, 8, 10.
        /// </summary>
        public static void CalculateRangesFromWeights(List<int> weights, int totalWeight, out List<int> minRanges, out List<int> maxRanges)
        {
            minRanges = new List<int>();
            maxRanges = new List<int>();
            for (int tryI = 0; tryI < weights.Count; ++tryI)
            {
                var weight = weights[tryI];

                int min = 0;
                if (tryI > 0)
                {
                    min = maxRanges[tryI - 1];
                }

                minRanges.Add(min);

                var max = min + weight;
                maxRanges.Add(max);
            }
        }

        /// <summary>
        /// Draws numRolls values. For each value it adds to actualResults every entry whose range
        /// holds the value, with the minimum inclusive and the maximum exclusive, and then returns
        /// that same list. The range lists line up with possibleResults by position.
        /// </summary>
        internal static List<T> RandomRoll<T>(
            Random rand,
            List<T> possibleResults,
            List<T> actualResults,
            int totalWeight,
            List<int> minRanges,
            List<int> maxRanges,
            int numRolls = 1,
            bool exclusive = false)
        {
            // Exclusive means that the same thing cannot be rolled on more than once.
            var roller = exclusive ? new List<T>(possibleResults) : possibleResults;

            // So we don't have an infinite loop for exclusives
            bool canGenExclusive = true;
            // With more rolls than entries, the retry loop is skipped and every roll takes the
            // plain single-draw path.
            if (exclusive && numRolls > roller.Count)
            {
                canGenExclusive = false;
            }

            // do the rolling...
            for (int rollI = 0; rollI < numRolls; ++rollI)
            {
                int value = rand.Range(0, totalWeight);
                int beforeCount = actualResults.Count;

                // We may loop here
                if (exclusive && canGenExclusive)
                {
                    // Keeps drawing new values until this roll has added at least one entry.
                    while (beforeCount == actualResults.Count)
                    {
                        // go backwards so we can remove.
                        for (int tryToRoll = roller.Count - 1; tryToRoll >= 0; --tryToRoll)
                        {
                            // If in the range
                            if (value >= minRanges[tryToRoll] && value < maxRanges[tryToRoll])
                            {
                                actualResults.Add(roller[tryToRoll]);
                                if (exclusive)
                                {
                                    roller.RemoveAt(tryToRoll);
                                }
                            }
                        }
                        value = rand.Range(0, totalWeight);
                    }
                }
                else
                {
                    // go backwards so we can remove.
                    for (int tryToRoll = roller.Count - 1; tryToRoll >= 0; --tryToRoll)
                    {
                        // If in the range
                        if (value >= minRanges[tryToRoll] && value < maxRanges[tryToRoll])
                        {
                            actualResults.Add(roller[tryToRoll]);
                            if (exclusive)
                            {
                                roller.RemoveAt(tryToRoll);
                            }
                        }
                    }
                }
            }
            return actualResults;
        }

        /// <summary>
        /// Read order must match the stored layout: icon, total weight, items, MaxRoll (only for
        /// unweighted tables), the guarantee flag, then three dictionaries, each behind a presence
        /// flag.
        /// </summary>
        public override void Load(BinaryReader reader)
        {
            base.Load(reader);

            Icon = reader.ReadStringOrEmpty();
            // A none value leaves the total negative, which makes IsWeighted false and causes
            // MaxRoll to be read next.
            mTotalWeight = reader.ReadNoneOrPositiveInt32();
            reader.ReadList<ProtoRandomItem>(Items);
            if (!IsWeighted)
            {
                MaxRoll = reader.ReadPositiveInt32();
            }
            AllItemsGuaranteed = reader.ReadBoolean();

            // When a presence flag is false, the existing dictionary is left as it is.
            bool read = reader.ReadBoolean();
            if (read)
            {
                reader.ReadDictionary(out mProtoCardAllowances);
            }

            read = reader.ReadBoolean();
            if (read)
            {
                reader.ReadDictionary(out mProtoCardRarityAllowances);
            }

            read = reader.ReadBoolean();
            if (read)
            {
                // Keys are ProtoIds and values are star weight tables; the dictionary uses
                // ProtoId.Comparer like the field's initial value.
                mProtoCardRarityStarWeights = reader.ReadDictionary(r => r.Read(default(ProtoId)), r => r.Read<ProtoRandomCardStarWeights>(null), mProtoCardRarityStarWeights, ProtoId.Comparer);
            }
        }
    }

    /// <summary>
    /// Because of the Conditional attributes, uses of this attribute are only kept in metadata when
    /// UNITY_EDITOR or BF_PROTO_RAWDATA_SERIALIZATION is defined.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    [Conditional("UNITY_EDITOR")]
    [Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public sealed class ProtoRandomTableReferenceAttribute : ProtoDataReferenceAttribute
    {
    }

    /// <summary>
    /// Holds the state of one top-level roll: the random source, the player rank, the cap counts
    /// and star weights taken from the root table, and the Results list that every nested
    /// RandomItemsRoller adds to.
    /// </summary>
    public sealed class RandomTableRoller
    {
        /// <summary>
        /// Tracing state is static, so all rollers share one builder and one indent level. Roll
        /// clears the builder at its start and prints it at its end.
        /// </summary>
        public static bool TraceEnabled = false;
        public static System.Text.StringBuilder TraceBuilder = new System.Text.StringBuilder();
        static int gTraceIndent = 0;

        ProtoRandomCardStarWeights mDefaultRandomCardStarWeights;
        Dictionary<ProtoId, ProtoRandomCardStarWeights> mCardRarityToCardStarWeights;

        /// <summary>
        /// Adds no tabs while the indent is zero or below.
        /// </summary>
        public static void TraceAddIndention()
        {
            if(gTraceIndent <= 0) return;
            TraceBuilder.Append('\t', gTraceIndent);
        }

        public static void TraceIncreaseIndention()
        {
            ++gTraceIndent;
        }

        public static void TraceDecreaseIndention()
        {
            --gTraceIndent;
        }

        public static void TraceAddLine(string format, params object[] args)
        {
            TraceAddIndention();
            TraceBuilder.AppendFormat(format, args);
            TraceBuilder.AppendLine();
        }

        /// <summary>
        /// A null rand falls back to sim.Rand. PlayerRank is captured once, here.
        /// </summary>
        public RandomTableRoller(RTSBuilderSim sim, Random rand)
        {
            if (rand == null) rand = sim.Rand;

            Sim = sim;
            Rand = rand;
            PlayerRank = sim.PlayerRank;
            ReturnTables = false;
            Results = new List<RandomItemResult>();
        }

        public RTSBuilderSim Sim { get; private set; }
        public Random Rand { get; private set; }
        public ProtoPlayerRank PlayerRank { get; private set; }
        public bool ReturnTables { get; set; }
        public List<RandomItemResult> Results { get; private set; }

        /// <summary>
        /// Created lazily by AddAllowance. A null dictionary means no cap of that kind, and every
        /// test then passes.
        /// </summary>
        public Dictionary<ProtoCard, int> CardAllowances { get; private set; }
        public Dictionary<ProtoCardRarity, int> CardRarityAllowances { get; private set; }
        public ProtoRandomTable DebugRolledRandomTable { get; private set; }

        /// <summary>
        /// Sets up caps and star weights from the given table, then rolls it as the root level with
        /// a multiplier of 1.
        /// </summary>
        public void Roll(ProtoRandomTable table, int numRolls = 1)
        {
            DebugRolledRandomTable = table;

            if (TraceEnabled)
            {
                TraceBuilder.Length = 0;
                TraceAddLine("Created roller: Rand={0} PlayerRank={1}, Root={2}", Rand.CurrentSeed.ToString("X16"), PlayerRank.Name, DebugRolledRandomTable.Name);
            }

            if (table.HasProtoCardAllowances)
            {
                // Clears earlier caps so that a reused roller does not add the new counts on top
                // of old ones.
                if (CardAllowances != null) CardAllowances.Clear();
                foreach (var it in table.ProtoCardAllowances)
                {
                    var card = (ProtoCard)it.Key.Proto;
                    var count = it.Value;
                    AddAllowance(card, count);
                }
            }

            if (table.HasProtoCardRarityAllowances)
            {
                if (CardRarityAllowances != null) CardRarityAllowances.Clear();
                foreach (var it in table.ProtoCardRarityAllowances)
                {
                    var card = (ProtoCardRarity)it.Key.Proto;
                    var count = it.Value;
                    AddAllowance(card, count);
                }
            }

            if (table.HasProtoCardRarityStarWeights)
            {
                mCardRarityToCardStarWeights = table.ProtoCardRarityStarWeights;
                // The Null-keyed entry becomes the fallback for rarities that have no entry; it
                // stays null if the table has none.
                mCardRarityToCardStarWeights.TryGetValue(ProtoId.Null, out mDefaultRandomCardStarWeights);
            }

            var roller = new RandomItemsRoller(this, table, 1);
            roller.Roll(numRolls);

            DebugRolledRandomTable = null;

            if (TraceEnabled)
            {
                var message = TraceBuilder.ToString();
                Console.WriteLine(message);
            }
        }

        /// <summary>
        /// Turns one item hit into a result and returns whether a result was added.
        /// </summary>
        public bool RollItem(ProtoRandomItem item, bool guaranteed = false)
        {
            int itemQty = 0;

            // An ItemQtyMax of Int32.MinValue means there is no range, so ItemQtyMin is used.
            // Guaranteed items always use ItemQtyMin.
            if (!guaranteed && item.ItemQtyMax != Int32.MinValue)
            {
                itemQty = Rand.Range(item.ItemQtyMin, item.ItemQtyMax);
            }
            else
            {
                itemQty = item.ItemQtyMin;
            }

            if (guaranteed && itemQty == 0)
            {
                //here it is GUARANTEED, but 0 count - probably the max range was 0.
                //NOTE - This is actually a valid case. Ex: randomly adding 1 emblem only after winning against two consecutive tripple museums.
            }
            // A zero quantity adds nothing, even for guaranteed items.
            if (itemQty == 0)
            {
                return false;
            }

            // Caps are consumed even for guaranteed items, but a guaranteed item keeps its full
            // quantity. For other items, a quantity capped down to zero or below drops the hit.
            var count = DecrementAllowance(item, itemQty);
            if (guaranteed)
            {
                count = itemQty;
            }
            else if (count <= 0)
            {
                return false;
            }

            int itemStar = item.Star;
            
            // Only items flagged UsesStar roll their star; the rest keep item.Star.
            if (item.UsesStar)
            {
                var cardRarityId = item.CardRarityId;
                itemStar = RollCardStar(itemStar, cardRarityId);
            }

            var itemType = item.Type;
            var itemId = item.ProtoId;

            // A rarity item becomes one card picked at random from the loaded cards of that rarity
            // and keeps the rolled quantity. If the rarity has no cards, no result is added. Caps
            // were not applied to it, because DecrementAllowance only handles card items.
            if (itemType == ProtoRandomItem.ItemType.card_rarity)
            {
                var cardRarity = item.ProtoAsCardRarity;
                var rarityCards = RTSData.LoadedData.GetRarityCards(cardRarity);
                if (rarityCards == null || rarityCards.Count == 0) return false;

                var cardIndex = Rand.Range(0, rarityCards.Count);
                var card = rarityCards[cardIndex];
                itemType = ProtoRandomItem.ItemType.card;
                itemId = card.Id;
            }

            Results.Add(new RandomItemResult(itemId, itemType, count, item.Value, itemStar, item.Unfusable));
            return true;
        }

        /// <summary>
        /// Draws a star from the rarity's weight table, or from the Null-keyed default. It returns
        /// the defined star when the item has no rarity, when the root table had no star weights,
        /// or when neither table is found.
        /// </summary>
        private int RollCardStar(int definedCardStar, ProtoId cardRarityId)
        {
            if (cardRarityId.IsNull || mCardRarityToCardStarWeights == null) return definedCardStar;
            ProtoRandomCardStarWeights starWeightTable;
            if (!mCardRarityToCardStarWeights.TryGetValue(cardRarityId, out starWeightTable))
            {
                starWeightTable = mDefaultRandomCardStarWeights;
            }

            if (starWeightTable == null) return definedCardStar;

            var weight = Rand.Range(0, starWeightTable.TotalWeight);
            var star = starWeightTable.GetStarForRoll(weight);
            return star;
        }

        /// <summary>
        /// Only card items use allowances. The rarity cap is applied first, and the per-card cap is
        /// then applied to whatever amount is left.
        /// </summary>
        public int DecrementAllowance(ProtoRandomItem rolledItem, int rolledAmount)
        {
            // Example: rolling 5 under a rarity cap with 3 left gives 3, and a card cap with 1
            // left then gives 1. If the rarity step leaves 0 or less, the card cap is not touched.
            switch (rolledItem.Type)
            {
            case ProtoRandomItem.ItemType.card:
                var card = rolledItem.ProtoAsCard;
                rolledAmount = RemoveAllowance((ProtoCardRarity)card.Rarity.Proto, rolledAmount);
                if (rolledAmount > 0)
                {
                    rolledAmount = RemoveAllowance(rolledItem.ProtoAsCard, rolledAmount);
                }
                break;
            }

            return rolledAmount;
        }

        /// <summary>
        /// Fails if the card's rarity cap or the card's own cap has an entry at zero or below.
        /// Non-card items always pass.
        /// </summary>
        public bool TestAllowance(ProtoRandomItem item)
        {
            switch (item.Type)
            {
            case ProtoRandomItem.ItemType.card:
                var card = item.ProtoAsCard;
                if (!TestAllowance((ProtoCardRarity)card.Rarity.Proto))
                    return false;
                if (!TestAllowance(item.ProtoAsCard))
                    return false;
                break;
            }

            return true;
        }

        /// <summary>
        /// Increment adds to any existing cap for the same card, so repeated entries stack.
        /// </summary>
        void AddAllowance(ProtoCard card, int amount)
        {
            if (CardAllowances == null)
                CardAllowances = new Dictionary<ProtoCard, int>();

            CardAllowances.Increment(card, amount);
        }

        /// <summary>
        /// A non-negative leftover, or Int32.MinValue (no entry for this card), returns the full
        /// amount. A negative leftover counts as the shortfall and is subtracted: amount 5 with
        /// leftover -2 gives 3.
        /// </summary>
        int RemoveAllowance(ProtoCard card, int amount)
        {
            if (CardAllowances == null) return amount;

            int leftover = CardAllowances.TryDecrement(card, amount);
            if (leftover >= 0 || leftover == Int32.MinValue)
            {
                // either we decremented everything or we didn't have an allowance
                return amount;
            }
            else
            {
                amount += leftover;
                return amount;
            }
        }

        /// <summary>
        /// Cards without an entry, or with no cap dictionary at all, are allowed.
        /// </summary>
        bool TestAllowance(ProtoCard card)
        {
            if (CardAllowances == null) return true;

            int amount;
            if (!CardAllowances.TryGetValue(card, out amount))
                return true;

            return amount > 0;
        }

        void AddAllowance(ProtoCardRarity rarity, int amount)
        {
            if (CardRarityAllowances == null)
                CardRarityAllowances = new Dictionary<ProtoCardRarity, int>();

            CardRarityAllowances.Increment(rarity, amount);
        }

        /// <summary>
        /// Same rules as the card overload, applied to the rarity cap.
        /// </summary>
        int RemoveAllowance(ProtoCardRarity rarity, int amount)
        {
            if (CardRarityAllowances == null) return amount;

            int leftover = CardRarityAllowances.TryDecrement(rarity, amount);
            if (leftover >= 0 || leftover == Int32.MinValue)
            {
                // either we decremented everything or we didn't have an allowance
                return amount;
            }
            else
            {
                amount += leftover;
                return amount;
            }
        }

        bool TestAllowance(ProtoCardRarity rarity)
        {
            if (CardRarityAllowances == null) return true;

            int amount;
            if (!CardRarityAllowances.TryGetValue(rarity, out amount))
                return true;

            return amount > 0;
        }

        /// <summary>
        /// Marks items whose card or rarity cap is used up as excluded and reports whether any
        /// were, so that ranges get recomputed. With no caps at all, it clears every item's
        /// exclusion and dynamic range.
        /// </summary>
        internal bool PrepareForRoll(List<ProtoRandomItem> items)
        {
            bool hasExcludedItems = false;

            if (CardAllowances != null || CardRarityAllowances != null)
            {
                bool needsDynamicReassignment = false;
                foreach (var it in items)
                {
                    if (!TestAllowance(it))
                    {
                        it.DynamicExclusion = true;
                        needsDynamicReassignment = true;
                    }
                }
                if (needsDynamicReassignment)
                {
                    hasExcludedItems = true; // will force calculation of new ranges
                }
            }
            else
            {
                foreach (var it in items)
                {
                    it.DynamicExclusion = false;
                    it.DynamicMinRange = it.DynamicMaxRange = 0;
                }
            }

            return hasExcludedItems;
        }

        /// <summary>
        /// Builds back-to-back ranges from RawDataWeight and returns the summed weight. In dynamic
        /// mode, excluded items get no range and add no weight: weights 10, 20, 30 with the middle
        /// item excluded give 0 to 10 and 10 to 40, with a total of 40. Otherwise the static
        /// MinRange and MaxRange are written for every item.
        /// </summary>
        public static int CalculateRangesFromWeights(List<ProtoRandomItem> items, bool useDynamicRange)
        {
            int totalWeight = 0;

            ProtoRandomItem prevItem = null;
            int sortI = 0;
            for (int tryI = 0; tryI < items.Count; ++tryI)
            {
                var item = items[tryI];

                int weight = item.RawDataWeight;

                if (useDynamicRange)
                {
                    if (item.DynamicExclusion) continue;

                    item.DynamicMinRange = 0;
                    // sortI counts only the items given a range, so the first included item starts
                    // at 0 even when earlier items were skipped.
                    if (sortI > 0)
                    {
                        item.DynamicMinRange = prevItem.DynamicMaxRange;
                    }
                    item.DynamicMaxRange = item.DynamicMinRange + weight;
                }
                else
                {
                    item.MinRange = 0;
                    if (sortI > 0)
                    {
                        item.MinRange = prevItem.MaxRange;
                    }
                    item.MaxRange = item.MinRange + weight;
                }

                // keep track for runtime.
                totalWeight += weight;

                ++sortI;
                prevItem = item;
            }

            return totalWeight;
        }
    }

    /// <summary>
    /// Rolls one table level. Being a struct, it holds its own copy of the total weight, so the
    /// weight recomputed in Roll stays in this instance; each nested table gets a new instance.
    /// </summary>
    public struct RandomItemsRoller
    {
        RandomTableRoller mTableRoller;

        ProtoRandomTable mDebugSubTable;
        List<ProtoRandomItem> mItems;
        int mMaxRoll;
        int mTotalWeight;
        bool mItemsAreGuaranteed;
        int mTableMultiplier;

        /// <summary>
        /// Sets defaults for the public constructor, which then overrides them from the table.
        /// </summary>
        RandomItemsRoller(RandomTableRoller tableRoller, List<ProtoRandomItem> items, int totalWeight)
        {
            mTableRoller = tableRoller;

            mDebugSubTable = null;
            mItems = items;
            mMaxRoll = ProtoRandomTable.cMaxRoll;
            mTotalWeight = totalWeight;
            mItemsAreGuaranteed = false;
            mTableMultiplier = 1;
        }

        /// <summary>
        /// tableMultiplier sets the extra quantity that Roll spreads over this level's results once
        /// all rolls are done.
        /// </summary>
        public RandomItemsRoller(RandomTableRoller tableRoller, ProtoRandomTable subTable, int tableMultiplier)
            : this(tableRoller, subTable.Items, subTable.TotalWeight)
        {
            mDebugSubTable = subTable;
            mItemsAreGuaranteed = subTable.AllItemsGuaranteed;
            mMaxRoll = subTable.MaxRoll;
            mTableMultiplier = tableMultiplier;
        }

        bool IsWeighted { get { return mTotalWeight >= 0; } }

        /// <summary>
        /// Runs numRolls rolls. Each roll refreshes exclusions, recomputes ranges if needed, draws
        /// one value and grants the items it hits. Afterwards the multiplier tops up the quantities
        /// of the results this level produced.
        /// </summary>
        public void Roll(int numRolls)
        {
            if (RandomTableRoller.TraceEnabled)
            {
                RandomTableRoller.TraceIncreaseIndention();
                RandomTableRoller.TraceAddLine("SubTable: {0} Rolls={1}", mDebugSubTable.Name, numRolls);
            }
            var itemsResultsCount = mTableRoller.Results.Count;

            for (int rollI = 0; rollI < numRolls; ++rollI)
            {
                bool hasExcludedItems = PrepareForRoll();

                // Only weighted tables recompute ranges; the returned sum replaces mTotalWeight.
                if (this.IsWeighted && hasExcludedItems)
                {
                    mTotalWeight = RandomTableRoller.CalculateRangesFromWeights(mItems, true);
                }

                int maxRoll = (this.IsWeighted) ? mTotalWeight : mMaxRoll;
                // Guaranteed tables skip the draw. The fixed value goes unused, because
                // RollPossibles grants their items without a range check.
                int rollResult = mItemsAreGuaranteed ? 1 : mTableRoller.Rand.Range(0, maxRoll);
                if (RandomTableRoller.TraceEnabled)
                {
                    RandomTableRoller.TraceAddLine("Roll #{0} Max={1} Result={2}", rollI, maxRoll, rollResult);
                    RandomTableRoller.TraceIncreaseIndention();
                }
                this.RollPossibles(rollResult, hasExcludedItems);
                if (RandomTableRoller.TraceEnabled)
                {
                    RandomTableRoller.TraceDecreaseIndention();
                }
            }

            // Counts every result added since this level started, including results from nested
            // tables.
            var results = mTableRoller.Results.Count - itemsResultsCount;
            if (mTableMultiplier > results)
            {
                var extraResults = mTableMultiplier - results;

                var pick = new List<int>();
                // The results - 1 sorted cut points, each between 0 and extraResults, split
                // extraResults into one share per result; the last share ends at extraResults.
                for (int resultI = 0; resultI < results - 1; ++resultI)
                {
                    var newRand = mTableRoller.Rand.Range(0, extraResults + 1);
                    pick.Add(newRand);
                }
                pick.Sort();

                int prevPick = 0;
                for (int resultI = 0; resultI < results; ++resultI)
                {
                    // Example: multiplier 10 with 3 results gives extraResults 7, and cut points 2
                    // and 5 add 2, 3 and 2 to the three results. A single result takes all 7, and
                    // zero results receive nothing.
                    var thisPick = resultI == results - 1 ? extraResults : pick[resultI];
                    var addAmount = thisPick - prevPick;
                    prevPick = thisPick;

                    var result = mTableRoller.Results[itemsResultsCount + resultI];
                    result.ItemQty += addAmount;
                }
            }
            if (RandomTableRoller.TraceEnabled)
            {
                RandomTableRoller.TraceDecreaseIndention();
            }
        }

        /// <summary>
        /// Clears the previous roll's dynamic state on every item. It then excludes items whose
        /// conditions fail or, unless the table is guaranteed, whose caps are used up.
        /// </summary>
        bool PrepareForRoll()
        {
            bool hasExcludedItems = false;

            foreach (var it in mItems)
            {
                it.DynamicExclusion = false;
                it.DynamicMinRange = it.DynamicMaxRange = 0;

                var conditionsGood = ProtoRandomItemCondition.EvaluateAll(mTableRoller, it.Conditions);
                if (conditionsGood)
                {
                    // if guaranteed, we ignore the allowance.
                    if (!mItemsAreGuaranteed)
                    {
                        conditionsGood = mTableRoller.TestAllowance(it);
                    }
                }

                if (!conditionsGood)
                {
                    it.DynamicExclusion = true;
                    hasExcludedItems = true; // will force calculation of new ranges

                    if (RandomTableRoller.TraceEnabled)
                    {
                        RandomTableRoller.TraceAddLine("Excluded: {0}", it);
                    }
                }
            }

            return hasExcludedItems;
        }

        /// <summary>
        /// Goes through every item not excluded and grants each one whose range holds the roll
        /// value.
        /// </summary>
        void RollPossibles(int rollResult, bool hasExcludedItems)
        {
            var itemsWasRecalcualted = this.IsWeighted && hasExcludedItems;

            // for each item, see if we get it
            for (int itemI = 0; itemI < mItems.Count; ++itemI)
            {
                var item = mItems[itemI];

                if (hasExcludedItems && item.DynamicExclusion) continue;

                if (mItemsAreGuaranteed)
                {
                    mTableRoller.RollItem(item, true);
                }
                else
                {
                    // Handle ranges
                    int minRange, maxRange;
                    // Dynamic ranges are used only when they were recomputed for this roll.
                    bool isInRange = item.IsRollInRange(this.IsWeighted, rollResult, out minRange, out maxRange, itemsWasRecalcualted);

                    if (RandomTableRoller.TraceEnabled)
                    {
                        RandomTableRoller.TraceAddLine("{0}rolling item {1} [{2}, {3}]", isInRange ? string.Empty : "Not ", item, minRange, maxRange);
                    }
                    if (!isInRange)
                    {
                        continue;
                    }

                    // Roll the item
                    if (item.Type == ProtoRandomItem.ItemType.table 
                        && !mTableRoller.ReturnTables)
                    {
                        var innerTable = item.ProtoAsRandomTable;
                        int tableMultiplier = item.TableMultiplier;
                        var roller = new RandomItemsRoller(mTableRoller, innerTable, tableMultiplier);
                        roller.Roll(item.ItemQtyMin); // item qty for inner tables is the # of times to roll the table
                    }
                    else
                    {
                        mTableRoller.RollItem(item);
                    }
                }
            }
        }
    }

}
