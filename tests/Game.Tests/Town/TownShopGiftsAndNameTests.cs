using System;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Anvil;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Server;
using EVVONEX.Session;
using Game.Tests.Start;
using UnityEngine;
using Xunit;

namespace Game.Tests.Town
{
    /// <summary>
    /// The deck screen's save, the rotating and real-money shop, gifts sent and claimed, and the
    /// player's name, from the start (server stand-in, the loader to FINISHED) with the commands
    /// sent as the screens send them.
    /// </summary>
    [Collection("EngineLoop")]
    public class TownShopGiftsAndNameTests : IDisposable
    {
        readonly GameServer.Server mServer = new GameServer.Server();

        public TownShopGiftsAndNameTests()
        {
            StartTests.ResetTheGame();
            mServer.Start(0);
        }

        public void Dispose()
        {
            StartTests.ResetTheGame();
            mServer.Dispose();
        }

        private static bool Send(BuilderUserCommand command)
        {
            RTSSession.ProcessResults results = null;
            Anvil.UxManager.ProcessBuilderCommand(command, result => results = result);
            StartTests.FramesUntil(() => results != null);
            return results.SimProcessed;
        }

        private static T Wait<T>(Action<Action<T>> call) where T : class
        {
            T got = null;
            call(r => got = r);
            StartTests.FramesUntil(() => got != null);
            return got;
        }

        private static int Amount(RTSBuilderSim town, RTSResource resource)
        {
            return town.GetResourceAmount(resource).ToInt();
        }

        private static ProtoShopItem ShopItem(string name)
        {
            return RTSData.LoadedData.GetProtoObject<ProtoShopItem>(name);
        }

        /// <summary>The mailboxes' poll, as the screens make it, until a gift is in the town's session data.</summary>
        private static void PollTheGift(RTSBuilderSim town)
        {
            MailManagerUX.lastPoll = DateTime.MinValue;
            MailManagerUX.Update();
            StartTests.FramesUntil(() => town.GetSessionData<Dictionary<string, object>>("msgs_gifts") != null);
        }

        /// <summary>Starts the game as the player whose id and token are given (null: a new player).</summary>
        private RTSBuilderSim StartAs(string bfid, string token)
        {
            StartTests.ResetTheGame();
            if (bfid != null)
            {
                PlayerPrefs.SetString("BFID", bfid);
                PlayerPrefs.SetString("BFToken", token);
            }
            return StartTests.LoadTheGame(mServer);
        }

        [Fact]
        public void Deck_NewTown_TheDeckScreensSaveOfGodPowerAndAWarriorIsTaken()
        {
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            ProtoId warrior = RTSData.LoadedData.GetProtoObject<ProtoCard>("warrior").Id;
            town.CardManager.AddCardInstance(warrior, -1, 1, true);
            // Every slot of temple level 1: the god power's and three more battle cards, one consumable.
            Assert.Equal(5, town.Army.BattleDeck.Count);

            // As EditDeck.SaveDeck builds it: the god power, the set cards, empty slots to the deck's length.
            List<ProtoId> cards = new List<ProtoId> { town.Army.BattleDeck[0], warrior };
            while (cards.Count < town.Army.BattleDeck.Count)
            {
                cards.Add(ProtoId.Null);
            }

            Assert.True(Send(new SetDeckCommand(cards)));
            Assert.Equal(warrior, town.Army.BattleDeck[1]);
            Assert.Equal("zeus_lightning", town.CardManager.GetInstance(town.Army.BattleDeck[0]).Proto.Name);
        }

        [Fact]
        public void Deck_TempleLevelRaised_AtTheNextStartTheDeckScreensSaveIsTaken()
        {
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            string bfid = PlayerPrefs.GetString("BFID", null);
            string token = PlayerPrefs.GetString("BFToken", null);
            // The town hall's card upgraded a star: temple level 2.
            town.DirectlySetResource(RTSResource.gold, FixedPointNumber.Create(1000));
            town.DirectlySetResource(RTSResource.wood, FixedPointNumber.Create(1000));
            Assert.True(Send(new FuseCardCommand(town.GetHeadquarters().AssociatedCard)));
            Assert.Equal(2, town.GetTempleLevel());

            // The next start: every slot of temple level 2, five battle cards and two consumables.
            town = StartAs(bfid, token);
            Assert.Equal(7, town.Army.BattleDeck.Count);
            ProtoId warrior = RTSData.LoadedData.GetProtoObject<ProtoCard>("warrior").Id;
            town.CardManager.AddCardInstance(warrior, -1, 1, true);
            List<ProtoId> cards = new List<ProtoId> { town.Army.BattleDeck[0], warrior };
            while (cards.Count < town.Army.BattleDeck.Count)
            {
                cards.Add(ProtoId.Null);
            }

            Assert.True(Send(new SetDeckCommand(cards)));
            Assert.Equal(warrior, town.Army.BattleDeck[1]);
        }

        [Fact]
        public void Shop_RotatingItem_OnOfferAfterTheRoll_BoughtOnlyWhileOffered()
        {
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            // The tutorial, done at once on the home map, opens the shop's post-tutorial items.
            Assert.True(Send(new CheckForQuestsToActivateCommand()));
            town.DirectlySetResource(RTSResource.gems, FixedPointNumber.Create(100));
            ProtoShopItem chest = ShopItem("wooden_chest_for_gems");

            // Not rolled yet: not on offer, so not bought.
            Assert.False(Send(new PurchaseShopItemCommand(chest.Id, string.Empty)));
            Assert.Equal(100, Amount(town, RTSResource.gems));

            // The shop screen rolls the rotation; its one rotating item is on offer.
            Assert.True(Send(new ProcessRotatingShopCommand()));
            Assert.Equal(new[] { chest }, town.RotatingShopChosenItems);
            Assert.Contains(chest, ProtoShopItem.GetFilteredShopItems(town));

            Assert.True(Send(new PurchaseShopItemCommand(chest.Id, string.Empty)));
            Assert.Equal(70, Amount(town, RTSResource.gems));
            Assert.Equal("wooden_chest", town.mRewardChestManager.RewardChestSlots[0].Chest.Name);
        }

        [Fact]
        public void Shop_RealMoneyItem_GrantedOnlyForAServerVerifiedTransaction_Once()
        {
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            ProtoShopItem gemsSmall = ShopItem("gems_small");
            int gems = Amount(town, RTSResource.gems);

            // A receipt the server never verified buys nothing.
            Assert.False(Send(new PurchaseShopItemCommand(gemsSmall.Id, "made-up receipt")));
            Assert.Equal(gems, Amount(town, RTSResource.gems));

            // The server verified the store's transaction (this test stands in for both).
            town.Player.VerifiedIAPTransactions["t1"] = "receipt-1";
            Assert.True(Send(new PurchaseShopItemCommand(gemsSmall.Id, "receipt-1")));
            Assert.Equal(gems + 50, Amount(town, RTSResource.gems));
            Assert.Equal(new[] { "t1" }, town.Player.CompletedIAPTransactions);

            // The same receipt again: the transaction is completed, nothing more.
            Assert.False(Send(new PurchaseShopItemCommand(gemsSmall.Id, "receipt-1")));
            Assert.Equal(gems + 50, Amount(town, RTSResource.gems));
        }

        [Fact]
        public void Gift_BoughtSentToAFriend_FetchedAtTheirStart_IsFetchedAgainAfterARestart_ClaimedOnce()
        {
            // The friend has played before (a session of their own); the player is a new one on this device.
            PlayerPrefs.SetString("ServerURL", mServer.Url);
            RTSSession friend = new RTSSession();
            friend.LogIn(r => { });
            StartTests.FramesUntil(() => friend.SessionID != null);
            string friendBfid = PlayerPrefs.GetString("BFID", null);
            string friendToken = PlayerPrefs.GetString("BFToken", null);
            PlayerPrefs.DeleteAll();
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);

            // Friends through the server: the friend's invite, accepted in the game.
            Wait<Response>(cb => friend.SendFriendInvite(town.BFID, cb));
            string invite = (string)((Dictionary<string, object>)((List<object>)Wait<Response>(Anvil.Session.GetFriendMail).Data).Single())["msgid"];
            Wait<Response>(cb => Anvil.Session.AcceptFriendInvite(invite, cb));

            // Three gifts of gold bought go to the gift inventory, and are sent to the friend.
            town.DirectlySetResource(RTSResource.gems, FixedPointNumber.Create(10));
            ProtoId goldGift = RTSData.LoadedData.GetProtoObject<ProtoCard>("gold_gift").Id;
            Assert.True(Send(new PurchaseShopItemCommand(ShopItem("gold_gifts_for_gems").Id, string.Empty)));
            Assert.Equal(3, town.CardManager.GiftInventory[goldGift]);
            Assert.Null(town.CardManager.GetInstance(goldGift));
            Assert.True(Send(new SendGiftsCommand(goldGift, new Dictionary<long, int> { { friend.BFID, 3 } })));
            Assert.Empty(town.CardManager.GiftInventory);

            // The friend starts the game, whose mail poll brings the gift (GiftManagerUX fetches it
            // into the session data), and leaves without claiming it.
            RTSBuilderSim friendTown = StartAs(friendBfid, friendToken);
            PollTheGift(friendTown);

            // Started again, as a new process: a new gift mailbox, whose first fetch is a whole one.
            GiftManagerUX.Instance.Kill();
            GiftManagerUX.Instance.Reset();
            friendTown = StartAs(friendBfid, friendToken);
            PollTheGift(friendTown);
            string id = Assert.Single(GiftManagerUX.Instance.MessageList).Id;
            int gold = Amount(friendTown, RTSResource.gold);

            // Claimed as the gift hub's claim button does it.
            Assert.True(Send(new ClaimPlayerGiftCommand(id)));
            Assert.Equal(gold + 150, Amount(friendTown, RTSResource.gold));
            Assert.Equal(town.BFID, Assert.Single(friendTown.GiftsClaimed).FromBFID);
            Assert.False(Send(new ClaimPlayerGiftCommand(id)));
            Assert.Equal(gold + 150, Amount(friendTown, RTSResource.gold));
            Assert.Empty((List<object>)Wait<Response>(Anvil.Session.GetGiftMail).Data);
        }

        [Fact]
        public void Name_SetFromTheAccountDialog_TownAndServerHoldIt_ATakenNameIsRefusedTaken()
        {
            // Another player is called Bea.
            StartTests.LoadTheGame(mServer);
            string renamed = null;
            Anvil.Session.SetPlayerName("Bea", () => renamed = "ok", error => renamed = error);
            StartTests.FramesUntil(() => renamed != null);
            Assert.Equal("ok", renamed);

            RTSBuilderSim town = StartAs(null, null);
            RTSSession session = Anvil.Session;
            renamed = null;
            session.SetPlayerName("Ann", () => renamed = "ok", error => renamed = error);
            StartTests.FramesUntil(() => renamed != null);
            Assert.Equal("ok", renamed);
            Assert.Equal("Ann", town.Player.RawName);
            Dictionary<string, object> info = (Dictionary<string, object>)((List<object>)Wait<Response>(cb => session.GetUserInfoByBFID(town.BFID, cb)).Data).Single();
            Assert.Equal("Ann", info["name"]);

            // Bea's name is taken: the code the account dialog shows its own message for.
            renamed = null;
            session.SetPlayerName("bea", () => renamed = "ok", error => renamed = error);
            StartTests.FramesUntil(() => renamed != null);
            Assert.Equal("Taken", renamed);
            Assert.Equal("Ann", town.Player.RawName);
        }
    }
}
