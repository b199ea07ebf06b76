/*
 * Runs the town's reward, gift, naming, quest and real-money shop commands from end to end. Each
 * test loads a town against a freshly started in-process server, sends commands the way the
 * screens do, then checks the sim's resources, counters and claim records against amounts taken
 * just before. Send blocks by pumping engine frames until the session callback fires, and it
 * returns whether the sim accepted the command, so a false result means the sim refused it. Some
 * tests first move the town's clock with town.Update or replace its SessionData, so that the
 * command sees the day or the fetched mail it needs.
 */
using System;
using System.Collections.Generic;
using Billing;
using EVVONEX.Anvil;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Session;
using Game.Tests.Start;
using UnityEngine;
using Xunit;

namespace Game.Tests.Town
{
    /// <summary>
    /// The player's reward, gift, name, quest and real-money shop jobs, sent as the screens send them:
    /// through Anvil.UxManager.ProcessBuilderCommand on the town the loader made.
    /// </summary>
    [Collection("EngineLoop")]
    public class TownPlayerCommandsTests : IDisposable
    {
        /// <summary>
        /// Handed to StartTests.LoadTheGame so that the town loads against this server; xUnit
        /// builds a new class instance per test, so each test gets its own server.
        /// </summary>
        readonly GameServer.Server mServer = new GameServer.Server();

        /// <summary>
        /// Resets before the server starts, so that nothing left by an earlier test in the
        /// EngineLoop collection reaches this load.
        /// </summary>
        public TownPlayerCommandsTests()
        {
            StartTests.ResetTheGame();
            mServer.Start(0);
        }

        public void Dispose()
        {
            // Resets again so that the next test in the collection does not inherit this town,
            // then shuts the server down.
            StartTests.ResetTheGame();
            mServer.Dispose();
        }

        /// <summary>
        /// Routes the command through the UX manager and pumps frames until the session's callback
        /// has stored its ProcessResults, so the caller sees the sim's verdict synchronously.
        /// </summary>
        private static bool Send(BuilderUserCommand command)
        {
            RTSSession.ProcessResults results = null;
            Anvil.UxManager.ProcessBuilderCommand(command, result => results = result);
            // Logged in, the callback comes with the server's answer.
            StartTests.FramesUntil(() => results != null);
            return results.SimProcessed;
        }

        /// <summary>
        /// Truncates the fixed-point amount to a whole number, so tests can compare plain integer
        /// sums.
        /// </summary>
        private static int Amount(RTSBuilderSim town, RTSResource resource)
        {
            return town.GetResourceAmount(resource).ToInt();
        }

        /// <summary>
        /// The town's clock at the daily reset hour (08:00) of the day after its own.
        /// </summary>
        private static DateTime NextReset(RTSBuilderSim town)
        {
            // The reset hour on the town's current date; if that moment has already passed, the
            // next day's. With the reset at 08:00 and Now at 10:00 on the 5th, this returns 08:00
            // on the 6th; at 07:00 on the 5th it returns 08:00 on the 5th.
            DateTime reset = town.Now.Date.AddHours(RTSData.ProtoGlobals.DailyRewardResetHour);
            return reset > town.Now ? reset : reset.AddDays(1);
        }

        [Fact]
        public void CalendarReward_TakenOncePerDay_BesideTheDailyReward()
        {
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            // Baselines are read after the load, so every later assertion is relative to the
            // starting town.
            int gold = Amount(town, RTSResource.gold);
            int wood = Amount(town, RTSResource.wood);

            // The calendar's first day: 200 gold; the daily reward's first: 100 gold and 100 wood.
            Assert.True(Send(new ConsumeCalendarRewardCommand()));
            Assert.True(Send(new ConsumeDailyRewardCommand()));
            // 200 calendar gold plus 100 daily gold gives the 300.
            Assert.Equal(gold + 300, Amount(town, RTSResource.gold));
            Assert.Equal(wood + 100, Amount(town, RTSResource.wood));
            // A second claim on the same day is refused, for each of the two rewards
            // independently.
            Assert.False(Send(new ConsumeCalendarRewardCommand()));
            Assert.False(Send(new ConsumeDailyRewardCommand()));

            // After the next reset hour both are open again: the calendar's second day is 200 wood.
            town.Update(NextReset(town));
            Assert.True(Send(new ConsumeCalendarRewardCommand()));
            // The calendar's day counter advanced with this claim.
            Assert.Equal(2, town.CalendarRewardDay);
            // 100 wood from the first daily reward plus 200 from the calendar's second day.
            Assert.Equal(wood + 300, Amount(town, RTSResource.wood));
            Assert.True(Send(new ConsumeDailyRewardCommand()));
            Assert.False(Send(new ConsumeCalendarRewardCommand()));
        }

        [Fact]
        public void CalendarReward_AMonthGivesOnlyItsDays_ANewMonthStartsFromTheFirst()
        {
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            // The first of a month, before the reset hour: seven days of calendar rewards follow.
            DateTime first = new DateTime(town.Now.Year, town.Now.Month, 1, 0, 0, 0, DateTimeKind.Utc).AddMonths(1);
            // Moves the clock to midnight first, so that the town is already in the new month when
            // the loop starts claiming.
            town.Update(first);
            for (int day = 0; day < 7; day++)
            {
                // 09:00 each day lies past the reset hour, so each day's claim is open; days 0 to
                // 6 give seven claims.
                town.Update(first.AddDays(day).AddHours(9));
                Assert.True(Send(new ConsumeCalendarRewardCommand()));
            }

            // The seventh day was the wooden chest, put in a chest slot.
            Assert.Equal("wooden_chest", town.mRewardChestManager.RewardChestSlots[0].Chest.Name);
            // The eighth day is refused, so the month's calendar ends after its seven claims.
            town.Update(first.AddDays(7).AddHours(9));
            Assert.False(Send(new ConsumeCalendarRewardCommand()));

            // The next month's first day gives the first day's 200 gold.
            town.Update(first.AddMonths(1).AddHours(9));
            int gold = Amount(town, RTSResource.gold);
            Assert.True(Send(new ConsumeCalendarRewardCommand()));
            // The counter starts over at 1 in the new month.
            Assert.Equal(1, town.CalendarRewardDay);
            Assert.Equal(gold + 200, Amount(town, RTSResource.gold));
        }

        [Fact]
        public void PlayerGift_Claimed_GivesItsValueInItsResource_Once()
        {
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            int gold = Amount(town, RTSResource.gold);
            // What the server fetched for the gift mail: three gold gift cards of 50 from a friend.
            Dictionary<string, object> payload = new Dictionary<string, object> { { "giftcard", "gold_gift" }, { "qty", 3L } };
            Dictionary<string, object> gift = new Dictionary<string, object>
            {
                { "payload", payload },
                { "from", new Dictionary<string, object> { { "bfid", 42L }, { "user", "Ann" } } },
            };
            // Replaces the whole session data, putting the gift under msgs_gifts keyed by its mail
            // id m1.
            town.SessionData = new Dictionary<string, object> { { "msgs_gifts", new Dictionary<string, object> { { "m1", gift } } } };
            Assert.True(RTSBuilderSim.CanClaimPlayerGift(payload));

            // An id absent from the session data is refused before the real one is claimed.
            Assert.False(Send(new ClaimPlayerGiftCommand("m2")));
            Assert.True(Send(new ClaimPlayerGiftCommand("m1")));

            Assert.Equal(gold + 150, Amount(town, RTSResource.gold));
            RTSBuilderSim.GiftData claimed = Assert.Single(town.GiftsClaimed);
            Assert.Equal("m1", claimed.MailId);
            Assert.Equal("Ann", claimed.FromUsername);
            Assert.Equal(3, claimed.Qty);
            // The claimed card is not added to the card collection; only its resource is granted.
            Assert.Null(town.CardManager.GetInstance(RTSData.LoadedData.GetProtoObject<ProtoCard>("gold_gift").Id));
            // A repeat claim of the same mail is refused and grants nothing.
            Assert.False(Send(new ClaimPlayerGiftCommand("m1")));
            Assert.Equal(gold + 150, Amount(town, RTSResource.gold));
        }

        [Fact]
        public void MailGift_Claimed_RollsItsTable_TheFetchedMailServesOneClaim()
        {
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            int gems = Amount(town, RTSResource.gems);
            // What the server fetched for the claim: the game's gift mail, whose table gives 2 gems.
            Dictionary<string, object> gift = new Dictionary<string, object> { { "payload", new Dictionary<string, object> { { "table", "share_reward" } } } };
            // This gift is read from msgs_mail, not msgs_gifts, and its payload names a table
            // instead of a card.
            town.SessionData = new Dictionary<string, object> { { "msgs_mail", new Dictionary<string, object> { { "g1", gift } } } };

            Assert.True(Send(new ClaimMailGiftCommand("g1")));
            Assert.Equal(gems + 2, Amount(town, RTSResource.gems));
            Assert.Equal("g1", Assert.Single(town.GiftsClaimed).MailId);

            // The outcome is not asserted; the test only checks that no more gems arrive.
            Send(new ClaimMailGiftCommand("g1"));
            Assert.Equal(gems + 2, Amount(town, RTSResource.gems));
        }

        [Fact]
        public void PlayerGift_OnlyAKnownCardInAPositiveQuantity_CanBeClaimed()
        {
            StartTests.LoadTheGame(mServer);

            // A payload with no qty key is accepted.
            Assert.True(RTSBuilderSim.CanClaimPlayerGift(new Dictionary<string, object> { { "giftcard", "gold_gift" } }));
            Assert.False(RTSBuilderSim.CanClaimPlayerGift(new Dictionary<string, object> { { "giftcard", "no_such_card" } }));
            // A zero quantity is refused.
            Assert.False(RTSBuilderSim.CanClaimPlayerGift(new Dictionary<string, object> { { "giftcard", "gold_gift" }, { "qty", 0L } }));
            // A payload with no giftcard key is refused.
            Assert.False(RTSBuilderSim.CanClaimPlayerGift(new Dictionary<string, object> { { "table", "share_reward" } }));
        }

        [Fact]
        public void ChangeName_FreeUntilTheFreeChangesAreUsed_ThenCostsGems()
        {
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            // 60 gems is enough for one paid change of 50, but not for two.
            town.DirectlySetResource(RTSResource.gems, FixedPointNumber.Create(60));

            // The first naming and the one free change cost nothing.
            Assert.True(Send(new ChangeNameCommand("Ann")));
            Assert.True(Send(new ChangeNameCommand("Bea")));
            Assert.Equal("Bea", town.Player.Name);
            // The counter includes the first naming as well as the free change.
            Assert.Equal(2, town.NumberOfNameChanges);
            Assert.Equal(60, Amount(town, RTSResource.gems));

            // Then each change costs 50 gems.
            Assert.True(Send(new ChangeNameCommand("Cleo")));
            // 60 minus 50 leaves 10 gems, fewer than the next change costs.
            Assert.Equal(10, Amount(town, RTSResource.gems));
            // Refused for lack of gems, so the name stays Cleo.
            Assert.False(Send(new ChangeNameCommand("Dora")));
            Assert.Equal("Cleo", town.Player.Name);
        }

        [Fact]
        public void ChangeName_AGeneratedNameIsRefused_ButThePlayersOwn()
        {
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            // The player's own generated name is the prefix followed by their BFID.
            string own = RTSData.ProtoGlobals.GeneratedNameString + town.BFID;

            // The same prefix with a different player's id is refused.
            Assert.False(Send(new ChangeNameCommand(RTSData.ProtoGlobals.GeneratedNameString + (town.BFID + 1))));
            Assert.False(Send(new ChangeNameCommand("player12")));
            Assert.True(Send(new ChangeNameCommand(own)));
            // The accepted name is stored exactly as sent, in RawName.
            Assert.Equal(own, town.Player.RawName);
        }

        [Fact]
        public void Quest_CompletedByCollectingGold_RewardClaimedOnce()
        {
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            ProtoId quest = RTSData.LoadedData.GetProtoObject<ProtoQuest>("collect_gold").Id;
            RTSBuilderObject mine = TownJobsTests.Find(town, "gold_mine_1");
            // Activates the town's eligible quests, so that collect_gold gets an instance to count
            // on.
            Assert.True(Send(new CheckForQuestsToActivateCommand()));
            Assert.NotNull(town.QuestManager.GetInstance(quest));
            int gems = Amount(town, RTSResource.gems);

            // An hour's production of the mine is 500 gold: collecting it is the quest's event.
            town.Update(town.Now.AddHours(1));
            // Before any collection the quest is not complete, so the claim is refused.
            Assert.False(Send(new ClaimQuestRewardCommand(quest)));
            Assert.True(Send(new CollectResourceCommand(mine.InstanceID)));
            // The counter took the 500 gold that the collection delivered.
            Assert.Equal(500, town.QuestManager.GetInstance(quest).GetCounter("collect_gold"));
            Assert.True(town.QuestManager.IsQuestReadyToBeClaimed(quest));

            Assert.True(Send(new ClaimQuestRewardCommand(quest)));
            Assert.Equal(gems + 2, Amount(town, RTSResource.gems));
            Assert.True(town.QuestManager.IsQuestCompleted(quest));
            // A completed quest's reward cannot be claimed a second time.
            Assert.False(Send(new ClaimQuestRewardCommand(quest)));
        }

        [Fact]
        public void Quest_CounterAddsEachMatchingEvent_UntilItsTarget()
        {
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            ProtoId quest = RTSData.LoadedData.GetProtoObject<ProtoQuest>("collect_gold").Id;
            Assert.True(Send(new CheckForQuestsToActivateCommand()));

            town.QuestManager.OnEventFired(new EventDescription("resource", "collect", "gold", "300"));
            // A wood event does not match the collect_gold counter, which stays at 300.
            town.QuestManager.OnEventFired(new EventDescription("resource", "collect", "wood", "300"));
            Assert.Equal(300, town.QuestManager.GetInstance(quest).GetCounter("collect_gold"));
            Assert.False(town.QuestManager.IsQuestReadyToBeClaimed(quest));

            // 300 plus 200 reaches the target, which lies above 300 and at most at 500.
            town.QuestManager.OnEventFired(new EventDescription("resource", "collect", "gold", "200"));
            Assert.True(town.QuestManager.IsQuestReadyToBeClaimed(quest));
        }

        [Fact]
        public void Shop_RealMoneyItem_GoesToTheStore_AndStaysUnbought()
        {
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            ProtoShopItem gemsSmall = RTSData.LoadedData.GetProtoObject<ProtoShopItem>("gems_small");
            int gems = Amount(town, RTSResource.gems);
            // Records each status the store reports back to the purchase callback.
            List<ProtoShopItem.PurchaseStatus> told = new List<ProtoShopItem.PurchaseStatus>();

            // The purchase starts in the store, which answers nothing by itself.
            Assert.True(Anvil.ExecuteIAPShopItemPurchase(gemsSmall, told.Add));
            // About one second of engine time, to show that no status arrives unless the store
            // finishes the purchase.
            for (int frame = 0; frame < 30; frame++)
            {
                EngineLoop.Step(1f / 30f);
            }

            Assert.Empty(told);
            Assert.Equal(gems, Amount(town, RTSResource.gems));
            // The command without the store's receipt is refused.
            Assert.False(Send(new PurchaseShopItemCommand(gemsSmall.Id, string.Empty)));

            // The player cancels in the store: nothing is bought.
            Assert.True(BillingService.FinishPurchase(gemsSmall.InAppPurchaseProductID, PurchaseResult.Canceled));
            Assert.Equal(new[] { ProtoShopItem.PurchaseStatus.Canceled }, told);
            Assert.Equal(gems, Amount(town, RTSResource.gems));
        }
    }
}
