/*
 * Repairs every card in the inventory at no cost: validation always passes, GetCosts returns no
 * array, and the command saves only its version.
 */
using System.IO;
using System.Collections.Generic;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Repairs every card in the users inventory.
    /// </summary>
    public sealed class RepairAllCardsCommand : BuilderUserCommand
    {
        public const string cErrorCardSocketedInBuilding = "Card currently socketed in building";

        private const ushort cVersion = 1;

        public RepairAllCardsCommand() { }

        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            bool valid = true;

            return valid;
        }

        /// <summary>
        /// Returns null rather than a cost array.
        /// </summary>
        public override BuilderResourceCost[] GetCosts(RTSBuilderSim builderSim)
        {
            return null;
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            // Calls RepairCard on each inventory value, so all owned cards are handled in one
            // step.
            foreach (var card in builderSim.CardManager.CardInventory)
            {
                card.Value.RepairCard();
            }
        }

        public override void Save(EVVONEX.Core.Serialization.SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);
            writer.Write(RepairAllCardsCommand.cVersion);
        }

        public override void Load(EVVONEX.Core.Serialization.SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);
            // Reads the version only to consume it; there is no payload to restore.
            reader.ReadVersion(RepairAllCardsCommand.cVersion);
        }
    }
}
