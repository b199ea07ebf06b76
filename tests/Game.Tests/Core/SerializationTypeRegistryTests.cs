/*
 * Checks SerializationTypeRegistry, which writes objects through an interface together with a type
 * tag and reads them back as their registered class. The tests cover copying a registry, rejecting
 * unregistered types and unknown tags, reading lists and dictionaries into the caller's own
 * collections, and the Base64 wrappers. NewRegistry registers the shared helpers, the
 * ICommandValidationData interface and one implementation. Reopen gives a fresh reader over the
 * bytes written so far.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS;
using Xunit;

namespace Game.Tests.Core
{
    public class SerializationTypeRegistryTests
    {
        /// <summary>Validation data as a builder command carries it (see CommandBatch).</summary>
        sealed class GoldValidation : ICommandValidationData
        {
            /// <summary>
            /// The fields are written and read back in this order: count, player name (which may be
            /// null), and gold.
            /// </summary>
            public int Buildings;
            public string Player;
            public FixedPointNumber Gold;

            /// <summary>
            /// Any other type, or null, gives false. The errors list is not touched.
            /// </summary>
            public bool Matches(ICommandValidationData other_, ref List<string> errors_)
            {
                var other = other_ as GoldValidation;
                return other != null && other.Buildings == Buildings && other.Player == Player && other.Gold == Gold;
            }

            public void Save(SerializationTypeRegistry registry, BinaryWriter writer)
            {
                registry.Write(writer, Buildings);
                registry.Write(writer, Player);
                registry.Write(writer, Gold);
            }

            public void Load(SerializationTypeRegistry registry, BinaryReader reader)
            {
                Buildings = registry.Read<int>(reader);
                Player = registry.Read<string>(reader);
                Gold = registry.Read<FixedPointNumber>(reader);
            }
        }

        static SerializationTypeRegistry NewRegistry()
        {
            // Every test calls this static registration, so calling it more than once must work.
            SerializationTypeRegistry.RegisterSerializationHelpers();
            var registry = new SerializationTypeRegistry();
            // Registering the interface lets values of this declared type carry a tag that names
            // their class.
            registry.RegisterHelpers<ICommandValidationData>();
            registry.Register<GoldValidation>();
            return registry;
        }

        /// <summary>
        /// The bytes are copied into a new stream so that reading starts at the beginning while the
        /// writer's stream is left as it is.
        /// </summary>
        static BinaryReader Reopen(MemoryStream stream)
        {
            return new BinaryReader(new MemoryStream(stream.ToArray()));
        }

        [Fact]
        public void RegisteredTypeComesBackAsItsClassThroughItsInterface()
        {
            var registry = NewRegistry();
            var written = new GoldValidation { Buildings = 7, Player = null, Gold = (FixedPointNumber)(-2.5) };
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            registry.Write<ICommandValidationData>(writer, written);
            // A null value through the interface is written too, and it reads back as null.
            registry.Write<ICommandValidationData>(writer, null);

            // A registry made from another reads its streams: same types, same tags.
            var reader = Reopen(stream);
            var copy = new SerializationTypeRegistry(registry);
            ICommandValidationData read = copy.Read<ICommandValidationData>(reader);
            List<string> errors = null;
            // The value written as the interface comes back as its class, with equal fields.
            Assert.IsType<GoldValidation>(read);
            Assert.True(written.Matches(read, ref errors));
            Assert.Null(copy.Read<ICommandValidationData>(reader));
            // Both values used up the stream exactly.
            Assert.Equal(reader.BaseStream.Length, reader.BaseStream.Position);
        }

        [Fact]
        public void UnregisteredTypesAndUnknownTagsAreRejected()
        {
            var registry = NewRegistry();
            var empty = new SerializationTypeRegistry();
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // A registry that lacks the type cannot write it, and registering the same type twice
            // throws.
            Assert.Throws<InvalidOperationException>(() => empty.Write<ICommandValidationData>(writer, new GoldValidation()));
            Assert.Throws<InvalidOperationException>(() => registry.Register<GoldValidation>());

            registry.Write<ICommandValidationData>(writer, new GoldValidation());
            // A tag that the reading registry does not know makes the read fail with
            // InvalidDataException.
            Assert.Throws<InvalidDataException>(() => empty.Read<ICommandValidationData>(Reopen(stream)));
        }

        [Fact]
        public void ListsAndDictionariesRefillTheCallersCollections()
        {
            var registry = NewRegistry();
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            registry.WriteList(writer, new List<int> { -1, 300, int.MaxValue });
            registry.WriteList(writer, new List<string> { "a", null });
            registry.WriteList<int>(writer, null);
            var byName = new Dictionary<string, ICommandValidationData> { { "x", new GoldValidation { Buildings = 2 } }, { "none", null } };
            registry.WriteDictionary(writer, byName);
            registry.WriteDictionary(writer, new Dictionary<int, long> { { 5, -6L } });

            var reader = Reopen(stream);
            var ints = new List<int> { 99 };
            // Passing true clears the given list first. The same list instance is returned,
            // refilled with the values.
            Assert.Same(ints, registry.ReadList(reader, true, ints));
            Assert.Equal(new[] { -1, 300, int.MaxValue }, ints);
            var strings = new List<string> { "kept" };
            // Passing false appends, so "kept" stays in front of the values read.
            registry.ReadList(reader, false, strings);
            Assert.Equal(new[] { "kept", "a", null }, strings);
            // A null list reads back as null, not as an empty list.
            Assert.Null(registry.ReadList<int>(reader));
            var dictionary = registry.ReadDictionary<string, ICommandValidationData>(reader);
            // Dictionary values keep their class through the interface, and a null value reads
            // back as null.
            Assert.Equal(2, ((GoldValidation)dictionary["x"]).Buildings);
            Assert.Null(dictionary["none"]);
            var existing = new Dictionary<int, long> { { 1, 1L }, { 5, 0L } };
            // Merging with false overwrites key 5 with −6 and keeps key 1.
            registry.ReadDictionary(reader, false, existing);
            Assert.Equal(new Dictionary<int, long> { { 1, 1L }, { 5, -6L } }, existing);
        }

        [Fact]
        public void Base64CarriesTheTaggedObject()
        {
            var registry = NewRegistry();
            string base64 = registry.SerializeAndBase64Encode((reg, writer) => reg.Write<ICommandValidationData>(writer, new GoldValidation { Player = "p", Gold = FixedPointNumber.OneHalf }));
            // The tagged object survives the Base64 round trip with its class and fields.
            var read = (GoldValidation)registry.Base64DecodeAndDeserialize(base64, (reg, reader) => reg.Read<ICommandValidationData>(reader));
            Assert.Equal("p", read.Player);
            Assert.Equal(FixedPointNumber.OneHalf, read.Gold);
        }
    }
}
