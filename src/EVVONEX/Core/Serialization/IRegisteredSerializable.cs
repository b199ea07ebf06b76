/*
 * Declares binary save and load contracts that receive a SerializationTypeRegistry, plus a
 * per-type static slot holding write and read delegates for T.
 */
using System.IO;

namespace EVVONEX.Core.Serialization
{
    public interface IRegisteredSerializable
    {
        void Save(SerializationTypeRegistry registry, BinaryWriter writer);
        void Load(SerializationTypeRegistry registry, BinaryReader reader);
    }

    public static class SerializationHelper<T>
    {
        public static System.Action<SerializationTypeRegistry, BinaryWriter, T> Write;
        public static System.Func<SerializationTypeRegistry, BinaryReader, T> Read;
    }

}
