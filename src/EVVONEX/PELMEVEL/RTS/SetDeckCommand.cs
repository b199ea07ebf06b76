/*
 * Replaces the army's battle deck with a list of card instance ids after checking it against the
 * deck rules. Validation walks the list once, counting battle cards, consumables and cards per
 * build-limit category, and compares each card with the rest of the list and with a friend's
 * shared card for duplicates; the counts meet their limits after the loop. Most failures add an
 * error and keep going, while an empty slot 0 or an unknown id returns at once. Execution stores
 * the list and rebuilds the army's battle abilities.
 */
using System;
using System.IO;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Sets the users battle deck of selected cards.
    /// </summary>
    public sealed class SetDeckCommand : BuilderUserCommand
    {
        public const string cErrorCardSocketedInBuilding = "Card currently socketed in building";
        public const string cErrorOverMaxStars = "Stars in Deck are higher than Deck Limit";
        public const string cDuplicateCard = "Can't put card in deck more than once";
        /// <summary>
        /// {0} takes the category's limit at the current temple level and {1} its friendly name.
        /// </summary>
        public const string cCardOverflow = "Can't put more than {0} {1} cards in your deck at once";
        public const string cConsumableCardOverflow = "Can't put more than {0} consumable cards in your deck at once";
        public const string cBattleCardOverflow = "Can't put more than {0} battle cards in your deck at once";
        /// <summary>
        /// Keys passed to RTSData.LocString or LocStringFormat to build the player-facing messages
        /// in requirementErrors.
        /// </summary>
        public const string cDuplicateCardKey = "duplicate_card_set_deck";
        public const string cCardOverflowKey = "card_overflow_set_deck";
        public const string cConsumableCardOverflowKey = "consumable_card_overflow_set_deck";
        public const string cBattleCardOverflowKey = "battle_card_overflow_set_deck";

        private const ushort cVersion = 1;

        /// <summary>
        /// One entry per deck slot, battle slots first and consumable slots last; null ids mark
        /// empty slots, which slot 0 may not be.
        /// </summary>
        private List<ProtoId> mCardId = new List<ProtoId>();

        public SetDeckCommand() { }

        public SetDeckCommand(List<ProtoId> cardIds)
        {
            mCardId = cardIds;
        }

        public List<ProtoId> CardId
        {
            get { return mCardId; }
            set { mCardId = value; }
        }

        /// <summary>
        /// Unlike the other commands, errors and requirementErrors have no default values here.
        /// </summary>
        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors, List<string> requirementErrors)
        {
            bool valid = true;

            // The list length must equal the slot count, empty slots included; e.g. 8 battle plus
            // 2 consumable slots need exactly 10 entries.
            if (mCardId.Count != (builderSim.Army.NumberOfCardsInDeck + builderSim.Army.NumberOfConsumableCardsInDeck))
            {
                errors.ConditionallyAdd("Incorrect number of cards", true);
                valid = false;
            }

            //Keep track of how many consumable vs. battle cards get equipped for later
            int numBattleCardsPutInDeck = 0;
            int numConsumableCardsPutInDeck = 0;
            int numStarsInDeck = 0;
            //Keeps track of counts of all cards added to deck and whether they are part of a building
            Dictionary<ProtoBuildLimits, int> cardTypes = new Dictionary<ProtoBuildLimits, int>();
            // May be null, in which case the friend-card checks are skipped.
            RTSBuilderSim.SharedFriendData sharedFriendData = builderSim.Army.SharedFriendData;

            for (int index = 0; index < mCardId.Count; index++)
            {
                //Making sure index 0 (GOD POWER) is not null
                if (mCardId[index].IsNull)
                {
                    // Slot 0 holds the god power and may not be empty; later null entries are
                    // skipped as empty slots and add to no count.
                    if (index == 0)
                    {
                        errors.ConditionallyAdd("Cannot remove God Power from deck", true);
                        valid = false;
                        return valid;
                    }
                    continue;
                }

                RTSCardInstanceData card = builderSim.CardManager.GetInstance(mCardId[index]);

                //Null cast check
                if (card == null)
                {
                    // An id with no instance stops validation at once, so later entries are not
                    // examined.
                    errors.ConditionallyAdd("Invalid card id.", true);
                    valid = false;
                    return valid;
                }

                //It's a god card..
                if (card.Proto.IsGodExclusive)
                {
                    // God-exclusive cards must appear in the current god's list and skip the
                    // Battle tag test; every other card needs the Battle tag.
                    ProtoGod curGod = builderSim.GetCurrentGod();
                    //..and not our god.
                    if (!curGod.GodExclusiveCardIds.Contains(builderSim.CardManager.GetInstance(mCardId[index]).Proto.Id))
                    {
                        errors.ConditionallyAdd("Card cannot be used while playing as " + curGod.GodFriendlyName, true);
                        valid = false;
                    }
                }
                //Do not add non-battle cards
                else if (!card.Proto.TagBits[(int)RTSData.cRTSCardTag.Battle])
                {
                    errors.ConditionallyAdd("Cannot put non-battle card in deck", true);
                    valid = false;
                }

                // A card with a category adds one to that category's count; cards without one face
                // no category limit.
                if (card.Proto.Category.IsNotNull)
                {
                    if (cardTypes.ContainsKey(card.Proto.Category.Proto as ProtoBuildLimits))
                    {
                        cardTypes.Increment(card.Proto.Category.Proto as ProtoBuildLimits, 1);
                    }
                    else
                    {
                        cardTypes.Add(card.Proto.Category.Proto as ProtoBuildLimits, 1);
                    }
                }
                // Stars are summed only for cards that are neither consumable nor pinned god
                // cards.
                if (!card.Proto.IsConsumable && !card.Proto.IsPinnedGodCard)
                {
                    numStarsInDeck += card.Stars;
                }
                if (card.Proto.IsConsumable)
                {
                    // E.g. for [god, A, C1, B], C1 raises this counter to 1 and B then fails the
                    // ordering test below.
                    numConsumableCardsPutInDeck++;
                }
                else
                {
                    //Consumable cards must be last cards in deck. If index is < first cosumable card that's added then this is checked on next index
                    if (numConsumableCardsPutInDeck > 0)
                    {
                        errors.ConditionallyAdd("Consumable Cards must be the last indexes in the deck.", true);
                        //Invalid list of providied cards
                        valid = false;
                    }

                    numBattleCardsPutInDeck++;
                }

                //Duplicating card..let's see..
                for (int ind = index + 1; ind < mCardId.Count; ind++)
                {
                    // Each entry is compared only with later ones, so every pair of equal ids is
                    // examined once.
                    if (mCardId[index] == mCardId[ind])
                    {
                        errors.ConditionallyAdd(SetDeckCommand.cDuplicateCard, true);
                        requirementErrors.ConditionallyAdd(RTSData.LocString(SetDeckCommand.cDuplicateCardKey), true);
                        valid = false;
                    }
                }

                // Also treats variants as duplicates: two instances conflict when their card ids
                // match, one's id is the other's base card id, or both share a non-null base card
                // id.
                for (int otherIndex = index + 1; otherIndex < mCardId.Count; otherIndex++)
                {
                    if (mCardId[index].IsNotNull && mCardId[otherIndex].IsNotNull)
                    {
                        RTSCardInstanceData instance1 = builderSim.CardManager.GetInstance(mCardId[index]);
                        RTSCardInstanceData instance2 = builderSim.CardManager.GetInstance(mCardId[otherIndex]);

                        //..Let's SEE!!
                        if (instance1.CardId.Equals(instance2.CardId) || instance1.CardId.Equals(instance2.Proto.BaseCardId) || (instance1.Proto.BaseCardId.IsNotNull && instance1.Proto.BaseCardId.Equals(instance2.Proto.BaseCardId)) || instance2.CardId.Equals(instance1.Proto.BaseCardId))
                        {
                            //We just found a dupe card in the deck.
                            errors.ConditionallyAdd(SetDeckCommand.cDuplicateCard, true);
                            requirementErrors.ConditionallyAdd(RTSData.LocString(SetDeckCommand.cDuplicateCardKey), true);
                            valid = false;
                        }
                    }
                }

                //It's also possible our deck has a friend card in it's deck. We can't let that happen either.
                if (mCardId[index].IsNotNull && sharedFriendData != null && sharedFriendData.SharedCard.CardProto != null)
                {
                    // The same base-card rules are applied against the friend's shared card, so
                    // the deck may not hold that card or a variant of it.
                    RuntimeCardReference cardRef = builderSim.CardManager.GetInstance(mCardId[index]).CardReference;
                    ProtoCard proto = cardRef.CardProto;
                    if (proto.Id.Equals(sharedFriendData.SharedCard.CardProto.Id) || proto.Id.Equals(sharedFriendData.SharedCard.CardProto.BaseCardId) || (proto.BaseCardId.IsNotNull && proto.BaseCardId.Equals(sharedFriendData.SharedCard.CardProto.BaseCardId)) || sharedFriendData.SharedCard.CardProto.Id.Equals(proto.BaseCardId))
                    {
                        errors.ConditionallyAdd(SetDeckCommand.cDuplicateCard, true);
                        requirementErrors.ConditionallyAdd(RTSData.LocString(SetDeckCommand.cDuplicateCardKey), true);
                        valid = false;
                    }
                }
            }

            // The friend card's category is counted as well, so it takes one place under that
            // category's limit.
            if (sharedFriendData != null && sharedFriendData.SharedCard.IsNotNull && sharedFriendData.SharedCard.CardProto.Category.IsNotNull)
            {
                if (cardTypes.ContainsKey(sharedFriendData.SharedCard.CardProto.Category.Proto as ProtoBuildLimits))
                {
                    cardTypes.Increment(sharedFriendData.SharedCard.CardProto.Category.Proto as ProtoBuildLimits, 1);
                }
                else
                {
                    cardTypes.Add(sharedFriendData.SharedCard.CardProto.Category.Proto as ProtoBuildLimits, 1);
                }
            }

            // Each category count is compared with its limit at the current temple level; e.g. a
            // limit of 2 with 3 cards in the category fails.
            foreach (var kv in cardTypes)
            {
                if (kv.Key.BuildingLimitForLevel(builderSim.GetTempleLevel()) < kv.Value)
                {
                    errors.ConditionallyAdd(String.Format(SetDeckCommand.cCardOverflow, kv.Key.BuildingLimitForLevel(builderSim.GetTempleLevel()), kv.Key.FriendlyName), true);
                    requirementErrors.ConditionallyAdd(RTSData.LocStringFormat(SetDeckCommand.cCardOverflowKey, kv.Key.BuildingLimitForLevel(builderSim.GetTempleLevel()), kv.Key.FriendlyName), true);
                    valid = false;
                }
            }
            // Consumables beyond the consumable slot count, or battle cards beyond the battle slot
            // count, fail even when the total length matched.
            if (numConsumableCardsPutInDeck > builderSim.Army.NumberOfConsumableCardsInDeck)
            {
                errors.ConditionallyAdd(String.Format(SetDeckCommand.cConsumableCardOverflow, builderSim.Army.NumberOfConsumableCardsInDeck), true);
                requirementErrors.ConditionallyAdd(RTSData.LocStringFormat(SetDeckCommand.cConsumableCardOverflowKey, builderSim.Army.NumberOfConsumableCardsInDeck), true);
                valid = false;
            }
            if (numBattleCardsPutInDeck > builderSim.Army.NumberOfCardsInDeck)
            {
                errors.ConditionallyAdd(String.Format(SetDeckCommand.cBattleCardOverflow, builderSim.Army.NumberOfCardsInDeck), true);
                requirementErrors.ConditionallyAdd(RTSData.LocString(SetDeckCommand.cBattleCardOverflowKey), true);
                valid = false;
            }
    
            return valid;
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {

            // Assigned before the ability cache is rebuilt below, so the rebuild runs with the new
            // deck in place.
            builderSim.Army.BattleDeck = mCardId;

            // Cache battle abilities so we don't do a bunch of work when firing battles
            builderSim.Army.AssignBattleAbilities(builderSim.CardManager);
        }

        public override void Save(EVVONEX.Core.Serialization.SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);

            writer.Write(SetDeckCommand.cVersion);

            // Written as a list after the version; Load reads it back in that order.
            writer.WriteList(mCardId);
        }

        public override void Load(EVVONEX.Core.Serialization.SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);

            ushort version = reader.ReadVersion(SetDeckCommand.cVersion);
            if (version >= 1)
            {
                // A version-0 record leaves the list as constructed.
                mCardId = reader.ReadList<ProtoId>(mCardId);
            }
        }
    }
}
