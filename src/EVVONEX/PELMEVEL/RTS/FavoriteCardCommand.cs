/*
 * Flips the favorite flag on one owned card instance, after validation confirms that the card
 * exists and is not consumable; the card id is the only saved state.
 */
using System.IO;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class FavoriteCardCommand : BuilderUserCommand
    {
        private const ushort cVersion = 1;

        /// <summary>
        /// Instance id looked up through CardManager; null until set by the constructor or Load.
        /// </summary>
        private ProtoId mCardId = ProtoId.Null;

        public FavoriteCardCommand() { }

        public FavoriteCardCommand(ProtoId cardId)
        {
            mCardId = cardId;
        }

        /// <summary>
        /// Reports a missing instance or a consumable one; the consumable test is guarded, so a
        /// missing card yields only the first error.
        /// </summary>
        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            // error checking
            bool valid = true;

            RTSCardInstanceData instance = builderSim.CardManager.GetInstance(mCardId);

            //Null cast check
            if (instance == null)
            {
                errors.ConditionallyAdd("Invalid card id.", true);
                valid = false;
            }

            if (instance != null && instance.Proto.IsConsumable)
            {
                errors.ConditionallyAdd("Cannot favorate consumable cards", true);
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Looks the instance up again and returns with an assert if it is no longer there.
        /// </summary>
        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            // Make sure the player in posession of this card...
            if (builderSim.CardManager.GetInstance(mCardId) == null)
            {
                BFDebug.Assert("Failed to get card");
                return;
            }

            // Each run inverts the flag, so executing twice restores the original value.
            RTSCardInstanceData card = builderSim.CardManager.GetInstance(mCardId);

            // Toggle the favorite flag on the instance
            card.Favorited = !card.Favorited;
        }

        public override void Save(EVVONEX.Core.Serialization.SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);

            // The version precedes the id; Load reads them in the same order and leaves the id
            // null for version 0.
            writer.Write(FavoriteCardCommand.cVersion);

            writer.Write(mCardId);
        }

        public override void Load(EVVONEX.Core.Serialization.SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);

            ushort version = reader.ReadVersion(FavoriteCardCommand.cVersion);
            if (version >= 1)
            {
                mCardId = reader.Read<ProtoId>();
            }
        }
    }
}
