using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using Xunit;

namespace Game.Tests.ProtoData
{
    public class ProtoDataLoadingTests
    {
        static readonly object sLock = new object();

        static ProtoDatabase LoadShipped()
        {
            lock (sLock)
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
            lock (sLock)
            {
                var previous = BFDebug.ClientAssertCallback;
                BFDebug.ClientAssertCallback = message => asserts.Add(message);
                try
                {
                    action();
                }
                finally
                {
                    BFDebug.ClientAssertCallback = previous;
                }
            }
            return asserts;
        }

        [Fact]
        public void ShippedDataFile_LoadsEveryCategoryGlobalsAndStrings()
        {
            var data = LoadShipped();

            Assert.Same(data, RTSData.LoadedData);
            Assert.NotEmpty(data.GetProtoInstances<ProtoBuilding>());
            Assert.NotEmpty(data.GetProtoInstances<ProtoCard>());
            Assert.Equal(3, RTSData.ProtoGlobals.CitizenCount);
            Assert.Equal(9, RTSData.ProtoGlobals.StartingCityExpansions.Count);
            Assert.Equal("Gold Mine", ((ProtoCardUX)data.GetProtoObject<ProtoCard>("gold_mine").UxId.Proto).FriendlyName.ToString());
            Assert.Equal("Join a guild to unlock Gifting", RTSData.LocString("Join a guild to unlock Gifting").ToString());
            // A tier of a league found through the globals and the tiers' own lookup.
            var tier = ProtoLeaderboardTier.GetTierForTrophies(150);
            Assert.Equal("bronze_2", tier.Name);
            Assert.Equal("Bronze League", tier.GetLeague().FriendlyName.ToString());
            Assert.Equal(3, tier.GetLeague().GetTiers().Count);
        }

        [Fact]
        public void Proto_IsFoundByNameAndById_WithItsFieldsAsPacked()
        {
            var data = LoadShipped();

            var mine = data.GetProtoObject<ProtoBuilding>("gold_mine_1");
            Assert.Equal("gold_mine_1", mine.Name);
            Assert.Same(mine, mine.Id.Proto);
            Assert.Same(mine, data.GetProtoInstances(mine.Id.TypeIndex)[mine.Id.Index]);
            Assert.Equal(FixedPointNumber.Create(500), mine.ProductionRate);
            Assert.Equal(RTSResource.gold, mine.ProductionResource);
            Assert.Same(data.GetProtoObject<ProtoBuilding>("gold_mine_2"), mine.UpgradeToId.Proto);

            var home = ProtoMap.HomeworldMap;
            Assert.Equal(40, home.GridWidth);
            Assert.Equal(1600, home.CellCountTotal);
            Assert.Same(data.GetProtoObject<ProtoBuilding>("town_hall_1"), home.PlacedBuildings[0].RuntimeCardReference.ProtoBuilding);

            Assert.Equal(2, data.GetPlayerRankForXp(150).Level);
            Assert.Equal(3, data.GetNextPlayerRankForXp(150).Level);
            Assert.Null(data.GetNextPlayerRankForXp(300));
        }

        [Fact]
        public void PermanentId_WrittenAndReadBack_NamesTheSameProto()
        {
            var data = LoadShipped();
            var card = data.GetProtoObject<ProtoCard>("warrior");

            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            card.Id.Save(writer);
            writer.Flush();
            stream.Position = 0;
            var read = new ProtoId();
            read.Load(new BinaryReader(stream));

            Assert.Equal(card.Id, read);
            Assert.Equal("warrior", read.Name);
            Assert.Same(card, read.Proto);
        }

        [Fact]
        public void MissingName_AssertsAndGivesNull_InLookupsAndPermanentIds()
        {
            var data = LoadShipped();
            ProtoCard missing = null;
            var read = new ProtoId();

            var asserts = CaptureAsserts(() =>
            {
                missing = data.GetProtoObject<ProtoCard>("no_such_card");

                var stream = new MemoryStream();
                var writer = new BinaryWriter(stream);
                writer.Write(true);
                writer.Write(RTSData.ReflectionInfos[data.GetProtoObject<ProtoCard>("warrior").Id.TypeIndex].NameHash);
                writer.Write("no_such_card");
                writer.Flush();
                stream.Position = 0;
                read.Load(new BinaryReader(stream));
            });

            Assert.Null(missing);
            Assert.True(read.IsNull);
            Assert.Equal("no_such_card", read.Name);
            Assert.Equal(2, asserts.Count);
            Assert.Null(data.GetProtoObject<ProtoCard>("no_such_card", false));
        }

        [Fact]
        public void DataFile_OfANewerVersionOrWithAWrongBody_IsRefused()
        {
            var bytes = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, RTSData.cDataFileName));
            var before = LoadShipped();

            var newer = (byte[])bytes.Clone();
            newer[0] = (byte)(ProtoDatabase.cDataVersion + 1);
            Assert.Throws<InvalidVersionException>(() => RTSData.Load(new MemoryStream(newer)));

            // The first body's stored length one byte longer than its class reads.
            var truncated = new List<byte>(bytes);
            int firstBody = FirstBodyOffset(bytes);
            truncated[firstBody] = (byte)(truncated[firstBody] + 1);
            Assert.Throws<InvalidDataException>(() => RTSData.Load(new MemoryStream(truncated.ToArray())));

            Assert.Same(before, RTSData.LoadedData);
        }

        /// <summary>
        /// Offset of the first body's length, just past the header.
        /// </summary>
        static int FirstBodyOffset(byte[] bytes)
        {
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
