/*
 * Turns unit tag names into the index of the matching loaded tag proto, and caches the index for
 * each well-known tag in a static field. Each property resolves its name through FromString on
 * first use and keeps the result. InitializeForNewProtoData resets every cache to -1 so the next
 * access re-resolves against newly loaded data. It must be called whenever the proto data is
 * replaced, or stale indices from the old data would be returned.
 */
namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    using EVVONEX.Core;
    using System;
    using System.Runtime.CompilerServices;

    [ProtoDataCategoryName("unit_tags")]
    public sealed class ProtoUnitTag : ProtoBase
    {
        /// <summary>
        /// -1 marks a tag not yet resolved; any other value is the tag proto's Id.Index.
        /// </summary>
        private static int cAbilityBufferIndex = -1;
        private static int cBarracksIndex = -1;
        private static int cBuildingIndex = -1;
        private static int cCatapultIndex = -1;
        private static int cDecorationIndex = -1;
        private static int cDefenseIndex = -1;
        private static int cFireIndex = -1;
        private static int cFlyingIndex = -1;
        private static int cFreezeIndex = -1;
        private static int cGateHouseIndex = -1;
        private static int cHeadquartersIndex = -1;
        private static int cHeroIndex = -1;
        private static int cHiddenInBattleIndex = -1;
        private static int cInteriorWallIndex = -1;
        private static int cInternalIndex = -1;
        private static int cLightningIndex = -1;
        private static int cMortalIndex = -1;
        private static int cMythIndex = -1;
        private static int cNotBuildingIndex = -1;
        /// <summary>
        /// Limit on the number of unit tags, 64.
        /// </summary>
        public const int cMaxTags = 0x40;
        private static int cResourceIndex = -1;
        private static int cSandboxSpawnerIndex = -1;
        private static int cSiegeIndex = -1;
        private static int cTempleIndex = -1;
        private static int cUnselectableIndex = -1;
        private static int cWallIndex = -1;

        public ProtoUnitTag()
        {
        }

        /// <summary>
        /// Returns the tag proto's Id.Index, or -1 when the name is null, empty or not found in
        /// RTSData.LoadedData.
        /// </summary>
        public static int FromString(string tagName, bool assertOnFailure = false)
        {
            if (string.IsNullOrEmpty(tagName))
            {
                // Callers can choose whether a bad name should raise a debug assertion or just
                // return -1.
                if (assertOnFailure)
                {
                    BFDebug.Assert("!string.IsNullOrEmpty(tagName)");
                }
                return -1;
            }
            ProtoUnitTag protoObject = RTSData.LoadedData.GetProtoObject<ProtoUnitTag>(tagName, true);
            // A name with no loaded proto yields -1.
            return ((protoObject != null) ? protoObject.Id.Index : -1);
        }

        /// <summary>
        /// Resets every one of the 25 cached indices, so none keeps an index from earlier data.
        /// </summary>
        internal static void InitializeForNewProtoData()
        {
            int num = -1;
            cDecorationIndex = num;
            cGateHouseIndex = num;
            cHeadquartersIndex = num;
            cHeroIndex = num;
            cMythIndex = num;
            cFlyingIndex = num;
            cTempleIndex = num;
            cBarracksIndex = num;
            cSiegeIndex = num;
            cSandboxSpawnerIndex = num;
            cMortalIndex = num;
            cResourceIndex = num;
            cAbilityBufferIndex = num;
            cDefenseIndex = num;
            cWallIndex = num;
            cNotBuildingIndex = num;
            cCatapultIndex = num;
            cUnselectableIndex = num;
            cBuildingIndex = num;
            cHiddenInBattleIndex = num;
            cInternalIndex = num;
            cInteriorWallIndex = num;
            cFireIndex = num;
            cFreezeIndex = num;
            cLightningIndex = num;
        }

        /// <summary>
        /// All the tag properties below follow the same lazy pattern: check the cache, resolve the
        /// fixed tag name with assertions on, store and return.
        /// </summary>
        public static int AbilityBuffer
        {
            get
            {
                // If resolution failed earlier, -1 is still stored, so each access retries the
                // lookup and asserts again.
                if (cAbilityBufferIndex == -1)
                {
                    cAbilityBufferIndex = FromString("AbilityBuffer", true);
                }
                return cAbilityBufferIndex;
            }
        }

        public static int Barracks
        {
            get
            {
                if (cBarracksIndex == -1)
                {
                    cBarracksIndex = FromString("Barracks", true);
                }
                return cBarracksIndex;
            }
        }

        public static int Building
        {
            get
            {
                if (cBuildingIndex == -1)
                {
                    cBuildingIndex = FromString("Building", true);
                }
                return cBuildingIndex;
            }
        }

        public static int Catapult
        {
            get
            {
                if (cCatapultIndex == -1)
                {
                    cCatapultIndex = FromString("Catapult", true);
                }
                return cCatapultIndex;
            }
        }

        public static int Decoration
        {
            get
            {
                if (cDecorationIndex == -1)
                {
                    cDecorationIndex = FromString("Decoration", true);
                }
                return cDecorationIndex;
            }
        }

        public static int Defense
        {
            get
            {
                if (cDefenseIndex == -1)
                {
                    cDefenseIndex = FromString("Defense", true);
                }
                return cDefenseIndex;
            }
        }

        public static int Fire
        {
            get
            {
                if (cFireIndex == -1)
                {
                    cFireIndex = FromString("Fire", true);
                }
                return cFireIndex;
            }
        }

        public static int Flying
        {
            get
            {
                if (cFlyingIndex == -1)
                {
                    cFlyingIndex = FromString("Flying", true);
                }
                return cFlyingIndex;
            }
        }

        public static int Freeze
        {
            get
            {
                if (cFreezeIndex == -1)
                {
                    cFreezeIndex = FromString("Freeze", true);
                }
                return cFreezeIndex;
            }
        }

        public static int GateHouse
        {
            get
            {
                if (cGateHouseIndex == -1)
                {
                    cGateHouseIndex = FromString("GateHouse", true);
                }
                return cGateHouseIndex;
            }
        }

        public static int Headquarters
        {
            get
            {
                if (cHeadquartersIndex == -1)
                {
                    cHeadquartersIndex = FromString("Headquarters", true);
                }
                return cHeadquartersIndex;
            }
        }

        public static int Hero
        {
            get
            {
                if (cHeroIndex == -1)
                {
                    cHeroIndex = FromString("Hero", true);
                }
                return cHeroIndex;
            }
        }

        public static int HiddenInBattle
        {
            get
            {
                if (cHiddenInBattleIndex == -1)
                {
                    cHiddenInBattleIndex = FromString("HiddenInBattle", true);
                }
                return cHiddenInBattleIndex;
            }
        }

        public static int InteriorWall
        {
            get
            {
                if (cInteriorWallIndex == -1)
                {
                    cInteriorWallIndex = FromString("InteriorWall", true);
                }
                return cInteriorWallIndex;
            }
        }

        public static int Internal
        {
            get
            {
                if (cInternalIndex == -1)
                {
                    cInternalIndex = FromString("Internal", true);
                }
                return cInternalIndex;
            }
        }

        public static int Lightning
        {
            get
            {
                if (cLightningIndex == -1)
                {
                    cLightningIndex = FromString("Lightning", true);
                }
                return cLightningIndex;
            }
        }

        public static int Mortal
        {
            get
            {
                if (cMortalIndex == -1)
                {
                    cMortalIndex = FromString("Mortal", true);
                }
                return cMortalIndex;
            }
        }

        public static int Myth
        {
            get
            {
                if (cMythIndex == -1)
                {
                    cMythIndex = FromString("Myth", true);
                }
                return cMythIndex;
            }
        }

        public static int NotBuilding
        {
            get
            {
                if (cNotBuildingIndex == -1)
                {
                    cNotBuildingIndex = FromString("NotBuilding", true);
                }
                return cNotBuildingIndex;
            }
        }

        public static int Resource
        {
            get
            {
                if (cResourceIndex == -1)
                {
                    cResourceIndex = FromString("Resource", true);
                }
                return cResourceIndex;
            }
        }

        public static int SandboxSpawner
        {
            get
            {
                if (cSandboxSpawnerIndex == -1)
                {
                    cSandboxSpawnerIndex = FromString("SandboxSpawner", true);
                }
                return cSandboxSpawnerIndex;
            }
        }

        public static int Siege
        {
            get
            {
                if (cSiegeIndex == -1)
                {
                    cSiegeIndex = FromString("Siege", true);
                }
                return cSiegeIndex;
            }
        }

        public static int Temple
        {
            get
            {
                if (cTempleIndex == -1)
                {
                    cTempleIndex = FromString("Temple", true);
                }
                return cTempleIndex;
            }
        }

        public static int Unselectable
        {
            get
            {
                if (cUnselectableIndex == -1)
                {
                    cUnselectableIndex = FromString("Unselectable", true);
                }
                return cUnselectableIndex;
            }
        }

        /// <summary>
        /// Returns -1 when no "Wall" tag proto is loaded.
        /// </summary>
        public static int Wall
        {
            get
            {
                if (cWallIndex == -1)
                {
                    cWallIndex = FromString("Wall", true);
                }
                return cWallIndex;
            }
        }
    }
}

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Because of the Conditional attributes, uses of this attribute are kept in metadata only in
    /// builds that define UNITY_EDITOR or BF_PROTO_RAWDATA_SERIALIZATION. It marks one field or
    /// property as a reference to a unit tag.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple=false), Conditional("UNITY_EDITOR"), Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public sealed class ProtoUnitTagReferenceAttribute : ProtoDataReferenceAttribute
    {
        public ProtoUnitTagReferenceAttribute()
        {
        }
    }
}
