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
    /// the store's receipt, and without one it is not bought.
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
            mReceipt = receipt ?? string.Empty;
        }

        private ProtoShopItem Item
        {
            get { return mShopItemId.Proto as ProtoShopItem; }
        }

        public override BuilderResourceCost[] GetCosts(RTSBuilderSim builderSim)
        {
            ProtoShopItem item = Item;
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

            if (item.CostType == ProtoShopItem.ProtoShopItemCostType.IAP && string.IsNullOrEmpty(mReceipt))
            {
                errors.ConditionallyAdd("Purchase not paid.");
                return false;
            }

            if (!item.PassesUserCriteria(builderSim))
            {
                errors.ConditionallyAdd("Shop item not available.");
                return false;
            }

            return true;
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            ProtoShopItem item = Item;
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
            ushort version = reader.ReadVersion(cVersion);
            if (version >= 1)
            {
                mShopItemId = reader.Read<ProtoId>();
                mReceipt = reader.ReadString();
            }
        }
    }
}
