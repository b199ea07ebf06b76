using System.Collections.Generic;
using EVVONEX.Anvil;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.UX.RTS;
using UnityEngine;

/// <summary>
/// The town's placement grid drawn over the terrain: one square per cell of the town's MapGrid,
/// with a state (taken by an object or free) and a highlight colour. The building being placed or
/// moved is tracked here, so the screens can ask whether it stands on free cells.
/// </summary>
public class BuilderGridVisual : MonoBehaviour
{
    public Color SquareIsPlacementValidColor = new Color(0f, 1f, 0f, 0.5f);
    public Color SquareIsPlacementInvalidColor = new Color(1f, 0f, 0f, 0.5f);

    /// <summary>
    /// World units per sim unit (one cell).
    /// </summary>
    public float CellSize = 2f;

    /// <summary>
    /// True when a cell under the building being placed is off the map, outside the zones it may
    /// stand in or taken by another object.
    /// </summary>
    public bool mMovingBuildingIsObstructed;

    private Color[] mCellColors = new Color[0];
    private bool[] mCellTaken = new bool[0];
    private RTSBuilderObjectUX mMovingBuilding;
    private Vec2i16 mMovingPosition;
    private Vec2i16 mMovingFootprint;
    private readonly List<int> mIgnore = new List<int>();
    private BitSet mZoneCells;

    public float SimUnitsToWorldUnitsScale1D
    {
        get { return CellSize; }
    }

    /// <summary>
    /// The town's sim grid the squares mirror; null before the town is loaded.
    /// </summary>
    private MapGrid SimGrid
    {
        get { return Anvil.BuilderSim != null ? Anvil.BuilderSim.Grid : null; }
    }

    /// <summary>
    /// Sizes the square arrays to the map; false when there is no map.
    /// </summary>
    private bool EnsureCells()
    {
        MapGrid grid = SimGrid;
        if (grid == null)
        {
            return false;
        }

        int count = grid.ProtoMap.CellCountTotal;
        if (mCellColors.Length != count)
        {
            mCellColors = new Color[count];
            mCellTaken = new bool[count];
        }
        return true;
    }

    private void SetBoxColor(Vec2i16 position, Vec2i16 footprint, Color color)
    {
        MapGrid grid = SimGrid;
        if (grid == null || !EnsureCells())
        {
            return;
        }

        for (int y = position.y; y < position.y + footprint.y; y++)
        {
            for (int x = position.x; x < position.x + footprint.x; x++)
            {
                var cell = new Vec2i16(x, y);
                if (grid.ProtoMap.IsCellInGrid(cell))
                {
                    mCellColors[grid.ProtoMap.ConvertGridCoordsToGridIndex(cell)] = color;
                }
            }
        }
    }

    #region Colours

    /// <summary>
    /// Removes every highlight.
    /// </summary>
    public void ClearCellColors()
    {
        for (int i = 0; i < mCellColors.Length; i++)
        {
            mCellColors[i] = Color.clear;
        }
    }

    /// <summary>
    /// Removes the highlight of the footprint-sized box at position.
    /// </summary>
    public void ClearCellColors(Vec2i16 position, Vec2i16 footprint)
    {
        SetBoxColor(position, footprint, Color.clear);
    }

    /// <summary>
    /// Colours the cells under a building other than the one being moved (a wall preview piece,
    /// say); Color.clear takes the colour away.
    /// </summary>
    public void HighlightNonMovingBuilding(RTSBuilderObjectUX building, Color color)
    {
        if (building == null)
        {
            return;
        }

        Vec2i16 position;
        Vec2i16 footprint;
        GetBox(building, out position, out footprint);
        SetBoxColor(position, footprint, color);
    }

    /// <summary>
    /// Makes building the one being moved: the cells it left lose their colour, and the cells
    /// under it now show whether it may stand there.
    /// </summary>
    public void HighlightBuilding(RTSBuilderObjectUX building)
    {
        if (mMovingBuilding != null)
        {
            ClearCellColors(mMovingPosition, mMovingFootprint);
        }

        mMovingBuilding = building;
        if (building == null)
        {
            mMovingBuildingIsObstructed = false;
            return;
        }

        GetBox(building, out mMovingPosition, out mMovingFootprint);
        mMovingBuildingIsObstructed = IsObstructed(building, mMovingPosition);
        SetBoxColor(mMovingPosition, mMovingFootprint, mMovingBuildingIsObstructed ? SquareIsPlacementInvalidColor : SquareIsPlacementValidColor);
    }

    #endregion

    #region Placement

    /// <summary>
    /// True when a building is being moved and every cell under it and its gutter, where it stands
    /// now, is on the map, in the zones it may stand in and free of other objects.
    /// </summary>
    public bool IsMovingBuildingInPlaceableLocation()
    {
        if (mMovingBuilding == null)
        {
            return false;
        }

        Vec2i16 position;
        mMovingBuilding.GetGridPosition(out position);
        mMovingBuildingIsObstructed = IsObstructed(mMovingBuilding, position);
        return !mMovingBuildingIsObstructed;
    }

    /// <summary>
    /// The cell under the building's corner and its footprint in cells.
    /// </summary>
    private static void GetBox(RTSBuilderObjectUX building, out Vec2i16 position, out Vec2i16 footprint)
    {
        building.GetGridPosition(out position);
        footprint = building.Footprint;
    }

    private bool IsObstructed(RTSBuilderObjectUX building, Vec2i16 position)
    {
        MapGrid grid = SimGrid;
        if (grid == null)
        {
            return true;
        }

        // The town's own placement rule: the building and its gutter only on cells of the zones
        // it may stand in, free of other objects.
        KeyValuePair<Vec2i16, Vec2i16> area = building.ProtoBuilding.GetWorldPositionAdjustedForGutters(position);
        grid.ProtoMap.SetupBuildingPlacementCells(building.ProtoBuilding, ref mZoneCells);
        grid.ProtoMap.ConstrainBuildingPlacementCellsToBuildableZones(building.ProtoBuilding, mZoneCells);
        if (!grid.ProtoMap.TestCellsFullyIntersect(area.Key, area.Value, mZoneCells))
        {
            return true;
        }

        // A building already in the town stands in its own old cells while it moves.
        mIgnore.Clear();
        var simObject = building.SimObject;
        if (simObject != null)
        {
            mIgnore.Add(simObject.InstanceID);
        }
        return grid.HasObjectsInCells(area.Key.x, area.Key.y, area.Value.ToFVector2(), mIgnore);
    }

    #endregion

    #region States

    /// <summary>
    /// Reads again, for every cell, whether an object stands on it.
    /// </summary>
    public void UpdateCellStates()
    {
        MapGrid grid = SimGrid;
        if (grid == null)
        {
            return;
        }
        UpdateCellStates(new Vec2i16(0, 0), new Vec2i16(grid.ProtoMap.GridWidth, grid.ProtoMap.GridHeight));
    }

    /// <summary>
    /// Reads again whether an object stands on each cell from min up to (not including) max.
    /// </summary>
    public void UpdateCellStates(Vec2i16 min, Vec2i16 max)
    {
        MapGrid grid = SimGrid;
        if (grid == null || !EnsureCells())
        {
            return;
        }

        for (int y = min.y; y < max.y; y++)
        {
            for (int x = min.x; x < max.x; x++)
            {
                MapGridCell cell = grid.GetCell(new Vec2i16(x, y));
                if (cell != null)
                {
                    mCellTaken[cell.CellIndex] = cell.Count > 0;
                }
            }
        }
    }

    /// <summary>
    /// Forgets every cell state and the building being moved, as when leaving placement.
    /// </summary>
    public void ClearCellStates()
    {
        for (int i = 0; i < mCellTaken.Length; i++)
        {
            mCellTaken[i] = false;
        }
        mMovingBuilding = null;
        mMovingBuildingIsObstructed = false;
    }

    #endregion
}
