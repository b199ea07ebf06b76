/*
 * Drives the confirm and cancel control shown while a building is being placed on the builder
 * grid. It follows the placed object on screen, checks placement through purchase commands, and
 * submits those commands on confirm. SetBuilding must run first, because it stores the building,
 * terrain and gem flag that LateUpdate, Buildable and ClickConfirm read every frame. Walls take a
 * multi-stage path: mWallConstStage counts confirmed anchors, and mWallRange holds those anchors
 * plus the live cursor cell. GetLocationsFromLastBuild turns the segment from the last anchor to
 * the cursor into cells, which SetWallUX previews with pooled fake walls and ClickConfirm buys.
 * Confirming, CheckClose or ClickCancel tears down the preview and destroys this object.
 */
using UnityEngine;
using UnityEngine.UI;
using EVVONEX.Core;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.Session;
using EVVONEX.UX.RTS;

using System;
using System.Collections.Generic;

public class ConfirmCancel : MonoBehaviour
{
    /// <summary>
    /// Object being placed. ClickCancel sets it to null, which makes LateUpdate return early until
    /// SetBuilding runs again.
    /// </summary>
    private RTSBuilderObjectUX mBuilding;
    /// <summary>
    /// Wall anchors. Indices below mWallConstStage hold confirmed segment ends, and index
    /// mWallConstStage tracks the cursor; for example, at stage 1, entry 0 is the first wall piece
    /// and entry 1 follows the cursor.
    /// </summary>
    private List< Vec2i16 > mWallRange = new List< Vec2i16 >();
    private BuilderTerrain mTerrain;
    /// <summary>
    /// Switched on in SetBuilding when the prototype carries the Wall tag; it selects the segment
    /// path in LateUpdate, Buildable, ClickConfirm and ClickCancel.
    /// </summary>
    private bool mIsWall = false;    
    /// <summary>
    /// While this is active in the hierarchy, ClickConfirm returns without doing anything;
    /// LateUpdate and SetWallUX toggle it.
    /// </summary>
    public GameObject ConfirmFade;
    /// <summary>
    /// Count of confirmed wall anchors; zero means no starting point has been bought yet.
    /// </summary>
    private int mWallConstStage = 0;
    /// <summary>
    /// Cursor cell the wall preview was last drawn for. SetWallUX compares against it to skip
    /// redraws and clears colours around it before repainting.
    /// </summary>
    private Vec2i16 lastLocation;
    /// <summary>
    /// Payment mode passed to purchase commands for single placements and the first wall piece.
    /// </summary>
    private bool mUseGems = false; 
    /// <summary>
    /// Pool of preview wall objects reused across frames. It grows as segments lengthen; surplus
    /// entries are hidden, not removed, until teardown.
    /// </summary>
    private List< RTSBuilderObjectUX > mFakeWalls = new List< RTSBuilderObjectUX >();

    public GameObject WallBuildingPanel;
    public Text Cap;
    public Text Cost;
    public Text InvalidText;
    /// <summary>
    /// Highlight colour last applied to the placed building; reset to the valid colour by
    /// UpdatePosition and switched to the invalid colour by SetWallUX.
    /// </summary>
    public Color lastSelectedColor;
    /// <summary>
    /// Vertical offset added to the building's screen position when placing this control.
    /// </summary>
    public float OffsetY;

    #region Public Accessors

    public RTSBuilderObjectUX Building { get { return mBuilding; } }

    #endregion Public Accessors
    
    #region Public Methods

    public bool IsExtendingWall()
    {
        return mWallConstStage != 0;
    }

    /// <summary>
    /// Returns the most recent confirmed anchor. This is only meaningful when IsExtendingWall is
    /// true, since at stage zero the index would be -1.
    /// </summary>
    public Vec2i16 GetFirstWallLocation()
    {
        return mWallRange[mWallConstStage -1];
    }

    /// <summary>
    /// Moves this control to the building's screen position plus OffsetY and scales it by the
    /// camera control's current scale, so it tracks the object while zooming. It does nothing until
    /// the terrain, camera and building visual all exist.
    /// </summary>
    public void UpdatePosition()
    {
        if( mTerrain == null ||
            mTerrain.ActiveCamera == null ||
            mBuilding == null ||
            mBuilding.Visual == null ||
            mBuilding.Visual.transform == null )
        {
            return;
        }

        lastSelectedColor = mTerrain.Grid.SquareIsPlacementValidColor;
        
        float scale = mTerrain.ActiveCameraControl.GetCurrentScale();
        
        Vector3 screenPosition = UIHelpers.PositionOffsetFromWorldObject( mTerrain.ActiveCamera, mBuilding.Visual, transform, new Vector3( 0, OffsetY ) );
        GetComponent< RectTransform >().position = screenPosition;
        gameObject.transform.localScale = new Vector3( scale, scale, scale );
    }    

    /// <summary>
    /// Binds this control to a building and hides the wall panel until SetWallUX shows it. The
    /// overlay's menu buttons are disabled here; confirming, CheckClose or ClickCancel turns them
    /// back on.
    /// </summary>
    public void SetBuilding( RTSBuilderObjectUX building_, BuilderTerrain terrain_, bool useGems = false )
    {
        WallBuildingPanel.SetActive( false );
        mBuilding = building_;
        mTerrain = terrain_;
        mUseGems = useGems;
        UpdatePosition();

        // Wall mode is switched on only here, from the prototype's tag set.
        if( building_.ProtoUnit.Tags[ ProtoUnitTag.Wall ] )
        {
            mIsWall = true;
        }
        
        mBuilding.ParentBuilderUX.BuilderOverlay.ToggleMenuButtons( false );
    }

    /// <summary>
    /// Runs after the frame's updates. It repositions the control, snaps the cursor cell to a
    /// nearby valid position, then either drives the wall preview or toggles the confirm fade for a
    /// single building.
    /// </summary>
    private void LateUpdate()
    {
        if( Building == null || Building.BaseModeUX == null )
        {
            return;
        }

        var intf = mBuilding.ParentBuilderUX;

        UpdatePosition();

        Vec2i16 loc;
        Building.GetGridPosition( out loc );
        // FindNearPosition adjusts loc in place through the ref parameter, so every later check
        // uses the snapped cell rather than the raw grid position.
        intf.FindNearPosition( Building.ProtoBuilding, ref loc );    

        if( mIsWall == true )
        {
            // The list grows on the first frame of each stage and is overwritten afterwards,
            // keeping mWallRange[mWallConstStage] equal to the cursor. For example, at stage 0
            // with an empty list the cell is added, and the next frame overwrites entry 0.
            if( mWallRange.Count < mWallConstStage + 1 )
            {
                mWallRange.Add( loc );
            }
            else
            {
                mWallRange[ mWallConstStage ] = loc;
            }

            // At stage zero only a start point is picked; later stages redraw the segment preview
            // from the last anchor.
            if( mWallConstStage == 0 )
            {
                intf.BuilderOverlay.SetBuildingTitleDisplaySubtext( "Pick Starting Point" );
            }
            else
            {
                intf.BuilderOverlay.SetBuildingTitleDisplaySubtext( "Drag to Ending Point" );
                SetWallUX();
            }
        }
        else
        {
            BuilderResourceCost realCost = Buildable( mUseGems );            

            // Because && binds tighter than ||, the fade shows when Buildable returns null, or
            // when the simulation cannot meet the cost while the moving building is obstructed.
            if( realCost == null || !realCost.Evaluate( intf.mBuilderSim ) && Building.BaseModeUX.TerrainVisual.Grid.mMovingBuildingIsObstructed )
            {
                ConfirmFade.SetActive( true );
            }
            else
            {
                ConfirmFade.SetActive( false );
            }
        }
    }

    /// <summary>
    /// Returns the cells from the last anchor toward currentLocation, stepping by the footprint
    /// along a shared column or row. The list excludes the anchor and stops at the last step not
    /// past the cursor. For example, with anchor (4,2), footprint height 2 and cursor (4,9), i runs
    /// 4, 6, 8 and gives (4,4), (4,6), (4,8). The result is empty at stage zero or when the cursor
    /// shares neither x nor y with the anchor.
    /// </summary>
    private List< Vec2i16 > GetLocationsFromLastBuild( Vec2i16 currentLocation )
    {
        var locations = new List< Vec2i16 >();

        Vec2i16 place = currentLocation;
        if( mWallConstStage == 0 )
        {
            return locations;
        }

        // The column test runs first, so a cursor sitting on the anchor takes this branch. Its
        // dist of 0 falls to the downward loop, whose first step is already below the cursor, so
        // the result is empty.
        if( place.x == mWallRange[ mWallConstStage - 1 ].x )
        {            
            var dist = place.y - mWallRange[ mWallConstStage - 1 ].y;            
            
            //if positive, go up, else go down.
            if( dist > 0 )
            {
                for( int i = mWallRange[ mWallConstStage - 1 ].y + Building.Footprint.y; i <= place.y; i += Building.Footprint.y )
                {
                    Vec2i16 newLoc = new Vec2i16( place.x, (short)i );
                    locations.Add( newLoc );
                }
            }
            else
            {
                for( int i = mWallRange[ mWallConstStage - 1 ].y - Building.Footprint.y; i >= place.y; i -= Building.Footprint.y )
                {
                    Vec2i16 newLoc = new Vec2i16( place.x, (short)i );
                    locations.Add( newLoc );
                }
            }
        }
        else if( place.y == mWallRange[ mWallConstStage - 1 ].y )
        {            
            // Only reached when x differs, so dist here is never zero.
            var dist = place.x - mWallRange[ mWallConstStage - 1 ].x;
            //if positive, go right, else go left.
            if( dist > 0 )
            {
                for( int i = mWallRange[ mWallConstStage - 1 ].x + Building.Footprint.x; i <= place.x; i += Building.Footprint.x )
                {
                    Vec2i16 newLoc = new Vec2i16( (short)i, place.y );
                    locations.Add( newLoc );
                }
            }
            else
            {
                for( int i = mWallRange[ mWallConstStage - 1 ].x - Building.Footprint.x; i >= place.x; i -= Building.Footprint.x )
                {
                    Vec2i16 newLoc = new Vec2i16( (short)i, place.y );
                    locations.Add( newLoc );
                }
            }
        }

        return locations;
    }

    /// <summary>
    /// Redraws the wall segment preview, cost, cap and confirm fade for the current cursor cell.
    /// Passing ignoreLastLocation forces a redraw even when the cursor has not moved since the last
    /// call.
    /// </summary>
    public void SetWallUX( bool ignoreLastLocation = false )
    {
        var intf = mBuilding.ParentBuilderUX;
        
        BuilderResourceCost realCost = Buildable( false );
        // usedReal is true only when Buildable accepted every segment cell and the simulation can
        // meet the resulting cost.
        var usedReal = realCost == null ? false : realCost.Evaluate( intf.mBuilderSim );
        
        Vec2i16 place;
        Building.GetGridPosition( out place );

        // Skips all redraw work while the cursor stays on the cell drawn last time.
        if( lastLocation.Equals( place ) && !ignoreLastLocation )
        {
            return;
        }

        Vec2i16 oldLoc = lastLocation;
        Vec2i16 max = lastLocation;
        max += Building.Footprint;
        // Clears the colours under the previous cursor footprint and refreshes cell states over
        // that rectangle before repainting.
        mTerrain.Grid.ClearCellColors( lastLocation, Building.Footprint );
        mTerrain.Grid.UpdateCellStates( oldLoc, max );   

        var locationsOfWalls = GetLocationsFromLastBuild( place );

        // Pool entries past the current count are created directly at their target cell. Existing
        // entries that have a visual are re-shown, moved, and rotated 90 degrees about Y when the
        // cursor's y change from lastLocation exceeds its x change. Every entry is then tinted
        // valid or invalid by usedReal.
        for( int i = 0; i < locationsOfWalls.Count; ++i )
        {
            if( i + 1 > mFakeWalls.Count )
            {
                mFakeWalls.Add( intf.PlaceUXObjectBeforeBuildNotSelected( Building.ProtoBuilding.Id, locationsOfWalls[ i ], Building.CardId ) );
            }
            else if( mFakeWalls[ i ].Visual != null )
            {
                mFakeWalls[ i ].Visual.gameObject.SetActive( true );
                mFakeWalls[ i ].SetGridPositionInternal( locationsOfWalls[ i ] );

                if( Math.Abs( place.x - lastLocation.x ) < Math.Abs( place.y - lastLocation.y ) )
                {
                    mFakeWalls[ i ].Visual.transform.rotation = Quaternion.Euler( 0.0f, 90.0f, 0.0f );
                }
                else
                {
                    mFakeWalls[ i ].Visual.transform.rotation = Quaternion.identity;
                }
            }
            if( usedReal )
            {
                mTerrain.Grid.HighlightNonMovingBuilding( mFakeWalls[ i ], mTerrain.Grid.SquareIsPlacementValidColor );
            }
            else
            {
                mTerrain.Grid.HighlightNonMovingBuilding( mFakeWalls[ i ], mTerrain.Grid.SquareIsPlacementInvalidColor );
            }
        }

        // Hides pool entries not needed by the current segment and clears their highlight, keeping
        // them for reuse.
        if( mFakeWalls.Count > locationsOfWalls.Count )
        {
            for( int i = locationsOfWalls.Count; i < mFakeWalls.Count; ++i )
            {
                if( mFakeWalls[ i ].Visual != null )
                {
                    mFakeWalls[ i ].Visual.gameObject.SetActive( false );
                }
                mTerrain.Grid.HighlightNonMovingBuilding( mFakeWalls[ i ], Color.clear );
            }
        }

        // The placed building is tinted valid only when the segment is affordable and has at least
        // one cell.
        if( usedReal && locationsOfWalls.Count >= 1 )
        {                  
            Cost.color = Color.white;
            lastSelectedColor = mTerrain.Grid.SquareIsPlacementValidColor;   
            mTerrain.Grid.HighlightNonMovingBuilding( Building, lastSelectedColor );
        }
        else
        {   
            Cost.color = Color.red;
            lastSelectedColor = mTerrain.Grid.SquareIsPlacementInvalidColor;   
            mTerrain.Grid.HighlightNonMovingBuilding( Building, lastSelectedColor );
        }          

        lastLocation = place;           

        // The cap shows existing buildings in this limit group plus the prospective cells, against
        // the limit for the current temple level. For example, 10 built and 3 new with a limit of
        // 12 shows "13/12" in red and activates the fade, which blocks ClickConfirm.
        ProtoBuildLimits limits = ( ProtoBuildLimits )Building.ProtoBuilding.BuildLimitId.Proto;
        int numCurBuilt = intf.mBuilderSim.GetBuildingsOfLimitId( limits.Id ).Count;
        int limit = limits.BuildingLimitForLevel( intf.mBuilderSim.GetTempleLevel() );

        Cap.text = ( locationsOfWalls.Count + numCurBuilt ) + "/" + limit;

        if( limit < numCurBuilt + locationsOfWalls.Count )
        {   
            Cap.color = Color.red;
            lastSelectedColor = mTerrain.Grid.SquareIsPlacementInvalidColor;
            mTerrain.Grid.HighlightNonMovingBuilding( Building, mTerrain.Grid.SquareIsPlacementInvalidColor );
            ConfirmFade.gameObject.SetActive( true );
        }
        else
        {   
            Cap.color = Color.white;
            ConfirmFade.gameObject.SetActive( false );
        }
        
        // The cost text appears only when Buildable returned a cost and the segment is non-empty;
        // otherwise the invalid text replaces it.
        if( realCost != null && locationsOfWalls.Count >= 1  )
        {            
            Cost.gameObject.SetActive(true);
            InvalidText.gameObject.SetActive(false); 
            Cost.text = realCost.Amount.ToString();
        }
        else
        {
            Cost.gameObject.SetActive(false);   
            InvalidText.gameObject.SetActive(true);           
        }

        WallBuildingPanel.SetActive( true );
    }

    /// <summary>
    /// Hides every pooled preview and clears grid colours. The pool objects themselves are kept for
    /// the next segment.
    /// </summary>
    public void HideWallUX()
    {
        for( int i = 0; i < mFakeWalls.Count; ++i )
        {
            if( mFakeWalls[ i ].Visual != null )
            {
                mTerrain.Grid.HighlightNonMovingBuilding( mFakeWalls[ i ], Color.clear );
                mFakeWalls[ i ].Visual.gameObject.SetActive( false );
            }
        }

        // Calls without arguments here, unlike SetWallUX, which clears only the previous
        // footprint.
        mTerrain.Grid.ClearCellColors();
        mTerrain.Grid.UpdateCellStates();
    }

    /// <summary>
    /// Tests each prospective placement with a BuyBuildingCommand and returns null as soon as one
    /// fails. A cell passes when CanExecute reports no errors or RequirementsMet holds, and the
    /// grid also reports the moving building as placeable. Otherwise a wood cost object is
    /// returned. For walls every segment cell is checked; an empty segment, as at stage zero, skips
    /// the checks entirely.
    /// </summary>
    public BuilderResourceCost Buildable( bool useGems = false )
    {
        var intf = Building.ParentBuilderUX;

        if( mIsWall == true )
        {   
            Vec2i16 place;
            Building.GetGridPosition( out place );

            var locations = GetLocationsFromLastBuild( place );
            FixedPointNumber totalCost = FixedPointNumber.Zero;

            for( int i = 0; i < locations.Count; ++i )
            {
                var command = new BuyBuildingCommand( Building.CardId.Proto, locations[ i ].ToFVector2() );
                if( command != null )
                {
                    var errors = new List< string >();
                    command.CanExecute( intf.mBuilderSim, errors );
                    // Either check is enough to accept a cell, so a placement that CanExecute
                    // rejects can still pass through RequirementsMet.
                    if( errors.Count == 0 && mTerrain.Grid.IsMovingBuildingInPlaceableLocation() )
                    {
                        totalCost += 0;
                    }
                    else if( command.RequirementsMet( intf.mBuilderSim, null ) && mTerrain.Grid.IsMovingBuildingInPlaceableLocation() )
                    {
                        totalCost += 0;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            
            // The wall cost uses the two-argument constructor; the single-building path below also
            // passes the gem flag.
            var tempCost = new BuilderResourceCost( RTSResource.wood, totalCost );            
            return tempCost;
        }

        Vec2i16 loc;
        Building.GetGridPosition( out loc );
        FixedPointNumber cost = FixedPointNumber.Zero;

        var toBuyObject = new BuyBuildingCommand( Building.CardId.Proto, loc.ToFVector2() );
        // The gem flag is set before CanExecute, so validation sees the chosen payment mode.
        toBuyObject.UseGems = useGems;
        if( toBuyObject != null )
        {
            var errs = new List< string >();
            toBuyObject.CanExecute( intf.mBuilderSim, errs );
            if( errs.Count == 0 && mTerrain.Grid.IsMovingBuildingInPlaceableLocation() )
            {
                cost += 0;
            }
            else if( toBuyObject.RequirementsMet( intf.mBuilderSim, null ) && mTerrain.Grid.IsMovingBuildingInPlaceableLocation() )
            {
                cost += 0;
            }
            else
            {
                return null;
            }
        }

        var realCost = new BuilderResourceCost( RTSResource.wood, cost, useGems, null );
        
        return realCost;
    }

    /// <summary>
    /// Handles the confirm press and does nothing while the fade is active or in sandbox mode.
    /// Single buildings are bought at the cursor when the grid reports them placeable, then this
    /// control tears itself down. For walls, stage zero buys the first piece and later stages buy
    /// the segment, directly or through a gem dialog, then advance the stage.
    /// </summary>
    public void ClickConfirm()
    {
        if( ConfirmFade.activeInHierarchy || RTSSession.SandboxMode )
        {
            return;
        }

        RTSBuildModeUX intf = Building.ParentBuilderUX;

        Vec2i16 loc;
        Building.GetGridPosition( out loc );
        // Command for the cursor cell. It decides the error path and is the one submitted for
        // single buildings and the first wall piece.
        var toBuyObject = new BuyBuildingCommand( Building.CardId.Proto, loc.ToFVector2() );
        if( toBuyObject != null )
        {
            var errs = new List< string >();
            toBuyObject.UseGems = mUseGems;
            toBuyObject.CanExecute( intf.mBuilderSim, errs );
            if( errs.Count == 0 )
            {
                //can build or pay with gem
                if( mIsWall == true && mWallConstStage != 0 )
                {
                    // After the first anchor the cursor must share a row or column with it; a
                    // diagonal cursor is rejected with a message.
                    if( loc.x != mWallRange[ mWallConstStage - 1 ].x && loc.y != mWallRange[ mWallConstStage - 1 ].y )
                    {
                        UIManager.FlyOffInstance.PushFlyOff( transform.parent.gameObject, new FlyOff.FlyOffObject{ text = "Invalid location", worldObject = ( RTSBaseObjectUX )Building } );
                        return;
                    }
                }

                if( mIsWall == true )
                {
                    if( mWallConstStage != 0 )
                    {

                        // Checks affordability first, then the build limit, before buying each
                        // segment cell that still passes CanExecute and the placeability check.
                        BuilderResourceCost realCost = Buildable();

                        if( realCost != null && realCost.Evaluate( intf.mBuilderSim ) )
                        {
                            
                            var locationsOfWalls = GetLocationsFromLastBuild( loc );
                            ProtoBuildLimits limits = ( ProtoBuildLimits )Building.ProtoBuilding.BuildLimitId.Proto;
                            int numCurBuilt = intf.mBuilderSim.GetBuildingsOfLimitId( limits.Id ).Count;
                            int limit = limits.BuildingLimitForLevel( intf.mBuilderSim.GetTempleLevel() );

                            if( limit >= numCurBuilt + locationsOfWalls.Count )
                            {
                                for( int i = 0; i < locationsOfWalls.Count; ++i )
                                {
                                    var toBuyObjects = new BuyBuildingCommand( Building.CardId.Proto, locationsOfWalls[ i ].ToFVector2() );
                                    if( toBuyObjects != null )
                                    {
                                        var errss = new List< string >();
                                        toBuyObjects.CanExecute( intf.mBuilderSim, errss );
                                        if( errss.Count == 0 && Building.BaseModeUX.TerrainVisual.Grid.IsMovingBuildingInPlaceableLocation() )
                                        {
                                            EVVONEX.Anvil.Anvil.UxManager.ProcessBuilderCommand( toBuyObjects );
                                        }
                                    }
                                }

                                // LateUpdate has already grown mWallRange to this index, so this
                                // overwrites the cursor slot. The new anchor is the last generated
                                // cell, which keeps later segments on the footprint grid; for
                                // example, anchor (4,2), footprint 2 and cursor (4,9) give anchor
                                // (4,8).
                                mWallRange[ mWallConstStage ] = locationsOfWalls[ locationsOfWalls.Count - 1 ];
                                mWallConstStage++;
                                mTerrain.Grid.HighlightBuilding( Building );
                                HideWallUX();
                                CheckClose();
                                intf.UpdateWallPieces();
                            }
                            else
                            {
                                UIManager.FlyOffInstance.PushFlyOff( transform.parent.gameObject, new FlyOff.FlyOffObject{ text = "Upgrade your " + intf.mBuilderSim.GetHeadquartersName() + " to build more walls", worldObject = ( RTSBaseObjectUX )Building, flySpeed = 4 } );
                            }
                        }
                        else if( realCost != null )
                        {
                            var locationsOfWalls = GetLocationsFromLastBuild( loc );
                            ProtoBuildLimits limits = ( ProtoBuildLimits )Building.ProtoBuilding.BuildLimitId.Proto;
                            int numCurBuilt = intf.mBuilderSim.GetBuildingsOfLimitId( limits.Id ).Count;
                            int limit = limits.BuildingLimitForLevel( intf.mBuilderSim.GetTempleLevel() );
    
                            if( limit >= numCurBuilt + locationsOfWalls.Count )
                            {
                                UIManager.Instance.PushDialog< GemUseDialog >( new GemUseDialog.SetupData
                                    {
                                        type = GemUseDialog.GemUseCases.NeedResources,
                                        ResourceType = RTSResource.wood,
                                        ResourcesNeeded = realCost.Amount - intf.mBuilderSim.GetResourceAmount( RTSResource.wood ),
                                        callback = delegate()
                                        {
                                            for( int i = 0; i < locationsOfWalls.Count; ++i )
                                            {
                                                var toBuyObjects = new BuyBuildingCommand( Building.CardId.Proto, locationsOfWalls[ i ].ToFVector2() );
                                                if( toBuyObjects != null )
                                                {
                                                    toBuyObjects.UseGems = true;

                                                    var errss = new List< string >();
                                                    toBuyObjects.CanExecute( intf.mBuilderSim, errss );
                                                    if( errss.Count == 0 && Building.BaseModeUX.TerrainVisual.Grid.IsMovingBuildingInPlaceableLocation() )
                                                    {
                                                        EVVONEX.Anvil.Anvil.UxManager.ProcessBuilderCommand( toBuyObjects );
                                                    }
                                                }
                                            }

                                            mWallRange[ mWallConstStage ] = locationsOfWalls[ locationsOfWalls.Count - 1 ];
                                            mWallConstStage++;
                                            mTerrain.Grid.HighlightBuilding( Building );
                                            HideWallUX();
                                            CheckClose();
                                            intf.UpdateWallPieces();
                                        }
                                    } );
                            }
                            else
                            {
                                UIManager.FlyOffInstance.PushFlyOff( transform.parent.gameObject, new FlyOff.FlyOffObject{ text = "Upgrade your " + intf.mBuilderSim.GetHeadquartersName() + " to build more walls", worldObject = ( RTSBaseObjectUX )Building, flySpeed = 4 } );
                            }
                        }
                    }
                    else
                    {
                        // At stage zero the cursor piece is bought at once and becomes the first
                        // anchor. lastLocation gives SetWallUX its redraw baseline.
                        toBuyObject.UseGems = mUseGems;

                        EVVONEX.Anvil.Anvil.UxManager.ProcessBuilderCommand( toBuyObject );

                        mWallConstStage++;

                        lastLocation = loc;
                    }

                    // After each wall step, CheckClose ends placement if the limit group is now
                    // full.
                    CheckClose();                    
                }
                else if( Building.BaseModeUX.TerrainVisual.Grid.IsMovingBuildingInPlaceableLocation() )
                {                    
                    EVVONEX.Anvil.Anvil.UxManager.ProcessBuilderCommand( toBuyObject );
                    
                    ( ( BuilderOverlay )Building.BaseModeUX.OverlayDialog ).ToggleMenuButtons( true );
                    Building.CleanUp();
                    Building.SetUX( null );     
                    intf.mSelectedObject = null;                    
                    for( int i = 0; i < mFakeWalls.Count; ++i )
                    {
                        mFakeWalls[ i ].CleanUp();
                        mFakeWalls[ i ].SetUX( null );
                    }
                    mTerrain.Grid.ClearCellColors();
                    intf.SetSelectedObject( null, false, false, true );
                    intf.BuilderOverlay.ConfirmCancelOpen = false;
                    GameObject.Destroy( gameObject );      
                    
                    BFAudioManager.PlaySound( "ui_building_place" );              
                }
            }
            else
            {
                // This path runs when CanExecute reported errors. Walls retry the purchase with
                // gems, while other buildings show the first error message.
                if( mIsWall == true && mWallConstStage != 0 )
                {
                    if( loc.x != mWallRange[ mWallConstStage - 1 ].x && loc.y != mWallRange[ mWallConstStage - 1 ].y )
                    {
                        UIManager.FlyOffInstance.PushFlyOff( transform.parent.gameObject, new FlyOff.FlyOffObject{ text = "Invalid location", worldObject = ( RTSBaseObjectUX )Building } );
                    }
                }

                if( mIsWall == true )
                {
                    BuilderResourceCost realCost = Buildable();

                    if( realCost != null )
                    {
                        // Setting UseGems before Evaluate makes affordability judged with gem
                        // payment allowed.
                        realCost.UseGems = true;

                        if( realCost.Evaluate( intf.mBuilderSim ) && Building.BaseModeUX.TerrainVisual.Grid.IsMovingBuildingInPlaceableLocation() )
                        {
                            var locationsOfWalls = GetLocationsFromLastBuild( loc );
                            ProtoBuildLimits limits = ( ProtoBuildLimits )Building.ProtoBuilding.BuildLimitId.Proto;
                            int numCurBuilt = intf.mBuilderSim.GetBuildingsOfLimitId( limits.Id ).Count;
                            int limit = limits.BuildingLimitForLevel( intf.mBuilderSim.GetTempleLevel() );

                            // Unlike the affordable path above, this one also requires at least
                            // one cell in the segment.
                            if( limit >= numCurBuilt + locationsOfWalls.Count && locationsOfWalls.Count > 0 )
                            {
                                UIManager.Instance.PushDialog< GemUseDialog >( new GemUseDialog.SetupData
                                    {
                                        type = GemUseDialog.GemUseCases.NeedResources,
                                        ResourceType = RTSResource.wood,
                                        ResourcesNeeded = realCost.Amount - intf.mBuilderSim.GetResourceAmount( RTSResource.wood ),
                                        callback = delegate()
                                        {
                                            for( int i = 0; i < locationsOfWalls.Count; ++i )
                                            {
                                                var toBuyObjects = new BuyBuildingCommand( Building.CardId.Proto, locationsOfWalls[ i ].ToFVector2() );
                                                if( toBuyObjects != null )
                                                {
                                                    toBuyObjects.UseGems = true;

                                                    var errss = new List< string >();
                                                    toBuyObjects.CanExecute( intf.mBuilderSim, errss );
                                                    if( errss.Count == 0 && Building.BaseModeUX.TerrainVisual.Grid.IsMovingBuildingInPlaceableLocation() )
                                                    {
                                                        EVVONEX.Anvil.Anvil.UxManager.ProcessBuilderCommand( toBuyObjects );
                                                    }
                                                }
                                            }

                                            mWallRange[ mWallConstStage ] = locationsOfWalls[ locationsOfWalls.Count - 1 ];
                                            mWallConstStage++;
                                            mTerrain.Grid.HighlightBuilding( Building );
                                            HideWallUX();
                                            CheckClose();
                                            intf.UpdateWallPieces();
                                        }
                                    } );
                            } else
                            {
                                UIManager.FlyOffInstance.PushFlyOff( transform.parent.gameObject, new FlyOff.FlyOffObject{ text = "Cannot Build", worldObject = ( RTSBaseObjectUX )Building } );
                            }
                        }
                        else
                        {
                            UIManager.FlyOffInstance.PushFlyOff( transform.parent.gameObject, new FlyOff.FlyOffObject{ text = "Invalid location", worldObject = ( RTSBaseObjectUX )Building } );
                        }
                    }
                }
                else
                {
                    // errs is non-empty here, because this branch is reached only when CanExecute
                    // left errors.
                    UIManager.FlyOffInstance.PushFlyOff( transform.parent.gameObject, new FlyOff.FlyOffObject{ text = errs[ 0 ], worldObject = ( RTSBaseObjectUX )Building } );
                }
            }
        }
    }

    /// <summary>
    /// Ends placement once the existing buildings in this limit group reach the limit for the
    /// current temple level. It falls back to the active UX when the building has no parent builder
    /// UX, and a null limit id leaves placement open.
    /// </summary>
    public void CheckClose()
    {
        if( Building == null || Building.BaseModeUX == null )
        {
            return;
        }

        var builderUx = Building.ParentBuilderUX;
        if( builderUx == null )
        {
            builderUx = EVVONEX.Anvil.Anvil.ActiveUX as EVVONEX.UX.RTS.RTSBuildModeUX;
        }

        ProtoId pId = Building.ProtoBuilding.BuildLimitId;
        int templeLevel = builderUx.mBuilderSim.GetTempleLevel();
        int numCurBuilt = builderUx.mBuilderSim.GetBuildingsOfLimitId( pId ).Count;

        if( pId.IsNotNull == true &&
            ( ( ProtoBuildLimits )pId.Proto ).BuildingLimitForLevel( templeLevel ) <= numCurBuilt )
        {
            builderUx.BuilderOverlay.ToggleMenuButtons( true );
            Building.CleanUp();
            Building.SetUX( null );

            builderUx.mSelectedObject = null;

            for( int i = 0; i < mFakeWalls.Count; ++i )
            {
                mFakeWalls[ i ].CleanUp();
                mFakeWalls[ i ].SetUX( null );
            }

            mTerrain.Grid.ClearCellColors();
            builderUx.SetSelectedObject( null, false, false, true );
            builderUx.BuilderOverlay.ConfirmCancelOpen = false;

            GameObject.Destroy( gameObject );
        }
    }

    /// <summary>
    /// Abandons placement. It restores menu buttons, cleans up the building and clears the
    /// selection. Preview walls are cleaned up only in wall mode. Nulling mBuilding stops
    /// LateUpdate before the destroy takes effect.
    /// </summary>
    public void ClickCancel()
    {
        var builderUx = Building.ParentBuilderUX;
        if( builderUx == null )
        {
            builderUx = EVVONEX.Anvil.Anvil.ActiveUX as EVVONEX.UX.RTS.RTSBuildModeUX;
        }

        builderUx.BuilderOverlay.ToggleMenuButtons( true );
        Building.CleanUp();
        Building.SetUX( null );     
        builderUx.mSelectedObject = null;                     
        builderUx.SetSelectedObject( null, false, false, true );     
        if( mIsWall == true )
        {
            for( int i = 0; i < mFakeWalls.Count; ++i )
            {
                mFakeWalls[ i ].CleanUp();
                mFakeWalls[ i ].SetUX( null );
                mTerrain.Grid.ClearCellColors();
            }
        }
        builderUx.BuilderOverlay.ConfirmCancelOpen = false;

        mBuilding = null;

        GameObject.Destroy( gameObject );  
    }      
    #endregion Public Methods
}
