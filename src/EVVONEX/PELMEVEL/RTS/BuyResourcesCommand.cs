/*
 * Builder command that buys a single amount of gold, wood or keys with gems.
 * BuilderRequirementsMet limits which resource may be bought and requires a positive amount.
 * GetCosts turns the amount into a whole-number gem cost and caches it, and BuilderExecute credits
 * the resource and calls StatsTracking.BumpEventID. Save writes the resource as an int and then
 * the amount, and Load reads them back in that order.
 */
using System.IO;
using System.Collections.Generic;

using EVVONEX.Core;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Math;
using EVVONEX.Stats;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
	public sealed class BuyResourcesCommand : BuilderUserCommand
	{
		/// <summary>
		/// Cached by the first GetCosts call; later calls return the same array.
		/// </summary>
		private BuilderResourceCost[] mCosts = null;
		private RTSResource Resource;
		private FixedPointNumber Amount;
		
		private const ushort cVersion = 1;
		
		public BuyResourcesCommand()
		{
		}
		
		public BuyResourcesCommand (RTSResource resource, FixedPointNumber amount) {
			Resource = resource;
			Amount = amount;
		}
		
		protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
		{
			if(Resource != RTSResource.gold && Resource != RTSResource.wood && Resource != RTSResource.keys){
				errors.ConditionallyAdd("Resource cannot be purchased.");
				return false;
			}
			
			if(Amount <= FixedPointNumber.Create(0)){
				errors.ConditionallyAdd("Invalid purchase amount.");
				return false;
			}
			
			return true;
		}
		
		public override BuilderResourceCost[] GetCosts (RTSBuilderSim builderSim) {
			if(mCosts == null){
				
				int currentCost = 0;
				
				if(Resource == RTSResource.gold || Resource == RTSResource.wood){
					// GetPremiumCostForGold prices gold and wood, and GetPremiumCostForKeys prices
					// keys; the price is converted to an int, so the gem charge is a whole number.
					currentCost = builderSim.GetPremiumCostForGold(Amount).ToInt();
				}else if(Resource == RTSResource.keys ){
					currentCost = builderSim.GetPremiumCostForKeys(Amount).ToInt();
				}
				
				FixedPointNumber cost = FixedPointNumber.Create(currentCost);
				
				Dictionary<string, object> categoryMetaData = null;
				categoryMetaData = new Dictionary<string, object>();
				// The cost is tagged PurchaseResource, while the credit in BuilderExecute is
				// tagged ShopPurchase.
				categoryMetaData.Add("category", RTSBuilderSim.transactionType.PurchaseResource);
				mCosts = new BuilderResourceCost[]{
					new BuilderResourceCost(RTSResource.gems, cost, categoryMetaData)
				};
			}
			return mCosts;
		}
		
		protected override void BuilderExecute(RTSBuilderSim builderSim)
		{
			Dictionary<string, object> categoryMetaData = null;
			categoryMetaData = new Dictionary<string, object>();
			categoryMetaData.Add("category", RTSBuilderSim.transactionType.ShopPurchase);
			builderSim.AddResource(Resource, Amount, categoryMetaData, Resource == RTSResource.food);
			StatsTracking.BumpEventID();
		}
		
		public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
		{
			base.Save(registry, writer);
			writer.Write(cVersion);
			writer.Write((int)Resource);
			writer.Write(Amount);
		}
		
		public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
		{
			base.Load(registry, reader);
			ushort dataNum = SerializationExtensions.ReadVersion(reader, cVersion);
			// Version 1 is the only layout; both fields are read only when the stored version is
			// at least 1.
			if(dataNum >= 1){
				Resource = (RTSResource)reader.ReadInt32();
				Amount = reader.Read<FixedPointNumber>();
			}
		}
	}
}
