/*
 * Defines the static data for a battle ability as loaded from binary proto data, plus two
 * serializable value structs: one refers to an ability at a star level, the other holds spell
 * timing limits. ProtoAbility.Load fills every field from a BinaryReader in one fixed sequence.
 * The sim then queries the loaded object: IsReady runs its preconditions,
 * GetTargetPriorityAdjustment scores candidate targets through TargetPriorities, and GetCooldown
 * and GetCastTime resolve unset values against the acting unit. FindClosestDeployPos walks a
 * square spiral to move a deployment point onto a landing cell. Several fields use NegativeOne or
 * MinValue as an unset marker that the getters replace with a fallback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using UnityAliases;
using UnityEngine;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    /// <summary>
    /// Pairs an ability prototype with the star level it is used at; IsNull and IsNotNull look only
    /// at Ability, so a reference with stars but no ability still counts as null.
    /// </summary>
    public struct RuntimeAbilityReference : IStreamSerializable
    {
        public ProtoAbility Ability;

        public int Stars;

        public RuntimeAbilityReference(ProtoAbility ability, int stars = 1)
        {
            Ability = ability;
            Stars = stars;
        }

        public bool IsNull
        {
            get { return Ability == null; }
        }

        public bool IsNotNull
        {
            get { return Ability != null; }
        }

        /// <summary>
        /// The null reference carries 0 stars, unlike the constructor default of 1.
        /// </summary>
        public static RuntimeAbilityReference Null
        {
            get { return new RuntimeAbilityReference(null, 0); }
        }

        /// <summary>
        /// Stars goes out as an unsigned 7-bit value and Load casts it back to int; Save and Load
        /// must keep the same order of ability then stars.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.WriteProtoRef(Ability);
            writer.Write7BitEncodedUInt32((uint)Stars);
        }

        public void Load(BinaryReader reader)
        {
            reader.ReadProtoRef(out Ability);
            Stars = (int)reader.Read7BitEncodedUInt32();
        }
    }

    /// <summary>
    /// Timing and limit settings for casting an ability as a spell; ProtoAbility.Load reads it as
    /// one unit.
    /// </summary>
    public struct ProtoAbilitySpellUsageData : IStreamSerializable
    {
        public TimeSpan InitialCastDelay;

        public TimeSpan RecastCooldown;

        public int CastWaveLimit;

        public int GlobalUnitLimit;

        public bool Radiate;

        /// <summary>
        /// The argument is unused; this constructor gives CastWaveLimit Int32.MaxValue and
        /// GlobalUnitLimit -1, whereas default(ProtoAbilitySpellUsageData) leaves both at 0.
        /// </summary>
        public ProtoAbilitySpellUsageData(bool dummy)
        {
            InitialCastDelay = TimeSpan.Zero;
            RecastCooldown = TimeSpan.Zero;
            CastWaveLimit = Int32.MaxValue;
            Radiate = false;
            GlobalUnitLimit = -1;
        }

        /// <summary>
        /// Radiate is written between the timespans and the limits, out of declaration order; Load
        /// reads the same sequence, so both must change together.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write(InitialCastDelay);
            writer.Write(RecastCooldown);
            writer.Write(Radiate);
            writer.Write7BitEncodedInt32(CastWaveLimit);
            writer.Write7BitEncodedInt32(GlobalUnitLimit);
        }

        public void Load(BinaryReader reader)
        {
            InitialCastDelay = reader.ReadTimeSpan();
            RecastCooldown = reader.ReadTimeSpan();
            Radiate = reader.ReadBoolean();
            CastWaveLimit = reader.Read7BitEncodedInt32();
            GlobalUnitLimit = reader.Read7BitEncodedInt32();
        }
    }

    /// <summary>
    /// Filled by Load; the constructor only creates the three lists that Load then reads entries
    /// into.
    /// </summary>
    [ProtoDataCategoryName("abilities")]
    public sealed class ProtoAbility : ProtoBase, IProtoAssociatedWithCard
    {
        /// <summary>
        /// Each value is a bit index into Triggers; Invalid is -1 so OnBattleCreated takes bit 0,
        /// and cMaxCount counts the real triggers. Reordering members changes which stored bit
        /// means which trigger.
        /// </summary>
        public enum AbilityTrigger
        {
            Invalid = -1,
            OnBattleCreated,
            Activate,
            OnUpdate,
            OnSpawn,
            OnDeath,
            OnAnyUnitDeath,
            OnAnyUnitSpawn,
            OnSelfDestruct,
            OnKill,
            OnTakeDamage,
            OnTakeMeleeDamage,
            OnTakeCriticalDamage,
            OnDealDamage,
            OnDealCriticalDamage,
            OnAttack,
            OnUserActivatedAbility, // user == the Player
            OnAbilityExecutedAbility, // user == the battleObject using the ability
            OnStartingArmorDepleted,
            cMaxCount
        }

        /// <summary>
        /// Members are bit positions in mFlags, which Load reads as a whole, so inserting or
        /// reordering members shifts the meaning of stored bits.
        /// </summary>
        private enum AbilityFlags
        {
            OnlyForSkillHacks,
            CanAlsoUseForSkillHacks,

            SelectRandomTarget,

            /// <summary>
            /// Ability can technically attack members of the opposing team
            /// (attacking won't be refused due to faction)
            /// </summary>
            CanAttackOpposingTeam,

            CanAttackWalls,
        }

        private BitVector32 mFlags;

        public bool OnlyForSkillHacks { get { return mFlags[(int)AbilityFlags.OnlyForSkillHacks]; } private set { mFlags[(int)AbilityFlags.OnlyForSkillHacks] = value; } }

        public bool CanAlsoUseForSkillHacks { get { return mFlags[(int)AbilityFlags.CanAlsoUseForSkillHacks]; } private set { mFlags[(int)AbilityFlags.CanAlsoUseForSkillHacks] = value; } }

        public bool SelectRandomTarget { get { return mFlags[(int)AbilityFlags.SelectRandomTarget]; } private set { mFlags[(int)AbilityFlags.SelectRandomTarget] = value; } }

        public bool CanAttackOpposingTeam { get { return mFlags[(int)AbilityFlags.CanAttackOpposingTeam]; } private set { mFlags[(int)AbilityFlags.CanAttackOpposingTeam] = value; } }

        /// <summary>
        /// Private so callers go through CanAttackWalls, which also requires the attacking team.
        /// </summary>
        private bool CanAttackWallsFlag { get { return mFlags[(int)AbilityFlags.CanAttackWalls]; } set { mFlags[(int)AbilityFlags.CanAttackWalls] = value; } }

        public RandomChanceData Chance = RandomChanceData.One;

        public int Stars = 1;
        
        public int ActivationCost;

        public FixedPointNumber Warmup = FixedPointNumber.NegativeOne;
        
        /// <summary>
        /// NegativeOne means unset; GetCooldown then falls back to the unit's BaseAttackSpeed.
        /// </summary>
        FixedPointNumber mCooldown = FixedPointNumber.NegativeOne;
        
        /// <summary>
        /// NegativeOne means unset; GetCastTime then uses the unit's CastTime, or zero when no unit
        /// is given.
        /// </summary>
        FixedPointNumber mCastTime = FixedPointNumber.NegativeOne;

        public FixedPointNumber Duration;
        
        public FixedPointNumber LightningEffectPassOnChance = FixedPointNumber.NegativeOne;

        public FixedPointNumber LightningEffectPassOnAmount = FixedPointNumber.NegativeOne;

        public FixedPointNumber LightningEffectPassOnSpeed = FixedPointNumber.NegativeOne;

        public TimeSpan LightningEffectPassOnDelay = TimeSpan.MinValue;

        public FixedPointNumber LightningEffectPassOnDistance = FixedPointNumber.NegativeOne;
        
        public int LightningEffectPassOnLimit = -1;

        public FixedPointNumber MinRange = FixedPointNumber.Zero;

        public FixedPointNumber MaxRange = FixedPointNumber.NegativeOne;

        public FixedPointNumber ClickRange = FixedPointNumber.Zero;

        public FixedPointNumber ProjectileSpeed = FixedPointNumber.Zero;
        
        public bool FindNewTarget;

        public bool NearTargetsOnly;

        public bool CenterAroundSource;

        public bool Revenge;

        public bool AllowManaOverflow;

        /// <summary>
        /// Index into Effects of the root effect, or -1 for none, which RootEffect turns into null.
        /// </summary>
        private int mRootEffectIndex = -1;

        private BitVector32 mUserAbilityTargetRestrictionFlags;

        private BitVector32 mUserAbilityAreaRestrictionFlags;

        private ProtoId mUxId;

        [NoGenerate] public ProtoAbilitySpellUsageData SpellUsage;

        public BitVector32 RelationTypes;
        
        private ProtoId mUpgradeToId = ProtoId.Null;

        public int RequiredTempleLevel = 1;

        [NoGenerate]
        private int mNumUses = -1;

        public bool TargetGround;

        public FixedPointNumber LockGroundTargetTime = FixedPointNumber.NegativeOne;

        public BitVector64 UsedEffectTypes;

        public BitVector32 Triggers = new BitVector32();

        /// <summary>
        /// MinValue marks that no estimate was loaded, and GetEstimatedRawDamage then returns zero.
        /// </summary>
        FixedPointNumber mEstimatedRawDamage = FixedPointNumber.MinValue;

        public ProtoAbility UpgradedFrom;

        /// <summary>
        /// Load reads effects, preconditions and priorities into these same list instances rather
        /// than replacing them.
        /// </summary>
        public ProtoAbility()
        {
            Effects = new List<ProtoAbilityEffect>();
            Preconditions = new List<ProtoAbilityPrecondition>();
            TargetPriorities = new List<ProtoAbilityTargetingPriority>();
            WallsTargetPriority = FixedPointNumber.MinValue; // by default, no special priority
        }

        public TargetingPrioritySortOrder SortOrder;

        /// <summary>
        /// True when the OnBattleCreated trigger bit is set.
        /// </summary>
        public bool IsPersistant { get { return Triggers[(int)AbilityTrigger.OnBattleCreated]; } }

        public List<ProtoAbilityEffect> Effects { get; private set; }

        public List<ProtoAbilityPrecondition> Preconditions { get; private set; }

        public List<ProtoAbilityTargetingPriority> TargetPriorities { get; private set; }

        /// <summary>
        /// Starting score for target selection; as the smallest value, any positive priority whose
        /// filter passes replaces it.
        /// </summary>
        public static FixedPointNumber cInitialTargetPriority { get { return FixedPointNumber.MinValue; } }

        public ProtoAbilityEffect RootEffect { get { return mRootEffectIndex != -1 ? Effects[mRootEffectIndex] : null; } }

        public BitVector32 UserAbilityTargetRestrictionFlags { get { return mUserAbilityTargetRestrictionFlags; } }

        public BitVector32 UserAbilityAreaRestrictionFlags { get { return mUserAbilityAreaRestrictionFlags; } }

        public ProtoId UxId { get { return mUxId; } }

        public ProtoId UpgradeToId { get { return mUpgradeToId; } }

        public int NumUses { get { return mNumUses; } }

        /// <summary>
        /// Searches Triggers from before bit 0, giving the lowest-numbered set trigger when an
        /// ability has several.
        /// </summary>
        public AbilityTrigger Trigger { get { var z = (AbilityTrigger)Triggers.NextSetBitIndex(-1); return z; } }

        // false if it is a normal attack
        public bool UsesRangeData { get { return MinRange != FixedPointNumber.Zero && MaxRange != FixedPointNumber.NegativeOne; } }

        public ProtoCard AssociatedProtoCard { get; set; }

        // this accompanies a flag in rts_battle_sim that triggers when there is a unit near the wall
        // when Units see the wall trigger, they will attack it if there is no replacment target
        // as specified by this
        // E.g. WallsTargetPriority = +50 means Units will select the wall over
        // all target priorities > +50
        public FixedPointNumber WallsTargetPriority { get; private set; }

        /// <summary>
        /// Reads fields in a fixed sequence that must match the data's writer exactly, starting
        /// with the base fields; a new field needs a read at the same position the writer puts it.
        /// </summary>
        public override void Load(BinaryReader reader)
        {
            base.Load(reader);

            mFlags = reader.Read<BitVector32>();

            Stars = reader.Read7BitEncodedInt32();

            ActivationCost = reader.Read7BitEncodedInt32();

            // -1 for no root effect, otherwise an index into the Effects list read further down,
            // so RootEffect is only usable after the whole Load.
            mRootEffectIndex = reader.ReadNoneOrPositiveInt32();

            Chance = reader.Read<RandomChanceData>();

            mCooldown = reader.Read<FixedPointNumber>();

            mCastTime = reader.Read<FixedPointNumber>();

            Duration = reader.Read<FixedPointNumber>();

            ProjectileSpeed = reader.Read<FixedPointNumber>();

            ClickRange = reader.Read<FixedPointNumber>();

            MinRange = reader.Read<FixedPointNumber>();

            MaxRange = reader.Read<FixedPointNumber>();

            mUserAbilityTargetRestrictionFlags = reader.Read<BitVector32>();

            mUserAbilityAreaRestrictionFlags = reader.Read<BitVector32>();

            mUxId = reader.Read<ProtoId>();
            
            mUpgradeToId = reader.Read<ProtoId>();
            
            RelationTypes = reader.Read<BitVector32>();

            UsedEffectTypes = reader.Read<BitVector64>();

            Triggers = reader.Read<BitVector32>();

            SortOrder = (TargetingPrioritySortOrder)reader.Read7BitEncodedInt32();

            // Appends into the lists made by the constructor, building each entry with the type's
            // Create method.
            reader.ReadList(ProtoAbilityEffect.Create, Effects);

            reader.ReadList(ProtoAbilityPrecondition.Create, Preconditions);

            reader.ReadList(TargetPriorities);

            AssociatedProtoCard = reader.ReadProtoRef<ProtoCard>();

            WallsTargetPriority = reader.Read<FixedPointNumber>();

            mEstimatedRawDamage = reader.Read<FixedPointNumber>();

            reader.ReadProtoRef(out UpgradedFrom);

            FindNewTarget = reader.ReadBoolean();

            TargetGround = reader.ReadBoolean();

            LockGroundTargetTime = reader.Read<FixedPointNumber>();

            SpellUsage = reader.Read<ProtoAbilitySpellUsageData>();

            mNumUses = reader.Read7BitEncodedInt32();

            NearTargetsOnly = reader.ReadBoolean();

            CenterAroundSource = reader.ReadBoolean();

            RequiredTempleLevel = reader.Read7BitEncodedInt32();

            Revenge = reader.ReadBoolean();

            AllowManaOverflow = reader.ReadBoolean();

            Warmup = reader.Read<FixedPointNumber>();

            LightningEffectPassOnAmount = reader.Read<FixedPointNumber>();

            LightningEffectPassOnChance = reader.Read<FixedPointNumber>();

            LightningEffectPassOnSpeed = reader.Read<FixedPointNumber>();

            LightningEffectPassOnDelay = reader.ReadTimeSpan();
            
            LightningEffectPassOnDistance = reader.Read<FixedPointNumber>();
            
            LightningEffectPassOnLimit = reader.Read7BitEncodedInt32();
        }

        /// <summary>
        /// Abilities upgrade with no resources: both resource slots are null at zero cost, and the
        /// temple level needed is RequiredTempleLevel.
        /// </summary>
        ProtoId IProtoAssociatedWithCard.UpgradeToId { get { return UpgradeToId; } }

        ProtoResource IProtoAssociatedWithCard.UpgradeResource1 { get { return null; } }

        FixedPointNumber IProtoAssociatedWithCard.UpgradeResource1Cost { get { return FixedPointNumber.Zero; } }

        ProtoResource IProtoAssociatedWithCard.UpgradeResource2 { get { return null; } }

        FixedPointNumber IProtoAssociatedWithCard.UpgradeResource2Cost { get { return FixedPointNumber.Zero; } }

        int IProtoAssociatedWithCard.TempleLevelToUpgrade { get { return RequiredTempleLevel; } }

        /// <summary>
        /// Any ability that uses a summon effect type is barred from deployment obstructions.
        /// </summary>
        public bool CantUseInDeploymentObstructions { get { return UsedEffectTypes[(int)ProtoAbilityEffect.EffectType.Summon]; } }

        /// <summary>
        /// Null unless the root effect is a summon effect; SummonedUnit passes that null through.
        /// </summary>
        public ProtoAbilitySummonEffect SummonEffect { get { var summonEffect = RootEffect as ProtoAbilitySummonEffect; return summonEffect; } }

        public ProtoUnit SummonedUnit
        {
            get { var summonEffect = SummonEffect; return summonEffect != null ? summonEffect.SummonedUnit : null; }
        }

        /// <summary>
        /// Walls can be targeted only by the attacking team and only when the flag was set in data.
        /// </summary>
        public bool CanAttackWalls(Team unitTeam)
        {
            return unitTeam == Team.Attacker && CanAttackWallsFlag;
        }

        /// <summary>
        /// Moves targetPos to the nearest landing cell for this ability by searching outward in a
        /// square spiral; it returns false only when the starting cell is outside the grid.
        /// </summary>
        public bool FindClosestDeployPos(RTSBattleSim sim, ref Vec2i16 targetPos)
        {
            if (!sim.Map.IsCellInGrid(targetPos))
                return false;

            // Deployment cell states are built for this ability before any cell is tested.
            sim.BuildAbilityDeploymentCellStates(this);

            // l is the number of tiles to travel
            var l = 1;
            // The spiral stops once a side length reaches the larger grid dimension.
            var mapMax = sim.Map.GridWidth > sim.Map.GridHeight ? sim.Map.GridWidth : sim.Map.GridHeight;

            var searchPos = targetPos;

            var dir = 0;
            var closestDist = Int32.MaxValue;
            var closestPos = Vec2i16.Zero;

            // Steps l cells along x+, l along y-, grows l, then l along x- and l along y+, and
            // grows l again. From (0,0) it visits (1,0), (1,-1), (0,-1), (-1,-1), (-1,0), (-1,1),
            // so each pass of four directions adds one ring.
            while (l < mapMax)
            {
                for (short i = 0; i < l; i++)
                {
                    switch (dir)
                    {
                        case 0:
                            searchPos.x++;
                            break;
                        case 1:
                            searchPos.y--;
                            break;
                        case 2:
                            searchPos.x--;
                            break;
                        case 3:
                            searchPos.y++;
                            break;
                    }

                    if (sim.Map.TestCellsIntersection(searchPos, sim.LandingCellsForDeployment))
                    {
                        var diff = targetPos - searchPos;

                        var dist = diff.SqrMagnitude();

                        // Strict less-than keeps the first cell found on ties; the distance is the
                        // squared cell distance from the original target.
                        if (dist < closestDist)
                        {
                            closestDist = dist;
                            closestPos = searchPos;
                        }
                    }
                }

                if (dir == 1 || dir == 3)
                {
                    l++;
                }

                dir++;
                // A candidate is accepted only after a full four-direction pass, so a closer cell
                // later in the same ring can still beat an earlier one.
                if (dir > 3)
                {
                    if (closestDist != Int32.MaxValue)
                    {
                        targetPos = closestPos;
                        return true;
                    }

                    dir = 0;
                }
            }

            return true;
        }

        /// <summary>
        /// With no preconditions, any non-null object is ready unless the taunt rule below applies.
        /// </summary>
        public bool IsReady(RTSBattleObject battleObj, RTSBattleSim sim)
        {
            if (battleObj == null)
                return false;

            // don't let ranged unit use their range weapon if they are taunted
            if (battleObj.TauntTarget != null && MinRange > FixedPointNumber.Zero)
                return false;
            
            foreach (var precondition in Preconditions)
            {
                if (!precondition.PreconditionMet(battleObj, sim))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// A null unit asserts and returns the initial priority with relation left at cMaxCount;
        /// otherwise this defers to the tag-based overload.
        /// </summary>
        public FixedPointNumber GetTargetPriorityAdjustment(Team myTeam, ProtoUnit unit, Team unitTeam,FixedPointNumber health, out RelationType relation, out bool impossibleTarget, RTSBattleObject battleObject)
        {
            relation = RelationType.cMaxCount;

            if (unit == null)
            {
                impossibleTarget = false;
                BFDebug.Assert("unit != null");
                return cInitialTargetPriority;
            }

            return GetTargetPriorityAdjustment(myTeam, unit.Tags, unitTeam, health, out relation, out impossibleTarget, battleObject);
        }

        /// <summary>
        /// Scans TargetPriorities in order: the first negative adjustment whose filter passes is
        /// returned at once, otherwise the highest passing adjustment wins. With [+20, -10, +50]
        /// and a unit passing the +20 and -10 filters, the result is -10; passing only +20 and +50
        /// gives +50; with no match it stays at cInitialTargetPriority.
        /// </summary>
        public FixedPointNumber GetTargetPriorityAdjustment(Team myTeam, BitVector64 unitTags, Team unitTeam, FixedPointNumber health, out RelationType relation, out bool impossibleTarget, RTSBattleObject battleObject)
        {
            relation = myTeam.GetRelationship(unitTeam);

            impossibleTarget = false;

            var adjust = cInitialTargetPriority;

            foreach (var priorityAdjust in TargetPriorities)
            {
                // impossibleTarget is overwritten by every filter call, so it reflects the last
                // filter evaluated; PassesFilter also receives the current best adjust.
                if (priorityAdjust.PriorityAdjustment < FixedPointNumber.Zero && priorityAdjust.PassesFilter(relation, unitTags, adjust, health, out impossibleTarget, battleObject))
                    return priorityAdjust.PriorityAdjustment;

                // The comparison runs before the filter, so filters of entries that cannot raise
                // the score are never evaluated.
                if (priorityAdjust.PriorityAdjustment > adjust && priorityAdjust.PassesFilter(relation, unitTags, adjust, health, out impossibleTarget, battleObject))
                    adjust = priorityAdjust.PriorityAdjustment;
            }
            
            return adjust;
        }

        /// <summary>
        /// Resolution order: unset (NegativeOne) with a unit gives the unit's BaseAttackSpeed; zero
        /// with a positive ActivationCost gives the global default cooldown; otherwise the stored
        /// value, which is still NegativeOne when unset and no unit is passed.
        /// </summary>
        public FixedPointNumber GetCooldown(ProtoUnit unit = null)
        {
            if (mCooldown == FixedPointNumber.NegativeOne && unit != null)
                return unit.BaseAttackSpeed;
            if (ActivationCost > 0 && mCooldown.IsZero)
                return RTSData.ProtoGlobals.Battle.DefaultCooldown;
            return mCooldown;
        }

        public FixedPointNumber GetCastTime(ProtoUnit unit = null)
        {
            if (mCastTime == FixedPointNumber.NegativeOne)
                return unit != null ? unit.CastTime : FixedPointNumber.Zero;
            return mCastTime;
        }

        /// <summary>
        /// Adjusts the stored estimate through the same GetDamage call that GetBaseDamageDealt
        /// uses.
        /// </summary>
        public FixedPointNumber GetEstimatedRawDamage(TeamCardCachedValues cardCachedValues)
        {
            if (mEstimatedRawDamage == FixedPointNumber.MinValue)
                return FixedPointNumber.Zero;

            return ProtoAbilityDamageEffect.GetDamage(mEstimatedRawDamage, cardCachedValues);
        }

        /// <summary>
        /// Multiplier is zero, so the result carries only the adjusted base damage.
        /// </summary>
        public AbilityAdjustedValue GetBaseDamageDealt(FixedPointNumber damage, TeamCardCachedValues cardCachedValues)
        {
            var r = new AbilityAdjustedValue();
            r.BaseValue = ProtoAbilityDamageEffect.GetDamage(damage, cardCachedValues);
            r.Multiplier = FixedPointNumber.Zero;
            return r;
        }
    }
}
