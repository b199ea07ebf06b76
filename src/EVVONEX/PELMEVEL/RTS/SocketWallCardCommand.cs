/*
 * Sets which wall card the builder's walls use. Execution fills the builder with expansions and
 * foundations, clears the building list of the previously associated wall card, records the new
 * card on the sim and updates the walls. It then walks every building: disabled wall foundations
 * go back to the foundation proto with no card, and exterior walls take the card's proto and join
 * its associated-instance list. It ends by firing a socketWall quest event and a wall-change
 * event.
 */
using EVVONEX.Core;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS {

	public sealed class SocketWallCardCommand : BuilderUserCommand {
		const ushort cVersion = 1;

		/// <summary>
		/// Card id to socket; it stays ProtoId.Null until set by the constructor or Load.
		/// </summary>
		ProtoId mWallCard = ProtoId.Null;

		public SocketWallCardCommand() { }

		public SocketWallCardCommand(ProtoId wallCard){
			mWallCard = wallCard;
		}

		protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, System.Collections.Generic.List<string> errors = null, System.Collections.Generic.List<string> requirementErrors = null) {
			bool pass = true;

			// Requirements only check that the card manager holds an instance for this card.
			var ci = builderSim.CardManager.GetInstance(mWallCard);
			if (ci == null) {
				errors.ConditionallyAdd("Wall CardInstance is null.  index:" + mWallCard.ToString());
				pass = false;
			}
			return pass;
		}

		protected override void BuilderExecute(RTSBuilderSim builderSim) {

            builderSim.FillBuilderWithExpansionsAndFoundations();

			// RESET: if we have an associated card, reset all those built walls with old card
			if (builderSim.AssociatedWall.IsNotNull ) {
				var oldCardInstance = builderSim.CardManager.GetInstance(builderSim.AssociatedWall);
				oldCardInstance.AssociatedInstanceIds.Clear();
			}


			// APPLY: set the proto of all current foundations and done wall segments as the wall
			var cardInstance = builderSim.CardManager.GetInstance(mWallCard);
			
			if(cardInstance == null) {
				return;
			}
			// Recorded before the proto check below, so the sim points at the new card even when
			// the card has no building proto and execution stops.
			builderSim.AssociatedWall = cardInstance.CardId;

			var wallProtoBuilding = cardInstance.GetAssociatedProtoBuilding();
			if(wallProtoBuilding == null) {
				return;
			}
			// Found by the wall proto's foundation name; used both to pick which buildings to
			// visit and as the proto restored on disabled foundations.
			var foundationProto = RTSData.LoadedData.GetProtoObject<ProtoBuilding>(wallProtoBuilding.FoundationName, false);

			// update prototypes. Doesn't update combat data across instances, we don't have to; apply changes to existing buildings
			RTSWallBuilder.UpdateWalls(builderSim);

			//reset shouldn't happen here because it WILL clear the reference before re-applying it as expected by the tests. however, the tests don't test for save/load immediately
			cardInstance.AssociatedInstanceIds.Clear();
			foreach(var building in builderSim.Buildings) {
				var protoBuilding = building.ProtoBuilding;
				// Only foundation buildings and buildings whose family contains "wall" are
				// handled; every other building keeps its proto and card.
				if(protoBuilding != foundationProto && !protoBuilding.Family.Contains("wall")) continue;

				if (building.IsDisabledWallFoundation) {
					building.AssociatedCard = ProtoId.Null;
					building.ModifyProto(foundationProto);
				}
				else if (building.IsWall && !building.IsInteriorWall) {
					building.AssociatedCard = cardInstance.CardId;
					building.ModifyProto((ProtoPlaceable)cardInstance.GetAssociatedProto());
					cardInstance.AssociatedInstanceIds.Add(building.InstanceID);
				}
			}

			// The quest event carries the card proto's name.
			builderSim.QuestManager.OnEventFired(new EventDescription("socketWall", cardInstance.Proto.Name, string.Empty, string.Empty));
			RTSBuilderEvents.SimEventWallChange(builderSim);
		}

		public override void Save(SerializationTypeRegistry registry, System.IO.BinaryWriter writer) {
			base.Save(registry, writer);
			writer.Write(cVersion);
			writer.Write(mWallCard);
		}

		public override void Load(SerializationTypeRegistry registry, System.IO.BinaryReader reader) {
			base.Load(registry, reader);
			var version = reader.ReadVersion(cVersion);
			// Read back at the same point Save wrote it, after the base fields and the version.
			mWallCard = reader.Read(default(ProtoId));
		}
	}
}
