/*
 * Estimates what it costs a pathing unit to get through dynamic obstructions on the grid, in the
 * unit's own damage terms. InitializeForNewGame sizes the per-obstruction arrays.
 * InitializeForNewUnit then works out the unit's damage per second and its wall rules from its
 * ability and behavior data. After that, GetObstructionCost scans a footprint for the first
 * obstructed cell and returns that obstruction's cost, working it out once through
 * CalculateBattleCost and caching it. The cache is cleared whenever the unit changes or the
 * refresh timer expires.
 */
namespace EVVONEX.PELMEVEL.RTS
{
    using EVVONEX.Core;
    using EVVONEX.Core.Collections;
    using EVVONEX.Core.Math;
    using EVVONEX.Core.Time;
    using EVVONEX.PELMEVEL.RTS.ProtoData;
    using System;
    using System.CodeDom.Compiler;
    using System.Runtime.CompilerServices;

    public sealed class GridPatherDynamicObstructionCostManager
    {
        /// <summary>
        /// ProtoId.Null means no unit is set; GetObstructionCost then returns zero for every cell.
        /// </summary>
        private ProtoId mUnitType = ProtoId.Null;
        private bool mUnitignoreWallBattleCostMovementMultiplier;
        private TeamCardCachedValues mUnitCardCachedValues;
        private ProtoAbility mUnitAbility;
        private FixedPointNumber mUnitDps;
        private FixedPointNumber mUnitWallTimeCostModifier = FixedPointNumber.One;
        private FixedPointNumber mUnitWallBattleCostForMovement;
        /// <summary>
        /// Cached costs are kept for at most this long per unit before InitializeForNewUnit
        /// recomputes them, since obstruction health changes during battle.
        /// </summary>
        private TimeSpan mRefreshRate = TimeUtils.FromSeconds(5);
        /// <summary>
        /// Game timer handle from GameTimerCreate; cInvalidGameTime means no unit has been
        /// initialized yet, which forces a refresh.
        /// </summary>
        private TimeSpan mInitializeForNewUnitGameTime = RTSSimulation.cInvalidGameTime;
        private MapGrid mGrid;
        /// <summary>
        /// Bit i is set once obstruction i's cost has been computed; mObstructionBattleCosts[i] is
        /// only read while this bit is set.
        /// </summary>
        private BitSet mObstructionEncountered;
        private FixedPointNumber[] mObstructionBattleCosts;

        public GridPatherDynamicObstructionCostManager(RTSGridPather pather)
        {
            this.mGrid = pather.Grid;
        }

        /// <summary>
        /// Copies another manager's state, including its cost cache, onto a new pather's grid; src
        /// must already have had InitializeForNewGame called so its arrays exist.
        /// mUnitCardCachedValues is not copied and stays unset until the next
        /// InitializeForNewUnit(RTSBattleObject).
        /// </summary>
        public GridPatherDynamicObstructionCostManager(RTSGridPather pather, GridPatherDynamicObstructionCostManager src) : this(pather)
        {
            this.mRefreshRate = src.mRefreshRate;
            this.mInitializeForNewUnitGameTime = src.mInitializeForNewUnitGameTime;
            this.mObstructionEncountered = new BitSet(src.mObstructionEncountered);
            this.mObstructionBattleCosts = new FixedPointNumber[src.mObstructionBattleCosts.Length];
            Array.Copy(src.mObstructionBattleCosts, this.mObstructionBattleCosts, this.mObstructionBattleCosts.Length);
            this.mUnitType = src.mUnitType;
            this.mUnitAbility = src.mUnitAbility;
            this.mUnitDps = src.mUnitDps;
            this.mUnitignoreWallBattleCostMovementMultiplier = src.mUnitignoreWallBattleCostMovementMultiplier;
            this.mUnitWallTimeCostModifier = src.mUnitWallTimeCostModifier;
            this.mUnitWallBattleCostForMovement = src.mUnitWallBattleCostForMovement;
        }

        /// <summary>
        /// Returns seconds of attacking needed to clear obstruction obsId. Walls with a movement
        /// battle cost get that flat cost instead of a health-based time.
        /// </summary>
        private FixedPointNumber CalculateBattleCost(int obsId)
        {
            if (this.mUnitDps.IsZero)
            {
                // With no damage output the unit can never break through, so the cost is the
                // largest value.
                return FixedPointNumber.MaxValue;
            }
            SimObjectDynamicObstructionData data = this.mGrid.DynamicObstructions[obsId];
            // A nonzero wall battle cost replaces the health-based estimate for walls.
            if (data.IsWall && !this.mUnitWallBattleCostForMovement.IsZero)
            {
                FixedPointNumber wallCost = this.mUnitWallBattleCostForMovement;
                if (data.NumberOfAttackers > 0)
                {
                    // A wall already under attack by others is costed as free for this unit.
                    wallCost = FixedPointNumber.Zero;
                }
                return wallCost;
            }
            FixedPointNumber health = data.EstimatedHealthFactoringAttackers;
            // Example: estimated health 300 and dps 20 give 15 seconds; a wall modifier of 2 makes
            // it 30, and 0 (jumping units) makes it 0.
            FixedPointNumber timeToDestroy = health / this.mUnitDps;
            if (data.IsWall)
            {
                timeToDestroy *= this.mUnitWallTimeCostModifier;
            }
            return timeToDestroy;
        }

        /// <summary>
        /// Returns the cost of the first dynamic obstruction found under a footprint anchored at
        /// cell, or zero if none is found or no unit is set. Only one obstruction is costed even if
        /// the footprint covers several.
        /// </summary>
        public FixedPointNumber GetObstructionCost(GridCellPosition cell, Vec2i16 footprint)
        {
            if (this.mUnitType == ProtoId.Null)
            {
                return FixedPointNumber.Zero;
            }
            int gridWidth = this.mGrid.ProtoMap.GridWidth;
            int obstructionId = -1;
            int rowIndex = cell.Index;
            bool stop = false;
            // Rows step by the grid width from the anchor index. Example: width 100, anchor 250,
            // footprint 2x2 checks 250, 251, 350, 351.
            for (int row = 0; !stop && (row < footprint.y); row++)
            {
                int index = rowIndex;
                for (int column = 0; column < footprint.x; column++)
                {
                    // Reaching past the last cell ends the whole scan, not only the current row.
                    if (index >= this.mGrid.Cells.Length)
                    {
                        stop = true;
                        break;
                    }
                    obstructionId = this.mGrid.GetCellDynamicObstructionId(this.mGrid.Cells[index].CellPosition);
                    if (obstructionId != -1)
                    {
                        stop = true;
                        break;
                    }
                    index++;
                }
                rowIndex += gridWidth;
            }
            if (obstructionId == -1)
            {
                return FixedPointNumber.Zero;
            }
            // Cached costs are reused until InitializeCosts clears the bitset.
            if (this.mObstructionEncountered[obstructionId])
            {
                return this.mObstructionBattleCosts[obstructionId];
            }
            this.mObstructionEncountered[obstructionId] = true;
            FixedPointNumber cost = this.CalculateBattleCost(obstructionId);
            this.mObstructionBattleCosts[obstructionId] = cost;
            return cost;
        }

        /// <summary>
        /// Must run before any other call, because it allocates the two arrays sized to the grid's
        /// dynamic obstruction count.
        /// </summary>
        public void InitializeForNewGame()
        {
            this.mObstructionEncountered = new BitSet(this.mGrid.DynamicObstructions.Count, false, true);
            this.mObstructionBattleCosts = new FixedPointNumber[this.mGrid.DynamicObstructions.Count];
            this.InitializeCosts(true);
        }

        /// <summary>
        /// Stores the object's card values for the damage estimate, then delegates using its
        /// current or first non-passive ability.
        /// </summary>
        public void InitializeForNewUnit(RTSBattleObject obj)
        {
            this.mUnitCardCachedValues = obj.CachedValues;
            RTSAbility currentAbilityUsageOrFirstNonPassiveAbility = obj.CurrentAbilityUsageOrFirstNonPassiveAbility;
            ProtoAbility unitAbility = null;
            if (currentAbilityUsageOrFirstNonPassiveAbility != null)
            {
                unitAbility = currentAbilityUsageOrFirstNonPassiveAbility.Proto;
            }
            else
            {
                BFDebug.Assert("obj.CurrentAbilityUsageOrFirstNonPassiveAbility != null. {0}", (object) obj);
            }
            this.InitializeForNewUnit(obj.ProtoUnit, unitAbility, obj.IgnoreWallBattleCostMovementMultiplier);
        }

        /// <summary>
        /// Uses whatever card values were last stored by the RTSBattleObject overload. It
        /// recomputes dps and wall rules only when the refresh timer has run out or the unit type,
        /// ability or wall flag differs.
        /// </summary>
        public void InitializeForNewUnit(ProtoUnit unitType, ProtoAbility unitAbility, bool ignoreWallBattleCostMovementMultiplier = false)
        {
            if (unitAbility == null)
            {
                BFDebug.Assert("unitAbility != null. {0}", unitType);
                // A missing ability is treated as no unit, which falls through to clearing
                // mUnitType.
                unitType = null;
            }
            if (unitType != null)
            {
                bool refreshExpired = (this.mInitializeForNewUnitGameTime == RTSSimulation.cInvalidGameTime) || this.mInitializeForNewUnitGameTime.GameTimerHasFinished(this.mGrid.Simulation);
                bool unitChanged = ((this.mUnitType != unitType.Id) || (this.mUnitAbility != unitAbility)) || (this.mUnitignoreWallBattleCostMovementMultiplier != ignoreWallBattleCostMovementMultiplier);
                if (refreshExpired || unitChanged)
                {
                    this.mUnitType = unitType.Id;
                    this.mUnitAbility = unitAbility;
                    this.mInitializeForNewUnitGameTime = this.mGrid.Simulation.GameTimerCreate(this.mRefreshRate);
                    FixedPointNumber estimatedRawDamage = unitAbility.GetEstimatedRawDamage(this.mUnitCardCachedValues);
                    FixedPointNumber cooldown = unitAbility.GetCooldown(unitType);
                    FixedPointNumber castTime = unitAbility.GetCastTime(unitType);
                    if (cooldown == FixedPointNumber.Zero)
                    {
                        // A zero cooldown is replaced by one so the dps division below never
                        // divides by zero.
                        cooldown = FixedPointNumber.One;
                    }
                    FixedPointNumber attackInterval = cooldown;
                    if (castTime > FixedPointNumber.Zero)
                    {
                        attackInterval += castTime;
                    }
                    // Example: raw damage 40, cooldown 1.5, cast time 0.5 give 40 / 2 = 20 damage
                    // per second.
                    this.mUnitDps = estimatedRawDamage / attackInterval;
                    ProtoUnitBehavior proto = (ProtoUnitBehavior) unitType.BehaviorId.Proto;
                    this.mUnitWallBattleCostForMovement = FixedPointNumber.Zero;
                    this.mUnitWallTimeCostModifier = FixedPointNumber.One;
                    this.mUnitignoreWallBattleCostMovementMultiplier = ignoreWallBattleCostMovementMultiplier;
                    // Walls get a flat movement battle cost of SecondsPerCellMove times the
                    // multiplier, unless the unit jumps walls or the caller asked to ignore it.
                    if (!ignoreWallBattleCostMovementMultiplier && (proto != null))
                    {
                        if (proto.JumpsOverWalls)
                        {
                            this.mUnitWallBattleCostForMovement = FixedPointNumber.Zero;
                        }
                        else if (proto.HasWallBattleCostMovementMultiplier)
                        {
                            this.mUnitWallBattleCostForMovement = unitType.SecondsPerCellMove * proto.WallBattleCostMovementMultiplier;
                        }
                    }
                    // A positive modifier from data scales wall destroy time; jumping units get
                    // zero, so walls cost them nothing.
                    if ((proto != null) && proto.WallTimeCostModifier.IsPositive)
                    {
                        if (proto.JumpsOverWalls)
                        {
                            this.mUnitWallTimeCostModifier = FixedPointNumber.Zero;
                        }
                        else
                        {
                            this.mUnitWallTimeCostModifier = proto.WallTimeCostModifier;
                        }
                    }
                    // Clears the cache so every obstruction is recosted lazily with the new unit
                    // values.
                    this.InitializeCosts(false);
                }
            }
            else
            {
                this.mUnitType = ProtoId.Null;
                this.mUnitAbility = null;
            }
        }

        /// <summary>
        /// Fills every cost slot with -1 and clears the encountered bits. firstTime skips the clear
        /// because InitializeForNewGame has just made a fresh bitset.
        /// </summary>
        private void InitializeCosts(bool firstTime = false)
        {
            FixedPointNumber negativeOne = FixedPointNumber.NegativeOne;
            for (int i = 0; i < this.mObstructionBattleCosts.Length; i++)
            {
                this.mObstructionBattleCosts[i] = negativeOne;
            }
            if (!firstTime && (this.mObstructionEncountered.Cardinality > 0))
            {
                this.mObstructionEncountered.Clear();
            }
        }
    }
}
