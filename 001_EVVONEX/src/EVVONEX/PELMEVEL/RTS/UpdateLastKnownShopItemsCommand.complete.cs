using System.IO;
using Clans.Fabric.Diagnostics;
using Clans.Fabric.Util;
using EVVONEX.Core;
using EVVONEX.Core.HAL;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using static EVVONEX.PELMEVEL.RTS.ProtoData.RTSData;
using EVVONEX.Core.Utils;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.Simulation;
using EVVONEX.Core.Sim;
using EVVONEX.Core.Net;
using EVVONEX.PELMEVEL.RTS.UI.Controllers;
using EVVONEX.Core.HAL.UI;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Records which shop items the player has seen. It is unconditional and carries no payload.
    /// </summary>
    public sealed class UpdateLastKnownShopItemsCommand : BuilderUserCommand
    {
        private const ushort cVersion = 1;

        public UpdateLastKnownShopItemsCommand() : base() { }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            builderSim.UpdateLastKnownShopItems();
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
