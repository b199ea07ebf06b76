/*
 * Holds a unit's per-battle stats that skill effects adjust before spawn, plus two unit orders
 * that walk grid paths. CachedUnitValues receives Apply calls from skill effects and keeps boolean
 * properties in bit vectors and per-stat minimums in an array created on first use. On spawn it
 * pushes its stored team-wide bonuses into the team's globals, and on death it makes the matching
 * call to withdraw them. MoveWithPathOrder and MoveWithSharedPathOrder are built by static Create
 * methods that configure the simulation's shared grid pather. They need PostInitialize before
 * updates so that path registration or shared-path user counts are recorded, and Dispose undoes
 * that work only when post-initialization happened.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{

//////////////////////////////////////////////////////////////////////////////

/// <summary>
///		This stores raw values and modified values for a battle.
///		It's more performant to precalculate these on spawn rather than on-demand.
/// </summary>
public sealed class CachedUnitValues
{
	/// <summary>
	/// The cast value of each member indexes mFlags, so IsBrieflyInvisible reads bit 0 and
	/// CanShatterTargets reads bit 1; reordering members would move existing flags to other bits.
	/// </summary>
	private enum Flags
	{
		IsBrieflyInvisible,
		CanShatterTargets,
	}

	private BitVector32 mFlags = default;
	/// <summary>
	/// Bit i is set when mUnitStatModMinimums[i] holds a minimum from a skill. GetUnitStatModLimits
	/// reads this bit rather than the array, so an unset entry, which holds the default zero, is
	/// not mistaken for a real minimum of zero.
	/// </summary>
	private BitVector32 mUnitStatModMinimumsActive = default;

	/// <summary>
	/// Indexed by the cast stun type from a StunEffectImmunity property; a set bit marks immunity
	/// to that type.
	/// </summary>
	public BitVector32 StunEffectTypeImmunities = default;
	public BitVector32 DamageOverTimeTypeImmunities = default;
	public DamageKeywordToModifierTable DamageTypeResistances;
	public WorkRateValues WorkRate;
	public WorkRateOutput DefaultWorkOutput;
	public FixedPointNumber Damage;
	public FixedPointNumber MaxHP;
	public FixedPointNumber MoveSpeed;
	public FixedPointNumber ManaReward;
	
	/// <summary>
	/// Both first-hit multipliers start at One, the neutral factor, and a later Apply overwrites
	/// the earlier value instead of multiplying into it.
	/// </summary>
	public FixedPointNumber FirstReceiveDamageBonusMultiplier = FixedPointNumber.One;
	public FixedPointNumber FirstAttackBonusMultiplier = FixedPointNumber.One;
	
	public FixedPointNumber StartingArmor;
	
	/// <summary>
	/// Created only on the first stat minimum, so units without SetUnitStatModLimits effects carry
	/// no array. An entry is meaningful only where the matching bit in mUnitStatModMinimumsActive
	/// is set.
	/// </summary>
	private FixedPointNumber[] mUnitStatModMinimums = null;
	
	public UnitChargingBonusData ChargeBonus;
	public UnitTargetRetentionBonusData TargetRetentionBonus;
	/// <summary>
	/// Filled by SetAlliedUnitPropertyBonus effects and null until the first one. A duplicate
	/// effect is added twice and so is handed to the team globals twice.
	/// </summary>
	private List<UnitTeamGlobalBonusData> mTeamGlobalBonuses = null;

	/// <summary>
	/// Damage over time types cleared on spawn.
	/// </summary>
	public BitVector32 DamageOverTimeTypesCleared = default;

	/////////////////////////////////////////////////////////////////////

	/// <summary>
	/// A unit becomes briefly invisible on spawn.
	/// </summary>
	public bool IsBrieflyInvisible
	{
		get { return mFlags[(int) Flags.IsBrieflyInvisible]; }
		private set { mFlags[(int) Flags.IsBrieflyInvisible] = value; }
	}
	
	/// <summary>
	/// This unit can shatter its targets (pierce and explosive).
	/// </summary>
	public bool CanShatterTargets
	{
		get { return mFlags[(int) Flags.CanShatterTargets]; }
		private set { mFlags[(int) Flags.CanShatterTargets] = value; }
	}

	/// <summary>
	/// This unit can use charging bonus.
	/// </summary>
	public bool HasChargeBonus
	{
		// A charge bonus counts as present only when its activation distance is non-zero, so the
		// default struct means no bonus.
		get { return ChargeBonus.ActivationDistance.IsNotZero; }
	}

	/// <summary>
	/// This unit is a target retention unit.
	/// </summary>
	public bool HasTargetRetentionBonus
	{
		// Likewise, a default retention bonus with a hit count of zero or less counts as absent.
		get { return TargetRetentionBonus.ActivationHitCount > 0; }
	}
	
	/// <summary>
	/// This unit is a mercenary unit.
	/// </summary>
	public bool MercenaryBehavior { get; private set; }

	/// <summary>
	/// Applies this character's skill type to this unit object if possible.
	/// </summary>
	public void Apply(ProtoSkillEffectUnitEnableProperty effect)
	{
		// Each case only sets a flag or bit to true, except stat limits, which overwrite the
		// stored minimum. Nothing here clears a flag, so applying the same property twice gives
		// the same result as once.
		switch (effect.Property)
		{
			case UnitSkillPropertyType.ClearsDamageOverTime:
				DamageOverTimeTypesCleared[0] = true;
				break;
			case UnitSkillPropertyType.ClearsPoisonOverTime:
				DamageOverTimeTypesCleared[1] = true;
				break;
			case UnitSkillPropertyType.IsBrieflyInvisible:
				IsBrieflyInvisible = true;
				break;
			case UnitSkillPropertyType.CanShatterTargets:
				CanShatterTargets = true;
				break;
			case UnitSkillPropertyType.CannotTakeDamageOverTime:
				DamageOverTimeTypeImmunities[(int) effect.CannotTakeDotType] = true;
				break;
			case UnitSkillPropertyType.SetUnitStatModLimits:
				ApplyUnitStatModLimit(effect);
				break;
			case UnitSkillPropertyType.StunEffectImmunity:
				StunEffectTypeImmunities[(int) effect.StunTypeImmunity] = true;
				break;
			case UnitSkillPropertyType.MercenaryBehavior:
				MercenaryBehavior = true;
				break;
			default:
				break;
		}
	}

	public void Apply(ProtoSkillEffectUnitSetChargingBonus effect)
	{
		/* Hard break "limitation": units with 0 move speed can't
		 * have charging bonus. */
		if(MoveSpeed.IsZero)
			return;
		// This line is reached only when MoveSpeed is non-zero, so MoveSpeed must hold its final
		// value before this effect is applied. An effect applied while the speed is still zero is
		// dropped, and nothing applies it again later.
		ChargeBonus = effect.Bonus;
	}

	public void Apply(ProtoSkillEffectUnitSetFirstReceiveDamageBonus effect)
	{
		FirstReceiveDamageBonusMultiplier = effect.BonusMultiplier;
	}

	public void Apply(ProtoSkillEffectUnitSetFirstAttackBonus effect)
	{
		FirstAttackBonusMultiplier = effect.BonusMultiplier;
	}
	
	public void Apply(ProtoSkillEffectUnitSetTargetRetentionBonus effect)
	{
		TargetRetentionBonus = effect.Bonus;
	}

	public void Apply(ProtoSkillEffectUnitSetAlliedUnitPropertyBonus effect)
	{
		if(mTeamGlobalBonuses == null)
			mTeamGlobalBonuses = new List<UnitTeamGlobalBonusData>();
		
		// Nothing reaches the team yet; the list is pushed into the team globals at spawn by
		// ApplyTeamGlobalBonuses.
		mTeamGlobalBonuses.Add(effect.Bonus);
	}
	
	private void ApplyUnitStatModLimit(ProtoSkillEffectUnitEnableProperty effect)
	{
		// FixedPointNumber.MinValue acts as a "no minimum" marker, so such an effect leaves both
		// the array and the active bit untouched.
		if(effect.StatMinimum != FixedPointNumber.MinValue)
		{
			if(mUnitStatModMinimums == null)
				mUnitStatModMinimums = new FixedPointNumber[9];
			
			// The value and its active bit are written together so they stay in step. A second
			// effect for the same stat replaces the earlier minimum.
			mUnitStatModMinimums[(int) effect.StatType] = effect.StatMinimum;
			mUnitStatModMinimumsActive[(int) effect.StatType] = true;
		}
	}

	internal void HandleOnPreSpawn(RTSBattleObject unit)
	{
		// Copies the cached flag onto the spawning object. A false flag leaves the object's own
		// value unchanged.
		if(IsBrieflyInvisible)
		{
			unit.IsBrieflyInvisible = true;
		}
	}

	internal void HandleOnSpawn(RTSBattleObject unit)
	{
		// Passes true to add this unit's bonuses to its team. HandleOnDeath calls the same routine
		// with false over the same list, pairing each spawn-time call with a death-time one.
		ApplyTeamGlobalBonuses(unit, true);
	}

	internal void HandleOnDeath(RTSBattleObject unit)
	{
		ApplyTeamGlobalBonuses(unit, false);
	}
	
	private void ApplyTeamGlobalBonuses(RTSBattleObject unit, bool apply)
	{
		if(mTeamGlobalBonuses == null)
			return;
		
		RTSBattleSim sim = unit.mSimulation;
		// Team globals are looked up by the team's bit index. When there is no entry, the bonuses
		// are skipped on both spawn and death.
		BattleSimTeamGlobals teamGlobals = sim.TeamGlobals[unit.Team.ToBitIndex()];
		if(teamGlobals == null)
			return;
		
		foreach(var bonus in mTeamGlobalBonuses)
		{
			teamGlobals.ApplyModifier(bonus, apply);
		}
	}
	
	public bool GetUnitStatModLimits(UnitStatType statType, out FixedPointNumber min, out FixedPointNumber max)
	{
		// The active bit decides, not the array, because the array may be null or may hold a
		// default zero for stats that were never limited.
		bool hasMin = mUnitStatModMinimumsActive[(int) statType];
		if(hasMin)
		{
			min = mUnitStatModMinimums[(int) statType];
		}
		else
		{
			// Without a skill minimum, the floor is MinValue for stats that allow negative amounts
			// and Zero for the rest, yet the method still returns false in that case.
			min = statType.AllowsNegativeAmounts() ? FixedPointNumber.MinValue : FixedPointNumber.Zero;
		}

		// No source sets a maximum here, so max is always MaxValue and the return value depends on
		// hasMin alone.
		bool hasMax = false;
		max = FixedPointNumber.MaxValue;

		return hasMin || hasMax;
	}
}

//////////////////////////////////////////////////////////////////////////////

/// <summary>
///		Makes a unit move to a destination using a path.
/// </summary>
/// <remarks>
///		This order is based on code taken from RTS/SimObjects/BattleObject.cs
///		in Final Alliance.
///	</remarks>
public sealed class MoveWithPathOrder : UnitOrder
{
	/// <summary>
	///		Underlying destination path.
	/// </summary>
	public GridPath Path;
	
	/////////////////////////////////////////////////////////////////////

	private MoveWithPathOrder()
		: base()
	{
		// Created in the private constructor, so every construction path, the factories included,
		// has a follower ready before PostInitialize.
		mPathFollower = new GridPathFollower();
	}

	public MoveWithPathOrder(RTSBattleObject unit, RTSBattleObject target, GridPath reachablePath, bool delayPostInit = false)
		: this()
	{
		// If execution continues past the assertion with a null path, the null check below skips
		// PostInitialize.
		if(reachablePath == null) BFDebug.Assert("reachablePath != null");

		Unit = unit;
		// Location comes from the target's center point, not from the end of the path.
		Location = target.CenterPoint;
		Sim = unit.mSimulation;
		Path = reachablePath;

		// delayPostInit lets the caller defer registration; the order then needs an explicit
		// PostInitialize call.
		if(Path != null && !delayPostInit)
			PostInitialize();
	}

	//////////////////////////////////////////////////////////////////////////////

	public override GridPath GetUnderlyingPath()
	{
		return Path;
	}

	//////////////////////////////////////////////////////////////////////////////

	public override void Reset()
	{
		base.Reset();
		Path = null;
	}

	public override void Dispose()
	{
		// Unregisters only when PostInitialize ran, because only then was the path registered with
		// the pather. An order from Create that was never post-initialized just drops its path.
		if(Sim != null && Path != null && IsPostInitialized)
			Sim.Grid.Pather.UnregisterActivePath(Unit, Path);

		Path = null;
		
		base.Dispose();
	}

	public void PostInitialize()
	{
		// Keeps the same path from being registered twice and the follower from being restarted.
		if(IsPostInitialized)
			return;

		Sim.Grid.Pather.RegisterActivePath(Unit, Path);
		mPathFollower.Initialize(Path, Unit);

		IsPostInitialized = true;
	}

	public static MoveWithPathOrder CreateRandom(RTSBattleObject unit, int distance, FixedPointNumber turnChance)
	{
		RTSGridPather pather = unit.mSimulation.Grid.Pather;
		// The pather is shared by the simulation, so each factory re-initializes it and sets its
		// own options before searching.
		pather.Initialize();
		pather.IgnoreActivePaths = true;
		Vec2i16 gridMin;
		Vec2i16 gridMax;
		// Elemental units get a box computed from the positions of every non-null instance in the
		// simulation; other units get the full Int16 range.
		if(unit.IsElemental)
		{
			gridMin = new Vec2i16(Int16.MaxValue, Int16.MaxValue);
			gridMax = new Vec2i16(Int16.MinValue, Int16.MinValue);
			foreach(var pair in unit.mSimulation.InstanceTable)
			{
				RTSSimObject obj = pair.Value;
				if(obj == null)
					continue;
				Vec2i16 instPos = obj.Position.ToVec2i16();
				short footprint = obj.ProtoUnit.Footprint.x;
				if(gridMin.x > instPos.x)
					gridMin.x = instPos.x;
				if(gridMin.y > instPos.y)
					gridMin.y = instPos.y;
				if(gridMax.x + footprint < instPos.x)
					gridMax.x = (short) (instPos.x + footprint);
				if(gridMax.y + footprint < instPos.y)
					gridMax.y = (short) (instPos.y + footprint);
			}
			// If gridMin.x is still at MaxValue, no instance was seen, so the box falls back to
			// the full range instead of staying inverted.
			if(gridMin.x == Int16.MaxValue)
			{
				gridMin.x = Int16.MinValue;
				gridMin.y = Int16.MinValue;
				gridMax.x = Int16.MaxValue;
				gridMax.y = Int16.MaxValue;
			}
		}
		else
		{
			gridMin.x = Int16.MinValue;
			gridMin.y = Int16.MinValue;
			gridMax.x = Int16.MaxValue;
			gridMax.y = Int16.MaxValue;
		}
		
		pather.SetFootprint(unit);
		// A null path means no random route was found, and the caller gets null instead of an
		// order.
		GridPath path = pather.RandomPath(unit, distance, turnChance, gridMin, gridMax);
		if(path == null)
			return null;

		// Unlike Create, this leaves Location unset, and PostInitialize is left to the caller.
		MoveWithPathOrder order = new MoveWithPathOrder();
		order.Unit = unit;
		order.Sim = unit.mSimulation;
		order.Path = path;
		return order;
	}
	
	public static MoveWithPathOrder Create(RTSBattleObject unit, FVector2 position, bool playerOrder = false, bool forDefensivePosition = false)
	{
		RTSGridPather pather = unit.mSimulation.Grid.Pather;
		pather.Initialize();
		// Defensive moves ignore other units' active paths, while other moves reserve destination
		// cells instead.
		if(forDefensivePosition)
		{
			pather.IgnoreActivePaths = true;
		}
		else
		{
			pather.UseReservedDestinationCells(unit);
		}
		pather.SetFootprint(unit);
		GridPath path = null;

		// Player orders first search with dynamic obstructions forced in and fall back to a normal
		// search if that fails. The flag is reset before the fallback so it does not carry into
		// later searches.
		if(playerOrder)
		{
			pather.ForceIncludeDynamicObstructions = true;
			path = pather.Path(unit, position, false);

			pather.ForceIncludeDynamicObstructions = false;
		}

		if(path == null)
		{
			path = pather.Path(unit, position, forDefensivePosition);
		}

		if(forDefensivePosition)
		{
			// Reset here because the pather is shared; this method does not undo the
			// reserved-destination setting.
			pather.IgnoreActivePaths = false;
		}

		if(path == null)
			return null;

		MoveWithPathOrder order = new MoveWithPathOrder();
		order.Unit = unit;
		order.Location = position;
		order.Sim = unit.mSimulation;
		order.Path = path;

		return order;
	}

	/////////////////////////////////////////////////////////////////////

	protected override bool UpdateOrder()
	{
		// A missing unit, a dead unit or a cleared path ends the order at once by returning true.
		if(Unit == null || Unit.IsDead || Path == null)
			return true;

		UpdatePathFollower(false);

		return mPathFollower.DonePathing;
	}
}

//////////////////////////////////////////////////////////////////////////////

/// <summary>
///		Makes a unit move towards a target using an existing path instead of
///		creating a new path.
/// </summary>
/// <remarks>
///		This order is based on code taken from RTS/SimObjects/BattleObject.cs
///		and RTS/RTSGridPather.cs in Final Alliance.
///	</remarks>
public sealed class MoveWithSharedPathOrder : UnitOrder
{
	public RTSBattleObject TargetUnit;

	public GridPath PathToExistingPath;
	public GridPath ExistingPathToReuse;
	public GridPath ExistingPathVariant;

	/// <summary>
	/// Holds one of the three cState constants. UpdateOrder advances it 0, 1, 2 as each stage's
	/// follower finishes.
	/// </summary>
	private int mState;
	private const int cStatePathingToExistingPath = 0;
	private const int cStatePathingInExistingPath = 1;
	private const int cStatePathingInVariantPath = 2;

	/////////////////////////////////////////////////////////////////////

	private MoveWithSharedPathOrder()
		: base()
	{
		mPathFollower = new GridPathFollower();
	}

	/////////////////////////////////////////////////////////////////////

	public override GridPath GetDestinationPath()
	{
		// NOTE: this is a guarantee from MoveWithSharedPathOrder.Create
		//       that the destination path doesn't contain indexes past
		//       the range of this unit's attack range.
		return ExistingPathVariant;
	}
	
	//////////////////////////////////////////////////////////////////////////////
	
	public override void Reset()
	{
		base.Reset();
		TargetUnit = null;
		PathToExistingPath = null;
		ExistingPathToReuse = null;
		ExistingPathVariant = null;
	}
	
	public override void Dispose()
	{
		if(TargetUnit != null)
		{
			// The count is decremented only when PostInitialize could have incremented it, keeping
			// the group's user count balanced.
			if(IsPostInitialized && Unit.AssignedUnitGroup.TrackSharedPathsUserCount)
				Unit.AssignedUnitGroup.SharedPathsUpdateUserCount(Unit, TargetUnit.InstanceID, false);
			TargetUnit = null;
		}
		
		base.Dispose();
	}

	public void PostInitialize()
	{
		if(IsPostInitialized)
			return;

		// Starts at stage 0. TargetUnit must be non-null here, which Create ensures.
		UsePathToExistingPath();
		if (Unit.AssignedUnitGroup.TrackSharedPathsUserCount)
			Unit.AssignedUnitGroup.SharedPathsUpdateUserCount(Unit, TargetUnit.InstanceID, true);

		IsPostInitialized = true;
	}

	public static MoveWithSharedPathOrder Create(RTSBattleObject unit, RTSBattleObject target, GridPath existingPath, bool playerOrder = false)
	{
		RTSGridPather pather = unit.mSimulation.Grid.Pather;

		GridPath pathToExistingPath = null;
		int existingPathToReuseStart = -1;
		// Indexing element 0 throws if existingPath has no raw waypoints, so callers must pass a
		// non-empty path.
		GridPath.Waypoint pauseWaypoint = existingPath.RawPathWaypoints[0];

		// first: find the path towards a waypoint we can enter the existing path at
		pather.Initialize();
		pather.SetFootprint(unit);
		pather.IgnoreActivePaths = true;
		if(playerOrder)
		{
			pather.ForceIncludeDynamicObstructions = true;
			pathToExistingPath = pather.PathToExistingPath(unit, target, existingPath, out existingPathToReuseStart);
			pather.ForceIncludeDynamicObstructions = false;
		}
		if(pathToExistingPath == null)
		{
			pathToExistingPath = pather.PathToExistingPath(unit, target, existingPath, out existingPathToReuseStart);
		}
		// Active paths are ignored only for this first search.
		pather.IgnoreActivePaths = false;
		if(pathToExistingPath == null)
			return null;

		// second: try to find a path towards the destination that gets reused until the
		// destination is reached
		int variantStartIndex = -1;
		GridPath variantPath = null;
		// The second search starts from a fresh pather state, reserves destination cells, and uses
		// the entry index found by the first search.
		pather.Initialize();
		pather.UseReservedDestinationCells(unit);
		pather.SetFootprint(unit);
		if(playerOrder)
		{
			pather.ForceIncludeDynamicObstructions = true;
			variantPath = pather.PathVariantForExistingPath(unit, target, existingPath, existingPathToReuseStart, out variantStartIndex);
			pather.ForceIncludeDynamicObstructions = false;
		}
		if(variantPath == null)
		{
			variantPath = pather.PathVariantForExistingPath(unit, target, existingPath, existingPathToReuseStart, out variantStartIndex);
		}

		if(variantPath == null)
			return null;

		// we should be guaranteed this, because at PathVariantForExistingPath we
		// calculate what waypoints to actually use based on the target's object radius and our
		// footprint size.
		if(!pather.CanGetInAttackRangeOfTarget)
		{
			// A variant that cannot reach attack range of the target yields no order.
			return null;
		}

		GridPath existingPathToReuse = null;
		// The reused middle segment copies variantStartIndex waypoints of existingPath, starting
		// at the entry index. For example, entry 3 and variant start 4 copy waypoints 3 to 6. When
		// either check fails, the order goes straight from stage 0 to the variant.
		if(existingPathToReuseStart >= 0 && variantStartIndex > 0)
		{
			int indexOffset = existingPathToReuseStart;
			List<GridPath.Waypoint> wps = existingPath.RawPathWaypoints;
			existingPathToReuse = new GridPath(pather);
			for(int i = 0; i < variantStartIndex; i++)
			{
				GridPath.Waypoint wp = wps[indexOffset + i];
				existingPathToReuse.AddWaypoint(wp.Index, wp.Position);
			}
		}

		MoveWithSharedPathOrder order = new MoveWithSharedPathOrder();
		order.Unit = unit;
		order.TargetUnit = target;
		order.Sim = unit.mSimulation;
		order.PathToExistingPath = pathToExistingPath;
		order.ExistingPathToReuse = existingPathToReuse;
		order.ExistingPathVariant = variantPath;
		order.IsPlayerOrder = playerOrder;
		
		return order;
	}

	/////////////////////////////////////////////////////////////////////

	private void UsePathToExistingPath()
	{
		mState = cStatePathingToExistingPath;
		mPathFollower.Initialize(PathToExistingPath, Unit);
	}
	
	private void UseExistingPathToReuse()
	{
		// With no reused segment, stage 1 is skipped and the variant path starts immediately.
		if(ExistingPathToReuse == null)
		{
			UseExistingPathVariant();
			return;
		}
		mState = cStatePathingInExistingPath;
		mPathFollower.Initialize(ExistingPathToReuse, Unit);
	}
	
	private void UseExistingPathVariant()
	{
		mState = cStatePathingInVariantPath;
		mPathFollower.Initialize(ExistingPathVariant, Unit);
	}

	protected override bool UpdateOrder()
	{
		if(Unit == null || Unit.IsDead)
			return true;

		UpdatePathFollower(false);

		// Finishing stage 0 or 1 switches the follower to the next path and returns false so the
		// order keeps running. Only completion of the variant stage falls through to return true.
		if(mPathFollower.DonePathing)
		{
			switch(mState)
			{
				case cStatePathingToExistingPath:
					UseExistingPathToReuse();
					return false;
				case cStatePathingInExistingPath:
					UseExistingPathVariant();
					return false;
				case cStatePathingInVariantPath:
					break;
				default:
					break;
			}
		}
		
		return mPathFollower.DonePathing;
	}
}

}
