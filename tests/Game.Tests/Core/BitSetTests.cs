/*
 * Checks the bit vector and bit set collections. These are the fixed 32- and 64-bit value types
 * BitVector32 and BitVector64, and BitSet, whose length can grow or be fixed. The tests cover
 * indexing, counting, searching for the next set or clear bit, the set operations And, Or, AndNot
 * and Not, and saving to and loading from a stream with or without the RLE encoding.
 */
using System;
using System.IO;
using System.Linq;
using EVVONEX.Core.Collections;
using EVVONEX.PELMEVEL.ProtoData;
using Xunit;

namespace Game.Tests.Core
{
    public class BitSetTests
    {
        [Fact]
        public void AcceptedSourceFlagsAreBitPositions()
        {
            // The attributes index BitVector32 by the enum value, so Crf (0) and Json (1) are
            // bits 0 and 1, not masks.
            BitVector32 crf = new ProtoAcceptsCrfOnlyAttribute().AcceptedSourcesFlags;
            BitVector32 json = new ProtoAcceptsJsonOnlyAttribute().AcceptedSourcesFlags;
            BitVector32 both = new ProtoAcceptsCrfOrJsonAttribute().AcceptedSourcesFlags;
            Assert.True(crf[(int)ProtoAcceptedSource.Crf] && !crf[(int)ProtoAcceptedSource.Json]);
            // Cardinality counts the set bits, here the Crf and Json bits.
            Assert.Equal(2, both.Cardinality);
            Assert.Equal(new[] { 0, 1 }, both.SetBitIndices.ToArray());
            // And returns a new vector, so this checks that crf is a subset of both.
            Assert.True(both.And(crf) == crf);
            Assert.True(crf.And(json).IsAllClear);
            crf |= json;
            Assert.True(crf == both);
            // No bit at index 2 or above is set, so the search returns -1.
            Assert.Equal(-1, both.NextSetBitIndex(2));
            // The base attribute accepts no source.
            Assert.True(new ProtoAcceptedSourcesAttribute().AcceptedSourcesFlags.IsAllClear);
        }

        [Fact]
        public void BitVector64UsesAll64BitsAndOrdersUnsigned()
        {
            var low = new BitVector64();
            low[0] = true;
            var high = new BitVector64();
            high[63] = true;
            // CompareTo treats the 64 bits as unsigned, so bit 63 alone ranks above bit 0 alone
            // rather than reading as a negative number.
            Assert.True(high.CompareTo(low) > 0);
            Assert.Equal(new[] { 63 }, high.SetBitIndices.ToArray());
            // Bit 1 is clear, so the search starting at 1 returns 1 at once.
            Assert.Equal(1, high.NextClearBitIndex(1));
            for (int i = 0; i < 63; i++)
                high[i] = true;
            Assert.True(high.IsAllSet);
            // With every bit set there is no clear bit, so the search returns -1.
            Assert.Equal(-1, high.NextClearBitIndex(0));
            Assert.Throws<ArgumentOutOfRangeException>(() => low[64] = true);
        }

        [Fact]
        public void BitSetGrowsUnlessFixedAndKeepsBitsPastLengthClear()
        {
            var timers = new BitSet();
            // Reading past the end returns false and does not grow the set. The Length of 71 below
            // proves that this read of 500 added nothing.
            Assert.False(timers[500]);
            timers[70] = true;
            Assert.Equal(71, timers.Length);
            // CardinalityZeros counts clear bits only inside Length, so 71 − 1 = 70.
            Assert.Equal(70, timers.CardinalityZeros);
            // Shrinking to 70 drops bit 70. Growing back to 71 adds it as clear.
            timers.Length = 70;
            timers.Length = 71;
            Assert.False(timers[70]);

            // This set has a fixed length of 100. Writing index 100 or changing Length throws
            // instead of growing.
            var cells = new BitSet(100, false, true);
            Assert.Throws<ArgumentOutOfRangeException>(() => cells[100] = true);
            Assert.Throws<InvalidOperationException>(() => cells.Length = 101);
            cells[3] = true;
            // Not flips only bits inside Length, so 100 − 1 = 99 bits are set and index 100 stays
            // clear.
            cells.Not();
            Assert.Equal(99, cells.Cardinality);
            Assert.False(cells[100]);
            cells.SetAll(true);
            Assert.Equal(100, cells.Cardinality);
        }

        [Fact]
        public void SetOperationsCombineCellSets()
        {
            var a = new BitSet(130, false, true);
            var b = new BitSet(130, false, true);
            // The set bits sit at the start, the middle and the last index of the 130 bits.
            a[1] = a[64] = a[129] = true;
            b[64] = b[100] = true;

            var and = new BitSet(a);
            and.And(b);
            Assert.Equal(new[] { 64 }, and.SetBitIndices.ToArray());
            var or = new BitSet(a);
            or.Or(b);
            Assert.Equal(new[] { 1, 64, 100, 129 }, or.SetBitIndices.ToArray());
            var andNot = new BitSet(a);
            andNot.AndNot(b);
            Assert.Equal(new[] { 1, 129 }, andNot.SetBitIndices.ToArray());
            // The search starts at 65 and skips the gap to find bit 100.
            Assert.Equal(100, or.NextSetBitIndex(65));

            // A shorter, growable set takes the other's length on Or; And with a shorter set
            // clears the bits past it.
            var grow = new BitSet();
            grow.Or(a);
            Assert.Equal(130, grow.Length);
            Assert.True(grow[129]);
            // This set has length 10 with only bit 1 set.
            var shorter = new BitSet(10);
            shorter[1] = true;
            var cut = new BitSet(a);
            cut.And(shorter);
            Assert.Equal(new[] { 1 }, cut.SetBitIndices.ToArray());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SavedBitSetLoadsTheSameBits(bool useRle)
        {
            var cells = new BitSet(200, false, true);
            foreach (int i in new[] { 0, 1, 2, 63, 64, 150, 199 })
                cells[i] = true;
            var stream = new MemoryStream();
            // Save writes the length along with the bits, so an empty BitSet can be loaded into
            // directly.
            cells.Save(new BinaryWriter(stream), useRle);
            stream.Position = 0;
            var loaded = new BitSet();
            loaded.Load(new BinaryReader(stream), useRle);
            Assert.Equal(200, loaded.Length);
            Assert.Equal(cells.SetBitIndices.ToArray(), loaded.SetBitIndices.ToArray());
            // Load reads exactly the bytes Save wrote, leaving nothing in the stream.
            Assert.Equal(stream.Length, stream.Position);
        }
    }
}
