using System;
using System.Collections.Generic;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed partial class RTSBuilderSim
    {
        #region Loot

        /// <summary>
        /// Rolls a random table with the town's random stream; an empty table gives an empty list.
        /// location is where the rewards show in the town.
        /// </summary>
        public List<RandomItemResult> Roll(ProtoRandomTable table, int numRolls = 1, bool exclusive = false, FVector2 location = default(FVector2))
        {
            List<RandomItemResult> results = table != null ? table.Roll(this, numRolls, exclusive) : null;
            return results ?? new List<RandomItemResult>();
        }

        /// <summary>
        /// Rolls a table and grants what comes out, adding each granted item to result.
        /// </summary>
        public void RollAndGrant(ProtoRandomTable table, ref List<RandomItemResult> result, Dictionary<string, object> details, int numRolls = 1, bool exclusive = false, FVector2 location = default(FVector2), bool canBurnCards = true)
        {
            if (result == null)
            {
                result = new List<RandomItemResult>();
            }

            List<RandomItemResult> rolls = Roll(table, numRolls, exclusive, location);
            for (int i = 0; i < rolls.Count; i++)
            {
                GrantItem(rolls[i], ref result, details, location, false, canBurnCards);
            }
        }

        /// <summary>
        /// Grants one rolled item: cards to the inventory (a card owned at its top star takes the
        /// copy's tokens, which its reveal counts up; canBurnCards burns none), resources (within
        /// the caps unless ignoreCap), player XP, chests to a slot, and tables rolled in turn. The
        /// granted item is added to granted. The slot of a chest granted last is LastProtoChestRewarded.
        /// </summary>
        public void GrantItem(RandomItemResult item, ref List<RandomItemResult> granted, Dictionary<string, object> details = null, FVector2 location = default(FVector2), bool ignoreCap = false, bool canBurnCards = true)
        {
            if (granted == null)
            {
                granted = new List<RandomItemResult>();
            }

            switch (item.Type)
            {
                case ProtoRandomItem.ItemType.card:
                {
                    CardManager.AddCardInstance(item.ProtoId, item.Star, item.ItemQty, false);
                    QuestManager.OnEventFired(new EventDescription("card", "collect", item.ProtoId.Name, item.ItemQty.ToString()));
                    break;
                }

                case ProtoRandomItem.ItemType.resource:
                {
                    ProtoResource resource = item.ProtoId.Proto as ProtoResource;
                    if (resource != null)
                    {
                        AddResource(resource.ResourceType, FixedPointNumber.Create(item.ItemQty), details, ignoreCap);
                    }

                    break;
                }

                case ProtoRandomItem.ItemType.playerXp:
                    AddPlayerXp(item.ItemQty);
                    break;

                case ProtoRandomItem.ItemType.chest:
                {
                    ProtoChest chest = item.ProtoId.Proto as ProtoChest;
                    for (int i = 0; chest != null && i < Math.Max(1, item.ItemQty); i++)
                    {
                        int slot = mRewardChestManager.AddChest(new RewardChest(chest, null, this));
                        if (slot != -1)
                        {
                            LastProtoChestRewarded = slot;
                        }
                    }

                    break;
                }

                case ProtoRandomItem.ItemType.table:
                    RollAndGrant(item.ProtoId.Proto as ProtoRandomTable, ref granted, details, Math.Max(1, item.ItemQty), false, location, canBurnCards);
                    return;

                default:
                    BFDebug.Assert("GrantItem: item type {0} can't be granted", item.Type);
                    return;
            }

            granted.Add(item);
        }

        /// <summary>
        /// Rolls a table without granting it: the rewards for someone else (a friend thanked),
        /// base-64 encoded for the server.
        /// </summary>
        public string RollTableAndSerializeRewardList(ProtoRandomTable table)
        {
            List<RandomItemResult> rolls = Roll(table);
            return SimSerializationTypeRegistry.Instance.SerializeAndBase64Encode((registry, writer) => registry.WriteList(writer, rolls));
        }

        /// <summary>
        /// The owned cards among granted items, with how many of each were granted.
        /// </summary>
        public Dictionary<RTSCardInstanceData, int> GetCardResult(List<RandomItemResult> items)
        {
            Dictionary<RTSCardInstanceData, int> result = new Dictionary<RTSCardInstanceData, int>();
            if (items == null)
            {
                return result;
            }

            for (int i = 0; i < items.Count; i++)
            {
                RTSCardInstanceData card = items[i].Type == ProtoRandomItem.ItemType.card ? CardManager.GetInstance(items[i].ProtoId) : null;
                if (card != null)
                {
                    int count;
                    result.TryGetValue(card, out count);
                    result[card] = count + items[i].ItemQty;
                }
            }

            return result;
        }

        #endregion
    }
}
