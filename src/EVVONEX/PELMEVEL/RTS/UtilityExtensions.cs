/*
 * Extension helpers for the simulation: they map enums to stat and parameter types, apply effect
 * amounts under each relativity rule, read team-wide bonus modifiers, and check game timers. The
 * flags from GetSupportedRelativityTypeFlags line up with the cases each CalculateAmount overload
 * handles; for example, TimeSpan supports only Absolute and Assign.
 */
using EVVONEX;
using EVVONEX.Core;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using System;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
	public static class UtilityExtensions
	{
		/// <summary>
		/// Unknown damage-over-time kinds fall back to the plain DamageOverTime stat.
		/// </summary>
		public static UnitStatType ToUnitStatType(this DamageOverTimeType type)
		{
			switch(type)
			{
				case DamageOverTimeType.Damage: return UnitStatType.DamageOverTime;
				case DamageOverTimeType.Poison: return UnitStatType.PoisonOverTime;
				case DamageOverTimeType.Fire: return UnitStatType.FireOverTime;
				default: return UnitStatType.DamageOverTime;
			}
		}

		/// <summary>
		/// Throws InvalidOperationException for any parameter not listed here, so each new
		/// parameter needs a case.
		/// </summary>
		public static ProtoAbilityEffectParameterType GetParameterType(this ProtoAbilityEffectParameter param)
		{
			switch (param)
			{
				case ProtoAbilityEffectParameter.Amount:
				case ProtoAbilityEffectParameter.Radius:
				case ProtoAbilityEffectParameter.Chance:
				case ProtoAbilityEffectParameter.CritChance:
				case ProtoAbilityEffectParameter.CritModifier:
					return ProtoAbilityEffectParameterType.FixedPointNumber;
				case ProtoAbilityEffectParameter.Duration:
					return ProtoAbilityEffectParameterType.TimeSpan;
				case ProtoAbilityEffectParameter.Count:
					return ProtoAbilityEffectParameterType.Int;
			}
			throw new InvalidOperationException("Need to define what type the following parameter is: " + param);
		}

		/// <summary>
		/// Chance and CritChance never allow negative amounts. Other listed parameters allow them
		/// unless typed Boolean, and unlisted ones throw through GetParameterType.
		/// </summary>
		public static bool AllowsNegativeAmounts(this ProtoAbilityEffectParameter param)
		{
			switch(param)
			{
				case ProtoAbilityEffectParameter.Chance:
				case ProtoAbilityEffectParameter.CritChance:
					return false;
			}

			ProtoAbilityEffectParameterType type = GetParameterType(param);

			if(type == ProtoAbilityEffectParameterType.Boolean)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns a bit set indexed by relativity rule, following the labels in each case; an
		/// unlisted type gets no bits.
		/// </summary>
		public static BitVector32 GetSupportedRelativityTypeFlags(this ProtoAbilityEffectParameterType type)
		{
			BitVector32 flags = new BitVector32();

			switch (type)
			{
				case ProtoAbilityEffectParameterType.FixedPointNumber:
					// Absolute, BasePercent, Percent, Assign, BasePercentAssign
					flags.SetBits(0, 5);
					break;
				case ProtoAbilityEffectParameterType.TimeSpan:
					// Absolute, Assign
					flags[0] = flags[3] = true;
					break;
				case ProtoAbilityEffectParameterType.Int:
					// Absolute, BasePercent, Percent, Assign, BasePercentAssign
					flags.SetBits(0, 5);
					break;
				case ProtoAbilityEffectParameterType.Boolean:
					// Assign
					flags[3] = true;
					break;
			}
			return flags;
		}

		/// <summary>
		/// Only Minion and WallBreaker2 return true.
		/// </summary>
		public static bool RespectsPlayerOrders(this UnitAIType type)
		{
			switch(type)
			{
				case UnitAIType.Minion:
				case UnitAIType.WallBreaker2:
					return true;
			}
			return false;
		}

		/// <summary>
		/// Returns zero when the unit has no tags, there is no sim, or the team has no globals
		/// entry. Otherwise the team's globals, found by the team's bit index, supply the modifier.
		/// </summary>
		public static FixedPointNumber GetActiveModifier(this UnitTeamGlobalBonusType type, RTSBattleSim sim, UnitTagsData unitTags, Team team)
		{
			FixedPointNumber mod = FixedPointNumber.Zero;

			if ((unitTags.Tags.IsAllClear) || (sim == null))
			{
				return mod;
			}

			BattleSimTeamGlobals globals = sim.TeamGlobals[team.ToBitIndex()];
			if (globals == null)
			{
				return mod;
			}

			mod = globals.GetModifier(unitTags, type);

			return mod;
		}

		public static bool AllowsNegativeAmounts(this UnitStatType type)
		{
			// NOTE: Since all unitstats potentially contain object members now, none
			// of them can ever have negative amounts
			return false;
		}
		
		/// <summary>
		/// Applies amount to currentVal by rule, and invert undoes the forward result. With base
		/// 10, amount 1.5 and current 12, BasePercent adds 15-10=5 to give 17, and invert gives 7.
		/// Percent gives 18, and inverted it gives 12/1.5=8. Dividing by a zero amount yields zero,
		/// and an unhandled rule returns currentVal.
		/// </summary>
		public static FixedPointNumber CalculateAmount(this EffectRelativityType relativity, FixedPointNumber amount, FixedPointNumber baseVal, FixedPointNumber currentVal, bool invert = false)
		{
			switch (relativity)
			{
				case EffectRelativityType.Absolute:
					// Supports negative and positive amounts
					if (invert)
					{
						return currentVal - amount;
					}
					return currentVal + amount;
				case EffectRelativityType.BasePercent:
					// Supports negative and positive amounts
					FixedPointNumber mod = (baseVal * amount) - baseVal;
					if (invert)
					{
						return currentVal - mod;
					}
					return currentVal + mod;
				case EffectRelativityType.Percent:
					if (invert)
					{
						return (amount != FixedPointNumber.Zero) ? (currentVal/amount) : FixedPointNumber.Zero;
					}
					return currentVal * amount;
				case EffectRelativityType.Assign:
					return amount;
				case EffectRelativityType.BasePercentAssign:
					if (invert)
					{
						return (amount != FixedPointNumber.Zero) ? (baseVal/amount) : FixedPointNumber.Zero;
					}
					return baseVal * amount;
			}

			return currentVal;
		}

		/// <summary>
		/// Integer form of the same rules. Inverted divisions truncate; for example, Percent
		/// inverted with current 7 and amount 2 gives 3.
		/// </summary>
		public static int CalculateAmount(this EffectRelativityType relativity, int amount, int baseVal, int currentVal, bool invert = false)
		{
			switch (relativity)
			{
				case EffectRelativityType.Absolute:
					// Supports negative and positive amounts
					if (invert)
					{
						return currentVal - amount;
					}
					return currentVal + amount;
				case EffectRelativityType.BasePercent:
					// Supports negative and positive amounts
					int mod = (baseVal * amount) - baseVal;
					if (invert)
					{
						return currentVal - mod;
					}
					return currentVal + mod;
				case EffectRelativityType.Percent:
					if (invert)
					{
						return (amount != FixedPointNumber.Zero) ? (currentVal / amount) : 0;
					}
					return currentVal * amount;
				case EffectRelativityType.Assign:
					return amount;
				case EffectRelativityType.BasePercentAssign:
					if (invert)
					{
						return (amount != 0) ? (baseVal / amount) : 0;
					}
					return baseVal * amount;
			}

			return currentVal;
		}

		/// <summary>
		/// Only Absolute and Assign are handled, the two rules flagged for TimeSpan; any other rule
		/// leaves currentVal unchanged.
		/// </summary>
		public static TimeSpan CalculateAmount(this EffectRelativityType relativity, TimeSpan amount, TimeSpan baseVal, TimeSpan currentVal, bool invert = false)
		{
			switch (relativity)
			{
				case EffectRelativityType.Absolute:
					// Supports negative and positive amounts
					if (invert)
					{
						return currentVal - amount;
					}
					return currentVal + amount;
				case EffectRelativityType.Assign:
					return amount;
			}

			return currentVal;
		}

		public static bool GameTimerIsValid(this TimeSpan gameTime)
		{
			return (RTSSimulation.IsGameTimeValid(gameTime));
		}

		public static bool GameTimerIsInvalid(this TimeSpan gameTime)
		{
			return (RTSSimulation.IsGameTimeInvalid(gameTime));
		}

		/// <summary>
		/// An invalid timer never counts as finished, even when its value is at or before the
		/// current time.
		/// </summary>
		public static bool GameTimerHasFinished(this TimeSpan gameTime, TimeSpan currentGameTime)
		{
			return gameTime.GameTimerIsValid() && (gameTime <= currentGameTime);
		}

		/// <summary>
		/// Asserts and reports not finished when sim is null or does not use game time.
		/// </summary>
		public static bool GameTimerHasFinished(this TimeSpan gameTime, RTSSimulation sim)
		{
			if (sim == null)
			{
				BFDebug.Assert("sim != null");
				return false;
			}
			if (!sim.UsesGameTime)
			{
				BFDebug.Assert("sim.UsesGameTime: {0}", sim);
				return false;
			}
			return GameTimerHasFinished(gameTime, sim.CurrentGameTime);
		}
	}
}
