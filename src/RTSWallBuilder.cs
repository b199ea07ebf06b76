/*
 * Works out where wall segments belong around the cleared part of a grid map. In the builder it
 * also makes the placed wall buildings match that layout; in battle it only reports cell indices.
 * The map is split into square blocks of ExpansionSpacing + WallSpacing cells, and cleared blocks
 * are marked in mClearMap. CreateWallPoints then puts wall points along each side of a cleared
 * expansion that faces an uncleared block, and gatehouses take over the wall points inside their
 * box. All working sets are static and shared by both entry points: UpdateWallsSetup empties them
 * first and UpdateWallsCleanup empties them last, so one call must finish before another begins.
 */
using System.Collections.Generic;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Session;

public class RTSWallBuilder
{
	/// <summary>
	/// ExpansionSpacing is the side of an expansion's open area, and WallSpacing is both the step
	/// between wall points and the width of the wall band. Their sum, 8 with these values, is the
	/// block size that maps grid coordinates to mClearMap cells. Both fields are public and
	/// writable, and changing either shifts every derived index.
	/// </summary>
	public static short ExpansionSpacing = 6;
	public static short WallSpacing = 2;

	/// <summary>
	/// Accepts an interior wall line only when its midpoint cell is not an exterior wall point and
	/// holds no builder object other than an interior wall. For example, start (10,4) and end
	/// (10,14) give midpoint (10,9). A null cell counts as free, and objects that are not
	/// RTSBuilderObject are ignored.
	/// </summary>
	private static bool TestInteriorWallLine(RTSBuilderSim builderSim, RTSBuilderSim.WallLine wallLine)
	{
		ProtoMap map = builderSim.Map;
		MapGrid grid = builderSim.Grid;
		Vec2i16 midPoint = (wallLine.start + wallLine.end) / 2;
		int cellIndex = map.ConvertGridCoordsToGridIndex(midPoint);
		if (RTSWallBuilder.mWallPoints.Contains(cellIndex))
		{
			return false;
		}
		MapGridCell cell = grid.GetCell(midPoint);
		if (cell != null)
		{
			foreach (RTSSimObject simObject in cell)
			{
				RTSBuilderObject builderObject = simObject as RTSBuilderObject;
				if (builderObject != null && !builderObject.IsInteriorWall)
				{
					return false;
				}
			}
		}
		return true;
	}

	private static void CreateWallPoints(RTSBuilderSim builderSim, ProtoMap map)
	{
		foreach (Vec2i16 expansionPos in RTSWallBuilder.mClearedExpansionPos)
		{
			Vec2i16 clearPos = expansionPos;
			// This index uses the full map width, so ConvertGridIndexToGridCoords below gets the
			// expansion's grid coordinates back. The neighbour indices use the clear-map width
			// instead.
			int expansionIndex = (int)(clearPos.x + clearPos.y * map.GridWidth);
			// Converts grid coordinates to block coordinates. For example, an expansion at (16,8)
			// is block (2,1), so its north neighbour is block (2,2) with index 2 + 2 *
			// mClearMapWidth.
			clearPos /= (short)(RTSWallBuilder.ExpansionSpacing + RTSWallBuilder.WallSpacing);
			Vec2i16 northPos = clearPos;
			northPos.y += 1;
			Vec2i16 southPos = clearPos;
			southPos.y -= 1;
			Vec2i16 eastPos = clearPos;
			eastPos.x += 1;
			Vec2i16 westPos = clearPos;
			westPos.x -= 1;
			int northIndex = (int)(northPos.x + northPos.y * RTSWallBuilder.mClearMapWidth);
			int southIndex = (int)(southPos.x + southPos.y * RTSWallBuilder.mClearMapWidth);
			int eastIndex = (int)(eastPos.x + eastPos.y * RTSWallBuilder.mClearMapWidth);
			int westIndex = (int)(westPos.x + westPos.y * RTSWallBuilder.mClearMapWidth);
			// A side is walled only when the block beyond it is not cleared, so two adjacent
			// cleared expansions get no wall between them.
			if (!RTSWallBuilder.mClearMap[northIndex])
			{
				RTSWallBuilder.mClearNorth.Add(expansionIndex);
			}
			if (!RTSWallBuilder.mClearMap[southIndex])
			{
				RTSWallBuilder.mClearSouth.Add(expansionIndex);
			}
			if (!RTSWallBuilder.mClearMap[eastIndex])
			{
				RTSWallBuilder.mClearEast.Add(expansionIndex);
			}
			if (!RTSWallBuilder.mClearMap[westIndex])
			{
				RTSWallBuilder.mClearWest.Add(expansionIndex);
			}
		}
		// The south edge is the row y - WallSpacing, with x running from x - 2 to x + 6 in steps
		// of 2. For an expansion at (16,8) that gives five points, (14,6) through (22,6), corners
		// included.
		foreach (int expansionIndex in RTSWallBuilder.mClearSouth)
		{
			Vec2i16 coords;
			map.ConvertGridIndexToGridCoords(expansionIndex, out coords);
			coords.y -= RTSWallBuilder.WallSpacing;
			int endX = (int)(coords.x + RTSWallBuilder.ExpansionSpacing);
			for (coords.x -= RTSWallBuilder.WallSpacing; coords.x <= endX; coords.x += RTSWallBuilder.WallSpacing)
			{
				int item = map.ConvertGridCoordsToGridIndex(coords);
				if (!RTSWallBuilder.mWallPoints.Contains(item))
				{
					RTSWallBuilder.mWallPoints.Add(item);
				}
			}
		}
		// The north edge is the row y + ExpansionSpacing. For the (16,8) example that is (14,14)
		// through (22,14), so the two rows enclose the 6-cell open area with one band on each
		// side.
		foreach (int expansionIndex in RTSWallBuilder.mClearNorth)
		{
			Vec2i16 coords;
			map.ConvertGridIndexToGridCoords(expansionIndex, out coords);
			coords.y += RTSWallBuilder.ExpansionSpacing;
			int endX = (int)(coords.x + RTSWallBuilder.ExpansionSpacing);
			for (coords.x -= RTSWallBuilder.WallSpacing; coords.x <= endX; coords.x += RTSWallBuilder.WallSpacing)
			{
				int item = map.ConvertGridCoordsToGridIndex(coords);
				if (!RTSWallBuilder.mWallPoints.Contains(item))
				{
					RTSWallBuilder.mWallPoints.Add(item);
				}
			}
		}
		// The west edge is the column x - WallSpacing. For the (16,8) example that is x 14, with y
		// from 6 to 14, which reuses the corner points of the south and north rows.
		foreach (int expansionIndex in RTSWallBuilder.mClearWest)
		{
			Vec2i16 coords;
			map.ConvertGridIndexToGridCoords(expansionIndex, out coords);
			coords.x -= RTSWallBuilder.WallSpacing;
			int endY = (int)(coords.y + RTSWallBuilder.ExpansionSpacing);
			for (coords.y -= RTSWallBuilder.WallSpacing; coords.y <= endY; coords.y += RTSWallBuilder.WallSpacing)
			{
				int item = map.ConvertGridCoordsToGridIndex(coords);
				if (!RTSWallBuilder.mWallPoints.Contains(item))
				{
					RTSWallBuilder.mWallPoints.Add(item);
				}
			}
		}
		// The east edge is the column x + ExpansionSpacing. For the (16,8) example that is x 22.
		// Corners shared by two sides are stored once because of the Contains check.
		foreach (int expansionIndex in RTSWallBuilder.mClearEast)
		{
			Vec2i16 coords;
			map.ConvertGridIndexToGridCoords(expansionIndex, out coords);
			coords.x += RTSWallBuilder.ExpansionSpacing;
			int endY = (int)(coords.y + RTSWallBuilder.ExpansionSpacing);
			for (coords.y -= RTSWallBuilder.WallSpacing; coords.y <= endY; coords.y += RTSWallBuilder.WallSpacing)
			{
				int item = map.ConvertGridCoordsToGridIndex(coords);
				if (!RTSWallBuilder.mWallPoints.Contains(item))
				{
					RTSWallBuilder.mWallPoints.Add(item);
				}
			}
		}
		// Interior points are made only in the builder. Battle passes null and builds its interior
		// cells from its own line arrays.
		if (builderSim != null)
		{
			foreach (RTSBuilderSim.WallLine line in builderSim.mInteriorNorthWallLines)
			{
				Vec2i16 start = line.start;
				while (start.x < line.end.x)
				{
					int cellIndex = map.ConvertGridCoordsToGridIndex(start);
					if (!RTSWallBuilder.mWallPoints.Contains(cellIndex) && !RTSWallBuilder.mInteriorWallPoints.Contains(cellIndex))
					{
						RTSWallBuilder.mInteriorWallPoints.Add(cellIndex);
					}
					start.x += RTSWallBuilder.WallSpacing;
				}
			}
			foreach (RTSBuilderSim.WallLine line in builderSim.mInteriorEastWallLines)
			{
				Vec2i16 start = line.start;
				while (start.y < line.end.y)
				{
					int cellIndex = map.ConvertGridCoordsToGridIndex(start);
					if (!RTSWallBuilder.mWallPoints.Contains(cellIndex) && !RTSWallBuilder.mInteriorWallPoints.Contains(cellIndex))
					{
						RTSWallBuilder.mInteriorWallPoints.Add(cellIndex);
					}
					start.y += RTSWallBuilder.WallSpacing;
				}
			}
		}
		// The side lists are used up here, and emptying them lets the next call start from
		// nothing.
		RTSWallBuilder.mClearSouth.Clear();
		RTSWallBuilder.mClearNorth.Clear();
		RTSWallBuilder.mClearEast.Clear();
		RTSWallBuilder.mClearWest.Clear();
	}

	/// <summary>
	/// Step order matters: mark cleared blocks, optionally strip walls, build interior lines,
	/// compute wall points, let gatehouses claim points, reconcile existing walls, then create the
	/// missing ones and renumber. removedIds collects the instance ID of every building
	/// unregistered or reverted along the way.
	/// </summary>
	public static void UpdateWalls(RTSBuilderSim builderSim, bool clearInteriorWalls = false, bool clearExteriorWalls = false)
	{
		builderSim.FillBuilderWithExpansionsAndFoundations();
		RTSWallBuilder.UpdateWallsSetup();
		ProtoMap map = builderSim.Map;
		ProtoId associatedWall = builderSim.AssociatedWall;
		// One clear-map column per block plus one. For example, GridWidth 128 gives 128 / 8 + 1 =
		// 17 columns.
		RTSWallBuilder.mClearMapWidth = (int)(map.GridWidth / (RTSWallBuilder.ExpansionSpacing + RTSWallBuilder.WallSpacing) + 1);
		RTSWallBuilder.mClearMap = new BitSet(RTSWallBuilder.mClearMapWidth * (map.GridHeight / RTSWallBuilder.ExpansionSpacing), false, true);
		// The interior line lists are rebuilt from scratch on every call from the InteriorWalls*
		// instance lists.
		builderSim.mInteriorEastWallLines.Clear();
		builderSim.mInteriorNorthWallLines.Clear();
		List<int> removedIds = new List<int>();
		// Buildings are gathered into mBuildingsToRemove first and unregistered afterwards, so
		// Buildings is not changed while it is being enumerated.
		if (clearInteriorWalls)
		{
			RTSWallBuilder.mBuildingsToRemove.Clear();
			foreach (RTSBuilderObject building in builderSim.Buildings)
			{
				if (building.IsInteriorWall)
				{
					RTSWallBuilder.mBuildingsToRemove.Add(building);
				}
			}
			foreach (RTSBuilderObject building in RTSWallBuilder.mBuildingsToRemove)
			{
				removedIds.Add(building.InstanceID);
				builderSim.UnregisterBuilding(building, false);
			}
		}
		if (clearExteriorWalls)
		{
			RTSWallBuilder.mBuildingsToRemove.Clear();
			foreach (RTSBuilderObject building in builderSim.Buildings)
			{
				if (building.IsWall && !building.IsInteriorWall)
				{
					RTSWallBuilder.mBuildingsToRemove.Add(building);
				}
			}
			foreach (RTSBuilderObject building in RTSWallBuilder.mBuildingsToRemove)
			{
				removedIds.Add(building.InstanceID);
				builderSim.UnregisterBuilding(building, false);
			}
		}
		RTSWallBuilder.mBuildingsToRemove.Clear();
		// Without an associated wall card no block is marked and no point is made. The reconcile
		// step then finds both point sets empty and unregisters every wall building, and nothing
		// new is created.
		if (associatedWall.IsNotNull)
		{
			foreach (int id in builderSim.ClearedExpansionIds)
			{
				// For each cleared expansion, both its exact grid position and the bit for its
				// block are recorded.
				Vec2i16 expansionPos = ProtoExpansionPriceTier.IdToCoordinate(id, builderSim.Grid);
				RTSWallBuilder.mClearedExpansionPos.Add(expansionPos);
				expansionPos /= (short)(RTSWallBuilder.ExpansionSpacing + RTSWallBuilder.WallSpacing);
				int clearIndex = (int)(expansionPos.x + expansionPos.y * RTSWallBuilder.mClearMapWidth);
				RTSWallBuilder.mClearMap.Set(clearIndex, true);
			}
			// Starting city expansions always count as cleared, whatever ClearedExpansionIds
			// holds.
			foreach (Vec2i16 startingExpansion in RTSData.ProtoGlobals.StartingCityExpansions)
			{
				Vec2i16 expansionPos = startingExpansion;
				RTSWallBuilder.mClearedExpansionPos.Add(expansionPos);
				expansionPos /= (short)(RTSWallBuilder.ExpansionSpacing + RTSWallBuilder.WallSpacing);
				int clearIndex = (int)(expansionPos.x + expansionPos.y * RTSWallBuilder.mClearMapWidth);
				RTSWallBuilder.mClearMap.Set(clearIndex, true);
			}
			if (builderSim.InteriorWallsEast != null)
			{
				// The loop runs backwards so that RemoveAt(i) cannot shift entries not yet
				// visited. IDs with no matching building stay in the list untouched.
				for (int i = builderSim.InteriorWallsEast.Count - 1; i >= 0; i--)
				{
					int instanceId = builderSim.InteriorWallsEast[i];
					RTSBuilderObject building = builderSim.InstanceTable.GetBuildingByInstanceID(instanceId);
					if (building != null)
					{
						RTSBuilderSim.WallLine wallLine = new RTSBuilderSim.WallLine();
						wallLine.start = building.Position.ToVec2i16();
						// Centres the line on the building's footprint. A footprint of 8 adds (8 -
						// 6) / 2 = 1. The start then moves down one band and across by
						// ExpansionSpacing, and the end lies 10 cells above the start, spanning
						// the area plus a band at each end.
						wallLine.start += (short)(((int)building.ProtoBuilding.Footprint.x - (int)RTSWallBuilder.ExpansionSpacing) / 2);
						wallLine.start.y -= RTSWallBuilder.WallSpacing;
						wallLine.start.x += RTSWallBuilder.ExpansionSpacing;
						wallLine.end = wallLine.start;
						wallLine.end.y += (short)((int)RTSWallBuilder.ExpansionSpacing + (int)RTSWallBuilder.WallSpacing * 2);
						if (RTSWallBuilder.TestInteriorWallLine(builderSim, wallLine))
						{
							builderSim.mInteriorEastWallLines.Add(wallLine);
						}
						else
						{
							builderSim.InteriorWallsEast.RemoveAt(i);
						}
					}
				}
			}
			if (builderSim.InteriorWallsWest != null)
			{
				for (int j = builderSim.InteriorWallsWest.Count - 1; j >= 0; j--)
				{
					int instanceId = builderSim.InteriorWallsWest[j];
					RTSBuilderObject building = builderSim.InstanceTable.GetBuildingByInstanceID(instanceId);
					if (building != null)
					{
						RTSBuilderSim.WallLine wallLine = new RTSBuilderSim.WallLine();
						wallLine.start = building.Position.ToVec2i16();
						// The west line sits one band left of the building. It goes into
						// mInteriorEastWallLines because that list holds every vertical line
						// walked along y, whichever side it came from.
						wallLine.start += (short)(((int)building.ProtoBuilding.Footprint.x - (int)RTSWallBuilder.ExpansionSpacing) / 2);
						wallLine.start.y -= RTSWallBuilder.WallSpacing;
						wallLine.start.x -= RTSWallBuilder.WallSpacing;
						wallLine.end = wallLine.start;
						wallLine.end.y += (short)((int)RTSWallBuilder.ExpansionSpacing + (int)RTSWallBuilder.WallSpacing * 2);
						if (RTSWallBuilder.TestInteriorWallLine(builderSim, wallLine))
						{
							builderSim.mInteriorEastWallLines.Add(wallLine);
						}
						else
						{
							builderSim.InteriorWallsWest.RemoveAt(j);
						}
					}
				}
			}
			if (builderSim.InteriorWallsNorth != null)
			{
				for (int k = builderSim.InteriorWallsNorth.Count - 1; k >= 0; k--)
				{
					int instanceId = builderSim.InteriorWallsNorth[k];
					RTSBuilderObject building = builderSim.InstanceTable.GetBuildingByInstanceID(instanceId);
					if (building != null)
					{
						RTSBuilderSim.WallLine wallLine = new RTSBuilderSim.WallLine();
						wallLine.start = building.Position.ToVec2i16();
						// North and south lines are horizontal and centred with Footprint.y. North
						// sits ExpansionSpacing above the building and runs 10 cells along x from
						// one band to its left.
						wallLine.start += (short)(((int)building.ProtoBuilding.Footprint.y - (int)RTSWallBuilder.ExpansionSpacing) / 2);
						wallLine.start.x -= RTSWallBuilder.WallSpacing;
						wallLine.start.y += RTSWallBuilder.ExpansionSpacing;
						wallLine.end = wallLine.start;
						wallLine.end.x += (short)((int)RTSWallBuilder.ExpansionSpacing + (int)RTSWallBuilder.WallSpacing * 2);
						if (RTSWallBuilder.TestInteriorWallLine(builderSim, wallLine))
						{
							builderSim.mInteriorNorthWallLines.Add(wallLine);
						}
						else
						{
							builderSim.InteriorWallsNorth.RemoveAt(k);
						}
					}
				}
			}
			if (builderSim.InteriorWallsSouth != null)
			{
				for (int l = builderSim.InteriorWallsSouth.Count - 1; l >= 0; l--)
				{
					int instanceId = builderSim.InteriorWallsSouth[l];
					RTSBuilderObject building = builderSim.InstanceTable.GetBuildingByInstanceID(instanceId);
					if (building != null)
					{
						RTSBuilderSim.WallLine wallLine = new RTSBuilderSim.WallLine();
						wallLine.start = building.Position.ToVec2i16();
						// The south line sits one band below the building. It joins
						// mInteriorNorthWallLines, the list of horizontal lines walked along x.
						wallLine.start += (short)(((int)building.ProtoBuilding.Footprint.y - (int)RTSWallBuilder.ExpansionSpacing) / 2);
						wallLine.start.x -= RTSWallBuilder.WallSpacing;
						wallLine.start.y -= RTSWallBuilder.WallSpacing;
						wallLine.end = wallLine.start;
						wallLine.end.x += (short)((int)RTSWallBuilder.ExpansionSpacing + (int)RTSWallBuilder.WallSpacing * 2);
						if (RTSWallBuilder.TestInteriorWallLine(builderSim, wallLine))
						{
							builderSim.mInteriorNorthWallLines.Add(wallLine);
						}
						else
						{
							builderSim.InteriorWallsSouth.RemoveAt(l);
						}
					}
				}
			}
			// Runs after the interior lines are known, so the interior walk inside
			// CreateWallPoints can skip cells already taken by exterior points.
			RTSWallBuilder.CreateWallPoints(builderSim, map);
			RTSWallBuilder.mGatehousePoints.Clear();
			RTSWallBuilder.mBuildingsToRemove.Clear();
			foreach (RTSBuilderObject gatehouse in builderSim.Buildings)
			{
				if (gatehouse.ProtoUnit.Tags[ProtoUnitTag.GateHouse])
				{
					Vec2i16 gatehousePos = gatehouse.Position.ToVec2i16();
					gatehouse.GatehouseCorners = 0;
					FVector2 centerPoint = gatehouse.CenterPoint;
					bool takenNorthEast = false;
					bool takenNorthWest = false;
					bool takenSouthEast = false;
					bool takenSouthWest = false;
					// The first pass records which quadrants are already held by gatehouses
					// handled earlier in this loop. This gatehouse's own cells are only added in
					// the second pass. The box runs from the position to the position plus 8.
					foreach (GridCellPosition cellPosition in map.CellsInBox(gatehousePos, gatehousePos + RTSWallBuilder.ExpansionSpacing + RTSWallBuilder.WallSpacing))
					{
						int cellIndex = cellPosition.Index;
						if (RTSWallBuilder.mGatehousePoints.Contains(cellIndex))
						{
							// A cell level with the centre point counts as south, or as west for
							// x.
							bool isNorth = (long)cellPosition.Coords.y > centerPoint.y;
							bool isEast = (long)cellPosition.Coords.x > centerPoint.x;
							if (isNorth)
							{
								if (isEast)
								{
									takenNorthEast = true;
								}
								else
								{
									takenNorthWest = true;
								}
							}
							else if (isEast)
							{
								takenSouthEast = true;
							}
							else
							{
								takenSouthWest = true;
							}
						}
					}
					// Every exterior point in the box is removed, so no wall is built under the
					// gatehouse. Each removed point sets its quadrant's bit unless that quadrant
					// is taken: 1 north-east, 2 south-east, 4 north-west, 8 south-west. For
					// example, free points removed in the north-east and south-east give 3.
					foreach (GridCellPosition cellPosition in map.CellsInBox(gatehousePos, gatehousePos + RTSWallBuilder.ExpansionSpacing + RTSWallBuilder.WallSpacing))
					{
						int cellIndex = cellPosition.Index;
						bool removedWall = false;
						if (RTSWallBuilder.mWallPoints.Contains(cellIndex))
						{
							RTSWallBuilder.mWallPoints.Remove(cellIndex);
							removedWall = true;
						}
						RTSWallBuilder.mGatehousePoints.Add(cellIndex);
						if (removedWall)
						{
							bool isNorth = (long)cellPosition.Coords.y > centerPoint.y;
							bool isEast = (long)cellPosition.Coords.x > centerPoint.x;
							if (isNorth)
							{
								if (isEast)
								{
									if (!takenNorthEast)
									{
										gatehouse.GatehouseCorners |= 1;
									}
								}
								else if (!takenNorthWest)
								{
									gatehouse.GatehouseCorners |= 4;
								}
							}
							else if (isEast)
							{
								if (!takenSouthEast)
								{
									gatehouse.GatehouseCorners |= 2;
								}
							}
							else if (!takenSouthWest)
							{
								gatehouse.GatehouseCorners |= 8;
							}
						}
					}
					// Zero corners means this gatehouse displaced no free wall point, so it is
					// queued to be turned back into its foundation.
					if (gatehouse.GatehouseCorners == 0)
					{
						RTSWallBuilder.mBuildingsToRemove.Add(gatehouse);
					}
					else
					{
						builderSim.Grid.UpdateBuildingObstruction(gatehouse);
					}
				}
			}
		}
		// Only gatehouses queued in the block above reach this loop, because the list was emptied
		// before it.
		foreach (RTSBuilderObject gatehouse in RTSWallBuilder.mBuildingsToRemove)
		{
			// Unlinks the gatehouse from its card, both in the card's instance list and on the
			// building.
			RTSCardInstanceData cardInstance = builderSim.CardManager.GetInstance(gatehouse.AssociatedCard);
			cardInstance.AssociatedInstanceIds.Remove(gatehouse.InstanceID);
			gatehouse.AssociatedCard = ProtoId.Null;
			ProtoBuilding foundation = gatehouse.ProtoBuilding.Foundation;
			Vec2i16 position = gatehouse.Position.ToVec2i16();
			Vec2i16 socketPosition = ProtoBuilding.CalculateSocketPosition(position, gatehouse.ProtoBuilding, foundation);
			// The building leaves the grid before its position and card data change and is added
			// back afterwards, so the grid reflects the foundation's socket position.
			builderSim.Grid.Remove(gatehouse);
			if (socketPosition != position)
			{
				gatehouse.Position = socketPosition.ToFVector2();
			}
			gatehouse.SetRuntimeCardData(new RuntimeCardReference(foundation, 1));
			builderSim.Grid.Add(gatehouse);
			RTSBuilderEvents.SimEventFoundationChange(builderSim, gatehouse.InstanceID);
			removedIds.Add(gatehouse.InstanceID);
		}
		RTSWallBuilder.mBuildingsToRemove.Clear();
		// A wall building standing on a wanted exterior point uses that point up, whatever its
		// interior flag. Otherwise it may use up an interior point, and if it matches neither it
		// is queued for removal. Afterwards both sets hold only the points that still need a wall.
		foreach (RTSBuilderObject building in builderSim.Buildings)
		{
			if (building.IsWall)
			{
				int cellIndex = map.GetCellIndex(building.Position);
				if (RTSWallBuilder.mWallPoints.Contains(cellIndex))
				{
					RTSWallBuilder.mWallPoints.Remove(cellIndex);
				}
				else if (RTSWallBuilder.mInteriorWallPoints.Contains(cellIndex))
				{
					RTSWallBuilder.mInteriorWallPoints.Remove(cellIndex);
				}
				else
				{
					RTSWallBuilder.mBuildingsToRemove.Add(building);
				}
			}
		}
		// These are walls left over from an earlier layout that no current point needs.
		foreach (RTSBuilderObject building in RTSWallBuilder.mBuildingsToRemove)
		{
			removedIds.Add(building.InstanceID);
			builderSim.UnregisterBuilding(building, false);
		}
		RTSWallBuilder.mBuildingsToRemove.Clear();
		if (associatedWall.IsNotNull)
		{
			RTSCardInstanceData wallCard = builderSim.CardManager.GetInstance(associatedWall);
			ProtoBuilding wallProto = wallCard.GetAssociatedProtoBuilding();
			List<int> newWalls = new List<int>();
			if (wallProto != null)
			{
				ProtoBuilding interiorWallProto = wallProto.InteriorWallProto.Proto as ProtoBuilding;
				foreach (int wallIndex in RTSWallBuilder.mWallPoints)
				{
					Vec2i16 coords;
					map.ConvertGridIndexToGridCoords(wallIndex, out coords);
					// Each remaining exterior point gets a building from the wall card placed at
					// the point's coordinates and linked back to that card.
					RTSBuilderObject wall = builderSim.FillBuilding(wallCard.CardReference, new FVector2((long)coords.x, (long)coords.y), false);
					newWalls.Add(wall.InstanceID);
					wall.AssociatedCard = wallCard.CardId;
				}
				if (interiorWallProto != null)
				{
					// Interior walls use the card of the wall proto's interior variant with count
					// 1 and keep no associated card. Points where FillBuilding returns null are
					// skipped.
					RuntimeCardReference cardReference = new RuntimeCardReference(interiorWallProto.AssociatedProtoCard, 1);
					foreach (int wallIndex in RTSWallBuilder.mInteriorWallPoints)
					{
						Vec2i16 coords;
						map.ConvertGridIndexToGridCoords(wallIndex, out coords);
						RTSBuilderObject interiorWall = builderSim.FillBuilding(cardReference, new FVector2((long)coords.x, (long)coords.y), false);
						if (interiorWall != null)
						{
							newWalls.Add(interiorWall.InstanceID);
							interiorWall.AssociatedCard = ProtoId.Null;
						}
					}
				}
			}
			// Instance IDs are left as they are while the grid designer is editing.
			bool reorder = true;
			if (RTSSession.GridDesignerEditing)
			{
				reorder = false;
			}
			if (reorder)
			{
				RTSWallBuilder.ReorderInstanceIDs(builderSim, wallCard, newWalls, removedIds);
			}
			// Fires whenever an associated wall card exists, even if nothing changed.
			RTSBuilderEvents.SimEventWallChange(builderSim);
		}
		RTSWallBuilder.UpdateWallsCleanup();
	}

	/// <summary>
	/// Gives every "wall" family building a consecutive instance ID, starting at the lowest ID in
	/// the group and following sorted position order. For example, IDs 10, 12 and 15 become 10, 11
	/// and 12 by position; table entries 13 to 15 are then removed and those IDs dropped from
	/// buildingsToRemove.
	/// </summary>
	private static void ReorderInstanceIDs(RTSBuilderSim builderSim, RTSCardInstanceData wallCard, List<int> newWalls, List<int> buildingsToRemove)
	{
		int minInstance = 2147483647;
		int maxInstance = -1;
		List<RTSBuilderObject> buildingsWithFamily = builderSim.GetBuildingsWithFamily("wall", null);
		// The min and max are gathered inside the comparer; a single wall, which the sort never
		// compares, is read directly after the sort.
		buildingsWithFamily.Sort((RTSBuilderObject first, RTSBuilderObject second) => {
			if (first.InstanceID > maxInstance)
			{
				maxInstance = first.InstanceID;
			}
			if (second.InstanceID > maxInstance)
			{
				maxInstance = second.InstanceID;
			}
			if (first.InstanceID < minInstance)
			{
				minInstance = first.InstanceID;
			}
			if (second.InstanceID < minInstance)
			{
				minInstance = second.InstanceID;
			}
			return first.Position.ToVec2i16().CompareTo(second.Position.ToVec2i16());
		});
		if (buildingsWithFamily.Count == 1)
		{
			minInstance = buildingsWithFamily[0].InstanceID;
			maxInstance = buildingsWithFamily[0].InstanceID;
		}
		// The card's list is rebuilt in the new order and holds only exterior walls that are not
		// disabled foundations.
		wallCard.AssociatedInstanceIds.Clear();
		for (int i = 0; i < buildingsWithFamily.Count; i++)
		{
			RTSBuilderObject wall = buildingsWithFamily[i];
			// Overwrites the table slot at the new ID. An old slot is cleared only if a later wall
			// overwrites it or the loop below removes it.
			builderSim.InstanceTable.Set(minInstance + i, wall);
			wall.InstanceID = minInstance + i;
			if (wall.IsWall && !wall.IsInteriorWall && !wall.IsDisabledWallFoundation)
			{
				wallCard.AssociatedInstanceIds.Add(wall.InstanceID);
			}
		}
		// Removes the IDs above the new range up to the old maximum. With no walls, min stays
		// int.MaxValue and max stays -1, so neither loop runs and only the card list is cleared.
		for (int j = buildingsWithFamily.Count; j + minInstance <= maxInstance; j++)
		{
			builderSim.InstanceTable.Remove(minInstance + j);
			if (buildingsToRemove.Contains(minInstance + j))
			{
				buildingsToRemove.Remove(minInstance + j);
			}
		}
	}

	/// <summary>
	/// mGatehousePoints and the side lists are left as they are here.
	/// </summary>
	private static void UpdateWallsCleanup()
	{
		RTSWallBuilder.mWallPoints.Clear();
		RTSWallBuilder.mInteriorWallPoints.Clear();
		RTSWallBuilder.mClearMap.Clear();
		RTSWallBuilder.mClearedExpansionPos.Clear();
	}

	/// <summary>
	/// mClearMap is not reset here, because both callers create a new BitSet right after this call.
	/// </summary>
	private static void UpdateWallsSetup()
	{
		RTSWallBuilder.mClearNorth.Clear();
		RTSWallBuilder.mClearSouth.Clear();
		RTSWallBuilder.mClearEast.Clear();
		RTSWallBuilder.mClearWest.Clear();
		RTSWallBuilder.mWallPoints.Clear();
		RTSWallBuilder.mInteriorWallPoints.Clear();
		RTSWallBuilder.mClearedExpansionPos.Clear();
	}

	/// <summary>
	/// Computes exterior and interior wall cell indices for a battle from the opponent's cleared
	/// expansions and writes them into the caller's lists, building nothing. In sandbox mode it
	/// returns at once and leaves the lists unchanged. Gatehouses here are never reverted: their
	/// obstruction is updated even when no corner is set.
	/// </summary>
	public static void UpdateWallsBattle(RTSBattleSim battleSim, ref List<int> wallCellIndices, ref List<int> interiorWallCellIndices, RTSBuilderSim.WallLine[] interiorNorthWallLines, RTSBuilderSim.WallLine[] interiorEastWallLines)
	{
		if (battleSim.SandboxMode)
		{
			return;
		}
		RTSWallBuilder.UpdateWallsSetup();
		ProtoMap map = battleSim.Map;
		List<int> expansionsClearedIds = battleSim.GeneratedBattle.OpponentData.ExpansionsClearedIds;
		RTSWallBuilder.mClearMapWidth = (int)(map.GridWidth / (RTSWallBuilder.ExpansionSpacing + RTSWallBuilder.WallSpacing) + 1);
		RTSWallBuilder.mClearMap = new BitSet(RTSWallBuilder.mClearMapWidth * (map.GridHeight / RTSWallBuilder.ExpansionSpacing), false, true);
		foreach (int expansionId in expansionsClearedIds)
		{
			Vec2i16 expansionPos = ProtoExpansionPriceTier.IdToCoordinate(expansionId, battleSim.Grid);
			RTSWallBuilder.mClearedExpansionPos.Add(expansionPos);
			expansionPos /= (short)(RTSWallBuilder.ExpansionSpacing + RTSWallBuilder.WallSpacing);
			int clearIndex = (int)(expansionPos.x + expansionPos.y * RTSWallBuilder.mClearMapWidth);
			RTSWallBuilder.mClearMap.Set(clearIndex, true);
		}
		foreach (Vec2i16 startingExpansion in RTSData.ProtoGlobals.StartingCityExpansions)
		{
			Vec2i16 expansionPos = startingExpansion;
			RTSWallBuilder.mClearedExpansionPos.Add(expansionPos);
			expansionPos /= (short)(RTSWallBuilder.ExpansionSpacing + RTSWallBuilder.WallSpacing);
			int clearIndex = (int)(expansionPos.x + expansionPos.y * RTSWallBuilder.mClearMapWidth);
			RTSWallBuilder.mClearMap.Set(clearIndex, true);
		}
		// Passing null skips the interior points; interior cells are built below from the lines
		// passed in.
		RTSWallBuilder.CreateWallPoints(null, map);
		RTSWallBuilder.mGatehousePoints.Clear();
		foreach (RTSBattleObject gatehouse in battleSim.Units)
		{
			if (gatehouse.ProtoUnit.Tags[ProtoUnitTag.GateHouse])
			{
				Vec2i16 gatehousePos = gatehouse.Position.ToVec2i16();
				FVector2 centerPoint = gatehouse.CenterPoint;
				gatehouse.GatehouseCorners = 0;
				bool takenNorthEast = false;
				bool takenNorthWest = false;
				bool takenSouthEast = false;
				bool takenSouthWest = false;
				foreach (GridCellPosition cellPosition in map.CellsInBox(gatehousePos, gatehousePos + RTSWallBuilder.ExpansionSpacing + RTSWallBuilder.WallSpacing))
				{
					int cellIndex = cellPosition.Index;
					if (RTSWallBuilder.mGatehousePoints.Contains(cellIndex))
					{
						bool isNorth = (long)cellPosition.Coords.y > centerPoint.y;
						bool isEast = (long)cellPosition.Coords.x > centerPoint.x;
						if (isNorth)
						{
							if (isEast)
							{
								takenNorthEast = true;
							}
							else
							{
								takenNorthWest = true;
							}
						}
						else if (isEast)
						{
							takenSouthEast = true;
						}
						else
						{
							takenSouthWest = true;
						}
					}
				}
				foreach (GridCellPosition cellPosition in map.CellsInBox(gatehousePos, gatehousePos + RTSWallBuilder.ExpansionSpacing + RTSWallBuilder.WallSpacing))
				{
					int cellIndex = cellPosition.Index;
					bool removedWall = false;
					if (RTSWallBuilder.mWallPoints.Contains(cellIndex))
					{
						RTSWallBuilder.mWallPoints.Remove(cellIndex);
						removedWall = true;
					}
					RTSWallBuilder.mGatehousePoints.Add(cellIndex);
					if (removedWall)
					{
						bool isNorth = (long)cellPosition.Coords.y > centerPoint.y;
						bool isEast = (long)cellPosition.Coords.x > centerPoint.x;
						if (isNorth)
						{
							if (isEast)
							{
								if (!takenNorthEast)
								{
									gatehouse.GatehouseCorners |= 1;
								}
							}
							else if (!takenNorthWest)
							{
								gatehouse.GatehouseCorners |= 4;
							}
						}
						else if (isEast)
						{
							if (!takenSouthEast)
							{
								gatehouse.GatehouseCorners |= 2;
							}
						}
						else if (!takenSouthWest)
						{
							gatehouse.GatehouseCorners |= 8;
						}
					}
				}
				battleSim.Grid.UpdateBuildingObstruction(gatehouse);
			}
		}
		// The list is cleared and refilled, using List.Contains to avoid duplicates. It excludes
		// exterior points, but only those still left after the gatehouses removed theirs.
		interiorWallCellIndices.Clear();
		foreach (RTSBuilderSim.WallLine wallLine in interiorNorthWallLines)
		{
			Vec2i16 start = wallLine.start;
			while (start.x < wallLine.end.x)
			{
				int cellIndex = map.ConvertGridCoordsToGridIndex(start);
				if (!RTSWallBuilder.mWallPoints.Contains(cellIndex) && !interiorWallCellIndices.Contains(cellIndex))
				{
					interiorWallCellIndices.Add(cellIndex);
				}
				start.x += RTSWallBuilder.WallSpacing;
			}
		}
		foreach (RTSBuilderSim.WallLine wallLine in interiorEastWallLines)
		{
			Vec2i16 start = wallLine.start;
			while (start.y < wallLine.end.y)
			{
				int cellIndex = map.ConvertGridCoordsToGridIndex(start);
				if (!RTSWallBuilder.mWallPoints.Contains(cellIndex) && !interiorWallCellIndices.Contains(cellIndex))
				{
					interiorWallCellIndices.Add(cellIndex);
				}
				start.y += RTSWallBuilder.WallSpacing;
			}
		}
		// Holds the exterior points left after the gatehouse step, in the HashSet's enumeration
		// order.
		wallCellIndices.Clear();
		foreach (int item in RTSWallBuilder.mWallPoints)
		{
			wallCellIndices.Add(item);
		}
		RTSWallBuilder.UpdateWallsCleanup();
	}

	/// <summary>
	/// Full-map indices of cleared expansions whose north block is not cleared. The four side lists
	/// are filled and emptied within one CreateWallPoints call.
	/// </summary>
	private static List<int> mClearNorth = new List<int>();

	private static List<int> mClearSouth = new List<int>();

	private static List<int> mClearEast = new List<int>();

	private static List<int> mClearWest = new List<int>();

	/// <summary>
	/// One bit per block, laid out in rows of mClearMapWidth, set when the block holds a cleared
	/// expansion.
	/// </summary>
	private static BitSet mClearMap;

	private static int mClearMapWidth;

	/// <summary>
	/// Full-map cell indices where exterior walls belong. It is empty outside an update call
	/// because cleanup clears it.
	/// </summary>
	public static HashSet<int> mWallPoints = new HashSet<int>();

	/// <summary>
	/// Full-map cell indices for interior walls; it never shares an index with mWallPoints when
	/// filled.
	/// </summary>
	private static HashSet<int> mInteriorWallPoints = new HashSet<int>();

	/// <summary>
	/// Scratch list reused for several removal batches and cleared before each refill.
	/// </summary>
	private static List<RTSBuilderObject> mBuildingsToRemove = new List<RTSBuilderObject>();

	/// <summary>
	/// Grid coordinates of cleared and starting expansions. CreateWallPoints reads it to find each
	/// expansion's edges.
	/// </summary>
	private static List<Vec2i16> mClearedExpansionPos = new List<Vec2i16>();

	/// <summary>
	/// Cells claimed by gatehouses in the current pass. It is cleared only when the gatehouse step
	/// starts, so it keeps the previous pass's cells between calls.
	/// </summary>
	private static HashSet<int> mGatehousePoints = new HashSet<int>();
}
