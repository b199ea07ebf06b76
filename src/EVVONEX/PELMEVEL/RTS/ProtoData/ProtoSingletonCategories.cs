using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Math;
using EVVONEX.Core.Time;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    /// <summary>
    /// Contains all the data which is related to pathfinding sent from the server to the client
    /// Data can also be accessed client side in RTSData.Globals.*
    /// </summary>
    public sealed class ProtoPathFindingGlobals
    {
        /// <summary>
        /// Amount of walls destroyed before units searching for targets reevaluate all possible attackable buildings
        /// </summary>
        public int WallsRemovedBeforePathRefresh = 3;


        /// <summary>
        /// Time difference between the time a path search was issued and the time the search times out when searching for a path
        /// without allowWallsInPath set to true.
        /// </summary>
        public TimeSpan CachedPathsLifeTime = TimeUtils.FromSeconds( 4 );


        /// <summary>
        /// Chache granularity for updating cached paths -- if a path was calcualted when there were 8 wanll remaining destructible walls
        /// and we changed the cache granularity to 1 -- paths that were cached past 7 would never go stale, all other paths would, maximum of 1 path.
        /// </summary>
        public int CachedPathsLifeTimeInBuildingsRemainingDiff = 1;


        /// <summary>
        /// The default number of nodes reserved at the beginning of a search for a path.  Optimizations are based on non-dynamic resizing of arrays.
        /// </summary>
        public int InitialNodeHeapSize = 1024;


        /// <summary>
        /// The number of units/enemies allowed to search for targets per frame
        /// </summary>
        public int MaxUnitsAllowedToSearchForTargetsPerFrame = 3;


        /// <summary>
        /// The number of pathfind operations allowed per frame
        /// </summary>
        public int MaxPathFindOperationsPerFrame = 4;


        /// <summary>
        /// The rate at which the exploration cone grows as a fixed point number.
        /// </summary>
        public FixedPointNumber ExploreConeGrowthRate = FixedPointNumber.OneHalf;


        /// <summary>
        /// The starting size of the exploration cone as a fixed point number.
        /// </summary>
        public FixedPointNumber ExploreConeStartSize = FixedPointNumber.OneHalf;


        /// <summary>
        /// The amount of time that needs to pass between updatings to cache of max number of attack units of our highwater mark on each side.
        /// </summary>
        public TimeSpan MaxNumberOfAttackUnitsHighWaterMarkLastUpdateCooldown = TimeUtils.FromSeconds( 4 );


        public ProtoPathFindingGlobals()
        {
        }


        /// <summary>
        /// Fields are read in stream order, not declaration order: the cooldown is read before the
        /// two cone values. Reordering these reads shifts every following value.
        /// </summary>
        public void Load( BinaryReader reader )
        {
            // Read7BitEncodedInt32 allows zero here, while the heap size and per-frame limits
            // below use ReadPositiveInt32, so only those three are expected to be above zero.
            WallsRemovedBeforePathRefresh = reader.Read7BitEncodedInt32();
            CachedPathsLifeTime = reader.ReadTimeSpan();
            CachedPathsLifeTimeInBuildingsRemainingDiff = reader.Read7BitEncodedInt32();
            InitialNodeHeapSize = reader.ReadPositiveInt32();
            MaxUnitsAllowedToSearchForTargetsPerFrame = reader.ReadPositiveInt32();
            MaxPathFindOperationsPerFrame = reader.ReadPositiveInt32();
            // The high-water-mark cooldown sits between the per-frame limits and the fixed-point
            // cone values in the stream, unlike its position among the fields.
            MaxNumberOfAttackUnitsHighWaterMarkLastUpdateCooldown = reader.ReadTimeSpan();
            ExploreConeGrowthRate = reader.Read< FixedPointNumber >();
            ExploreConeStartSize = reader.Read< FixedPointNumber >();
        }
    }


    /// <summary>
    /// Contains render-relevant singleton data.
    /// </summary>
    public sealed class ProtoRenderGlobals
    {
        public Dictionary< string, ProtoDeviceDisplaySettings > DisplaySettings = new Dictionary< string, ProtoDeviceDisplaySettings >();


        public ProtoRenderGlobals()
        {
        }


        /// <summary>
        /// The stream entries are merged into DisplaySettings, which keeps its existing instance,
        /// so holders of a reference see the loaded entries.
        /// </summary>
        public void Load( BinaryReader reader )
        {
            Load( reader, DisplaySettings );
        }


        void Load( BinaryReader reader, Dictionary< string, ProtoDeviceDisplaySettings > settings )
        {
            // Keys are device identifier strings and each value is read through
            // ProtoDeviceDisplaySettings.Load. A repeated key depends on how ReadDictionary
            // inserts.
            reader.ReadDictionary( r => r.ReadString(), r => r.Read< ProtoDeviceDisplaySettings >(), settings );
        }
    }


    /// <summary>
    /// Contains various device parameters that we use for quality settings, rendering resolutions, etc. 
    /// </summary>
    public sealed class ProtoDeviceDisplaySettings : IStreamSerializable
    {
        /// <summary>
        /// The five integer limits travel as "none or positive" values, so zero is allowed and the
        /// two ratios default to 1 when not loaded.
        /// </summary>
        public int MaxScreenWidth;
        public int MaxScreenHeight;
        public int RefreshRate;
        public int BFCameraMaxRenderTargetWidth;
        public int BFCameraMaxRenderTargetHeight;
        public float BFCameraFrameBufferRenderRatio = 1f;
        public float BFCameraLightBufferRenderRatio = 1f;


        /// <summary>
        /// Save must write the same fields in the same order and encoding as Load reads them, or
        /// the two ratios are read from the wrong bytes.
        /// </summary>
        public void Save( BinaryWriter writer )
        {
            writer.WriteNoneOrPositiveInt32( MaxScreenWidth );
            writer.WriteNoneOrPositiveInt32( MaxScreenHeight );
            writer.WriteNoneOrPositiveInt32( RefreshRate );
            writer.WriteNoneOrPositiveInt32( BFCameraMaxRenderTargetWidth );
            writer.WriteNoneOrPositiveInt32( BFCameraMaxRenderTargetHeight );

            // The ratios are written as raw 4-byte floats, not fixed point, to match ReadSingle in
            // Load.
            writer.Write( BFCameraFrameBufferRenderRatio );
            writer.Write( BFCameraLightBufferRenderRatio );
        }


        public void Load( BinaryReader reader )
        {
            MaxScreenWidth = reader.ReadNoneOrPositiveInt32();
            MaxScreenHeight = reader.ReadNoneOrPositiveInt32();
            RefreshRate = reader.ReadNoneOrPositiveInt32();
            BFCameraMaxRenderTargetWidth = reader.ReadNoneOrPositiveInt32();
            BFCameraMaxRenderTargetHeight = reader.ReadNoneOrPositiveInt32();

            BFCameraFrameBufferRenderRatio = reader.ReadSingle();
            BFCameraLightBufferRenderRatio = reader.ReadSingle();
        }
    }


    /// <summary>
    /// Contains various social system data.
    /// </summary>
    public sealed class ProtoSocialGlobals
    {
        /// <summary>
        /// The default daily cap is 0, while the per-action points default to 1 and gift claims to
        /// 10.
        /// </summary>
        public int PointsDailyCap = 0;
        public int PointsForLike = 1;
        public int PointsForComment = 1;
        public int PointsForView = 1;
        public int PointsForReshare = 1;
        public int PointsForGiftClaim = 10;
        public int PointsForThank = 1;


        public ProtoSocialGlobals()
        {
        }


        /// <summary>
        /// The daily cap is fifth in the stream, after reshare, not first as in the field list.
        /// </summary>
        public void Load( BinaryReader reader )
        {
            PointsForLike = reader.Read7BitEncodedInt32();
            PointsForComment = reader.Read7BitEncodedInt32();
            PointsForView = reader.Read7BitEncodedInt32();
            PointsForReshare = reader.Read7BitEncodedInt32();
            PointsDailyCap = reader.Read7BitEncodedInt32();
            PointsForGiftClaim = reader.Read7BitEncodedInt32();
            PointsForThank = reader.Read7BitEncodedInt32();
        }
    }


    /// <summary>
    /// Contains mapping from proto IDs to numeric IDs.
    /// </summary>
    public sealed class ProtoStatObjectMap
    {
        /// <summary>
        /// Private and replaced as a whole on each Load, so earlier lookups are discarded.
        /// </summary>
        Dictionary< ProtoId, string > Map = new Dictionary< ProtoId, string >();


        public ProtoStatObjectMap()
        {
        }


        public void Load( BinaryReader reader )
        {
            reader.ReadDictionary( out Map );
        }


        /// <summary>
        /// Returns the mapped string for the proto when there is an entry. Otherwise it falls back
        /// to the first four characters of the proto's name.
        /// </summary>
        public string GetIdForProto( ProtoId id )
        {
            string numericId;

            if ( Map.TryGetValue( id, out numericId ) )
            {
                return numericId;
            }

            // Substring throws if the name is shorter than four characters.
            return id.Proto.Name.Substring( 0, 4 );
        }
    }


    /// <summary>
    /// Contains all format/UI data related to units.
    /// </summary>
    public sealed class ProtoUnitGlobals
    {
        public ProtoUnitGlobals()
        {
        }


        /// <summary>
        /// Reads nothing, so this category takes up no bytes in the stream.
        /// </summary>
        public void Load( BinaryReader reader )
        {
        }
    }


    /// <summary>
    /// Contains all world manager-related data.
    /// </summary>
    public sealed class ProtoWorldManagerGlobals
    {
        /// <summary>
        /// The amount of time there has to pass before a player can start another PvE scenario against a different enemy.
        /// </summary>
        public int ScenarioCooldownTimeInSeconds = 24 * 3600;


        /// <summary>
        /// Base amount of gold that an attacker receives from the defender
        /// </summary>
        public FixedPointNumber TributeRatePerNode;


        /// <summary>
        /// Ratio of at risk base storage gold.
        /// </summary>
        public FixedPointNumber PvpStorageGoldAtRisk = FixedPointNumber.Create( 0.25f );


        /// <summary>
        /// Ratio of at risk base collector gold.
        /// </summary>
        public FixedPointNumber PvpCollectorGoldAtRisk = FixedPointNumber.Create( 0.75f );


        /// <summary>
        /// Ratio of at risk base storage Wood.
        /// </summary>
        public FixedPointNumber PvpStorageWoodAtRisk = FixedPointNumber.Create( 0.25f );


        /// <summary>
        /// Ratio of at risk base collector Wood.
        /// </summary>
        public FixedPointNumber PvpCollectorWoodAtRisk = FixedPointNumber.Create( 0.75f );


        /// <summary>
        /// Time before an enemy repopulation attempt is made.
        /// </summary>
        public int RepopulationPeriod = 900; // 15 minutes.


        /// <summary>
        /// Maximum possible chance of an enemy repopulation attempt succeeding.
        /// </summary>
        public int RepopulationMaxChance = 500;


        /// <summary>
        /// Minimum possible chance of an enemy repopulation attempt succeeding.
        /// </summary>
        public int RepopulationMinChance = 50;


        /// <summary>
        /// The default rate in seconds to collect enemy tribute
        /// </summary>
        public int TributePeriod = 300; // 5 minutes.


        /// <summary>
        /// Flag to show if the player has seen all the fog of war effect (i.e., we took down all the clouds)
        /// </summary>
        public bool AllFogCleared;


        /// <summary>
        /// Limit for node raid tribute
        /// </summary>
        public int TributeCapPerNode = 1;


        /// <summary>
        /// Max PvE losses before node will be refreshed for the enemy
        /// </summary>
        public int PveLossesToRefreshNode = 2;


        public ProtoWorldManagerGlobals()
        {
        }


        /// <summary>
        /// TributeRatePerNode is read after TributePeriod even though it is declared near the top.
        /// AllFogCleared is a single boolean byte between two 7-bit integers.
        /// </summary>
        public void Load( BinaryReader reader )
        {
            ScenarioCooldownTimeInSeconds = reader.Read7BitEncodedInt32();
            PvpStorageGoldAtRisk = reader.Read< FixedPointNumber >();
            PvpCollectorGoldAtRisk = reader.Read< FixedPointNumber >();
            PvpStorageWoodAtRisk = reader.Read< FixedPointNumber >();
            PvpCollectorWoodAtRisk = reader.Read< FixedPointNumber >();
            RepopulationPeriod = reader.Read7BitEncodedInt32();
            RepopulationMaxChance = reader.Read7BitEncodedInt32();
            RepopulationMinChance = reader.Read7BitEncodedInt32();
            TributePeriod = reader.Read7BitEncodedInt32();
            TributeRatePerNode = reader.Read< FixedPointNumber >();
            TributeCapPerNode = reader.Read7BitEncodedInt32();
            AllFogCleared = reader.ReadBoolean();
            PveLossesToRefreshNode = reader.Read7BitEncodedInt32();
        }
    }
}
