/*
 * Holds behavior data shared by units: a packed set of flags, an AI type, pathable-area bits, and
 * movement and perception tuning, all filled by Load from a binary stream. Flag properties read
 * bits of mFlags by BehaviorFlags ordinal. Load replaces the whole vector at once, so the enum
 * order must match the bit layout stored in the data. IsWallAttacker, IsHealer and
 * GetPerceptionRadius answer from these loaded values. PopulatePathableCells uses the behavior to
 * choose which grid zones of a simulation's map are written into a cell set, and the extension
 * class classifies ProtoAIType values as mobile, static or aggressive.
 */
using System;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{

    [ProtoDataCategoryName("unit_behaviors")]
    public sealed class ProtoUnitBehavior : ProtoBase 
    {
        #region Enums

        /// <summary>
        /// Each member's ordinal is the bit index read from the loaded mFlags vector. Inserting or
        /// reordering members shifts the meaning of every later flag in existing data.
        /// </summary>
        private enum BehaviorFlags
        {
            IgnoresFlares,
            NumbToAttacks,
            SpawnedUnitsReturnToDefenderPosition,
            IgnoresObstructions,
            JumpsOverWalls,
            SpawnsInsideDefenseBuilding,
            IsRangedAttacker,
            ImmuneToKnockback,
            IgnoresAttacks,
            RetargetsWhileMoving,
            AttackTargetUntilDead,
            CanAttackWalls,
        }
        #endregion

        public static FixedPointNumber cInitialTargetPriority { get { return FixedPointNumber.MinValue; } }    // Initialize to so that Prios dont have to be positive

        // Perception is the radius of the circle attackers use to scan for targets.
        // If no specific radius is set, the sim will use
        // twice the ability's max range.
        public static FixedPointNumber cPerceptionRadiusIgnoredSentinel { get { return FixedPointNumber.NegativeOne; } }

        #region Parameter


        public bool IgnoresFlares
        {
            get { return mFlags[(int)BehaviorFlags.IgnoresFlares]; }
            private set { mFlags[(int)BehaviorFlags.IgnoresFlares] = value; }
        }

        public bool AttackTargetUntilDead
        {
            get { return mFlags[(int)BehaviorFlags.AttackTargetUntilDead]; }
            private set { mFlags[(int)BehaviorFlags.AttackTargetUntilDead] = value; }
        }

        public bool RetargetsWhileMoving
        {
            get { return mFlags[(int)BehaviorFlags.RetargetsWhileMoving]; }
            private set { mFlags[(int)BehaviorFlags.RetargetsWhileMoving] = value; }
        }

        public bool IgnoresAttacks
        {
            get { return mFlags[(int)BehaviorFlags.IgnoresAttacks]; }
            private set { mFlags[(int)BehaviorFlags.IgnoresAttacks] = value; }
        }

        public bool NumbToAttacks
        {
            get { return mFlags[(int)BehaviorFlags.NumbToAttacks]; }
            private set { mFlags[(int)BehaviorFlags.NumbToAttacks] = value; }
        }

        public bool SpawnedUnitsReturnToDefenderPosition
        {
            get { return mFlags[(int)BehaviorFlags.SpawnedUnitsReturnToDefenderPosition]; }
            private set { mFlags[(int)BehaviorFlags.SpawnedUnitsReturnToDefenderPosition] = value; }
        }

        public bool IgnoresObstructions
        {
            get { return mFlags[(int)BehaviorFlags.IgnoresObstructions]; }
            private set { mFlags[(int)BehaviorFlags.IgnoresObstructions] = value; }
        }

        public bool JumpsOverWalls
        {
            get { return mFlags[(int)BehaviorFlags.JumpsOverWalls]; }
            private set { mFlags[(int)BehaviorFlags.JumpsOverWalls] = value; }
        }

        public bool SpawnsInsideDefenseBuilding
        {
            get { return mFlags[(int)BehaviorFlags.SpawnsInsideDefenseBuilding]; }
            private set { mFlags[(int)BehaviorFlags.SpawnsInsideDefenseBuilding] = value; }
        }

        public bool IsRangedAttacker
        {
            get { return mFlags[(int)BehaviorFlags.IsRangedAttacker]; }
            private set { mFlags[(int)BehaviorFlags.IsRangedAttacker] = value; }
        }

        public bool ImmuneToKnockback
        {
            get { return mFlags[(int)BehaviorFlags.ImmuneToKnockback]; }
            private set { mFlags[(int)BehaviorFlags.ImmuneToKnockback] = value; }
        }

        /// <summary>
        /// True for Sapper, WallBreaker and WallBreaker2 only; it depends on AIType, not on any bit
        /// in mFlags.
        /// </summary>
        public bool IsWallAttacker
        {
            get 
            { 
                return AIType == ProtoAIType.Sapper 
                    || AIType == ProtoAIType.WallBreaker 
                    || AIType == ProtoAIType.WallBreaker2; 
            }
        }

        public bool IsHealer
        {
            get { return AIType == ProtoAIType.Healer; }
        }

        /// <summary>
        /// The stream order after the base fields is flags, AI type (read unsigned and cast),
        /// pathable areas, the two wall values, perception radius, adjacent range and knockback
        /// stun. It must match the writer exactly.
        /// </summary>
        public override void Load(BinaryReader reader)
        {
            base.Load(reader);
            mFlags = reader.Read<BitVector32>();
            AIType = ((ProtoAIType)reader.Read7BitEncodedUInt32());
            mPathableAreas = reader.Read<BitVector32>();
            WallBattleCostMovementMultiplier = reader.Read<FixedPointNumber>();
            WallTimeCostModifier = reader.Read<FixedPointNumber>();
            mPerceptionRadius = reader.Read<FixedPointNumber>();
            AdjacentPerceptionRange = reader.Read<FixedPointNumber>();
            KnockbackStunOverride = reader.Read<FixedPointNumber>();
        }

        public BitVector32 PathableAreas
        {
            get 
            {
                return mPathableAreas; 
            }
        }

        /// <summary>
        /// Only a strictly positive multiplier counts, so the zero default and any negative value
        /// both read as absent.
        /// </summary>
        public bool HasWallBattleCostMovementMultiplier
        {
            get
            {
                return WallBattleCostMovementMultiplier > FixedPointNumber.Zero;
            }
        }

        /// <summary>
        /// A loaded value other than the sentinel is used as-is. The sentinel falls back to twice
        /// abilityMaxRange, so a range of 3 gives 6. Negative values other than -1 are returned
        /// unchanged.
        /// </summary>
        public FixedPointNumber GetPerceptionRadius(FixedPointNumber abilityMaxRange)
        {
            return mPerceptionRadius != cPerceptionRadiusIgnoredSentinel ? mPerceptionRadius : abilityMaxRange * 2;
        }

        #endregion

        /// <summary>
        /// Asserts and returns false on a null bitset or simulation. Otherwise it visits every grid
        /// zone id of sim.Map and returns true, even when no zone qualifies.
        /// </summary>
        public bool PopulatePathableCells(BitSet pathableCells, RTSSimulation sim)
        {
            if (pathableCells == null || sim == null)
            {
                BFDebug.Assert("null param");
                return false;
            }

            ProtoMap proto = sim.Map;
            
            // Go through the GridZones to make a "base map" to copy from, based on who (flyers/walkers)
            // can pathfind there
            foreach (ProtoId v in proto.GridZoneIds) 
            {
                // Each id is cast to ProtoGridZone, and the zone's own UnitCanPathHere rule
                // decides whether this behavior is included.
                ProtoGridZone gridZone = (ProtoGridZone)v.Proto;

                // Filter the terrain out based on who can path there
                if (!gridZone.UnitCanPathHere(this))
                    continue;

                ProtoGridZoneArea gridZoneArea = (ProtoGridZoneArea)gridZone.AreaId.Proto;
                // Every qualifying zone writes into the same caller-owned pathableCells, and this
                // method never clears it first.
                gridZoneArea.PopulateCellStates(proto, pathableCells, true);
            }

            return true;
        }

        private BitVector32 mFlags;
        public FixedPointNumber KnockbackStunOverride = FixedPointNumber.Zero;
        public ProtoAIType AIType = ProtoAIType.Fighter;

        private BitVector32 mPathableAreas;

        public FixedPointNumber WallBattleCostMovementMultiplier = FixedPointNumber.Zero;

        /// <summary>
        /// One quarter until Load overwrites it from the stream.
        /// </summary>
        public FixedPointNumber WallTimeCostModifier = FixedPointNumber.OneQuarter;

        /// <summary>
        /// Starts as the sentinel, but Load always overwrites it, so the fallback in
        /// GetPerceptionRadius applies only when the data itself stores -1.
        /// </summary>
        private FixedPointNumber mPerceptionRadius = cPerceptionRadiusIgnoredSentinel;    // cell units in/out
        public FixedPointNumber AdjacentPerceptionRange = FixedPointNumber.Zero;
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    [System.Diagnostics.Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public sealed class ProtoUnitBehaviorReferenceAttribute : ProtoDataReferenceAttribute {}

    public static class ProtoAITypeExtensions
    {
        /// <summary>
        /// Lists six mobile types; any other value, including None, Tower and Spawner, returns
        /// false.
        /// </summary>
        public static bool IsMobileAI(this ProtoAIType type)
        {
            switch (type)
            {
                case ProtoAIType.Fighter:
                case ProtoAIType.Healer:
                case ProtoAIType.Sapper:
                case ProtoAIType.WallBreaker:
                case ProtoAIType.WallBreaker2:
                case ProtoAIType.Civilian:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only Tower and Spawner count, so some types are neither static nor mobile, for example
        /// None.
        /// </summary>
        public static bool IsStaticAI(this ProtoAIType type)
        {
            switch (type)
            {
                case ProtoAIType.Tower:
                case ProtoAIType.Spawner:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Defaults to true, so every type outside the three listed cases counts as aggressive,
        /// including Tower, Spawner and values these switches never name.
        /// </summary>
        public static bool IsAggressiveAI(this ProtoAIType type)
        {
            switch (type)
            {
                case ProtoAIType.None:
                case ProtoAIType.Healer:
                case ProtoAIType.Civilian:
                    return false;
                default:
                    return true;
            }
        }
    }
}
