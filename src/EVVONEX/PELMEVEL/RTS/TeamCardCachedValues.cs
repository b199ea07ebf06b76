/*
 * Holds one card's values for one team in battle: unit stats taken from the proto, then skill
 * effects added on top. Initialize sets the base values, and ApplySkill adds each skill level's
 * effects to them. During combat, GetDamageModifier, the resistance getters and
 * IsTargetImmuneToEffects read the accumulated bit sets, arrays and tables. Ability values are
 * created per ability id on first request and shared by skill application and later callers.
 * Damage types, immunities, resistances and keywords are all indexed 0 to 31, and any index
 * outside that range is ignored.
 */
using System.Collections.Generic;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// One card's values for one team in one battle, worked out once: the unit's stats, the
    /// card's damage types, immunities and resistances, its damage bonuses by keyword and its
    /// abilities' values, each with the card's skills applied.
    /// </summary>
    public sealed class TeamCardCachedValues
    {
        /// <summary>
        /// The bound for every damage type and keyword index: loops run over 0 to 31, and checks
        /// reject anything else.
        /// </summary>
        private const int cDamageTypeCount = 32;

        private BitVector32 mDamageTypes;
        private BitVector32 mDamageTypeImmunities;
        /// <summary>
        /// Skill-granted resistances, summed per damage type index across every skill applied.
        /// </summary>
        private readonly FixedPointNumber[] mPercentResistance = new FixedPointNumber[cDamageTypeCount];
        private readonly FixedPointNumber[] mAmountResistance = new FixedPointNumber[cDamageTypeCount];
        /// <summary>
        /// Maps a keyword index to its summed extra damage fraction; a missing key means no bonus.
        /// </summary>
        private readonly Dictionary<int, FixedPointNumber> mKeywordModifiers = new Dictionary<int, FixedPointNumber>();
        /// <summary>
        /// Kept as separate entries because each bonus has its own health threshold.
        /// </summary>
        private readonly List<CardWorkOutputBonusData> mWorkOutputBonuses = new List<CardWorkOutputBonusData>();
        /// <summary>
        /// Filled on demand by GetAbilityValues and keyed by ability id.
        /// </summary>
        private readonly Dictionary<ProtoId, CachedAbilityValues> mAbilityValues = new Dictionary<ProtoId, CachedAbilityValues>(ProtoId.Comparer);
        private readonly List<ProtoId> mAddedAbilities = new List<ProtoId>();

        public TeamCardCachedValues(TeamCachedValues owner, RuntimeCardReference card)
        {
            Owner = owner;
            Card = card;
        }

        public TeamCachedValues Owner { get; private set; }

        public RuntimeCardReference Card { get; private set; }

        /// <summary>
        /// The unit's values (null for a card without a unit).
        /// </summary>
        public CachedUnitValues UnitValues { get; private set; }

        /// <summary>
        /// The player rank the values were worked out for.
        /// </summary>
        public ProtoPlayerRank PlayerRank { get; private set; }

        public BitVector32 DamageTypes
        {
            get { return mDamageTypes; }
        }

        /// <summary>
        /// Abilities the card's skills add to its unit.
        /// </summary>
        public List<ProtoId> AddedAbilities
        {
            get { return mAddedAbilities; }
        }

        /// <summary>
        /// Takes the base values from the card's unit (health, damage, speed, armor, mana reward,
        /// damage types) before any skill.
        /// </summary>
        public void Initialize(ProtoPlayerRank playerRank)
        {
            PlayerRank = playerRank;
            // Call this before ApplySkill. Unit-property skill effects are skipped while
            // UnitValues is null, and calling it again creates fresh unit values and resets
            // mDamageTypes from the proto, dropping skill changes to both.
            ProtoUnit unit = Card.ProtoUnit;
            if (unit != null)
            {
                CachedUnitValues values = new CachedUnitValues();
                values.MaxHP = unit.Health;
                values.Damage = unit.Damage;
                values.MoveSpeed = unit.MoveSpeed;
                values.ManaReward = unit.ManaReward;
                values.StartingArmor = unit.Armor;
                values.WorkRate = WorkRateValues.Empty;
                // Attack speed and damage become the work rate, and DefaultWorkOutput is read from
                // it only after both are set.
                values.WorkRate.WorkSpeed = unit.BaseAttackSpeed;
                values.WorkRate.WorkOutputPerSec = unit.Damage;
                values.DefaultWorkOutput = values.WorkRate.DefaultOutput;
                values.DamageTypeResistances = new DamageKeywordToModifierTable();
                UnitValues = values;
                mDamageTypes = unit.DamageTypes;
            }
            else if (Card.ProtoSpell != null)
            {
                // A spell card gets no unit values, only the spell's damage types; a card with
                // neither leaves its damage types unchanged.
                mDamageTypes = Card.ProtoSpell.DamageTypes;
            }
        }

        /// <summary>
        /// Applies every effect of one skill level to the values it targets.
        /// </summary>
        public void ApplySkill(ApplySkillParameters args)
        {
            // Levels are numbered from 1. Example: with 3 levels, SkillLevel 3 applies Levels[2],
            // while 0 or 4 applies nothing.
            if (args == null || args.Skill == null || args.SkillLevel <= 0 || args.SkillLevel > args.Skill.Levels.Count)
            {
                return;
            }

            ProtoSkillLevel level = args.Skill.Levels[args.SkillLevel - 1];
            for (int i = 0; i < level.Effects.Count; i++)
            {
                ApplySkillEffect(level.Effects[i]);
            }
        }

        /// <summary>
        /// Sends one effect to the store that matches its type, checking types in this order and
        /// stopping at the first match. Damage, resistance and keyword effects add to what is
        /// there, so applying the same skill twice doubles them. Effects aimed at the unit are
        /// ignored for a card without one.
        /// </summary>
        private void ApplySkillEffect(ProtoSkillEffect effect)
        {
            if (effect is ProtoSkillEffectAddDamageType)
            {
                SetBit(ref mDamageTypes, ((ProtoSkillEffectAddDamageType)effect).DamageTypeId);
            }
            else if (effect is ProtoSkillEffectAddDamageTypeImmunity)
            {
                SetBit(ref mDamageTypeImmunities, ((ProtoSkillEffectAddDamageTypeImmunity)effect).DamageTypeId);
            }
            else if (effect is ProtoSkillEffectModifyDamageTypeResistance)
            {
                ProtoSkillEffectModifyDamageTypeResistance resistance = (ProtoSkillEffectModifyDamageTypeResistance)effect;
                int index = resistance.DamageTypeId.Index;
                if (index >= 0 && index < cDamageTypeCount)
                {
                    // Example: two skills granting 0.1 and 0.15 against the same type leave 0.25
                    // here.
                    mPercentResistance[index] += resistance.ResistanceFraction;
                    mAmountResistance[index] += resistance.ResistanceAmount;
                }
            }
            else if (effect is ProtoSkillEffectModifyDamageKeywordModifier)
            {
                ProtoSkillEffectModifyDamageKeywordModifier keyword = (ProtoSkillEffectModifyDamageKeywordModifier)effect;
                FixedPointNumber current;
                // TryGetValue leaves current at its default when the keyword is new, so the first
                // adjustment starts the sum.
                mKeywordModifiers.TryGetValue(keyword.DamageKeywordId.Index, out current);
                mKeywordModifiers[keyword.DamageKeywordId.Index] = current + keyword.AdjustmentFraction;
            }
            else if (effect is ProtoSkillEffectSetWorkOutputBonus)
            {
                mWorkOutputBonuses.Add(((ProtoSkillEffectSetWorkOutputBonus)effect).Bonus);
            }
            else if (effect is ProtoSkillEffectAddAbility)
            {
                // Duplicate abilities are kept as added.
                mAddedAbilities.Add(((ProtoSkillEffectAddAbility)effect).AbilityId);
            }
            else if (UnitValues != null && effect is ProtoSkillEffectUnitEnableProperty)
            {
                UnitValues.Apply((ProtoSkillEffectUnitEnableProperty)effect);
            }
            else if (UnitValues != null && effect is ProtoSkillEffectUnitSetChargingBonus)
            {
                UnitValues.Apply((ProtoSkillEffectUnitSetChargingBonus)effect);
            }
            else if (UnitValues != null && effect is ProtoSkillEffectUnitSetFirstReceiveDamageBonus)
            {
                UnitValues.Apply((ProtoSkillEffectUnitSetFirstReceiveDamageBonus)effect);
            }
            else if (UnitValues != null && effect is ProtoSkillEffectUnitSetFirstAttackBonus)
            {
                UnitValues.Apply((ProtoSkillEffectUnitSetFirstAttackBonus)effect);
            }
            else if (UnitValues != null && effect is ProtoSkillEffectUnitSetTargetRetentionBonus)
            {
                UnitValues.Apply((ProtoSkillEffectUnitSetTargetRetentionBonus)effect);
            }
            else if (UnitValues != null && effect is ProtoSkillEffectUnitSetAlliedUnitPropertyBonus)
            {
                UnitValues.Apply((ProtoSkillEffectUnitSetAlliedUnitPropertyBonus)effect);
            }
            else if (effect is ProtoSkillAbilityEffect)
            {
                ProtoSkillAbilityEffect abilityEffect = (ProtoSkillAbilityEffect)effect;
                // A null ability id applies the effect to every ability of the card.
                foreach (CachedAbilityValues values in AbilityValuesFor(abilityEffect.AbilityId))
                {
                    values.Apply(abilityEffect);
                }
            }
            else if (effect is ProtoSkillAbilityEffectEffect)
            {
                ProtoSkillAbilityEffectEffect effectEffect = (ProtoSkillAbilityEffectEffect)effect;
                foreach (CachedAbilityValues values in AbilityValuesFor(effectEffect.AbilityId))
                {
                    values.Apply(effectEffect);
                }
            }
        }

        /// <summary>
        /// The values of the card's ability (its spell, or one of its unit's abilities).
        /// </summary>
        public CachedAbilityValues GetAbilityValues(ProtoAbility ability)
        {
            if (ability == null)
            {
                return null;
            }

            CachedAbilityValues values;
            // The first request for an id decides how its values are built. Later requests return
            // the same object, so skill changes made through it last.
            if (!mAbilityValues.TryGetValue(ability.Id, out values))
            {
                ProtoSpell spell = Card.ProtoSpell;
                // The spell's own ability is built from the spell; any other ability is built from
                // the ability alone.
                values = spell != null && spell.Ability == ability ? new CachedAbilityValues(this, spell) : new CachedAbilityValues(this, ability);
                mAbilityValues.Add(ability.Id, values);
            }

            return values;
        }

        /// <summary>
        /// The ability values a skill targets: the one named, or (null id) all of the card's.
        /// </summary>
        private List<CachedAbilityValues> AbilityValuesFor(ProtoId abilityId)
        {
            List<CachedAbilityValues> result = new List<CachedAbilityValues>();
            List<ProtoAbility> abilities = new List<ProtoAbility>();
            if (Card.ProtoSpell != null && Card.ProtoSpell.Ability != null)
            {
                abilities.Add(Card.ProtoSpell.Ability);
            }

            if (Card.ProtoUnit != null)
            {
                for (int i = 0; i < Card.ProtoUnit.AbilityIds.Count; i++)
                {
                    // Ids that do not resolve to a ProtoAbility are skipped.
                    ProtoAbility ability = Card.ProtoUnit.AbilityIds[i].Proto as ProtoAbility;
                    if (ability != null)
                    {
                        abilities.Add(ability);
                    }
                }
            }

            for (int i = 0; i < abilities.Count; i++)
            {
                // Example: a null id selects every collected ability; a given id selects only the
                // matching ones, possibly none.
                if (abilityId.IsNull || abilities[i].Id == abilityId)
                {
                    result.Add(GetAbilityValues(abilities[i]));
                }
            }

            return result;
        }

        /// <summary>
        /// Whether the unit's card is immune to a damage type this card deals.
        /// </summary>
        public bool IsTargetImmuneToEffects(RTSBattleObject unit)
        {
            if (unit == null || unit.CachedValues == null)
            {
                return false;
            }

            // Reads the target card's own immunities, set by its skills; the target's cached
            // values are of this same class, which allows access to the private field.
            BitVector32 immunities = unit.CachedValues.mDamageTypeImmunities;
            for (int bit = 0; bit < cDamageTypeCount; bit++)
            {
                // One shared bit is enough. Example: this card deals types 2 and 5, the target is
                // immune to 5, so the result is true.
                if (mDamageTypes[bit] && immunities[bit])
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The extra damage (a fraction) this card deals to the unit, by the unit's damage
        /// keywords.
        /// </summary>
        public FixedPointNumber GetDamageModifier(RTSBattleObject unit)
        {
            FixedPointNumber modifier = FixedPointNumber.Zero;
            // Nothing is added when no skill has set a keyword modifier.
            if (unit == null || unit.ProtoUnit == null || mKeywordModifiers.Count == 0)
            {
                return modifier;
            }

            // The target's keywords come from its proto unit, not from skills.
            BitVector32 keywords = unit.ProtoUnit.DamageKeywords;
            foreach (KeyValuePair<int, FixedPointNumber> pair in mKeywordModifiers)
            {
                // Example: modifiers {3: 0.2, 7: 0.1} against a unit with only keyword 3 give 0.2.
                if (pair.Key >= 0 && pair.Key < cDamageTypeCount && keywords[pair.Key])
                {
                    modifier += pair.Value;
                }
            }

            return modifier;
        }

        /// <summary>
        /// The extra output (a fraction) against a unit whose health is down to a bonus's
        /// required fraction or less.
        /// </summary>
        public FixedPointNumber GetWorkOutputBonusModifier(RTSBattleObject unit)
        {
            FixedPointNumber modifier = FixedPointNumber.Zero;
            if (unit == null)
            {
                return modifier;
            }

            for (int i = 0; i < mWorkOutputBonuses.Count; i++)
            {
                // Every threshold that is met counts. Example: bonuses of 0.1 at half health and
                // 0.3 at a quarter give 0.4 against a unit at 0.2 health, and 0.1 against one at
                // 0.4.
                if (unit.HitpointsFraction <= mWorkOutputBonuses[i].TargetRequiredHealthRemainingFraction)
                {
                    modifier += mWorkOutputBonuses[i].ModifierFraction;
                }
            }

            return modifier;
        }

        /// <summary>
        /// The fraction of damage of these types this card's unit ignores (0 to 1).
        /// </summary>
        public FixedPointNumber GetDamagePercentResistance(BitVector32 damageTypes)
        {
            FixedPointNumber total = FixedPointNumber.Zero;
            for (int bit = 0; bit < cDamageTypeCount; bit++)
            {
                if (damageTypes[bit])
                {
                    total += mPercentResistance[bit];
                }
            }

            // Example: resistances of 0.6 and 0.7 on two incoming types sum to 1.3 and are clamped
            // to 1; a negative sum becomes 0.
            return FixedPointNumber.Clamp(total, FixedPointNumber.Zero, FixedPointNumber.One);
        }

        /// <summary>
        /// The flat amount of damage of these types this card's unit ignores per hit.
        /// </summary>
        public FixedPointNumber GetDamageAmountResistance(BitVector32 damageTypes)
        {
            FixedPointNumber total = FixedPointNumber.Zero;
            for (int bit = 0; bit < cDamageTypeCount; bit++)
            {
                if (damageTypes[bit])
                {
                    total += mAmountResistance[bit];
                }
            }

            // Only floored at zero, so the flat amount has no upper limit.
            return FixedPointNumber.Max(FixedPointNumber.Zero, total);
        }

        public void HandleOnPreSpawn(RTSBattleObject unit)
        {
            // These spawn and death hooks do nothing for a card without a unit.
            if (UnitValues != null)
            {
                UnitValues.HandleOnPreSpawn(unit);
            }
        }

        public void HandleOnSpawn(RTSBattleObject unit)
        {
            if (UnitValues != null)
            {
                UnitValues.HandleOnSpawn(unit);
            }
        }

        public void HandleOnDeath(RTSBattleObject unit)
        {
            if (UnitValues != null)
            {
                UnitValues.HandleOnDeath(unit);
            }
        }

        private static void SetBit(ref BitVector32 bits, ProtoId id)
        {
            // Null ids and indexes outside 0 to 31 leave the bits unchanged.
            if (id.IsNotNull && id.Index >= 0 && id.Index < cDamageTypeCount)
            {
                bits[id.Index] = true;
            }
        }
    }
}
