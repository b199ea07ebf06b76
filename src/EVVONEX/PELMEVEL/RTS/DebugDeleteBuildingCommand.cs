using System.Collections.Generic;
using System.IO;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
	/// <summary>
	/// Deletes one building by instance ID, or every building when BuildingId is AllBuildings (-1).
	/// </summary>
	public sealed class DebugDeleteBuildingCommand : BuilderUserCommand
	{
		const ushort cVersion = 1;
		
		public const int AllBuildings = -1;

		public int BuildingId = AllBuildings;

		public DebugDeleteBuildingCommand()
		{
		}

		public DebugDeleteBuildingCommand(int buildingId)
		{
			BuildingId = buildingId;
		}

		protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
		{
			bool met = true;
			// A specific ID must resolve to a building; -1 skips the lookup.
			if (BuildingId != AllBuildings && builderSim.InstanceTable.GetBuildingByInstanceID(BuildingId) == null)
			{
				// errors defaults to null, so this goes through ConditionallyAdd rather than Add.
				errors.ConditionallyAdd("Failed getting building by id.", true);
				met = false;
			}

			return met;
		}

		protected override void BuilderExecute(RTSBuilderSim builderSim)
		{
			if (BuildingId == AllBuildings)
			{
				// NOTE: there may need to be more checks. Also, since this debug command currently only fits in with the
				// editor, we don't need to worry too much about the use of the debug simulation and the to-be removed war.
				List<RTSBuilderObject> buildings = new List<RTSBuilderObject>(builderSim.Buildings);
				foreach (RTSBuilderObject building in buildings)
				{
					// Null entries in the building list are skipped.
					if (building != null)
					{
						builderSim.UnregisterBuilding(building);
					}
				}
			}
			else
			{
				RTSBuilderObject building = builderSim.InstanceTable.GetBuildingByInstanceID(BuildingId);
				if (building == null)
				{
					// Execute checks again even after the requirements pass, and asserts without
					// throwing.
					BFDebug.Assert("building == null");
				}
				else
				{
					builderSim.UnregisterBuilding(building);
				}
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
			ushort version = reader.ReadVersion(cVersion);

			if (version >= 1)
			{
				BuildingId = reader.ReadInt32();
			}
		}
	}
}
