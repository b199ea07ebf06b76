/*
 * Builder command that moves a building to a new grid location. BuilderRequirementsMet reports an
 * error on every path: a missing building reports its id, an existing one is reported as not
 * movable, and the check returns false either way. BuilderExecute moves the building within the
 * grid and fires move and quest events. Save and Load write the id, the location and the
 * EditorMove flag.
 */
using System.IO;
using System.Collections.Generic;

using EVVONEX.Core;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Math;

using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
	public sealed class MoveBuildingCommand : BuilderUserCommand
	{
		private const bool EditorMoveAllowed = false;

		private const ushort cVersion = 1;
		
		public int BuildingId = -1;
		public FVector2 Location = FVector2.Zero;
		
		public bool EditorMove = false;
		
		public MoveBuildingCommand()
		{
		}
		
		public MoveBuildingCommand(int buildingId, FVector2 location, bool editorMove = false)
		{
			BuildingId = buildingId;
			Location = location;
			
			EditorMove = editorMove;
		}
		
		protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
		{
			bool ret = true;

			if (builderSim.InstanceTable.GetBuildingByInstanceID(BuildingId) == null)
			{
				errors.ConditionallyAdd("Failed getting building by id (" + BuildingId + ").");
				ret = false;
			}
			else
			{
				errors.ConditionallyAdd("Building is not movable.");
				ret = false;
			}
			
			return ret;
		}
		
		protected override void BuilderExecute(RTSBuilderSim builderSim)
		{
			RTSBuilderObject building = null;
			
			if((building = builderSim.InstanceTable.GetBuildingByInstanceID(BuildingId)) == null){
				BFDebug.Assert("building == null");
				return;
			}
			
			// The building is taken out of the grid before Position changes and put back
			// afterwards, so the grid holds it at the new location rather than the old one.
			builderSim.Grid.Remove(building);
			building.Position = Location;
			builderSim.Grid.Add(building);
			
			RTSBuilderEvents.SimEventMove(builderSim, building.InstanceID, building.Proto.Id);
			// The quest event carries the buildingMove type and empty strings for its other three
			// fields.
			builderSim.QuestManager.OnEventFired(new EventDescription(QuestEventType.buildingMove.ToString(), string.Empty, string.Empty, string.Empty));
		}
		
		public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
		{
			base.Save(registry, writer);
			writer.Write(cVersion);
			writer.Write(BuildingId);
			writer.Write(Location);
			writer.Write(EditorMove);
		}
		
		public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
		{
			base.Load(registry, reader);
			ushort dataNum = SerializationExtensions.ReadVersion(reader, cVersion);
			if(dataNum >= 1){
				BuildingId = reader.ReadInt32();
				Location = reader.Read<FVector2>();
				EditorMove = reader.ReadBoolean();
			}
		}
	}
}
