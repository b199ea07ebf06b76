/*
 * Records a battle's outcome and carries it through the stream by way of the registry.
 * AddDestroyedBuilding keeps the per-kind tally, the total and DamagePercent in step, so
 * InitialBuildingCount must be set before any building is added for the fraction to be right. Save
 * writes a version, then the fields in a fixed order, with the two players written through the
 * registry. Load reads them back in that same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// The result of a battle: who fought, how much of the town fell (DamagePercent is the
    /// destroyed fraction, 0 to 1), the stars, the buildings destroyed by kind, the loot, the
    /// victory points, experience and trophies earned, and the army as it ended.
    /// </summary>
    public sealed class BattleSummary : IRegisteredSerializable
    {
        private const ushort cVersion = 1;

        public DateTime StartTime;
        public UserInfo Attacker;
        public UserInfo Defender;
        public OpponentBuilderData OpponentData;
        public RTSArmy EndArmy;

        public int InitialBuildingCount;
        public int BuildingsDestroyed;
        public Dictionary<ProtoId, int> DestroyedBuildings = new Dictionary<ProtoId, int>();
        public FixedPointNumber DamagePercent = FixedPointNumber.Zero;
        public int Stars;
        public int PreviousBestStar;
        public bool AttackerWins;
        public int EarnedVictoryPoints;
        public long WinningBFID = -1;
        public TimeSpan Duration;
        public FixedPointNumber XpEarned = FixedPointNumber.Zero;
        public int GoldLooted;
        public int WoodLooted;
        public int TrophyDelta;

        public bool IsAttackerVictorious
        {
            get { return AttackerWins; }
        }

        /// <summary>
        /// Counts a destroyed building of the given kind and updates the destroyed fraction.
        /// </summary>
        public void AddDestroyedBuilding(ProtoId buildingId)
        {
            int count;
            // TryGetValue leaves count at 0 for a kind not seen yet, so the first building of a
            // kind stores 1.
            DestroyedBuildings.TryGetValue(buildingId, out count);
            DestroyedBuildings[buildingId] = count + 1;
            BuildingsDestroyed++;
            // The fraction is capped at one and is zero when there is nothing to count, which
            // avoids dividing by zero. With 4 initial buildings, the third destroyed gives 0.75
            // and a fifth gives 1.
            DamagePercent = InitialBuildingCount > 0
                ? FixedPointNumber.Min(FixedPointNumber.One, (FixedPointNumber)BuildingsDestroyed / InitialBuildingCount)
                : FixedPointNumber.Zero;
        }

        public void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            // OpponentData and EndArmy are not written here, so Load leaves them as they were.
            writer.Write(cVersion);
            writer.Write(StartTime);
            registry.Write(writer, Attacker);
            registry.Write(writer, Defender);
            writer.WriteCount(InitialBuildingCount);
            writer.WriteCount(BuildingsDestroyed);
            // The map goes out as its entry count, followed by one id and one count per entry.
            writer.WriteCount(DestroyedBuildings.Count);
            foreach (KeyValuePair<ProtoId, int> pair in DestroyedBuildings)
            {
                writer.Write(pair.Key);
                writer.WriteCount(pair.Value);
            }

            writer.Write(DamagePercent);
            writer.WriteCount(Stars);
            writer.WriteCount(PreviousBestStar);
            writer.Write(AttackerWins);
            writer.WriteCount(EarnedVictoryPoints);
            writer.Write(WinningBFID);
            writer.Write(Duration);
            writer.Write(XpEarned);
            writer.WriteCount(GoldLooted);
            writer.WriteCount(WoodLooted);
            // TrophyDelta is the only int here that goes through the 7-bit writer instead of
            // WriteCount, and Load must read it the same way.
            writer.Write7BitEncodedInt32(TrophyDelta);
        }

        public void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            reader.ReadVersion(cVersion);
            StartTime = reader.ReadDateTime();
            Attacker = registry.Read<UserInfo>(reader);
            Defender = registry.Read<UserInfo>(reader);
            InitialBuildingCount = reader.ReadCount();
            BuildingsDestroyed = reader.ReadCount();
            // Clearing first keeps entries from an earlier load of the same object out of the
            // result.
            DestroyedBuildings.Clear();
            int count = reader.ReadCount();
            for (int i = 0; i < count; i++)
            {
                ProtoId id = reader.Read<ProtoId>();
                DestroyedBuildings[id] = reader.ReadCount();
            }

            DamagePercent = reader.Read<FixedPointNumber>();
            Stars = reader.ReadCount();
            PreviousBestStar = reader.ReadCount();
            AttackerWins = reader.ReadBoolean();
            EarnedVictoryPoints = reader.ReadCount();
            WinningBFID = reader.ReadInt64();
            Duration = reader.ReadTimeSpan();
            XpEarned = reader.Read<FixedPointNumber>();
            GoldLooted = reader.ReadCount();
            WoodLooted = reader.ReadCount();
            TrophyDelta = reader.Read7BitEncodedInt32();
        }
    }
}
