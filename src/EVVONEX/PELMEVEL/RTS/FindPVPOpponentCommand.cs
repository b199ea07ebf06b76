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
    /// Asks the server for a new opponent (server first): the opponent it sends becomes the
    /// player's PvP node, and the automatic refresh waits a day.
    /// </summary>
    public sealed class FindPVPOpponentCommand : ServerFirstCommand
    {
        private const ushort cVersion = 1;

        public const string cPvpDataKey = "pvp_data";

        public FindPVPOpponentCommand() { }

        public override Dictionary<string, object> GetFetchData(RTSSimulation sim)
        {
            return new Dictionary<string, object>() { { cPvpDataKey, null } };
        }

        /// <summary>
        /// The temple level's price for skipping the opponent in hand; free with none, or with
        /// one already lost to (as the battle overlay shows it).
        /// </summary>
        public override BuilderResourceCost[] GetCosts(RTSBuilderSim builderSim)
        {
            RTSPvpNodeData node = builderSim.PopulatedPVPNode;
            ProtoTempleLevel level = builderSim.GetProtoTempleLevel();
            if (node == null || node.LossCount > 0 || level == null)
            {
                return null;
            }

            return new BuilderResourceCost[]
            {
                new BuilderResourceCost(RTSResource.gold, FixedPointNumber.Create(level.GoldCostRefreshOpponent)),
                new BuilderResourceCost(RTSResource.wood, FixedPointNumber.Create(level.WoodCostRefreshOpponent))
            };
        }

        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            if (!builderSim.QuestManager.IsFTUEComplete)
            {
                errors.ConditionallyAdd("Multiplayer opens after the tutorial.");
                return false;
            }

            return true;
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            RTSPvpNodeData node = builderSim.GetSessionData<RTSPvpNodeData>(cPvpDataKey, true);
            if (node == null)
            {
                return;
            }

            builderSim.PopulatedPVPNode = node;
            builderSim.AutomaticPVPRefreshTime = builderSim.Now + TimeSpan.FromDays(1);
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
