using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using EVVONEX.Core.Localization;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    /// <summary>
    /// The loaded proto database (RTSData.LoadedData): every proto instance by type and name, the
    /// globals, and the id formats used by the data file and by saves.
    ///
    /// Data file layout (all integers 7-bit encoded unless noted, strings as BinaryWriter writes
    /// them):
    ///   ushort  version (cDataVersion)
    ///   count   categories; per category: string name, count, then that many instance names
    ///   bodies  per category in header order, per instance: byte length, then the body in the
    ///           order the class's Load reads it (ProtoBase first: its own id, Deleted, Grantable)
    ///   globals byte length, then ProtoGameGlobals in the order its Load reads it
    ///   strings count, then (id, text) pairs for LocalizedString.Table
    /// A database id is (category slot in the header, instance position in that category). A
    /// permanent id is (Int32 type name hash, name), so it survives a rebuilt data file.
    /// </summary>
    public sealed partial class ProtoDatabase
    {
        public const ushort cDataVersion = 1;

        /// <summary>
        /// One category of the data file header.
        /// </summary>
        sealed class Category
        {
            public string Name;
            public int TypeIndex;
            public int BaseIndex;
            public List<string> Names;
        }

        readonly List<Category> mCategories = new List<Category>();
        readonly List<ProtoBase>[] mInstances;
        readonly Dictionary<string, int>[] mIndexByName;
        readonly Dictionary<Type, int> mTypeIndexByType = new Dictionary<Type, int>();
        readonly Dictionary<int, int> mTypeIndexByNameHash = new Dictionary<int, int>();

        public ProtoGameGlobals Globals { get; private set; }

        /// <summary>
        /// Builds the directory from the header's categories (name, instance names) and creates
        /// an empty instance for each name, so ids across categories resolve before any body is
        /// read.
        /// </summary>
        ProtoDatabase(IList<KeyValuePair<string, List<string>>> categories)
        {
            var types = RTSData.RegisteredProtoTypes;
            var infos = RTSData.ReflectionInfos;
            mInstances = new List<ProtoBase>[types.Count];
            mIndexByName = new Dictionary<string, int>[types.Count];
            var typeIndexByCategory = new Dictionary<string, int>();
            for (int i = 0; i < types.Count; ++i)
            {
                mInstances[i] = new List<ProtoBase>();
                mIndexByName[i] = new Dictionary<string, int>();
                mTypeIndexByType[types[i]] = i;
                mTypeIndexByNameHash[infos[i].NameHash] = i;
                typeIndexByCategory[infos[i].CategoryName] = i;
                if (infos[i].Aliases != null)
                {
                    foreach (var alias in infos[i].Aliases)
                    {
                        typeIndexByCategory[alias] = i;
                    }
                }
            }

            foreach (var pair in categories)
            {
                var category = new Category { Name = pair.Key, Names = pair.Value, TypeIndex = -1 };
                mCategories.Add(category);

                int typeIndex;
                if (!typeIndexByCategory.TryGetValue(pair.Key, out typeIndex))
                {
                    // A category this build has no class for is kept in the directory and its
                    // bodies are skipped.
                    BFDebug.Assert("Unknown proto data category '{0}'", pair.Key);
                    continue;
                }

                category.TypeIndex = typeIndex;
                category.BaseIndex = mInstances[typeIndex].Count;
                foreach (var name in pair.Value)
                {
                    if (mIndexByName[typeIndex].ContainsKey(name))
                    {
                        throw new InvalidDataException(string.Format("Duplicate proto '{0}' in category '{1}'", name, pair.Key));
                    }
                    mIndexByName[typeIndex][name] = mInstances[typeIndex].Count;
                    mInstances[typeIndex].Add((ProtoBase)Activator.CreateInstance(types[typeIndex], true));
                }
            }
        }

        #region Loading

        /// <summary>
        /// Reads a whole data file (layout in the class summary). RTSData.LoadedData points at the
        /// new database while the bodies load, since their ids resolve through it, and is put back
        /// as it was afterwards; RTSData.Load keeps the result.
        /// </summary>
        public static ProtoDatabase Read(Stream stream)
        {
            var memory = new MemoryStream();
            stream.CopyTo(memory);
            memory.Position = 0;

            using (var reader = new BinaryReader(memory, Encoding.UTF8))
            {
                reader.ReadVersion(cDataVersion, null);

                int categoryCount = reader.Read7BitEncodedInt32();
                var header = new List<KeyValuePair<string, List<string>>>(categoryCount);
                for (int c = 0; c < categoryCount; ++c)
                {
                    string categoryName = reader.ReadString();
                    int count = reader.Read7BitEncodedInt32();
                    var names = new List<string>(count);
                    for (int i = 0; i < count; ++i)
                    {
                        names.Add(reader.ReadString());
                    }
                    header.Add(new KeyValuePair<string, List<string>>(categoryName, names));
                }

                var data = new ProtoDatabase(header);
                var previous = RTSData.LoadedData;
                bool wasSerializingDatabase = ProtoId.SerializingDatabase;
                RTSData.LoadedData = data;
                ProtoId.SerializingDatabase = true;
                try
                {
                    foreach (var category in data.mCategories)
                    {
                        for (int i = 0; i < category.Names.Count; ++i)
                        {
                            int length = reader.Read7BitEncodedInt32();
                            long end = memory.Position + length;
                            if (category.TypeIndex >= 0)
                            {
                                var proto = data.mInstances[category.TypeIndex][category.BaseIndex + i];
                                proto.Load(reader);
                                CheckBodyEnd(memory, end, category.Name, category.Names[i]);
                            }
                            memory.Position = end;
                        }
                    }

                    int globalsLength = reader.Read7BitEncodedInt32();
                    long globalsEnd = memory.Position + globalsLength;
                    var globals = new ProtoGameGlobals();
                    globals.Load(reader);
                    CheckBodyEnd(memory, globalsEnd, "globals", "ProtoGameGlobals");
                    data.Globals = globals;

                    int stringCount = reader.Read7BitEncodedInt32();
                    var table = new Dictionary<int, string>(stringCount);
                    for (int i = 0; i < stringCount; ++i)
                    {
                        int id = reader.Read7BitEncodedInt32();
                        table[id] = reader.ReadString();
                    }
                    LocalizedString.Table = table;
                }
                finally
                {
                    ProtoId.SerializingDatabase = wasSerializingDatabase;
                    RTSData.LoadedData = previous;
                }

                return data;
            }
        }

        /// <summary>
        /// A body read short or long means the writer and the class's Load disagree.
        /// </summary>
        static void CheckBodyEnd(Stream stream, long end, string category, string name)
        {
            if (stream.Position != end)
            {
                throw new InvalidDataException(string.Format("Proto '{0}' in '{1}' read {2} bytes off its stored length",
                                                             name, category, stream.Position - end));
            }
        }

        #endregion

        #region Lookups

        int GetTypeIndex(Type type)
        {
            int typeIndex;
            if (!mTypeIndexByType.TryGetValue(type, out typeIndex))
            {
                BFDebug.Assert("{0} is not a registered proto type", type.Name);
                return -1;
            }
            return typeIndex;
        }

        /// <summary>
        /// The proto of type T with this name, or null (asserting unless told not to).
        /// </summary>
        public T GetProtoObject<T>(string name, bool doWarnMissing = true) where T : ProtoBase
        {
            int typeIndex = GetTypeIndex(typeof(T));
            int index;
            if (typeIndex >= 0 && name != null && mIndexByName[typeIndex].TryGetValue(name, out index))
            {
                return (T)mInstances[typeIndex][index];
            }

            if (doWarnMissing)
            {
                BFDebug.Assert("Proto {0} '{1}' not found", typeof(T).Name, name);
            }
            return null;
        }

        public List<ProtoBase> GetProtoInstances<T>() where T : ProtoBase
        {
            return GetProtoInstances(GetTypeIndex(typeof(T)));
        }

        /// <summary>
        /// All instances of the registered type at typeIndex, indexed by ProtoId.Index.
        /// </summary>
        public List<ProtoBase> GetProtoInstances(int typeIndex)
        {
            if (typeIndex < 0 || typeIndex >= mInstances.Length)
            {
                BFDebug.Assert("Invalid proto type index {0}", typeIndex);
                return new List<ProtoBase>();
            }
            return mInstances[typeIndex];
        }

        /// <summary>
        /// The localized string of a key: the string tables' entry, else the translation of the
        /// key's own text; the key itself, marked invalid, when neither has it.
        /// </summary>
        public LocalizedString GetLocString(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return LocalizedString.Empty;
            }

            foreach (ProtoStringTable table in GetProtoInstances<ProtoStringTable>())
            {
                LocalizedString value;
                if (table.Table.TryGetValue(key, out value))
                {
                    return value;
                }
            }

            string text;
            if (LocalizedString.Table.TryGetValue(LocalizedString.ComputeHash(key, true), out text))
            {
                return text;
            }

            return LocalizedString.Invalid(key);
        }

        #endregion

        #region Ids

        /// <summary>
        /// Writes an id as (header category slot, position in it).
        /// </summary>
        public void SaveDbId(BinaryWriter writer, ProtoId id)
        {
            for (int slot = 0; slot < mCategories.Count; ++slot)
            {
                var category = mCategories[slot];
                if (category.TypeIndex == id.TypeIndex && id.Index >= category.BaseIndex &&
                    id.Index < category.BaseIndex + category.Names.Count)
                {
                    writer.Write7BitEncodedInt32(slot);
                    writer.Write7BitEncodedInt32(id.Index - category.BaseIndex);
                    return;
                }
            }
            throw new InvalidOperationException("Proto id not in this database: " + id.Name);
        }

        public void ReadDbId(BinaryReader reader, out int typeIndex, out int index, out string name)
        {
            int slot = reader.Read7BitEncodedInt32();
            int position = reader.Read7BitEncodedInt32();
            if (slot < 0 || slot >= mCategories.Count || position < 0 || position >= mCategories[slot].Names.Count)
            {
                throw new InvalidDataException(string.Format("Invalid database id ({0}, {1})", slot, position));
            }

            var category = mCategories[slot];
            name = category.Names[position];
            typeIndex = category.TypeIndex;
            index = typeIndex >= 0 ? category.BaseIndex + position : -1;
        }

        /// <summary>
        /// Writes an id as (type name hash, proto name), independent of the data file's order.
        /// </summary>
        public void SavePermanentId(BinaryWriter writer, ProtoId id)
        {
            writer.Write(RTSData.ReflectionInfos[id.TypeIndex].NameHash);
            writer.Write(id.Name);
        }

        /// <summary>
        /// A type or name this database lacks asserts and reads as a null id (index -1) that
        /// keeps the name.
        /// </summary>
        public void ReadPermanentId(BinaryReader reader, out int typeIndex, out int index, out string name)
        {
            int nameHash = reader.ReadInt32();
            name = reader.ReadString();
            index = -1;
            if (!mTypeIndexByNameHash.TryGetValue(nameHash, out typeIndex))
            {
                BFDebug.Assert("Unknown proto type hash {0} for '{1}'", nameHash, name);
                typeIndex = -1;
                return;
            }

            if (!mIndexByName[typeIndex].TryGetValue(name, out index))
            {
                BFDebug.Assert("Proto {0} '{1}' not found", RTSData.RegisteredProtoTypes[typeIndex].Name, name);
                index = -1;
            }
        }

        #endregion
    }
}
