/*
 * Wraps a BitVector64 tag set as a value type whose equality, hashing, ordering, formatting and
 * streaming all go straight to the bit vector. Implicit conversions in both directions let it
 * stand in for a raw tag set. ComparerImpl lets sorted or hashed collections use these rules
 * through one shared instance.
 */
namespace EVVONEX.PELMEVEL.RTS
{
    using EVVONEX.Core;
    using EVVONEX.Core.Collections;
    using EVVONEX.PELMEVEL.RTS.ProtoData;
    using System;
    using System.Collections.Generic;
    using System.IO;

    public struct UnitTagsData : IStreamSerializable, IComparable<UnitTagsData>
    {
        public BitVector64 Tags;
        public static bool operator ==(UnitTagsData lhs, UnitTagsData rhs)
        {
            return (lhs.Tags == rhs.Tags);
        }

        public static bool operator !=(UnitTagsData lhs, UnitTagsData rhs)
        {
            return (lhs.Tags != rhs.Tags);
        }

        /// <summary>
        /// Either conversion copies the bit vector, so the wrapper and a raw BitVector64 can be
        /// used in place of each other.
        /// </summary>
        public static implicit operator UnitTagsData(BitVector64 tags)
        {
            return new UnitTagsData { Tags = tags };
        }

        public static implicit operator BitVector64(UnitTagsData data)
        {
            return data.Tags;
        }
        public void Save(BinaryWriter writer)
        {
            SerializationExtensions.Write<BitVector64>(writer, this.Tags);
        }

        public void Load(BinaryReader reader)
        {
            this.Tags = reader.Read<BitVector64>(new BitVector64());
        }

        /// <summary>
        /// Formats the set bits using the ProtoUnitTag data, separated by commas.
        /// </summary>
        public override string ToString()
        {
            return this.Tags.ToString<ProtoUnitTag>(",");
        }

        public override int GetHashCode()
        {
            return this.Tags.GetHashCode();
        }

        /// <summary>
        /// Any non-UnitTagsData object, including null, compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return ((obj is UnitTagsData) && (this == ((UnitTagsData) obj)));
        }

        public bool Equals(UnitTagsData other)
        {
            return (this == other);
        }

        /// <summary>
        /// Ordering is that of BitVector64.CompareTo, so it is consistent with ==.
        /// </summary>
        public int CompareTo(UnitTagsData other)
        {
            return this.Tags.CompareTo(other.Tags);
        }

        public static ComparerImpl Comparer
        {
            get
            {
                return ComparerImpl.sInstance;
            }
        }

        /// <summary>
        /// A stateless shared comparer; its Equals resolves to the typed Equals(UnitTagsData)
        /// overload rather than Equals(object).
        /// </summary>
        public sealed class ComparerImpl : IComparer<UnitTagsData>, IEqualityComparer<UnitTagsData>
        {
            public static readonly UnitTagsData.ComparerImpl sInstance = new UnitTagsData.ComparerImpl();

            public int Compare(UnitTagsData x, UnitTagsData y)
            {
                return x.CompareTo(y);
            }

            public bool Equals(UnitTagsData x, UnitTagsData y)
            {
                return x.Equals(y);
            }

            public int GetHashCode(UnitTagsData obj)
            {
                return obj.GetHashCode();
            }
        }
    }
}
