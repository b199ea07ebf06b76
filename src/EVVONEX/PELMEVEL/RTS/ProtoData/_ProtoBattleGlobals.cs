/*
 * Holds battle-wide tuning values and the small serializable shapes they use, and
 * ProtoBattleGlobals.Load fills them from a binary stream. Target selection shapes are lists of
 * position-and-size rectangles, kept in a dictionary under integer keys. Elo rows and
 * trophy-calculation lists save and load themselves in matching order. ProtoBattleGlobals itself
 * only loads, and it reads values in a fixed order that differs from the order the fields are
 * declared. Any field that Load does not read keeps its initializer value.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.Core.Time;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    /// <summary>
    /// One rectangle of a target selection shape, given as a 16-bit position and a 16-bit size.
    /// Save and Load both use the order pos, then size.
    /// </summary>
    public class TargetSelectionShapeElement : IStreamSerializable
    {
        public Vec2i16 pos;
        public Vec2i16 size;

        #region IStreamSerializable implementation

        public void Save(System.IO.BinaryWriter writer)
        {
            writer.Write<Vec2i16>(this.pos);
            writer.Write<Vec2i16>(this.size);
        }

        public void Load(System.IO.BinaryReader reader)
        {
            this.pos = reader.Read<Vec2i16>(this.pos);
            this.size = reader.Read<Vec2i16>(this.size);
        }

        #endregion
    }

    /// <summary>
    /// A shape built from any number of rectangle elements, written and read as a single list.
    /// </summary>
    public class TargetSelectionShape : IStreamSerializable
    {
        public List<TargetSelectionShapeElement> Elements = new List<TargetSelectionShapeElement>();

        #region IStreamSerializable implementation

        public void Save(System.IO.BinaryWriter writer)
        {
            writer.WriteList(Elements);
        }

        public void Load(System.IO.BinaryReader reader)
        {
            Elements = reader.ReadList(Elements);
        }

        #endregion
    }

    public sealed class ProtoBattleGlobals
    {
        /// <summary>
        /// One million ticks of 100 ns each is 0.1 seconds per frame. Load does not read this
        /// field, so this default remains after loading.
        /// </summary>
        public TimeSpan FrameTimeDelta = TimeSpan.FromTicks(1000000L);
        public TimeSpan EndGameDueToIdleUnitsTime = TimeUtils.FromSeconds(10);

        /// <summary>
        /// One row of Elo tuning: a destruction percentage, the value K and an attacker-won flag.
        /// Save and Load handle the three fields in the same order.
        /// </summary>
        public class ProtoEloData : IStreamSerializable
        {
            public FixedPointNumber DestructionPercent;
            public FixedPointNumber K;
            public bool AttackerWins;

            public void Save(System.IO.BinaryWriter writer)
            {
                writer.Write<FixedPointNumber>(DestructionPercent);
                writer.Write<FixedPointNumber>(K);
                writer.Write(AttackerWins);
            }

            public void Load(System.IO.BinaryReader reader)
            {
                DestructionPercent = reader.Read<FixedPointNumber>();
                K = reader.Read<FixedPointNumber>();
                AttackerWins = reader.ReadBoolean();
            }
        }

        public FixedPointNumber TimedManaMultiplier;
        public FixedPointNumber TimedManaPercent;
        public FixedPointNumber AdjacentPerceptionRange = FixedPointNumber.Two;
        /// <summary>
        /// Load does not read this field, so it keeps this default.
        /// </summary>
        public TimedMetricTracker.LogLevels LogLevelForSharedUpdate = TimedMetricTracker.LogLevels.Normal;

        /// <summary>
        /// Five fixed-point lists used for the trophy calculation. Save and Load process them in
        /// the same order, and Load replaces each list with the result of calling ReadList without
        /// an existing list.
        /// </summary>
        public class ProtoTrophyCalculation : IStreamSerializable
        {
            public List<FixedPointNumber> WinParams;
            public List<FixedPointNumber> WinStarPercents;
            public List<FixedPointNumber> LossParams;
            public List<FixedPointNumber> LossDamagePoints;
            public List<FixedPointNumber> LossSeverities;

            #region IStreamSerializable implementation
            public void Save(System.IO.BinaryWriter writer)
            {
                writer.WriteList(WinParams);
                writer.WriteList(WinStarPercents);
                writer.WriteList(LossParams);
                writer.WriteList(LossDamagePoints);
                writer.WriteList(LossSeverities);
            }

            public void Load(System.IO.BinaryReader reader)
            {
                WinParams = reader.ReadList<FixedPointNumber>(null);
                WinStarPercents = reader.ReadList<FixedPointNumber>(null);
                LossParams = reader.ReadList<FixedPointNumber>(null);
                LossDamagePoints = reader.ReadList<FixedPointNumber>(null);
                LossSeverities = reader.ReadList<FixedPointNumber>(null);
            }
            #endregion
        }

        public FixedPointNumber PerceptionRangeDelta = FixedPointNumber.Five;
        public FixedPointNumber DefaultCooldown = FixedPointNumber.Five;
        public FixedPointNumber SecondsToStartShowingCooldownWidget = FixedPointNumber.Zero;
        public int MaxConsumablesAllowedInBattle = 3;

        public int DeployZoneWidth = 4;
        public int DeployZoneBuildingBuffer = 8;
        public ProtoGameSpeeds GameSpeeds = new ProtoGameSpeeds();
        public ProtoGameSpeeds ReplayGameSpeeds = new ProtoGameSpeeds();
        public int GarrisonUpdateSpawnedUnitPositionsRange = 10;
        public TimeSpan GarrisonUpdateSpawnedUnitPositionsDelay;

        public FixedPointNumber KnockbackGetupTime;

        public FixedPointNumber ManaToAdd;
        public FixedPointNumber SecondsToAutoBattleStart = FixedPointNumber.Five;
        public TimeSpan SecondsPerLootEffect = TimeSpan.FromSeconds(2);

        public List<ProtoEloData> EloData = new List<ProtoEloData>();

        public ProtoTrophyCalculation TrophyCalcData = new ProtoTrophyCalculation();
        public int KiddiePoolLevel = 5;
        public TimeSpan PassiveVFXPerSecond = TimeSpan.FromSeconds(1);
        public int RecentPVPExcludeCount = 10;
        public FixedPointNumber LightningEffectPassOnChance = FixedPointNumber.OneTenth;
        /// <summary>
        /// This default works out to 1 - 0.1 = 0.9.
        /// </summary>
        public FixedPointNumber LightningEffectPassOnAmount = FixedPointNumber.One - FixedPointNumber.OneTenth;
        public FixedPointNumber LightningEffectPassOnSpeed = FixedPointNumber.One;
        public TimeSpan LightningEffectPassOnDelay = TimeSpan.FromSeconds(1);
        public FixedPointNumber LightningEffectPassOnDistance = FixedPointNumber.One;
        public int LightningEffectPassOnLimit = 3;
        public FixedPointNumber DamageResistanceMin = FixedPointNumber.Fifteen;

        /// <summary>
        /// Keys are integers read from the stream. Load reads into this existing dictionary instead
        /// of assigning a new one.
        /// </summary>
        public Dictionary<int, TargetSelectionShape> TargetSelectionShapes = new Dictionary<int, TargetSelectionShape>();

        public FixedPointNumber OpenWallDistance;

        /// <summary>
        /// The stream carries no field tags, so the reads here must keep exactly this order;
        /// moving, adding or removing a read shifts every later value. The reads do not follow
        /// declaration order: for example, TimedManaPercent is read before TimedManaMultiplier.
        /// </summary>
        public void Load(System.IO.BinaryReader reader)
        {
            EndGameDueToIdleUnitsTime = reader.ReadTimeSpan();

            this.TimedManaPercent = reader.Read<FixedPointNumber>();
            this.TimedManaMultiplier = reader.Read<FixedPointNumber>();
            this.DefaultCooldown = reader.Read<FixedPointNumber>();

            // Integers are stored in 7-bit variable-length form, so a small count such as 3 takes
            // a single byte.
            this.MaxConsumablesAllowedInBattle = reader.Read7BitEncodedInt32();

            this.KnockbackGetupTime = reader.Read<FixedPointNumber>();
            this.ManaToAdd = reader.Read<FixedPointNumber>();
            this.DeployZoneWidth = reader.Read7BitEncodedInt32();
            this.DeployZoneBuildingBuffer = reader.Read7BitEncodedInt32();

            this.SecondsToAutoBattleStart = reader.Read<FixedPointNumber>();
            this.AdjacentPerceptionRange = reader.Read<FixedPointNumber>();

            this.SecondsToStartShowingCooldownWidget = reader.Read<FixedPointNumber>();
            this.SecondsPerLootEffect = reader.ReadTimeSpan();
            this.PassiveVFXPerSecond = reader.ReadTimeSpan();

            // Each speed set loads itself in place from the same stream, normal speeds first and
            // then replay speeds.
            this.GameSpeeds.Load(reader);
            this.ReplayGameSpeeds.Load(reader);

            // The current list is passed to ReadList, and the field takes the list that ReadList
            // returns.
            this.EloData = reader.ReadList(this.EloData);

            // Reads a whole trophy-calculation object and replaces the default instance created
            // when this object was constructed.
            this.TrophyCalcData = reader.Read<ProtoTrophyCalculation>();

            this.GarrisonUpdateSpawnedUnitPositionsDelay = reader.ReadTimeSpan();
            this.GarrisonUpdateSpawnedUnitPositionsRange = reader.Read7BitEncodedInt32();

            this.RecentPVPExcludeCount = reader.Read7BitEncodedInt32();
            this.PerceptionRangeDelta = reader.Read<FixedPointNumber>();

            // Amount is read before Chance, the reverse of the order in which they are declared.
            this.LightningEffectPassOnAmount = reader.Read<FixedPointNumber>();
            this.LightningEffectPassOnChance = reader.Read<FixedPointNumber>();
            this.LightningEffectPassOnSpeed = reader.Read<FixedPointNumber>();
            this.LightningEffectPassOnDelay = reader.ReadTimeSpan();
            this.LightningEffectPassOnDistance = reader.Read<FixedPointNumber>();
            this.LightningEffectPassOnLimit = reader.Read7BitEncodedInt32();

            // Each entry is a 7-bit-encoded integer key followed by a serialized shape.
            reader.ReadDictionary(r => r.Read7BitEncodedInt32(), r => r.Read<TargetSelectionShape>(), TargetSelectionShapes);
            DamageResistanceMin = reader.Read<FixedPointNumber>();
            KiddiePoolLevel = reader.Read7BitEncodedInt32();

            // CheckForBetterTargetTime is declared after Load but is still the second-to-last
            // value in the stream.
            CheckForBetterTargetTime = reader.ReadTimeSpan();

            OpenWallDistance = reader.Read<FixedPointNumber>();
        }

        /// <summary>
        /// This field has no initializer, so it holds zero until Load assigns the value from the
        /// stream.
        /// </summary>
        public TimeSpan CheckForBetterTargetTime;
    }
}
