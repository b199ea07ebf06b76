/*
 * Defines grid zone prototype data loaded from binary streams. An area covers map cells either as
 * a per-cell bit set or as a rectangular box. Apps filter which units are accepted and which
 * pathable areas units may use, and a zone ties one optional area to a list of apps. An area keeps
 * data only for its current type: switching type clears the data of the other types, and methods
 * marked Conditional on UNITY_EDITOR convert between types, copy, invert, clear and paint cells
 * against a target map. A zone accepts a unit only if all its apps accept it, but it allows
 * pathing if any one app allows it. Several well-known apps are looked up by fixed names in the
 * loaded data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using EVVONEX.Core.Math;
using EVVONEX.Core.Collections;


namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [ProtoDataCategoryName("grid_zone_areas")]
    public sealed class ProtoGridZoneArea : ProtoBase
    {
        /// <summary>
        /// Starts as None, which through ClearData leaves mCells null and the box at (-1,-1).
        /// </summary>
        public ProtoGridZoneArea()
        {
            SwitchAreaType(GridZoneAreaType.None);
        }

        /// <summary>
        /// An area takes one of three forms: no area, a bit set with one bit per map cell indexed
        /// as the map indexes cells, or a box given by position and size. The bit set is null
        /// unless the type is Cells.
        /// </summary>
        public GridZoneAreaType AreaType
        {
            get { return mAreaType; }
            // Setting the type it already has does nothing. This lets Load keep an existing bit
            // set when the stored type matches; only a real change allocates and clears data
            // through SwitchAreaType.
            private set { if (mAreaType != value) SwitchAreaType(value); }
        }

        public BitSet Cells
        {
            get { return mCells; }
        }
        /// <summary>
        /// Sets the bit set's length to the map's total cell count and trims spare storage, lifting
        /// FixedLength only for the resize and then restoring it. Needs mCells to be non-null, so
        /// the area must already be of type Cells.
        /// </summary>
        private void CellsResizeForMap(ProtoMap map)
        {
            var originalFixedLength = Cells.FixedLength;
            Cells.FixedLength = false;
            Cells.Length = map.CellCountTotal;
            Cells.TrimExcess();
            Cells.FixedLength = originalFixedLength;
        }

        public Vec2i16 BoxPosition
        {
            get { return mBoxPos; }
        }

        public Vec2i16 BoxSize
        {
            get { return mBoxSize; }
        }
        /// <summary>
        /// Exclusive far corner of the box; for position (2,3) and size (4,1) it is (6,4).
        /// </summary>
        public Vec2i16 BoxExtent
        {
            get { return BoxPosition + BoxSize; }
        }

        private void ClearCellsData()
        {
            // NOTE: No SwitchAreaType call here, since it'd likely cause infinite recursion
            mCells = null;
        }

        /// <summary>
        /// Sets the bit of every cell from BoxPosition up to but excluding BoxExtent; for position
        /// (2,3) and size (2,1) it sets the cells at (2,3) and (3,3). It must run before ClearData,
        /// which resets the box it reads. Calls to methods marked Conditional on UNITY_EDITOR are
        /// dropped from builds without that symbol.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        private void TryInitializeCellsDataFromBox(ProtoMap targetMap)
        {
            Vec2i16 coords = default(Vec2i16);
            var extent = BoxExtent;
            for (coords.x = BoxPosition.x;
                coords.x < extent.x;
                ++coords.x)
            {
                for (coords.y = BoxPosition.y;
                    coords.y < extent.y;
                    ++coords.y)
                {
                    var cellIndex = targetMap.ConvertGridCoordsToGridIndex(coords);
                    Cells[cellIndex] = true;
                }
            }
        }

        private void ClearBoxData()
        {
            // NOTE: No SwitchAreaType call here, since it'd likely cause infinite recursion
            mBoxPos = mBoxSize = new Vec2i16(-1, -1);
        }

        [Conditional("UNITY_EDITOR")]
        private void TryInitializeBoxDataFromCells()
        {
        }

        private void ClearData(GridZoneAreaType excludingType)
        {
            // Depends on the enum order: every value from Cells up to, but not including, cNumberOf
            // is cleared. A new type placed in that range needs a case here, or the assert fires.
            for (var t = GridZoneAreaType.Cells; t < GridZoneAreaType.cNumberOf; ++t)
            {
                // The data of the type being switched to is kept, so a bit set allocated just
                // before this call survives.
                if (t == excludingType)
                    continue;

                switch (t)
                {
                    case GridZoneAreaType.Cells:
                        ClearCellsData();
                        break;

                    case GridZoneAreaType.Box:
                        ClearBoxData();
                        break;

                    default:
                        BFDebug.Assert("Unhandled area type: " + t);
                        break;
                }
            }
        }

        /// <summary>
        /// Allocates an empty bit set when switching to Cells, even if the type already was Cells,
        /// then clears the data of every other type and records the new type. Box position and size
        /// are not set here, so a switch to Box leaves them unchanged until the caller assigns
        /// them.
        /// </summary>
        private void SwitchAreaType(GridZoneAreaType newType)
        {
            switch (newType)
            {
                case GridZoneAreaType.Cells:
                    mCells = new BitSet();
                    break;
            }

            ClearData(newType);
            mAreaType = newType;
        }

        /// <summary>
        /// Editor variant of SwitchAreaType that sizes the new bit set to the target map and
        /// carries the shape across: a Box turned into Cells has its box cells set before ClearData
        /// wipes the box. The bit set is newly allocated even if the area already was Cells, so its
        /// earlier bits are dropped.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        public void SwitchAreaTypeForGridEditor(GridZoneAreaType newType, ProtoMap targetMap)
        {
            var oldType = mAreaType;
            switch (newType)
            {
                case GridZoneAreaType.Cells:
                    mCells = new BitSet(targetMap.CellCountTotal, false, true);
                    if (oldType == GridZoneAreaType.Box)
                        TryInitializeCellsDataFromBox(targetMap);
                    break;

                case GridZoneAreaType.Box:
                    if (oldType == GridZoneAreaType.Cells)
                        TryInitializeBoxDataFromCells();
                    break;
            }

            ClearData(newType);
            mAreaType = newType;
        }

        /// <summary>
        /// After the base data, reads one byte for the area type and then that type's data: a bit
        /// set for Cells, or box position then size for Box. Any other type reads nothing more. The
        /// order must match the stream writer.
        /// </summary>
        public override void Load(BinaryReader reader)
        {
            base.Load(reader);

            AreaType = (GridZoneAreaType)reader.ReadByte();

            switch (AreaType)
            {
                case GridZoneAreaType.Cells:
                    // Cells is the set allocated by the type switch or, when the type was already
                    // Cells, the existing set, which is passed to ReadBitSet.
                    reader.ReadBitSet(Cells, true);
                    break;

                case GridZoneAreaType.Box:
                    mBoxPos = reader.Read<Vec2i16>();
                    mBoxSize = reader.Read<Vec2i16>();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// True when the area does not fit the target map, as judged by Vec2i16's comparison
        /// operators. For Cells, that means a bit set longer than the map's cell count. For Box, it
        /// means a position outside the map's min and max cell coords or an extent beyond the map
        /// size. None never needs a resize.
        /// </summary>
        private bool NeedsResizeForMap(ProtoMap targetMap)
        {
            var resizeRequired = false;
            switch (AreaType)
            {
                case GridZoneAreaType.Cells:
                    if (Cells.Length > targetMap.CellCountTotal)
                        resizeRequired = true;
                    break;

                case GridZoneAreaType.Box:
                    if (BoxPosition < targetMap.MinCellCoords || BoxPosition > targetMap.MaxCellCoords)
                        resizeRequired = true;

                    if (BoxExtent > targetMap.MapSize)
                        resizeRequired = true;
                    break;
            }

            return resizeRequired;
        }

        /// <summary>
        /// Copies src's area into this one for the given map without replacing this object, and
        /// runs the resize check on src before anything changes. A box that does not fit becomes
        /// None when its position is not below the map size; otherwise it is shrunk so its extent
        /// is clamped to the map. A bit set is resized to the map, and src's bits are ORed into the
        /// cleared set.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        public void EditorCopy(ProtoMap map, ProtoGridZoneArea src)
        {
            if (map == null)
            {
                BFDebug.Assert("map != null");
                return;
            }

            if (src == null)
            {
                BFDebug.Assert("src != null");
                return;
            }

            bool resizeRequired = false;
            if (src.NeedsResizeForMap(map))
                resizeRequired = true;

            // NOTE: Don't use copy assignment since we want to respect the current map states.
            SwitchAreaType(src.AreaType);
            // SwitchAreaType has already cleared this area's other data and, for Cells, allocated
            // a fresh empty set.
            switch (src.AreaType)
            {
                case GridZoneAreaType.Box:
                    mBoxPos = src.BoxPosition;
                    mBoxSize = src.BoxSize;

                    if (resizeRequired)
                    {
                        if (BoxPosition >= map.MapSize)
                        {
                            SwitchAreaType(GridZoneAreaType.None);
                        }
                        else if (BoxExtent > map.MapSize)
                        {
                            Vec2i16 newExtent = BoxExtent;
                            map.ClampGridCoordsToSize(ref newExtent);
                            // The new size is the clamped extent minus the unchanged position, so
                            // the box keeps its corner and loses only what lay past the map.
                            Vec2i16 newMinSize = newExtent - BoxPosition;
                            mBoxSize = newMinSize;
                        }
                    }
                    break;

                case GridZoneAreaType.Cells:
                    CellsResizeForMap(map);
                    Cells.Clear();
                    Cells.Or(src.Cells);
                    break;

                case GridZoneAreaType.None:
                    // Nothing else to do, all other data has been cleared already.
                    break;

                default:
                    BFDebug.Assert("Unreachable: {0}", AreaType);
                    break;
            }
        }

        /// <summary>
        /// Inverts the area against the whole map. A box becomes a bit set with every map cell set
        /// except those inside the box. A bit set flips every bit. An empty area becomes a box
        /// covering the full map from (0,0).
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        public void EditorInvert(ProtoMap map)
        {
            if (map == null)
            {
                BFDebug.Assert("map != null");
                return;
            }

            switch (AreaType)
            {
                case GridZoneAreaType.Box:
                    // Position and size are saved first because switching to Cells resets the box
                    // data to (-1,-1).
                    var boxPos = BoxPosition;
                    var boxSize = BoxSize;
                    SwitchAreaType(GridZoneAreaType.Cells);
                    CellsResizeForMap(map);
                    mCells.SetAll(true);
                    foreach (var cellPos in map.Cells(boxPos, boxSize, false))
                    {
                        mCells[cellPos.Index] = false;
                    }
                    break;

                case GridZoneAreaType.Cells:
                    Cells.Not();
                    break;

                case GridZoneAreaType.None:
                    SwitchAreaType(GridZoneAreaType.Box);
                    mBoxPos = new Vec2i16(0, 0);
                    mBoxSize = map.MapSize;
                    break;

                default:
                    BFDebug.Assert("Unreachable: {0}", AreaType);
                    break;
            }
        }

        [Conditional("UNITY_EDITOR")]
        public void EditorClear(ProtoMap map)
        {
            if (map == null)
            {
                BFDebug.Assert("map != null");
                return;
            }

            // NOTE: Sufficient since 'ClearData' function kills all other data.
            SwitchAreaType(GridZoneAreaType.None);
        }

        /// <summary>
        /// Writes value into this area's cells wherever src covers them, and does nothing when src
        /// does not fit the map. If needed, this area first becomes a bit set sized to the map: a
        /// box is converted cell by cell, and None starts empty. A value of true adds src's cells
        /// and false removes them.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        public void EditorSet(ProtoMap map, ProtoGridZoneArea src, bool value)
        {
            if (map == null)
            {
                BFDebug.Assert("map != null");
                return;
            }

            if (src == null)
            {
                BFDebug.Assert("src != null");
                return;
            }

            if (src.NeedsResizeForMap(map))
                return;

            if (AreaType != GridZoneAreaType.Cells)
                SwitchAreaTypeForGridEditor(GridZoneAreaType.Cells, map);
            CellsResizeForMap(map);
            // src decides which cells change, and this area's bit set receives the result.
            src.PopulateCellStates(map, mCells, value);
        }

        /// <summary>
        /// Writes stateValue into cellStates for every cell this area covers and leaves other bits
        /// as they are. A bit set is ORed in for true and removed with AndNot for false. A box
        /// covering the whole map from (0,0) sets all bits at once. Any other box walks the map's
        /// cells in the box and stops at the first index past the end of cellStates, skipping the
        /// rest. None changes nothing.
        /// </summary>
        public void PopulateCellStates(ProtoMap map, BitSet cellStates, bool stateValue = true)
        {
            switch (AreaType)
            {
                case GridZoneAreaType.Cells:
                    if (stateValue)
                        cellStates.Or(Cells);
                    else
                        cellStates.AndNot(Cells);
                    break;

                case GridZoneAreaType.Box:
                    if (BoxPosition == Vec2i16.Zero && BoxSize == map.MapSize)
                    {
                        cellStates.SetAll(stateValue);
                    }
                    else
                    {
                        foreach (var cellPos in map.Cells(BoxPosition, BoxSize, false))
                        {
                            if (cellPos.Index >= cellStates.Length)
                                break;

                            cellStates[cellPos.Index] = stateValue;
                        }
                        break;
                    }
                break;
            }
        }

        /// <summary>
        /// If the bit set is shorter than the map's cell count, this asserts and returns false;
        /// otherwise the map's own intersection test decides.
        /// </summary>
        private bool CellsIntersectsCellRange(ProtoMap map, Vec2i16 cellPos, Vec2i16 footprint)
        {
            if (map.CellCountTotal > Cells.Length)
            {
                BFDebug.Assert("map.CellCountTotal <= Cells.Length: {0}, {1}", map.Name, Name);
                return false;
            }

            return map.TestCellsIntersection(cellPos, footprint, Cells);
        }
        /// <summary>
        /// Tests only whether cellPos lies inside the box, inclusive at BoxPosition and exclusive
        /// at BoxExtent, using Vec2i16's comparison operators.
        /// </summary>
        private bool BoxIntersectsCellRange(ProtoMap map, Vec2i16 cellPos, Vec2i16 footprint)
        {
            var result = cellPos >= BoxPosition && cellPos < BoxExtent;
            return result;
        }

        /// <summary>
        /// Negative positions and negative or zero footprints never intersect. For None, or any
        /// type other than Cells and Box, the result is false.
        /// </summary>
        public bool IntersectsCells(ProtoMap map, Vec2i16 cellPos, Vec2i16 footprint)
        {
            if (cellPos.IsNegative)
                return false;

            if (footprint.IsNegative || footprint.IsZero)
                return false;

            switch (AreaType)
            {
                case GridZoneAreaType.Cells:
                    return CellsIntersectsCellRange(map, cellPos, footprint);

                case GridZoneAreaType.Box:
                    return BoxIntersectsCellRange(map, cellPos, footprint);

                default:
                    return false;
            }
        }

        /// <summary>
        /// Single-cell version of IntersectsCells. For Cells, the answer is the bit at the cell's
        /// index, after the same length guard. For Box, the cell's coords are tested as a 1 by 1
        /// footprint.
        /// </summary>
        public bool IntersectsCell(ProtoMap map, GridCellPosition cell)
        {
            if (cell.Coords.IsNegative)
                return false;

            switch (AreaType)
            {
                case GridZoneAreaType.Cells:
                    if (map.CellCountTotal > Cells.Length)
                    {
                        BFDebug.Assert("map.CellCountTotal <= Cells.Length: {0}, {1}", map.Name, Name);
                        return false;
                    }
                    return Cells[cell.Index];

                case GridZoneAreaType.Box:
                    return BoxIntersectsCellRange(map, cell.Coords, new Vec2i16(1, 1));

                default:
                    return false;
            }
        }

        /// <summary>
        /// Null unless the area type is Cells.
        /// </summary>
        private BitSet mCells;

        /// <summary>
        /// Both are (-1,-1) after box data is cleared, and hold meaning only when the area type is
        /// Box.
        /// </summary>
        private Vec2i16 mBoxPos;
        private Vec2i16 mBoxSize;

        private GridZoneAreaType mAreaType;
    }

    /// <summary>
    /// Filters units by a unit list. Inclusive accepts only listed units, Exclusive accepts all but
    /// listed units, and Off or any other mask accepts every unit.
    /// </summary>
    public struct GridZoneUnitFilter : IStreamSerializable
    {
        public bool IsUnused
        {
            get { return FilterMask == GridZoneUnitFilterMask.Off; }
        }

        public ProtoUnitList UnitList
        {
            get { return (ProtoUnitList)UnitListId.Proto; }
        }
        /// <summary>
        /// Exclusive always expects a list; Inclusive expects one only when its list id is not
        /// null.
        /// </summary>
        internal bool ExpectsUnitList
        {
            get
            {
                return FilterMask == GridZoneUnitFilterMask.Exclusive
                    || (FilterMask == GridZoneUnitFilterMask.Inclusive && UnitListId.IsNotNull);
            }
        }

        public void Save(System.IO.BinaryWriter writer)
        {
        }

        /// <summary>
        /// Reads the mask as one byte and then the list id; the order must match the writer.
        /// </summary>
        public void Load(System.IO.BinaryReader reader)
        {
            FilterMask = (GridZoneUnitFilterMask)reader.ReadByte();
            UnitListId = reader.Read<ProtoId>();
        }

        /// <summary>
        /// A null unit id is accepted before the mask is checked. Inclusive with no resolved list
        /// rejects the unit.
        /// </summary>
        public bool AcceptsUnit(ProtoId protoUnitId)
        {
            if (protoUnitId.IsNull)
                return true;

            switch (FilterMask)
            {
                case GridZoneUnitFilterMask.Inclusive:
                    return UnitList != null ? UnitList.ContainsUnit(protoUnitId) : false;

                case GridZoneUnitFilterMask.Exclusive:
                    return !UnitList.ContainsUnit(protoUnitId);

                default:
                    return true;
            }
        }

        private const string cHeaderFilterMask = "filter_mask";

        public const string cHeaderUnitListName = "unit_list_name";

        public GridZoneUnitFilterMask FilterMask;
        public ProtoId UnitListId;
    }

    /// <summary>
    /// Filters on pathable areas. Allow accepts when the given areas share at least one bit with
    /// the stored areas, and Restrict accepts when they share none. Any other mask, Off included,
    /// accepts nothing.
    /// </summary>
    public struct GridZonePathableAreaFilter : IStreamSerializable
    {
        public bool IsUnused
        {
            get { return FilterMask == GridZonePathableAreaFilterMask.Off; }
        }

        public BitVector32 PathAreas
        {
            get { return mPathAreas; }
        }

        public void Save(System.IO.BinaryWriter writer)
        {
        }

        public void Load(System.IO.BinaryReader reader)
        {
            FilterMask = (GridZonePathableAreaFilterMask)reader.ReadByte();
            mPathAreas = reader.Read<BitVector32>();
        }

        /// <summary>
        /// For pathAreas 0101 and stored 0100, the AND is nonzero, so Allow returns true and
        /// Restrict false. For stored 0010, the AND is zero and the results swap.
        /// </summary>
        public bool HasCompatibleAreas(BitVector32 pathAreas)
        {
            bool flag = true;
            var containsAnyMask = pathAreas.And(mPathAreas).IsNotZero;
            switch (FilterMask)
            {
                case GridZonePathableAreaFilterMask.Allow:
                    return containsAnyMask == flag;

                case GridZonePathableAreaFilterMask.Restrict:
                    return !containsAnyMask;

                default:
                    return false;
            }
        }

        /// <summary>
        /// A null behavior or an Off mask never allows pathing; otherwise the behavior's pathable
        /// areas go through HasCompatibleAreas.
        /// </summary>
        public bool AllowsUnitToPath(ProtoUnitBehavior behavior)
        {
            if (behavior == null || FilterMask == GridZonePathableAreaFilterMask.Off)
                return false;

            return HasCompatibleAreas(behavior.PathableAreas);
        }

        private const string cHeaderFilterMask = "filtered_paths_mask";
        private const string cHeaderFilterPaths = "filtered_paths";

        public GridZonePathableAreaFilterMask FilterMask;
        private BitVector32 mPathAreas;
    }

    /// <summary>
    /// Holds app-specific data chosen by app type. Only AreaOfEffect apps carry data, and for other
    /// types the AreaOfEffect field is left untouched.
    /// </summary>
    public struct GridZoneAppData
    {
        public sealed class AreaOfEffectData
        {
            public const string cHeaderTechName = "aoe.tech_name";
            private const string cHeaderIsBuff = "aoe.is_buff";

            public bool IsDebuff
            {
                get { return !IsBuff; }
            }

            public string TechName;
            public bool IsBuff;

            /// <summary>
            /// Reads the tech name and then the buff flag, in that order.
            /// </summary>
            public void Load(BinaryReader reader)
            {
                TechName = reader.ReadId();
                IsBuff = reader.ReadBoolean();
            }
        }

        public AreaOfEffectData AreaOfEffect;

        public void Save(BinaryWriter writer, GridZoneAppType appType)
        {
        }

        public void Load(BinaryReader reader, GridZoneAppType appType)
        {
            switch (appType)
            {
                case GridZoneAppType.AreaOfEffect:
                    AreaOfEffect = new AreaOfEffectData();
                    AreaOfEffect.Load(reader);
                    break;
            }
        }
    }

    /// <summary>
    /// A grid zone app combines a unit filter, a pathing filter, an app type and data for that
    /// type.
    /// </summary>
    [ProtoDataCategoryName("grid_zone_apps")]
    public sealed class ProtoGridZoneApp : ProtoBase
    {
        public GridZoneUnitFilter UnitFilter;
        public GridZonePathableAreaFilter PathingFilter;

        public GridZoneAppType AppType;
        public GridZoneAppData AppData;

        /// <summary>
        /// Each of these accessors looks up the loaded proto by a fixed name on every call.
        /// </summary>
        public static ProtoGridZoneApp UnbuildableApp
        {
            get { return RTSData.LoadedData.GetProtoObject<ProtoGridZoneApp>(cUnbuildableAppName); }
        }

        public static ProtoGridZoneApp DeployableApp
        {
            get { return RTSData.LoadedData.GetProtoObject<ProtoGridZoneApp>(cDeployableAppName); }
        }

        public static ProtoGridZoneApp LandApp
        {
            get { return RTSData.LoadedData.GetProtoObject<ProtoGridZoneApp>(cLandAppName); }
        }

        public static ProtoGridZoneApp AlwaysPathableApp
        {
            get { return RTSData.LoadedData.GetProtoObject<ProtoGridZoneApp>(cAlwaysPathableAppName); }
        }

        public static ProtoGridZoneApp WaterApp
        {
            get { return RTSData.LoadedData.GetProtoObject<ProtoGridZoneApp>(cWaterAppName); }
        }

        public static ProtoGridZoneApp WaterDocksApp
        {
            get { return RTSData.LoadedData.GetProtoObject<ProtoGridZoneApp>(cWaterDocksAppName); }
        }

        [Obsolete("Unused")]
        public bool IsUnbuidlableApp
        {
            get { return AppType == GridZoneAppType.Buildable && UnitFilter.FilterMask == GridZoneUnitFilterMask.Inclusive && UnitFilter.UnitListId.IsNull; }
        }

        /// <summary>
        /// After the base data, reads the unit filter, pathing filter, app type byte and then data
        /// for that type. AppData is a field of struct type, so calling Load on it fills the stored
        /// value rather than a copy.
        /// </summary>
        public override void Load(BinaryReader reader)
        {
            base.Load(reader);

            UnitFilter = reader.Read<GridZoneUnitFilter>();
            PathingFilter = reader.Read<GridZonePathableAreaFilter>();

            AppType = (GridZoneAppType)reader.ReadByte();
            AppData.Load(reader, AppType);
        }

        public bool AcceptsUnit(ProtoId protoUnitId)
        {
            if (protoUnitId.IsNull)
                return true;

            return UnitFilter.AcceptsUnit(protoUnitId);
        }

        public bool HasCompatibleAreas(BitVector32 pathAreas)
        {
            return PathingFilter.HasCompatibleAreas(pathAreas);
        }
        
        public bool AllowsUnitToPath(ProtoUnitBehavior behavior)
        {
            return behavior != null && PathingFilter.AllowsUnitToPath(behavior);
        }

        private const string cUnbuildableAppName = "unbuildable_grid_app";
        private const string cDeployableAppName = "deployable_grid_app";

        private const string cLandAppName = "land_grid_app";
        private const string cAlwaysPathableAppName = "always_pathable_grid_app";
        private const string cWaterAppName = "water_grid_app";
        private const string cWaterDocksAppName = "water_docks_grid_app";
    }

    ///
    /// areaId->null: Zone is applied to entire grid; app settings distributed to each square in the grid
    /// areaId->proto: Zone is applied to the selected grid area; app settings distributed to each square in the area of the grid
    ///
    [ProtoDataCategoryName("grid_zones")]
    public sealed class ProtoGridZone : ProtoBase
    {
        /// <summary>
        /// Ids of this zone's apps, resolved to protos through the private indexer; Load replaces
        /// the list wholesale.
        /// </summary>
        public List<ProtoId> AppIds { get; private set; }

        public ProtoId AreaId;

        public bool AppliesToEntireGrid
        {
            get { return AreaId.IsNull; }
        }
        /// <summary>
        /// Null when the zone covers the entire grid; otherwise the id is resolved and cast to an
        /// area proto.
        /// </summary>
        public ProtoGridZoneArea Area
        {
            get { return AppliesToEntireGrid ? null : (ProtoGridZoneArea)AreaId.Proto; }
        }

        public int AppCount
        {
            get { return AppIds.Count; }
        }

        public ProtoGridZone()
        {
            AppIds = new System.Collections.Generic.List<ProtoId>();
        }

        /// <summary>
        /// Reads the area id and then the app id list; the list read replaces the one made in the
        /// constructor.
        /// </summary>
        public override void Load(BinaryReader reader)
        {
            base.Load(reader);

            AreaId = reader.Read<ProtoId>();
            AppIds = reader.ReadList<ProtoId>(null);
        }

        /// <summary>
        /// Accepts a unit only if every app accepts it, so a zone with no apps accepts every unit;
        /// a null unit id is always accepted.
        /// </summary>
        public bool AcceptsUnit(ProtoId protoUnitId)
        {
            if (protoUnitId.IsNull)
                return true;

            for (var i = 0; i < AppCount; ++i)
            {
                var app = this[i];
                if (!app.AcceptsUnit(protoUnitId))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike AcceptsUnit, pathing needs just one app that allows the behavior. A null behavior
        /// or a zone with no apps returns false.
        /// </summary>
        public bool UnitCanPathHere(ProtoUnitBehavior behavior)
        {
            if (behavior != null)
            {
                for (var i = 0; i < AppCount; ++i)
                {
                    var app = this[i];
                    if (app.AllowsUnitToPath(behavior))
                        return true;
                }
            }

            return false;
        }

        public bool ContainsApp(ProtoGridZoneApp queryApp)
        {
            if (queryApp == null)
            {
                BFDebug.Assert("queryApp != null");
                return false;
            }

            for (var i = 0; i < AppCount; ++i)
            {
                var app = this[i];
                if (app == queryApp)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Compares each app's id with each queried id until one pair matches; an empty query list
        /// returns false.
        /// </summary>
        public bool ContainsAnyApp(List<ProtoId> queryApps)
        {
            if (queryApps == null)
            {
                BFDebug.Assert("queryApps != null");
                return false;
            }

            for (var i = 0; i < AppCount; ++i)
            {
                var app = this[i];
                foreach (var queryApp in queryApps)
                {
                    if (app.Id == queryApp)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each of these resolves the named app through ProtoGridZoneApp and searches this zone's
        /// apps for it.
        /// </summary>
        public bool ContainsLandApp
        {
            get { return ContainsApp(ProtoGridZoneApp.LandApp); }
        }
        public bool ContainsWaterApp
        {
            get { return ContainsApp(ProtoGridZoneApp.WaterApp); }
        }
        public bool ContainsWaterDocksApp
        {
            get { return ContainsApp(ProtoGridZoneApp.WaterDocksApp); }
        }

        public bool ContainsDeployableApp
        {
            get { return ContainsApp(ProtoGridZoneApp.DeployableApp); }
        }
        public bool ContainsAlwaysPathableApp
        {
            get { return ContainsApp(ProtoGridZoneApp.AlwaysPathableApp); }
        }

        /// <summary>
        /// A zone counts as disabled only when its sole app is of type Disabled; a Disabled app
        /// alongside others does not make it disabled.
        /// </summary>
        public bool IsDisabledZone
        {
            get
            {
                if (AppCount != 1)
                    return false;

                return this[0].AppType == GridZoneAppType.Disabled;
            }
        }

        public bool ContainsLandingApps
        {
            get
            {
                for (var i = 0; i < AppCount; ++i)
                {
                    var app = this[i];
                    if (app.AppType == GridZoneAppType.Landing)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// These sequences are lazy: apps are resolved and filtered by type only as the caller
        /// enumerates, and each enumeration does this again.
        /// </summary>
        public IEnumerable<ProtoGridZoneApp> DisabledApps
        {
            get
            {
                for (var x = 0; x < AppCount; ++x)
                {
                    var app = this[x];
                    if (app.AppType == GridZoneAppType.Disabled)
                        yield return app;
                }
            }
        }

        public IEnumerable<ProtoGridZoneApp> BuildableApps
        {
            get
            {
                for (var x = 0; x < AppCount; ++x)
                {
                    var app = this[x];
                    if (app.AppType == GridZoneAppType.Buildable)
                        yield return app;
                }
            }
        }

        public IEnumerable<ProtoGridZoneApp> LandingApps
        {
            get
            {
                for (var x = 0; x < AppCount; ++x)
                {
                    var app = this[x];
                    if (app.AppType == GridZoneAppType.Landing)
                        yield return app;
                }
            }
        }

        /// <summary>
        /// Resolves an app id to its proto and casts it; each access resolves again.
        /// </summary>
        private ProtoGridZoneApp this[int appIndex]
        {
            get { return (ProtoGridZoneApp)AppIds[appIndex].Proto; }
        }
    }

    /// <summary>
    /// This attribute class is conditional on UNITY_EDITOR and BF_PROTO_RAWDATA_SERIALIZATION, so
    /// its uses are kept in metadata only where one of those symbols is defined. The same holds for
    /// the two attributes below.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property,
        AllowMultiple = false)]
    [Conditional("UNITY_EDITOR")]
    [Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public sealed class ProtoGridZoneAreaReferenceAttribute : ProtoDataReferenceAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property,
        AllowMultiple = false)]
    [Conditional("UNITY_EDITOR")]
    [Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public sealed class ProtoGridZoneAppReferenceAttribute : ProtoDataReferenceAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property,
        AllowMultiple = false)]
    [Conditional("UNITY_EDITOR")]
    [Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public sealed class ProtoGridZoneReferenceAttribute : ProtoDataReferenceAttribute
    {
    }
}
