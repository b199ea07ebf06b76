/*
 * Checks the stream helpers in SerializationExtensions. A versioned record writes a version
 * number, a 7-bit encoded int, a list, and a BitVector64, then reads them back in the same order.
 * Round trips go through a registry's Base64 wrappers, and a stream whose version is newer than
 * the record's cVersion must fail with InvalidVersionException.
 */
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using Xunit;

namespace Game.Tests.Core
{
    public class SerializationExtensionsTests
    {
        /// <summary>A versioned record, saved the way the builder commands save theirs.</summary>
        sealed class TributeRecord : IRegisteredSerializable
        {
            /// <summary>
            /// cVersion is the highest version Load accepts.
            /// </summary>
            public const ushort cVersion = 2;
            /// <summary>
            /// WrittenVersion lets a test write an older or newer version number than cVersion.
            /// </summary>
            public ushort WrittenVersion = cVersion;
            public int Count;
            public List<FixedPointNumber> Amounts = new List<FixedPointNumber>();
            public BitVector64 Tags;

            /// <summary>
            /// Load must read the fields in the same order Save writes them, or every later field
            /// reads the wrong bytes.
            /// </summary>
            public void Save(SerializationTypeRegistry registry, BinaryWriter writer)
            {
                writer.WriteVersion(WrittenVersion);
                // The 7-bit encoding must also carry negative values such as −70.
                writer.Write7BitEncodedInt32(Count);
                writer.WriteList(Amounts);
                writer.Write(Tags);
            }

            public void Load(SerializationTypeRegistry registry, BinaryReader reader)
            {
                // ReadVersion compares the stored version with cVersion and throws when the stored
                // one is higher.
                SerializationExtensions.ReadVersion(reader, cVersion);
                Count = reader.Read7BitEncodedInt32();
                // ReadList is given the record's existing list to read into.
                Amounts = reader.ReadList(Amounts);
                Tags = reader.Read<BitVector64>();
            }
        }

        static SerializationTypeRegistry NewRegistry()
        {
            var registry = new SerializationTypeRegistry();
            registry.Register<TributeRecord>();
            return registry;
        }

        [Fact]
        public void RegisteredRecordRoundTripsThroughTheStreamHelpers()
        {
            var registry = NewRegistry();
            var record = new TributeRecord { Count = -70 };
            record.Amounts.Add((FixedPointNumber)(-1.25));
            record.Amounts.Add(FixedPointNumber.MaxValue);
            record.Tags[63] = true;
            // The whole object is written into a buffer that comes back as a Base64 string.
            string base64 = registry.SerializeAndBase64Encode((reg, writer) => reg.Write(writer, record));

            var read = registry.Base64DecodeAndDeserialize(base64, (reg, reader) => reg.Read<TributeRecord>(reader));
            Assert.Equal(-70, read.Count);
            Assert.Equal(record.Amounts, read.Amounts);
            Assert.True(read.Tags == record.Tags);
        }

        [Fact]
        public void NewerVersionThrowsInvalidVersion()
        {
            var registry = NewRegistry();
            string older = registry.SerializeAndBase64Encode((reg, writer) => reg.Write(writer, new TributeRecord { WrittenVersion = 1 }));
            // Version 1 is older than 2, so it loads.
            Assert.NotNull(registry.Base64DecodeAndDeserialize(older, (reg, reader) => reg.Read<TributeRecord>(reader)));

            string newer = registry.SerializeAndBase64Encode((reg, writer) => reg.Write(writer, new TributeRecord { WrittenVersion = 3 }));
            var error = Assert.Throws<InvalidVersionException>(() => registry.Base64DecodeAndDeserialize(newer, (reg, reader) => reg.Read<TributeRecord>(reader)));
            // The message names the stored version and the supported one.
            Assert.Equal("InvalidVersion 3 > 2", error.Message);
        }
    }
}
