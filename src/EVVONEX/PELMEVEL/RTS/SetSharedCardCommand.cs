/*
 * Sets or clears the card offered to friends: validation rejects ineligible card kinds, and
 * execution updates the sim's shared card, logs the change and republishes social state. Only the
 * card id is saved.
 */
using System.IO;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Stats;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    //Take a card from your inventory, or use an empty slot and share it
    //with friends to use in cooperative battles
    //If passed a null card ID it means the slot is being emptied
    //You cannot share cards that are building cards.
    public sealed class SetSharedCardCommand : BuilderUserCommand
    {
        /// <summary>
        /// Load reads the id only when the saved version is at least 3, so older records leave
        /// CardId null, and running such a command clears the slot.
        /// </summary>
        private const ushort cVersion = 3;
        /// <summary>
        /// A null id means the slot is to be emptied.
        /// </summary>
        public ProtoId CardId = ProtoId.Null;

        public SetSharedCardCommand() { }

        /// <summary>
        /// Takes only the instance's id; the instance itself is not kept.
        /// </summary>
        public SetSharedCardCommand(RTSCardInstanceData cardInstance)
        {
            CardId = cardInstance.CardId;
        }

        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            bool valid = true;

            // A null id passes, as does an id with no instance; both reach BuilderExecute, which
            // clears the slot.
            if (CardId.IsNotNull)
            {
                RTSCardInstanceData card = builderSim.CardManager.GetInstance(CardId);
                if (card != null)
                {
                    // Each rejection returns at once, so only the first failing rule is reported,
                    // tested in the order building, consumable, flare, pinned god card.
                    if (card.Proto.TagBits[(int)RTSData.cRTSCardTag.Building])
                    {
                        errors.ConditionallyAdd("Cannot share building cards", true);
                        return false;
                    }

                    if (card.Proto.IsConsumable)
                    {
                        errors.ConditionallyAdd("Cannot share consumable card", true);
                        return false;
                    }

                    if (card.Proto.IsFlareCard)
                    {
                        errors.ConditionallyAdd("Cannot share flare card", true);
                        return false;
                    }

                    if (card.Proto.IsPinnedGodCard)
                    {
                        errors.ConditionallyAdd("Cannot share God Signature Ability", true);
                        return false;
                    }
                }
            }

            return valid;
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            // need to send the old card through stats too
            RuntimeCardReference oldCard = RuntimeCardReference.Null;
            // The old card's reference is captured before SharedCard is overwritten so it can be
            // logged beside the new one; it stays Null when the slot was empty or its instance is
            // gone.
            if (builderSim.SharedCard.IsNotNull)
            {
                RTSCardInstanceData oldCardInstance = builderSim.CardManager.GetInstance(builderSim.SharedCard);
                if (oldCardInstance != null)
                {
                    oldCard = oldCardInstance.CardReference;
                }

            }
            RuntimeCardReference newCard = RuntimeCardReference.Null; 

            // Any id without an instance, the null id included, empties the slot and logs nothing.
            if (builderSim.CardManager.GetInstance(CardId) == null)
            {
                builderSim.SharedCard = ProtoId.Null;
            }
            else
            {
                builderSim.SharedCard = CardId;
                newCard = builderSim.CardManager.GetInstance(CardId).CardReference;
                StatsTracking.LogBFESharedCard(newCard, oldCard);
            }

            // Published in both branches, so a cleared slot is announced as well as a new card.
            builderSim.PublishSocialState(false);
        }

        public override void Save(EVVONEX.Core.Serialization.SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);
            writer.Write(SetSharedCardCommand.cVersion);

            writer.Write(CardId);
        }

        public override void Load(EVVONEX.Core.Serialization.SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);

            ushort version = reader.ReadVersion(SetSharedCardCommand.cVersion);
            if (version >= 3)
            {
                CardId = reader.Read<ProtoId>();
            }
        }
    }
}
