using EVVONEX.Core;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using static EVVONEX.PELMEVEL.RTS.ProtoData.RTSData;

namespace EVVONEX.PELMEVEL.RTS {
	/// <summary>
	/// Per-object fringe data for an expansion blocker; FringeCells is null until postprocessing
	/// frees at least one quadrant, and then holds one bit per footprint cell.
	/// </summary>
	public sealed class SimObjectExpansionData {
		public SimObjectExpansionData(RTSSimObject obj) {
			Owner = obj;
		}

		//	Indices correspond to masks
		public const int cQuadrantIndexAlpha = 0;
		public const int cQuadrantIndexBeta = 1;
		public const int cQuadrantIndexGamma = 2;
		public const int cQuadrantIndexDelta = 3;
		public const int cMaxQuadrants = 4;

		public RTSSimObject Owner { get; private set; }
		public BitSet FringeCells { get; private set; }
		public BitVector32 FringeQuadrants { get; private set; }

		public bool IsFringeExpansion {
			get => FringeCells != null; 
			private set {
				//	Brittle?  Yes.  But it should at least be more efficient than the alternative
				if (value && FringeCells != null) {
					FringeCells.Clear();
				} else {
					// The bitset is sized to the owner's footprint cell count, so local indices
					// from ConvertLocalCoordsToLocalIndex must stay below MapCellIndices.Length.
					FringeCells = value ? new BitSet(Owner.MapCellIndices.Length) : null; 
				}
			}
		}

		/// <summary>
		/// fullQuadrants holds the quadrants that stay blocking; every other quadrant is marked as
		/// fringe and its cells are set in FringeCells.
		/// </summary>
		private void SetupFringeQuadrants(RTSSimulation sim, BitVector32 fullQuadrants) {
			// Setting this first allocates or clears FringeCells, so cells from an earlier call
			// never leak into the new pattern.
			IsFringeExpansion = true;

			Vec2i16 footprint = Owner.ProtoBuilding.Footprint;
			ProtoMap map = sim.Map;

			//	And now generate the pattern of cells for fringe expansions
			//	Again, we could end up chucking this data down the pipe to the View for
			//	tarmac patterning and other fun stuff
			//	But we only need one.  Which only holds exclusion zones.

			//	Iterate the quadrants
			//	Alpha:                0,0 through x/2,y/2, where x,y are footprint components
			//	Beta:               x/2,0 through x,y/2
			//	Gamma:              0,y/2 through x/2,y
			//	Delta:              x/2,y/2 through x,y
			
			BitVector32 fringeQuadrants = new BitVector32();
			for (int i = 0; i < cMaxQuadrants; i++) {
				if (fullQuadrants[i]) {
					continue;
				}

				fringeQuadrants[i] = true;

				SetupFringeQuadrant(map, footprint, i);
			}

			FringeQuadrants = fringeQuadrants;
		}

		private void SetupFringeQuadrant(ProtoMap map, Vec2i16 footprint, int quadrantIndex) {
			Vec2i16 start = new Vec2i16();
			// Integer halving: a 5x3 footprint gives bounds 2,1, so each quadrant covers 2x1 cells
			// and the middle column and row stay unset.
			Vec2i16 bounds = footprint / 2;
			switch (quadrantIndex) {
				case cQuadrantIndexAlpha:
					break;
				case cQuadrantIndexBeta:
					start.x = bounds.x;
					break;
				case cQuadrantIndexGamma:
					start.y = bounds.y;
					break;
				case cQuadrantIndexDelta:
					start = bounds;
					break;
				default:
					BFDebug.Assert("Unreachable: " + quadrantIndex);
					return;
			}

			// If needed, we could avoid this loop by just running one over the individual map cell indices
			// And storing a bitset of the building's cells, then quadranting it on the fly and applying a
			// bitset mask.
			// For now, this is fine.
			Vec2i16 current = start;
			// bounds.y doubles as the remaining row count and is consumed here; start keeps the
			// quadrant's origin for resetting x on each row.
			while (bounds.y > 0) {
				current.x = start.x;
				// We ignore odd footprints here, the center square of the footprint just never gets quadrant data
				int width = bounds.x;
				while (width > 0) {
					// Row-major local index: on a footprint 4 wide, local cell 1,2 maps to 2*4+1 =
					// 9.
					int cellIndex = ConvertLocalCoordsToLocalIndex(current, footprint.x);
					FringeCells[cellIndex] = true;
					width--;
					current.x++;
				}

				bounds.y--;
				current.y++;
			}
		}

		/// <summary>
		/// Assumes coords lie inside the footprint; nothing here checks the range.
		/// </summary>
		private static int ConvertLocalCoordsToLocalIndex(Vec2i16 coords, int footprintX) {
			return (coords.y * footprintX + coords.x);
		}

		public static void PostprocessSim(RTSSimulation sim) {
			new SimPostprocessor(sim).Postprocess();
		}

		public static bool DeployableExpansionBlock(RTSSimObject obj) {
			//	This logic is stupid and ugly and we should really avoid being run into it.
			if (obj == null || !obj.IsExpansionBlocker) {
				return false;
			}

			//	This needn't be here as long as the deployment of expansion blocker cells isn't happening
			//	before the postprocess code we're trying to call from.
			if (!obj.ExpansionData.IsFringeExpansion) {
				return false;
			}

			return true;
		}

		private struct SimPostprocessor {
			private readonly RTSSimulation mSim;
			private readonly ProtoMap mMap;

			//	It would be neat if this, uh,
			//	Found a way to escape post processing?
			//	Because I mean
			//	It needn't be perfectly accurate for us to know we're actually an expansion block
			//	But it's cheaper to check once on deployment and tag these
			//	But yet we still might end up running this for ... ?
			//	You know what I don't feel like limiting the numbers of things this is going to climb through.
			private BitSet mPlaceableCells;
			private ProtoBuilding mPlaceableCellsProto;

			public SimPostprocessor(RTSSimulation sim) {
				mSim = sim;
				mMap = sim.Map;
				mPlaceableCells = null;
				mPlaceableCellsProto = null;
			}

			public void Postprocess() {
				foreach (var entry in mSim.InstanceTable) {
					var obj = entry.Value;
					PostprocessObject(obj);
				}
			}

			/// <summary>
			/// Only expansion blockers get fringe data; every other object keeps null FringeCells.
			/// </summary>
			private void PostprocessObject(RTSSimObject obj) {
				if (!obj.IsExpansionBlocker) {
					return;
				}

				// The placement bitset is rebuilt only when the building proto changes between
				// objects, so runs of the same proto reuse it.
				if (mPlaceableCells == null || mPlaceableCellsProto != obj.ProtoBuilding) {
					mMap.SetupBuildingPlacementCells(obj.ProtoBuilding, ref mPlaceableCells);
					mMap.ConstrainBuildingPlacementCellsToBuildableZones(obj.ProtoBuilding, mPlaceableCells);
					mPlaceableCellsProto = obj.ProtoBuilding;
				}

				Vec2i16 northPort = new Vec2i16(0, -1);
				Vec2i16 westPort = new Vec2i16(-1, 0);
				Vec2i16 eastPort = new Vec2i16(1, 0);
				Vec2i16 southPort = new Vec2i16(0, 1);
				bool northClear = IsOffsetClear(obj, northPort);
				bool westClear = IsOffsetClear(obj, westPort);
				bool eastClear = IsOffsetClear(obj, eastPort);
				bool southClear = IsOffsetClear(obj, southPort);

				var fringeQuadrants = new BitVector32();
				Vec2i16 buildingPosition = obj.Position.ToVec2i16();
				// Buildings at a listed starting city fringe position skip the neighbour test and
				// have every quadrant freed.
				bool isStartingExpansion = AotSafe.Contains(RTSData.ProtoGlobals.StartingCityFringeExpansions, buildingPosition, Vec2i16.Comparer);
				
				if (isStartingExpansion) {
					fringeQuadrants[cQuadrantIndexAlpha] = false;
					fringeQuadrants[cQuadrantIndexBeta] = false;
					fringeQuadrants[cQuadrantIndexGamma] = false;
					fringeQuadrants[cQuadrantIndexDelta] = false;
				} else {
					fringeQuadrants[cQuadrantIndexAlpha] = true;
					fringeQuadrants[cQuadrantIndexBeta] = true;
					fringeQuadrants[cQuadrantIndexGamma] = true;
					fringeQuadrants[cQuadrantIndexDelta] = true;

					// My solution in the previous game, when I didn't get it right, was to just hardcode an override.  We have the time for a nicer solution this time.
					//	This is basically tuned to os our needs.  That's all we can do.
					if (northClear || westClear) {
						fringeQuadrants[cQuadrantIndexAlpha] = false;
					}
					if (northClear || eastClear) {
						fringeQuadrants[cQuadrantIndexBeta] = false;
					}
					if (southClear || westClear) {
						fringeQuadrants[cQuadrantIndexGamma] = false;
					}
					if (southClear || eastClear) {
						fringeQuadrants[cQuadrantIndexDelta] = false;
					}
				}


				// All four quadrants still blocking means no fringe, so ExpansionData is left
				// untouched and IsFringeExpansion stays false.
				if (fringeQuadrants.Cardinality == cMaxQuadrants) {
					return;
				}

				obj.ExpansionData.SetupFringeQuadrants(mSim, fringeQuadrants);
			}

			/// <summary>
			/// Tests a footprint-sized block shifted one full footprint in the given direction,
			/// e.g. a 4x4 building checking east looks at the block starting 4 cells to the right.
			/// </summary>
			private bool IsOffsetClear(RTSSimObject obj, Vec2i16 offset) {
				Vec2i16 position = obj.Position.ToVec2i16();
				Vec2i16 footprint = obj.Proto.Footprint;
				Vec2i16 extrusion = footprint * offset;


				foreach (GridCellPosition cp in mMap.Cells(position + extrusion, footprint, false)) {
					//	A better way to do this might be with bitset logic(set our bitset, modify it with the placement bitset, then mask them)
					//	That's out of scope for now.
					if (!mPlaceableCells[cp.Index]) {
						return false;
					}

					MapGridCell cell = mSim.Grid[cp.Index];

					//	The is-expansion-blocker part of this should be a constraint on Building 
					//	Any other expansion blocking types are not supported, but, they may work!

					//	Note: no burden blocking tiles included because those are walls, and technically are not within a building.
					RTSSimObject buildingOnGround = cell[0];
					if (buildingOnGround != null) {
						//	We reserve the right to build/place walls anywhere!

						if (buildingOnGround.ProtoBuilding.IsFoundation && buildingOnGround.ProtoBuilding.Name.Contains("wall")) {
							continue;
						}

						if (buildingOnGround.IsExpansionBlocker) {
							return false;
						}
					}
				}

				return true;
			}
		}
	}
}
