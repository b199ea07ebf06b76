/*
 * Handles closing the card collection view, optionally marking every card as seen, by passing a
 * flag to the card manager. The flag is stored from version 2 of the command's data.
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
    public sealed class UpdateCardPipsCommand : BuilderUserCommand
    {
        /// <summary>
        /// Version 2 is the first that stores mMarkAllSeen; Load relies on it to tell older data
        /// from newer.
        /// </summary>
        private const ushort cVersion = 2;

        private bool mMarkAllSeen = false;

        public UpdateCardPipsCommand() : base() { }

        public UpdateCardPipsCommand(bool markAllSeen)
        {
            mMarkAllSeen = markAllSeen;
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            builderSim.CardManager.HandleCloseCardCollection(mMarkAllSeen);
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);

            writer.Write(cVersion);
            writer.Write(mMarkAllSeen);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);

            ushort version = reader.ReadVersion(cVersion, null);

            // Data saved at version 1 has no flag, so the field keeps its default of false.
            if (version >= 2)
            {
                mMarkAllSeen = reader.ReadBoolean();
            }
        }
    }
}
