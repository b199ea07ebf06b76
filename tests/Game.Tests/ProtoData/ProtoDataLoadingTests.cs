/*
 * Loads the shipped proto data and checks its counts, globals, strings and lookups, and the binary
 * round trip of a ProtoId. It also checks what a missing name does and that a file of a newer
 * version or with a wrong body length is refused. Every load runs under LoadLock, and
 * CaptureAsserts holds it too because it swaps the static BFDebug assert callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using Xunit;

namespace Game.Tests.ProtoData
{
    public class ProtoDataLoadingTests
    {
        /// <summary>
        /// Shared with ProtoContentTests: xUnit may run the two classes in parallel, and the lock
        /// keeps their loads and callback swaps apart.
        /// </summary>
        internal static readonly object LoadLock = new object();

        static ProtoDatabase LoadShipped()
        {
            lock (LoadLock)
            {
                return RTSData.Load();
            }
        }

        /// <summary>
        /// Runs action and returns the asserts BFDebug reported meanwhile.
        /// </summary>
        static List<string> CaptureAsserts(Action action)
        {
            var asserts = new List<string>();
            lock (LoadLock)
            {
                var previous = BFDebug.ClientAssertCallback;
                BFDebug.ClientAssertCallback = message => asserts.Add(message);
                try
                {
                    action();
                }
                finally
                {
                    // Restored in finally, so even a throwing action leaves asserts going to the
                    // previous handler.
                    BFDebug.ClientAssertCallback = previous;
                }
            }
            return asserts;
        }

        [Fact]
        public void ShippedDataFile_LoadsItsProtosGlobalsAndStrings()
        {
            var data = LoadShipped();

            // One ProtoResource for each RTSResource value below cMaxResources.
            Assert.Equal((int)RTSResource.cMaxResources, data.GetProtoInstances<ProtoResource>().Count);
            Assert.Equal(3, data.Globals.CitizenCount);
            Assert.Equal(9, data.Globals.StartingCityExpansions.Count);
            Assert.Equal(5, data.Globals.Battle.KiddiePoolLevel);
            // The loc string lookup, keyed by the English text, gives that text back.
            Assert.Equal("Join a guild to unlock Gifting", data.GetLocString("Join a guild to unlock Gifting").ToString());
            // A tier and its league, found through the tiers' own lookups and the globals.
            var tier = ProtoLeaderboardTier.GetTierForTrophies(150);
            Assert.Equal("bronze_2", tier.Name);
            Assert.Equal("Bronze League", tier.GetLeague().FriendlyName.ToString());
            Assert.Equal(3, tier.GetLeague().GetTiers().Count);
        }

        [Fact]
        public void Proto_IsFoundByNameAndById_WithItsFieldsAsPacked()
        {
            var data = LoadShipped();

            var gems = data.GetProtoObject<ProtoResource>("gems");
            Assert.Equal("gems", gems.Name);
            // An Id's TypeIndex picks the instance list and Index the entry in it.
            Assert.Same(gems, data.GetProtoInstances(gems.Id.TypeIndex)[gems.Id.Index]);
            Assert.Equal(RTSResource.gems, gems.ResourceType);
            Assert.Equal(100, gems.GrantingMax.ToInt());
            Assert.Equal("Gems", gems.FriendlyName.ToString());
            Assert.Equal("gems", data.Globals.DefenseChestResource.Name);
        }

        [Fact]
        public void PermanentId_WrittenAndReadBack_NamesTheSameProto()
        {
            var data = LoadShipped();
            var wood = data.GetProtoObject<ProtoResource>("wood");

            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            wood.Id.Save(writer);
            writer.Flush();
            // Rewound after Flush so the reader starts at the first byte written.
            stream.Position = 0;
            var read = new ProtoId();
            read.Load(new BinaryReader(stream));

            Assert.Equal(wood.Id, read);
            // The loaded id resolves both its name and its proto.
            Assert.Equal("wood", read.Name);
            Assert.Equal("wood", read.Proto.Name);
        }

        [Fact]
        public void MissingName_AssertsAndGivesNull_InLookupsAndPermanentIds()
        {
            var data = LoadShipped();
            ProtoResource missing = null;
            var read = new ProtoId();

            var asserts = CaptureAsserts(() =>
            {
                missing = data.GetProtoObject<ProtoResource>("no_such_resource");

                var stream = new MemoryStream();
                var writer = new BinaryWriter(stream);
                // Hand-writes an id in the layout Load reads: a leading true, the NameHash of
                // wood's proto type, then a name no proto has.
                writer.Write(true);
                writer.Write(RTSData.ReflectionInfos[data.GetProtoObject<ProtoResource>("wood").Id.TypeIndex].NameHash);
                writer.Write("no_such_resource");
                writer.Flush();
                stream.Position = 0;
                read.Load(new BinaryReader(stream));
            });

            Assert.Null(missing);
            // The id resolves to no proto but keeps the name it read.
            Assert.True(read.IsNull);
            Assert.Equal("no_such_resource", read.Name);
            // One assert comes from the lookup and one from Load.
            Assert.Equal(2, asserts.FindAll(message => message.Contains("no_such_resource")).Count);
            Assert.Null(data.GetProtoObject<ProtoResource>("no_such_resource", false));
        }

        [Fact]
        public void DataFile_OfANewerVersionOrWithAWrongBody_IsRefused()
        {
            var bytes = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, RTSData.cDataFileName));
            lock (LoadLock)
            {
                // A copy, so the truncated case below starts from the untouched bytes.
                var newer = (byte[])bytes.Clone();
                // The file opens with the UInt16 version that FirstBodyOffset skips; its first
                // byte is set to cDataVersion + 1.
                newer[0] = (byte)(ProtoDatabase.cDataVersion + 1);
                Assert.Throws<InvalidVersionException>(() => RTSData.Load(new MemoryStream(newer)));

                // The first body's stored length one byte longer than its class reads.
                var truncated = new List<byte>(bytes);
                // Found by walking the header rather than at a fixed offset, since the header's
                // length varies with its category and name strings.
                int firstBody = FirstBodyOffset(bytes);
                truncated[firstBody] = (byte)(truncated[firstBody] + 1);
                Assert.Throws<InvalidDataException>(() => RTSData.Load(new MemoryStream(truncated.ToArray())));
            }
        }

        /// <summary>
        /// Offset of the first body's length, just past the header.
        /// </summary>
        static int FirstBodyOffset(byte[] bytes)
        {
            // Walks the header: the version, a 7-bit-encoded category count, and for each category
            // its name string and a 7-bit-encoded count of name strings.
            var reader = new BinaryReader(new MemoryStream(bytes));
            reader.ReadUInt16();
            int categories = reader.Read7BitEncodedInt32();
            for (int c = 0; c < categories; ++c)
            {
                reader.ReadString();
                int count = reader.Read7BitEncodedInt32();
                for (int i = 0; i < count; ++i)
                {
                    reader.ReadString();
                }
            }
            return (int)reader.BaseStream.Position;
        }
    }
}
