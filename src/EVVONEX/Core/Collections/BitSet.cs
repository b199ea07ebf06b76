using System;
using System.Collections.Generic;
using System.IO;

namespace EVVONEX.Core.Collections
{
    /// <summary>
    /// A variable-length set of bits (one per grid cell, timer slot, ...). Reading past Length
    /// gives false. Writing past Length grows the set, unless FixedLength is on, which makes it
    /// throw instead.
    /// </summary>
    public class BitSet
    {
        ulong[] mWords;
        int mLength;

        public BitSet()
        {
            mWords = new ulong[0];
        }

        public BitSet(int length) : this(length, false, false)
        {
        }

        public BitSet(int length, bool initialValue, bool fixedLength)
        {
            mWords = new ulong[WordCount(length)];
            mLength = length;
            if (initialValue)
                SetAll(true);
            FixedLength = fixedLength;
        }

        /// <summary>A copy of source, with its length and FixedLength.</summary>
        public BitSet(BitSet source)
        {
            mWords = (ulong[])source.mWords.Clone();
            mLength = source.mLength;
            FixedLength = source.FixedLength;
        }

        /// <summary>When on, Length cannot change and writes past it throw.</summary>
        public bool FixedLength { get; set; }

        /// <summary>Number of bits; growing adds cleared bits, shrinking drops the top ones.</summary>
        public int Length
        {
            get { return mLength; }
            set
            {
                if (value == mLength)
                    return;
                if (FixedLength)
                    throw new InvalidOperationException("BitSet has a fixed length of " + mLength);
                if (value < 0)
                    throw new ArgumentOutOfRangeException("value");
                if (WordCount(value) > mWords.Length)
                    Array.Resize(ref mWords, System.Math.Max(WordCount(value), mWords.Length * 2));
                if (value < mLength)
                {
                    int oldLength = mLength;
                    mLength = value;
                    ClearFrom(value, oldLength);
                }
                mLength = value;
            }
        }

        public bool this[int index]
        {
            get
            {
                if (index < 0)
                    throw new ArgumentOutOfRangeException("index");
                if (index >= mLength)
                    return false;
                return (mWords[index >> 6] & (1UL << index)) != 0;
            }
            set { Set(index, value); }
        }

        public void Set(int index, bool value)
        {
            if (index < 0)
                throw new ArgumentOutOfRangeException("index");
            if (index >= mLength)
            {
                if (!value)
                    return;
                if (FixedLength)
                    throw new ArgumentOutOfRangeException("index", index, "BitSet has a fixed length of " + mLength);
                Length = index + 1;
            }
            if (value)
                mWords[index >> 6] |= 1UL << index;
            else
                mWords[index >> 6] &= ~(1UL << index);
        }

        public void SetAll(bool value)
        {
            int words = WordCount(mLength);
            for (int i = 0; i < words; i++)
                mWords[i] = value ? ulong.MaxValue : 0;
            ClearUnusedBits();
        }

        /// <summary>Clears every bit; the length is kept.</summary>
        public void Clear()
        {
            Array.Clear(mWords, 0, mWords.Length);
        }

        public int Cardinality
        {
            get
            {
                int count = 0;
                int words = WordCount(mLength);
                for (int i = 0; i < words; i++)
                    count += System.Numerics.BitOperations.PopCount(mWords[i]);
                return count;
            }
        }

        /// <summary>Number of cleared bits below Length.</summary>
        public int CardinalityZeros { get { return mLength - Cardinality; } }

        /// <summary>Keeps only the bits also set in other (bits past other's length clear).</summary>
        public void And(BitSet other)
        {
            int words = WordCount(mLength);
            for (int i = 0; i < words; i++)
                mWords[i] &= i < other.mWords.Length ? other.mWords[i] : 0;
            if (other.mLength < mLength)
                ClearFrom(other.mLength, mLength);
        }

        /// <summary>
        /// Adds the bits set in other. A shorter set grows to other's length, unless it has a
        /// fixed length, which drops other's bits past it.
        /// </summary>
        public void Or(BitSet other)
        {
            if (other.mLength > mLength && !FixedLength)
                Length = other.mLength;
            int words = System.Math.Min(WordCount(mLength), other.mWords.Length);
            for (int i = 0; i < words; i++)
                mWords[i] |= other.mWords[i];
            ClearUnusedBits();
        }

        /// <summary>Clears the bits that are set in other.</summary>
        public void AndNot(BitSet other)
        {
            int words = System.Math.Min(WordCount(mLength), other.mWords.Length);
            for (int i = 0; i < words; i++)
                mWords[i] &= ~other.mWords[i];
        }

        /// <summary>Flips every bit below Length.</summary>
        public void Not()
        {
            int words = WordCount(mLength);
            for (int i = 0; i < words; i++)
                mWords[i] = ~mWords[i];
            ClearUnusedBits();
        }

        /// <summary>The first set bit at or after start, or -1.</summary>
        public int NextSetBitIndex(int start)
        {
            if (start < 0)
                start = 0;
            int words = WordCount(mLength);
            for (int w = start >> 6; w < words; w++)
            {
                ulong bits = mWords[w];
                if (w == start >> 6)
                    bits &= ulong.MaxValue << (start & 63);
                if (bits != 0)
                    return (w << 6) + System.Numerics.BitOperations.TrailingZeroCount(bits);
            }
            return -1;
        }

        /// <summary>Positions of the set bits, lowest first.</summary>
        public IEnumerable<int> SetBitIndices
        {
            get
            {
                for (int i = NextSetBitIndex(0); i >= 0; i = NextSetBitIndex(i + 1))
                    yield return i;
            }
        }

        /// <summary>Drops storage beyond Length.</summary>
        public void TrimExcess()
        {
            if (mWords.Length != WordCount(mLength))
                Array.Resize(ref mWords, WordCount(mLength));
        }

        /// <summary>
        /// Writes the length, then either the 64-bit words, or (useRle) the value of the first
        /// bit followed by the lengths of the alternating runs. Load must use the same useRle.
        /// </summary>
        public void Save(BinaryWriter writer, bool useRle)
        {
            writer.Write7BitEncodedInt(mLength);
            if (!useRle)
            {
                int words = WordCount(mLength);
                for (int i = 0; i < words; i++)
                    writer.Write(mWords[i]);
                return;
            }
            if (mLength == 0)
                return;
            bool current = this[0];
            writer.Write(current);
            int runStart = 0;
            for (int i = 1; i <= mLength; i++)
            {
                if (i == mLength || this[i] != current)
                {
                    writer.Write7BitEncodedInt(i - runStart);
                    runStart = i;
                    current = !current;
                }
            }
        }

        public void Load(BinaryReader reader, bool useRle)
        {
            int length = reader.Read7BitEncodedInt();
            mWords = new ulong[WordCount(length)];
            mLength = length;
            if (!useRle)
            {
                for (int i = 0; i < mWords.Length; i++)
                    mWords[i] = reader.ReadUInt64();
                ClearUnusedBits();
                return;
            }
            if (length == 0)
                return;
            bool current = reader.ReadBoolean();
            int index = 0;
            while (index < length)
            {
                int run = reader.Read7BitEncodedInt();
                if (run <= 0 || index + run > length)
                    throw new InvalidDataException("Bad BitSet run length " + run);
                if (current)
                {
                    for (int i = index; i < index + run; i++)
                        mWords[i >> 6] |= 1UL << i;
                }
                index += run;
                current = !current;
            }
        }

        static int WordCount(int bits)
        {
            return (bits + 63) >> 6;
        }

        void ClearFrom(int start, int end)
        {
            for (int i = start; i < end && (i >> 6) < mWords.Length; i++)
                mWords[i >> 6] &= ~(1UL << i);
        }

        void ClearUnusedBits()
        {
            int words = WordCount(mLength);
            if ((mLength & 63) != 0)
                mWords[words - 1] &= (1UL << (mLength & 63)) - 1;
            for (int i = words; i < mWords.Length; i++)
                mWords[i] = 0;
        }
    }
}
