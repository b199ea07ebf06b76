namespace EVVONEX.PELMEVEL.RTS
{
	using EVVONEX.Core;
	using EVVONEX.Core.Collections;
	using EVVONEX.Core.Math;
	using EVVONEX.PELMEVEL.RTS.ProtoData;
	using System.Collections.Generic;

	/// <summary>
	/// Options for an object query.
	/// </summary>
	public sealed class SimObjectQuery
	{
		/// <summary>
		/// mPoint0 and mPoint1 are shared storage for every query shape: the box uses them as
		/// corner and size, the radius shapes as center and (radius, circular flag or hole radius).
		/// </summary>
		private FVector2			mPoint0							= FVector2.Zero;
		private FVector2			mPoint1							= FVector2.Zero;
		private BitVector32			mFlags							= new BitVector32();

		/// <summary>
		/// Validate center to center range rather than using an exact unit/weapon hit point
		/// </summary>
		public bool					UseCenterToCenterRangeCheckInMapSearches;

		/// <summary>
		/// The object for which we are performing the test; null means "none"
		/// </summary>
		public RTSSimObject			SelfObject						= null;

		/// <summary>
		/// The desired relationships to find
		/// </summary>
		public BitVector32			RelationTypes					= new BitVector32();

		/// <summary>
		/// Unit tags to INCLUDE
		/// </summary>
		public BitVector64			IncludeTags						= new BitVector64();
		/// <summary>
		/// When non-null this holds one tag group per target priority, and it overrides IncludeTags
		/// in PassesQueryFilter(ProtoUnit). A unit passes if it matches any one group.
		/// </summary>
		private BitVector64[]		mIncludeTagsArray				= null;


		/// <summary>
		/// If non-null, we'll ask the Ability to see if its priorities would result in a valid target.
		/// If true, we'll also use the Target Priority Relation Types instead of the Relation Types 
		/// passed in explicitly.
		/// </summary>
		public ProtoAbility			AbilityWithTargetPrioritiesFilter;


		/// <summary>Whatever you want</summary>
		/// <remarks>This is NOT serialized!</remarks>
		public object Context;

		/// <summary>
		/// The main team being related.  This is usually our team, unless we want to know a unit's
		/// hostility to other teams.
		/// </summary>
		public Team TeamToRelate = Team.None;

		/// <summary>
		/// These optional per-object callbacks run in PassesObjectTests. A null callback means no
		/// extra test, and a false return rejects the object.
		/// </summary>
		public delegate bool TestSimObjectFunc(SimObjectQuery query, RTSSimulation sim, RTSSimObject obj);
		public TestSimObjectFunc TestSimObject;

		public delegate bool TestBuilderObjectFunc(SimObjectQuery query, RTSBuilderSim sim, RTSBuilderObject obj);
		public TestBuilderObjectFunc TestBuilderObject;

		public delegate bool TestBattleObjectFunc(SimObjectQuery query, RTSBattleSim sim, RTSBattleObject obj);
		public TestBattleObjectFunc TestBattleObject;


		//--------------------------------------------------------------------------------------------
		/// <summary>Creates a query over the entire map.</summary>
		public SimObjectQuery()
		{
			// The flags are reset before the shape is set, so every constructor starts with
			// IgnoreDead on and all other filters off.
			SetDefaultFlags();
			ChangeTypeToEntireMap();
		}

		//--------------------------------------------------------------------------------------------
		/// <summary>Creates a box query.</summary>
		public SimObjectQuery(FVector2 boxLowerLeftCorner, FVector2 boxSize)
		{
			SetDefaultFlags();
			ChangeTypeToBox(boxLowerLeftCorner, boxSize);
		}

		//--------------------------------------------------------------------------------------------
		/// <summary>Creates a point/radius query.</summary>
		public SimObjectQuery(FVector2 point, FixedPointNumber radius, bool circular)
		{
			SetDefaultFlags();
			ChangeTypeToRadius(point, radius, circular);
		}


		/// <summary>
		/// The different query methods
		/// </summary>
		public enum QueryType
		{
			/// <summary/>
			None,

			/// <summary/>
			Box,

			/// <summary/>
			PointRadius,

			/// <summary/>
			InvertedPointRadius,

			/// <summary/>
			Torus,   // like a Donut. Get it? :)
		};

		/// <summary/>
		public QueryType Type
		{
			get;
			private set;
		}

		/// <summary/>
		public FVector2 BoxLowerLeftCorner
		{
			get { return mPoint0; }
			set { mPoint0 = value; }
		}

		/// <summary/>
		public FVector2 BoxSize
		{
			get { return mPoint1; }
			set { mPoint1 = value; }
		}

		/// <summary/>
		public FVector2 PointRadiusCenter
		{
			get { return mPoint0; }
			set { mPoint0 = value; }
		}

		/// <summary/>
		public FixedPointNumber PointRadius
		{
			// The radius lives in mPoint1.x, so the radius shapes must not be read through
			// BoxSize, and BoxSize must not be used as a radius.
			get { return mPoint1.x; }
			set { mPoint1.x = value; }
		}

		/// <summary>
		/// Radius of the center circle/hole in a torus.
		/// </summary>
		/// <seealso cref="ChangeTypeToTorus"/>
		/// <seealso cref="Type"/>
		/// <seealso cref="QueryType"/>
		public FixedPointNumber TorusCenterRadius
		{
			// This shares mPoint1.y with PointRadiusIsCircular. On a torus, a hole radius of
			// exactly 1 therefore also reads as circular.
			get { return mPoint1.y; }
			set { mPoint1.y = value; }
		}

		/// <summary/>
		public bool PointRadiusIsCircular
		{
			// The flag is stored as the fixed-point value 1 or 0 in mPoint1.y, and any other value
			// reads as false.
			get { return mPoint1.y == FixedPointNumber.One; }
			set { mPoint1.y = value ? FixedPointNumber.One : FixedPointNumber.Zero; }
		}

		// result filter
		private enum FilterFlags
		{
			/// <summary/>
			IgnoreLiving,

			/// <summary/>
			IgnoreDead,

			/// <summary/>
			IgnoreWalls,

			/// <summary/>
			IgnoreThrowVictims,

			/// <summary/>
			IgnoreElementals,

			/// <summary/>
			IgnoreDistractedUnits,

			/// <summary/>
			ExcludeUnTargeted,

			/// <summary/>
			ExcludeCanAttack,

			/// <summary/>
			ExcludeCanNotAttack,

			/// <summary/>
			ExcludeCannotTakeDamage,

			/// <summary/>
			ExcludeCannotBeHealed,

			/// <summary/>
			ExcludeBrieflyInvisibleToTowers,

			/// <summary/>
			ExcludeUnitsNotForSapperSupport,

			/// <summary/>
			cMaxCount
		}

		/// <summary/>
		public bool IgnoreLiving
		{
			get { return mFlags[(int)FilterFlags.IgnoreLiving]; }
			set { mFlags[(int)FilterFlags.IgnoreLiving] = value; }
		}

		/// <summary/>
		public bool IgnoreDead
		{
			get { return mFlags[(int)FilterFlags.IgnoreDead]; }
			set { mFlags[(int)FilterFlags.IgnoreDead] = value; }
		}

		/// <summary/>
		public bool IgnoreWalls
		{
			get { return mFlags[(int)FilterFlags.IgnoreWalls]; }
			set { mFlags[(int)FilterFlags.IgnoreWalls] = value; }
		}

		/// <summary/>
		public bool IgnoreThrowVictims
		{
			get { return mFlags[(int)FilterFlags.IgnoreThrowVictims]; }
			set { mFlags[(int)FilterFlags.IgnoreThrowVictims] = value; }
		}

		/// <summary/>
		public bool IgnoreElementals
		{
			get { return mFlags[(int)FilterFlags.IgnoreElementals]; }
			set { mFlags[(int)FilterFlags.IgnoreElementals] = value; }
		}

		/// <summary/>
		public bool IgnoreDistractedUnits
		{
			get { return mFlags[(int)FilterFlags.IgnoreDistractedUnits]; }
			set { mFlags[(int)FilterFlags.IgnoreDistractedUnits] = value; }
		}

		/// <summary/>
		public bool ExcludeUnTargeted
		{
			get { return mFlags[(int)FilterFlags.ExcludeUnTargeted]; }
			set { mFlags[(int)FilterFlags.ExcludeUnTargeted] = value; }
		}

		/// <summary/>
		public bool ExcludeCanAttack
		{
			get { return mFlags[(int)FilterFlags.ExcludeCanAttack]; }
			set { mFlags[(int)FilterFlags.ExcludeCanAttack] = value; }
		}

		/// <summary/>
		public bool ExcludeCanNotAttack
		{
			get { return mFlags[(int)FilterFlags.ExcludeCanNotAttack]; }
			set { mFlags[(int)FilterFlags.ExcludeCanNotAttack] = value; }
		}

		/// <summary/>
		public bool ExcludeCannotTakeDamage
		{
			get { return mFlags[(int)FilterFlags.ExcludeCannotTakeDamage]; }
			set { mFlags[(int)FilterFlags.ExcludeCannotTakeDamage] = value; }
		}

		/// <summary/>
		public bool ExcludeCannotBeHealed
		{
			get { return mFlags[(int)FilterFlags.ExcludeCannotBeHealed]; }
			set { mFlags[(int)FilterFlags.ExcludeCannotBeHealed] = value; }
		}

		/// <summary/>
		public bool ExcludeUnitsNotCompatForSapperSupport
		{
			get { return mFlags[(int)FilterFlags.ExcludeUnitsNotForSapperSupport]; }
			// The setter is private, so this flag can only be switched on through
			// PopulateOptionsForSapperSupport. ClearOptions resets it.
			private set { mFlags[(int)FilterFlags.ExcludeUnitsNotForSapperSupport] = value; }
		}



		/// <summary/>
		public void ToggleRelation(RelationType type, bool enable)
		{
			// RelationType values are used as bit indices into RelationTypes.
			RelationTypes[(int)type] = enable;
		}

		/// <returns>
		/// this will return a valid team if TeamToRelate is set (not None) and the relation types in the bitvector
		/// are exactly one of allied or enemy, optionally together with itself
		/// and that we're only interested in targets of that one team
		/// this can help us from doing double checks anywhere down the query/result filtering pipeline
		/// for instance, if we have TeamToRelate set to Team.Blue, and the relation type set is Ally, then we know that Team.Blue is
		/// the only valid team because the only relation requested is relation with team blue
		/// </returns>
		public Team OnlyTargetsOneTeam
		{
			get
			{
				// With no team to relate to, Ally and Enemy cannot be resolved to a concrete team.
				if (TeamToRelate == Team.None)
				{
					return Team.None;
				}

				// Only {Ally}, {Enemy}, {Self, Ally} or {Self, Enemy} narrow the result to one
				// team. Any other mix, such as Ally plus Enemy, returns None.
				int cardinality = RelationTypes.Cardinality;
				if (cardinality == 1)
				{
					if (RelationTypes[(int)RelationType.Ally])
					{
						return TeamToRelate;
					}
					else if (RelationTypes[(int)RelationType.Enemy])
					{
						return TeamExtensions.GetOpposingTeam(TeamToRelate);
					}
				}
				else if (cardinality == 2)
				{
					bool hitsSelf = RelationTypes[(int)RelationType.Self];
					if (hitsSelf && RelationTypes[(int)RelationType.Ally])
					{
						return TeamToRelate;
					}
					else if (hitsSelf && RelationTypes[(int)RelationType.Enemy])
					{
						return TeamExtensions.GetOpposingTeam(TeamToRelate);
					}
				}

				return Team.None;
			}
		}

		//--------------------------------------------------------------------------------------------
		/// <summary>
		/// To INCLUDE a unit tag in the search.
		/// </summary>
		/// <param name="tagId">The tag Id to include</param>
		/// <param name="include">Whether to add it to the collection or remove it.  It's added by default.</param>
		/// <remarks>
		/// Example: For Gun Tower attacking only Gargs that are above Tier-2: options.IncludeUnitTag(UnitTags.Gargantuan).
		/// Example: For Plasma Tower attacking only Persons: options.IncludeUnitTag(UnitTags.Person).
		/// Multiple tags is an OR, not an AND.
		///
		/// This is the single-value version for legacy purposes. And to Ability authors: you want to use this version, not the one with parameter ProtoAbility.Priorities .
		/// </remarks>
		public void IncludeUnitTag(ProtoId tagId, bool include = true)
		{
			// The two tag modes exclude each other. Setting a single tag discards any per-priority
			// tag groups, so the plain IncludeTags applies again.
			if (this.mIncludeTagsArray != null)
			{
				BFDebug.Assert("mIncludeTagsArray == null. Regular IncludeTags is ignored when the Array variant is in use. Nulling Array...");
				this.mIncludeTagsArray = null;
			}
			this.IncludeTags[tagId.Index] = include;
		}

		//--------------------------------------------------------------------------------------------
		/// <summary/>
		public void ChangeTypeToEntireMap()
		{
			// QueryType.None stands for a search over the whole map, not for a missing query.
			Type = QueryType.None;
		}

		//--------------------------------------------------------------------------------------------
		/// <summary/>
		public void ChangeTypeToBox(FVector2 boxLowerLeftCorner, FVector2 boxSize)
		{
			Type = QueryType.Box;
			this.BoxLowerLeftCorner = boxLowerLeftCorner;
			this.BoxSize = boxSize;
		}

		//--------------------------------------------------------------------------------------------
		/// <summary/>
		public void ChangeTypeToRadius(FVector2 point, FixedPointNumber radius, bool circular)
		{
			Type = QueryType.PointRadius;
			this.PointRadiusCenter = point;
			this.PointRadius = radius;
			this.PointRadiusIsCircular = circular;
		}

		//--------------------------------------------------------------------------------------------
		/// <summary/>
		public void ChangeTypeToInvertedRadius(FVector2 point, FixedPointNumber radius, bool circular)
		{
			Type = QueryType.InvertedPointRadius;
			this.PointRadiusCenter = point;
			this.PointRadius = radius;
			this.PointRadiusIsCircular = circular;
		}

		//--------------------------------------------------------------------------------------------
		/// <summary/>
		public void ChangeTypeToTorus(FVector2 point, FixedPointNumber radius, FixedPointNumber holeSize)
		{
			Type = QueryType.Torus;
			this.PointRadiusCenter = point;
			this.PointRadius = radius;
			// The hole radius is written to the same slot as the circular flag, so calling
			// PointRadiusIsCircular afterwards would overwrite it.
			this.TorusCenterRadius = holeSize;
		}

		//--------------------------------------------------------------------------------------------
		/// <summary/>
		public void ClearOptions()
		{
			// ClearOptions leaves the shape, its points and
			// UseCenterToCenterRangeCheckInMapSearches as they are; it only resets filters,
			// relations, tags and callbacks. Note that SetDefaultFlags does clear the
			// center-to-center flag.
			SetDefaultFlags();

			TeamToRelate = Team.None;
			SelfObject = null;
			RelationTypes.Clear();
			IncludeTags.Clear();
			mIncludeTagsArray = null;
			AbilityWithTargetPrioritiesFilter = null;
			Context = null;
		
			TestSimObject = null;
			TestBuilderObject = null;
			TestBattleObject = null;
		}

		private void SetDefaultFlags()
		{
			mFlags.Clear();

			// defaults
			IgnoreDead = true;

			this.UseCenterToCenterRangeCheckInMapSearches = false;
		}


		//--------------------------------------------------------------------------------------------
		/// <summary>
		/// For Ability finders, populate relation types and IncludeTags (to be used with PassesQueryFilter)
		/// </summary>
		/// <seealso cref="PassesQueryFilter(EVVONEX.PELMEVEL.RTS.ProtoData.ProtoUnit)"/>
		public void PopulateOptions(ProtoAbility ability)
		{
			if (ability == null)
			{
				return;
			}

			// This replaces RelationTypes with the ability's own set, and the priorities then OR
			// their relations on top.
			PopulateRelationOptions(ability.RelationTypes);
			PopulateOptions(ability.TargetPriorities);
		}
		private void PopulateOptions(List<ProtoAbilityTargetingPriority> priorities)
		{
			if (priorities == null)
			{
				return;
			}

			// A single priority folds its tags into IncludeTags. Two or more priorities keep
			// separate groups so that each one is matched on its own. For example, priorities with
			// tags {A} and {B,C} give two groups: a unit passes with A, or with B or C.
			bool		enablePerTagCheck		= priorities.Count > 1;
			int			index					= -1;

			if (enablePerTagCheck)
			{
				this.mIncludeTagsArray = new BitVector64[priorities.Count];
				index = 0;
			}

			foreach (ProtoAbilityTargetingPriority pri in priorities)
			{
				// Relations from all priorities are merged, so a unit that matches any priority's
				// relation passes the relation test.
				this.RelationTypes |= pri.RelationTypes;

				if (enablePerTagCheck)
				{
					this.mIncludeTagsArray[index++] = pri.Tags;
				}
				else
				{
					this.IncludeTags |= pri.Tags;
				}
			}
		}

		/// <summary>
		/// For rules finders, populate relation types (to be used with PassesQueryFilter)
		/// </summary>
		public void PopulateRelationOptions(BitVector32 relationTypes)
		{
			// This replaces the relation set instead of adding to it, so relations that were set
			// earlier are lost.
			this.RelationTypes.Clear();
			this.RelationTypes |= relationTypes;
		}

		//--------------------------------------------------------------------------------------------
		/// <summary>
		/// Set up options so that we find valid sapper support targets.
		/// </summary>
		public void PopulateOptionsForSapperSupport(RTSBattleObject sapper, Team team)
		{
			this.SelfObject					= sapper;
			this.TeamToRelate				= team;

			BitVector32 relationTypes		= new BitVector32();
			relationTypes[(int)RelationType.Ally]	= true;			
			PopulateRelationOptions(relationTypes);

			this.ExcludeUnitsNotCompatForSapperSupport = true;
		}

		/// <summary/>
		private bool TestRelation(Team testTeam, RTSSimObject testObj)
		{
			return TeamExtensions.TestRelation(this.RelationTypes, this.TeamToRelate, this.SelfObject, testTeam, testObj);
		}


		//--------------------------------------------------------------------------------------------
		/// <summary>
		/// <para>You must perform a query BEFORE you call this, especially when</para> 
		/// <para>TargetPriorityFilter is enabled.</para>
		/// </summary>
		public bool PassesQueryFilter(RTSSimObject o)
		{
			if (o == null)
			{
				return false;
			}

			// Battle objects are tested before builder objects. Any other subtype asserts and then
			// passes.
			RTSBattleObject battleObj = o as RTSBattleObject;
			if (battleObj != null)
			{
				return this.PassesQueryFilter(battleObj);
			}
			RTSBuilderObject builderObj = o as RTSBuilderObject;
			if (builderObj != null)
			{
				return this.PassesQueryFilter(builderObj);
			}
			BFDebug.Assert("Unreachable: {0} (instance of {1})", o, o.GetType());

			// Outside debug asserts, an unknown object type is accepted, not rejected.
			return true;
		}

		//--------------------------------------------------------------------------------------------
		/// <summary>
		/// Checks for certain queries (e.g., CanRepairAt) that subclasses custom options.
		/// </summary>
		/// <returns>True if the object passes these tests.</returns>
		public bool PassesObjectTests(RTSSimulation sim, RTSSimObject o)
		{
			if (o == null)
			{
				return false;
			}

			RTSBattleObject battleObj = o as RTSBattleObject;
			if (battleObj != null)
			{
				// The sim is cast to match the object type. A mismatched sim throws
				// InvalidCastException.
				return this.PassesObjectTests((RTSBattleSim)sim, battleObj);
			}

			RTSBuilderObject builderObj = o as RTSBuilderObject;
			if (builderObj != null)
			{
				return this.PassesObjectTests((RTSBuilderSim)sim, builderObj);
			}

			BFDebug.Assert("Unreachable: {0} (instance of {1})", o, o.GetType());

			return true;
		}

		private bool ObjectPassesQueryFilter(RTSSimObject o)
		{
			if (o == null)
			{
				return false;
			}

			if (this.IgnoreWalls && o.IsWall)
			{
				return false;
			}

			return true;
		}


		//--------------------------------------------------------------------------------------------
		/// <summary/>
		public bool PassesObjectTests(RTSBuilderSim sim, RTSBuilderObject obj)
		{

			//check subclass custom objects test first
			if ((TestBuilderObject != null)
				&& (!TestBuilderObject(this, sim, obj)))
			{
				return false;
			}

			//then check entity query tests
			if ((TestSimObject != null)
				&& (!TestSimObject(this, sim, obj)))
			{
				return false;
			}

			return true;
		}

		//--------------------------------------------------------------------------------------------
		/// <summary/>
		public bool PassesQueryFilter(RTSBuilderObject builderObj)
		{
			return ObjectPassesQueryFilter(builderObj) && BuildingPassesQueryFilter(builderObj);
		}


		private bool BuildingPassesQueryFilter(RTSBuilderObject builderObj)
		{
			//if we have a unit
			ProtoUnit builderProtoUnit = builderObj.ProtoUnit;
			// A builder without a ProtoUnit skips the unit and tag checks, but a missing
			// ProtoBuilding always fails.
			if (builderProtoUnit != null)
			{
				//then check it
				if (!PassesQueryFilter(builderProtoUnit))
				{
					//otherwise if we fail, fail
					return false;
				}
			}

			//ok, then check the building
			if (!PassesQueryFilter(builderObj.ProtoBuilding))
			{
				//otherwise if we fail, fail
				return false;
			}

			return true;
		}

		//--------------------------------------------------------------------------------------------
		/// <summary/>
		public bool PassesQueryFilter(ProtoBuilding protoBuilding)
		{
			if (protoBuilding == null)
			{
				return false;
			}

			return true;
		}

		//--------------------------------------------------------------------------------------------
		/// <summary/>
		public bool PassesObjectTests(RTSBattleSim sim, RTSBattleObject obj)
		{
			//check subclass custom objects test first
			if ((TestBattleObject != null)
				&& (!TestBattleObject(this, sim, obj)))
			{
				return false;
			}

			//then check entity query tests
			if ((TestSimObject != null)
				&& (!TestSimObject(this, sim, obj)))
			{
				return false;
			}

			//If using target priorities, check them next
			if (!PassesTargetPriorities(obj))
			{
				return false;
			}

			return true;
		}

		//--------------------------------------------------------------------------------------------
		/// <summary/>
		public bool PassesQueryFilter(RTSBattleObject battleObj)
		{
			return ObjectPassesQueryFilter(battleObj) && UnitPassesQueryFilter(battleObj);
		}


		private bool UnitPassesQueryFilter(RTSBattleObject battleObj)
		{
			// If both IgnoreLiving and IgnoreDead are set, every unit is rejected.
			bool isDead = battleObj.IsDead;

			if (this.IgnoreLiving && !isDead)
			{
				return false;
			}

			if (this.IgnoreDead && isDead)
			{
				return false;
			}

			if (this.IgnoreElementals && battleObj.IsElemental)
			{
				return false;
			}

			if (this.IgnoreDistractedUnits && (battleObj.IsDistracted || battleObj.IsDistractingUnits))
			{
				return false;
			}

			if (this.IgnoreThrowVictims && battleObj.IsThrowVictim)
			{
				return false;
			}

			// Units with CannotTakeDamageFtueHack set still pass this filter even if they cannot
			// take damage.
			if (this.ExcludeCannotTakeDamage && battleObj.CannotTakeDamage && !battleObj.CannotTakeDamageFtueHack)
			{
				return false;
			}

			if (this.ExcludeCannotBeHealed && battleObj.CannotBeHealed)
			{
				return false;
			}

			// Briefly invisible units are always excluded, whatever the flags. No flag turns this
			// off.
			if (battleObj.IsBrieflyInvisible)
			{
				return false;
			}

			// ExcludeUnTargeted keeps only units that at least one other unit is already
			// targeting.
			if (this.ExcludeUnTargeted  ==  true  &&  battleObj.NumberOfTargeters  ==  0)
			{
				return false;
			}

			if (!TestRelation(battleObj.Team, battleObj))
			{
				return false;
			}

			if (!PassesQueryFilter(battleObj.ProtoUnit))
			{
				return false;
			}

			// only allow targets that will offer sapper support
			if (this.ExcludeUnitsNotCompatForSapperSupport && !RTSBattleObject.PassesSapperSupportFilter(battleObj))
			{
				return false;
			}

			ProtoBuilding protoBuilding = battleObj.ProtoBuilding;
			if (protoBuilding != null && !PassesQueryFilter(protoBuilding))
			{
				return false;
			}

			return true;
		}

		//--------------------------------------------------------------------------------------------
		/// <summary>
		/// A query will call this function when testing each object.
		/// </summary>
		public bool PassesQueryFilter(ProtoUnit protoUnit)
		{
			if (protoUnit == null)
			{
				return false;
			}

			if (this.mIncludeTagsArray != null)
			{
				bool passes = false;
				foreach (BitVector64 tagVector in this.mIncludeTagsArray)
				{
					// An empty tag group accepts every unit, so a priority without tags matches
					// anything.
					if (!tagVector.IsAllClear)	// speed: don't bother ANDing if not needed
					{
						if (!protoUnit.Tags.And(tagVector).IsNotZero)
						{
							continue;
						}
					}

					// we've found at least one tag group that passes
					passes = true;
					break;
				}

				if (!passes)
				{
					return false;
				}
			}
			else if (this.IncludeTags.IsNotZero)
			{
				if (protoUnit.Tags.And(this.IncludeTags).IsAllClear)
				{
					return false;
				}
			}

			if (this.ExcludeCanAttack && protoUnit.CanAttack)
			{
				return false;
			}

			if (this.ExcludeCanNotAttack && !protoUnit.CanAttack)
			{
				return false;
			}

			return true;
		}

		//--------------------------------------------------------------------------------------------
		private bool PassesTargetPriorities(RTSBattleObject obj)
		{
			if (this.AbilityWithTargetPrioritiesFilter == null)
			{
				return true;
			}

			RelationType	priorityRelation;
			bool			applyToOwnUnits;
			
			// The out values are not used here; only the sign of the adjustment decides the
			// result.
			FixedPointNumber result = AbilityWithTargetPrioritiesFilter.GetTargetPriorityAdjustment(TeamToRelate, obj.ProtoUnit, obj.Team, obj.HitpointsFraction, out priorityRelation, out applyToOwnUnits, obj);

			// A negative adjustment rejects the target, while zero counts as a valid target.
			return result >= FixedPointNumber.Zero;
		}

		//--------------------------------------------------------------------------------------------
		/// <summary>
		/// Adds the found object's instance id.
		/// </summary>
		public void AddFoundObject(List<int> foundObjSimIds, RTSSimObject foundObj)
		{
			foundObjSimIds.Add(foundObj.InstanceID);
		}

		//--------------------------------------------------------------------------------------------
		/// <summary>
		/// Normal units pass through unchanged, but support units will pass their own Target to satisfy the sapper checks.
		/// </summary>
		public void AddFoundObject(List<int> foundObjSimIds, RTSBattleObject foundObj)
		{
			// In sapper-support mode the unit itself is never returned, only its current target,
			// so one target can be added several times by different supporters.
			RTSBattleObject result = foundObj;
			if (this.ExcludeUnitsNotCompatForSapperSupport)
			{
				// Instead, pass back their target so the Ability can use it.  No target = no fire.  Nothing else to send, really.
				result = foundObj.Target;
				// A supporter that has no target adds nothing, and the list stays shorter than the
				// number of objects that passed.
				if (result == null)
				{
					BFDebug.Assert("ExcludeUnitsNotCompatForSapperSupport failure: {0} passed the query, but doesn't actually have a target and will recieve no support from {1}", foundObj, this.SelfObject);
					return;
				}
			}
			foundObjSimIds.Add(result.InstanceID);
		}
	}
}
