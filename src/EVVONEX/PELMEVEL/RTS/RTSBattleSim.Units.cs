using System;
using System.Collections.Generic;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed partial class RTSBattleSim
    {
        /// <summary>
        /// The most units (buildings included) a battle holds; sizes the per-team index sets.
        /// </summary>
        private const int cMaxUnits = 4096;

        private readonly List<RTSBattleObject> mUnits = new List<RTSBattleObject>();
        private readonly List<RTSBattleObject> mActiveUnits = new List<RTSBattleObject>();
        private readonly List<RTSBattleObject> mDefenderUnits = new List<RTSBattleObject>();
        private readonly List<RTSBattleObject> mNoUpdateUnits = new List<RTSBattleObject>();
        private readonly List<PendingAction> mPendingActions = new List<PendingAction>();
        private readonly List<RuntimeCardReference> mDefenderArmy = new List<RuntimeCardReference>();
        private readonly List<BattleCardData> mDefenderCards = new List<BattleCardData>();
        private readonly List<RTSBattleObject> mSpawnersListeningForDeaths = new List<RTSBattleObject>();
        private readonly Dictionary<int, List<int>> mWallTargeters = new Dictionary<int, List<int>>();
        private TeamCachedValues[] mTeamCachedValues;

        /// <summary>
        /// An attack, heal or damage over time waiting for its game time (a projectile in flight).
        /// Ordered by time, then by the order it was added, so equal times resolve the same way
        /// on every run.
        /// </summary>
        private struct PendingAction
        {
            public TimeSpan Time;
            public int Sequence;
            public int TargetId;
            public int SourceId;
            public RTSBaseEffect Effect;
            public DamageValue Damage;
            public bool IsHeal;
            public bool IsArmor;
            public bool IsDamageOverTime;
        }

        private int mPendingSequence;

        /// <summary>
        /// Every unit and building of the battle, by UnitListIndex (dead ones stay, null after
        /// removal).
        /// </summary>
        public List<RTSBattleObject> Units
        {
            get { return mUnits; }
        }

        /// <summary>
        /// The living units and buildings that update each step.
        /// </summary>
        public List<RTSBattleObject> ActiveUnits
        {
            get { return mActiveUnits; }
        }

        /// <summary>
        /// The defender's living units and buildings.
        /// </summary>
        public List<RTSBattleObject> DefenderUnits
        {
            get { return mDefenderUnits; }
        }

        public List<RTSUnitGroup> UnitGroups = new List<RTSUnitGroup>();

        /// <summary>
        /// The UnitListIndex of each living unit, per team (index Team.ToBitIndex()).
        /// </summary>
        public BitSet[] UnitIndicesByTeam { get; private set; }

        /// <summary>
        /// The defender's buildings still standing that count for the destruction percent.
        /// </summary>
        public int DefenderBuildingsRemaining { get; private set; }

        #region Setup

        /// <summary>
        /// Puts the defender's buildings on the grid as battle objects, then lets them set up their
        /// sockets (garrisons, tower spells) once all stand.
        /// </summary>
        /// <summary>
        /// Collects each team's playable cards and applies their skills once for the battle.
        /// </summary>
        private void InitializeTeamCachedValues()
        {
            mTeamCachedValues = new TeamCachedValues[(int)Team.cMaxCount];
            for (int i = 0; i < mTeamCachedValues.Length; i++)
            {
                mTeamCachedValues[i] = new TeamCachedValues(this, (Team)i);
                mTeamCachedValues[i].Initialize();
            }

            // The attacker's cards cast with their skills applied.
            IList<BattleCardData> cards = GetBattleCards(Team.Attacker);
            for (int i = 0; i < cards.Count; i++)
            {
                BattleCardData card = cards[i];
                TeamCardCachedValues values = card != null && card.Ability != null ? GetCardCachedValues(card.Card, Team.Attacker) : null;
                if (values != null)
                {
                    card.Ability.SetCachedValues(values, values.GetAbilityValues(card.Ability.Proto));
                }
            }
        }

        private void PlaceDefenderBuildings(OpponentBuilderData opponent)
        {
            if (opponent == null || opponent.Buildings == null)
            {
                return;
            }

            List<RTSBattleObject> placed = new List<RTSBattleObject>();
            for (int i = 0; i < opponent.Buildings.Count; i++)
            {
                RTSBuilderObject building = opponent.Buildings[i];
                if (building == null || building.ProtoBuilding == null)
                {
                    continue;
                }

                // The building's card gives the object its protos before the builder state (its
                // rotation, which only a building takes) is copied.
                RTSBattleObject obj = CreateUnit(building.RuntimeCardReference, Team.Defender);
                obj.InitializeFromBuilderState(building);
                AddToBattle(obj);
                placed.Add(obj);
            }

            for (int i = 0; i < placed.Count; i++)
            {
                placed[i].SetupDefenseSockets(this);
            }

            for (int i = 0; i < placed.Count; i++)
            {
                placed[i].OnSpawnAfterAllBuildingsArePlaced();
                placed[i].OnPostInitializeDefenderUnits();
            }
        }

        private RTSBattleObject NewBattleObject(Team team)
        {
            RTSBattleObject obj = new RTSBattleObject();
            obj.mSimulation = this;
            obj.Team = team;
            return obj;
        }

        /// <summary>
        /// Registers an object: id, unit list, team set, grid, then its spawn; counts it as a
        /// defender building when it adds to the destruction percent.
        /// </summary>
        private void AddToBattle(RTSBattleObject obj)
        {
            InstanceTable.Add(obj);
            obj.UnitListIndex = mUnits.Count;
            mUnits.Add(obj);
            obj.OnPreSpawn(this);
            Grid.Add(obj);
            obj.OnSpawn(this);

            if (obj.Team != Team.None)
            {
                UnitIndicesByTeam[obj.Team.ToBitIndex()][obj.UnitListIndex] = true;
            }

            if (obj.NeedsUpdates)
            {
                mActiveUnits.Add(obj);
            }
            else
            {
                mNoUpdateUnits.Add(obj);
            }

            if (obj.Team == Team.Defender)
            {
                mDefenderUnits.Add(obj);
                if (obj.IsBuilding && obj.ContributesToVictoryPercent)
                {
                    DefenderBuildingsRemaining++;
                }
            }

            for (int i = 0; i < mActiveUnits.Count; i++)
            {
                if (mActiveUnits[i] != obj)
                {
                    mActiveUnits[i].OnUnitSpawnedInSim(obj);
                }
            }
        }

        #endregion

        #region Units

        /// <summary>
        /// A new unit of the card for the team, not yet in the battle (SummonUnit places it).
        /// </summary>
        public RTSBattleObject CreateUnit(RuntimeCardReference cardRef, Team team)
        {
            RTSBattleObject obj = NewBattleObject(team);
            obj.SetRuntimeCardData(cardRef);
            obj.SetCachedValues(GetCardCachedValues(cardRef, team));
            return obj;
        }

        /// <summary>
        /// The cached values (skills applied) of a team's card, or null for a card the team
        /// could not play.
        /// </summary>
        private TeamCardCachedValues GetCardCachedValues(RuntimeCardReference cardRef, Team team)
        {
            if (team == Team.None || mTeamCachedValues == null)
            {
                return null;
            }

            TeamCardCachedValues values;
            mTeamCachedValues[team.ToBitIndex()].CardCachedValues.TryGetValue(cardRef, out values);
            return values;
        }

        /// <summary>
        /// Brings a created unit into the battle at its position and tells the UX.
        /// </summary>
        public void SummonUnit(RTSBattleObject unit)
        {
            if (unit == null || InstanceTable.Contains(unit.InstanceID))
            {
                return;
            }

            AddToBattle(unit);
            this.UxEventSummon(unit.InstanceID, unit.Proto.Id);
        }

        /// <summary>
        /// Creates one unit of the card at pos for the team and brings it in; with asDefender it
        /// guards the spot it landed on.
        /// </summary>
        public RTSBattleObject SpawnSingleUnit(Vec2i16 pos, RuntimeCardReference cardRef, Team team, bool asDefender)
        {
            RTSBattleObject unit = CreateUnit(cardRef, team);
            unit.Position = pos.ToFVector2();
            if (asDefender)
            {
                unit.SetDefendLocation(null, FixedPointNumber.Zero, unit.Position);
            }

            SummonUnit(unit);
            return unit;
        }

        /// <summary>
        /// A garrison card socketed in a defender building: its spawner draws units from it.
        /// </summary>
        public void AddUnitToDefenderArmy(RuntimeCardReference cardRef)
        {
            if (cardRef.IsNull)
            {
                return;
            }

            mDefenderArmy.Add(cardRef);
        }

        /// <summary>
        /// A building whose spawner refills when its spawned units die.
        /// </summary>
        public void RegisterSpawnComponentOwnersListeningForDeathEvents(RTSBattleObject owner)
        {
            if (!mSpawnersListeningForDeaths.Contains(owner))
            {
                mSpawnersListeningForDeaths.Add(owner);
            }
        }

        /// <summary>
        /// The battle cards (spells and troop cards) a team can cast.
        /// </summary>
        public IList<BattleCardData> GetBattleCards(Team team)
        {
            if (team == Team.Attacker && mAttackingArmy != null)
            {
                return mAttackingArmy.BattleAbilities;
            }

            return mDefenderCards;
        }

        /// <summary>
        /// The god power of a team: the ability of its pinned god card (the god's signature card,
        /// which the deck's god-power slot holds), or null when the team has none. The slot may be
        /// empty, so the god card is not always the first battle card.
        /// </summary>
        public RTSAbility GetGodAbility(Team team)
        {
            IList<BattleCardData> cards = GetBattleCards(team);
            for (int i = 0; i < cards.Count; i++)
            {
                if (cards[i] != null && cards[i].Card.CardProto != null && cards[i].Card.CardProto.IsPinnedGodCard)
                {
                    return cards[i].Ability;
                }
            }

            return null;
        }

        /// <summary>
        /// Makes every card of the attacker's deck ready to cast again.
        /// </summary>
        public void SetAllCardsInDeckAsReady()
        {
            IList<BattleCardData> cards = GetBattleCards(Team.Attacker);
            for (int i = 0; i < cards.Count; i++)
            {
                if (cards[i] != null && cards[i].Ability != null)
                {
                    cards[i].Ability.SetReadyTimer(CurrentGameTime);
                }
            }
        }

        public bool HasActiveUnitsOnTeam(Team team)
        {
            for (int i = 0; i < mActiveUnits.Count; i++)
            {
                RTSBattleObject unit = mActiveUnits[i];
                if (unit.Team == team && !unit.IsDead && !unit.IsBuilding)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when no attacking unit is doing anything (all idle, or none alive).
        /// </summary>
        public bool AllUnitsOnOffenseAreIdle
        {
            get { return AllUnitsIdle(Team.Attacker); }
        }

        public bool AllUnitsOnDefenseAreIdle
        {
            get { return AllUnitsIdle(Team.Defender); }
        }

        private bool AllUnitsIdle(Team team)
        {
            for (int i = 0; i < mActiveUnits.Count; i++)
            {
                RTSBattleObject unit = mActiveUnits[i];
                if (unit.Team == team && !unit.IsDead && !unit.IsBuilding && !unit.IsIdle)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Moves a unit to another team (a charm): its team set and the defender list follow.
        /// </summary>
        public void ChangeTeamOfUnit(RTSBattleObject unit, Team newTeam)
        {
            Team oldTeam = unit.Team;
            if (oldTeam == newTeam)
            {
                return;
            }

            if (oldTeam != Team.None)
            {
                UnitIndicesByTeam[oldTeam.ToBitIndex()][unit.UnitListIndex] = false;
            }

            if (newTeam != Team.None)
            {
                UnitIndicesByTeam[newTeam.ToBitIndex()][unit.UnitListIndex] = true;
            }

            if (oldTeam == Team.Defender)
            {
                mDefenderUnits.Remove(unit);
            }
            else if (newTeam == Team.Defender)
            {
                mDefenderUnits.Add(unit);
            }

            unit.Team = newTeam;
            unit.OnTeamChanged();
            this.UxEventUnitChangedTeams(unit.InstanceID, oldTeam, newTeam);
        }

        /// <summary>
        /// A unit that did not update (a plain building) starts updating (a spell made it act).
        /// </summary>
        public void RemoveUnitFromNoUpdateList(RTSBattleObject unit)
        {
            if (mNoUpdateUnits.Remove(unit) && !mActiveUnits.Contains(unit))
            {
                mActiveUnits.Add(unit);
            }
        }

        /// <summary>
        /// Walks the units at the given list indices, skipping removed ones.
        /// </summary>
        public EnumeratorWrapper<RTSBattleObject, UnitListIndicesEnumerator> GetUnitListIndicesEnumerator(List<int> unitListIndices)
        {
            return new EnumeratorWrapper<RTSBattleObject, UnitListIndicesEnumerator>(new UnitListIndicesEnumerator(mUnits, unitListIndices));
        }

        /// <summary>
        /// The units at a list of unit list indices, in that order; removed units are skipped.
        /// </summary>
        public struct UnitListIndicesEnumerator : IEnumerator<RTSBattleObject>
        {
            private readonly List<RTSBattleObject> mUnitList;
            private readonly List<int> mIndices;
            private int mPosition;
            private RTSBattleObject mCurrent;

            public UnitListIndicesEnumerator(List<RTSBattleObject> units, List<int> indices)
            {
                mUnitList = units;
                mIndices = indices;
                mPosition = -1;
                mCurrent = null;
            }

            public RTSBattleObject Current
            {
                get { return mCurrent; }
            }

            object System.Collections.IEnumerator.Current
            {
                get { return mCurrent; }
            }

            public bool MoveNext()
            {
                if (mIndices == null)
                {
                    return false;
                }

                while (++mPosition < mIndices.Count)
                {
                    int index = mIndices[mPosition];
                    if (index >= 0 && index < mUnitList.Count && mUnitList[index] != null)
                    {
                        mCurrent = mUnitList[index];
                        return true;
                    }
                }

                mCurrent = null;
                return false;
            }

            public void Reset()
            {
                mPosition = -1;
                mCurrent = null;
            }

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// Remembers who attacks a wall, so opening it can send them on.
        /// </summary>
        public void OnWallTargeted(RTSBattleObject wall, RTSBattleObject attacker)
        {
            if (wall == null || attacker == null)
            {
                return;
            }

            List<int> attackers;
            if (!mWallTargeters.TryGetValue(wall.InstanceID, out attackers))
            {
                attackers = new List<int>();
                mWallTargeters.Add(wall.InstanceID, attackers);
            }

            if (!attackers.Contains(attacker.InstanceID))
            {
                attackers.Add(attacker.InstanceID);
            }
        }

        public void OnWallUnTargeted(RTSBattleObject wall, RTSBattleObject attacker)
        {
            List<int> attackers;
            if (wall != null && attacker != null && mWallTargeters.TryGetValue(wall.InstanceID, out attackers))
            {
                attackers.Remove(attacker.InstanceID);
            }
        }

        /// <summary>
        /// The defense card socketed in a building's card, or Null.
        /// </summary>
        public static RuntimeCardReference GetSocketedDefenseCard(RuntimeCardReference cardRef)
        {
            return GetSocketedCard(cardRef, false);
        }

        /// <summary>
        /// The spell card socketed in a building's card, or Null.
        /// </summary>
        public static RuntimeCardReference GetSocketedSpellCard(RuntimeCardReference cardRef)
        {
            return GetSocketedCard(cardRef, true);
        }

        /// <summary>
        /// The card socketed in a building (its building level names it), levelled with the
        /// building's card, when it is a spell (spell) or not (defense).
        /// </summary>
        private static RuntimeCardReference GetSocketedCard(RuntimeCardReference cardRef, bool spell)
        {
            ProtoBuilding building = cardRef.IsNull ? null : cardRef.ProtoBuilding;
            if (building == null || building.SocketedCardId.IsNull)
            {
                return RuntimeCardReference.Null;
            }

            ProtoCard socketed = building.SocketedCardId.Proto as ProtoCard;
            if (socketed == null || socketed.IsSpellCard != spell)
            {
                return RuntimeCardReference.Null;
            }

            return new RuntimeCardReference(socketed, cardRef);
        }

        /// <summary>
        /// Whether destroying this object adds to the destruction percent: a defender building
        /// that is not a wall, decoration or expansion blocker.
        /// </summary>
        public static bool ContributesToVictoryPercent(RTSBattleObject obj)
        {
            return obj.IsBuilding && obj.Team == Team.Defender && !obj.IsWall && !obj.IsDecoration
                && !obj.IsExpansionBlocker && !obj.IsForBuilderInspectionOnly;
        }

        private void UpdateUnits()
        {
            // A copy: units spawned during the step start updating on the next one.
            int count = mActiveUnits.Count;
            for (int i = 0; i < count && i < mActiveUnits.Count; i++)
            {
                RTSBattleObject unit = mActiveUnits[i];
                if (!unit.IsDead)
                {
                    unit.Update();
                }
            }

            for (int i = 0; i < UnitGroups.Count; i++)
            {
                UnitGroups[i].Update();
            }
        }

        #endregion

        #region Pending attacks and heals

        /// <summary>
        /// An attack by source on target that lands at time (a projectile's hit).
        /// </summary>
        public void AddPendingAttack(TimeSpan time, int targetId, int sourceId, RTSBaseEffect effect, DamageValue damage)
        {
            PendingAction action = new PendingAction();
            action.Time = time;
            action.TargetId = targetId;
            action.SourceId = sourceId;
            action.Effect = effect;
            action.Damage = damage;
            AddPendingAction(action);
        }

        /// <summary>
        /// A heal (or, with armor, an armor regain) of target by source at time.
        /// </summary>
        public void AddPendingHeal(TimeSpan time, int targetId, int sourceId, RTSBaseEffect effect, DamageValue amount, bool armor)
        {
            PendingAction action = new PendingAction();
            action.Time = time;
            action.TargetId = targetId;
            action.SourceId = sourceId;
            action.Effect = effect;
            action.Damage = amount;
            action.IsHeal = true;
            action.IsArmor = armor;
            AddPendingAction(action);
        }

        /// <summary>
        /// A tick of damage over time on target at time.
        /// </summary>
        public void AddPendingDOTAttack(TimeSpan time, int targetId, DamageValue damage)
        {
            PendingAction action = new PendingAction();
            action.Time = time;
            action.TargetId = targetId;
            action.SourceId = -1;
            action.Damage = damage;
            action.IsDamageOverTime = true;
            AddPendingAction(action);
        }

        private void AddPendingAction(PendingAction action)
        {
            action.Sequence = mPendingSequence++;
            int index = mPendingActions.Count;
            while (index > 0 && mPendingActions[index - 1].Time > action.Time)
            {
                index--;
            }

            mPendingActions.Insert(index, action);
        }

        /// <summary>
        /// Resolves every pending action whose time has come, in time order.
        /// </summary>
        private void ProcessPendingActions()
        {
            while (mPendingActions.Count > 0 && mPendingActions[0].Time <= CurrentGameTime)
            {
                PendingAction action = mPendingActions[0];
                mPendingActions.RemoveAt(0);

                RTSBattleObject target = InstanceTable.GetUnitIfAlive(action.TargetId);
                if (target == null)
                {
                    continue;
                }

                if (action.IsHeal)
                {
                    target.ApplyHeal(action.Damage, action.SourceId, action.Effect, action.IsArmor);
                }
                else
                {
                    target.ApplyAttackManual(action.Damage, action.SourceId, action.Effect);
                }
            }
        }

        /// <summary>
        /// Casts an ability's effects after delay; the timer can be canceled.
        /// </summary>
        public RTSTimerBase ScheduleAbilityCast(TimeSpan delay, RTSAbility ability, RTSEffectArgs args)
        {
            return mTimerManager.DelayedCallback(delay, CastScheduledAbility, new KeyValuePair<RTSAbility, RTSEffectArgs>(ability, args));
        }

        private void CastScheduledAbility(KeyValuePair<RTSAbility, RTSEffectArgs> abilityAndArgs)
        {
            if (mSimEndReached || abilityAndArgs.Key == null)
            {
                return;
            }

            abilityAndArgs.Key.CastEffectsByTrigger(this, abilityAndArgs.Value);
        }

        #endregion

        #region Deaths

        /// <summary>
        /// Called by a unit when it dies: it leaves the lists and the grid; a defender building
        /// counts towards the destruction, its loot goes to the attacker and the stars are checked.
        /// </summary>
        public void OnUnitDied(RTSBattleObject unit, int attackerId, RTSAbility ability)
        {
            mActiveUnits.Remove(unit);
            mNoUpdateUnits.Remove(unit);
            mDefenderUnits.Remove(unit);
            if (unit.Team != Team.None)
            {
                UnitIndicesByTeam[unit.Team.ToBitIndex()][unit.UnitListIndex] = false;
            }

            if (FlareAttackTarget == unit)
            {
                FlareAttackTarget = null;
            }

            Grid.Remove(unit);
            mWallTargeters.Remove(unit.InstanceID);
            this.UxEventDie(unit.InstanceID, attackerId, ability);

            if (unit.Team == Team.Defender && unit.IsBuilding && unit.ContributesToVictoryPercent)
            {
                DefenderBuildingsRemaining--;
                Summary.AddDestroyedBuilding(unit.Proto.Id);
                StealLoot(unit);
                UpdateStars();
            }

            for (int i = 0; i < mSpawnersListeningForDeaths.Count; i++)
            {
                RTSBattleObject owner = mSpawnersListeningForDeaths[i];
                if (owner != unit && !owner.IsDead && owner.HasUnitSpawner)
                {
                    owner.UnitSpawner.OnUnitDied(unit);
                }
            }
        }

        #endregion
    }
}
