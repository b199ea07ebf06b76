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
        /// Applies a finished battle to the town: loot and rewards, experience, trophies and the
        /// map's best stars; then the battle is gone. Without a summary (a scouted battle left
        /// unfought) nothing is applied.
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

            if (summary.TrophyDelta != 0)
            {
                AddResource(RTSResource.trophies, (FixedPointNumber)summary.TrophyDelta, sessionData, true);
            }

            AddPlayerXp(summary.XpEarned.ToInt());
        }

        #endregion
    }
}
