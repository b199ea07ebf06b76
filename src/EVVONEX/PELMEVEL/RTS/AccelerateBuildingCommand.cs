/*
 * Builder command that pays gems to finish the task a building is currently running.
 * BuilderRequirementsMet rejects the command in two cases: BuildingId finds no building, or the
 * building has no TaskCommand. GetCosts prices the task's remaining time in gems, and
 * BuilderExecute passes that task to UpdateCommandToCurrentRealTime. Save and Load put a version
 * number and the building id after the base command data.
 */
using System.IO;
using System.Collections.Generic;

using EVVONEX.Core;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Math;
using EVVONEX.Core.Time;

using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
	public sealed class AccelerateBuildingCommand : BuilderUserCommand
	{
		private const ushort cVersion = 2;

		/// <summary>
		/// Instance id of the target building; it stays -1 until a caller or Load sets it.
		/// </summary>
		public int BuildingId = -1;
		
		public AccelerateBuildingCommand()
		{
		}
		
		protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
		{
			RTSBuilderObject building = builderSim.InstanceTable.GetBuildingByInstanceID(BuildingId);
			if(building == null){
				BFDebug.Assert("Building was null.");
				return false;
			}
			
			if(building.TaskCommand == null){
				errors.ConditionallyAdd("Building isn't busy!");
				return false;
			}
			
			return true;
		}
		
		public override BuilderResourceCost[] GetCosts (RTSBuilderSim builderSim) {
			BuilderResourceCost[] ret = null;
			
			RTSBuilderObject building = builderSim.InstanceTable.GetBuildingByInstanceID(BuildingId);
			
			// The remaining task time is converted to a fixed-point number and priced with the
			// Default cost-for-time setting, so the gem charge depends on the time left when costs
			// are asked for.
			FixedPointNumber gems = builderSim.GetPremiumCostForTime(building.TaskTimeRemaining.ToFixedPointNumber(), RTSBuilderSim.CostForTime.Default);
			ret = new BuilderResourceCost[]{new BuilderResourceCost(RTSResource.gems, gems)};
			return ret;
		}
		
		protected override void BuilderExecute(RTSBuilderSim builderSim)
		{
			RTSBuilderObject building = builderSim.InstanceTable.GetBuildingByInstanceID(BuildingId);
			if(building != null && building.TaskCommand != null){
				RTSBuildingTaskCommand taskCommand = building.TaskCommand;
				builderSim.UpdateCommandToCurrentRealTime(taskCommand);
			}
		}
		
		public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
		{
			base.Save(registry, writer);
			writer.Write(cVersion);
			writer.Write(BuildingId);
		}
		
		public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
		{
			base.Load(registry, reader);
			ushort dataNum = SerializationExtensions.ReadVersion(reader, cVersion);
			// Only data written at version 2 or later holds the id; older data leaves BuildingId
			// at -1.
			if(dataNum >= 2){
				BuildingId = reader.ReadInt32();
			}
		}
	}
}
