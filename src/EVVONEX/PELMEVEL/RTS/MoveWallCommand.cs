/*
 * Moves a set of builder objects by one shared grid offset in a single command. Execution first
 * takes every listed object out of the grid, then shifts each one by the offset and adds it back.
 * Each moved object raises a move event and a buildingMove quest event. Ids that resolve to no
 * building are skipped. Save and Load handle the id list, the offset and the editor flag in that
 * order.
 */
using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using System.Collections.Generic;
using System.IO;
using UnityEngine;


namespace EVVONEX.PELMEVEL.RTS {
	/// <summary>
	/// This is the move command for builder. It takes an array of buildings and moves them all
	/// in one single command, such that if one fails, then no buildings are moved (because the command fails)
	/// 
	/// This is useful for walls, but should also work for all builder objects such as normal buildings, foundations, log roads. and all custom editor pieces
	/// </summary>
	public sealed class MoveWallCommand : BuilderUserCommand {

        private const bool EditorMoveAllowed = false;
		public List<int> WallSegmentSimIDs;
		public Vec2i16 Offset;
		public bool EditorMove;

		const ushort cVersion = 1;
		public MoveWallCommand() {}

		public MoveWallCommand(List<int> wallSegments, Vec2i16 offset, bool editorMove = false) {
			WallSegmentSimIDs = wallSegments;
			Offset = offset;
			EditorMove = editorMove;
		}
		
		protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null) {
		
			var pass = true;

			for ( int i = 0; i < WallSegmentSimIDs.Count; i++ ) {
				int wallSimId = WallSegmentSimIDs[i];
				var bfBuilder = builderSim.InstanceTable.GetBuildingByInstanceID(wallSimId);
				// An id with no building records an error, but the loop continues, so every bad id
				// gets reported.
				if (bfBuilder == null) {
					errors.ConditionallyAdd($"Failed getting wall by id ({wallSimId}).");
					pass = false;
				}
				else {				
					errors.ConditionallyAdd($"Wall is not movable (why?).");
					pass = false;
				}
			}
			
			return pass;
		}
		
		protected override void BuilderExecute(RTSBuilderSim builderSim) {

			// The offset is relative and is added to each position: an offset of (2,-1) moves a
			// segment at (10,4) to (12,3).
			var futurePosition = Offset.ToFVector2();

			// All segments leave the grid before any of them is moved and re-added. The second
			// loop looks each id up again instead of keeping the first loop's results.
			for (int i = 0; i < WallSegmentSimIDs.Count; i++) {
				int wallSimId = WallSegmentSimIDs[i];
				var bfBuilder = builderSim.InstanceTable.GetBuildingByInstanceID(wallSimId);
				if(bfBuilder != null) {
					builderSim.Grid.Remove(bfBuilder);
				}
			}

			for (int i = 0; i < WallSegmentSimIDs.Count; i++) {
				int wallSimId = WallSegmentSimIDs[i];
				var bfBuilder = builderSim.InstanceTable.GetBuildingByInstanceID(wallSimId);
				if(bfBuilder != null) {
					bfBuilder.Position += futurePosition;
					builderSim.Grid.Add(bfBuilder);

					RTSBuilderEvents.SimEventMove(builderSim, bfBuilder.InstanceID, bfBuilder.Proto.Id);
					// Each moved segment fires its own quest event, so moving 3 segments fires 3
					// events.
					builderSim.QuestManager.OnEventFired(new EventDescription("buildingMove", string.Empty, string.Empty, string.Empty));
				}
			}

		}

		//load and save
		public override void Save(SerializationTypeRegistry registry, BinaryWriter writer) {
			base.Save(registry, writer);
			writer.Write(cVersion);

			// The list goes through the type registry, while the offset and flag are written
			// directly; Load must read them back in this same order.
			registry.WriteList(writer, WallSegmentSimIDs);
			
			writer.Write(Offset);
			writer.Write(EditorMove);

		}

		public override void Load(SerializationTypeRegistry registry, BinaryReader reader) {
			base.Load(registry, reader);
			var version = reader.ReadVersion(cVersion);
			if (version >= 1) {
				WallSegmentSimIDs = registry.ReadList<int>(reader);
				Offset = reader.Read<Vec2i16>(new Vec2i16());
				EditorMove = reader.ReadBoolean();
			}
		}
	}
}
