using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// The battle: the defender's town from a GeneratedBattle, the attacker's army and its mana,
    /// the units fighting on the map grid. It runs in fixed steps of game time: timers, the
    /// commands that are due, pending attacks and heals, then every unit; it ends when every
    /// building is destroyed, the time runs out, the attackers stay idle or the player exits.
    /// </summary>
    public sealed partial class RTSBattleSim : RTSSimulation
    {
        /// <summary>
        /// The Type of a BattleSimCommand.
        /// </summary>
        public enum SimCommand
        {
            GarrisonSpawnFTUE,
            EnableManaRecovery,
            InternalMoveSquad,
            InternalAttack,
            CastAbility,
            BattleAutoStart,
            InvokeUserActivatedAbility,
            ExitBattle,
        }

        /// <summary>
        /// The Type of an RTSBattleSimUxEvent.
        /// </summary>
        public enum SimEvent
        {
            SummonUnit,
            Die,
            PlayEffectInWorld,
            Attack,
            ChainLightning,
            TauntUnitIndicator,
            CharmUnitIndicator,
            HealOverTimeUnitIndicator,
            HealFromDamageUnitIndicator,
            OnLightningUnitIndicator,
            TauntUnitResponse,
            FlaredUnitResponse,
            ResourcesStolen,
            RewardItemsReleased,
            BattleStarted,
            BattleComplete,
            BattleEndingDueToIdleUnits,
            ModifyHealth,
            ModifyArmor,
            DeployLocationInvalid,
            InvokeUserActivatedAbilityFailure,
            SpawnFlare,
            StarGained,
            CastAbilityInvalid,
            AbilityCast,
            ArmyChanged,
            DamageOverTime,
            StunnedUnit,
            UxChanged,
            UnitChangedTeams,
            TemporaryUnitStatChange,
            BattleManaChange,
            BattleManaRush,
            AIStateChanged,
            UnitMove,
            AbilityParametersModded,
            TriggerPassiveAbility,
            UnitDistraction,
            UnitDistracted,
            UnitSelfDestructState,
            UnitPropertyChanged,

            cMaxCount
        }

        private GeneratedBattle mGeneratedBattle;
        private readonly RTSTimerManager mTimerManager;
        public RTSArmy mAttackingArmy;
        public bool mBattleRunning;
        private bool mGameHasStarted;
        private bool mSimEndReached;
        private bool mManaRecoveryEnabled = true;
        private TimeSpan mMaxDuration;
        private TimeSpan mBattleStartTime = cInvalidGameTime;
        private TimeSpan mIdleEndTime = cInvalidGameTime;
        private TimeSpan mBattleEndTime = cInvalidGameTime;
        private FixedPointNumber mManaRegenModifier = FixedPointNumber.Zero;
        private bool[] mStarsEarned;

        /// <summary>
        /// For the type registry: an empty battle that Load fills.
        /// </summary>
        private RTSBattleSim()
        {
            mTimerManager = new RTSTimerManager(this);
            ScaleAOERange = FixedPointNumber.One;
            TeamGlobals = new BattleSimTeamGlobals[(int)Team.cMaxCount];
            UnitIndicesByTeam = new BitSet[(int)Team.cMaxCount];
            for (int i = 0; i < (int)Team.cMaxCount; i++)
            {
                TeamGlobals[i] = new BattleSimTeamGlobals();
                UnitIndicesByTeam[i] = new BitSet(cMaxUnits);
            }

            Summary = new BattleSummary();
            mStarsEarned = new bool[0];
        }

        /// <summary>
        /// Sets up the battle from a generated battle: the defender's map and buildings on a new
        /// grid, the attacking army with full mana, the random stream from seed.
        /// </summary>
        public RTSBattleSim(GeneratedBattle battle, long seed, bool sandboxMode = false)
        {
            if (battle == null)
            {
                throw new ArgumentNullException("battle");
            }

            mGeneratedBattle = battle;
            SandboxMode = sandboxMode;
            Rand = new EVVONEX.Core.Random(seed);
            GameTimeDelta = RTSData.ProtoGlobals.Battle.FrameTimeDelta;
            mTimerManager = new RTSTimerManager(this);
            mMaxDuration = battle.BattleDuration;
            BattleTimerEnabled = mMaxDuration > TimeSpan.Zero;
            ScaleAOERange = FixedPointNumber.One;
            TeamGlobals = new BattleSimTeamGlobals[(int)Team.cMaxCount];
            UnitIndicesByTeam = new BitSet[(int)Team.cMaxCount];
            for (int i = 0; i < (int)Team.cMaxCount; i++)
            {
                TeamGlobals[i] = new BattleSimTeamGlobals();
                UnitIndicesByTeam[i] = new BitSet(cMaxUnits);
            }

            Summary = new BattleSummary();
            Summary.StartTime = DateTime.UtcNow;
            Summary.OpponentData = battle.OpponentData;
            Summary.Defender = battle.OpponentData != null ? battle.OpponentData.User : null;

            ProtoMap map = battle.OpponentData != null && battle.OpponentData.Map != null ? battle.OpponentData.Map : ProtoMap.HomeworldMap;
            Grid = new MapGrid(this, map, false);
            ScratchCellMap = new BitSet(map.CellCountTotal);
            LandingCellsForDeployment = new BitSet(map.CellCountTotal);
            CastableAreaCells = new BitSet(map.CellCountTotal);

            mAttackingArmy = battle.AttackerArmy != null ? battle.AttackerArmy.Clone() : new RTSArmy();
            mAttackingArmy.InitForBattle(this, Team.Attacker);
            mAttackingArmy.InitPowerPoints();

            InitializeTeamCachedValues();
            PlaceDefenderBuildings(battle.OpponentData);
            CountLootBuildings();
            Summary.InitialBuildingCount = DefenderBuildingsRemaining;
            mStarsEarned = new bool[StarConditionCount];
        }

        #region State

        public override bool UsesGameTime
        {
            get { return true; }
        }

        public GeneratedBattle GeneratedBattle
        {
            get { return mGeneratedBattle; }
        }

        public RTSArmy AttackingArmy
        {
            get { return mAttackingArmy; }
        }

        public RTSTimerManager TimerManager
        {
            get { return mTimerManager; }
        }

        public BattleSummary Summary { get; private set; }

        /// <summary>
        /// A battle against one's own town for testing layouts; nothing is kept afterwards.
        /// </summary>
        public bool SandboxMode { get; private set; }

        /// <summary>
        /// True while a recorded battle is played back: the UX must not send commands.
        /// </summary>
        public bool IsReplay { get; set; }

        /// <summary>
        /// The key of the replay being played, or null.
        /// </summary>
        public string FilmReplayKey { get; set; }

        /// <summary>
        /// The real time at which the battle was created, for the replay's diagnostics.
        /// </summary>
        public DateTime DebugRealStartTime
        {
            get { return Summary.StartTime; }
        }

        /// <summary>
        /// True from the first card played (or the auto start) until the battle ends.
        /// </summary>
        public bool IsBattleRunning
        {
            get { return mBattleRunning; }
        }

        public bool GameHasStarted
        {
            get { return mGameHasStarted; }
        }

        public bool SimEndReached
        {
            get { return mSimEndReached; }
        }

        public TimeSpan MaxDuration
        {
            get { return mMaxDuration; }
        }

        public bool BattleTimerEnabled { get; private set; }

        /// <summary>
        /// The time left on the battle clock (the whole duration before the battle starts).
        /// </summary>
        public TimeSpan BattleTimeRemaining
        {
            get
            {
                if (!mGameHasStarted)
                {
                    return mMaxDuration;
                }

                TimeSpan elapsed = CurrentGameTime - mBattleStartTime;
                TimeSpan remaining = mMaxDuration - elapsed;
                return remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero;
            }
        }

        /// <summary>
        /// The game time the battle has been running.
        /// </summary>
        public TimeSpan BattleTimeElapsed
        {
            get { return mGameHasStarted ? CurrentGameTime - mBattleStartTime : TimeSpan.Zero; }
        }

        /// <summary>
        /// Gives the battle more time (an ability's effect).
        /// </summary>
        public void AddBattleTime(TimeSpan time)
        {
            mMaxDuration += time;
        }

        /// <summary>
        /// The scale applied to the radius of area effects (an ability's passive raises it).
        /// </summary>
        public FixedPointNumber ScaleAOERange { get; set; }

        /// <summary>
        /// Unit tags that may be deployed on any free cell, not only in the deploy zones.
        /// </summary>
        public BitVector64 DeployAnywhereUnitTags;

        /// <summary>
        /// Set by the tactician passive: the attacker may direct its squads.
        /// </summary>
        public bool TacticianEnabled { get; set; }

        /// <summary>
        /// The target the attacker's flare points at; units answer it first.
        /// </summary>
        public RTSBattleObject FlareAttackTarget { get; set; }

        public BattleSimTeamGlobals[] TeamGlobals { get; private set; }

        /// <summary>
        /// Cells where the ability being placed may land, built by BuildAbilityDeploymentCellStates.
        /// </summary>
        public BitSet LandingCellsForDeployment { get; private set; }

        /// <summary>
        /// Cells inside the map where a card may be cast at all.
        /// </summary>
        public BitSet CastableAreaCells { get; private set; }

        /// <summary>
        /// A cell-sized scratch set for queries during one update.
        /// </summary>
        public BitSet ScratchCellMap { get; private set; }

        /// <summary>
        /// The subtype the UX's frame-time metrics are logged under while the battle runs (none: null).
        /// </summary>
        public string mSharedUpdateTimerSubType1;

        #endregion

        #region Serialization

        /// <summary>
        /// The base state (clocks, random stream, instances, queued commands), then the battle
        /// it was generated from and its summary so far.
        /// </summary>
        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);
            registry.Write(writer, mGeneratedBattle);
            registry.Write(writer, Summary);
            writer.Write(mGameHasStarted);
            writer.Write(mSimEndReached);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);
            mGeneratedBattle = registry.Read<GeneratedBattle>(reader);
            Summary = registry.Read<BattleSummary>(reader) ?? new BattleSummary();
            mGameHasStarted = reader.ReadBoolean();
            mSimEndReached = reader.ReadBoolean();
            mBattleRunning = mGameHasStarted && !mSimEndReached;
            if (mGeneratedBattle != null)
            {
                mMaxDuration = mGeneratedBattle.BattleDuration;
                BattleTimerEnabled = mMaxDuration > TimeSpan.Zero;
            }
        }

        #endregion

        #region Update

        /// <summary>
        /// Runs one fixed step of game time: the clock, the timers, the commands due by then,
        /// pending attacks and heals, every active unit, then the end checks. Does nothing once
        /// the battle has ended.
        /// </summary>
        public void Update()
        {
            if (mSimEndReached)
            {
                return;
            }

            CurrentGameTime += GameTimeDelta;
            CurrentFractionalGameTime = CurrentGameTime;

            mTimerManager.Update();
            ProcessDueCommands();
            if (mSimEndReached)
            {
                return;
            }

            ProcessPendingActions();
            if (mBattleRunning)
            {
                RegenerateMana();
                UpdateUnits();
            }

            UpdateEndConditions();
        }

        private void ProcessDueCommands()
        {
            RTSSimCommand command;
            while ((command = DequeueDueCommand(IsCommandDue)) != null)
            {
                command.OnProcess(this);
                RecordCommand(command);
                if (mSimEndReached)
                {
                    return;
                }
            }
        }

        private bool IsCommandDue(RTSSimCommand command)
        {
            return command.GameTimeIsInvalid || command.GameTime <= CurrentGameTime;
        }

        private void RegenerateMana()
        {
            if (!mManaRecoveryEnabled || mAttackingArmy == null)
            {
                return;
            }

            FixedPointNumber perSecond = RTSData.ProtoGlobals.Battle.ManaToAdd * (FixedPointNumber.One + mManaRegenModifier);
            if (perSecond <= FixedPointNumber.Zero)
            {
                return;
            }

            FixedPointNumber step = perSecond * FixedPointNumber.FromTimeSpan(GameTimeDelta);
            mAttackingArmy.AddPowerPoints(step, this, false);
        }

        /// <summary>
        /// Changes the rate of mana regeneration by a fraction (0.5 is half again as fast).
        /// </summary>
        public void ApplyManaRegenModifier(FixedPointNumber modifier)
        {
            mManaRegenModifier += modifier;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Runs a battle command by its Type.
        /// </summary>
        public void ProcessBattleCommand(BattleSimCommand command)
        {
            switch ((SimCommand)command.Type)
            {
                case SimCommand.CastAbility:
                    ProcessCastAbility((CastAbilityCommand)command);
                    break;
                case SimCommand.BattleAutoStart:
                    StartBattle();
                    break;
                case SimCommand.ExitBattle:
                    IsQuittingReplay = ((ExitBattleCommand)command).QuitingReplay;
                    EndBattle(BattleEndReason.Exit);
                    break;
                case SimCommand.InternalMoveSquad:
                    ProcessMoveSquad((ArmyAttackCommand)command);
                    break;
                case SimCommand.InternalAttack:
                    ProcessInternalAttack((ArmyAttackCommand)command);
                    break;
                case SimCommand.InvokeUserActivatedAbility:
                    ProcessInvokeUserActivatedAbility((InvokeUserActivatedAbilityCommand)command);
                    break;
                case SimCommand.EnableManaRecovery:
                    mManaRecoveryEnabled = true;
                    break;
                case SimCommand.GarrisonSpawnFTUE:
                    ProcessGarrisonSpawn((FTUEGarrisonSpawnCommand)command);
                    break;
                default:
                    BFDebug.Assert("Unknown battle command {0}", command.Type);
                    break;
            }
        }

        /// <summary>
        /// Starts the battle clock (first card played or auto start); later calls do nothing.
        /// </summary>
        private void StartBattle()
        {
            if (mGameHasStarted)
            {
                return;
            }

            mGameHasStarted = true;
            mBattleRunning = true;
            mBattleStartTime = CurrentGameTime;
            for (int i = 0; i < mUnits.Count; i++)
            {
                RTSBattleObject unit = mUnits[i];
                if (unit != null && !unit.IsDead)
                {
                    unit.OnBattleStarted();
                }
            }

            this.UxEventBattleStarted();
        }

        /// <summary>
        /// Casts a card: the ability must exist and accept the cast (target, area), and the army
        /// must have the mana; a refusal raises CastAbilityInvalid, or DeployLocationInvalid when
        /// the place is wrong. The cast pays the mana, starts the battle and casts the effects.
        /// </summary>
        private void ProcessCastAbility(CastAbilityCommand command)
        {
            RTSEffectArgs args = RTSEffectArgs.Empty;
            args.Trigger = command.Trigger;
            args.SourceAbilityHandle = command.SourceAbilityHandle;
            args.SourceId = command.SourceInstanceId;
            args.TargetId = command.TargetInstanceId;
            args.TargetPosition = command.TargetPosition;

            BattleCardData card = command.SourceAbilityHandle.GetBattleCard(this);
            RTSAbility ability = card != null ? card.Ability : command.SourceAbilityHandle.GetAbility(this);
            if (ability == null || mSimEndReached)
            {
                this.UxEventCastAbilityInvalid(AbilityCanInvokeResult.Failure, ability != null ? ability.Proto : null);
                return;
            }

            AbilityCanInvokeResult result = card != null ? card.CanInvoke(this, args) : ability.CanInvoke(this, args);
            if (result == AbilityCanInvokeResult.InvalidArea || result == AbilityCanInvokeResult.OutsideMap || result == AbilityCanInvokeResult.InvalidAreaIsProtected)
            {
                this.UxEventDeployLocationInvalid(ability.Proto.Id);
                return;
            }

            if (result != AbilityCanInvokeResult.Success)
            {
                this.UxEventCastAbilityInvalid(result, ability.Proto);
                return;
            }

            if (!mAttackingArmy.CanPayAbilityCost(ability))
            {
                this.UxEventCastAbilityInvalid(AbilityCanInvokeResult.Failure, ability.Proto);
                return;
            }

            StartBattle();
            int cost = ability.ActivationCost;
            mAttackingArmy.AddPowerPoints(-(FixedPointNumber)cost, this, false);

            ability.AdjustReadyTimeWithCooldown(this);
            if (card != null)
            {
                card.TimesCast++;
                if (ability.ProtoCard != null && ability.ProtoCard.IsConsumable)
                {
                    card.DurabilityLost++;
                }
            }

            ability.ForceCastEffects(this, args);
            this.UxEventAbilityCast(command.SourceAbilityHandle.Index);
            this.UxEventArmyChanged(true);
        }

        private void ProcessInvokeUserActivatedAbility(InvokeUserActivatedAbilityCommand command)
        {
            RTSAbility ability = command.SourceAbilityHandle.GetAbility(this);
            if (ability == null || !ability.IsAbilityStillUsable)
            {
                this.UxEventInvokeUserActivatedAbilityResponse(InvokeUserActivatedAbilityResult.FailedNoMoreUses);
                return;
            }

            if (ability.IsAbilityOnCooldown(CurrentGameTime))
            {
                this.UxEventInvokeUserActivatedAbilityResponse(InvokeUserActivatedAbilityResult.FailedStillOnCooldown);
                return;
            }

            RTSEffectArgs args = RTSEffectArgs.Empty;
            args.SourceAbilityHandle = command.SourceAbilityHandle;
            args.SourceId = command.SourceInstanceId;
            args.Trigger = ProtoAbility.AbilityTrigger.OnUserActivatedAbility;
            ability.AdjustReadyTimeWithCooldown(this);
            ability.ForceCastEffects(this, args);
            this.UxEventInvokeUserActivatedAbilityResponse(InvokeUserActivatedAbilityResult.Success);
        }

        /// <summary>
        /// Sends the attacker's units of one squad (all for -1) to a cell.
        /// </summary>
        private void ProcessMoveSquad(ArmyAttackCommand command)
        {
            for (int i = 0; i < UnitGroups.Count; i++)
            {
                RTSUnitGroup group = UnitGroups[i];
                if (group == null || group.Team != Team.Attacker)
                {
                    continue;
                }

                if (command.SquadIndex != -1 && group.GroupIndex != command.SquadIndex)
                {
                    continue;
                }

                for (int u = 0; u < group.Units.Count; u++)
                {
                    RTSBattleObject unit = group.Units[u];
                    if (unit != null && !unit.IsDead)
                    {
                        unit.OrderMoveTo(command.Location, true);
                    }
                }
            }
        }

        /// <summary>
        /// Makes one unit attack a target (for Duration seconds when given).
        /// </summary>
        private void ProcessInternalAttack(ArmyAttackCommand command)
        {
            RTSBattleObject unit = InstanceTable.GetUnitIfAlive(command.UnitId);
            RTSBattleObject target = InstanceTable.GetUnitIfAlive(command.TargetId);
            if (unit == null || target == null)
            {
                return;
            }

            unit.AddTargetToStack(target);
            if (command.Duration > FixedPointNumber.Zero)
            {
                mTimerManager.DelayedCallback(command.Duration.ToTimeSpan(), ClearForcedTarget, new KeyValuePair<int, int>(command.UnitId, command.TargetId));
            }
        }

        private void ClearForcedTarget(KeyValuePair<int, int> unitAndTarget)
        {
            RTSBattleObject unit = InstanceTable.GetUnitIfAlive(unitAndTarget.Key);
            if (unit != null && unit.Target != null && unit.Target.InstanceID == unitAndTarget.Value)
            {
                unit.AbortToIdleState();
            }
        }

        private void ProcessGarrisonSpawn(FTUEGarrisonSpawnCommand command)
        {
            RTSBattleObject building = InstanceTable.GetUnitIfAlive(command.UnitId);
            if (building == null || !building.HasUnitSpawner)
            {
                return;
            }

            building.UnitSpawner.SpawnNow();
        }

        #endregion
    }
}
