/*
 * Holds the static data for one unit or building type, read from a binary stream by Load and then
 * queried by the simulation. BuildingProtoId decides whether the record is a building. Load reads
 * the upgrade, sharing, token and god-mana fields only when it is not, so the stream layout itself
 * depends on that id. Units are linked into an upgrade chain in both directions: UpgradeToId
 * points forward and mUpgradedFrom points back, and GetOtherUnitLevel walks that chain by star
 * count. Two boolean flags share one packed bit vector, and the explicit interface members forward
 * to the private upgrade fields.
 */
#region 

#endregion

using System.IO;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace EVVONEX.PELMEVEL.RTS.ProtoData {
    [ProtoDataCategoryNameAttribute("units")]
    public sealed class ProtoUnit : ProtoPlaceable, 
        IProtoAssociatedWithCard, IPlayableProtoObject, IReferenceDamageTypes {

        #region Enums

        /// <summary>
        /// Each member's ordinal selects the bit in mFlags that its property reads and writes.
        /// </summary>
        private enum UnitFlags {
            CanAttack,
            CanAttackWalls,
        }

        #endregion

        /// <summary>
        /// Packs CanAttack and CanAttackWallsFlag, and Load sets each bit from its own stream
        /// boolean.
        /// </summary>
        private BitVector32 mFlags = new BitVector32();

        private ProtoId mUxId;
        private int mStars;
        private string mFamily;
        public ProtoType UnitProtoType { get; private set; }
        private UnitTagsData mTagsData;

        public ProtoId KillRewardId;
        /// <summary>
        /// These initial values last only until Load, which reads ManaReward, MaxFireDOT and
        /// DeployAnywhere from the stream.
        /// </summary>
        public FixedPointNumber ManaReward = FixedPointNumber.Zero;
        public FixedPointNumber MaxFireDOT = FixedPointNumber.Zero;
        public bool DeployAnywhere = false;

        public ProtoId ShareThankRewardId;
        public int ShareScore;

        private ProtoId mUpgradeResource1Id;
        private ProtoId mUpgradeResource2Id;
        private FixedPointNumber mUpgradeCost1;
        private FixedPointNumber mUpgradeCost2;
        /// <summary>
        /// UpgradeToId, ShareThankRewardId, ShareScore and TempleLevelToUpgrade are read only for
        /// non-buildings, so a building keeps their default values.
        /// </summary>
        public ProtoId UpgradeToId;
        public int TempleLevelToUpgrade;

        public ProtoId BuildingProtoId { get; internal set; }
        /// <summary>
        /// True when BuildingProtoId is set; the constructor starts it at ProtoId.Null, so an
        /// unloaded proto reports false.
        /// </summary>
        public bool IsBuilding { get { return BuildingProtoId.IsNotNull; } }
        public int DefaultManaCost;

        public List<ProtoId> AbilityIds { get; private set; }
        public ProtoId BehaviorId;

        public bool CanAttack {
            get { return mFlags[(int)UnitFlags.CanAttack]; }
            private set { mFlags[(int)UnitFlags.CanAttack] = value; }
        }
        private bool CanAttackWallsFlag {
            get { return mFlags[(int)UnitFlags.CanAttackWalls]; }
            set { mFlags[(int)UnitFlags.CanAttackWalls] = value; }
        }

        /// <summary>
        /// Read only for non-buildings, together with GodManaCost and DefaultManaCost.
        /// </summary>
        public int TokensToUpgrade;
        public int TokensGranted;

        public ProtoId UxId { get { return mUxId; } }
        public int Stars { get { return mStars; } }
        public string Family { get { return mFamily; } }

        public UnitTagsData TagsData { get { return mTagsData; } }
        public BitVector64 Tags { get { return mTagsData; } }

        // If this unit can be built at a certain level don't allow building of it before that level.
        public int RequiredLevel { get { return -1; } }

        public FixedPointNumber Health;
        public FixedPointNumber Armor;
        public FixedPointNumber Damage;
        public TimeSpan SummonTime;
        public FixedPointNumber MoveSpeed;
        public FixedPointNumber MoveSpeedBuilder;
        private FixedPointNumber mBaseAttackSpeed;
        public FixedPointNumber BaseAttackSpeed { get { return mBaseAttackSpeed; } }
        /// <summary>
        /// The leash defaults of 20 and the zero activation range apply only until Load replaces
        /// them.
        /// </summary>
        public FixedPointNumber DefenderGuardLeash = FixedPointNumber.Create(20f);
        public FixedPointNumber DefenderDefenseLeash = FixedPointNumber.Create(20f);
        public FixedPointNumber DefenderActivationRange = FixedPointNumber.Zero;

        public TimeSpan Cooldown = TimeSpan.FromSeconds(15);
        public TimeSpan Warmup = TimeSpan.FromSeconds(0);

        public BitVector32 DamageKeywords = new BitVector32();
        public BitVector32 DamageTypes = new BitVector32();

        private int mPopulationSize;
        public int Size { get { return mPopulationSize; } }
        /// <summary>
        /// Load swaps in a dictionary read from the stream only for non-buildings, so a building
        /// keeps this empty one.
        /// </summary>
        public Dictionary<ProtoId, int> GodManaCost = new Dictionary<ProtoId, int>();

        public ProtoAbility SummonAbility;

        public ProtoAbility PrimaryAbility {
            // Resolves the first entry of AbilityIds to its proto, or returns null when the list
            // is empty. The cast expects that id to refer to a ProtoAbility.
            get { return AbilityIds.Count == 0 ? null : (ProtoAbility)AbilityIds[0].Proto; }
        }
        public FixedPointNumber CastTime;

        /// <summary>
        /// True whenever Footprint.x is positive.
        /// </summary>
        public bool PathableSides { get { return Footprint.x > 0; } }

        /// <summary>
        /// Half the footprint width: a Footprint.x of 3 gives a Radius of 1.5, and ActionRadius
        /// does the same with ActionFootprint.
        /// </summary>
        public FixedPointNumber Radius { get { return Footprint.x * FixedPointNumber.OneHalf; } }
        public FixedPointNumber ActionRadius { get { return ActionFootprint.x * FixedPointNumber.OneHalf; } }

        /// <summary>
        /// Starts as an inverted range (min at MaxValue, max at zero) until Load reads both ends
        /// from the stream.
        /// </summary>
        private FixedPointNumber mMinAttackRange = FixedPointNumber.MaxValue;
        private FixedPointNumber mMaxAttackRange = FixedPointNumber.Zero;

        public ProtoCard AssociatedProtoCard { get; set; }
        public FixedPointNumber SecondsPerCellMove { get; private set; }
        /// <summary>
        /// Back-link in the upgrade chain, set in Load; GetOtherUnitLevel follows it to reach
        /// versions with fewer stars.
        /// </summary>
        private ProtoUnit mUpgradedFrom;

        #region IProtoAssociatedWithCard Implementation
        ProtoId IProtoAssociatedWithCard.UpgradeToId { get { return UpgradeToId; } }
        /// <summary>
        /// The as-cast yields null when the referenced proto is not a ProtoResource; the same holds
        /// for UpgradeResource2.
        /// </summary>
        ProtoResource IProtoAssociatedWithCard.UpgradeResource1 { get { return mUpgradeResource1Id.Proto as ProtoResource; } }
        FixedPointNumber IProtoAssociatedWithCard.UpgradeResource1Cost { get { return mUpgradeCost1; } }
        ProtoResource IProtoAssociatedWithCard.UpgradeResource2 { get { return mUpgradeResource2Id.Proto as ProtoResource; } }
        FixedPointNumber IProtoAssociatedWithCard.UpgradeResource2Cost { get { return mUpgradeCost2; } }
        int IProtoAssociatedWithCard.TempleLevelToUpgrade { get { return TempleLevelToUpgrade; } }
        #endregion

        #region IPlayableProtoObject Implementation
        BitVector32 IReferenceDamageTypes.DamageTypesReferenced { get { return DamageTypes; } }
        ProtoAbility IPlayableProtoObject.PlayCardAbility { get { return SummonAbility; } }
        #endregion

        /// <summary>
        /// Load passes this same AbilityIds list to reader.ReadList, so the list must exist before
        /// Load runs.
        /// </summary>
        public ProtoUnit() {
            AbilityIds = new List<ProtoId>();
            BuildingProtoId = ProtoId.Null;
        }

        /// <summary>
        /// Determines which tag has priority.
        /// </summary>
        public int GetProtoUnitDefiningTag() {
            // Checks run Hero, then Myth, then Mortal, so a unit tagged both Hero and Myth reports
            // Hero. When none of the three tags is set, the fixed value 64 is returned.
            if (Tags[ProtoUnitTag.Hero])
                return ProtoUnitTag.Hero;
            if (Tags[ProtoUnitTag.Myth])
                return ProtoUnitTag.Myth;
            if (Tags[ProtoUnitTag.Mortal])
                return ProtoUnitTag.Mortal;
            return 64;
        }

        public void GetAttackRange(out FixedPointNumber min, out FixedPointNumber max) {
            min = mMinAttackRange;
            max = mMaxAttackRange;
        }

        public bool CanAttackWalls(Team myTeam)
        {
            // The flag only applies to Team.Attacker; any other team always gets false.
            return myTeam == Team.Attacker && CanAttackWallsFlag;
        }

        /// <summary>
        /// Finds the version of this unit with the given star count. It walks back through
        /// mUpgradedFrom for fewer stars and forward through UpgradeToId for more. For example,
        /// from a 2-star unit, otherLevel 4 visits the 3-star upgrade, then the 4-star one, and
        /// returns that one. Returns null when the chain ends without a match.
        /// </summary>
        public ProtoUnit GetOtherUnitLevel(int otherLevel)
        {
            ProtoUnit otherProtoUnit = null;

            if (otherLevel == Stars)
            {
                otherProtoUnit = this;
            }
            else if (otherLevel < Stars)
            {
                // Stops at the first ancestor whose Stars match; reaching the end of the chain
                // leaves the result null.
                for (ProtoUnit upgradedProto = mUpgradedFrom; upgradedProto != null; upgradedProto = upgradedProto.mUpgradedFrom)
                {
                    if (upgradedProto.Stars == otherLevel)
                    {
                        otherProtoUnit = upgradedProto;
                        break;
                    }
                }
            }
            else if (otherLevel > Stars)
            {
                // The loop has no update clause; it advances at the bottom of the body through
                // each proto's own UpgradeToId and ends when that id is null.
                for (ProtoId upgradedProtoId = UpgradeToId; upgradedProtoId.IsNotNull;)
                {
                    ProtoUnit upgradedProto = (ProtoUnit)upgradedProtoId.Proto;
                    if (upgradedProto.Stars == otherLevel)
                    {
                        otherProtoUnit = upgradedProto;
                        break;
                    }
                    upgradedProtoId = upgradedProto.UpgradeToId;
                }
            }

            return otherProtoUnit;
        }

        #region Serialize/Deserialize Methods
        /// <summary>
        /// Stream order is fixed. A building record omits the fields inside both IsBuilding blocks
        /// entirely, so BuildingProtoId must be read before either block.
        /// </summary>
        public override void Load(BinaryReader reader) {
            base.Load(reader);
            mUxId = reader.Read<ProtoId>();
            mStars = reader.Read7BitEncodedInt32();
            mFamily = reader.ReadStringOrEmpty();
            BuildingProtoId = reader.Read<ProtoId>();

            // IsBuilding reflects the BuildingProtoId read on the previous line.
            if (!IsBuilding) {
                UpgradeToId = reader.Read<ProtoId>();
                ShareThankRewardId = reader.Read<ProtoId>();
                ShareScore = reader.Read7BitEncodedInt32();
                TempleLevelToUpgrade = reader.Read7BitEncodedInt32();
            }

            BehaviorId = reader.Read<ProtoId>();
            CanAttack = reader.ReadBoolean();
            SummonTime = reader.ReadTimeSpan();
            CastTime = reader.Read<FixedPointNumber>();
            mTagsData = reader.Read<UnitTagsData>();
            MoveSpeed = reader.Read<FixedPointNumber>();
            MoveSpeedBuilder = reader.Read<FixedPointNumber>();
            mBaseAttackSpeed = reader.Read<FixedPointNumber>();
            mPopulationSize = reader.Read7BitEncodedInt32();
            DefenderGuardLeash = reader.Read<FixedPointNumber>();
            DefenderDefenseLeash = reader.Read<FixedPointNumber>();
            DefenderActivationRange = reader.Read<FixedPointNumber>();
            DamageKeywords = reader.Read<BitVector32>();
            DamageTypes = reader.Read<BitVector32>();
            // Fills the list created in the constructor; PrimaryAbility later reads its first
            // entry.
            reader.ReadList(AbilityIds);
            reader.ReadProtoRef(out SummonAbility);
            AssociatedProtoCard = reader.ReadProtoRef<ProtoCard>();
            mMinAttackRange = reader.Read<FixedPointNumber>();
            mMaxAttackRange = reader.Read<FixedPointNumber>();
            SecondsPerCellMove = reader.Read<FixedPointNumber>();
            CanAttackWallsFlag = reader.ReadBoolean();
            reader.ReadProtoRef(out mUpgradedFrom);
            Health = reader.Read<FixedPointNumber>();
            Armor = reader.Read<FixedPointNumber>();
            Damage = reader.Read<FixedPointNumber>();
            KillRewardId = reader.Read<ProtoId>();
            Cooldown = reader.ReadTimeSpan();
            Warmup = reader.ReadTimeSpan();
            DeployAnywhere = reader.ReadBoolean();
            ManaReward = reader.Read<FixedPointNumber>();
            mUpgradeResource1Id = reader.Read<ProtoId>();
            mUpgradeResource2Id = reader.Read<ProtoId>();
            mUpgradeCost1 = reader.Read<FixedPointNumber>();
            mUpgradeCost2 = reader.Read<FixedPointNumber>();
            MaxFireDOT = reader.Read<FixedPointNumber>();

            // Same building check as above: these trailing fields exist in the stream only for
            // non-buildings.
            if (!IsBuilding) {
                TokensToUpgrade = reader.Read7BitEncodedInt32();
                TokensGranted = reader.Read7BitEncodedInt32();
                reader.ReadDictionary(out GodManaCost);
                DefaultManaCost = reader.Read7BitEncodedInt32();
            }
        }
        #endregion
    }

    /// <summary>
    /// Like the other reference attributes, it is emitted only under UNITY_EDITOR or
    /// BF_PROTO_RAWDATA_SERIALIZATION.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    [System.Diagnostics.Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public sealed class ProtoUnitReferenceAttribute : ProtoDataReferenceAttribute {}
}
