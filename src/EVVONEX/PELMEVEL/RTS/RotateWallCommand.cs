/*
 * Turns a group of wall segments about their shared center in one command, so either every segment
 * moves or none does. Both the requirements check and execution compute the same center from the
 * bounding box of the segment positions, rounded down to an even grid coordinate. Each position is
 * then mapped by swapping its x and y offsets from that center. Requirements reject missing ids,
 * editor moves, and any new spot that overlaps a building outside the group or fails the map's
 * cell test. Execution pulls all segments from the grid before re-adding them at their new spots.
 */
using EVVONEX.Core;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using System.Collections.Generic;
using System.IO;
using UnityEngine;


namespace EVVONEX.PELMEVEL.RTS {

	/// <summary>
	/// Rotates a list of walls in one command as one atomic action
	/// </summary>
	public sealed class RotateWallCommand : BuilderUserCommand {

		private const bool EditorMoveAllowed = false;
		public List<int> WallSegmentSimIDs;
		public bool EditorMove;

		const ushort cVersion = 1;
		public RotateWallCommand() {}

		public RotateWallCommand(List<int> wallSegments, bool editorMove = false) {
			WallSegmentSimIDs = wallSegments;
			EditorMove = editorMove;
		}
		
		protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null) {
		

			for (int i = 0; i < WallSegmentSimIDs.Count; i++) {
				int wallSimId = WallSegmentSimIDs[i];
				var bfBuilder = builderSim.InstanceTable.GetBuildingByInstanceID(wallSimId);
				if (bfBuilder == null) {
					errors.ConditionallyAdd($"Failed getting wall by id ({wallSimId}).");
					return false;
				}

                				
				// EditorMoveAllowed is a constant false, so any command with EditorMove set fails
				// here.
				if (EditorMove && !EditorMoveAllowed) {
					errors.ConditionallyAdd($"Wall is not movable (why?).");
					return false;
				}
			}

			// The bounds start at the extremes, so the first segment found sets both min and max.
			var minPos = new FVector2(FixedPointNumber.MaxValue, FixedPointNumber.MaxValue);
			var maxPos = new FVector2(FixedPointNumber.MinValue, FixedPointNumber.MinValue);
			for (int i = 0; i < WallSegmentSimIDs.Count; i++) {
				int wallSimId = WallSegmentSimIDs[i];
				var bfBuilder = builderSim.InstanceTable.GetBuildingByInstanceID(wallSimId);
				if (bfBuilder != null) {
					FVector2 newPos = bfBuilder.Position;
					if (newPos.x < minPos.x) {
						minPos.x = newPos.x;
					}
					if (newPos.y < minPos.y) {
						minPos.y = newPos.y;
					}
					if (newPos.x > maxPos.x) {
						maxPos.x = newPos.x;
					}
					if (newPos.y > maxPos.y) {
						maxPos.y = newPos.y;
					}
				}
			}
			
			// This is the midpoint of the bounding box: positions spanning x 2 to 12 give 7.
			var offset = (maxPos + minPos) * FixedPointNumber.OneHalf;
            // Subtracting the low bit rounds the integer part down to an even value: 7 becomes 6,
            // 6 stays 6 and -3 becomes -4. Execution applies the same rounding.
            offset.x = FixedPointNumber.Create(offset.x.ToInt() - (offset.x.ToInt() & 1));
			offset.y = FixedPointNumber.Create(offset.y.ToInt() - (offset.y.ToInt() & 1));

            //make sure it doesn't collide with anything
			var wallSimIDSet = new HashSet<int>();
			for (int i = 0; i < WallSegmentSimIDs.Count; i++) {
				wallSimIDSet.Add(WallSegmentSimIDs[i]);
			}
			for (int i = 0; i < WallSegmentSimIDs.Count; i++) {
				int wallSimId = WallSegmentSimIDs[i];
				var bfBuilder = builderSim.InstanceTable.GetBuildingByInstanceID(wallSimId);
				if (bfBuilder != null) {

					// This swaps the offsets from the center: with center (6,4), a segment at
					// (8,4) goes to (6,6).
					FixedPointNumber x = bfBuilder.Position.y - offset.y + offset.x;
					FixedPointNumber y = bfBuilder.Position.x - offset.x + offset.y;
					var newPos = new FVector2(x, y);

					var objectsBelow = builderSim.Grid.GetObjectInCellsFromFootprint(
						(int)newPos.ToVec2i16().x, 
						(int)newPos.ToVec2i16().y, 
						bfBuilder.ProtoBuilding.Footprint.ToFVector2(), null);
					// Anything at the target cells that is not in the group blocks the whole
					// rotation.
					foreach (var objRoot in objectsBelow) {
						if (!wallSimIDSet.Contains(objRoot.InstanceID)) {
							return false; 
						}
					}

					// Passed in as null and filled by SetupBuildingPlacementCells. A non-empty set
					// must fully intersect the map's cells at the new spot, or the rotation fails.
					BitSet cellsThisBuildingOccupies = null;
					builderSim.Map.SetupBuildingPlacementCells(bfBuilder.ProtoBuilding, ref cellsThisBuildingOccupies);
					if (cellsThisBuildingOccupies.Cardinality > 0 && !builderSim.Map.TestCellsFullyIntersect(newPos.ToVec2i16(), bfBuilder.ProtoUnit.Footprint, cellsThisBuildingOccupies)) {
						return false;
					}
				}
			}

			// Reaching this point means every segment's target spot passed both tests.
			return true;
		}
		
		protected override void BuilderExecute(RTSBuilderSim builderSim) {
			// Execution repeats the center computation from the requirements check; the two must
			// stay identical so the checked spots are the ones used.
			var minPos = new FVector2(FixedPointNumber.MaxValue, FixedPointNumber.MaxValue);
			var maxPos = new FVector2(FixedPointNumber.MinValue, FixedPointNumber.MinValue);
			for (int i = 0; i < WallSegmentSimIDs.Count; i++) {
				int wallSimId = WallSegmentSimIDs[i];
				var bfBuilder = builderSim.InstanceTable.GetBuildingByInstanceID(wallSimId);
				if (bfBuilder != null) {
					FVector2 newPos = bfBuilder.Position;
					if (newPos.x < minPos.x) {
						minPos.x = newPos.x;
					}
					if (newPos.y < minPos.y) {
						minPos.y = newPos.y;
					}
					if (newPos.x > maxPos.x) {
						maxPos.x = newPos.x;
					}
					if (newPos.y > maxPos.y) {
						maxPos.y = newPos.y;
					}
					// Each segment is removed from the grid during the bounds pass, so none is
					// re-added while others of the group still hold their old cells.
					builderSim.Grid.Remove(bfBuilder);
				}
			}

			var centroid = (maxPos + minPos) * FixedPointNumber.OneHalf;
            //center on grid
            centroid.x = FixedPointNumber.Create(centroid.x.ToInt() - (centroid.x.ToInt() & 1));
            centroid.y = FixedPointNumber.Create(centroid.y.ToInt() - (centroid.y.ToInt() & 1));

            for (int i = 0; i < WallSegmentSimIDs.Count; i++) {
				int wallSimId = WallSegmentSimIDs[i];
				var bfBuilder = builderSim.InstanceTable.GetBuildingByInstanceID(wallSimId);
				if (bfBuilder != null) {
					FixedPointNumber x = bfBuilder.Position.y - centroid.y + centroid.x;
					FixedPointNumber y = bfBuilder.Position.x - centroid.x + centroid.y;
					var newPos = new FVector2(x, y);
					// The position is set absolutely here, not added as an offset.
					bfBuilder.Position = newPos;
					builderSim.Grid.Add(bfBuilder);

					RTSBuilderEvents.SimEventMove(builderSim, bfBuilder.InstanceID, bfBuilder.Proto.Id);
                    builderSim.QuestManager.OnEventFired(new EventDescription("buildingMove", string.Empty, string.Empty, string.Empty));
                }
			}
		}

		//load and save
		public override void Save(SerializationTypeRegistry registry, BinaryWriter writer) {
			base.Save(registry, writer);
			writer.Write(cVersion);

			// Only the ids and the editor flag are stored; the center is recomputed from current
			// positions each time the command is checked or run.
			registry.WriteList(writer, WallSegmentSimIDs);
			
			writer.Write(EditorMove);

		}

		public override void Load(SerializationTypeRegistry registry, BinaryReader reader) {
			base.Load(registry, reader);
			var version = reader.ReadVersion(cVersion);
			if (version >= 1) {
				WallSegmentSimIDs = registry.ReadList<int>(reader);
				EditorMove = reader.ReadBoolean();
			}
		}
	}
}
