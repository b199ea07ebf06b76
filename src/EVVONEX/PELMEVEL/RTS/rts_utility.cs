/*
 * Provides three helpers for the battle simulation. Timers hold a callback with its user data and
 * can remove themselves from the manager that holds them. Unit groups keep a slot list of units of
 * one proto and, when path caching is on, store a shareable path per stationary target; those
 * paths are dropped after a lifetime or after enough defender buildings fall. Per-team cached
 * values first gather every card the team could play, then build each card's values by applying
 * the skill levels it qualifies for.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using FPN = EVVONEX.Core.Math.FixedPointNumber;

namespace EVVONEX.PELMEVEL.RTS
{
	/// <summary>
	/// Base for scheduled callbacks: holds the owning manager and the invoke time; subclasses
	/// supply what InvokeCallback does.
	/// </summary>
	public abstract class RTSTimerBase
	{
		public int Id						= -1;
		/// <summary>
		/// Stays -1 while the timer is not in the manager's list; IsRunning and Cancel read -1 as
		/// not scheduled.
		/// </summary>
		internal int TimerListIndex			= -1;
		
		public abstract void InvokeCallback();
		
		private RTSTimerManager		mManager;
		private TimeSpan			mInvokeTime;
		
		protected RTSTimerBase(RTSTimerManager manager, TimeSpan invokeTime)
		{
			mInvokeTime				= invokeTime;
			mManager				= manager;
		}

		public TimeSpan InvokeTime
		{
			get { return mInvokeTime; }
		}
		
		public bool IsRunning
		{
			// Both checks are needed: a timer without a manager has nothing to remove it from, and
			// an index of -1 means it is not listed.
			get { return mManager != null && TimerListIndex != -1; }
		}
		
		public override string ToString ()
		{
			return string.Format ("[{0}] #{1} - {2} - {3}", 
				TimerListIndex, Id, mInvokeTime, GetType ());
		}
		
		public void Cancel			()
		{
			// Cancelling a timer that is not running does nothing, so calling Cancel twice is
			// harmless here.
			if (!IsRunning)
			{
				return;
			}
			
			mManager.RemoveTimer	(this);
		}
	}
	
	
	/// <summary>
	/// Passes the stored user data to the callback when invoked; a null callback makes the invoke a
	/// no-op.
	/// </summary>
	public sealed class RTSTimer<T> : RTSTimerBase
	{
		private Action<T>			mCallback;
		private T					mUserData;
		
		public RTSTimer(RTSTimerManager manager, TimeSpan invokeTime, 
			Action<T> callback, T userData) : base (manager, invokeTime)
		{
			mCallback				= callback;
			mUserData				= userData;
		}
		
		public override void		InvokeCallback	()
		{
			if (mCallback != null)
			{
				mCallback			(mUserData);
			}
		}
	}

	public sealed class RTSUnitGroup
	{
		/// <summary>
		/// A struct, so a copy read from the dictionary is a snapshot and changes to it are not
		/// written back. It records who started the path, the ability used, the target's position
		/// and footprint when the path was made, the path's creation time and the defender building
		/// count at that moment.
		/// </summary>
		private struct CachedPath
		{
			public int					PathStarterUnitListIndex;
			
			public Vec2i16				TargetPositionDuringPath;
			public int					TargetFootprint;
			public GridPath				TargetPath;
			private TimeSpan			mTargetPathCreationTime;

			public ProtoId				AbilityId;

			private int					mDefenderBuildingsAtSharedTime;
			
			public void PopulateUnitData	(RTSBattleObject groupUnit, ProtoId abilityId)
			{
				PathStarterUnitListIndex = groupUnit.UnitListIndex;
				AbilityId				 = abilityId;
			}
			
			public void PopulateTargetData	(GridPath targetPath, RTSBattleObject targetUnit)
			{
				TargetPath				= targetPath;
				
				TargetPositionDuringPath = targetUnit.Position.ToVec2i16();
				TargetFootprint			= targetUnit.ProtoUnit.ActionFootprint.x;
				mTargetPathCreationTime	= targetPath.CreationGameTime;
			}
			
			public void PopulateSimData		(RTSBattleSim sim)
			{
				mDefenderBuildingsAtSharedTime	= sim.DefenderBuildingsRemaining;
			}
			
			/// <summary>
			/// Either condition drops the path. Example: cached when 10 defender buildings remained
			/// and now 7 remain gives 3 destroyed, so the path is dropped if the threshold is 3 or
			/// less.
			/// </summary>
			public bool	ShouldDropSharedPath(RTSBattleSim sim)
			{
				// time-based drop
				TimeSpan dropPathTime		= mTargetPathCreationTime + RTSData.ProtoGlobals.PathFinding.CachedPathsLifeTime;
				if (dropPathTime.GameTimerHasFinished (sim))
				{
					return true;
				}
			
				// drop based on destroyed defender buildings
				int buildingsDestroyed		= mDefenderBuildingsAtSharedTime - sim.DefenderBuildingsRemaining;
				if (buildingsDestroyed >= RTSData.ProtoGlobals.PathFinding.CachedPathsLifeTimeInBuildingsRemainingDiff)
				{
					return true;
				}
			
				return false;
			}
		}

		/// <summary>
		/// Null here means the group is free; SetRuntimeCardData sets it and Reset clears it.
		/// </summary>
		private ProtoId									mUnitProtoId					= ProtoId.Null;
		/// <summary>
		/// Slot list: Unregister nulls a slot instead of removing it, so other units keep their
		/// positions, and Register refills the first null slot.
		/// </summary>
		private List<RTSBattleObject>					mUnits							= new List<RTSBattleObject> ();

		public bool										IsFromSpawnUnitEffect;

		public int										CastInstance					= -1;
		public ProtoId									CastAbilityId;

		private RuntimeCardReference					mRuntimeCardReference;
		
		/// <summary>
		/// Keyed by the target's UnitListIndex, not by the unit that walked the path; null while
		/// caching is off.
		/// </summary>
		private Dictionary<int, RTSUnitGroup.CachedPath>	mTargetUnitListIndexToCachedPath;
		private bool										mUsePathCaching;
		/// <summary>
		/// Reused scratch list of keys to remove, kept between updates so it is not reallocated
		/// each time.
		/// </summary>
		private List<int>									mTargetUnitListIndexWithCachedPathsDropMemory;
		
		public RTSUnitGroup (RTSBattleSim sim)
		{
			BattleSim										= sim;
			Team											= Team.None;
			// GroupIndex is the count before this group is added, so it equals the group's index
			// in sim.UnitGroups; with 3 groups already present it becomes 3.
			GroupIndex										= sim.UnitGroups.Count;
			
			sim.UnitGroups.Add									(this);
		}
		
		public RTSBattleSim								BattleSim								{ get; private set; }
		public Team										Team									{ get; set; }
		
		public int										GroupIndex								{ get; private set; }

		public bool										UsePathCaching
		{
			get																{ return mUsePathCaching; }
			// Turning caching off discards the dictionary; turning it on creates it or clears it,
			// so enabling always starts with an empty cache.
			set
			{
				if (!value && mTargetUnitListIndexToCachedPath != null)
				{
					mTargetUnitListIndexToCachedPath.Clear					();
					mTargetUnitListIndexToCachedPath						= null;
				}
				else if (value)
				{
					if (mTargetUnitListIndexToCachedPath == null)
					{
						mTargetUnitListIndexToCachedPath					= new Dictionary<int, CachedPath>	();
					}
					else
					{
						mTargetUnitListIndexToCachedPath.Clear				();
					}
				}
				
				mUsePathCaching												= value;
			}
		}

		public bool										TrackSharedPathsUserCount
		{
			get
			{
				return false;
			}
		}
		
		public List<RTSBattleObject>					Units									{ get { return mUnits; } }
		/// <summary>
		/// Counts only non-null slots, while Units.Count includes holes; slots [a, null, b] give 2.
		/// </summary>
		public int										UnitsActive
		{
			get
			{
				int num													= 0;

				for (int x = 0; x < mUnits.Count; x++)
				{
					if (mUnits[x] != null)
					{
						num												++;
					}
				}

				return num;
			}
		}

		/// <summary>
		/// Returns the first null slot, or -1 when every slot is filled and Register must append.
		/// </summary>
		public int										NextFreePosition
		{
			get
			{
				for (int x = 0; x < mUnits.Count; x++)
				{
					if (mUnits[x] == null)
					{
						return x;
					}
				}
				
				return -1;
			}
		}
		
		public ProtoId									UnitProtoId												{ get { return mUnitProtoId; } }
		
		/// <summary>
		/// Team must be set before this call, and the group should be free and empty; both cases
		/// are reported through BFDebug.Assert.
		/// </summary>
		public void										SetRuntimeCardData			(RuntimeCardReference cardRef)
		{
			mRuntimeCardReference											= cardRef;
			ProtoUnit unit													= cardRef.ProtoUnit;
			if (mUnitProtoId.IsNotNull || mUnits.Count != 0)
			{
				BFDebug.Assert (				"Trying to set UnitGroup #{0} to a new Proto ({1}) without reseting group first (old id {2})", 
					GroupIndex, unit, mUnitProtoId);
			}
			
			mUnitProtoId													= unit.Id;
			
			if (Team == Team.None)
			{
				BFDebug.Assert (				"Need to set Team before Unit Card data. " + unit);
			}
		}
		
		public bool										IsFree																{ get { return mUnitProtoId.IsNull; } }

		/// <summary>
		/// Returns the group to the free state. The caching flag is left as it is, so a cleared
		/// cache dictionary stays allocated.
		/// </summary>
		public void Reset ()
		{
			Team															= Team.None;
			
			IsFromSpawnUnitEffect											= false;
			mUnitProtoId													= ProtoId.Null;
			mUnits.Clear													();

			if (mTargetUnitListIndexToCachedPath != null)
			{
				mTargetUnitListIndexToCachedPath.Clear						();
			}
		}
		
		public void										Update				()
		{
			UpdateCachedPaths											();
		}
		
		private void									UpdateCachedPaths	()
		{
			if (mTargetUnitListIndexToCachedPath == null || 
				mTargetUnitListIndexToCachedPath.Count == 0)
			{
				return;
			}
			
			// Keys are collected first and removed in a second pass, because removing from a
			// Dictionary while enumerating it throws InvalidOperationException.
			if (mTargetUnitListIndexWithCachedPathsDropMemory == null)
			{
				mTargetUnitListIndexWithCachedPathsDropMemory					= new List<int> ();
			}
			else
			{
				mTargetUnitListIndexWithCachedPathsDropMemory.Clear				();
			}
			
			foreach (KeyValuePair<int, CachedPath> pair in mTargetUnitListIndexToCachedPath)
			{
				if (pair.Value.ShouldDropSharedPath (BattleSim))
				{
					mTargetUnitListIndexWithCachedPathsDropMemory.Add (pair.Key);
				}
			}
			
			for (int x = 0; x < mTargetUnitListIndexWithCachedPathsDropMemory.Count; x++)
			{
				int unitListIndex											= mTargetUnitListIndexWithCachedPathsDropMemory[x];
				mTargetUnitListIndexToCachedPath.Remove						(unitListIndex);
			}
		}

		/// <summary>
		/// Needs SetRuntimeCardData first, since the unit is created from the stored card reference
		/// and the group's Team.
		/// </summary>
		public RTSBattleObject							NewUnit				()
		{
			RTSBattleObject theObj										= BattleSim.CreateUnit (mRuntimeCardReference, Team);
			if (theObj.ProtoUnit != mRuntimeCardReference.ProtoUnit)
			{
				BFDebug.Assert (											"CreateUnit returned {0} with a UnitGroup setup for {1} on team {2}", 
					theObj, mRuntimeCardReference, Team);
			}
			
			theObj.AssignToUnitGroup									(this);

			return theObj;
		}
		
		public bool										Contains			(int instanceId)
		{
			// An id missing from the sim's instance table returns false before the slots are
			// scanned.
			if (!BattleSim.InstanceTable.Contains (instanceId))
			{
				return false;
			}
			
			for (int x = 0; x < mUnits.Count; x++)
			{
				RTSBattleObject battleObject							= mUnits[x];
				if (battleObject != null && battleObject.InstanceID == instanceId)
				{
					return true;
				}
			}
			
			return false;
		}
		
		public bool										Contains			(RTSBattleObject unit)
		{
			return mUnits.Contains (unit);
		}

		/// <summary>
		/// Rejects null units, units of another proto and units whose PositionInUnitGroup is not
		/// -1. It returns the slot used: slots [a, null, c] give 1 for the next unit, and [a, b]
		/// append and give 2. The slot is not written to the unit here, yet Unregister looks it up
		/// through unit.PositionInUnitGroup.
		/// </summary>
		public int										Register				(RTSBattleObject unit)
		{
			if (unit == null || unit.Proto.Id != UnitProtoId)
			{
				BFDebug.Assert				(	"Registering a null unit or a unit with a mismatching ProtoId in group #{0}", 
					GroupIndex);
				return -1;
			}
			
			if (unit.PositionInUnitGroup != -1)
			{
				BFDebug.Assert				(	"Trying to registering a unit in group #{0} which appears to already be in a group? {0}/#{1}",
					GroupIndex, unit, unit.InstanceID);
				return -1;
			}
			
			int pos													= NextFreePosition;
			if (pos < 0)
			{
				pos													= mUnits.Count;
				
				mUnits.Add											(unit);
			}
			else
			{
				mUnits[pos]											= unit;
			}
			
			return pos;
		}

		/// <summary>
		/// Removal only happens if the unit's recorded position lies inside the list and that slot
		/// holds this exact unit. The slot is nulled, and the list length stays the same.
		/// </summary>
		public void										Unregister				(RTSBattleObject unit)
		{
			if (unit == null || unit.Proto.Id != UnitProtoId)
			{
				BFDebug.Assert				(	"Unregistering a null unit or a unit with a mismatching ProtoId in group #{0}. unit={1}. Proto={2}", 
					GroupIndex, unit, UnitProtoId);
				return;
			}
			
			int pos													= unit.PositionInUnitGroup;
			if (pos < 0 || pos >= mUnits.Count)
			{
				BFDebug.Assert				(	"Trying to unregister a unit which doesn't appear to belong to group #{0}: {1} - #{2} outside of {3}",
					GroupIndex, unit, pos, mUnits.Count);
				return;
			}
			
			RTSBattleObject currentObj									= mUnits[pos];
			if (currentObj != unit)
			{
				BFDebug.Assert				(	"Trying to unregister a unit which doesn't match the existing unit in group #{0}: {1}/#{2} != {3}/#{4}",
					GroupIndex, unit, unit.InstanceID, currentObj, currentObj != null ? currentObj.InstanceID.ToString () : "NONE");
				return;
			}
			
			mUnits[pos]												= null;
		}
		
		public void										OnUnitUnregistered	(RTSBattleObject unit)
		{
			RemoveUnitFromCachePathing									(unit);
		}
		
		private void									RemoveUnitFromCachePathing				(RTSBattleObject unit)
		{
			if (!UsePathCaching)
			{
				return;
			}

			// Keys are target indices, so this drops the path whose target was this unit; paths
			// this unit started stay cached.
			mTargetUnitListIndexToCachedPath.Remove						(unit.UnitListIndex);
		}
		
		/// <summary>
		/// A path is cached only when caching is on, the path allows sharing, the target does not
		/// move (MoveSpeed zero) and no entry exists yet. The first engagement of a target wins,
		/// and later ones do not overwrite it.
		/// </summary>
		public void										OnTargetEngaged		(RTSBattleObject groupUnit, RTSBattleObject targetUnit, 
																			ProtoId abilityId, GridPath targetPath)
		{
			if (!UsePathCaching)
			{
				return;
			}

			if (!targetPath.CanShareThisPath)
			{
				return;
			}
			
			if (targetUnit.MoveSpeed != FPN.Zero)
			{
				return;
			}

			int targetListIndex												= targetUnit.UnitListIndex;
			
			CachedPath path;
			if (mTargetUnitListIndexToCachedPath.TryGetValue				(targetListIndex, out path))
			{
				return;
			}
			
			path															= new CachedPath ();
			path.PopulateUnitData											(groupUnit, abilityId);
			path.PopulateTargetData											(targetPath, targetUnit);
			path.PopulateSimData											(BattleSim);
			
			mTargetUnitListIndexToCachedPath.Add							(targetListIndex, path);
		}
		
		public bool										CanUseCachedPath			(RTSBattleObject groupUnit, RTSBattleObject targetUnit, 
																					ProtoId abilityId, out GridPath cachedGridPath)
		{
			// Overload for callers that do not need the target's position drift.
			Vec2i16 unused;
			return											CanUseCachedPath					(groupUnit, targetUnit, abilityId, out cachedGridPath, out unused);
		}
		
		/// <summary>
		/// Succeeds only when a path is cached for the target, it was made for the same ability,
		/// and it agrees to be shared for this unit's footprint. On failure the path is null and
		/// the difference is NegativeOne.
		/// </summary>
		public bool										CanUseCachedPath			(RTSBattleObject groupUnit, RTSBattleObject targetUnit, 
																					ProtoId abilityId, out GridPath cachedGridPath, 
																					out Vec2i16 targetPosDiff)
		{
			cachedGridPath													= null;
			targetPosDiff													= Vec2i16.NegativeOne;
		
			if (!UsePathCaching)
			{
				return														false;
			}
			
			int targetListIndex												= targetUnit.UnitListIndex;
			
			CachedPath path;
			if (!mTargetUnitListIndexToCachedPath.TryGetValue				(targetListIndex, out path))
			{
				return														false;
			}
			
			if (path.AbilityId != abilityId)
			{
				return														false;
			}
			
			Vec2i16 footprint												= groupUnit.ProtoUnit.Footprint;
			bool canShareCachedPath											= path.TargetPath.ShouldTryToShare (footprint);
			if (!canShareCachedPath)
			{
				return														false;
			}
			
			cachedGridPath													= path.TargetPath;
			targetPosDiff													= path.TargetPositionDuringPath;
			// Drift is Abs of the recorded position minus the current one; recorded (10,4) and now
			// (12,4) give (2,0).
			targetPosDiff													= targetPosDiff - targetUnit.Position.ToVec2i16 ();
			targetPosDiff													= targetPosDiff.Abs ();
			return															true;
		}
		
		public void										SharedPathsUpdateUserCount	(RTSBattleObject user, int targetId, bool inUse)
		{
		}

	}

	/// <summary>
	/// Initialize must run before the values are used: it first fills AllPlayableCards, then builds
	/// a TeamCardCachedValues for each card.
	/// </summary>
	public sealed class TeamCachedValues
	{
		public					TeamCachedValues	(RTSBattleSim sim, Team team)
		{
			Sim											= sim;
			Team										= team;
		}
		
		public RTSBattleSim		Sim						{ get; private set; }
		public Team				Team					{ get; private set; }

		/// <summary>
		/// Both the set and the dictionary use RuntimeCardReference.Comparer, so cards match by
		/// that comparer and not by default equality.
		/// </summary>
		public HashSet<RuntimeCardReference>
								AllPlayableCards		= new HashSet<RuntimeCardReference> (RuntimeCardReference.Comparer);

		public Dictionary<RuntimeCardReference, TeamCardCachedValues>
								CardCachedValues		= new Dictionary<RuntimeCardReference, TeamCardCachedValues> (RuntimeCardReference.Comparer);
								
		public void				Initialize			()
		{
			DetermineAllPlayableCards	();
			SetupCachedCardValues		();
		}

		private ApplySkillParameters									GetBaseApplySkillParameters	()
		{
			ApplySkillParameters		args	= new ApplySkillParameters ()
			{
				Sim												= Sim,
				Team											= Team,
			};
			return														args;
		}
		
		private void						SetupCachedCardValues		()
		{
			ApplySkillParameters args					= GetBaseApplySkillParameters ();

			// Enumerating a copy lets AllPlayableCards grow during the loop, for example through
			// the internal DetermineAllPlayableCards overload; modifying a HashSet while
			// enumerating it throws.
			HashSet<RuntimeCardReference> cardCopy		= new HashSet<RuntimeCardReference> (AllPlayableCards, RuntimeCardReference.Comparer);
			foreach (RuntimeCardReference cardRef in cardCopy)
			{
				CreateCachedCardValues					(args, cardRef);
			}
		}

		/// <summary>
		/// Returns silently when the sim, the generated battle, or the team's god and army or
		/// opponent data is missing; any team other than Attacker takes the defender checks.
		/// checkDictionaryFirst guards against Dictionary.Add throwing on a duplicate card.
		/// </summary>
		private void									CreateCachedCardValues	(ApplySkillParameters args, RuntimeCardReference cardRef, 
																					bool checkDictionaryFirst = false)
		{
			if (checkDictionaryFirst && CardCachedValues.ContainsKey (cardRef))
			{
				return;
			}

			if (args.Sim == null)
			{
				return;
			}

			if (args.Sim.GeneratedBattle == null)
			{
				return;
			}
			
			if (args.Team == Team.Attacker)
			{
				if (args.Sim.GeneratedBattle.AttackerGod == null)
				{
					return;
				}
				if (args.Sim.GeneratedBattle.AttackerArmy == null)
				{
					return;
				}
			}
			else
			{
				if (args.Sim.GeneratedBattle.DefenderGod == null)
				{
					return;
				}
				if (args.Sim.GeneratedBattle.OpponentData == null)
				{
					return;
				}
			}

			ProtoCard card							= cardRef.CardProto;
			
			TeamCardCachedValues cachedValues		= new TeamCardCachedValues (this, cardRef);
			CardCachedValues.Add					(cardRef, cachedValues);
			
			// The rank proto is looked up by name from the level: an attacker army at level 7
			// looks up "rank_7"; defenders use the opponent user's level.
			ProtoPlayerRank playerRank				= args.Team == Team.Attacker ? RTSData.LoadedData.GetProtoObject<ProtoPlayerRank> ("rank_" + args.Sim.GeneratedBattle.AttackerArmy.PlayerLevel, false) : RTSData.LoadedData.GetProtoObject<ProtoPlayerRank> ("rank_" + args.Sim.GeneratedBattle.OpponentData.User.Level, false);
			cachedValues.Initialize					(playerRank);
			
			// One args object is reused: Card is set once, while Skill, SkillIndex and SkillLevel
			// are overwritten for each skill.
			args.Card								= cardRef;
			
			for (int x = 0; x < card.Skills.Count; x++)
			{
				args.Skill							= (ProtoSkill)card.Skills[x].Proto;
				if (args.Skill == null)
				{
					continue;
				}
				
				args.SkillIndex						= x;

				// Hidden skills use level 1, and a computed level of 0 is also raised to 1.
				// Negative levels and levels past Levels.Count are skipped. Example: a level of 3
				// with 2 defined levels is skipped, and a level of 2 reads Levels[1].
				if (args.Skill.IsNotShown)
				{
					args.SkillLevel					= 1;
				}
				else
				{
					args.SkillLevel					= args.Skill.GetSkillLevel (cardRef.ProgressionStep);
				}
				
				if (args.SkillLevel == 0)
				{
					args.SkillLevel					= 1;
				}
				if (args.SkillLevel <= 0)
				{
					continue;
				}
				if (args.SkillLevel > args.Skill.Levels.Count)
				{
					continue;
				}
				
				ProtoSkillLevel level				= args.Skill.Levels[args.SkillLevel - 1];
				
				// Even with a valid level, the card must have reached that level's progression
				// step before the skill applies.
				if (args.Card.ProgressionStep < level.RequiredProgressionStep)
				{
					continue;
				}

				cachedValues.ApplySkill				(args);
			}
		}
		
		private void				DetermineAllPlayableCards		()
		{
			// Only Defender and Attacker gather cards; any other team leaves the set empty.
			switch (Team)
			{
			case Team.Defender:
				DetermineAllPlayableDefenderCards					();
				break;
			case Team.Attacker:
				DetermineAllPlayableAttackerCards					();
				break;
			}
		}
		
		private void				DetermineAllPlayableDefenderCards	()
		{
			// Adds each building's own card when it has a CardProto, the defense and spell cards
			// socketed into it, and then the two wall cards.
			foreach (RTSBuilderObject builder in Sim.GeneratedBattle.OpponentData.Buildings)
			{
				RuntimeCardReference cardRef						= builder.RuntimeCardReference;
				if (cardRef.CardProto == null)
				{
					continue;
				}
				
				AllPlayableCards.Add								(cardRef);
				
				RuntimeCardReference defenseCard					= RTSBattleSim.GetSocketedDefenseCard (cardRef);
				RuntimeCardReference spellCard						= RTSBattleSim.GetSocketedSpellCard (cardRef);
				
				AddPlayableCard										(defenseCard);
				AddPlayableCard										(spellCard);
			}
			
			AddPlayableCard											(Sim.GeneratedBattle.OpponentData.WallCard);
			AddPlayableCard											(Sim.GeneratedBattle.OpponentData.InteriorWallCard);
		}
		
		/// <summary>
		/// Adds the card of every spell ability plus the unit cards created by its summon, spawn
		/// and hurricane effects.
		/// </summary>
		private void				DetermineAllPlayableAttackerCards	()
		{
			var enumerator										= RTSAbilityHandle.ForAllSpells (Sim, Team).GetAbilities (Sim);

			while (enumerator.MoveNext ())
			{
				RTSAbility ability								= enumerator.Current;
				
				AddPlayableCard									(ability.CardReference);
				
				foreach (RTSBaseEffect effect in ability.Effects)
				{
					switch (effect.Proto.Type)
					{
					case ProtoAbilityEffect.EffectType.Summon:
						DetermineAllPlayableCards				((RTSSummonEffect)effect);
						break;
					case ProtoAbilityEffect.EffectType.SpawnUnit:
						DetermineAllPlayableCards				(ability, (SpawnUnitEffect)effect);
						break;
					case ProtoAbilityEffect.EffectType.Hurricane:
						DetermineAllPlayableCards				((RTSHurricaneEffect)effect);
						break;
					}
				}
			}
		}
		
		private void				DetermineAllPlayableCards		(RTSSummonEffect effect)
		{
			foreach (KeyValuePair<RuntimeCardReference, int> pair in effect.SummonedUnits)
			{
				RuntimeCardReference cardRef					= pair.Key;
				AddPlayableCard										(cardRef);
			}
		}
		
		private void				DetermineAllPlayableCards		(RTSAbility ability, SpawnUnitEffect effect)
		{
			if (effect.SpawnedUnitCard.IsNull)
			{
				BFDebug.Assert		("effect.SpawnedUnitCard.IsNotNull");
				return;
			}
			
			AddPlayableCard											(effect.SpawnedUnitCard);
		}

		private void				DetermineAllPlayableCards		(RTSHurricaneEffect effect)
		{
			if (effect.HurricaneUnitCard.IsNull)
			{
				BFDebug.Assert		("effect.HurricaneUnitCard.IsNotNull");
				return;
			}
			
			AddPlayableCard											(effect.HurricaneUnitCard);
		}
		
		internal void				DetermineAllPlayableCards		(CachedAbilityValues owner, ProtoAbilityEffect effect)
		{
			switch (effect.Type)
			{
			case ProtoAbilityEffect.EffectType.SpawnUnit:
				DetermineAllPlayableCards							(owner, (ProtoAbilitySpawnUnitEffect)effect);
				break;
			}
		}
		
		private void				DetermineAllPlayableCards		(CachedAbilityValues owner, ProtoAbilitySpawnUnitEffect effect)
		{
			// Spawned units derived from a socketed card are refused here and reported through
			// BFDebug.Assert.
			if (effect.SpawnedUnitIsDerivedFromSocketedCard)
			{
				BFDebug.Assert ("Adding {0} to {1} dynamically is unsupported with SpawnedUnitIsDerivedFromSocketedCard", 
					effect, owner.Owner.Card);
				return;
			}
			
			RuntimeCardReference spawnedUnitCard	= ProtoAbilitySpawnUnitEffect.GetSpawnedUnitCard (effect.SpawnedUnit, owner.Owner.Card);
			// Values are built only when the card is newly added, so each card gets one
			// TeamCardCachedValues entry.
			if (AddPlayableCard (spawnedUnitCard))
			{
				ApplySkillParameters	args		= GetBaseApplySkillParameters ();
				CreateCachedCardValues				(args, spawnedUnitCard, true);
			}
		}
		
		/// <summary>
		/// Returns false for a null reference or for a card already in the set, and true only when
		/// the card is newly added.
		/// </summary>
		private bool				AddPlayableCard					(RuntimeCardReference cardRef)
		{
			if (cardRef.IsNull)
			{
				return														false;
			}
			
			ProtoGod god												= Sim.GeneratedBattle.AttackerGod;
			return														AllPlayableCards.Add (cardRef);
		}
	}
}
