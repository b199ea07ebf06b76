/*
 * Stores 32 boolean flags in a single uint, and callers read and write each flag by position
 * through the indexer. Every position is checked by Mask. The set-bit queries use the population
 * count and trailing-zero count from System.Numerics. And and | build new values, while the
 * indexer, SetBits and Clear change this value in place. Equality, hashing, Save and Load all use
 * the one field, so the stream form is exactly four bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace EVVONEX.Core.Collections
{
    /// <summary>
    /// 32 flags in one uint, addressed by bit position (0..31), not by mask.
    /// </summary>
    public struct BitVector32 : IStreamSerializable, IEquatable<BitVector32>
    {
        /// <summary>
        /// Bit i holds flag i, and the default struct has every flag clear.
        /// </summary>
        uint mBits;

        BitVector32(uint bits)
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
        /// Every indexer access passes through here, so an index outside 0..31 throws instead of
        /// being wrapped by the shift (C# masks a uint shift count to five bits, so 1u &lt;&lt; 32
        /// is 1).
        /// </summary>
        static uint Mask(int index)
        {
            if (index < 0 || index >= 32)
                throw new ArgumentOutOfRangeException("index", index, "BitVector32 holds bits 0..31");
            return 1u << index;
        }

        /// <summary>Number of bits held: always 32.</summary>
        public int Length { get { return 32; } }
        public bool IsAllClear { get { return mBits == 0; } }
        public bool IsNotZero { get { return mBits != 0; } }
        public int Cardinality { get { return System.Numerics.BitOperations.PopCount(mBits); } }

        /// <summary>Positions of the set bits, lowest first.</summary>
        public IEnumerable<int> SetBitIndices
        {
            get
            {
                uint bits = mBits;
                while (bits != 0)
                {
                    int index = System.Numerics.BitOperations.TrailingZeroCount(bits);
                    yield return index;
                    // Clears the lowest set bit, so 0b1100 becomes 0b1000; each set bit is yielded
                    // once and the loop ends when none remain.
                    bits &= bits - 1;
                }
            }
        }

        /// <summary>The first set bit at or after start, or -1.</summary>
        public int NextSetBitIndex(int start)
        {
            if (start >= 32)
                return -1;
            // A negative start is treated as 0. Example: bits 0b10110 with start 3 mask to
            // 0b10000, which returns 4.
            uint bits = mBits & (uint.MaxValue << System.Math.Max(start, 0));
            return bits == 0 ? -1 : System.Numerics.BitOperations.TrailingZeroCount(bits);
        }

        /// <summary>Sets count bits from start upward.</summary>
        public void SetBits(int start, int count)
        {
            // Each index goes through the checked indexer, so a range reaching past 31 throws at
            // index 32 after the lower bits are already set. A count of zero or less sets nothing.
            for (int i = start; i < start + count; i++)
                this[i] = true;
        }

        public void Clear()
        {
            mBits = 0;
        }

        /// <summary>The bits set in both vectors; this one is unchanged.</summary>
        public BitVector32 And(BitVector32 other)
        {
            return new BitVector32(mBits & other.mBits);
        }

        public static BitVector32 operator |(BitVector32 a, BitVector32 b)
        {
            return new BitVector32(a.mBits | b.mBits);
        }

        public static bool operator ==(BitVector32 a, BitVector32 b) { return a.mBits == b.mBits; }
        public static bool operator !=(BitVector32 a, BitVector32 b) { return a.mBits != b.mBits; }

        public bool Equals(BitVector32 other)
        {
            return mBits == other.mBits;
        }

        public override bool Equals(object obj)
        {
            return obj is BitVector32 && Equals((BitVector32)obj);
        }

        public override int GetHashCode()
        {
            return (int)mBits;
        }

        public void Save(BinaryWriter writer)
        {
            writer.Write(mBits);
        }

        public void Load(BinaryReader reader)
        {
            mBits = reader.ReadUInt32();
        }
    }
}
