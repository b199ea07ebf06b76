/*
 * Validates and applies the player's choice of a friend's shared card, and tracks reuse per friend
 * in builderSim.SharedCardUsageList. BuilderRequirementsMet first confirms that the card is really
 * being offered. It accepts it from the recommended list or from the session's guild or friends
 * data. It then rejects duplicates of deck cards, cards exclusive to another god, and category
 * counts above the temple-level limit. GetCosts prices a reuse from the usage entry before
 * BuilderExecute updates that entry. SendThankYouCommand later clears the entry's Ready flag. The
 * selection and that flag together drive whether the next pick is free or charged.
 */
using System.Collections.Generic;
using System;
using System.IO;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Anvil;
using EVVONEX.Core;

namespace EVVONEX.PELMEVEL.RTS
{
	/// <summary>
	/// Selects the card a friend or guild member shares for the battle deck, or clears it when BFID
	/// is -1, and records per-friend reuse so repeat uses within 24 hours cost social aether.
	/// </summary>
	public sealed class SetFriendCardCommand : BuilderUserCommand
	{
        /// <summary>
        /// A null value fails the requirement check without a message; a BFID of -1 with a null
        /// SharedCard clears the current selection.
        /// </summary>
        public RTSBuilderSim.SharedFriendData SharedFriendData = null;

        public const string cCardAlreadyInDeck = "Cannot use a card of the same type as one in your deck";
        public const string cCardWrongGod = "Cannot use this card as your current god";
        public const string cCardNotAllowed = "This is not a card currently being shared to you";

        const ushort cVersion = 3;

        public SetFriendCardCommand()
        {
        }

        public SetFriendCardCommand(RTSBuilderSim.SharedFriendData sharedFriendData)
        {
            SharedFriendData = sharedFriendData;
        }

        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            bool retVal = true;

            if(SharedFriendData == null)
            {
                return false;
            }

            // The clear request is valid only with a null card and skips every deck, god and
            // category check.
            if(SharedFriendData.BFID == -1)
            {
                if(SharedFriendData.SharedCard.IsNull)
                {
                    return true;
                }
                else
                {
                    errors.ConditionallyAdd<string>("BFID Invalid but card is not", true);
                    return false;
                }
            }

            if(SharedFriendData.SharedCard.IsNull)
            {
                errors.ConditionallyAdd<string>("Invalid card to use", true);
                return false;
            }

            // The card is first allowed when a recommended entry matches on both BFID and card.
            bool allowed = false;
            for(int i = 0; i < builderSim.RecommendedFriendCards.Count; i++)
            {
                if(builderSim.RecommendedFriendCards[i].BFID == SharedFriendData.BFID
                    && builderSim.RecommendedFriendCards[i].SharedCard.Equals(SharedFriendData.SharedCard))
                {
                    allowed = true;
                    break;
                }
            }

            // Otherwise the session's "social" data is searched, guild members first and then
            // friends. Each is keyed by the BFID as a decimal string and holds a Base64 serialized
            // card under "shared_card".
            if(!allowed)
            {
                Dictionary<string, System.Object> socialData = builderSim.GetSessionData<Dictionary<string, System.Object>>("social");
                if(socialData != null)
                {
                    Dictionary<string, System.Object> guildSocialData = null;
                    if(socialData.TryGetValueAs<string, System.Object, Dictionary<string, System.Object>>("guild", out guildSocialData)
                        && guildSocialData.ContainsKey(SharedFriendData.BFID.ToString()))
                    {
                        Dictionary<string, System.Object> guildMemberData = null;
                        if(guildSocialData.TryGetValueAs<string, System.Object, Dictionary<string, System.Object>>(SharedFriendData.BFID.ToString(), out guildMemberData))
                        {
                            string serializedSharedCard = string.Empty;
                            if(guildMemberData.TryGetValueAs<string, System.Object, string>("shared_card", out serializedSharedCard))
                            {
                                try
                                {
                                    // The stored card must equal the requested one; a decode
                                    // failure is reported silently and leaves allowed false, so
                                    // the friends list is still tried.
                                    RuntimeCardReference sharedCard = SimSerializationTypeRegistry.Instance.Base64DecodeAndDeserialize<RuntimeCardReference>(serializedSharedCard, (reg, reader) =>
                                    {
                                        RuntimeCardReference sharedCardRef = reader.Read<RuntimeCardReference>();
                                        return sharedCardRef;
                                    });
                                    if(sharedCard.Equals(SharedFriendData.SharedCard))
                                    {
                                        allowed = true;
                                    }
                                }
                                catch(Exception e)
                                {
                                    string extraData = string.Format("ReadSharedCard ran into an error. {0}", e);
                                    Anvil.Anvil.SendSilentClientException(extraData);
                                }
                            }    
                        }
                    }
                    

                    // The friends list is only consulted when the guild lookup did not already
                    // allow the card.
                    if(!allowed)
                    {
                        Dictionary<string, System.Object> friendSocialData = null;
                        if(socialData.TryGetValueAs<string, System.Object, Dictionary<string, System.Object>>("friends", out friendSocialData)
                            && friendSocialData.ContainsKey(SharedFriendData.BFID.ToString()))
                        {
                            Dictionary<string, System.Object> friendMemberData = null;
                            if(friendSocialData.TryGetValueAs<string, System.Object, Dictionary<string, System.Object>>(SharedFriendData.BFID.ToString(), out friendMemberData))
                            {
                                string serializedSharedCard = string.Empty;
                                if(friendMemberData.TryGetValueAs<string, System.Object, string>("shared_card", out serializedSharedCard))
                                {
                                    try
                                    {
                                        RuntimeCardReference sharedCard = SimSerializationTypeRegistry.Instance.Base64DecodeAndDeserialize<RuntimeCardReference>(serializedSharedCard, (reg, reader) =>
                                        {
                                            RuntimeCardReference sharedCardRef = reader.Read<RuntimeCardReference>();
                                            return sharedCardRef;
                                        });
                                        if(sharedCard.Equals(SharedFriendData.SharedCard))
                                        {
                                            allowed = true;
                                        }
                                    }
                                    catch(Exception e)
                                    {
                                        string extraData = string.Format("ReadSharedCard ran into an error. {0}", e);
                                        Anvil.Anvil.SendSilentClientException(extraData);
                                    }
                                }
                            }
                        }
                    }
                    
                }
            }
            
            // A card found in none of the three sources is rejected before any deck checks run.
            if(!allowed)
            {
                errors.ConditionallyAdd<string>(cCardNotAllowed, true);
                return false;
            }

            // Counts non-empty deck slots per build-limit category, so the shared card can be
            // added to the same tally below.
            Dictionary<ProtoBuildLimits, int> categoryCount = new Dictionary<ProtoBuildLimits, int>();
            for (int i = 0; i < builderSim.Army.BattleDeck.Count; i++)
			{
                if(builderSim.Army.BattleDeck[i].IsNotNull)
                {
						RuntimeCardReference card = builderSim.CardManager.GetInstance(builderSim.Army.BattleDeck[i]).CardReference;
						RuntimeCardReference sharedCard = SharedFriendData.SharedCard;

					// A conflict is two cards with the same id, one being the other's base, or
					// both sharing the same non-null base. For example, a deck card with base B
					// blocks a shared card that is B or has base B. These errors accumulate
					// instead of returning, so several messages can be reported.
					if (card.CardProto.Id.Equals(sharedCard.Id)
						|| card.CardProto.Id.Equals(sharedCard.CardProto.BaseCardId)
						|| (card.CardProto.BaseCardId.IsNotNull && card.CardProto.BaseCardId.Equals(sharedCard.CardProto.BaseCardId))
						|| sharedCard.Id.Equals(card.CardProto.BaseCardId))
					{
						errors.ConditionallyAdd<string>(cCardAlreadyInDeck, true);
						retVal = false;
					}

					if (card.CardProto.Category.IsNotNull)
					{
						if (categoryCount.ContainsKey(card.CardProto.Category.Proto as ProtoBuildLimits))
						{
							categoryCount.Increment((ProtoBuildLimits)(card.CardProto.Category.Proto as ProtoBuildLimits), 1);
						}
						else
						{
							categoryCount.Add(card.CardProto.Category.Proto as ProtoBuildLimits, 1);
						}
					}
                }
			}

			// Unlike the deck checks, a god mismatch returns immediately, though errors already
			// added by the deck loop stay in the list.
			if(SharedFriendData.SharedCard.CardProto.IsGodExclusive 
                && !SharedFriendData.SharedCard.CardProto.GodExclusiveTo.Equals(builderSim.GetCurrentGod().Name))
            {
                errors.ConditionallyAdd<string>(cCardWrongGod, true);
                return false;
            }

			if (SharedFriendData.SharedCard.CardProto.Category.IsNotNull)
			{
				if (categoryCount.ContainsKey(SharedFriendData.SharedCard.CardProto.Category.Proto as ProtoBuildLimits))
				{
					categoryCount.Increment((ProtoBuildLimits)(SharedFriendData.SharedCard.CardProto.Category.Proto as ProtoBuildLimits), 1);
				}
				else
				{
					categoryCount.Add(SharedFriendData.SharedCard.CardProto.Category.Proto as ProtoBuildLimits, 1);
				}
			}

			// Each category is compared with its limit at the current temple level. For example, a
			// limit of 2 with two deck cards plus the shared card gives 3, which exceeds 2 and
			// yields an error naming the category.
			foreach (var item in categoryCount)
			{
				if(item.Key.BuildingLimitForLevel(builderSim.GetTempleLevel()) < item.Value)
				{
					errors.ConditionallyAdd<string>(string.Format("Can't put more than {0} {1} cards in your deck at once", item.Key.BuildingLimitForLevel(builderSim.GetTempleLevel()), item.Key.FriendlyName), true);
					retVal = false;
				}
			}
            
            return retVal;
        }

		public override BuilderResourceCost[] GetCosts(RTSBuilderSim builderSim)
		{
            RTSBuilderSim.SharedCardUsageData sharedCardData;
            // Without a usage entry the friend has not been used within the tracked window, so the
            // pick is free.
            if(builderSim.SharedCardUsageList.TryGetValue(SharedFriendData.BFID, out sharedCardData))
            {
                // Ready true means this friend's card is selected and not yet thanked, so
                // selecting it again charges nothing.
                if(sharedCardData.Ready == true)
                {
                    return null;
                }

                // The reuse fee lapses once more than 24 hours have passed since
                // FirstUseTimestamp.
                if((builderSim.Now - sharedCardData.FirstUseTimestamp).TotalHours > 24)
                {
                    return null;
                }

				Dictionary<string, System.Object> resourceArgs = null;
				resourceArgs = new Dictionary<string, System.Object>();
				resourceArgs.Add("category", RTSBuilderSim.transactionType.UseFriendCard);
				// The fee grows linearly with NumUses, e.g. with ReuseFriendCardCost 10 and
				// NumUses 2, the third use costs 20 aether.
				return new BuilderResourceCost[1]
				{
					new BuilderResourceCost(RTSResource.aether, RTSData.ProtoGlobals.ReuseFriendCardCost * sharedCardData.NumUses, resourceArgs),
				};
            }
            else
            {
                return null;
            }          
		}

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            //Prune out old cards
            builderSim.Army.SharedFriendData = SharedFriendData;
            // A fresh selection counts as not yet used in battle, and SendThankYouCommand requires
            // that flag before thanking.
            builderSim.FriendCardUsed = false;

            // Keys are gathered first and removed afterwards, because removing from the dictionary
            // while enumerating it would throw. Only non-Ready entries older than 24 hours are
            // dropped, so an expired friend restarts at NumUses 1.
            List<long> friendsToDelete = new List<long>();
            foreach(var item in builderSim.SharedCardUsageList)
            {
                if(item.Value.Ready == true)
                {
                    continue;
                }

                if ((builderSim.Now - item.Value.FirstUseTimestamp).TotalHours > 24)
                {
                    friendsToDelete.Add(item.Key);

                }
            }

            foreach(var item in friendsToDelete)
            {
                builderSim.SharedCardUsageList.Remove(item);
            }

            // Clearing the selection records no usage but still reassigns battle abilities for the
            // changed deck.
            if(SharedFriendData.BFID == -1)
            {
                builderSim.Army.AssignBattleAbilities(builderSim.CardManager);
                return;
            }

            RTSBuilderSim.SharedCardUsageData data;
            if(builderSim.SharedCardUsageList.ContainsKey(SharedFriendData.BFID))
            {
                data = builderSim.SharedCardUsageList[SharedFriendData.BFID];
                // An entry that is already Ready is left unchanged, so reselecting before thanking
                // does not raise NumUses. Otherwise, for example, NumUses 1 becomes 2 after
                // GetCosts charged ReuseFriendCardCost times 1.
                if(data.Ready == false)
                {   
                    data.Ready = true;
                    data.NumUses += 1;
                }
            }
            else
            {
                // A first use starts at NumUses 1 and Ready, so an immediate reselect is free.
                data = new RTSBuilderSim.SharedCardUsageData();
                data.NumUses = 1;
                data.Ready = true;
                builderSim.SharedCardUsageList.Add(SharedFriendData.BFID, data);
            }
            
            builderSim.Army.AssignBattleAbilities(builderSim.CardManager);
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);

            writer.Write(cVersion);
            // The whole SharedFriendData is written through the registry, replacing the separate
            // BFID and card fields of older versions.
            registry.Write(writer, SharedFriendData);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);
            ushort version = reader.ReadVersion(cVersion);

            // Streams before version 3 held a BFID and a card reference. Both are read only to
            // advance the stream and are discarded, so SharedFriendData keeps its current value,
            // null on a new command.
            if(version < 3)
            {
                reader.Read7BitEncodedInt64();
                reader.Read<RuntimeCardReference>();
            }

            if (version >= 3)
            {
                SharedFriendData = registry.Read<RTSBuilderSim.SharedFriendData>(reader);
            }
        }
	}
}
