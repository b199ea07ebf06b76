/*
 * Validates and carries out a one-star card upgrade inside the builder simulation. GetCosts
 * reports the resource price taken from the card's associated level proto. BuilderRequirementsMet
 * checks ownership, the star cap, tokens and temple level. BuilderExecute then spends the tokens,
 * upgrades the card and notifies the quest system. All three look the card up again by mCardId on
 * every call, so they always see the card's current star count rather than a cached one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Upgrades an owned card one star: it spends the tokens of its star (a temple card needs
    /// none) and the resources its current level names, once the temple is high enough.
    /// </summary>
    public sealed class FuseCardCommand : BuilderUserCommand
    {
        public const string cErrorNotOwned = "Card not owned.";
        public const string cErrorMaxStars = "Card is at its highest star.";
        public const string cErrorTokens = "Not enough tokens to upgrade.";
        public const string cErrorTempleLevel = "Temple level too low to upgrade.";

        private const ushort cVersion = 1;

        /// <summary>
        /// ProtoId.Null is what the parameterless constructor leaves; Load overwrites it when it
        /// deserializes the command.
        /// </summary>
        private ProtoId mCardId = ProtoId.Null;

        public FuseCardCommand() { }

        public FuseCardCommand(ProtoId cardId)
        {
            mCardId = cardId;
        }

        public ProtoId CardId
        {
            get { return mCardId; }
        }

        /// <summary>
        /// The resources of the card's current level (one or two).
        /// </summary>
        public override BuilderResourceCost[] GetCosts(RTSBuilderSim builderSim)
        {
            RTSCardInstanceData card = builderSim.CardManager.GetInstance(mCardId);
            // The level proto is null when the card is not owned or its associated proto is not an
            // IProtoAssociatedWithCard; GetCosts then returns null instead of an empty array.
            IProtoAssociatedWithCard level = card != null ? card.GetAssociatedProto() as IProtoAssociatedWithCard : null;
            if (level == null)
            {
                return null;
            }

            // One details dictionary is shared by both cost entries; it tags them with the Other
            // transaction category.
            Dictionary<string, object> details = new Dictionary<string, object>();
            details.Add("category", RTSBuilderSim.transactionType.Other);
            // Each upgrade resource that is set adds one entry, so the array holds zero, one or
            // two costs; both resources unset gives an empty array.
            List<BuilderResourceCost> costs = new List<BuilderResourceCost>(2);
            if (level.UpgradeResource1 != null)
            {
                costs.Add(new BuilderResourceCost(level.UpgradeResource1.ResourceType, level.UpgradeResource1Cost, details));
            }

            if (level.UpgradeResource2 != null)
            {
                costs.Add(new BuilderResourceCost(level.UpgradeResource2.ResourceType, level.UpgradeResource2Cost, details));
            }

            return costs.ToArray();
        }

        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            RTSCardInstanceData card = builderSim.CardManager.GetInstance(mCardId);
            if (card == null)
            {
                errors.ConditionallyAdd(cErrorNotOwned);
                return false;
            }

            // The ownership and star-cap failures return at once. The token and temple checks
            // below only clear valid, so a single call can report both of those errors.
            if (card.IsMaxStars())
            {
                errors.ConditionallyAdd(cErrorMaxStars);
                return false;
            }

            bool valid = true;
            // A temple card skips the token check. Otherwise the tokens needed come from the
            // current star: with Stars 2, GetTokensForLevel(2) returning 5 and a TokenCount of 3,
            // the check fails.
            if (!card.IsTemple && card.TokenCount < card.Proto.GetTokensForLevel(card.Stars))
            {
                errors.ConditionallyAdd(cErrorTokens);
                valid = false;
            }

            IProtoAssociatedWithCard level = card.GetAssociatedProto() as IProtoAssociatedWithCard;
            // Temple cards, and cards without a level proto, skip the temple-level requirement.
            if (!card.IsTemple && level != null && builderSim.GetTempleLevel() < level.TempleLevelToUpgrade)
            {
                errors.ConditionallyAdd(cErrorTempleLevel);
                valid = false;
            }

            return valid;
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            RTSCardInstanceData card = builderSim.CardManager.GetInstance(mCardId);
            // Tokens are taken using the star count before Upgrade runs, so this must come first
            // to match the amount that was checked.
            if (!card.IsTemple)
            {
                card.TokenCount -= card.Proto.GetTokensForLevel(card.Stars);
            }

            // The card's first associated building is passed to Upgrade, or -1 when the card has
            // none.
            int buildingId = card.AssociatedInstanceIds.Count > 0 ? card.AssociatedInstanceIds[0] : -1;
            card.Upgrade(builderSim, buildingId, true);
            // This runs after Upgrade, so the event carries the new star count.
            builderSim.QuestManager.OnEventFired(new EventDescription("card", "upgrade", card.Proto.Name, card.Stars.ToString()));
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);
            writer.Write(cVersion);
            writer.Write(mCardId);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);
            // Only version 1 exists, so the card id is read whenever a version at or above 1 comes
            // back.
            ushort version = reader.ReadVersion(cVersion);
            if (version >= 1)
            {
                mCardId = reader.Read<ProtoId>();
            }
        }
    }
}
