/*
 * Holds one price tier for map expansions: gold and wood costs, the temple level that unlocks it,
 * how many expansions it grants, and a replacement building id. Static helpers convert between
 * grid coordinates and cell indexes through a MapGrid. Other helpers query every loaded tier from
 * RTSData.LoadedData to list tier names or count unlocked expansions.
 */
using EVVONEX.Core;
using EVVONEX.Core.Math;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [ProtoDataCategoryName("expansion")]
    public sealed class ProtoExpansionPriceTier : ProtoBase
    {
        public int GoldCost;
        public int WoodCost;
        public int TempleLevelUnlocked;
        public int CountInTier;
        public ProtoId ReplacementBuildingId;

        /// <summary>
        /// Maps a coordinate to its cell index via GetCell; IdToCoordinate reverses this by
        /// indexing grid.Cells directly.
        /// </summary>
        public static int CoordinateToId(Vec2i16 Coordinates, MapGrid grid)
        {
            return grid.GetCell(Coordinates).CellIndex;
        }

        public static int CoordinateToId(FVector2 Coordinates, MapGrid grid)
        {
            return grid.GetCell(Coordinates).CellIndex;
        }

        public static Vec2i16 IdToCoordinate(int cellIndex, MapGrid grid)
        {
            return grid.Cells[cellIndex].GridPosition;
        }

        /// <summary>
        /// Returns the names in the order GetProtoInstances yields the tiers.
        /// </summary>
        public static List<string> GetTierListNames()
        {
            var list = RTSData.LoadedData.GetProtoInstances<ProtoExpansionPriceTier>();
            List<string> current = new List<string>();
            for (int i = 0; i < list.Count; i++)
            {
                current.Add(list[i].Name);
            }
            return current;
        }

        /// <summary>
        /// Adds CountInTier from every tier whose TempleLevelUnlocked is at or below level.
        /// Example: tiers unlocking at 1, 3 and 5 with counts 4, 2 and 6 give 6 for level 3 and 0
        /// for level 0.
        /// </summary>
        public static int ExpansionsAvailableAtPlayerLevel(int level)
        {
            int unlocked = 0;
            var temp = RTSData.LoadedData.GetProtoInstances<ProtoExpansionPriceTier>();
            for (int i = 0; i < temp.Count; i++)
            {
                ProtoExpansionPriceTier tier = temp[i] as ProtoExpansionPriceTier;
                if (tier.TempleLevelUnlocked <= level)
                {
                    unlocked += tier.CountInTier;
                }
            }
            return unlocked;
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);

            // After the base record, the fields are read in this fixed order: gold, wood, temple
            // level, then the building id.
            GoldCost = reader.Read7BitEncodedInt32();
            WoodCost = reader.Read7BitEncodedInt32();
            TempleLevelUnlocked = reader.Read7BitEncodedInt32();
            ReplacementBuildingId = reader.Read<ProtoId>(default(ProtoId));
        }
    }

    [Conditional("UNITY_EDITOR"), Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class ProtoExpansionReference : ProtoDataReferenceAttribute
    {
    }
}
