/*
 * Validates and applies one shop purchase as a builder command. GetCosts reports the resource
 * price. BuilderRequirementsMet rejects unknown items, unpaid real-money items, and items that
 * fail the user criteria or rotation check. BuilderExecute then consumes the matching verified
 * transaction, grants the item and fires a quest event. Save and Load carry the base state, a
 * version, the item id and the receipt, in that fixed order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Buys a shop item with its resource (gems, gold...) and grants it; a real-money item needs
    /// the receipt of a transaction the server verified, which it then completes (granted once).
    /// A rotating item is bought only while the town's rotation holds it.
    /// </summary>
    public sealed class PurchaseShopItemCommand : BuilderUserCommand
    {
        private const ushort cVersion = 1;

        private ProtoId mShopItemId = ProtoId.Null;
        private string mReceipt = string.Empty;

        public PurchaseShopItemCommand() { }

        public PurchaseShopItemCommand(ProtoId shopItemId, string receipt)
        {
            mShopItemId = shopItemId;
            // A null receipt becomes empty, so Save always has a string to write and
            // VerifiedTransaction treats it as carrying no receipt.
            mReceipt = receipt ?? string.Empty;
        }

        private ProtoShopItem Item
        {
            get { return mShopItemId.Proto as ProtoShopItem; }
        }

        public override BuilderResourceCost[] GetCosts(RTSBuilderSim builderSim)
        {
            ProtoShopItem item = Item;
            // Real-money items and items with no cost resource yield null, meaning no resource
            // cost is reported for them.
            if (item == null || item.CostType != ProtoShopItem.ProtoShopItemCostType.resource || item.CostResource == null)
            {
                return null;
            }

            Dictionary<string, object> details = new Dictionary<string, object>();
            details.Add("category", RTSBuilderSim.transactionType.ShopPurchase);
            return new BuilderResourceCost[] { new BuilderResourceCost(item.CostResource.ResourceType, item.CostAmount, details) };
        }

        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            ProtoShopItem item = Item;
            if (item == null)
            {
                errors.ConditionallyAdd("Unknown shop item.");
                return false;
            }

            // The null check comes first so that this check and the later ones can dereference
            // item. An IAP item passes only while its receipt is still in the verified set, not
            // once it has moved to completed.
            if (item.CostType == ProtoShopItem.ProtoShopItemCostType.IAP && VerifiedTransaction(builderSim) == null)
            {
                errors.ConditionallyAdd("Purchase not paid.");
                return false;
            }

            if (!item.PassesUserCriteria(builderSim) || !item.CanPurchaseRotatingShopItem(builderSim))
            {
                errors.ConditionallyAdd("Shop item not available.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// The id of the server-verified transaction whose receipt this command carries, or null.
        /// </summary>
        private string VerifiedTransaction(RTSBuilderSim builderSim)
        {
            foreach (KeyValuePair<string, string> transaction in builderSim.Player.VerifiedIAPTransactions)
            {
                // An empty receipt never matches, even a transaction stored with an empty value.
                // When several transactions share the receipt, the first one enumerated wins.
                if (!string.IsNullOrEmpty(mReceipt) && transaction.Value == mReceipt)
                {
                    return transaction.Key;
                }
            }

            return null;
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            ProtoShopItem item = Item;
            // The lookup runs for any cost type, so a resource item sent with a matching receipt
            // also consumes that transaction.
            string transaction = VerifiedTransaction(builderSim);
            if (transaction != null)
            {
                // Moving the id from verified to completed stops the same receipt from passing
                // BuilderRequirementsMet again, so each transaction grants only once.
                builderSim.Player.VerifiedIAPTransactions.Remove(transaction);
                builderSim.Player.CompletedIAPTransactions.Add(transaction);
            }

            Dictionary<string, object> details = new Dictionary<string, object>();
            details.Add("category", RTSBuilderSim.transactionType.ShopPurchase);
            List<RandomItemResult> granted = new List<RandomItemResult>();
            builderSim.GrantItem(new RandomItemResult(item), ref granted, details);
            builderSim.QuestManager.OnEventFired(new EventDescription("shop", "purchase", item.Name, item.Quantity.ToString()));
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);
            writer.Write(cVersion);
            writer.Write(mShopItemId);
            writer.Write(mReceipt);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);
            // The fields are read only when the stored version is at least 1. Their order must
            // match Save: item id first, then receipt.
            ushort version = reader.ReadVersion(cVersion);
            if (version >= 1)
            {
                mShopItemId = reader.Read<ProtoId>();
                mReceipt = reader.ReadString();
            }
        }
    }
}
