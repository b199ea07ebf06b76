using System;
using System.Collections.Generic;
using System.IO;

namespace EVVONEX.Core.Serialization
{
    /// <summary>
    /// Writes and reads objects of registered types with a type tag, so a field declared as a
    /// base class or interface comes back as the concrete class that was written. A tag of 0 is
    /// null; registered types get tags 1, 2, ... in the order they are registered, so every
    /// registry that registers the same types in the same order reads the same streams.
    /// Values of types with a SerializationHelper pair (the primitives, see
    /// RegisterSerializationHelpers) and IStreamSerializable structs are written untagged.
    /// </summary>
    public class SerializationTypeRegistry
    {
        readonly List<Type> mTypes = new List<Type>();
        readonly List<Func<object>> mFactories = new List<Func<object>>();
        readonly Dictionary<Type, int> mTagsByType = new Dictionary<Type, int>();

        public SerializationTypeRegistry()
        {
        }

        /// <summary>Starts with every type of import, under the same tags.</summary>
        public SerializationTypeRegistry(SerializationTypeRegistry import)
        {
            for (int i = 0; i < import.mTypes.Count; i++)
                Add(import.mTypes[i], import.mFactories[i]);
        }

        #region Registration
        /// <summary>
        /// Sets the untagged Write/Read pairs of the primitive types that registered types keep
        /// in lists and dictionaries.
        /// </summary>
        public static void RegisterSerializationHelpers()
        {
            SetHelper((r, w, v) => w.Write(v), (r, rd) => rd.ReadBoolean());
            SetHelper((r, w, v) => w.Write(v), (r, rd) => rd.ReadByte());
            SetHelper((r, w, v) => w.Write(v), (r, rd) => rd.ReadInt16());
            SetHelper((r, w, v) => w.Write7BitEncodedInt(v), (r, rd) => rd.Read7BitEncodedInt());
            SetHelper((r, w, v) => w.Write7BitEncodedInt64(v), (r, rd) => rd.Read7BitEncodedInt64());
            SetHelper((r, w, v) => w.Write(v), (r, rd) => rd.ReadUInt32());
            SetHelper((r, w, v) => w.Write(v), (r, rd) => rd.ReadUInt64());
            SetHelper((r, w, v) => w.Write(v), (r, rd) => rd.ReadSingle());
            SetHelper((r, w, v) => w.Write(v), (r, rd) => rd.ReadDouble());
            SetHelper<string>(WriteNullableString, ReadNullableString);
            SetHelper((r, w, v) => w.Write7BitEncodedInt64(v.Ticks), (r, rd) => new TimeSpan(rd.Read7BitEncodedInt64()));
            SetHelper((r, w, v) => w.Write7BitEncodedInt64(v.ToUniversalTime().Ticks), (r, rd) => new DateTime(rd.Read7BitEncodedInt64(), DateTimeKind.Utc));
        }

        static void SetHelper<T>(Action<SerializationTypeRegistry, BinaryWriter, T> write, Func<SerializationTypeRegistry, BinaryReader, T> read)
        {
            SerializationHelper<T>.Write = write;
            SerializationHelper<T>.Read = read;
        }

        static void WriteNullableString(SerializationTypeRegistry registry, BinaryWriter writer, string value)
        {
            writer.Write(value != null);
            if (value != null)
                writer.Write(value);
        }

        static string ReadNullableString(SerializationTypeRegistry registry, BinaryReader reader)
        {
            return reader.ReadBoolean() ? reader.ReadString() : null;
        }

        /// <summary>
        /// Gives T the next tag. T needs a parameterless constructor (it may be private) and
        /// must implement IRegisteredSerializable or IStreamSerializable.
        /// </summary>
        public void Register<T>()
        {
            if (mTagsByType.ContainsKey(typeof(T)))
                throw new InvalidOperationException(typeof(T).FullName + " is already registered");
            if (!typeof(IRegisteredSerializable).IsAssignableFrom(typeof(T)) && !typeof(IStreamSerializable).IsAssignableFrom(typeof(T)))
                throw new InvalidOperationException(typeof(T).FullName + " is neither IRegisteredSerializable nor IStreamSerializable");
            Add(typeof(T), () => Activator.CreateInstance(typeof(T), true));
            RegisterHelpers<T>();
        }

        /// <summary>
        /// Makes Write/Read of T (an abstract base or interface) go through the type tag, so any
        /// registered subclass can be written as T.
        /// </summary>
        public void RegisterHelpers<T>()
        {
            SerializationHelper<T>.Write = (registry, writer, value) => registry.WriteTagged(writer, value);
            SerializationHelper<T>.Read = (registry, reader) => (T)registry.ReadTagged(reader);
        }

        void Add(Type type, Func<object> factory)
        {
            mTypes.Add(type);
            mFactories.Add(factory);
            mTagsByType[type] = mTypes.Count;
        }
        #endregion

        #region Objects
        public void Write<T>(BinaryWriter writer, T value)
        {
            var write = SerializationHelper<T>.Write;
            if (write != null)
                write(this, writer, value);
            else if (typeof(T).IsValueType && value is IStreamSerializable)
                ((IStreamSerializable)value).Save(writer);
            else if (!typeof(T).IsValueType)
                WriteTagged(writer, value);
            else
                throw new InvalidOperationException("No serialization for " + typeof(T).FullName);
        }

        public T Read<T>(BinaryReader reader)
        {
            var read = SerializationHelper<T>.Read;
            if (read != null)
                return read(this, reader);
            if (typeof(T).IsValueType && typeof(IStreamSerializable).IsAssignableFrom(typeof(T)))
            {
                IStreamSerializable boxed = (IStreamSerializable)default(T);
                boxed.Load(reader);
                return (T)boxed;
            }
            if (!typeof(T).IsValueType)
                return (T)ReadTagged(reader);
            throw new InvalidOperationException("No serialization for " + typeof(T).FullName);
        }

        void WriteTagged(BinaryWriter writer, object value)
        {
            if (value == null)
            {
                writer.Write7BitEncodedInt(0);
                return;
            }
            int tag;
            if (!mTagsByType.TryGetValue(value.GetType(), out tag))
                throw new InvalidOperationException(value.GetType().FullName + " is not registered");
            writer.Write7BitEncodedInt(tag);
            var registered = value as IRegisteredSerializable;
            if (registered != null)
                registered.Save(this, writer);
            else
                ((IStreamSerializable)value).Save(writer);
        }

        object ReadTagged(BinaryReader reader)
        {
            int tag = reader.Read7BitEncodedInt();
            if (tag == 0)
                return null;
            if (tag < 0 || tag > mTypes.Count)
                throw new InvalidDataException("Unknown type tag " + tag);
            object value = mFactories[tag - 1]();
            var registered = value as IRegisteredSerializable;
            if (registered != null)
                registered.Load(this, reader);
            else
                ((IStreamSerializable)value).Load(reader);
            return value;
        }
        #endregion

        #region Collections
        /// <summary>Writes the count (-1 for null), then each item as Write does.</summary>
        public void WriteList<T>(BinaryWriter writer, List<T> list)
        {
            writer.Write7BitEncodedInt(list == null ? -1 : list.Count);
            if (list == null)
                return;
            for (int i = 0; i < list.Count; i++)
                Write(writer, list[i]);
        }

        public List<T> ReadList<T>(BinaryReader reader)
        {
            return ReadList<T>(reader, true, null);
        }

        /// <summary>
        /// Reads into list when given (cleared first when clear is set), else into a new list.
        /// A list written as null reads as null.
        /// </summary>
        public List<T> ReadList<T>(BinaryReader reader, bool clear, List<T> list)
        {
            int count = reader.Read7BitEncodedInt();
            if (count < 0)
                return null;
            if (list == null)
                list = new List<T>(count);
            else if (clear)
                list.Clear();
            for (int i = 0; i < count; i++)
                list.Add(Read<T>(reader));
            return list;
        }

        /// <summary>Writes the count (-1 for null), then each key and value in enumeration order.</summary>
        public void WriteDictionary<TKey, TValue>(BinaryWriter writer, Dictionary<TKey, TValue> dictionary)
        {
            writer.Write7BitEncodedInt(dictionary == null ? -1 : dictionary.Count);
            if (dictionary == null)
                return;
            foreach (var pair in dictionary)
            {
                Write(writer, pair.Key);
                Write(writer, pair.Value);
            }
        }

        public Dictionary<TKey, TValue> ReadDictionary<TKey, TValue>(BinaryReader reader)
        {
            return ReadDictionary<TKey, TValue>(reader, true, null);
        }

        /// <summary>
        /// Reads into dictionary when given (cleared first when clear is set, else entries are
        /// added or replaced), else into a new one. One written as null reads as null.
        /// </summary>
        public Dictionary<TKey, TValue> ReadDictionary<TKey, TValue>(BinaryReader reader, bool clear, Dictionary<TKey, TValue> dictionary)
        {
            int count = reader.Read7BitEncodedInt();
            if (count < 0)
                return null;
            if (dictionary == null)
                dictionary = new Dictionary<TKey, TValue>(count);
            else if (clear)
                dictionary.Clear();
            for (int i = 0; i < count; i++)
            {
                TKey key = Read<TKey>(reader);
                dictionary[key] = Read<TValue>(reader);
            }
            return dictionary;
        }
        #endregion

        #region Base64
        /// <summary>Runs write on a fresh stream and returns the bytes as base-64.</summary>
        public string SerializeAndBase64Encode(Action<SerializationTypeRegistry, BinaryWriter> write)
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    write(this, writer);
                    writer.Flush();
                    return Convert.ToBase64String(stream.GetBuffer(), 0, (int)stream.Length);
                }
            }
        }

        /// <summary>Decodes base-64 and runs read on the bytes.</summary>
        public T Base64DecodeAndDeserialize<T>(string base64, Func<SerializationTypeRegistry, BinaryReader, T> read)
        {
            using (var reader = new BinaryReader(new MemoryStream(Convert.FromBase64String(base64))))
            {
                return read(this, reader);
            }
        }
        #endregion
    }
}
