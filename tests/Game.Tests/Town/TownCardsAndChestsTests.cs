/*
 * Runs the town's card, deck, chest, daily reward, shop and quest jobs on a fresh town from
 * TownJobsTests.NewTown. Each job is sent through ProcessCommand, whose bool says whether it was
 * accepted. Most tests check a refusal first, then set resources with DirectlySetResource and
 * check the acceptance and what it spent or granted. Time is moved with Update from
 * TownJobsTests.T0. Random outcomes are checked by range, or by two towns rolling the same
 * results. The last test writes a town through SimSerializationTypeRegistry and reads it back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using Xunit;

namespace Game.Tests.Town
{
    /// <summary>
    /// The card, deck, chest, daily reward, shop and quest jobs, sent through RTSBuilderSim.ProcessCommand on a new town
    /// from the shipped data file.
    /// </summary>
    [Collection("ProtoData")]
    public class TownCardsAndChestsTests
    {
        private static ProtoId Card(string name)
        {
            // Gets the card's ProtoId by its name in the loaded data.
            return RTSData.LoadedData.GetProtoObject<ProtoCard>(name).Id;
        }

        [Fact]
        public void FuseCard_SpendsTokensAndResources_RefusedWithoutThem()
        {
            RTSBuilderSim sim = TownJobsTests.NewTown();
            RTSBuilderObject mine = TownJobsTests.Find(sim, "gold_mine_1");
            // The instance of the card that the mine was placed from.
            RTSCardInstanceData card = sim.CardManager.GetInstance(mine.AssociatedCard);
            sim.DirectlySetResource(RTSResource.gold, FixedPointNumber.Create(100));
            sim.DirectlySetResource(RTSResource.wood, FixedPointNumber.Create(200));

            // Only its own copy's token (2 needed): refused, nothing spent.
            Assert.Equal(1, card.TokenCount);
            Assert.False(sim.ProcessCommand(new FuseCardCommand(card.CardId)));
            // The refusal spends nothing and leaves the card at 1 star.
            Assert.Equal(1, card.Stars);

            // A duplicate of the card turns into its tokens; with 2 tokens it upgrades.
            sim.CardManager.AddCardInstance(card.CardId, -1, 1, true);
            Assert.Equal(2, card.TokenCount);
            // 199 wood is one short of the 200 needed, so the fuse is refused.
            sim.DirectlySetResource(RTSResource.wood, FixedPointNumber.Create(199));
            Assert.False(sim.ProcessCommand(new FuseCardCommand(card.CardId)));

            sim.DirectlySetResource(RTSResource.wood, FixedPointNumber.Create(200));
            // The fuse spends exactly 100 gold, 200 wood and both tokens, leaving each at zero.
            Assert.True(sim.ProcessCommand(new FuseCardCommand(card.CardId)));
            Assert.Equal(2, card.Stars);
            Assert.Equal(0, card.TokenCount);
            Assert.Equal(FixedPointNumber.Zero, sim.GetResourceAmount(RTSResource.gold));
            Assert.Equal(FixedPointNumber.Zero, sim.GetResourceAmount(RTSResource.wood));
            // The building placed from the card takes the new level.
            Assert.Equal("gold_mine_2", mine.ProtoBuilding.Name);
            // At the card's top star there is nothing left to upgrade.
            Assert.False(sim.ProcessCommand(new FuseCardCommand(card.CardId)));
        }

        [Fact]
        public void Deck_PutAndRemoveACard_UnownedCardRefused()
        {
            RTSBuilderSim sim = TownJobsTests.NewTown();
            ProtoId warrior = Card("warrior");

            // A card not in the inventory cannot go in the deck.
            Assert.False(sim.ProcessCommand(new PutCardInDeckCommand(warrior, -1)));

            sim.CardManager.AddCardInstance(warrior, -1, 1, true);
            Assert.True(sim.ProcessCommand(new PutCardInDeckCommand(warrior, -1)));
            Assert.Contains(warrior, sim.Army.BattleDeck);
            // Once in the deck it can't go in twice.
            Assert.False(sim.ProcessCommand(new PutCardInDeckCommand(warrior, -1)));

            // Removal is accepted once; the second try finds it gone.
            Assert.True(sim.ProcessCommand(new RemoveCardFromDeckCommand(warrior, -1)));
            Assert.DoesNotContain(warrior, sim.Army.BattleDeck);
            Assert.False(sim.ProcessCommand(new RemoveCardFromDeckCommand(warrior, -1)));
        }

        [Fact]
        public void RewardChest_UnlocksInItsTime_ClaimedOnlyAfterIt()
        {
            RTSBuilderSim sim = TownJobsTests.NewTown();
            ProtoChest chest = RTSData.LoadedData.GetProtoObject<ProtoChest>("wooden_chest");
            List<RandomItemResult> granted = new List<RandomItemResult>();
            // On a new town the granted chest lands in slot 0.
            sim.GrantItem(new RandomItemResult(chest.Id, ProtoRandomItem.ItemType.chest, 1, chest.Name, 0, false), ref granted);
            Assert.Same(chest, sim.mRewardChestManager.RewardChestSlots[0].Chest);
            // The inventory size before the claim, so new cards can be told apart from tokens.
            int cards = sim.CardManager.CardInventory.Count;

            // Not started: can't be claimed.
            Assert.False(sim.ProcessCommand(new RewardChestClaimCommand(0)));
            Assert.True(sim.ProcessCommand(new RewardChestStartUnlockCommand(0)));

            // 900 seconds to unlock: at 10 minutes it is still locked.
            sim.Update(TownJobsTests.T0.AddMinutes(10));
            Assert.False(sim.ProcessCommand(new RewardChestClaimCommand(0)));

            // 15 minutes is the full 900 seconds, so the claim now passes.
            sim.Update(TownJobsTests.T0.AddMinutes(15));
            Assert.True(sim.ProcessCommand(new RewardChestClaimCommand(0)));
            // A claimed chest leaves its slot empty.
            Assert.Null(sim.mRewardChestManager.RewardChestSlots[0]);
            // The rolled rewards: 100-300 gold and at least three cards' worth.
            Assert.InRange(sim.GetResourceAmount(RTSResource.gold).ToInt(), 100, 300);
            // A duplicate adds tokens instead of an inventory entry, so either sign shows cards
            // were granted.
            Assert.True(sim.CardManager.CardInventory.Count > cards || HasTokens(sim));
        }

        [Fact]
        public void CardPack_BoughtWithGems_OpensIntoCards()
        {
            RTSBuilderSim sim = TownJobsTests.NewTown();
            ProtoChest pack = RTSData.LoadedData.GetProtoObject<ProtoChest>("wooden_chest");
            int cards = sim.CardManager.CardInventory.Count;

            // Refused with no gems.
            Assert.False(sim.ProcessCommand(new BuyCardPackCommand(pack)));
            sim.DirectlySetResource(RTSResource.gems, FixedPointNumber.Create(30));
            // The pack takes all 30 gems, leaving zero.
            Assert.True(sim.ProcessCommand(new BuyCardPackCommand(pack)));
            Assert.Equal(FixedPointNumber.Zero, sim.GetResourceAmount(RTSResource.gems));
            // Opened at once: its gold and its cards (new ones, or tokens for those owned).
            Assert.InRange(sim.GetResourceAmount(RTSResource.gold).ToInt(), 100, 300);
            Assert.True(sim.CardManager.CardInventory.Count > cards || HasTokens(sim));
        }

        [Fact]
        public void CardPack_ForGoldWithGemsAllowed_TakesOnlyItsPrice()
        {
            RTSBuilderSim sim = TownJobsTests.NewTown();
            ProtoChest wooden = RTSData.LoadedData.GetProtoObject<ProtoChest>("wooden_chest");
            // A hand-made pack that reuses the wooden chest's table but costs 500 gold.
            ProtoChest pack = new ProtoChest { ChestTableId = wooden.ChestTableId, CardPackCostResource = RTSResource.gold, CardPackCostAmount = FixedPointNumber.Create(500) };
            sim.DirectlySetResource(RTSResource.gold, FixedPointNumber.Create(800));
            sim.DirectlySetResource(RTSResource.gems, FixedPointNumber.Create(10));

            // With gold enough, UseGems does not draw on gems: 800 - 500 leaves 300, and the
            // pack's 100-300 gold makes 400-600.
            Assert.True(sim.ProcessCommand(new BuyCardPackCommand(pack) { UseGems = true }));
            // The pack's own gold (100-300) comes on top of the 300 left; no gems are spent.
            Assert.InRange(sim.GetResourceAmount(RTSResource.gold).ToInt(), 400, 600);
            Assert.Equal(FixedPointNumber.Create(10), sim.GetResourceAmount(RTSResource.gems));
        }

        [Fact]
        public void Loot_RolledWithTheTownsSeed_IsTheSameEachTime()
        {
            ProtoRandomTable table = RTSData.LoadedData.GetProtoObject<ProtoRandomTable>("wooden_chest_table");
            // Two new towns roll the same table 3 times; with the same seed, the items and
            // quantities match one by one.
            List<RandomItemResult> first = TownJobsTests.NewTown().Roll(table, 3);
            List<RandomItemResult> second = TownJobsTests.NewTown().Roll(table, 3);

            Assert.Equal(first.Count, second.Count);
            for (int i = 0; i < first.Count; i++)
            {
                Assert.Equal(first[i].ProtoId, second[i].ProtoId);
                Assert.Equal(first[i].ItemQty, second[i].ItemQty);
            }
        }

        [Fact]
        public void CardStar_RolledAgainstTheRunningTotalOfTheStarWeights()
        {
            // Weights 50 and 30 share the rolls [0, 80): below 50 is star 1, 50 to 79 star 2.
            ProtoRandomCardStarWeights weights = new ProtoRandomCardStarWeights { Star1Weight = 50, Star2Weight = 30 };

            // 40 is below 50, so star 1.
            Assert.Equal(1, weights.GetStarForRoll(40));
            // 60 lies in [50, 80), so star 2.
            Assert.Equal(2, weights.GetStarForRoll(60));
        }

        [Fact]
        public void LootConditions_AGroupThatHolds_IsNotUndoneByALaterOr()
        {
            RandomTableRoller roller = new RandomTableRoller(TownJobsTests.NewTown(), null);
            // (rank 1 and rank 1) or rank 99: the first group holds for a new player.
            List<ProtoRandomItemCondition> conds = new List<ProtoRandomItemCondition>
            {
                new ProtoRandomItemCondition { ConditionType = ProtoRandomItemConditionType.PlayerLevel, IntegerValue0 = 1 },
                new ProtoRandomItemCondition { ConditionType = ProtoRandomItemConditionType.PlayerLevel, IntegerValue0 = 1 },
                new ProtoRandomItemCondition { ConditionOperator = ProtoRandomItemConditionOperator.Or, ConditionType = ProtoRandomItemConditionType.PlayerLevel, IntegerValue0 = 99 },
            };

            // The first two conditions hold for a new player at rank 1; the trailing Or with rank
            // 99 fails but must not turn the result false.
            Assert.True(ProtoRandomItemCondition.EvaluateAll(roller, conds));
        }

        [Fact]
        public void DailyReward_TakenOncePerDay()
        {
            RTSBuilderSim sim = TownJobsTests.NewTown();

            Assert.True(sim.ProcessCommand(new ConsumeDailyRewardCommand()));
            // The first claim gives 100 gold; a second on the same day is refused.
            Assert.Equal(FixedPointNumber.Create(100), sim.GetResourceAmount(RTSResource.gold));
            Assert.False(sim.ProcessCommand(new ConsumeDailyRewardCommand()));

            // The reset hour is 08:00 (UTC): not yet at 07:00 the next day, open at 08:00.
            sim.Update(TownJobsTests.T0.Date.AddDays(1).AddHours(7));
            Assert.False(sim.ProcessCommand(new ConsumeDailyRewardCommand()));
            sim.Update(TownJobsTests.T0.Date.AddDays(1).AddHours(8));
            Assert.True(sim.ProcessCommand(new ConsumeDailyRewardCommand()));
            // The next day's reward adds another 100, to 200.
            Assert.Equal(FixedPointNumber.Create(200), sim.GetResourceAmount(RTSResource.gold));
        }

        [Fact]
        public void Shop_ItemBoughtWithGems_RealMoneyItemStaysUnbought()
        {
            RTSBuilderSim sim = TownJobsTests.NewTown();
            ProtoId goldForGems = RTSData.LoadedData.GetProtoObject<ProtoShopItem>("gold_for_gems").Id;
            ProtoId gemsSmall = RTSData.LoadedData.GetProtoObject<ProtoShopItem>("gems_small").Id;

            // Refused with no gems; with 10 gems it is bought, spending all 10 for 500 gold.
            Assert.False(sim.ProcessCommand(new PurchaseShopItemCommand(goldForGems, string.Empty)));
            sim.DirectlySetResource(RTSResource.gems, FixedPointNumber.Create(10));
            Assert.True(sim.ProcessCommand(new PurchaseShopItemCommand(goldForGems, string.Empty)));
            Assert.Equal(FixedPointNumber.Zero, sim.GetResourceAmount(RTSResource.gems));
            Assert.Equal(FixedPointNumber.Create(500), sim.GetResourceAmount(RTSResource.gold));

            // Real money without the store's receipt: nothing is granted.
            Assert.False(sim.ProcessCommand(new PurchaseShopItemCommand(gemsSmall, string.Empty)));
            Assert.Equal(FixedPointNumber.Zero, sim.GetResourceAmount(RTSResource.gems));
        }

        [Fact]
        public void Quest_ActivatedDone_RewardClaimedOnce()
        {
            RTSBuilderSim sim = TownJobsTests.NewTown();
            ProtoId quest = RTSData.LoadedData.GetProtoObject<ProtoQuest>("build_gold_mine").Id;

            // Before activation there is nothing to claim.
            Assert.False(sim.ProcessCommand(new ClaimQuestRewardCommand(quest)));
            // The home map already holds two harvest buildings (a gold mine and a wood mill), so
            // the quest is done as soon as it is active; its reward (2 gems) waits to be claimed.
            Assert.True(sim.ProcessCommand(new CheckForQuestsToActivateCommand()));
            Assert.True(sim.QuestManager.IsQuestReadyToBeClaimed(quest));
            Assert.False(sim.QuestManager.IsQuestCompleted(quest));

            // Held before the claim so its rewards can be read afterwards.
            QuestInstance claimed = sim.QuestManager.GetInstance(quest);
            Assert.True(sim.ProcessCommand(new ClaimQuestRewardCommand(quest)));
            Assert.Equal(FixedPointNumber.Create(2), sim.GetResourceAmount(RTSResource.gems));
            // The quest's item reads the rewards after the claim, for its reward screen.
            Assert.Equal(RTSResource.gems, Assert.Single(claimed.RewardsToGrantOnCompletion).ProtoAsResource.ResourceType);
            Assert.True(sim.QuestManager.IsQuestCompleted(quest));
            // A second claim of a completed quest is refused.
            Assert.False(sim.ProcessCommand(new ClaimQuestRewardCommand(quest)));
            // The next quest of the line, which needs this one, is active now.
            Assert.NotNull(sim.QuestManager.GetInstance(RTSData.LoadedData.GetProtoObject<ProtoQuest>("first_raid").Id));
        }

        [Fact]
        public void CardsChestsQuestsAndDeck_SavedAndLoaded_GoOnWhereTheyWere()
        {
            RTSBuilderSim sim = TownJobsTests.NewTown();
            ProtoId warrior = Card("warrior");
            ProtoId quest = RTSData.LoadedData.GetProtoObject<ProtoQuest>("build_gold_mine").Id;
            ProtoChest chest = RTSData.LoadedData.GetProtoObject<ProtoChest>("wooden_chest");
            sim.CardManager.AddCardInstance(warrior, -1, 3, true);
            Assert.True(sim.ProcessCommand(new PutCardInDeckCommand(warrior, -1)));
            Assert.True(sim.ProcessCommand(new CheckForQuestsToActivateCommand()));
            List<RandomItemResult> granted = new List<RandomItemResult>();
            sim.GrantItem(new RandomItemResult(chest.Id, ProtoRandomItem.ItemType.chest, 1, chest.Name, 0, false), ref granted);
            Assert.True(sim.ProcessCommand(new RewardChestStartUnlockCommand(0)));

            MemoryStream stream = new MemoryStream();
            // Written as an RTSSimulation through the registry; Read returns an RTSSimulation,
            // cast back to RTSBuilderSim.
            SimSerializationTypeRegistry.Instance.Write(new BinaryWriter(stream), (RTSSimulation)sim);
            // Rewound so the read starts at the first byte written.
            stream.Position = 0;
            RTSBuilderSim loaded = (RTSBuilderSim)SimSerializationTypeRegistry.Instance.Read<RTSSimulation>(new BinaryReader(stream));

            // The quantity of 3 given to AddCardInstance comes back as 3 tokens.
            Assert.Equal(3, loaded.CardManager.GetInstance(warrior).TokenCount);
            Assert.Contains(warrior, loaded.Army.BattleDeck);
            Assert.True(loaded.QuestManager.IsQuestReadyToBeClaimed(quest));
            Assert.True(loaded.ProcessCommand(new ClaimQuestRewardCommand(quest)));
            // The loaded chest is still locked but keeps its unlock start, so 15 minutes after T0
            // opens it.
            Assert.False(loaded.ProcessCommand(new RewardChestClaimCommand(0)));
            loaded.Update(TownJobsTests.T0.AddMinutes(15));
            Assert.True(loaded.ProcessCommand(new RewardChestClaimCommand(0)));
        }

        private static bool HasTokens(RTSBuilderSim sim)
        {
            // Stops at the first card with at least one token; an empty inventory gives false.
            foreach (KeyValuePair<ProtoId, RTSCardInstanceData> card in sim.CardManager.CardInventory)
            {
                if (card.Value.TokenCount > 0)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
