//------------------------------------------------------------------------------
//
// BUILDINGS
//
//------------------------------------------------------------------------------
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS.ProtoData {

#region CLASSES

    /// <summary>
    /// Static prototype data for one building type, filled by Load from a binary stream. It drives
    /// placement geometry (footprint, gutters, pathing inset), resource production and storage,
    /// which units it may train, and the upgrade data it exposes through IProtoAssociatedWithCard.
    /// </summary>
    [ProtoBuildingReference]
    [ProtoDataCategoryName("buildings")]
    public sealed class ProtoBuilding : ProtoPlaceable, IProtoAssociatedWithCard
    {
        /// <summary>
        /// The numeric values 0 to 5 double as indexes into CapTags, which GetCapTypeFromString
        /// relies on. NumCapTypes (6) is the count of cap types, not a cap type itself.
        /// </summary>
        public enum CapType : uint {
            Tiny = 0u,
            Small,
            Medium,
            Large,
            Huge,
            Temple,
            NumCapTypes
        }

        public sealed class CapTypeComparerImpl : IComparer<CapType>, IEqualityComparer<CapType>
        {
            public static readonly CapTypeComparerImpl sInstance = new CapTypeComparerImpl();

            public CapTypeComparerImpl() { }

            public int Compare(CapType x, CapType y) {
                // Orders by the underlying number. For the defined values 0 to 6 the difference
                // stays small, e.g. Compare(Large, Small) = 3 - 1 = 2, a positive result meaning
                // Large sorts after Small.
                return (int)x - (int)y;
            }

            public bool Equals(CapType x, CapType y) {
                return x == y;
            }
            public int GetHashCode(CapType obj) {
                return obj.GetHashCode();
            }
        }

        public enum ProductionType : int
        {
            none,
            resource,
            card,
            table,
        }

        /// <summary>
        /// Entry i is the tag for (CapType)i, so this array must stay in step with the CapType
        /// order. For example, "foundation_large_01" at index 3 maps to Large.
        /// </summary>
        public static readonly string[] CapTags = new string[] {
            "foundation_tiny_01",
            "foundation_small_01",
            "foundation_medium_01",
            "foundation_large_01",
            "foundation_huge_01",
            "foundation_temple_01"
        };

        /// <summary>
        /// The Is* family properties test these with string.Contains, so a family value only has to
        /// include the substring. For example, a family "resource_harvest" would count as
        /// harvestable.
        /// </summary>
        public const string cFamilyHarvest      = "harvest";
        public const string cFamilyHQ           = "headquarters";
        public const string cFamilyBarracks     = "barracks";
        public const string cFamilyExpansion    = "expansion";
        public const string cFamilyFoundation   = "foundation";

        /// <summary>
        /// Only the default before Load runs; Load always overwrites GutterSize from the stream.
        /// </summary>
        public const int cDefaultGutterSize = 1;

        public static CapTypeComparerImpl CapTypeComparer { get { return CapTypeComparerImpl.sInstance; } }

        public int CornerWidth;
        /// <summary>
        /// Extra cells added on every side of the footprint by GetWorldPositionAdjustedForGutters;
        /// 0 leaves position and footprint unchanged.
        /// </summary>
        public int GutterSize = cDefaultGutterSize;

        private ProtoId mUxId;
        public ProtoId UxId { get { return mUxId; } }

        public int Stars;
        public string Family;
        /// <summary>
        /// 0 means pathing uses the full Footprint. Any other value n makes
        /// PathingObstructionFootprint the square (n, n), which is also the inset per side in
        /// GetWorldPositionAdjustedForPathingMod.
        /// </summary>
        public int PathingWidthModifier;

        /// <summary>
        /// Filled by Load through ReadDictionary, which uses Add, so a resource listed twice in the
        /// stream throws.
        /// </summary>
        public Dictionary<RTSResource, int> ResourceStorage = new Dictionary<RTSResource, int>(ProtoResource.Comparer);
        /// <summary>
        /// True when gold storage is positive and the building is not itself a gold producer. The
        /// Dictionary indexer needs a gold entry here and throws KeyNotFoundException without one;
        /// the wood property below has the same requirement for wood.
        /// </summary>
        public bool IsGoldResourceStorage { get { return ((this.ResourceId.Name != "gold" || !IsProducer) && ResourceStorage != null && ResourceStorage[RTSResource.gold] > 0); } }
        public bool IsWoodResourceStorage { get { return ((this.ResourceId.Name != "wood" || !IsProducer) && ResourceStorage != null && ResourceStorage[RTSResource.wood] > 0); } }

        public int TokensToUpgrade;
        public int TokensGranted;
        public ProductionType ResourceType;
        public FixedPointNumber ProductionRate;
        public FixedPointNumber ProductionCapacity;
        public ProtoId ResourceId = ProtoId.Null;
        /// <summary>
        /// RTSResource.cMaxResources serves as the "no resource" result when ResourceId is null.
        /// Otherwise the id must resolve to a ProtoResource, because of the direct cast.
        /// </summary>
        public RTSResource ProductionResource { get { return ResourceId.IsNull ? RTSResource.cMaxResources : ((ProtoResource)(ResourceId.Proto)).ResourceType; } }
        /// <summary>
        /// Both rate and capacity must be strictly positive; a zero in either means the building
        /// produces nothing.
        /// </summary>
        public bool IsProducer { get { return ProductionRate > FixedPointNumber.Zero && ProductionCapacity > FixedPointNumber.Zero; } }

        public ProtoId InteriorWallProto;
        public ProtoId UnitProtoId { get; internal set; }
        public ProtoId UpgradeToId;
        public int TempleLevelToUpgrade;
        public string FoundationName;
        public ProtoId BuildLimitId;
        public ProtoId BuildingRewardId;
        public ProtoId SocketedCardId;

        public FixedPointNumber RaidWeightGold = FixedPointNumber.Zero;
        public FixedPointNumber RaidWeightWood = FixedPointNumber.Zero;

        /// <summary>
        /// Set only in Load; callers get the value through PlaceableAreas.
        /// </summary>
        private BitVector32 mPlaceableAreas;
        public BitVector32 PlaceableAreas { get { return mPlaceableAreas; } }
        /// <summary>
        /// Created in the constructor because Load fills it in place with ReadList rather than
        /// assigning a new list.
        /// </summary>
        public List<ProtoId> PlaceableGridApps { get; private set; }

        private BitVector64 mTrainableUnitTags;
        public BitVector64 TrainableUnitTags { get { return mTrainableUnitTags;} }

        public bool DestroyOnDefenderSpawn;
        public FixedPointNumber GoldReward;
        public FixedPointNumber WoodReward;

        /// <summary>
        /// The upgrade resources and costs are private and reachable only through the explicit
        /// IProtoAssociatedWithCard members below.
        /// </summary>
        private ProtoId mUpgradeResource1Id;
        private ProtoId mUpgradeResource2Id;
        private FixedPointNumber mUpgradeCost1;
        private FixedPointNumber mUpgradeCost2;
        /// <summary>
        /// This initial empty dictionary is replaced by Load, whose ReadDictionary(out ...) assigns
        /// a new one.
        /// </summary>
        public Dictionary<ProtoId, int> GodManaCost = new Dictionary<ProtoId, int>();

        /// <summary>
        /// Defaults to 1 but is overwritten by Load.
        /// </summary>
        public int WeightForRewardInbattle = 1;
        public int DefaultManaCost;

        public ProtoBuilding()
        {
            UnitProtoId = ProtoId.Null;
            PlaceableGridApps = new List<ProtoId>();
        }
  
        /// <summary>
        /// Resolved by name on every access, with no caching. It returns null when FoundationName
        /// is null or empty; otherwise the result of the loaded-data lookup is returned as is.
        /// </summary>
        public ProtoBuilding Foundation
        {
            get
            {
                if(string.IsNullOrEmpty(FoundationName))
                {
                    return null;
                }
                ProtoBuilding building = RTSData.LoadedData.GetProtoObject<ProtoBuilding>(FoundationName, false);
                return building;
            }
        }
        
        /// <summary>
        /// Uses a direct cast, so UnitProtoId must resolve to a ProtoUnit or to null. The tag
        /// properties below treat null as "not tagged".
        /// </summary>
        private ProtoUnit BuildingUnit
        {
            get
            {
                return ((ProtoUnit)(UnitProtoId.Proto));
            }
        }

        // Is wall
        public bool IsWall
        {
            get
            {
                ProtoUnit unit = BuildingUnit;

                return (unit!=null) ? unit.Tags[ProtoUnitTag.Wall] : false;
            }
        }

        // Is Interior Corner Wall
        public bool IsInteriorWall
        {
            get
            {
                ProtoUnit pu = BuildingUnit;
                return pu != null ? pu.Tags[ProtoUnitTag.InteriorWall] : false;
            }
        }

        // Is Gatehouse
        public bool IsGatehouse
        {
            get
            {
                ProtoUnit pu = BuildingUnit;
                return pu != null ? pu.Tags[ProtoUnitTag.GateHouse] : false;
            }
        }

        public bool IsDecoration
        {
            get
            {
                ProtoUnit pu = BuildingUnit;
                return pu != null ? pu.Tags[ProtoUnitTag.Decoration] : false;
            }
        }
        // Is Expansion Trigger
        public bool IsExpansionBlocker
        {
            get
            {
                // Family is assigned by Load, so this and the other Family-based checks need Load
                // to have run first. Otherwise Family is null and Contains throws.
                return Family.Contains(cFamilyExpansion);
            }
        }
        // Is Foundation Trigger
        public bool IsFoundation
        {
            get
            {
                return Family.Contains(cFamilyFoundation);
            }
        }

        // Is harvestable
        public bool IsHarvestable
        {
            get
            {
                return Family.Contains(cFamilyHarvest);
            }
        }

        // Whether this type of building can obstruct the map when constructed.
        // This happens with static structures, such as decorations or expansion blockers.
        public bool IsStaticObstruction
        {
            get
            {
                // Combines one Family-based test with one unit-tag test. A building tagged neither
                // as an expansion nor as a decoration is not a static obstruction.
                return IsExpansionBlocker || IsDecoration;
            }
        }

        public Vec2i16 PathingObstructionFootprint
        {
            get
            {
                // The modifier yields a square, whatever the shape of the real footprint; for
                // example, a modifier of 2 gives (2, 2).
                return (PathingWidthModifier == 0) ? this.Footprint : new Vec2i16(PathingWidthModifier, PathingWidthModifier);
            }
        }

        /// <summary>
        /// Returns the corner position as Key and the footprint as Value, shrinking the footprint
        /// inward by the pathing side on each edge. Example: Footprint (6,6), modifier 2, position
        /// (10,10) gives inset (2,2), footprint 6 - 4 = (2,2), position (12,12).
        /// </summary>
        public KeyValuePair<Vec2i16, Vec2i16> GetWorldPositionAdjustedForPathingMod(Vec2i16 position)
        {
            // If we don't need to change footprint, throw back the existing position and footprint
            if (PathingWidthModifier == 0)
            {
                return new KeyValuePair<Vec2i16, Vec2i16>(position, this.Footprint);
            }

            // Create the pathing footprint
            Vec2i16 pathingFootprintSide = this.PathingObstructionFootprint;

            // Create the new world footprint the size of the pathing footprint
            Vec2i16 worldInflictedFootprintDesired = this.Footprint - (pathingFootprintSide * 2);

            // Add the pathing footprint to correctly move the x,z to the smaller pathing footprints.
            Vec2i16 worldInflictedPosition = position + pathingFootprintSide;

            return new KeyValuePair<Vec2i16, Vec2i16>(worldInflictedPosition, worldInflictedFootprintDesired);
        }

        /// <summary>
        /// The opposite of the pathing adjustment: it grows the area outward by GutterSize on every
        /// side. Example: Footprint (4,4), gutter 1, position (10,10) gives position (9,9) and
        /// footprint (6,6).
        /// </summary>
        public KeyValuePair<Vec2i16, Vec2i16> GetWorldPositionAdjustedForGutters(Vec2i16 position)
        {
            if (GutterSize == 0)
            {
                return new KeyValuePair<Vec2i16, Vec2i16>(position, this.Footprint);
            }

            Vec2i16 gutterSide = new Vec2i16(GutterSize, GutterSize);

            Vec2i16 finalFootprint = this.Footprint + (gutterSide * 2);
            Vec2i16 finalPosition = position - gutterSide;

            return new KeyValuePair<Vec2i16, Vec2i16>(finalPosition, finalFootprint);
        }

        /// <summary>
        /// A building with no trainable tags set trains nothing, and CanTrainUnit returns false
        /// early.
        /// </summary>
        public bool CanTrainUnits { get { return this.TrainableUnitTags.IsNotZero; } }
        /// <summary>
        /// The unit must carry every tag in TrainableUnitTags, and it may carry more. Example:
        /// trainable bits 0101 with unit tags 0111 gives an AND of 0101, equal, so true; unit tags
        /// 0100 give 0100, so false.
        /// </summary>
        public bool CanTrainUnit(ProtoUnit unit)
        {
            if (!CanTrainUnits || unit == null)
                return false;
            BitVector64 andBits = unit.Tags.And(this.TrainableUnitTags);
            return andBits == this.TrainableUnitTags;
        }

        /// <summary>
        /// A linear search over CapTags. An unknown or null string falls back to Tiny, which
        /// callers cannot tell apart from a real "foundation_tiny_01" match.
        /// </summary>
        public static ProtoBuilding.CapType GetCapTypeFromString(string _capString)
        {
            for (int i = 0; i < ProtoBuilding.CapTags.Length; ++i)
            {
                if (ProtoBuilding.CapTags[i] == _capString)
                {
                    return (ProtoBuilding.CapType)i;
                }
            }
            return ProtoBuilding.CapType.Tiny;
        }

        /// <summary>
        /// The format is a 7-bit-encoded count followed by that many (resource, value) pairs. C#
        /// evaluates the Add arguments left to right, so the resource is read before its value,
        /// matching the stream. Entries are appended to whatever the dictionary already holds.
        /// </summary>
        private static void ReadDictionary(BinaryReader reader, Dictionary<RTSResource, int> dic)
        {
            var count = reader.Read7BitEncodedInt32();
            for(var ii = 0;ii < count;++ii)
            {
                dic.Add(reader.ReadRTSResource(),reader.Read7BitEncodedInt32());
            }
        }

        /// <summary>
        /// Every field is read in a fixed sequence after the base class's data. The order must
        /// match the writer exactly, because one field moved or skipped shifts every later read.
        /// </summary>
        public override void Load(BinaryReader reader)
        {
            base.Load(reader);
            UnitProtoId = reader.Read<ProtoId>();
            this.mUxId = reader.Read<ProtoId>();
            // Stored unsigned in the stream, then cast to int.
            this.GutterSize = (int)reader.Read7BitEncodedUInt32();
            this.Stars = reader.Read7BitEncodedInt32();
            this.Family = reader.ReadString();
            this.PathingWidthModifier = reader.Read7BitEncodedInt32();
            this.ResourceType = (ProductionType)reader.Read7BitEncodedInt32();
            this.ResourceId = reader.Read<ProtoId>();
            // Appends into the constructor-created dictionary, so loading the same instance twice
            // would hit duplicate keys.
            ReadDictionary(reader,this.ResourceStorage);
            this.UpgradeToId = reader.Read<ProtoId>();
            this.TempleLevelToUpgrade = reader.Read7BitEncodedInt32();
            this.SocketedCardId = reader.Read<ProtoId>();
            // Only the name is stored; the Foundation property resolves it lazily on each access.
            this.FoundationName = reader.ReadId();
            this.BuildLimitId = reader.Read<ProtoId>();
            this.BuildingRewardId = reader.Read<ProtoId>();
            this.mPlaceableAreas = reader.Read<BitVector32>();
            // Fills the list allocated in the constructor.
            reader.ReadList<ProtoId>(PlaceableGridApps);
            this.mTrainableUnitTags = reader.Read<BitVector64>();
            AssociatedProtoCard = reader.ReadProtoRef<ProtoCard>();

            this.ProductionRate = reader.Read<FixedPointNumber>();
            this.ProductionCapacity = reader.Read<FixedPointNumber>();
            this.WeightForRewardInbattle = reader.Read7BitEncodedInt32();
            this.GoldReward = reader.Read<FixedPointNumber>();
            this.WoodReward = reader.Read<FixedPointNumber>();
            this.InteriorWallProto = reader.Read<ProtoId>();
            this.CornerWidth = reader.Read7BitEncodedInt32();
            this.DestroyOnDefenderSpawn = reader.ReadBoolean();
            this.RaidWeightGold = reader.Read<FixedPointNumber>();
            this.RaidWeightWood = reader.Read<FixedPointNumber>();
            this.mUpgradeResource1Id = reader.Read<ProtoId>();
            this.mUpgradeResource2Id = reader.Read<ProtoId>();
            this.mUpgradeCost1 = reader.Read<FixedPointNumber>();
            this.mUpgradeCost2 = reader.Read<FixedPointNumber>();
            this.TokensToUpgrade = reader.Read7BitEncodedInt32();
            this.TokensGranted = reader.Read7BitEncodedInt32();
            // Replaces GodManaCost with a freshly read dictionary.
            reader.ReadDictionary(out GodManaCost);
            this.DefaultManaCost = reader.Read7BitEncodedInt32();
        }

        #region IProtoAssociatedWithCard

        public ProtoCard AssociatedProtoCard { get; set; }
        ProtoId IProtoAssociatedWithCard.UpgradeToId { get { return this.UpgradeToId; } }
        /// <summary>
        /// Uses "as", so an id that is null or points to a non-resource prototype yields null
        /// rather than throwing; UpgradeResource2 works the same way.
        /// </summary>
        ProtoResource IProtoAssociatedWithCard.UpgradeResource1 { get { return mUpgradeResource1Id.Proto as ProtoResource; } }
        FixedPointNumber IProtoAssociatedWithCard.UpgradeResource1Cost { get { return mUpgradeCost1; } }
        ProtoResource IProtoAssociatedWithCard.UpgradeResource2 { get { return mUpgradeResource2Id.Proto as ProtoResource; } }
        FixedPointNumber IProtoAssociatedWithCard.UpgradeResource2Cost { get { return mUpgradeCost2; } }
        int IProtoAssociatedWithCard.TempleLevelToUpgrade { get { return this.TempleLevelToUpgrade; } }
        #endregion

        /// <summary>
        /// Returns NegativeOne if either socket is null. The position is returned unchanged when
        /// the footprints match or when both sockets share the same foundation status. Beyond that
        /// point, exactly one of the two is a foundation.
        /// </summary>
        public static Vec2i16 CalculateSocketPosition(Vec2i16 position, ProtoBuilding oldSocket, ProtoBuilding newSocket)
        {
            if (oldSocket == null || newSocket == null)
                return Vec2i16.NegativeOne;

            if (oldSocket.Footprint == newSocket.Footprint)
                return position;
            
            if (oldSocket.IsFoundation == newSocket.IsFoundation)
                return position;

            bool IsNewSocketASmallerFoundation;

            ProtoBuilding footprintSmaller;
            ProtoBuilding footprintLarger;

            // The foundation side is always labelled "smaller": the old socket when it is the
            // foundation, otherwise the new one.
            if (oldSocket.IsFoundation)
            {
                IsNewSocketASmallerFoundation = true;
                footprintSmaller = oldSocket;
                footprintLarger = newSocket;
            }
            else
            {
                IsNewSocketASmallerFoundation = false;
                footprintSmaller = newSocket;
                footprintLarger = oldSocket;
            }

            //Don't change position if new is bigger than old
            if (footprintSmaller.Footprint < footprintLarger.Footprint && !footprintLarger.IsGatehouse)
                return position;

            Vec2i16 newSocketPosition = Vec2i16.NegativeOne;

            // Taken only when the old socket is the foundation. For example, foundation (3,3) and
            // gatehouse (5,5) give (3-5)/2 = (-1,-1), so position (10,10) becomes (9,9).
            if (IsNewSocketASmallerFoundation)
            {               
                // We are down-sizing from a larger socket to a smaller base, and we need to center it on 
                // the original socket.  Calculate the shift along x and z, and push it back by that amount.
                //
                // If we need to pull the socket forward, reverse the push.

                Vec2i16 distanceToCenter = footprintSmaller.Footprint - footprintLarger.Footprint;

                distanceToCenter /= 2;

                newSocketPosition = IsNewSocketASmallerFoundation ? position + distanceToCenter : position - distanceToCenter;
            }
            else if (newSocket.IsFoundation)
            {
                // If we are changing from a non-foundation socket to a foundation we need to 
                // find the nearest foundation slot and place the socket there (since foundation sockets
                // can only exist that way on the board.)

                newSocketPosition = ProtoMap.HomeworldMap.FindClosestFoundationPosition(position);
            }

            return newSocketPosition;
        }
    };

    /// <summary>
    /// ConditionalAttribute on an attribute class means uses of [ProtoBuildingReference] are kept
    /// in metadata only when UNITY_EDITOR or BF_PROTO_RAWDATA_SERIALIZATION is defined. The three
    /// reference attributes below follow the same pattern.
    /// </summary>
    [AttributeUsage(ReferenceUsage)]
    [Conditional("UNITY_EDITOR")]
    [Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public sealed class ProtoBuildingReferenceAttribute : ProtoDataReferenceAttribute { }

    /// <summary>
    /// Presentation data for a building: effects, prefabs, materials, and range shape. It is loaded
    /// separately from the gameplay data and linked to it by ProtoBuilding.UxId.
    /// </summary>
    [ProtoDataCategoryName("building_ux")]
    public sealed class ProtoBuildingUx : ProtoPlaceableUx {

        public string DestructionFx = string.Empty;
        public string ScaffoldPrefab = string.Empty;
        public string MeleeDamageFx = string.Empty;
        public bool DirtFootprint;
        public bool DirtRoad;
        public bool RotateTurret;
        public int VoidFootprint;

        public string DefenseMaterialDf = string.Empty;
        public string DefenseMaterialSp = string.Empty;
        public string WallPrefab = string.Empty;
        public string WallPostPrefab = string.Empty;
        public string WallCenterPrefab = string.Empty;
        public BitVector64 BuffElementTags;

        public bool WandersCity;

        // Data Table SHAPE for range indications
        public string ShapeRange = string.Empty;

        /// <summary>
        /// Reads the fields in stream order after the base class's data. BuffElementTags comes
        /// last, passing its current value into the read.
        /// </summary>
        public override void Load(BinaryReader reader)
        {
            base.Load(reader);
            this.DestructionFx = reader.ReadStringOrEmpty();
            this.ScaffoldPrefab = reader.ReadStringOrEmpty();
            this.MeleeDamageFx = reader.ReadStringOrEmpty();
            this.DirtFootprint = reader.ReadBoolean();
            this.DirtRoad = reader.ReadBoolean();
            this.RotateTurret = reader.ReadBoolean();
            // Read through ReadPositiveInt32 rather than the signed 7-bit reader used for most
            // integers.
            this.VoidFootprint = reader.ReadPositiveInt32();

            this.DefenseMaterialDf = reader.ReadString();
            this.DefenseMaterialSp = reader.ReadString();
            this.WallPrefab = reader.ReadStringOrEmpty();
            this.WallPostPrefab = reader.ReadStringOrEmpty();
            this.WallCenterPrefab = reader.ReadStringOrEmpty();
            this.WandersCity = reader.ReadBoolean();

            this.ShapeRange = reader.ReadString();

            this.BuffElementTags = reader.Read<BitVector64>(this.BuffElementTags);
        }
    };

    [AttributeUsage(ReferenceUsage)]
    [Conditional("UNITY_EDITOR")]
    [Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public sealed class ProtoBuildingUxReferenceAttribute : ProtoDataReferenceAttribute { }

    /// <summary>
    /// Per-category build limits indexed by player level 1 to 100, together with display data for
    /// the category.
    /// </summary>
    [ProtoDataCategoryName("build_limits")]
    public sealed class ProtoBuildLimits : ProtoBase
    {
        /// <summary>
        /// Load reads exactly this many limits, and the lookups clamp to it.
        /// </summary>
        private const int cNumOfLevels = 100;

        public LocalizedString FriendlyName = LocalizedString.Uninitialized;
        public string CategorySprite = string.Empty;
        private List<int> mBuildingLimitForLevel = new List<int>(cNumOfLevels);
        public bool Hidden;
        public List<int> BuildingLimitForAllLevels { get { return mBuildingLimitForLevel; } }
        /// <summary>
        /// Takes a 1-based level. Levels above 100 clamp to level 100, so 150 reads index 99; level
        /// 1 reads index 0. A level of 0 or below gives a negative index, and List throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public int BuildingLimitForLevel(int i)
        {
            if (i > cNumOfLevels)
                return mBuildingLimitForLevel[cNumOfLevels-1];
            return mBuildingLimitForLevel[i - 1];
        }

        /// <summary>
        /// Finds the first level at or after i whose limit is greater than the limit at i, scanning
        /// up to level 99. Example: limits 2, 2, 3 at levels 1 to 3 give NextLevelLimitIncreases(1)
        /// = 3. It returns -1 for i &lt;= 0 or when no later level raises the limit.
        /// </summary>
        public int NextLevelLimitIncreases(int i)
        {
            if (i > 0)
            {               
                var lim = BuildingLimitForLevel(i);
                for (; i < cNumOfLevels; ++i)
                {
                    if (BuildingLimitForLevel(i) > lim)
                        return i;
                }
            }

            return -1;
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);
            this.FriendlyName.Load(reader);
            this.CategorySprite = reader.ReadString();
            this.Hidden = reader.ReadBoolean();
            // The stream holds exactly 100 limits in level order, with level 1 first.
            for(int i = 0; i < cNumOfLevels; ++i)
            {
                mBuildingLimitForLevel.Add(reader.Read7BitEncodedInt32());
            }
        }
    }

    [AttributeUsage(ReferenceUsage)]
    [Conditional("UNITY_EDITOR")]
    [Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public sealed class ProtoBuildLimitsReferenceAttribute : ProtoDataReferenceAttribute { }

    [ProtoDataCategoryName("campaign")]
    public partial class ProtoCampaign : ProtoBase
    {
        private ProtoId mUxId;
        public ProtoId UxId { get { return mUxId; } }

        private ProtoId mRewardId;
        public ProtoId RewardId { get { return mRewardId; } }

        public string god;
        public bool visible;
        public string campaign_modifiers;
        public string requiredGod = string.Empty;
        public bool HideIfLocked;
                
        /// <summary>
        /// Reads the UX id, reward id, god, visibility, required god and hide flag in that order
        /// after the base data.
        /// </summary>
        public override void Load(BinaryReader reader)
        {
            base.Load(reader);
            this.mUxId = reader.Read<ProtoId>();
            this.mRewardId = reader.Read<ProtoId>();
            this.god = reader.ReadString();
            this.visible = reader.ReadBoolean();
            this.requiredGod = reader.ReadString();
            this.HideIfLocked = reader.ReadBoolean();
        }

        /// <summary>
        /// Each map in the campaign counts for up to 3 points, and negative or missing progress
        /// counts as 0. Example: two maps with progress 3 and 1 give 4 / 6 = 0.667. With no maps
        /// the float division is 0/0, which yields NaN.
        /// </summary>
        public float GetCompletionProgress(RTSBuilderSim sim)
        {
            var maps = GetMaps();
            int totalObjectives = 0;
            int totalProgress = 0;

            for(var i = 0; i < maps.Count; ++i)
            {
                totalObjectives += 1;
                int mapValue;
                if (sim.MapProgress.TryGetValue(maps[i].Id, out mapValue))
                {
                    if (mapValue > 0)
                    {
                        totalProgress += mapValue;
                    }
                }
            }

            return (float)totalProgress / (float)(totalObjectives * 3);
        }

        /// <summary>
        /// Complete only when every map has positive recorded progress. With no maps the comparison
        /// is 0 &gt;= 0, so it returns true.
        /// </summary>
        public bool IsComplete(RTSBuilderSim sim)
        {
            var maps = GetMaps();
            int totalMaps = 0;
            int completedMaps = 0;

            for (var i = 0; i < maps.Count; ++i)
            {
                totalMaps++;
                int objective;
                if (sim.MapProgress.TryGetValue(maps[i].Id, out objective))
                {
                    if (objective > 0)
                    {
                        ++completedMaps;
                    }
                }
            }

            return (completedMaps >= totalMaps);
        }
        /// <summary>
        /// Unlocked as soon as any map has a recorded value of 0 or more; maps absent from
        /// MapProgress do not count. With no maps it returns false.
        /// </summary>
        public bool IsUnlocked(RTSBuilderSim sim)
        {
            var maps = GetMaps();

            for (var i = 0; i < maps.Count; ++i)
            {
                int objective = -1;
                if(sim.MapProgress.TryGetValue(maps[i].Id, out objective))
                {
                    if(objective >= 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Scans every loaded ProtoMap and keeps those whose CampaignId equals this campaign's Id.
        /// Each call allocates a new list, and the progress methods above call it every time they
        /// run.
        /// </summary>
        public List<ProtoMap> GetMaps()
        {
            var ret = new List<ProtoMap>();

            var maps = RTSData.LoadedData.GetProtoInstances<ProtoMap>();

            var enumerator = maps.GetEnumerator();

            while(enumerator.MoveNext())
            {
                ProtoMap map = enumerator.Current as ProtoMap;
                if (map.CampaignId.Equals(this.Id))
                {
                    ret.Add(map);
                }
            }

            return ret;
        }
    }

    [AttributeUsage(ReferenceUsage)]
    [Conditional("UNITY_EDITOR")]
    [Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public sealed class ProtoCampaignReferenceAttribute : ProtoDataReferenceAttribute { }

    
    /// <summary>
    /// Display data for a campaign: colours, images, localized texts and the map-name placement.
    /// </summary>
    [ProtoDataCategoryName("campaign_ux")]
    public sealed class ProtoCampaignUX : ProtoBase
    {      
        public string ScrollColor;
        public string PipColor;
        public string MapImage;
        public string CampaignImage;
        public string IconName;
        public LocalizedString FriendlyName = LocalizedString.Uninitialized;
        public LocalizedString FriendlyDescription = LocalizedString.Uninitialized;
        public LocalizedString UnlockDescription = LocalizedString.Uninitialized;
        public string DifficultyLevel = string.Empty;
        public FVector3 MapNamePosition;
        public bool ftueVisible;

        /// <summary>
        /// The three localized strings are read first, then the difficulty, colours, image ids,
        /// position and FTUE flag. This order must match the stream.
        /// </summary>
        public override void Load(BinaryReader reader)
        {
            base.Load(reader);
            this.FriendlyName.Load(reader);
            this.FriendlyDescription.Load(reader);
            this.UnlockDescription.Load(reader);
            this.DifficultyLevel = reader.ReadString();
            
            this.ScrollColor = reader.ReadString();
            this.PipColor = reader.ReadString();
            this.MapImage = reader.ReadId();
            this.CampaignImage = reader.ReadId();
            this.IconName = reader.ReadId();
            this.MapNamePosition = reader.Read<FVector3>();
            this.ftueVisible = reader.ReadBoolean();
        }
    }

    [AttributeUsage(ReferenceUsage)]
    [Conditional("UNITY_EDITOR")]
    [Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public sealed class ProtoCampaignUXReferenceAttribute : ProtoDataReferenceAttribute { }
#endregion
}
