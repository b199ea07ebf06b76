/*
 * Builder command that pays gems to finish harvesting an ambient object at once. The object is
 * looked up by Handle in the ambient manager's AmbientObjects. Requirements fail with an assert if
 * the handle is unknown, and with an error if the object is not being harvested. GetCosts prices
 * the remaining harvest time in gems, and BuilderExecute checks the same two conditions again
 * before calling AccelerateHarvest.
 */
using System.IO;
using System.Collections.Generic;

using EVVONEX.Core;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Math;

using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
	public sealed class AccelerateHarvestableCommand : BuilderUserCommand
	{
		private const ushort cVersion = 1;

		/// <summary>
		/// Key into AmbientObjects; it stays -1 until a caller or Load sets it.
		/// </summary>
		public int Handle = -1;
		
		public AccelerateHarvestableCommand()
		{
		}
		
		protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
		{
			AmbientObjectInstance harvestable;
			if (!builderSim.AmbientManager.AmbientObjects.TryGetValue(Handle, out harvestable))
			{
				string err = string.Format("Harvestable was null.  Handle:{0}", Handle);
				BFDebug.Assert(err);
				return false;
			}
			
			if(!harvestable.BeingHarvested){
				errors.ConditionallyAdd("Harvestable object is not being harvested!");
				return false;
			}
			
			return true;
		}
		
		public override BuilderResourceCost[] GetCosts (RTSBuilderSim builderSim) {
			BuilderResourceCost[] ret = null;
			var objInst = builderSim.AmbientManager.AmbientObjects[Handle];
			// The remaining harvest time is priced with the Default cost-for-time setting; the
			// lookup above uses the indexer rather than TryGetValue, so it expects the handle to
			// be present, which the requirement check confirms.
			var timeOfUpgrade = objInst.GetRemainingHarvestTime(builderSim);
			var gems = builderSim.GetPremiumCostForTime(timeOfUpgrade, RTSBuilderSim.CostForTime.Default);
			ret = new BuilderResourceCost[]{new BuilderResourceCost(RTSResource.gems, gems)};
			return ret;
		}
		
		protected override void BuilderExecute(RTSBuilderSim builderSim)
		{
			AmbientObjectInstance harvestable;
			if (!builderSim.AmbientManager.AmbientObjects.TryGetValue(Handle, out harvestable))
			{
				return;
			}
			
			if(harvestable != null && harvestable.BeingHarvested){
				harvestable.AccelerateHarvest(builderSim);
			}
		}
		
		public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
		{
			base.Save(registry, writer);
			writer.Write(cVersion);
			writer.Write(Handle);
		}
		
		public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
		{
			base.Load(registry, reader);
			ushort dataNum = SerializationExtensions.ReadVersion(reader, cVersion);
			Handle = reader.ReadInt32();
		}
	}
}
