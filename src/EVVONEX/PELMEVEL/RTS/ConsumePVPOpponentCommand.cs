/*
 * Marks the offered PvP opponent as used. The requirement needs a populated node, and execution
 * records the opponent's id among the recent ones and then clears the node. The same command
 * therefore fails until a new node is populated. The stream form holds only the base data and a
 * version.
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
    /// The PvP opponent on offer has been attacked: it joins the recent opponents (not offered
    /// again soon) and the node is cleared.
    /// </summary>
    public sealed class ConsumePVPOpponentCommand : BuilderUserCommand
    {
        private const ushort cVersion = 1;

        public ConsumePVPOpponentCommand() { }

        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            if (builderSim.PopulatedPVPNode == null)
            {
                errors.ConditionallyAdd("No PvP opponent to use.");
                return false;
            }

            return true;
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            // The id is read here, before the node is cleared below.
            long opponent = builderSim.PopulatedPVPNode.OpponentBFID;
            // The Contains check keeps each opponent id in the list at most once.
            if (!builderSim.RecentPVPOpponents.Contains(opponent))
            {
                builderSim.RecentPVPOpponents.Add(opponent);
            }

            builderSim.PopulatedPVPNode = null;
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);
            writer.Write(cVersion);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);
            reader.ReadVersion(cVersion);
        }
    }
}
