/*
 * Builder command that swaps the cards seated on two building foundations, along with any running
 * tasks. BuilderRequirementsMet checks that both instances exist and are swapable, and that a
 * gatehouse on either side could stand in the other's place. BuilderExecute empties both
 * foundations, seats each card on the other building, corrects positions and grid entries, and
 * moves the tasks across. It then raises a swap event, rebuilds walls and clears the undo cache.
 * Save and Load write the two instance ids after the version.
 */
using System.IO;
using System.Collections.Generic;

using EVVONEX.Core;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Math;

using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
	public sealed class SwapBuildingCommand : BuilderUserCommand
	{
		private const bool EditorMoveAllowed = false;
		
		public const string cNoAdjacentWallError 		= "Gatehouses can only be placed next to a wall";
		public const string cAdjacentGatehouseError 	= "Gatehouses can not be placed next to another gatehouse.";


		private const ushort cVersion = 1;
		
		public int BuildingA = -1;
		public int BuildingB = -1;
		
		public SwapBuildingCommand()
		{
		}
		
		public SwapBuildingCommand(int buildingA, int buildingB)
		{
			BuildingA = buildingA;
			BuildingB = buildingB;
		}
		
		protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
		{
			// This runs before any lookup, both here and in BuilderExecute, so both paths query
			// the instance table after the same preparation.
			builderSim.FillBuilderWithExpansionsAndFoundations();
			
			RTSBuilderObject buildingA = builderSim.InstanceTable.GetBuildingByInstanceID(BuildingA);
			if (buildingA == null)
			{
				errors.ConditionallyAdd("Failed getting building by id (" + BuildingA + ").");
				return false;
			}
			if(!buildingA.IsSwapable)
			{
				errors.ConditionallyAdd("Building (" + BuildingA + ") is not swapable.");
				return false;
			}
			
			RTSBuilderObject buildingB = builderSim.InstanceTable.GetBuildingByInstanceID(BuildingB);
			if (buildingB == null)
			{
				errors.ConditionallyAdd("Failed getting building by id (" + BuildingB + ").");
				return false;
			}
			if(!buildingB.IsSwapable)
			{
				errors.ConditionallyAdd("Building (" + BuildingB + ") is not swapable.");
				return false;
			}
			
			// A gatehouse in A is tested against B's spot, with A's own id passed to
			// CanGatehouseBePlacedHere, and the mirror test for B follows; either failure reports
			// the no-adjacent-wall error.
			if(buildingA.ProtoBuilding != null && buildingA.ProtoBuilding.IsGatehouse)
			{
				if(!builderSim.CanGatehouseBePlacedHere(buildingB, buildingA.InstanceID))
				{
					errors.ConditionallyAdd(cNoAdjacentWallError);
					return false;
				}
			}
			
			if(buildingB.ProtoBuilding != null && buildingB.ProtoBuilding.IsGatehouse)
			{
				if(!builderSim.CanGatehouseBePlacedHere(buildingA, buildingB.InstanceID))
				{
					errors.ConditionallyAdd(cNoAdjacentWallError);
					return false;
				}
			}
			
			return true;
		}
		
		protected override void BuilderExecute(RTSBuilderSim builderSim)
		{
			builderSim.FillBuilderWithExpansionsAndFoundations();
			
			RTSBuilderObject buildingA = builderSim.InstanceTable.GetBuildingByInstanceID(BuildingA);
			RTSBuilderObject buildingB = builderSim.InstanceTable.GetBuildingByInstanceID(BuildingB);
			// Cards and tasks are read before RemoveCardFromFoundation runs, and the blocks below
			// work from these saved values.
			ProtoId cardIdA = buildingA.AssociatedCard;
			ProtoId cardIdB = buildingB.AssociatedCard;

			RTSBuildingTaskCommand taskForA = null;
			RTSBuildingTaskCommand taskForB = null;

			if (buildingA != null)
			{
				taskForA = buildingA.TaskCommand;
			}

			if (buildingB != null)
			{
				taskForB = buildingB.TaskCommand;
			}

			// Both foundations are emptied before either card is seated on its new building.
			if (cardIdA.IsNotNull)
			{
				builderSim.RemoveCardFromFoundation(BuildingA, false, false, true, true);
			}
			if(cardIdB.IsNotNull)
			{
				builderSim.RemoveCardFromFoundation(BuildingB, false, false, true, true);
			}
			
			// B's card moves to A: the card's instance list swaps B's id for A's, and A is placed
			// at the socket position computed for B's proto on A's foundation; the grid entry is
			// removed before the position may change and added back afterwards.
			if(cardIdB.IsNotNull)
			{
				RTSCardInstanceData cardB = builderSim.CardManager.GetInstance(cardIdB);
				cardB.AssociatedInstanceIds.Remove(buildingB.InstanceID);
				cardB.AssociatedInstanceIds.Add(buildingA.InstanceID);
				buildingA.AssociatedCard = cardB.CardId;
				
				ProtoBuilding protoBuildingB = (ProtoBuilding)cardB.GetAssociatedProto();
				Vec2i16 buildingAPos = buildingA.Position.ToVec2i16();
				
				Vec2i16 socketPosition = ProtoBuilding.CalculateSocketPosition(buildingAPos, buildingA.ProtoBuilding, protoBuildingB);
				builderSim.Grid.Remove(buildingA);
				if(socketPosition != buildingAPos){
					buildingA.Position = socketPosition.ToFVector2();
				}
				
				buildingA.SetRuntimeCardData(new RuntimeCardReference(cardB));
				
				builderSim.Grid.Add(buildingA);
				
				// B's task follows B's card; SetCommandId points the task at A's instance before
				// the task is attached to A.
				if (taskForB != null)
				{
					builderSim.SetCommandId(taskForB, buildingA.InstanceID);
				}
				buildingA.TaskCommand = taskForB;
			}
			// This mirrors the block above for A's card and task; when only A has a card, only
			// this block runs, so B gets A's card and task while A's own task field stays as it
			// was.
			if(cardIdA.IsNotNull)
			{
				RTSCardInstanceData cardA = builderSim.CardManager.GetInstance(cardIdA);
				cardA.AssociatedInstanceIds.Remove(buildingA.InstanceID);
				cardA.AssociatedInstanceIds.Add(buildingB.InstanceID);
				buildingB.AssociatedCard = cardA.CardId;
				
				ProtoBuilding protoBuildingA = (ProtoBuilding)cardA.GetAssociatedProto();
				Vec2i16 buildingBPos = buildingB.Position.ToVec2i16();
				
				Vec2i16 socketPosition = ProtoBuilding.CalculateSocketPosition(buildingBPos, buildingB.ProtoBuilding, protoBuildingA);
				builderSim.Grid.Remove(buildingB);
				if(socketPosition != buildingBPos){
					buildingB.Position = socketPosition.ToFVector2();
				}
								
				buildingB.SetRuntimeCardData(new RuntimeCardReference(cardA));
				
				builderSim.Grid.Add(buildingB);
				
				if (taskForA != null)
				{
					builderSim.SetCommandId(taskForA, buildingB.InstanceID);
				}
				buildingB.TaskCommand = taskForA;
			}
			
			// Walls are rebuilt once both foundations are in their final state, and then the undo
			// cache is cleared.
			RTSBuilderEvents.SimEventFoundationSwap(builderSim, BuildingA, BuildingB);
			RTSWallBuilder.UpdateWalls(builderSim);
			builderSim.ClearUndoCache();
		}
		
		public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
		{
			base.Save(registry, writer);
			SerializationExtensions.WriteVersion(writer, cVersion);
			writer.Write(BuildingA);
			writer.Write(BuildingB);
		}
		
		public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
		{
			base.Load(registry, reader);
			SerializationExtensions.ReadVersion(reader, cVersion);
			BuildingA = reader.ReadInt32();
			BuildingB = reader.ReadInt32();
		}
	}
}
