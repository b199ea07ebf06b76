/*
 * Turns a grid bitset of highlighted map cells into on-terrain visuals. A greedy pass splits a set
 * into axis-aligned rectangles and makes each one a scaled prefab instance. A neighbour scan marks
 * each cell's open sides and its concave corners, and those become outline pieces.
 * UpdateDeployment supplies the cells an ability may land on and cast into. UpdateInteriorWalls
 * supplies the wall strips around each non-wall building, minus cells already walled. Every piece
 * stays in GOs until ClearDeployment destroys it; the update methods never clear it themselves,
 * and both read Anvil.ActiveUX.TerrainVisual without a null check.
 */
using System.Collections.Generic;
using EVVONEX.Anvil;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using UnityEngine;

////////////////////////////////////////////////
public class DeploymentUXManager
{
    /// <summary>
    /// Holds every piece instantiated by the update methods; only ClearDeployment destroys and
    /// empties it.
    /// </summary>
    List<GameObject> GOs = new List<GameObject>();
    public float DeployPolyWidth = 5.0f;

    enum Quad { INVALID=0, NE=1, NW=2, SE=3, SW=4 }
    /// <summary>
    /// Values 0 to 3 run down, right, up, left, and -1 means none.
    /// </summary>
    enum CornerDir { Invalid = -1, CornerDown = 0,  CornerRight = 1, CornerUp = 2, CornerLeft = 3 }

    struct LinePoint
    {
        public Vector3 point;
        public Vector3 outsideNormal;
        public Vector3 outsidePoint;
        public bool inside;
    }

    class PolyLine
    {
        public List<LinePoint> Points = new List<LinePoint>();
    }

    /////////////////////////
    static void GetCornerInfo(CornerDir dir, out CornerDir opposing, ref CornerDir[] lateral)
    {
        // Maps a direction to its opposite and to the two directions at right angles to it.
        // lateral must have room for two entries; for Invalid or any other value only opposing is
        // set and lateral is left as it was.
        switch (dir)
        {
            case CornerDir.CornerUp:
            {
                opposing = CornerDir.CornerDown;
                lateral[0] = CornerDir.CornerLeft;
                lateral[1] = CornerDir.CornerRight;

                break;
            }

            case CornerDir.CornerRight:
            {
                opposing = CornerDir.CornerLeft;
                lateral[0] = CornerDir.CornerDown;
                lateral[1] = CornerDir.CornerUp;
                break;
            }

            case CornerDir.CornerDown:
            {
                opposing = CornerDir.CornerUp;
                lateral[0] = CornerDir.CornerRight;
                lateral[1] = CornerDir.CornerLeft;
                break;
            }

            case CornerDir.CornerLeft:
            {
                opposing = CornerDir.CornerRight;
                lateral[0] = CornerDir.CornerUp;
                lateral[1] = CornerDir.CornerDown;
                break;
            }

            default:
            {
                opposing = CornerDir.Invalid;
                break;
            }

        }
    }

    /////////////////////////
    static Vector3 GetCornerNormal(CornerDir dir)
    {
        // Up, right, down and left give +z, +x, -z and -x in world space; any other value falls
        // through to forward.
        switch (dir)
        {
            case CornerDir.CornerUp:
            {
                return Vector3.forward;
            }

            case CornerDir.CornerRight:
            {
                return Vector3.right;
            }

            case CornerDir.CornerDown:
            {
                return Vector3.back;
            }

            case CornerDir.CornerLeft:
            {
                return Vector3.left;
            }


        }

        return Vector3.forward;
    }

    ///////////////////
    public void ClearDeployment()
    {

        // destroy any previously instantiated deployment rectangles
        for (int i = GOs.Count - 1; i >= 0; i--)
        {
            GameObject.Destroy(GOs[i]);
        }

        // The list is emptied only after every entry has been passed to Destroy, so no stale
        // references remain for the next update.
        GOs.Clear();

        // The slots object is hidden only when the active UX, its terrain visual and the slots
        // object all exist; otherwise only the pieces are removed.
        if(Anvil.ActiveUX != null)
        {
            BuilderTerrain builderTerrain = Anvil.ActiveUX.TerrainVisual;
            if(builderTerrain != null)
            {
                if(builderTerrain.DeploymentSlotsGO != null)
                {
                    builderTerrain.DeploymentSlotsGO.SetActive(false);
                }
            }
        }
        
    }

    /////////////////////////
    void CreateDeploymentGOInternal(BitSet highlightCells, ProtoMap protoMap, GameObject prefab)
    {
        var builderTerrain = Anvil.ActiveUX.TerrainVisual;

        // Consumes highlightCells: each pass clears the rectangle it emits, so the loop ends once
        // every set bit is covered, and the caller's set is empty afterwards.
        while(highlightCells.Cardinality != 0)
        {
            Vec2i16 startCell = Vec2i16.NegativeOne;

            // find the first cell in the set
            foreach(var i in highlightCells.SetBitIndices)
            {
                protoMap.ConvertGridIndexToGridCoords(i, out startCell);
                break;
            }

            if(startCell != Vec2i16.NegativeOne)
            {
                Vec2i16 end = startCell;

                // scan up until we hit a clear bit
                // going down, left, right until we hit any clear bit
                // for any confirmed cells, mark clear in the bitset
                
                // x horizontal, y vertical
                
                for(short x=startCell.x; x < protoMap.GridWidth; x++)
                {
                    // Extends the run along the start row until a clear bit or the grid edge;
                    // end.x becomes the last set column.
                    int i = protoMap.ConvertGridCoordsToGridIndex(new Vec2i16(x, startCell.y));
                    if(!highlightCells[i])
                    {
                        break;
                    }

                    end.x = x;
                }

                // Adds rows while every cell from startCell.x to end.x is set. The start row
                // always passes because it was just scanned, so end.y is never below startCell.y.
                for(short y=startCell.y; y < protoMap.GridHeight; ++y)
                {
                    bool good = true;
                    for(short x=startCell.x; x <= end.x; x++)
                    {
                        int i = protoMap.ConvertGridCoordsToGridIndex(new Vec2i16(x, y));
                        if(!highlightCells[i])
                        {
                            good = false;
                            break;
                        }
                    }

                    if(good)
                    {
                        end.y = y;
                    }
                    else
                    {
                        break;
                    }
                }
                
                // clear the marked cells
                foreach (var i in protoMap.CellsInBox(startCell, end))
                {
                    // Clearing the box keeps later passes from covering these cells again, so
                    // rectangles never overlap.
                    highlightCells[i.Index] = false;
                }

                // For cells (2,3) to (3,4): ptClear is (2,3), opposite is (4,5), centre is (3,4),
                // and both sizes are (4-2)*2 = 4.
                var ptClear = new FVector2((long)startCell.x, (long)startCell.y);
                var opposite = new FVector2((long)(end.x + 1), (long)(end.y + 1));
                var ptCenter = (ptClear + opposite) * FixedPointNumber.OneHalf;
                var ptSize1 = (opposite.x - ptClear.x) * FixedPointNumber.Two;
                var ptSize2 = (opposite.y - ptClear.y) * FixedPointNumber.Two;

                var go = Object.Instantiate(prefab);

                if(go != null)
                {
                    var p = builderTerrain.GridToWorldPosition(ptCenter);
                    // Every piece sits at a fixed height of 0.1, whatever the ground height
                    // returned for that point.
                    p.y = 0.1f;
                    go.transform.position = p;
                    // The rectangle's grid width goes on local X and its height on local Y, with Z
                    // kept at 1.
                    go.transform.localScale = new Vector3(ptSize1.ToFloat(), ptSize2.ToFloat(), 1);
                    GOs.Add(go);
                }
            }
        }
    }

    // create cap
    /////////////////////////
    void CreateDeploymentCorner(int cellIndex, float rotation, ProtoMap protoMap)
    {
        var builderTerrain = Anvil.ActiveUX.TerrainVisual;
        protoMap.ConvertGridIndexToGridCoords(cellIndex, out var cell);
        // The centre is half a cell in from the cell's grid corner, and the scale of 2 matches
        // what a one-cell rectangle gets from CreateDeploymentGOInternal.
        var position = new FVector2(cell.x + FixedPointNumber.OneHalf, cell.y + FixedPointNumber.OneHalf);
        var worldPos = builderTerrain.GridToWorldPosition(position);
        worldPos.y = 0.1f;
        var go = Object.Instantiate(builderTerrain.DeploymentRectOutlineCornerPrefab);


        if (go != null)
        {
            worldPos.y = 0.1f;
            go.transform.position = worldPos;
            go.transform.localScale = new Vector3(2,2,1);
            go.transform.Rotate(0, 0, rotation);
            GOs.Add(go);
        }
    }

    /////////////////////////
    void UpdateDeploymentInternal(BitSet highlightCells, ProtoMap protoMap, bool fillInterior)
    {
        var builderTerrain = Anvil.ActiveUX.TerrainVisual;

        // The fill pass gets its own BitSet, because CreateDeploymentGOInternal clears every bit
        // it covers while the edge scan below still reads highlightCells.
        var cells = new BitSet(highlightCells);

        var interiorWestCells = new BitSet(highlightCells.Length, false, true);
        var interiorEastCells = new BitSet(highlightCells.Length, false, true);
        var interiorNorthCells = new BitSet(highlightCells.Length, false, true);
        var interiorSouthCells = new BitSet(highlightCells.Length, false, true);


        // fill interiors
        if(fillInterior)
            CreateDeploymentGOInternal(cells, protoMap, builderTerrain.DeploymentRectPrefab);

        // index tracks y * GridWidth + x. It starts at the beginning of row 1 and is bumped once
        // before and once after each row so that columns 0 and GridWidth-1 are skipped. Border
        // rows and columns are never examined, which keeps every neighbour lookup inside the set.
        int index = protoMap.GridWidth;

        for (int y = 1; y < protoMap.GridHeight - 1; y++)
        {
            index++;

            for (int x = 1; x < protoMap.GridWidth - 1; x++)
            {
                bool me = highlightCells[index];

                if (me)
                {
                    bool left = highlightCells[index - 1];
                    bool right = highlightCells[index + 1];
                    // up is the previous row (index - GridWidth) and down is the next row.
                    bool up = highlightCells[index - protoMap.GridWidth];
                    bool down = highlightCells[index + protoMap.GridWidth];

                    if (!left)
                    {
                        interiorWestCells[index] = true;
                    }

                    if (!right)
                    {
                        interiorEastCells[index] = true;
                    }

                    if (!up)
                    {
                        // A clear up neighbour marks the cell as a south edge and a clear down
                        // neighbour marks it as a north edge; these feed the Down and Up outline
                        // prefabs.
                        interiorSouthCells[index] = true;
                    }

                    if (!down)
                    {
                        interiorNorthCells[index] = true;
                    }

                    // A cell set on all four sides can still sit at a concave bend. One corner
                    // piece is placed for each diagonal neighbour that is clear.
                    if (down && right && up && left)
                    {
                         bool rightUp = highlightCells[index + protoMap.GridWidth + 1];    
                         bool leftUp = highlightCells[index + protoMap.GridWidth - 1];    
                         
                         bool rightDown = highlightCells[index - protoMap.GridWidth + 1];    
                         bool leftDown = highlightCells[index - protoMap.GridWidth - 1];    

                         // Rotations: diagonal (x-1, y+1) gives 0, (x+1, y+1) gives 270, (x-1,
                         // y-1) gives 90 and (x+1, y-1) gives 180 degrees about Z.
                         if(!leftUp)
                            CreateDeploymentCorner(index, 0, protoMap);
                         if (!rightUp)
                            CreateDeploymentCorner(index, 270, protoMap);
                         if (!leftDown)
                            CreateDeploymentCorner(index, 90, protoMap);
                         if (!rightDown)
                            CreateDeploymentCorner(index, 180, protoMap);
                    }

                   
                }

                index++;
            }
            index++;
        }

        // Each side's edge cells are merged into rectangles, so a straight run of edge cells
        // becomes one stretched piece. These sets are consumed.
        CreateDeploymentGOInternal(interiorWestCells, protoMap, builderTerrain.DeploymentRectOutlineLeftPrefab);
        CreateDeploymentGOInternal(interiorNorthCells, protoMap, builderTerrain.DeploymentRectOutlineUpPrefab);
        CreateDeploymentGOInternal(interiorEastCells, protoMap, builderTerrain.DeploymentRectOutlineRightPrefab);
        CreateDeploymentGOInternal(interiorSouthCells, protoMap, builderTerrain.DeploymentRectOutlineDownPrefab);
    }

    /////////////////////////
    public void UpdateInteriorWalls(RTSBuilderSim builderSim)
    {
        var protoMap = builderSim.Map;
        var wallCells = new BitSet(protoMap.GridWidth * protoMap.GridHeight, false, true);

        foreach (var building in builderSim.Buildings)
        {
            // Walls, expansion blockers and headquarters get no ring; the null test is evaluated
            // first, so it guards the other checks.
            if ((building == null) || (building.IsWall ||building.IsExpansionBlocker || building.ProtoUnit.Tags[ProtoUnitTag.Headquarters])) continue;
            
            var pos = building.Position.ToVec2i16();
            // Shifts the origin back on both axes by half the leftover spacing, using footprint.x
            // for both. With integer division, a spacing of 10 and a footprint of 3 would shift by
            // (10-3)/2 = 3.
            pos -= (short) ((RTSWallBuilder.ExpansionSpacing - building.ProtoBuilding.Footprint.x) / 2);
            var expansionMax = pos + RTSWallBuilder.ExpansionSpacing;
            
            // Four strips of WallSpacing thickness follow, west, east, south and north, each
            // ending one cell short of its far corner (hence the - 1). The four diagonal corner
            // squares are not marked.
            var wThick = new Vec2i16(pos.x - RTSWallBuilder.WallSpacing, pos.y);
            var eThick = new Vec2i16(pos.x, expansionMax.y); 
            foreach (var index in protoMap.CellsInBox(wThick, eThick - (short)1))
            {
                wallCells[index.Index] = true;
            }

            wThick.x = expansionMax.x;
            eThick.x = (short)(expansionMax.x + RTSWallBuilder.WallSpacing);
            foreach (var index in protoMap.CellsInBox(wThick, eThick - (short)1))
            {
                wallCells[index.Index] = true;
            }

            wThick.x = pos.x;
            wThick.y = (short) (pos.y - RTSWallBuilder.WallSpacing);
            eThick.x = expansionMax.x;
            eThick.y = pos.y; 
            foreach (var index in protoMap.CellsInBox(wThick, eThick - (short)1))
            {
                wallCells[index.Index] = true;
            }

            wThick.y = expansionMax.y;
            eThick.y = (short) (expansionMax.y  + RTSWallBuilder.WallSpacing);
            foreach (var index in protoMap.CellsInBox(wThick, eThick - (short)1))
            {
                wallCells[index.Index] = true;;
            }
        }

        // turns all wall cells off
        foreach (var building in builderSim.Buildings)
        {
            if(building == null) continue;
            
            // Walls and gatehouses clear their footprints, so only the unbuilt stretches of each
            // ring stay highlighted. This runs after all rings are marked, so overlaps from
            // neighbouring buildings are cleared as well.
            if (building.IsWall  || building.IsGatehouse)
            {
                var pos = building.Position.ToVec2i16();
                var wMax = pos + building.ProtoUnit.Footprint;

                foreach (var index in protoMap.CellsInBox(pos, wMax - (short)1))
                {
                    wallCells[index.Index] = false;;
                }
            }
        }

        // Wall strips are always filled as well as outlined.
        UpdateDeploymentInternal(wallCells, protoMap, true);
    }

    /////////////////////////
    public void UpdateDeployment(ProtoAbility ability)
    {
        RTSBattleSim sim = Anvil.BattleSim;
        var protoMap = sim?.Map;
        var areaRestrictionFlags = ability.UserAbilityAreaRestrictionFlags;
        // Only abilities with a summon effect get filled rectangles; the others get outlines
        // alone.
        bool fillIn = ability.SummonEffect != null;

        if (sim != null && sim.Map != null)
        {
            // Rebuilds the sim's deployment cell states for this ability before the landing and
            // castable cell sets are read below.
            sim.BuildAbilityDeploymentCellStates(ability, true);

            var highlightset = new BitSet(sim.LandingCellsForDeployment);

            // The land-zone step runs only when the ability has no area restriction flags set.
            if(areaRestrictionFlags.IsAllClear)
            {
                sim.Map.DeploymentSetLandZoneCells(highlightset);
            }

            // Keeps only cells that are also in the castable area.
            highlightset.And(sim.CastableAreaCells);

            UpdateDeploymentInternal(highlightset, protoMap, fillIn);
        }
    }
}
