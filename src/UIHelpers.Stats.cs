using System;
using System.Collections.Generic;
using System.Globalization;
using EVVONEX.Anvil;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using UnityEngine;
using UnityEngine.UI;

public static partial class UIHelpers
{
    /// <summary>
    /// One stat row of a card: its label, the value now and, for an upgrade, the value after it.
    /// </summary>
    public sealed class StatData
    {
        /// <summary>The stat's name, the key of its display data (ProtoStatUX).</summary>
        public string Stat;
        public string Header;
        public string Icon;
        public string Value;
        /// <summary>The value after the upgrade; null when no upgrade is shown.</summary>
        public string NextValue;
        /// <summary>The upgrade changes the value.</summary>
        public bool Changed;
        /// <summary>The row is part of an upgrade being made, so a changed value glows.</summary>
        public bool IsUpgrade;
        public RuntimeCardReference CardRef;
    }

    /// <summary>
    /// A unit card's stats (health first, then damage, armour, range and speed), from one level
    /// and, when to is not null, to another. A building standing at position (not zero) shows its
    /// health as it is in battle, with the buffs of the town around it.
    /// </summary>
    public static List<StatData> GetUnitCardReferenceStats(RuntimeCardReference from, RuntimeCardReference to, FVector2 position, bool isUpgrade = false)
    {
        ProtoUnit unit = from.ProtoUnit;
        ProtoUnit next = to.IsNotNull ? to.ProtoUnit : null;
        List<StatData> stats = new List<StatData>();
        if (unit == null)
        {
            return stats;
        }

        FixedPointNumber health = from.MaxHP;
        RTSBattleObject placed = position != FVector2.Zero ? FindDefenderAt(position) : null;
        if (placed != null)
        {
            health = placed.StatModifiers.GetValue(placed, UnitStatType.Hitpoints);
        }

        FixedPointNumber minRange, maxRange, nextMin, nextMax = FixedPointNumber.Zero;
        unit.GetAttackRange(out minRange, out maxRange);
        if (next != null)
        {
            next.GetAttackRange(out nextMin, out nextMax);
        }

        AddStat(stats, "HP", from, to, health, next != null ? to.MaxHP : health, isUpgrade, true);
        AddStat(stats, "DPS", from, to, from.DamagePerSecond, next != null ? to.DamagePerSecond : from.DamagePerSecond, isUpgrade, false);
        AddStat(stats, "Armor", from, to, unit.Armor, next != null ? next.Armor : unit.Armor, isUpgrade, false);
        AddStat(stats, "Range", from, to, maxRange, next != null ? nextMax : maxRange, isUpgrade, false);
        AddStat(stats, "MoveSpeed", from, to, unit.MoveSpeed, next != null ? next.MoveSpeed : unit.MoveSpeed, isUpgrade, false);
        return stats;
    }

    /// <summary>
    /// A spell card's stats: its effect amount and duration, range, cooldown and mana cost.
    /// </summary>
    public static List<StatData> GetSpellCardStats(RuntimeCardReference from, RuntimeCardReference to, bool isUpgrade = false)
    {
        ProtoSpell spell = from.ProtoSpell;
        ProtoSpell next = to.IsNotNull ? to.ProtoSpell : null;
        List<StatData> stats = new List<StatData>();
        if (spell == null)
        {
            return stats;
        }

        ProtoSpell after = next ?? spell;
        AddStat(stats, "Damage", from, to, spell.EffectAmount, after.EffectAmount, isUpgrade, false);
        AddStat(stats, "Duration", from, to, spell.EffectDuration, after.EffectDuration, isUpgrade, false);
        AddStat(stats, "Range", from, to, spell.MaxRange, after.MaxRange, isUpgrade, false);
        AddStat(stats, "Cooldown", from, to, (FixedPointNumber)spell.Cooldown.TotalSeconds, (FixedPointNumber)after.Cooldown.TotalSeconds, isUpgrade, false);
        AddStat(stats, "ManaCost", from, to, spell.DefaultManaCost, after.DefaultManaCost, isUpgrade, false);
        return stats;
    }

    /// <summary>
    /// What a temple level gives (the card's stars are the temple level): battle mana and deck
    /// size, and unless basicOnly (the first steps of the game) consumable slots, the building and
    /// expansion limits, interior walls and the town's mana.
    /// </summary>
    public static List<StatData> GetTempleStats(RuntimeCardReference from, RuntimeCardReference to, bool basicOnly = false, bool isUpgrade = false)
    {
        List<StatData> stats = new List<StatData>();
        ProtoTempleLevel level = ProtoTempleLevel.GetLevel(from.Stars);
        if (level == null)
        {
            return stats;
        }

        ProtoTempleLevel next = to.IsNotNull ? ProtoTempleLevel.GetLevel(to.Stars) : null;
        ProtoTempleLevel after = next ?? level;
        AddStat(stats, "BattleMana", from, to, level.ManaAvailableInBattle, after.ManaAvailableInBattle, isUpgrade, true);
        AddStat(stats, "DeckSize", from, to, level.NumberOfCardsInDeck, after.NumberOfCardsInDeck, isUpgrade, true);
        if (!basicOnly)
        {
            AddStat(stats, "ConsumableSlots", from, to, level.NumberOfConsumableCardsInHand, after.NumberOfConsumableCardsInHand, isUpgrade, false);
            AddStat(stats, "BuildingLimit", from, to, level.BuildingLimit, after.BuildingLimit, isUpgrade, false);
            AddStat(stats, "Expansions", from, to, level.ExpansionLimit, after.ExpansionLimit, isUpgrade, false);
            AddStat(stats, "InteriorWalls", from, to, level.InteriorWallCap, after.InteriorWallCap, isUpgrade, false);
            AddStat(stats, "BuilderMana", from, to, level.ManaAvailableInBuilder, after.ManaAvailableInBuilder, isUpgrade, false);
        }
        return stats;
    }

    /// <summary>Fills a stat row from its data.</summary>
    public static void OnShowUnitInfoStatObject(UnitInfoStatObject statObject, StatData data)
    {
        statObject.cardRef = data.CardRef;
        statObject.StatHeader.SetText(data.Header);
        statObject.StatDesc.SetText(data.Value);
        if (statObject.StatDesc2 != null)
        {
            statObject.StatDesc2.gameObject.SetActive(data.NextValue != null);
            statObject.StatDesc2.SetText(data.NextValue ?? string.Empty);
        }
        if (statObject.UpgradedGlow != null)
        {
            statObject.UpgradedGlow.SetActive(data.IsUpgrade && data.Changed);
        }
        if (statObject.ResourceImage != null)
        {
            bool hasIcon = !string.IsNullOrEmpty(data.Icon);
            statObject.ResourceImage.gameObject.SetActive(hasIcon);
            if (hasIcon)
            {
                statObject.ResourceImage.sprite = UIManager.GetUISpriteByName(data.Icon);
            }
        }
        if (statObject.StatPanel != null)
        {
            statObject.StatPanel.SetActive(true);
        }
        if (statObject.EmptyPanel != null)
        {
            statObject.EmptyPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Shows a unit card's stat rows (from one level to another when to is not null) in the
    /// container, made from the prefab; rows lists them (a new list when null) and is returned.
    /// skip leaves out the first stats and limit (above 0) shows at most that many. With
    /// showDamageTypes the damage types the unit deals fill damageTypesPanel, one icon each. With
    /// applyPositionBuffs the building standing at position shows its buffed health.
    /// </summary>
    public static List<Transform> SetupStatsForCardUpgrade(RuntimeCardReference from, Transform container, GameObject prefab, RuntimeCardReference to, FVector2 position, List<Transform> rows = null, bool isUpgrade = false, int skip = 0, int limit = 0, bool showDamageTypes = false, Transform damageTypesPanel = null, GameObject damageTypePrefab = null, bool applyPositionBuffs = false)
    {
        List<StatData> stats = GetUnitCardReferenceStats(from, to, applyPositionBuffs ? position : FVector2.Zero, isUpgrade);
        rows = ShowStats(stats, container, prefab, rows, skip, limit);

        if (showDamageTypes && damageTypesPanel != null && damageTypePrefab != null)
        {
            ProtoUnit unit = to.IsNotNull && to.ProtoUnit != null ? to.ProtoUnit : from.ProtoUnit;
            List<ProtoDamageType> types = new List<ProtoDamageType>();
            if (unit != null)
            {
                types.AddRange(unit.DamageTypes.GetProtosEnumerator<ProtoDamageType>());
            }
            SetupContainer<Image, ProtoDamageType>(damageTypePrefab, damageTypesPanel.gameObject, types, (icon, type) =>
            {
                icon.sprite = UIManager.GetUISpriteByName(type.Icon);
            });
        }
        return rows;
    }

    /// <summary>
    /// SetupStatsForCardUpgrade for a spell card's stats (no damage types); onlyChanged shows just
    /// the stats the upgrade changes.
    /// </summary>
    public static List<Transform> SetupStatsForSpellCardUpgrade(RuntimeCardReference from, Transform container, GameObject prefab, RuntimeCardReference to = default(RuntimeCardReference), List<Transform> rows = null, bool isUpgrade = false, int skip = 0, int limit = 0, bool onlyChanged = false)
    {
        List<StatData> stats = GetSpellCardStats(from, to, isUpgrade);
        if (onlyChanged)
        {
            stats.RemoveAll(stat => !stat.Changed);
        }
        return ShowStats(stats, container, prefab, rows, skip, limit);
    }

    private static List<Transform> ShowStats(List<StatData> stats, Transform container, GameObject prefab, List<Transform> rows, int skip, int limit)
    {
        int first = Math.Min(Math.Max(skip, 0), stats.Count);
        int count = stats.Count - first;
        if (limit > 0 && limit < count)
        {
            count = limit;
        }

        if (rows == null)
        {
            rows = new List<Transform>();
        }
        rows.AddRange(SetupContainer<UnitInfoStatObject, StatData>(prefab, container.gameObject, stats.GetRange(first, count), OnShowUnitInfoStatObject));
        return rows;
    }

    /// <summary>
    /// Adds a stat row unless its display data hides values this small (keep rows are always
    /// shown). The row shows the next value only when to is a card.
    /// </summary>
    private static void AddStat(List<StatData> stats, string stat, RuntimeCardReference from, RuntimeCardReference to, FixedPointNumber value, FixedPointNumber nextValue, bool isUpgrade, bool keep)
    {
        ProtoStatUX ux = ProtoStatUX.GetStatUX(stat, from.CardProto);
        FixedPointNumber hiddenUnder = ux != null ? ux.HiddenUnderValue : FixedPointNumber.Zero;
        if (!keep && (value <= hiddenUnder && nextValue <= hiddenUnder))
        {
            return;
        }

        stats.Add(new StatData
        {
            Stat = stat,
            Header = ux != null ? (string)ux.FriendlyName : (string)RTSData.LocString(stat),
            Icon = ux != null ? ux.Icon : string.Empty,
            Value = FormatStat(ux, value),
            NextValue = to.IsNotNull ? FormatStat(ux, nextValue) : null,
            Changed = to.IsNotNull && nextValue != value,
            IsUpgrade = isUpgrade,
            CardRef = from,
        });
    }

    /// <summary>The number in the stat's number format, placed in its text format ("{0}%").</summary>
    private static string FormatStat(ProtoStatUX ux, FixedPointNumber value)
    {
        string number = ux != null && !string.IsNullOrEmpty(ux.Format)
            ? value.ToDouble().ToString(ux.Format, CultureInfo.InvariantCulture)
            : value.ToString();
        return ux != null && !string.IsNullOrEmpty(ux.ToStringFormat) ? string.Format(ux.ToStringFormat, number) : number;
    }

    /// <summary>The defending unit standing at a position in the town's emulated battle, if any.</summary>
    private static RTSBattleObject FindDefenderAt(FVector2 position)
    {
        RTSBattleSim sim = Anvil.UxManager != null ? Anvil.UxManager.EmulatedBattleSim : null;
        if (sim == null)
        {
            return null;
        }

        foreach (RTSBattleObject unit in sim.DefenderUnits)
        {
            if (unit.Position == position)
            {
                return unit;
            }
        }
        return null;
    }
}
