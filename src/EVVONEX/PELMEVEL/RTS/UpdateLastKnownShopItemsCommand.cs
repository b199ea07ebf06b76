/*
 * A builder command with no fields: executing it has the builder sim update its record of the last
 * known shop items, and it adds no requirement check of its own.
 */
using System.IO;
using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using static EVVONEX.PELMEVEL.RTS.ProtoData.RTSData;
using EVVONEX.PELMEVEL.RTS;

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

            // Only the version follows the base data, and Load reads back just that number.
            writer.Write(cVersion);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);

            ushort version = reader.ReadVersion(cVersion, null);
        }
    }
}
