/*
 * Decides when a battle ends and what the attacker gets from it. UpdateEndConditions checks, in
 * order, total destruction, the battle timer and an idle countdown, and each leads to EndBattle.
 * EndBattle is the one finishing path: it stops timers, drops pending actions, checks the stars a
 * last time, fills the Summary and raises the completion event. Stars come from the map's star
 * conditions, or from three default stars when it has none. Loot depends on shared counters:
 * CountLootBuildings has to run before any StealLoot, because StealLoot divides what the town
 * still holds by the number of storages still standing.
 */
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
        /// Why a battle ended.
        /// </summary>
        public enum BattleEndReason
        {
            /// <summary>
            /// Set when every defender building that counts for destruction has fallen.
            /// </summary>
            AllBuildingsDestroyed,
            /// <summary>
            /// Set when the battle timer is enabled and has run out.
            /// </summary>
            TimeOut,
            /// <summary>
            /// Set once the idle countdown of UpdateIdleEnd completes.
            /// </summary>
            IdleUnits,
            /// <summary>
            /// Set only by ReturnFromScouting.
            /// </summary>
            Exit,
        }

        /// <summary>
        /// The destruction fraction of the first and last default stars (no star conditions on
        /// the map): half the town, then all of it; the middle star is the headquarters.
        /// </summary>
        private static readonly FixedPointNumber cFirstStarDestruction = FixedPointNumber.OneHalf;

        /// <summary>
        /// Builder-object instance ids, one entry for each destroyed building that has an entry in
        /// LootMap.
        /// </summary>
        private readonly List<int> mClaimedLootIds = new List<int>();
        /// <summary>
        /// Storages still standing that hold a share of the gold. CountLootBuildings raises it, and
        /// StealLoot uses it as the divisor and then lowers it by one. The wood counter below works
        /// the same way.
        /// </summary>
        private int mGoldBuildingsRemaining;
        private int mWoodBuildingsRemaining;

        /// <summary>
        /// How the battle ended, once SimEndReached.
        /// </summary>
        public BattleEndReason EndReason { get; private set; }

        /// <summary>
        /// The gold and wood the attacker took from destroyed buildings.
        /// </summary>
        public RaidableResources ResourcesStolenByAttacker = new RaidableResources();

        /// <summary>
        /// The gold the attacker gets from the battle: the loot plus, for a won campaign map, its
        /// reward.
        /// </summary>
        public int TotalGoldRewarded { get; private set; }

        /// <summary>
        /// The wood loot plus, for a won campaign map that rewards wood, its reward.
        /// </summary>
        public int TotalWoodRewarded { get; private set; }

        /// <summary>
        /// The ids (in GeneratedBattle.LootMap) of the reward items released by destroyed
        /// buildings.
        /// </summary>
        public List<int> ClaimedLootIds
        {
            get { return mClaimedLootIds; }
        }

        /// <summary>
        /// Whether each star has been earned so far.
        /// </summary>
        public bool[] StarsEarned
        {
            // Returns the live array, so callers see stars earned later.
            get { return mStarsEarned; }
        }

        private int StarConditionCount
        {
            // Three matches the three default cases in IsStarConditionMet.
            get { return Map.StarConditions.Count > 0 ? Map.StarConditions.Count : 3; }
        }

        #region End conditions

        /// <summary>
        /// Does nothing before the game starts or after it has ended. Destruction is tested before
        /// the timer, so if the last building falls in the same step the time runs out, the reason
        /// is AllBuildingsDestroyed.
        /// </summary>
        private void UpdateEndConditions()
        {
            if (mSimEndReached || !mGameHasStarted)
            {
                return;
            }

            // The InitialBuildingCount guard keeps a map with no counted buildings from ending at
            // once, since its remaining count starts at zero.
            if (Summary.InitialBuildingCount > 0 && DefenderBuildingsRemaining <= 0)
            {
                EndBattle(BattleEndReason.AllBuildingsDestroyed);
                return;
            }

            if (BattleTimerEnabled && BattleTimeRemaining <= TimeSpan.Zero)
            {
                EndBattle(BattleEndReason.TimeOut);
                return;
            }

            UpdateIdleEnd();
        }

        /// <summary>
        /// When no attacking unit acts, nothing is in flight and no card can be cast any more, the
        /// battle ends after EndGameDueToIdleUnitsTime; any activity cancels the countdown.
        /// </summary>
        private void UpdateIdleEnd()
        {
            // All three must hold. Attackers are idle, which also covers none being alive. No
            // projectile or damage tick is pending, since one could still destroy a building. No
            // card can still be cast.
            bool idle = AllUnitsOnOffenseAreIdle && mPendingActions.Count == 0 && !AttackerCanStillCast();
            if (!idle)
            {
                // Any activity during the countdown clears it, so a later idle period starts a
                // fresh, full countdown.
                if (IsGameTimeValid(mIdleEndTime))
                {
                    mIdleEndTime = cInvalidGameTime;
                    this.UxEventBattleEndingDueToIdleUnits(BattleEndingDueToIdleUnitsEvent.Lifecycle.Canceled);
                }

                return;
            }

            if (IsGameTimeInvalid(mIdleEndTime))
            {
                // The first idle step only starts the countdown and returns. Even with a zero idle
                // time, the battle ends on the next step at the earliest.
                mIdleEndTime = GameTimerCreate(RTSData.ProtoGlobals.Battle.EndGameDueToIdleUnitsTime);
                this.UxEventBattleEndingDueToIdleUnits(BattleEndingDueToIdleUnitsEvent.Lifecycle.Started, mIdleEndTime);
                return;
            }

            if (CurrentGameTime >= mIdleEndTime)
            {
                this.UxEventBattleEndingDueToIdleUnits(BattleEndingDueToIdleUnitsEvent.Lifecycle.Finished, mIdleEndTime);
                EndBattle(BattleEndReason.IdleUnits);
            }
        }

        /// <summary>
        /// True while a card of the attacker's deck still has uses (and, for consumables,
        /// durability) left, so more units may come.
        /// </summary>
        private bool AttackerCanStillCast()
        {
            IList<BattleCardData> cards = GetBattleCards(Team.Attacker);
            for (int i = 0; i < cards.Count; i++)
            {
                BattleCardData card = cards[i];
                if (card == null || card.Ability == null || !card.Ability.IsAbilityStillUsable)
                {
                    continue;
                }

                // A consumable needs durability left: starting durability 3 with 3 lost gives 0,
                // so that card is skipped. A non-consumable only needs its ability to be usable.
                if (card.Ability.ProtoCard != null && card.Ability.ProtoCard.IsConsumable
                    && card.StartOfBattleDurability - card.DurabilityLost <= 0)
                {
                    continue;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Ends the battle: the clock stops, the summary is filled and BattleComplete is raised.
        /// </summary>
        public void EndBattle(BattleEndReason reason)
        {
            // Only the first call takes effect, so the first reason recorded is kept.
            if (mSimEndReached)
            {
                return;
            }

            EndReason = reason;
            mSimEndReached = true;
            mBattleRunning = false;
            mBattleEndTime = CurrentGameTime;
            // Stopping the timers and clearing pending actions keeps scheduled casts and in-flight
            // hits from acting after the end.
            mTimerManager.StopAll();
            mPendingActions.Clear();
            // Must come before FillSummary, which counts mStarsEarned. Stars that the final state
            // earns, such as a Quick condition met at this moment, still count.
            UpdateStars();
            FillSummary();
            this.UxEventBattleComplete(Summary, Summary.AttackerWins);
        }

        /// <summary>
        /// Leaves a scouting look at the opponent without a fight.
        /// </summary>
        public void ReturnFromScouting()
        {
            // Unlike EndBattle, this neither checks stars, stops timers, clears pending actions
            // nor records an end time. The event passes false for the win whatever
            // Summary.AttackerWins holds.
            if (mSimEndReached)
            {
                return;
            }

            EndReason = BattleEndReason.Exit;
            mSimEndReached = true;
            mBattleRunning = false;
            FillSummary();
            this.UxEventBattleComplete(Summary, false, true);
        }

        #endregion

        #region Stars and loot

        /// <summary>
        /// Checks every star condition and raises StarGained when a star is newly earned.
        /// </summary>
        private void UpdateStars()
        {
            // Earned stars are never revoked. One UX event reports the whole array, and only when
            // at least one star was newly earned.
            bool changed = false;
            for (int i = 0; i < mStarsEarned.Length; i++)
            {
                if (!mStarsEarned[i] && IsStarConditionMet(i))
                {
                    mStarsEarned[i] = true;
                    changed = true;
                }
            }

            if (changed)
            {
                this.UxEventGetStar(mStarsEarned);
            }
        }

        private bool IsStarConditionMet(int index)
        {
            // Default stars: index 0 at half destruction or more, index 1 when the headquarters
            // has fallen, and any later index when every counted building is destroyed.
            if (Map.StarConditions.Count == 0)
            {
                switch (index)
                {
                    case 0:
                        return Summary.DamagePercent >= cFirstStarDestruction;
                    case 1:
                        return HeadquartersDestroyed();
                    default:
                        return Summary.InitialBuildingCount > 0 && DefenderBuildingsRemaining <= 0;
                }
            }

            ProtoMap.StarConditionData condition = Map.StarConditions[index];
            switch (condition.Type)
            {
                case ProtoMap.StarConditionType.Destruction:
                    // ParamNumeric is a percent and DamagePercent is a fraction, hence the
                    // scaling: 0.75 × 100 = 75 meets a condition of 70.
                    return Summary.DamagePercent * FixedPointNumber.OneHundred >= (FixedPointNumber)condition.ParamNumeric;
                case ProtoMap.StarConditionType.Quick:
                    // Every counted building must fall within ParamNumeric seconds of battle time.
                    // With 90, the elapsed time must be at most 1:30.
                    return Summary.InitialBuildingCount > 0 && DefenderBuildingsRemaining <= 0
                        && BattleTimeElapsed <= TimeSpan.FromSeconds(condition.ParamNumeric);
                case ProtoMap.StarConditionType.Kill:
                    // A defender that shares any single tag with the condition keeps the star from
                    // being earned.
                    return !HasLivingDefenderWithTags(condition.ParamBitVector);
            }

            // Condition types not handled above never earn a star.
            return false;
        }

        /// <summary>
        /// Only true if at least one defender headquarters exists and all of them are dead. A map
        /// without one never earns the default middle star.
        /// </summary>
        private bool HeadquartersDestroyed()
        {
            bool found = false;
            for (int i = 0; i < mUnits.Count; i++)
            {
                RTSBattleObject obj = mUnits[i];
                if (obj == null || obj.Team != Team.Defender || obj.ProtoUnit == null || !obj.ProtoUnit.Tags[ProtoUnitTag.Headquarters])
                {
                    continue;
                }

                found = true;
                if (!obj.IsDead)
                {
                    return false;
                }
            }

            return found;
        }

        private bool HasLivingDefenderWithTags(BitVector64 tags)
        {
            for (int i = 0; i < mDefenderUnits.Count; i++)
            {
                RTSBattleObject obj = mDefenderUnits[i];
                if (obj.IsDead || obj.ProtoUnit == null)
                {
                    continue;
                }

                BitVector64 unitTags = obj.ProtoUnit.Tags;
                for (int bit = 0; bit < 64; bit++)
                {
                    if (tags[bit] && unitTags[bit])
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Counts the defender's gold and wood buildings, which share the town's raidable
        /// resources between them.
        /// </summary>
        private void CountLootBuildings()
        {
            // Adds to the counters rather than setting them, so each call counts the storages
            // again. A building that stores both gold and wood counts toward both.
            for (int i = 0; i < mDefenderUnits.Count; i++)
            {
                ProtoBuilding building = mDefenderUnits[i].ProtoBuilding;
                if (building == null)
                {
                    continue;
                }

                if (building.IsGoldResourceStorage)
                {
                    mGoldBuildingsRemaining++;
                }

                if (building.IsWoodResourceStorage)
                {
                    mWoodBuildingsRemaining++;
                }
            }
        }

        /// <summary>
        /// A destroyed storage gives the attacker its share of what the town still holds; a
        /// building carrying a reward item releases it.
        /// </summary>
        private void StealLoot(RTSBattleObject building)
        {
            // Without opponent data there is nothing to raid, but reward items are still released
            // below.
            RaidableResources raidable = mGeneratedBattle.OpponentData != null ? mGeneratedBattle.OpponentData.Resources : null;
            ProtoBuilding proto = building.ProtoBuilding;
            int gold = 0;
            int wood = 0;
            if (raidable != null && proto != null)
            {
                if (proto.IsGoldResourceStorage && mGoldBuildingsRemaining > 0)
                {
                    // Each storage takes an equal share of what is left, and the last one divides
                    // by 1 and takes the rest. For example, 900 gold over 3 storages gives 300
                    // (900/3), then 300 (600/2), then 300 (300/1).
                    FixedPointNumber left = raidable.Gold - ResourcesStolenByAttacker.Gold;
                    gold = (left / mGoldBuildingsRemaining).ToInt();
                    // The counter drops only after the division, so the divisor includes this
                    // building.
                    mGoldBuildingsRemaining--;
                }

                if (proto.IsWoodResourceStorage && mWoodBuildingsRemaining > 0)
                {
                    FixedPointNumber left = raidable.Wood - ResourcesStolenByAttacker.Wood;
                    wood = (left / mWoodBuildingsRemaining).ToInt();
                    mWoodBuildingsRemaining--;
                }
            }

            if (gold > 0 || wood > 0)
            {
                ResourcesStolenByAttacker.Gold += gold;
                ResourcesStolenByAttacker.Wood += wood;
                this.UxEventResourcesStolen(building.InstanceID, 0, gold, wood);
            }

            List<RandomItemResult> items;
            // LootMap is keyed by the builder object's instance id, while the UX event carries the
            // battle object's id.
            if (building.BuilderObject != null && mGeneratedBattle.LootMap != null
                && mGeneratedBattle.LootMap.TryGetValue(building.BuilderObject.InstanceID, out items))
            {
                mClaimedLootIds.Add(building.BuilderObject.InstanceID);
                for (int i = 0; i < items.Count; i++)
                {
                    this.UxEventRewardItemsReleased(building.InstanceID, items[i]);
                }
            }
        }

        /// <summary>
        /// Writes the end state into the summary: stars, victory, duration, loot, rewards of a
        /// won campaign map, experience and trophies.
        /// </summary>
        private void FillSummary()
        {
            int stars = 0;
            for (int i = 0; i < mStarsEarned.Length; i++)
            {
                if (mStarsEarned[i])
                {
                    stars++;
                }
            }

            Summary.Stars = stars;
            // Victory means at least one star, so victory points equal the star count.
            Summary.AttackerWins = stars > 0;
            Summary.EarnedVictoryPoints = stars;
            Summary.PreviousBestStar = mGeneratedBattle.BestStarRatingBefore;
            Summary.Duration = BattleTimeElapsed;
            Summary.EndArmy = mAttackingArmy.Clone();
            Summary.Attacker = mGeneratedBattle.Attacker;
            // -1 when the winning side's data is absent.
            Summary.WinningBFID = Summary.AttackerWins
                ? (Summary.Attacker != null ? Summary.Attacker.BFID : -1)
                : (Summary.Defender != null ? Summary.Defender.BFID : -1);

            Summary.GoldLooted = ResourcesStolenByAttacker.Gold.ToInt();
            Summary.WoodLooted = ResourcesStolenByAttacker.Wood.ToInt();
            TotalGoldRewarded = Summary.GoldLooted;
            TotalWoodRewarded = Summary.WoodLooted;
            // XP and trophies are reset here, so they are recomputed from scratch on each call.
            Summary.XpEarned = FixedPointNumber.Zero;
            Summary.TrophyDelta = 0;

            if (Summary.AttackerWins && mGeneratedBattle.IsPvE)
            {
                // A map never won before (best rating 0 or less) gives the primary reward and XP,
                // and otherwise the secondary ones. The reward goes to gold or wood according to
                // ResourceToReward, and any other resource adds to neither total.
                bool firstWin = mGeneratedBattle.BestStarRatingBefore <= 0;
                int reward = firstWin ? Map.ResourceReward : Map.SecondaryResourceReward;
                if (Map.ResourceToReward == RTSResource.gold)
                {
                    TotalGoldRewarded += reward;
                }
                else if (Map.ResourceToReward == RTSResource.wood)
                {
                    TotalWoodRewarded += reward;
                }

                Summary.XpEarned = (FixedPointNumber)(firstWin ? Map.PlayerXPReward : Map.SecondaryPlayerXPReward);
            }

            // Trophies change only in PvP with opponent data. They are computed from stars and
            // damage, so a loss can change them too.
            if (mGeneratedBattle.IsPvp && mGeneratedBattle.OpponentData != null)
            {
                Summary.TrophyDelta = mGeneratedBattle.OpponentData.GetAttackerTrophyDelta(stars, Summary.DamagePercent);
            }
        }

        #endregion
    }
}
