/*
 * Buys and opens a defense reward chest. GetCosts charges the configured defense chest price in
 * the configured resource, and execution rolls the global defense reward table once and grants
 * each rolled item to the player. Nothing beyond a version is serialized, so the roll happens in
 * the sim at execution time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using static EVVONEX.PELMEVEL.RTS.ProtoData.RTSData;
using EVVONEX.PELMEVEL.RTS;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class DefenseChestClaimCommand : BuilderUserCommand
    {
        private const ushort cVersion = 1;

        public DefenseChestClaimCommand() : base() { }

        public override BuilderResourceCost[] GetCosts(RTSBuilderSim builderSim)
        {
            BuilderResourceCost[] retval = null;

            // Always one cost entry: ProtoGlobals.DefenseChestCost converted to a fixed-point
            // number, in the resource type of ProtoGlobals.DefenseChestResource, with no metadata.
            retval = new BuilderResourceCost[]
            {
                new BuilderResourceCost(ProtoGlobals.DefenseChestResource.ResourceType
                    , FixedPointNumber.Create((long)ProtoGlobals.DefenseChestCost)
                    , false
                    , null),
            };

            return retval;
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {

            // When no table is configured, nothing is rolled or granted.
            ProtoRandomTable randomTable = ProtoGlobals.DefenseRewardChest;

            if (randomTable != null)
            {
                // Rolls the table once with the sim's roller; each entry of the returned list is
                // handled in the loop below.
                List<RandomItemResult> defenseReward = builderSim.Roll(randomTable, 1, false, default(FVector2));

                // collect card outputs for cards that are not owned yet
                List<RandomItemResult> cardResults = new List<RandomItemResult>();
                // Shared across all GrantItem calls in the loop and passed by reference, so
                // GrantItem may assign it.
                List<RandomItemResult> ranks = null;
                // Every rolled item is granted whatever its type; card items first go through the
                // ownership check.
                for (int l = 0; l < defenseReward.Count; l++)
                {
                    if (defenseReward[l].Type == ProtoRandomItem.ItemType.card)
                    {
                        ProtoCard testCard = (ProtoCard)defenseReward[l].ProtoId.Proto;

                        if (testCard.Type == ProtoCard.CardProtoType.Card)
                        {
                            // A card counts as new when the collection lacks an instance of either
                            // its associated id or its own id.
                            if (builderSim.CardManager.GetFirstInstanceofProtoID(testCard.AssociatedProtoId) == null || builderSim.CardManager.GetFirstInstanceofProtoID(testCard.Id) == null)
                            {
                                cardResults.Add(defenseReward[l]);
                            }
                        }
                    }
                    // actually grant the item
                    builderSim.GrantItem(defenseReward[l], ref ranks, null, default(FVector2), false, true);
                }
            }
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);

            writer.Write(cVersion);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);

            ushort version = reader.ReadVersion(cVersion, null);
        }
    }
}
