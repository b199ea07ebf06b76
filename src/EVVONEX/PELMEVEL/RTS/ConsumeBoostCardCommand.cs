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
    /// Queued when a boost card is socketed: at its expiry the boost ends, the card is used up,
    /// and the producers go back to their normal rate.
    /// </summary>
    public sealed class ConsumeBoostCardCommand : RTSSimCommand
    {
        private const ushort cVersion = 1;

        public ConsumeBoostCardCommand() { }

        public ConsumeBoostCardCommand(DateTime expirationTime)
        {
            RealTime = expirationTime;
        }

        public override void OnProcess(RTSSimulation sim)
        {
            RTSBuilderSim builderSim = sim as RTSBuilderSim;
            if (builderSim == null || builderSim.BoostCardConsumeCommand != this)
            {
                // Another boost was socketed since; this one no longer runs.
                return;
            }

            ProtoId card = builderSim.BoostCard;
            builderSim.BoostCard = ProtoId.Null;
            builderSim.BoostCardConsumeCommand = null;
            builderSim.CardManager.CardInventory.Remove(card);

            foreach (RTSBuilderObject building in builderSim.Buildings)
            {
                if (building.ProtoBuilding != null && building.ProtoBuilding.IsProducer)
                {
                    building.CreateNewProductionTask(building.ProductionCapacity - building.CurrentProduction);
                }
            }

            builderSim.SimEventCardUpgraded(card);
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
