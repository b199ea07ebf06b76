using System;
using System.Collections.Generic;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed partial class RTSBuilderSim
    {
        #region Battle bridge

        /// <summary>
        /// The best stars won on each campaign map.
        /// </summary>
        public Dictionary<ProtoId, int> MapProgress
        {
            get { return mMapProgress; }
        }

        /// <summary>
        /// A throwaway town of a map's own layout (its placed buildings), seeded from rand.
        /// </summary>
        public static RTSBuilderSim CreateBuilderFromMap(ProtoMap map, EVVONEX.Core.Random rand, EVVONEX.Core.Random rand2, bool temporary = true)
        {
            RTSBuilderSim sim = new RTSBuilderSim();
            long seed = ((long)rand.Range(0, int.MaxValue) << 31) ^ rand2.Range(0, int.MaxValue);
            sim.ResetPlayerData(DateTime.UtcNow, seed, -1L, null, map, temporary);
            return sim;
        }

        /// <summary>
        /// Generates the campaign battle on a map: its town as the opponent, this army attacking.
        /// With a PvE battle definition its army replaces the deck (first-time battles).
        /// </summary>
        public void GeneratePveBattle(ProtoMap map, bool cloneArmy = true, bool isFTUEBattle = false,
            PveBattleDefinition definition = null, bool isAIAutoBattle = false)
        {
            if (map == null)
            {
                BFDebug.Assert("map != null");
                return;
            }

            RTSBuilderSim town = CreateBuilderFromMap(map, new EVVONEX.Core.Random(Rand.Range(0, int.MaxValue)), new EVVONEX.Core.Random(Rand.Range(0, int.MaxValue)));
            OpponentBuilderData opponent = OpponentBuilderData.CreateFromSim(town);
            opponent.User.Name = map.FriendlyName.ToString();

            int bestStars;
            mMapProgress.TryGetValue(map.Id, out bestStars);

            RTSArmy army = Army;
            if (definition != null && definition.BattleArmy.Count > 0)
            {
                army = CreateArmyFromDeployments(definition.BattleArmy);
                cloneArmy = false;
            }

            mGeneratedBattle = GeneratedBattle.CreatePve(this, opponent, army, !isFTUEBattle, bestStars, cloneArmy);
            mGeneratedBattle.IsFTUEBattle = isFTUEBattle;
            mGeneratedBattle.IsAIAutoBattle = isAIAutoBattle;
        }

        /// <summary>
        /// Generates the AI battle of a quest: the quest's AI army (its deployments' cards)
        /// attacks this town by itself.
        /// </summary>
        public void GenerateAIBattle(ProtoId questId)
        {
            ProtoQuest quest = questId.Proto as ProtoQuest;
            AIBattleDefinition definition = quest != null ? quest.PerformAIBattleOnActivation : null;
            if (definition == null)
            {
                BFDebug.Assert("Quest {0} has no AI battle", questId);
                return;
            }

            OpponentBuilderData opponent = OpponentBuilderData.CreateFromSim(this);
            RTSArmy army = CreateArmyFromDeployments(definition.Deployments);
            mGeneratedBattle = GeneratedBattle.CreatePve(this, opponent, army, true, 0, false);
            mGeneratedBattle.IsAIAutoBattle = true;
            mGeneratedBattle.IsSelfBattle = true;
        }

        /// <summary>
        /// Makes a generated player-versus-player battle the one to fight next.
        /// </summary>
        public void StartPvpBattle(GeneratedBattle battle)
        {
            mGeneratedBattle = battle;
        }

        /// <summary>
        /// Generates a battle against this town (sandbox: to try out its defenses).
        /// </summary>
        public void GenerateSelfBattle(bool sandboxMode)
        {
            OpponentBuilderData opponent = OpponentBuilderData.CreateFromSim(this);
            mGeneratedBattle = GeneratedBattle.CreatePvp(this, null, opponent, Army);
            mGeneratedBattle.IsSelfBattle = true;
            mGeneratedBattle.ForBuilderInspectionOnly = sandboxMode;
        }

        /// <summary>
        /// An army of the given cards and stars (an AI's or a scripted battle's), in order.
        /// </summary>
        private RTSArmy CreateArmyFromDeployments(List<AITroopDeployment> deployments)
        {
            RTSArmy army = new RTSArmy();
            army.PlayerLevel = GetPlayerLevel();
            army.TempleLevel = GetTempleLevel();
            for (int i = 0; i < deployments.Count; i++)
            {
                AITroopDeployment deployment = deployments[i];
                ProtoCard card = deployment.CardId.Proto as ProtoCard;
                if (card == null || deployment.CacheOnly)
                {
                    continue;
                }

                army.BattleDeck.Add(card.Id);
                army.BattleAbilities.Add(new BattleCardData(new RuntimeCardReference(card, deployment.Stars)));
            }

            return army;
        }

        /// <summary>
        /// Applies a finished battle to the town: the claimed loot, the rewards of a win (one
        /// table per star: the campaign map's, or the trophy tier's battle chests), resources,
        /// trophies and the map's best stars; the experience waits in XPGained for the results
        /// screen. Then the battle is gone. Without a summary (a scouted battle left unfought)
        /// nothing is applied.
        /// </summary>
        public void EndBattle(List<int> claimedLootIds, BattleSummary summary)
        {
            GeneratedBattle battle = mGeneratedBattle;
            mGeneratedBattle = null;
            if (battle == null || summary == null || battle.ForBuilderInspectionOnly || battle.IsSelfBattle)
            {
                return;
            }

            Dictionary<string, object> sessionData = new Dictionary<string, object>();
            sessionData.Add("category", battle.IsPvp ? transactionType.BattleRewardPVP : transactionType.Other);

            int gold = summary.GoldLooted;
            int wood = summary.WoodLooted;
            if (summary.AttackerWins && battle.IsPvE && battle.OpponentData != null && battle.OpponentData.Map != null)
            {
                ProtoMap map = battle.OpponentData.Map;
                int reward = summary.PreviousBestStar <= 0 ? map.ResourceReward : map.SecondaryResourceReward;
                if (map.ResourceToReward == RTSResource.gold)
                {
                    gold += reward;
                }
                else if (map.ResourceToReward == RTSResource.wood)
                {
                    wood += reward;
                }

                int best;
                mMapProgress.TryGetValue(map.Id, out best);
                if (summary.Stars > best)
                {
                    mMapProgress[map.Id] = summary.Stars;
                }
            }

            if (gold > 0)
            {
                AddResource(RTSResource.gold, (FixedPointNumber)gold, sessionData, false);
            }

            if (wood > 0)
            {
                AddResource(RTSResource.wood, (FixedPointNumber)wood, sessionData, false);
            }

            List<RandomItemResult> granted = new List<RandomItemResult>();
            for (int i = 0; claimedLootIds != null && i < claimedLootIds.Count; i++)
            {
                List<RandomItemResult> items;
                if (battle.LootMap.TryGetValue(claimedLootIds[i], out items))
                {
                    for (int j = 0; j < items.Count; j++)
                    {
                        GrantItem(items[j], ref granted, sessionData);
                    }
                }
            }

            for (int i = 0; summary.AttackerWins && i < summary.Stars; i++)
            {
                RollAndGrant(GetBattleRewardTable(battle, summary.PreviousBestStar, i), ref granted, sessionData);
            }

            if (summary.TrophyDelta != 0)
            {
                AddResource(RTSResource.trophies, (FixedPointNumber)summary.TrophyDelta, sessionData, true);
            }

            XPGained += summary.XpEarned;
            KeepAttackRecord(battle, summary);
        }

        /// <summary>
        /// Keeps the fought battle as the player's newest attack record (its replay is stored on
        /// the server under the record's key).
        /// </summary>
        private void KeepAttackRecord(GeneratedBattle battle, BattleSummary summary)
        {
            AttackRecord record = new AttackRecord();
            record.RecordId = Now.Ticks;
            record.StartTime = summary.StartTime;
            record.Duration = (int)summary.Duration.TotalSeconds;
            record.NumStars = summary.Stars;
            record.TrophyDelta = summary.TrophyDelta;
            record.TotalResourcesStolen.Gold = (FixedPointNumber)summary.GoldLooted;
            record.TotalResourcesStolen.Wood = (FixedPointNumber)summary.WoodLooted;
            record.TotalResourcesLost = new RaidableResources(record.TotalResourcesStolen);
            record.IsFTUE = battle.IsFTUEBattle;
            record.IsAvenge = battle.IsAvenge;
            record.Processed = true;
            record.Viewed = true;
            record.AttackerInfo.SetInfoFields(summary.Attacker ?? battle.Attacker ?? UserInfo.CreateFrom(this));
            UserInfo defender = summary.Defender ?? (battle.OpponentData != null ? battle.OpponentData.User : null);
            if (defender != null)
            {
                record.DefenderInfo.SetInfoFields(defender);
            }

            AttackRecordManager.AttackRecords[record.RecordId] = record;
            AttackRecordManager.CleanupAttackRecords();
        }

        /// <summary>
        /// The reward table of a won battle's star (0 for the first): on a campaign map its table,
        /// or the secondary one for a star won before; in a player battle the battle chest table
        /// of the attacker's trophy tier. Null where there is none.
        /// </summary>
        private ProtoRandomTable GetBattleRewardTable(GeneratedBattle battle, int previousBestStar, int star)
        {
            List<ProtoId> tables;
            if (battle.IsPvE)
            {
                ProtoMap map = battle.OpponentData != null ? battle.OpponentData.Map : null;
                if (map == null)
                {
                    return null;
                }

                tables = previousBestStar <= star ? map.RewardTableIds : map.SecondaryRewardTableIds;
            }
            else
            {
                ProtoLeaderboardTier tier = ProtoLeaderboardTier.GetTierForTrophies(GetResourceAmount(RTSResource.trophies).ToInt());
                tables = tier != null ? tier.BattleChestTableIds : new List<ProtoId>();
            }

            return star < tables.Count ? tables[star].Proto as ProtoRandomTable : null;
        }

        #endregion
    }
}
