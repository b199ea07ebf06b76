using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [ProtoDataCategoryName( "auto_town" )]
    public sealed class ProtoAutoTown : ProtoBase
    {
        public int AutotownOpponentLevel;
        /// <summary>
        /// Percentages are whole numbers, so 100 means the full amount and 50 means half.
        /// </summary>
        public int MinAutotownResourcePercent; // 100 == 100%
        public int MaxAutotownResourcePercent; // 100 == 100%

        public int AutotownFortificationLimit; // How many bases can we move to max
        public int AutotownMinFortifications; // At least this many bases
        public int AutotownDuplicatePlacementLimit; // How many of the given base TYPE (i.e. 5 turrets) can we place max
        public int AutotownTotalPlacementLimit; // How many bases can we fit into an ArmyGrid. Include EXITS!!!!
        public int AutotownMaxBuildingLevel; // What is the maximum level of any building placed

        public int AutotownMaxExpansionsCleared; // Max number of expansion the enemy can start with cleared.
        public int AutotownMinTempleLevel;
        public int AutotownMaxTempleLevel; //"Min" and "max" values are shown while the static town parameters are shown.

        public int AutotownMaxTrophyDelta; // MAX AmorTrophies - opponentsAutotownBaseTrophies. AFTER the halved temple level is taken out
        public int AutotownMinTrophyDelta; // MIN AmorTrophies - opponentsAutotownBaseTrophies. AFTER the halved temple level is taken out

        public int AutotownMinExpansionsCleared; // Minimum number of starting enemy expansions cleared
        public int AutotownMinCommonLevel;
        public int AutotownMinUncommonLevel;
        public int AutotownMinRareLevel;
        public int AutotownMinHeroicLevel;
        public int AutotownMaxCommonLevel;
        public int AutotownMaxUncommonLevel;
        public int AutotownMaxRareLevel;
        public int AutotownMaxHeroicLevel;



        public int AutotownMinBuildings; // --         Not implemented as minimums aren't placeable.
        public int AutotownMaxBuildings; //      Maximum number of "units" to place.

        public int AutotownCustomChance; // Chance out of 100 that we will use a custom army (Autotown.OpponentsArmyGridOverride)
        public List< ProtoId > AutotownCustomMaps = new List< ProtoId >(); // List of custom maps to place. Please note, more than one of the map could be placed.
        public int PointsToIncreaseDifficulty;


        public ProtoAutoTown()
        {
        }


        /// <summary>
        /// Picks the town level whose temple range holds templeLevel (both ends inclusive). When
        /// several match, it takes the one with the lowest opponent level. Returns null when none
        /// match.
        /// </summary>
        public static ProtoAutoTown GetStartingLevel( int templeLevel )
        {
            ProtoAutoTown result = null;
            foreach ( ProtoAutoTown level in RTSData.LoadedData.GetProtoInstances< ProtoAutoTown >() )
            {
                // The strict "<" keeps the first one enumerated when two matching levels share the
                // same opponent level.
                if ( level.AutotownMaxTempleLevel >= templeLevel && level.AutotownMinTempleLevel <= templeLevel && ( result == null || level.AutotownOpponentLevel < result.AutotownOpponentLevel ) )
                {
                    result = level;
                }
            }
            return result;
        }


        /// <summary>
        /// Returns the exact opponent level when one exists. Otherwise it clamps: below the lowest
        /// it gives the lowest, and above it or in a gap between levels it gives the highest.
        /// Example: with levels 3, 5 and 9, asking for 1 gives 3, asking for 7 gives 9, and asking
        /// for 20 gives 9.
        /// </summary>
        public static ProtoAutoTown GetLevel( int opponentLevel )
        {
            ProtoAutoTown lowestLevel = null;
            ProtoAutoTown highestLevel = null;
            foreach ( ProtoAutoTown level in RTSData.LoadedData.GetProtoInstances< ProtoAutoTown >() )
            {
                if ( level.AutotownOpponentLevel == opponentLevel )
                {
                    return level;
                }
                if ( lowestLevel == null || lowestLevel.AutotownOpponentLevel > level.AutotownOpponentLevel )
                {
                    lowestLevel = level;
                }
                if ( highestLevel == null || highestLevel.AutotownOpponentLevel < level.AutotownOpponentLevel )
                {
                    highestLevel = level;
                }
            }
            // lowestLevel is null when no ProtoAutoTown instances are loaded, so this line throws
            // in that case.
            if ( opponentLevel < lowestLevel.AutotownOpponentLevel )
            {
                return lowestLevel;
            }
            return highestLevel;
        }


        /// <summary>
        /// The stream order differs from the field order: the opponent level comes eighth, the
        /// trophy delta minimum comes before the maximum, and the minimum fortification count is
        /// last. Any new field must be added where the server writes it.
        /// </summary>
        public override void Load( BinaryReader reader )
        {
            base.Load( reader );

            AutotownFortificationLimit = reader.Read7BitEncodedInt32();
            AutotownDuplicatePlacementLimit = reader.Read7BitEncodedInt32();
            AutotownTotalPlacementLimit = reader.Read7BitEncodedInt32();
            AutotownMaxBuildingLevel = reader.Read7BitEncodedInt32();
            AutotownMaxExpansionsCleared = reader.Read7BitEncodedInt32();
            MinAutotownResourcePercent = reader.Read7BitEncodedInt32();
            MaxAutotownResourcePercent = reader.Read7BitEncodedInt32();
            AutotownOpponentLevel = reader.Read7BitEncodedInt32();
            AutotownMinTempleLevel = reader.Read7BitEncodedInt32();
            AutotownMaxTempleLevel = reader.Read7BitEncodedInt32();
            AutotownMinTrophyDelta = reader.Read7BitEncodedInt32();
            AutotownMaxTrophyDelta = reader.Read7BitEncodedInt32();
            AutotownMinExpansionsCleared = reader.Read7BitEncodedInt32();
            AutotownMinCommonLevel = reader.Read7BitEncodedInt32();
            AutotownMaxCommonLevel = reader.Read7BitEncodedInt32();
            AutotownMinUncommonLevel = reader.Read7BitEncodedInt32();
            AutotownMaxUncommonLevel = reader.Read7BitEncodedInt32();
            AutotownMinRareLevel = reader.Read7BitEncodedInt32();
            AutotownMaxRareLevel = reader.Read7BitEncodedInt32();
            AutotownMinHeroicLevel = reader.Read7BitEncodedInt32();
            AutotownMaxHeroicLevel = reader.Read7BitEncodedInt32();
            AutotownMinBuildings = reader.Read7BitEncodedInt32();
            AutotownMaxBuildings = reader.Read7BitEncodedInt32();
            AutotownCustomChance = reader.Read7BitEncodedInt32();
            AutotownCustomMaps = reader.ReadList< ProtoId >();
            PointsToIncreaseDifficulty = reader.Read7BitEncodedInt32();
            AutotownMinFortifications = reader.Read7BitEncodedInt32();
        }
    }


    /// <summary>
    /// Contains an ID of a ProtoAutoTown object.
    /// </summary>
    [AttributeUsage( AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false )]
    [Conditional( "UNITY_EDITOR" )]
    [Conditional( "BF_PROTO_RAWDATA_SERIALIZATION" )]
    public sealed class ProtoAutoTownReferenceAttribute : ProtoDataReferenceAttribute
    {
    }
}
