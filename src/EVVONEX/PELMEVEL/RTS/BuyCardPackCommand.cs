/*
 * Buys a card pack priced by its chest proto and grants what one roll of the chest's random table
 * yields. BuilderRequirementsMet checks the command, GetCosts supplies the single price, and
 * BuilderExecute rolls, grants, expands and reports the items. Save and Load handle the base data,
 * a version, the chest id and the UseGems flag in that fixed order, so the two must change
 * together.
 */
using System;
using System.IO;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.Stats;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Buys a card pack and grants the items rolled from its chest table.
    /// </summary>
    public sealed class BuyCardPackCommand : BuilderUserCommand
    {
        /// <summary>
        /// Chest whose cost fields price the pack and whose table id drives the roll; set by the
        /// constructor or the property, or restored by Load from its saved id.
        /// </summary>
        private ProtoChest mChestProto;
        /// <summary>
        /// Passed through into the cost entry built by GetCosts; it is serialized only from version
        /// 2 on.
        /// </summary>
        public bool UseGems = false;

        /// <summary>
        /// Written by Save after the base data; Load also accepts lower versions, so raising this
        /// needs a matching branch in Load.
        /// </summary>
        private const ushort cVersion = 2;

        public BuyCardPackCommand() { }

        public BuyCardPackCommand(ProtoChest chestProto)
        {
            ChestProto = chestProto;
        }

        public ProtoChest ChestProto
        {
            get { return mChestProto; }
            set { mChestProto = value; }
        }

        /// <summary>
        /// Fails only when no chest is set, reporting a single error; any set chest passes.
        /// </summary>
        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            bool valid = true;

            if (ChestProto == null)
            {
                errors.ConditionallyAdd("Invalid Card Pack.", true);
                return false;
            }

            return valid;
        }

        // Client displays this as the cost in the confirm dialog
        public override BuilderResourceCost[] GetCosts(RTSBuilderSim builderSim)
        {
            Dictionary<string, object> dictionary = null;

            // The category entry marks the charge as a shop purchase, the same category
            // BuilderExecute attaches to granted items; the one cost entry takes the chest's
            // resource and amount.
            dictionary = new Dictionary<string, object>();
            dictionary.Add("category", RTSBuilderSim.transactionType.ShopPurchase);

            // build costs for making purchasing army
            BuilderResourceCost[] costs = new BuilderResourceCost[]
            {
                 new BuilderResourceCost(mChestProto.CardPackCostResource, mChestProto.CardPackCostAmount, UseGems, dictionary)
            };
            return costs;
        }

        /// <summary>
        /// Rolls the chest table once, decides which rolls are new cards, grants every roll, then
        /// splits card stacks into single entries before firing the quest event, notifying the
        /// client and logging card gains.
        /// </summary>
        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            // Cool!
            List<RandomItemResult> rolls = builderSim.Roll(ChestProto.ChestTableId.Proto as ProtoRandomTable, 1, false, FVector2.Zero);

            // newCards holds rolls the player had no instance of before granting; fused collects
            // GrantItem's results for the stats log at the end.
            List<RandomItemResult> newCards = new List<RandomItemResult>();
            List<RandomItemResult> fused = null;

            Dictionary<string, object> dictionary = null;

            // Granting item got new gold things
            dictionary = new Dictionary<string, object>();
            fused = new List<RandomItemResult>();
            dictionary.Add("category", RTSBuilderSim.transactionType.ShopPurchase);

            //Detect new cards
            for (int i = 0; i < rolls.Count; ++i)
            {
                // Newness is tested before this roll's GrantItem call below, since granting could
                // create the very instance the test looks for.
                if (rolls[i].Type == ProtoRandomItem.ItemType.card)
                {
                    ProtoCard card = rolls[i].ProtoId.Proto as ProtoCard;
                    if (card.Type == ProtoCard.CardProtoType.Card)
                    {
                        // A regular card counts as new when either its associated proto or the
                        // card itself has no instance yet.
                        if (builderSim.CardManager.GetFirstInstanceofProtoID(card.AssociatedProtoId) == null || builderSim.CardManager.GetFirstInstanceofProtoID(card.Id) == null)
                        {
                            newCards.Add(rolls[i]);
                        }
                    }
                    else
                    {
                        // Other card types count as new only when they lack the Upgrade tag and no
                        // instance of the card exists.
                        if (!card.TagBits[(int)RTSData.cRTSCardTag.Upgrade])
                        {
                            if (builderSim.CardManager.GetFirstInstanceofProtoID(card.Id) == null)
                            {
                                newCards.Add(rolls[i]);
                            }
                        }
                    }
                }

                builderSim.GrantItem(rolls[i], ref fused, dictionary, FVector2.Zero, false, true);
            }

            // Runs after granting, so it only reshapes the list sent to the client. A card roll
            // with ItemQty 3 drops to 1 and two quantity-1 copies are appended; the loop reaches
            // the copies too but leaves them alone.
            for (int i = 0; i < rolls.Count; i++)
            {
                if (rolls[i].ItemQty > 1 && rolls[i].Type == ProtoRandomItem.ItemType.card)
                {
                    while (rolls[i].ItemQty > 1)
                    {
                        rolls[i].ItemQty--;
                        RandomItemResult dup = new RandomItemResult(rolls[i].ProtoId, rolls[i].Type, 1, rolls[i].Value, rolls[i].Star, rolls[i].Unfusable);
                        rolls.Add(dup);
                    }
                }
            }

            // The resource paid decides the event key
            RTSResource costResource = RTSResource.cMaxResources;
            // Keeps the resource of the last non-null cost; with no cost, cMaxResources remains
            // and its name goes into the event key.
            foreach (BuilderResourceCost cost in this.GetCosts(builderSim))
            {
                if (cost != null)
                {
                    costResource = cost.Resource;
                }
            }

            EventDescription eventDescription = new EventDescription("pandoras_box", "purchase", "card_pack", costResource.ToString());
            builderSim.QuestManager.OnEventFired(eventDescription);

            // Notify the client
            RTSBuilderEvents.SimEventPandorasBoxItemsGranted(builderSim, rolls, ChestProto.Id, newCards);

            // Built from fused, which GrantItem filled; nothing is logged when the result is
            // empty.
            Dictionary<RTSCardInstanceData, int> cardResult = builderSim.GetCardResult(fused);

            if (cardResult.Count != 0)
            {
                StatsTracking.LogBFECardGain(cardResult, RTSBuilderSim.transactionType.ShopPurchase, null);
            }
        }

        public override void Save(EVVONEX.Core.Serialization.SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);

            writer.Write(BuyCardPackCommand.cVersion);

            // Only the chest id is stored; Load resolves it back to the proto.
            writer.Write(mChestProto.Id);

            writer.Write(UseGems);
        }

        public override void Load(EVVONEX.Core.Serialization.SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);

            ushort version = reader.ReadVersion(BuyCardPackCommand.cVersion);
            // A version-0 record restores neither the chest nor the flag, leaving their defaults.
            if (version >= 1)
            {
                // Saves of version 1 hold only the chest; UseGems is present from version 2.
                mChestProto = reader.Read<ProtoId>().Proto as ProtoChest;
                if (version >= 2)
                    UseGems = reader.ReadBoolean();
            }
        }
    }
}
