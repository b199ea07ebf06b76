/*
 * Per-god player data that writes a version, the god id, the unlocked flag and the deck list, and
 * reads them back in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// What the player keeps per god: whether it is unlocked, and the deck last used with it.
    /// </summary>
    public sealed class UserGodData : IRegisteredSerializable
    {
        private const ushort cVersion = 1;

        public ProtoId GodId = ProtoId.Null;
        public bool Unlocked;
        public List<ProtoId> Deck = new List<ProtoId>();

        public void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            writer.Write(cVersion);
            writer.Write(GodId);
            writer.Write(Unlocked);
            writer.WriteList(Deck);
        }

        public void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            ushort version = reader.ReadVersion(cVersion);
            // Streams older than version 1 keep the defaults: a null god id, locked, and an empty
            // deck.
            if (version >= 1)
            {
                GodId = reader.Read<ProtoId>();
                Unlocked = reader.ReadBoolean();
                // The current list is passed in and the result is assigned back, so Deck holds
                // whatever ReadList returns.
                Deck = reader.ReadList(Deck);
            }
        }
    }
}
