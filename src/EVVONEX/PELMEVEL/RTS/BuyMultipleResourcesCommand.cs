/*
 * Builder command that buys several resources in one transaction and pays for them with gems.
 * Resources holds resource ids as ints and Amounts holds the matching quantities, paired by index.
 * BuilderRequirementsMet checks the two lists. GetCosts adds up a gem price for each entry into
 * one cost and caches it in mCosts, and BuilderExecute credits every amount to the player. Save
 * and Load write both lists after a version number.
 */
using System.IO;
using System.Collections.Generic;

using EVVONEX.Core;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
	public sealed class BuyMultipleResourcesCommand : BuilderUserCommand
	{
		/// <summary>
		/// Cached result of GetCosts; it is built on the first call and returned unchanged after
		/// that, so later price changes do not alter it.
		/// </summary>
		private BuilderResourceCost[] mCosts = null;
		private List<int> Resources;
		private List<FixedPointNumber> Amounts;
		
		private const ushort cVersion = 1;
		
		public BuyMultipleResourcesCommand()
		{
		}
		
		public BuyMultipleResourcesCommand (List<int> resource, List<FixedPointNumber> amount) {
			Resources = resource;
			Amounts = amount;
		}
		
		protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
		{
			// Both lists must exist and have the same length, because every other method walks
			// them together by index.
			if(Resources == null || Amounts == null || Resources.Count != Amounts.Count){
				errors.ConditionallyAdd("Invalid purchase list.");
				return false;
			}
			
			for(int i = 0; i < Resources.Count; i++){
				RTSResource resource = (RTSResource)Resources[i];
				// Only gold, wood and keys may be bought; an entry with any other resource, or
				// with an amount of zero or less, fails the whole command at the first bad index.
				if(resource != RTSResource.gold && resource != RTSResource.wood && resource != RTSResource.keys){
					errors.ConditionallyAdd("Resource cannot be purchased.");
					return false;
				}
				if(Amounts[i] <= FixedPointNumber.Create(0)){
					errors.ConditionallyAdd("Invalid purchase amount.");
					return false;
				}
			}
			
			return true;
		}
		
		public override BuilderResourceCost[] GetCosts (RTSBuilderSim builderSim) {
			if(mCosts == null){
				
				List<BuilderResourceCost> costs = new List<BuilderResourceCost>();
				
				int currentCost = 0;
				
				// Gold and wood share one pricing method and keys use another; each entry's price
				// becomes an int before it is added, so entries priced at 3 and 5 gems give a
				// single cost of 8 gems.
				for(int i = 0; i < Resources.Count; i++){
					if((RTSResource)Resources[i] == RTSResource.gold || (RTSResource)Resources[i] == RTSResource.wood){
						currentCost += builderSim.GetPremiumCostForGold(Amounts[i]).ToInt();
					}else if((RTSResource)Resources[i] == RTSResource.keys ){
						currentCost += builderSim.GetPremiumCostForKeys(Amounts[i]).ToInt();
					}
				}

				
				
				FixedPointNumber cost = FixedPointNumber.Create(currentCost);
				
				Dictionary<string, object> categoryMetaData = null;
				categoryMetaData = new Dictionary<string, object>();
				categoryMetaData.Add("category", RTSBuilderSim.transactionType.GemForResource);
				costs.Add(
					new BuilderResourceCost(RTSResource.gems, cost, categoryMetaData)
				);
				
				mCosts = costs.ToArray();
			}
			return mCosts;
		}
		
		protected override void BuilderExecute(RTSBuilderSim builderSim)
		{
			Dictionary<string, object> categoryMetaData = null;
			categoryMetaData = new Dictionary<string, object>();
			categoryMetaData.Add("category", RTSBuilderSim.transactionType.GemForResource);
			
			for(int i = 0; i < Resources.Count; i++){
				// Every entry is credited with the GemForResource category, the same category the
				// cost carries.
				builderSim.AddResource((RTSResource)Resources[i], Amounts[i], categoryMetaData, true);
			}
			
		}
		
		public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
		{
			base.Save(registry, writer);
			writer.Write(cVersion);
			writer.WriteList(Resources);
			writer.WriteList(Amounts);
		}
		
		public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
		{
			base.Load(registry, reader);
			ushort dataNum = SerializationExtensions.ReadVersion(reader, cVersion);
			if(dataNum >= 1){
				Resources = reader.ReadList(Resources);
				Amounts = reader.ReadList<FixedPointNumber>(Amounts);
			}
		}
	}
}
