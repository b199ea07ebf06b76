/*
 * Sockets an owned boost card as the sim's active boost, restarts the producers it affects and
 * queues a ConsumeBoostCardCommand for the moment the boost's duration ends. The sim keeps a
 * reference to that queued command, so socketing another card first removes the pending one before
 * queuing its own.
 */
using System;
using System.IO;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Sockets an economic boost card and queues its consumption when the boost expires.
    /// </summary>
    public sealed class SocketBoostCardCommand : BuilderUserCommand
    {
        private const ushort cVersion = 1;

        /// <summary>
        /// Instance id of the boost card; the only saved state.
        /// </summary>
        private ProtoId mCardId = ProtoId.Null;

        public SocketBoostCardCommand() { }

        public SocketBoostCardCommand(ProtoId cardId)
        {
            mCardId = cardId;
        }

        public ProtoId CardId
        {
            get { return mCardId; }
            set { mCardId = value; }
        }

        /// <summary>
        /// Requires an existing instance whose proto is a boost card; the first failing check
        /// returns.
        /// </summary>
        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            bool valid = true;

            // Null cast check
            RTSCardInstanceData instance = builderSim.CardManager.GetInstance(mCardId);
            if (instance == null)
            {
                errors.ConditionallyAdd("Invalid card id.", true);
                valid = false;
                return valid;
            }

            // Make sure it's a boost card (not use a consumable boost card)
            if (!instance.Proto.IsBoostCard)
            {
                errors.ConditionallyAdd("Not a Boost Card", true);
                valid = false;
                return valid;
            }

            return valid;
        }

        /// <summary>
        /// Returns with an assert when the card instance is no longer found.
        /// </summary>
        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            // Make sure the player in posession of this card...
            if (builderSim.CardManager.GetInstance(mCardId) == null)
            {
                BFDebug.Assert("Failed to get card");
                return;
            }

            // I think we're good to go...
            RTSCardInstanceData card = builderSim.CardManager.GetInstance(mCardId);
            // Its affected resources select the producers to restart, and its duration sets the
            // expiry.
            ProtoEconomicBoost boost = card.GetAssociatedProtoBoost();

            // Remove the command if it's already socketed..
            if (builderSim.BoostCard.IsNotNull)
            {
                // A socketed card already has a consume command queued; removing it leaves only
                // the command queued below for the active boost.
                builderSim.RemoveCommand(builderSim.BoostCardConsumeCommand);
            }

            // Socket the card
            builderSim.BoostCard = this.CardId;

            // Restart production of affected producers
            foreach (var kvp in builderSim.InstanceTable)
            {
                // A producer restarts when its production resource is in the boost's list, or when
                // the list contains Full.
                if (kvp.Value.ProtoBuilding.IsProducer)
                {
                    if (boost.ResourcesToAffect.Contains(kvp.Value.ProtoBuilding.ProductionResource) ||
                        boost.ResourcesToAffect.Contains((RTSResource)RTSData.cRTSResource.Full))
                    {
                        RTSBuilderObject producer = kvp.Value as RTSBuilderObject;
                        // The new task covers the remaining capacity; e.g. capacity 100 with 40
                        // current gives a task for 60.
                        producer.CreateNewProductionTask(producer.ProductionCapacity - producer.CurrentProduction);
                    }
                }
            }

            // This card will be removed in a moment...
            DateTime expirationTime = builderSim.Now.AddSeconds(boost.Duration.ToDouble());

            // Expiry is Now plus the boost duration in seconds, so 3600 lands one hour ahead; the
            // command is kept on the sim so a later socket can remove it.
            builderSim.BoostCardConsumeCommand = new ConsumeBoostCardCommand(expirationTime);
            builderSim.QueueCommand(builderSim.BoostCardConsumeCommand, false /* don't prepend */);

            // Counts this socketing as a consumable card use in the sim stats.
            builderSim.SimStats.StoreConsumableCardsUsed();
        }

        public override void Save(EVVONEX.Core.Serialization.SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);

            writer.Write(SocketBoostCardCommand.cVersion);

            writer.Write(mCardId);
        }

        public override void Load(EVVONEX.Core.Serialization.SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);

            ushort version = reader.ReadVersion(SocketBoostCardCommand.cVersion);
            // A version-0 record leaves the card id null.
            if (version >= 1)
            {
                mCardId = reader.Read<ProtoId>();
            }
        }
    }
}
