/*
 * Grants a card pack's contents with no resource cost. The requirement check makes sure the chest
 * id names a ProtoChest whose table is a ProtoRandomTable. The execute step rolls that table
 * through RollAndGrant, fires a quest event, and raises a sim event with the items granted.
 * Serialization stores a version and then the chest id.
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
    /// Opens a Pandora's box (a card pack offered free by a quest): its table is rolled and
    /// granted at once.
    /// </summary>
    public sealed class PurchasePandorasBoxCommand : BuilderUserCommand
    {
        private const ushort cVersion = 1;

        /// <summary>
        /// This stays Null unless it is set by the constructor or by Load; a Null id fails the
        /// requirement check.
        /// </summary>
        private ProtoId mChestId = ProtoId.Null;

        public PurchasePandorasBoxCommand() { }

        public PurchasePandorasBoxCommand(ProtoId chestId)
        {
            mChestId = chestId;
        }

        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            // The check needs both the chest proto and its table proto to have the expected types.
            ProtoChest chest = mChestId.Proto as ProtoChest;
            if (chest == null || !(chest.ChestTableId.Proto is ProtoRandomTable))
            {
                errors.ConditionallyAdd("Invalid Card Pack.");
                return false;
            }

            return true;
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            // The casts here and below depend on the requirement check having passed.
            ProtoChest chest = (ProtoChest)mChestId.Proto;
            Dictionary<string, object> details = new Dictionary<string, object>();
            details.Add("category", RTSBuilderSim.transactionType.Other);
            // RollAndGrant fills this list, which is then passed on to the sim event.
            List<RandomItemResult> granted = new List<RandomItemResult>();
            builderSim.RollAndGrant((ProtoRandomTable)chest.ChestTableId.Proto, ref granted, details);
            // The quest event always reports "free"; no cost is taken anywhere in this command.
            builderSim.QuestManager.OnEventFired(new EventDescription("pandoras_box", "purchase", "free", string.Empty));
            // This runs after the roll, so the event receives the complete granted list together
            // with the chest's id.
            builderSim.SimEventPandorasBoxItemsGranted(granted, chest.Id);
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);
            writer.Write(cVersion);
            writer.Write(mChestId);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);
            ushort version = reader.ReadVersion(cVersion);
            if (version >= 1)
            {
                // The chest id is read with the same generic ProtoId reader used elsewhere.
                mChestId = reader.Read<ProtoId>();
            }
        }
    }
}
