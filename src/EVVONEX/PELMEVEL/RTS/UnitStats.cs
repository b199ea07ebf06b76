/*
 * Keeps a unit's stat modifiers, hands out integer tokens for them, and works out each stat's
 * stacked value from the unit card's base values. Every add, change or remove updates a per-stat
 * cache and a bit flag, and reads use the cache only when the flag is set, clamped to the card's
 * limits. An optional copy-on-write mode swaps in fresh dictionaries before the first change. The
 * file also has two small structs that turn work speed and per-second output into a final rate and
 * output, and save them compactly.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS {
	/// <summary>
	/// Each instance belongs to one unit card's cached values, which give the base stats and the
	/// clamp limits.
	/// </summary>
	public sealed class UnitStatModifiers {
		public readonly TeamCardCachedValues UnitCardCachedValues;
		/// <summary>
		/// Only ever goes up, so a removed token is never issued again. The copy constructor
		/// carries it over so that later tokens keep counting from the source's value.
		/// </summary>
		private int mNextTokenId;
		/// <summary>
		/// One bit per UnitStatType, indexed by its int value. A set bit means
		/// mStackedModifierLookup holds a value for that stat.
		/// </summary>
		private BitVector32 mModifiedStats;
		private Dictionary<int, UnitStatModifier> mTokenToModifier;
		/// <summary>
		/// Holds unclamped stacked values. Clamping happens when the value is read, in
		/// LookupStackedModifier.
		/// </summary>
		private Dictionary<UnitStatType, FixedPointNumber> mStackedModifierLookup;

		public UnitStatModifiers(TeamCardCachedValues unitCardCachedValues) {
			this.UnitCardCachedValues = unitCardCachedValues;
			this.mNextTokenId = 0;
			this.mTokenToModifier = new Dictionary<int, UnitStatModifier>();
			this.mStackedModifierLookup = new Dictionary<UnitStatType, FixedPointNumber>(9, UnitStatModifier.TypeComparer);
			this.CopyOnWrite = false;
		}

		/// <summary>
		/// Copies the token counter so tokens issued after the copy never collide with tokens
		/// copied from the source. The bit vector is a struct and is copied by the field
		/// initializer semantics of assignment only if assigned; here it is assigned from the source.
		/// </summary>
		public UnitStatModifiers(UnitStatModifiers other)
		{
			this.UnitCardCachedValues = other.UnitCardCachedValues;
			this.mNextTokenId = other.mNextTokenId;
			this.mModifiedStats = other.mModifiedStats;
			this.CopyOnWrite = other.CopyOnWrite;
			this.CopyModData(other);
		}

		/// <summary>
		/// While true, the next change first replaces both dictionaries with fresh copies, so that
		/// any other holder of the old ones is not affected.
		/// </summary>
		public bool CopyOnWrite { get; set; }
		/// <summary>
		/// Becomes true once a copy-on-write copy has been made, and is never reset in this class.
		/// </summary>
		internal bool IsCopy {get; private set;}

		public BitVector32 ModifiedStats { get { return this.mModifiedStats; } }
		/// <summary>
		/// Lists the unclamped cached values, not the clamped results of GetValue.
		/// </summary>
		public Dictionary<UnitStatType, FixedPointNumber>.Enumerator ActiveModifiers { get { return this.mStackedModifierLookup.GetEnumerator(); } }

		private void CopyModData(UnitStatModifiers other)
		{
			this.mTokenToModifier = new Dictionary<int, UnitStatModifier>(other.mTokenToModifier);
			this.mStackedModifierLookup = new Dictionary<UnitStatType, FixedPointNumber>(other.mStackedModifierLookup, UnitStatModifier.TypeComparer);
		}

		public UnitStatModifiers Clone()
		{
			return new UnitStatModifiers(this);
		}

		/// <summary>
		/// Must run before any change to the dictionaries. It copies only once, because it turns
		/// CopyOnWrite off.
		/// </summary>
		private void PrepareForChange()
		{
			if(CopyOnWrite) {
				CopyModData(this);
				CopyOnWrite = false;
				IsCopy = true;
			}
		}

		private FixedPointNumber LookupStackedModifier(UnitStatType stat)
		{
			FixedPointNumber minMod, maxMod;
			bool hasMinMax = UnitCardCachedValues.UnitValues.GetUnitStatModLimits(stat, out minMod, out maxMod);
			// Indexing throws if the stat has no entry, so callers check the mModifiedStats bit
			// first.
			FixedPointNumber retVal = this.mStackedModifierLookup[stat];
			if (hasMinMax)
			{
				retVal = FixedPointNumber.Clamp(retVal, minMod, maxMod);
			}
			return retVal;
		}

		// returns false if invalid mod
		private bool AddModifierToStack(UnitStatModifier mod)
		{
			// A new modifier builds on the current stacked value when the stat is already
			// modified, and on the card's base otherwise.
			FixedPointNumber baseVal = GetBaseValue(UnitCardCachedValues, mod.StatType);
			FixedPointNumber currentValue = baseVal;
			if(this.mModifiedStats[(int)mod.StatType]) {
				currentValue = GetCurrentValue(mod.StatType);
			}

			FixedPointNumber finalValue = mod.Relativity.CalculateAmount(mod.Value, baseVal, currentValue, false);

			// A result below zero is rejected unless the stat allows negatives, and nothing is
			// stored in that case.
			if(finalValue < FixedPointNumber.Zero && !mod.StatType.AllowsNegativeAmounts()) {
				return false;
			}

			this.mModifiedStats[(int)mod.StatType] = true;
			this.mStackedModifierLookup[mod.StatType] = finalValue;
			return true;
		}

		/// <summary>
		/// Each matching modifier builds on the result of the previous one, so all of them stack.
		/// Returns how many modifiers still target the stat.
		/// </summary>
		private int RecalculateStackedModifiers(UnitStatType modifiedStat, FixedPointNumber baseVal, FixedPointNumber currentVal)
		{
			int retVal = 0;
			FixedPointNumber mod = FixedPointNumber.Zero;
			foreach (KeyValuePair<int, UnitStatModifier> keyValuePair in this.mTokenToModifier) {
				UnitStatModifier m = keyValuePair.Value;
				if (m.StatType != modifiedStat) { continue; }

				mod = m.Relativity.CalculateAmount(m.Value, baseVal, currentVal, false);
				currentVal = mod;
				retVal++;
			}

			// With no modifiers left, an unmodified stat returns early. A modified one loses its
			// bit and its cached entry, so reads fall back to the base value.
			if (retVal == 0) {
				if(!this.mModifiedStats[(int)modifiedStat]) {
					return 0;
				}

				this.mModifiedStats[(int)modifiedStat] = false;
				this.mStackedModifierLookup.Remove(modifiedStat);
			}
			else {
				this.mModifiedStats[(int)modifiedStat] = true;
				this.mStackedModifierLookup[modifiedStat] = mod;
			}

			return retVal;
		}

		/// <summary>
		/// Rebuilds the stat from its base value through every remaining modifier.
		/// </summary>
		private int RecalculateStackedModifiers(UnitStatType modifiedStat)
		{
			FixedPointNumber selfVal = GetBaseValue(UnitCardCachedValues, modifiedStat);
			return this.RecalculateStackedModifiers(modifiedStat, selfVal, selfVal);
		}

		public int AddModifier(UnitStatModifier modifier)
		{
			PrepareForChange();
			// A rejected modifier returns -1 and uses up no token.
			if(!AddModifierToStack(modifier)) {
				return -1;
			}

			int token = this.mNextTokenId++;
			this.mTokenToModifier.Add(token, modifier);
			return token;
		}

		public bool RemoveModifier(int modifierToken)
		{
			UnitStatModifier currentModifier;
			if(!this.mTokenToModifier.TryGetValue(modifierToken, out currentModifier)) {
				BFDebug.Assert("Tried to remove mod #{0} on a {1} when the mod wasn't defined", modifierToken,
					this.UnitCardCachedValues.Card.CardProto.Name);
				return false;
			}

			// The copy-on-write step comes after the lookup, so a failed removal never triggers a
			// copy.
			PrepareForChange();
			this.mTokenToModifier.Remove(modifierToken);
			RecalculateStackedModifiers(currentModifier.StatType);
			return true;
		}

		/// <summary>
		/// Fills currentModifier and returns true only when the token exists.
		/// </summary>
		public bool GetModifier(int modifierToken, ref UnitStatModifier currentModifier)
		{
			if (!this.mTokenToModifier.TryGetValue(modifierToken, out currentModifier)) {
				return false;
			}

			return true;
		}

		public bool ChangeModifier(int modifierToken, UnitStatModifier newModifier)
		{
			UnitStatModifier currentModifier;
			if(!this.mTokenToModifier.TryGetValue(modifierToken, out currentModifier)) {
				BFDebug.Assert("Tried to change mod #{0} ({1}) on {2} when the mod wasn't defined", modifierToken, newModifier.StatType,
					this.UnitCardCachedValues.Card.CardProto.Name);
				return false;
			}

			// A modifier may not change which stat it targets. That would leave the old stat's
			// cached value out of date.
			if(currentModifier.StatType != newModifier.StatType) {
				BFDebug.Assert("currentModifier.StatType == newModifier.StatType: {0} != {1}", currentModifier.StatType, newModifier.StatType);
				return false;
			}

			PrepareForChange();
			this.mTokenToModifier[modifierToken] = newModifier;
			this.mModifiedStats[(int)newModifier.StatType] = true;
			// The stacked value is recalculated from all modifiers on the same stat.
			RecalculateStackedModifiers(newModifier.StatType);
			return true;
		}

		public void Clear(bool ignoreCopyOnWrite = false) {
			// With ignoreCopyOnWrite true, the current dictionaries are cleared in place even
			// while CopyOnWrite is set.
			if(!ignoreCopyOnWrite) {
				PrepareForChange();
			}
			this.mModifiedStats.Clear();
			this.mTokenToModifier.Clear();
			this.mStackedModifierLookup.Clear();
		}

		/// <summary>
		/// Returns the value of a unit's stat modified by all its modifiers
		/// </summary>
		public FixedPointNumber GetValue(RTSBattleObject obj, UnitStatType stat) {
			// Returns -1 as a sentinel when obj is null. Otherwise obj is not used.
			if(obj == null) {
				BFDebug.Assert("obj != null");
				return FixedPointNumber.NegativeOne;
			}

			// Unmodified stats come straight from the card's base value. Modified ones come from
			// the cache, clamped.
			if(!this.mModifiedStats[(int)stat]) {
				return GetBaseValue(this.UnitCardCachedValues, stat);
			}

			return LookupStackedModifier(stat);
		}

		public bool IsModified(RTSBattleObject obj, UnitStatType stat)
		{
			return this.mModifiedStats[(int)stat];
		}

		/// <summary>
		/// Base values by stat: the multiplier-like stats DefenseMod, SpeedMod and
		/// ApplyElementChance start at 1, AttackMod and the over-time stats start at 0, and
		/// Hitpoints and ManaReward come from the card. Returns -1 for a null card or a stat not
		/// listed.
		/// </summary>
		public static FixedPointNumber GetBaseValue(TeamCardCachedValues unitCardValues, UnitStatType stat)
		{
			if (unitCardValues == null) {
				BFDebug.Assert("unitCardValues != null");
				return FixedPointNumber.NegativeOne;
			}

			switch (stat)
			{
				case UnitStatType.ManaReward:
					return unitCardValues.UnitValues.ManaReward;
				case UnitStatType.Hitpoints:
					return unitCardValues.UnitValues.MaxHP;
				case UnitStatType.DefenseMod:
					return FixedPointNumber.One;
				case UnitStatType.SpeedMod:
					return FixedPointNumber.One;
				case UnitStatType.AttackMod:
					return FixedPointNumber.Zero;
				case UnitStatType.ApplyElementChance:
					return FixedPointNumber.One;
				case UnitStatType.DamageOverTime:
				case UnitStatType.PoisonOverTime:
				case UnitStatType.FireOverTime:
					return FixedPointNumber.Zero;

				default:
					BFDebug.Assert("Unreachable: {0}", stat);
					return FixedPointNumber.NegativeOne;
			}
		}

		/// <summary>
		/// Same result as GetValue without the object check: the clamped cached value if modified,
		/// otherwise the same defaults as GetBaseValue.
		/// </summary>
		public FixedPointNumber GetCurrentValue(UnitStatType stat)
		{
			if (this.mModifiedStats[(int)stat]) {
				return LookupStackedModifier(stat);
			}

			switch (stat)
			{
				case UnitStatType.Hitpoints:
					return UnitCardCachedValues.UnitValues.MaxHP;
				case UnitStatType.DefenseMod:
					return FixedPointNumber.One;
				case UnitStatType.SpeedMod:
					return FixedPointNumber.One;
				case UnitStatType.AttackMod:
					return FixedPointNumber.Zero;
				case UnitStatType.DamageOverTime:
				case UnitStatType.PoisonOverTime:
				case UnitStatType.FireOverTime:
					return FixedPointNumber.Zero;
				case UnitStatType.ApplyElementChance:
					return FixedPointNumber.One;
				case UnitStatType.ManaReward:
					return UnitCardCachedValues.UnitValues.ManaReward;
				default:
					BFDebug.Assert("Unreachable: {0}", stat);
					return FixedPointNumber.NegativeOne;
			}
		}
	}

	/// <summary>
	/// The final rate after the rate modifier, and the output for that rate.
	/// </summary>
	public struct WorkRateOutput {
		public FixedPointNumber Rate;
		public FixedPointNumber RateMod;
		public FixedPointNumber Output;

		public WorkRateOutput(WorkRateValues input, FixedPointNumber rateMod)
		{
			this.Rate = input.WorkSpeed;
			this.RateMod = rateMod;
			// Example: WorkSpeed 2, WorkOutputPerSec 5, WorkOutputModifier 1 and rateMod 1.5 give
			// Rate 3 and Output 5*1*3 = 15.
			this.Output = input.WorkOutputPerSec*input.WorkOutputModifier;
			ComputeFinalRateAndOutput();
		}

		/// <summary>
		/// RateMod is 1, so IsRateModified is false. Rate and Output keep their default values.
		/// </summary>
		public static WorkRateOutput Empty
		{
			get {
				return new WorkRateOutput {
					RateMod = FixedPointNumber.One
				};
			}
		}

		public TimeSpan RateTimeSpan => Core.Time.TimeUtils.ToTimeSpan(Rate);

		public bool IsRateModified => RateMod != FixedPointNumber.One;

		private void ComputeFinalRateAndOutput() {
			// The multiply is skipped when RateMod is 1, which gives the same result.
			if(IsRateModified) { Rate *= RateMod; }
			Output *= Rate;
		}
	}

	/// <summary>
	/// Base work values. Save writes WorkOutputModifier only when it differs from 1.
	/// </summary>
	public struct WorkRateValues : IStreamSerializable {

		public FixedPointNumber WorkSpeed;
		public FixedPointNumber WorkOutputPerSec;
		public FixedPointNumber WorkOutputModifier;  // for one time rewards, this might be a flat modifer per work instead of a time-based one

		public static WorkRateValues Empty
		{
			get {
				return new WorkRateValues{WorkOutputModifier = FixedPointNumber.One};
			}
		}

		public void Save(System.IO.BinaryWriter writer) {
			writer.Write<FixedPointNumber>(this.WorkSpeed);
			writer.Write<FixedPointNumber>(this.WorkOutputPerSec);
			// A flag written before the optional value tells Load whether to read it.
			bool hasCustomWorkOutputModifier = this.WorkOutputModifier != FixedPointNumber.One;
			writer.Write(hasCustomWorkOutputModifier);
			if(hasCustomWorkOutputModifier) {
				writer.Write<FixedPointNumber>(this.WorkOutputModifier);
			}
		}

		public void Load(System.IO.BinaryReader reader) {
			this.WorkSpeed = reader.Read<FixedPointNumber>(default(FixedPointNumber));
			this.WorkOutputPerSec = reader.Read<FixedPointNumber>(default(FixedPointNumber));
			bool hasCustomWorkOutputModifier = reader.ReadBoolean();
			if(hasCustomWorkOutputModifier) {
				this.WorkOutputModifier = reader.Read<FixedPointNumber>(default(FixedPointNumber));
			} else {
				// An absent modifier comes back as 1, so saving and loading keeps the value.
				this.WorkOutputModifier = FixedPointNumber.One;
			}
		}

		public TimeSpan WorkSpeedTimeSpan => Core.Time.TimeUtils.ToTimeSpan(WorkSpeed);

		/// <summary>
		/// Scales WorkSpeed by workSpeedMod and multiplies the per-second output by the resulting
		/// rate. See WorkRateOutput.
		/// </summary>
		public WorkRateOutput GetOutput(FixedPointNumber workSpeedMod)
		{
			WorkRateOutput retVal = new WorkRateOutput(this, workSpeedMod);

			return retVal;
		}

		public WorkRateOutput DefaultOutput => GetOutput(FixedPointNumber.One);
	}
}
