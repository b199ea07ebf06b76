/*
 * Defines two gift commands for the builder simulation. PurchaseShopGiftCommand checks that the
 * player has the friends or guild-mates a shop item's recipient type needs. It builds a one-entry
 * resource cost on demand and keeps it until UseGems changes. When run, it updates purchase
 * statistics. SendGiftsCommand checks each recipient's quantity against the card's limits and
 * against the session "social" lists, then builds gift mail entries in Gifts and takes the total
 * from the gift inventory. Both commands save a version number after the base state and load their
 * fields only when that version is at least 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Purchase a gift in the store
    /// </summary>
    public sealed class PurchaseShopGiftCommand : ServerFirstCommand
    {
        /// <summary>
        /// Cached cost array. Null means GetCosts must rebuild it from the shop item.
        /// </summary>
        BuilderResourceCost[] mCosts;
        ProtoId mShopItem;
        bool mUseGems;
        string mMessage;
        /// <summary>
        /// Version 1 streams stored an extra string after the message. Load reads it and throws it
        /// away.
        /// </summary>
        const UInt16 cVersion = 2;

        public PurchaseShopGiftCommand()
        {
        }

        public PurchaseShopGiftCommand(ProtoId shopItem, String message)
        {
            mShopItem = shopItem;
            mMessage = message;
            // Going through the property rather than the field also clears any cached cost.
            UseGems = false;
        }
        
        public bool UseGems
        {
            get { return mUseGems; }
            set 
            {
                mUseGems = value;
                // Clear cost so that the getter regenerates it.
                mCosts = null;
            }
        }

        /// <summary>
        /// friends needs at least one friend. guild needs a guild of at least two members, the
        /// player plus one other. friends_and_guild passes if either holds. Any other recipient
        /// value passes without checks. Every failing rule adds its message before false is
        /// returned.
        /// </summary>
        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<String> errors = null, List<String> requirementErrors = null)
        {
            bool retVal = true;
            EVVONEX.PELMEVEL.RTS.ProtoData.ProtoShopItem shopItem = mShopItem.Proto as ProtoData.ProtoShopItem;

            // check for 'empty' recipient cases...  check for friend(s) or guild mates if they're the required.  else: error
            if (shopItem.Recipient == ProtoShopItem.ProtoShopRecipient.friends)
            {
                // must have friends.  :(
                int count = FriendManagerUX.Instance.TotalFriends;
                if (count < 1)
                {
                    errors.ConditionallyAdd("Your Friend List is empty.");
                    retVal = false;
                }
            }
            else if (shopItem.Recipient == ProtoShopItem.ProtoShopRecipient.guild)
            {
                if (GuildManagerUX.Instance.CurrentGuild == null)
                {
                    errors.ConditionallyAdd("Must be in a guild to send a guild gift.");
                    retVal = false;
                }
                else if (GuildManagerUX.Instance.CurrentGuild.TotalMembers < 2)
                {
                    errors.ConditionallyAdd("Must have guild-mates to send a guild gift.");
                    retVal = false;
                }
            }
            else if (shopItem.Recipient == ProtoShopItem.ProtoShopRecipient.friends_and_guild)
            {
                bool hasGuild = GuildManagerUX.Instance.CurrentGuild != null;
                int totalFriends = FriendManagerUX.Instance.TotalFriends;

                // A one-member guild with zero friends fails. A one-member guild with three
                // friends passes, because the friends case is enough.
                if (!hasGuild || (GuildManagerUX.Instance.CurrentGuild.TotalMembers < 2))
                {
                    if (totalFriends < 1)
                    {
                        errors.ConditionallyAdd("Must either have guild-mates or friends to send this gift.");
                        retVal = false;
                    }
                }
            }

            return retVal;
        }

        public override BuilderResourceCost[] GetCosts(RTSBuilderSim builderSim)
        {
            // Only the resource cost type is cached. Free items return null without caching, so
            // they go through this branch on every call. Any other cost type leaves mCosts null
            // and returns null.
            if (mCosts == null)
            {
                ProtoData.ProtoShopItem shopItem = mShopItem.Proto as ProtoData.ProtoShopItem;
                if (shopItem.CostType == ProtoData.ProtoShopItem.ProtoShopItemCostType.resource)
                {
                    Dictionary<String, Object> potentialPayload = null;

                    // tag the transaction category for backend purposes
                    potentialPayload = new Dictionary<String, Object>();
                    // The payload travels with the cost so the transaction is tagged as a
                    // GiftReceive category.
                    potentialPayload.Add("category", RTSBuilderSim.transactionType.GiftReceive);

                    mCosts = new BuilderResourceCost[]
                    {
                        new BuilderResourceCost(shopItem.CostResource.ResourceType, shopItem.CostAmount,UseGems, potentialPayload)
                    };
                }
                else if (shopItem.CostType == ProtoData.ProtoShopItem.ProtoShopItemCostType.free)
                {
                    // free items have no cost
                    return null;
                }
            }

            return mCosts;
        }


        /// <summary>
        /// Execute the command.
        /// </summary>
        /// <param name="builderSim"></param>
        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            ProtoData.ProtoShopItem shopItem = mShopItem.Proto as ProtoData.ProtoShopItem;

            Dictionary<String, Object> payload = null;

            List<String> simJSON = new List<string>();

            // friends_and_guild matches both tests, so it adds both "friends" and "guild".
            if ((shopItem.Recipient == ProtoShopItem.ProtoShopRecipient.friends) ||
                (shopItem.Recipient == ProtoShopItem.ProtoShopRecipient.friends_and_guild))
            {
                simJSON.Add("friends");
            }
            if ((shopItem.Recipient == ProtoShopItem.ProtoShopRecipient.guild) ||
                (shopItem.Recipient == ProtoShopItem.ProtoShopRecipient.friends_and_guild))
            {
                simJSON.Add("guild");
            }

            // Per-name counts are kept only for items with a positive purchase limit. The first
            // purchase stores 1 and later ones increment it. With a limit of 3, two purchases
            // leave the value at 2.
            if (shopItem.PurchaseLimit > 0)
            {
                if (builderSim.SimStats.PurchaseQuantities.ContainsKey(shopItem.Name))
                {
                    ++builderSim.SimStats.PurchaseQuantities[shopItem.Name];
                }
                else
                {
                    builderSim.SimStats.PurchaseQuantities[shopItem.Name] = 1;
                }
            }

            // The store statistic and the purchase count are recorded before the type check. They
            // are updated even when the item type turns out to be unsupported.
            builderSim.SimStats.StoreGiftPurchased();

            switch (shopItem.Type)
            {
                // Only randomtable items set a payload, and its table is the item's own proto id
                // name.
                case ProtoShopItem.ProtoShopItemType.randomtable:
                    payload = new Dictionary<String, Object>()
                    {
                        { "table", shopItem.ProtoId.Name }                       
                    };
                    break;
            }

            // Any type other than randomtable reaches here with a null payload, raises the assert
            // and returns.
            if (payload == null)
            {
                BFDebug.Assert("PurchaseShopGiftCommand: unsupported item type");
                return;
            }
        }
        #region Base Method Implementations

        /// <summary>
        /// Write order is base state, version, shop item, message, then UseGems. Load must read in
        /// this same order.
        /// </summary>
        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);
            writer.Write(cVersion);
            writer.Write(mShopItem);
            writer.Write(mMessage);
            writer.Write(UseGems);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);
            UInt16 version = reader.ReadVersion(cVersion);
            if (version >= 1)
            {
                mShopItem = reader.Read<ProtoId>();
                mMessage = reader.ReadString();
                // Skips the string that only version 1 streams contain between the message and the
                // gem flag.
                if (version == 1)
                {
                    reader.ReadString();
                }
                // Set through the property, so a freshly loaded command drops any cached cost.
                UseGems = reader.ReadBoolean();
            }
        }

        #endregion Base Method Implementations
    }

    /// <summary>
    /// Send gifts from the user's gift inventory
    /// </summary>
    public sealed class SendGiftsCommand : BuilderUserCommand
    {
        ProtoId mGiftItem;
        /// <summary>
        /// Maps a recipient id to the number of cards to send them. The ids are looked up as
        /// strings in the social lists.
        /// </summary>
        Dictionary<long, int> mBfidToQuantity;

        const UInt16 cVersion = 1;
        
        public SendGiftsCommand()
        {
        }

        public SendGiftsCommand(ProtoId giftItem, Dictionary<long, int> BfidToQuantity)
        {
            mGiftItem = giftItem;
            mBfidToQuantity = BfidToQuantity;
        }

        /// <summary>
        /// The gift mails the command made when it ran ("to_bfid", "payload"), for the server to deliver.
        /// </summary>
        public List<Object> Gifts { get; private set; }

        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<String> errors = null, List<String> requirementErrors = null)
        {
            bool retVal = true;
            // Check to make sure we have enough gifts to send


            ProtoCard card = mGiftItem.Proto as ProtoCard;
            // Returns early because every later check reads limits from the card.
            if (card == null)
            {
                retVal = false;
                errors.ConditionallyAdd("Gift item is not a proto card");
                return retVal;
            }

            // If the session has no "social" data, no recipient can be found. The first entry then
            // marks the targets as bad.
            Dictionary<String, Object> socialFriendGuild = builderSim.GetSessionData<Dictionary<String, Object>>("social", false, null);
            int quantityTotal = 0;

            bool giftTargetsGood = true;

            // check that we're not sending too many to a single user
            foreach (KeyValuePair<long, int> pair in mBfidToQuantity)
            {
                // The negative and per-recipient limit checks do not stop the loop, so every
                // violating entry adds its message.
                if (pair.Value < 0)
                {
                    retVal = false;
                    errors.ConditionallyAdd("Gift quantity cannot be negative");
                }
                if (pair.Value > card.MaxGiftableToIndividual)
                {
                    retVal = false;
                    errors.ConditionallyAdd("Trying to send more than allowed to a single user");
                }
                quantityTotal += pair.Value;
                

                // check if we're in the friends and or guilds list
                bool userFound = false;
                // After one recipient is missing from both lists, later lookups are skipped.
                // Quantities are still added to the total.
                if(giftTargetsGood)
                {
                    // The friends list is consulted only when the global setting allows friend
                    // gifts. The guild list is always checked.
                    if(ProtoData.RTSData.ProtoGlobals.CanSendGiftToFriends && (socialFriendGuild != null) && (socialFriendGuild.ContainsKey("friends")))
                    {
                        Dictionary<String, Object> friendsList = socialFriendGuild["friends"] as Dictionary<String, Object>;
                        if (friendsList != null)
                        {
                            // Keys are matched as the decimal text of the id, so 42 looks for
                            // "42".
                            if (friendsList.ContainsKey(pair.Key.ToString()))
                            {
                                userFound = true;
                            }
                        }
                    }
                    if ((socialFriendGuild != null) && (socialFriendGuild.ContainsKey("guild")))
                    {
                        Dictionary<String, Object> guildList = socialFriendGuild["guild"] as Dictionary<String, Object>;
                        if (guildList != null)
                        {
                            if (guildList.ContainsKey(pair.Key.ToString()))
                            {
                                userFound = true;
                            }
                        }
                    }

                    if (!userFound)
                    {
                        giftTargetsGood = false;
                    }
                }



            }

            if (!giftTargetsGood)
            {
                retVal = false;
                // The wording follows the same global flag, naming guild-mates alone when friend
                // gifts are turned off.
                errors.ConditionallyAdd("Cannot send to these people, not all " + ((ProtoData.RTSData.ProtoGlobals.CanSendGiftToFriends) ? "friends or guildmates" : "guildmates"));
            }

            // Compares the sum over all recipients with what the player owns. Sending {A:2, B:3}
            // needs at least 5 of this card.
            if (quantityTotal > builderSim.CardManager.GiftInventory[mGiftItem])
            {
                retVal = false;
                errors.ConditionallyAdd("Trying to send more gifts than user owns");
            }

            return retVal;
        }

        /// <summary>
        /// Sending gifts from inventory costs no resources.
        /// </summary>
        public override BuilderResourceCost[] GetCosts(RTSBuilderSim builderSim)
        {
            // Cost is always 0
            return null;
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            int totalRewardCount = 0;
            // Each run replaces Gifts with a new list, so it holds only this run's entries.
            List<Object> gifts = Gifts = new List<object>();
            foreach (KeyValuePair<long, int> pair in mBfidToQuantity)
            {
                totalRewardCount += pair.Value;

                var item = new Dictionary<string, object>();
                // Each entry has a "to_bfid" and a "payload" naming the card and its quantity.
                item.Add("to_bfid", pair.Key);
                var payload = new Dictionary<string, object>();
                payload.Add("giftcard", mGiftItem.Name.ToString());
                payload.Add("qty", pair.Value);
                item.Add("payload", payload);
                gifts.Add(item);
            }

            // subtract out the quantity from the user's gift inventory, basically mimic the return result
            builderSim.CardManager.SetGiftQuantity(mGiftItem, builderSim.CardManager.GiftInventory[mGiftItem] - totalRewardCount);
        }
        #region Base Method Implementations

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);
            writer.Write(cVersion);
            writer.Write(mGiftItem);
            // Recipient ids and quantities are written as 7-bit variable-length integers. Load
            // reads them back with the matching readers.
            writer.WriteDictionary<Int64, Int32>(mBfidToQuantity, (write, value) =>
            {
                write.Write7BitEncodedInt64(value);
            }, (write, value) =>
            {
                write.Write7BitEncodedInt32(value);
            }
            );
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);
            // Fields are read only for version 1 or later, in the same order Save writes them.
            UInt16 version = reader.ReadVersion(cVersion);
            if (version >= 1)
            {
                mGiftItem = reader.Read<ProtoId>();
                mBfidToQuantity = reader.ReadDictionary<Int64, Int32>(read =>
                {
                    return read.Read7BitEncodedInt64();
                }, (read) =>
                {
                    return read.Read7BitEncodedInt32();
                }, mBfidToQuantity);
            }
        }

        #endregion Base Method Implementations
    }
}
