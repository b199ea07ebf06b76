/*
 * Builds registration info for proto types from their attributes, and defines ProtoId, a compact
 * value naming one loaded proto instance by type index, instance index and name. Create returns
 * null for types that are ignored or have no category name. ProtoId stores each index plus one in
 * a short, so the all-zero default reads as null. It resolves to types and instances through
 * RTSData, and it serializes as either a database id or a permanent id, chosen by a static flag.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using EVVONEX.Core;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ProtoDataReflectionInfo
    {
        public Type ProtoType { get; private set; }
        public int ProtoTypeIndex { get; private set; }
        public int NameHash { get; private set; }
        public string CategoryName { get; private set; }

        public bool UseBuildingUnitHack { get; private set; }

        /// <summary>
        /// Stays null unless Create obtains an alias attribute array.
        /// </summary>
        public List<string> Aliases { get; private set; }

        public override string ToString()
        {
            return string.Format("{0} - {1}", ProtoType.Name, CategoryName);
        }

        /// <summary>
        /// Returns null when the type carries ProtoIgnoredAttribute or lacks
        /// ProtoDataCategoryNameAttribute; only attributes declared on the type itself count.
        /// typeIndex is stored as given, and NameHash comes from GetDeterministicHashCode on the
        /// full type name.
        /// </summary>
        public static ProtoDataReflectionInfo Create(Type type, int typeIndex)
        {
            var info = new ProtoDataReflectionInfo();
            info.ProtoType = type;

            var ignore = type.GetCustomAttributes(typeof(ProtoIgnoredAttribute), false).FirstOrDefault();
            if (ignore != null)
            {
                return null;
            }

            var dataCategoryNameAttr = type.GetCustomAttributes(typeof(ProtoDataCategoryNameAttribute), false).FirstOrDefault() as ProtoDataCategoryNameAttribute;
            if (dataCategoryNameAttr == null)
            {
                return null;
            }

            info.ProtoTypeIndex = typeIndex;
            info.CategoryName = dataCategoryNameAttr.Name;
            info.NameHash = type.FullName.GetDeterministicHashCode();

            // The result is cast with as. If it is not an alias-attribute array, Aliases stays
            // null rather than becoming an empty list.
            var aliasAttrs = type.GetCustomAttributes(typeof(ProtoDataCategoryAliasAttribute), false) as ProtoDataCategoryAliasAttribute[];
            if (aliasAttrs != null)
            {
                var aliases = info.Aliases = new List<string>(aliasAttrs.Length);
                foreach (var attr in aliasAttrs)
                {
                    aliases.Add(attr.Name);
                }
            }

            return info;
        }
    }

    /// <summary>
    /// Identifies a specific ProtoType instance, and remains valid between loading and unloading DB.
    /// </summary>
    public struct ProtoId : IStreamSerializable, IComparable<ProtoId>
    {
        /// <summary>
        /// Lets ProtoId be used in sorted or hashed collections by forwarding to CompareTo, Equals
        /// and GetHashCode. One shared instance is exposed through ProtoId.Comparer.
        /// </summary>
        public sealed class ComparerImpl : IComparer<ProtoId>, IEqualityComparer<ProtoId>
        {
            public static readonly ComparerImpl sInstance = new ComparerImpl();

            public int Compare(ProtoId x, ProtoId y)
            {
                return x.CompareTo(y);
            }

            public bool Equals(ProtoId x, ProtoId y)
            {
                return x.Equals(y);
            }

            public int GetHashCode(ProtoId obj)
            {
                return obj.GetHashCode();
            }
        }

        /// <summary>
        /// Both indices are stored offset by one, so a stored 0 means null and a default ProtoId
        /// equals ProtoId.Null.
        /// </summary>
        private short mIndex;
        private short mTypeIndex;
        private string mName;

        /// <summary>
        /// Only Null calls this, passing -1: both stored fields become 0 and the name becomes
        /// empty, whereas a default value has a null name.
        /// </summary>
        private ProtoId(short dummy) { mIndex = mTypeIndex = (short)(dummy + 1); mName = string.Empty; }

        internal ProtoId(int index, int typeIndex, string name)
            : this()
        {
            // The upper bound is short.MaxValue because the stored value is index + 1. For
            // example, index 32766 is stored as 32767, the largest value a short can hold.
            if (index < 0 || index >= short.MaxValue)
                BFDebug.Assert("index >= 0 && index < short.MaxValue: {0}", index);

            // Violations are reported through BFDebug.Assert. The name is then coalesced to empty,
            // so mName is not null after this constructor runs.
            if (typeIndex < 0 || typeIndex >= RTSData.RegisteredProtoTypes.Count)
                BFDebug.Assert("typeIndex >= 0 && typeIndex < RTSData.RegisteredProtoTypes.Count: {0}", typeIndex);

            if (string.IsNullOrEmpty(name))
                BFDebug.Assert("!string.IsNullOrEmpty(name)");

            Index = index;
            TypeIndex = typeIndex;
            mName = name ?? string.Empty;
        }

        public static ProtoId Null { get { return new ProtoId(-1); } }

        public bool IsNull { get { return this.Index == -1; } }

        public bool IsNotNull { get { return !(this.Index == -1); } }

        /// <summary>
        /// 0-based index of this id into protoInstances, if loaded.
        /// </summary>
        public int Index
        {
            // For example, a stored 1 reads as index 0, and a stored 0 reads as -1, the null
            // marker.
            get { return this.mIndex - 1; }
            private set { this.mIndex = (short)(value + 1); }
        }

        /// <summary>
        /// 0-based index of this into protoTypes, if loaded.
        /// </summary>
        public int TypeIndex
        {
            get { return this.mTypeIndex - 1; }
            private set { this.mTypeIndex = (short)(value + 1); }
        }

        /// <summary>
        /// Gets the proto name, which is guaranteed to be unique for the proto type.
        /// </summary>
        public string Name
        {
            get
            {
                // A null name means the value was default-constructed or never had a name set. In
                // that case the getter asserts and returns empty.
                if (this.mName == null)
                {
                    BFDebug.Assert("Name is null, this ID probably wasn't initialized to Null");
                    return string.Empty;
                }
                else
                {
                    return this.mName;
                }
            }
        }

        /// <summary>
        /// Just for unit test
        /// </summary>
        internal bool NameIsNull { get { return this.mName == null; } }

        /// <summary>
        /// Gets the ProtoType this id points to. Requires LoadedData be initialized and this ID be non-null.
        /// </summary>
        public ProtoBase Proto
        {
            get
            {
                if (this.IsNull)
                    return null;

                if (RTSData.LoadedData == null)
                {
                    BFDebug.Assert("RTSData.LoadedData == null");
                    return null;
                }

                // Fetches the instance list for this id's type, then bounds-checks Index against
                // it. An out-of-range index asserts and returns null.
                var protoInstances = RTSData.LoadedData.GetProtoInstances(this.TypeIndex);
                if (this.Index < 0 || this.Index >= protoInstances.Count)
                {
                    BFDebug.Assert("Index >= 0 && Index < protoInstances.Count: {0}, {1}, {2}", this.ProtoType.Name, this.Index, this.Name);
                    return null;
                }

                return protoInstances[this.Index];
            }
        }

        /// <summary>
        /// Gets the ProtoType of this ProtoId, which is the ProtoType the Id must also be referring to.
        /// </summary>
        public Type ProtoType
        {
            get
            {
                if (this.IsNull)
                    return null;

                if (this.TypeIndex < 0 || this.TypeIndex >= RTSData.RegisteredProtoTypes.Count)
                {
                    BFDebug.Assert("TypeIndex >= 0 && TypeIndex < RTSData.RegisteredProtoTypes.Count: {0}, {1}", this.TypeIndex, this.Name);
                    return null;
                }

                return RTSData.RegisteredProtoTypes[this.TypeIndex];
            }
        }

        /// <summary>
        /// A static switch read by Save and Load: when it is set, ids use the database form, and
        /// when it is clear, the permanent form. Save and the matching Load must run with the same
        /// setting, or the bytes are read in the wrong form.
        /// </summary>
        internal static bool SerializingDatabase { get; set; }

        #region IStreamSerializable Implementation
        public void Save(System.IO.BinaryWriter writer)
        {
            // A leading boolean marks whether an id follows, so a null id costs only that one
            // flag.
            writer.Write(this.IsNotNull);
            if (this.IsNotNull)
            {
                if (SerializingDatabase)
                    RTSData.LoadedData.SaveDbId(writer, this);
                else
                    RTSData.LoadedData.SavePermanentId(writer, this);

            }
        }

        public void Load(System.IO.BinaryReader reader)
        {
            var hasId = reader.ReadBoolean();
            if (hasId)
            {
                int typeIndex, index;
                if (SerializingDatabase)
                    RTSData.LoadedData.ReadDbId(reader, out typeIndex, out index, out this.mName);
                else
                    RTSData.LoadedData.ReadPermanentId(reader, out typeIndex, out index, out this.mName);

                this.TypeIndex = typeIndex;
                this.Index = index;
            }
            else
            {
                // Assigning -1 stores 0 in both fields, which matches ProtoId.Null.
                this.Index = this.TypeIndex = -1;
                this.mName = string.Empty;
            }
        }
        #endregion

        public override string ToString()
        {
            if (this.IsNull)
                return "(NullProtoId)";

            // For example, index 3 of a type named ProtoDamageType with the name 'a' gives
            // (ProtoDamageType[#3] - 'a').
            return string.Format("({0}[#{1}] - '{2}')", RTSData.RegisteredProtoTypes[this.TypeIndex].Name, this.Index, this.Name);
        }

        #region Overrides and Operators
        public override int GetHashCode()
        {
            // Mixes the stored type index and instance index. For Null both are 0, giving 17 * 29
            // * 29 = 14297.
            int hash = 17;
            hash = hash * 29 + this.mTypeIndex.GetHashCode();
            hash = hash * 29 + this.mIndex.GetHashCode();
            return hash;
        }

        public override bool Equals(object obj)
        {
            return obj is ProtoId && this == (ProtoId)obj;
        }

        public bool Equals(ProtoId other)
        {
            return this == other;
        }

        /// <summary>
        /// Orders by type first, then by instance index. The shorts are widened to int before
        /// subtracting, so the difference cannot overflow. Null, stored as 0, sorts before any id
        /// with non-negative indices.
        /// </summary>
        public int CompareTo(ProtoId other)
        {
            if (this.mTypeIndex != other.mTypeIndex)
                return this.mTypeIndex - other.mTypeIndex;

            if (this.mIndex != other.mIndex)
                return this.mIndex - other.mIndex;

            return 0;
        }

        /// <summary>
        /// Equality ignores the name: two ids with the same type index and instance index are equal
        /// even if their names differ.
        /// </summary>
        public static bool operator ==(ProtoId lhs, ProtoId rhs)
        {
            return lhs.mTypeIndex == rhs.mTypeIndex && lhs.mIndex == rhs.mIndex;
        }

        public static bool operator !=(ProtoId lhs, ProtoId rhs)
        {
            return lhs.mTypeIndex != rhs.mTypeIndex || lhs.mIndex != rhs.mIndex;
        }

        public static ComparerImpl Comparer { get { return ComparerImpl.sInstance; } }
        #endregion
    }

}
