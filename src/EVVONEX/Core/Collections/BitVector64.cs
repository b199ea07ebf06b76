/*
 * Stores 64 boolean flags in a single ulong, read and written by position through the
 * range-checked indexer. Both searches mask away the bits below a start point and take the
 * trailing-zero count of what is left. One search looks for clear bits at or after the start, the
 * other for set bits strictly after it. CompareTo orders vectors by their numeric value, so the
 * highest differing bit decides. Equality, hashing and the eight-byte stream form all read the one
 * field.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace EVVONEX.Core.Collections
{
    /// <summary>
    /// 64 flags in one ulong, addressed by bit position (0..63).
    /// </summary>
    public struct BitVector64 : IStreamSerializable, IEquatable<BitVector64>, IComparable<BitVector64>
    {
        ulong mBits;

        BitVector64(ulong bits)
        {
            mBits = bits;
        }

        public bool this[int index]
        {
            get { return (mBits & Mask(index)) != 0; }
            set
            {
                if (value)
                    mBits |= Mask(index);
                else
                    mBits &= ~Mask(index);
            }
        }

        /// <summary>
        /// Without this check a shift count of 64 or more would wrap (1UL &lt;&lt; 64 is 1), so
        /// index 64 would alias bit 0.
        /// </summary>
        static ulong Mask(int index)
        {
            if (index < 0 || index >= 64)
                throw new ArgumentOutOfRangeException("index", index, "BitVector64 holds bits 0..63");
            return 1UL << index;
        }

        public bool IsAllClear { get { return mBits == 0; } }
        public bool IsAllSet { get { return mBits == ulong.MaxValue; } }
        public bool IsNotZero { get { return mBits != 0; } }
        public int Cardinality { get { return System.Numerics.BitOperations.PopCount(mBits); } }

        /// <summary>Positions of the set bits, lowest first.</summary>
        public IEnumerable<int> SetBitIndices
        {
            get
            {
                ulong bits = mBits;
                while (bits != 0)
                {
                    yield return System.Numerics.BitOperations.TrailingZeroCount(bits);
                    bits &= bits - 1;
                }
            }
        }

        /// <summary>The first clear bit at or after start, or -1.</summary>
        public int NextClearBitIndex(int start)
        {
            if (start >= 64)
                return -1;
            // Inverting first turns clear bits into set ones. When every bit at or above start is
            // set, the masked value is zero and -1 is returned. Example: bits 0b0111 with start 0
            // give 3.
            ulong clear = ~mBits & (ulong.MaxValue << System.Math.Max(start, 0));
            return clear == 0 ? -1 : System.Numerics.BitOperations.TrailingZeroCount(clear);
        }

        /// <summary>The first set bit after start (so -1 gives the first set bit), or -1.</summary>
        public int NextBitIndex(int start)
        {
            // Start 63 has no later bit, and below that start+1 stays a valid shift count of
            // 0..63. Start -1 shifts by 0 and searches from bit 0, and any lower start is clamped
            // the same way.
            if (start >= 63)
                return -1;
            ulong set = mBits & (ulong.MaxValue << System.Math.Max(start + 1, 0));
            return set == 0 ? -1 : System.Numerics.BitOperations.TrailingZeroCount(set);
        }

        public void Clear()
        {
            mBits = 0;
        }

        /// <summary>The bits set in both vectors; this one is unchanged.</summary>
        public BitVector64 And(BitVector64 other)
        {
            return new BitVector64(mBits & other.mBits);
        }

        /// <summary>Orders by the bits read as an unsigned number.</summary>
        public int CompareTo(BitVector64 other)
        {
            // Example: a vector with only bit 63 set sorts after one with bits 0..62 set.
            return mBits.CompareTo(other.mBits);
        }

        public static BitVector64 operator |(BitVector64 a, BitVector64 b)
        {
            return new BitVector64(a.mBits | b.mBits);
        }

        public static bool operator ==(BitVector64 a, BitVector64 b) { return a.mBits == b.mBits; }
        public static bool operator !=(BitVector64 a, BitVector64 b) { return a.mBits != b.mBits; }

        public bool Equals(BitVector64 other)
        {
            return mBits == other.mBits;
        }

        public override bool Equals(object obj)
        {
            return obj is BitVector64 && Equals((BitVector64)obj);
        }

        public override int GetHashCode()
        {
            return mBits.GetHashCode();
        }

        public void Save(BinaryWriter writer)
        {
            writer.Write(mBits);
        }

        public void Load(BinaryReader reader)
        {
            mBits = reader.ReadUInt64();
        }
    }
}
