using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A snapshot of a town to attack: its owner, map, buildings (copies, so the battle never
    /// touches the town), walls, cleared expansions, raidable resources and trophies. It travels
    /// between players as base 64 through the sim's type registry.
    /// </summary>
    public sealed class OpponentBuilderData : IRegisteredSerializable
    {
        private const ushort cVersion = 1;

        /// <summary>
        /// Trophies moved by a fight between equal players, before the trophy difference counts.
        /// </summary>
        private const int cEvenTrophies = 30;

        /// <summary>
        /// Each this many trophies of difference move one trophy more (or less).
        /// </summary>
        private const int cTrophiesPerStep = 10;

        public UserInfo User = new UserInfo();
        public ProtoMap Map;
        public int DefenderTrophies;
        public int AttackerTrophies;
        public bool IsAutotown;
        public List<RTSBuilderObject> Buildings = new List<RTSBuilderObject>();
        public RuntimeCardReference WallCard = RuntimeCardReference.Null;
        public RuntimeCardReference InteriorWallCard = RuntimeCardReference.Null;
        public List<int> ExpansionsClearedIds = new List<int>();
        public RaidableResources Resources = new RaidableResources();

        public OpponentBuilderData()
        {
        }

        /// <summary>
        /// A deep copy (through the registry), so each battle gets its own buildings.
        /// </summary>
        public OpponentBuilderData(OpponentBuilderData other)
            : this()
        {
            if (other == null)
            {
                return;
            }

            SimSerializationTypeRegistry registry = SimSerializationTypeRegistry.Instance;
            OpponentBuilderData copy = registry.Base64DecodeAndDeserialize(
                other.SerializeToBase64(),
                (reg, reader) => reg.Read<OpponentBuilderData>(reader));
            CopyFrom(copy);
        }

        /// <summary>
        /// Snapshots a town: owner (a map's town by the map's name), map, copies of its buildings,
        /// wall cards, cleared expansions, gold and wood, trophies.
        /// </summary>
        public static OpponentBuilderData CreateFromSim(RTSBuilderSim sim)
        {
            OpponentBuilderData data = new OpponentBuilderData();
            data.User = UserInfo.CreateFrom(sim);
            if (sim.Player.BFID == -1)
            {
                // A town made from a map has no player of its own: it goes by the map's name.
                data.User.Name = sim.Map.FriendlyName;
            }
            data.Map = sim.Map;
            data.DefenderTrophies = sim.GetResourceAmount(RTSResource.trophies).ToInt();
            data.ExpansionsClearedIds = new List<int>(sim.ClearedExpansionIds);
            data.Resources.Gold = sim.GetResourceAmount(RTSResource.gold);
            data.Resources.Wood = sim.GetResourceAmount(RTSResource.wood);
            data.Resources.SetSnapshotTime(sim.Now);

            RTSCardInstanceData wall = sim.CardManager != null ? sim.CardManager.GetInstance(sim.AssociatedWall) : null;
            if (wall != null)
            {
                data.WallCard = wall.CardReference;
            }

            SimSerializationTypeRegistry registry = SimSerializationTypeRegistry.Instance;
            for (int i = 0; i < sim.Buildings.Count; i++)
            {
                RTSBuilderObject building = sim.Buildings[i];
                if (building == null)
                {
                    continue;
                }

                RTSBuilderObject copy = registry.Base64DecodeAndDeserialize(
                    registry.SerializeAndBase64Encode((reg, writer) => reg.Write(writer, building)),
                    (reg, reader) => reg.Read<RTSBuilderObject>(reader));
                data.Buildings.Add(copy);
            }

            return data;
        }

        /// <summary>
        /// The opponent as base 64 (the form other players' towns arrive in).
        /// </summary>
        public string SerializeToBase64()
        {
            return SimSerializationTypeRegistry.Instance.SerializeAndBase64Encode((reg, writer) => reg.Write(writer, this));
        }

        /// <summary>
        /// Reads an opponent from base 64 and lets its buildings link to the sim that will look at
        /// them.
        /// </summary>
        public static OpponentBuilderData Base64DecodeAndDeserialize(string base64, RTSSimulation sim)
        {
            OpponentBuilderData data = SimSerializationTypeRegistry.Instance.Base64DecodeAndDeserialize(
                base64,
                (reg, reader) => reg.Read<OpponentBuilderData>(reader));
            if (data != null && sim != null)
            {
                for (int i = 0; i < data.Buildings.Count; i++)
                {
                    data.Buildings[i].PostDeserialize(sim);
                }
            }

            return data;
        }

        /// <summary>
        /// The trophies the attacker wins (positive) or loses (negative) with this many stars and
        /// this destroyed fraction. A fight against a higher-ranked town moves more trophies on a
        /// win and fewer on a loss; a win gives its share per star, a loss is softened by the
        /// destruction done.
        /// </summary>
        public int GetAttackerTrophyDelta(int stars, FixedPointNumber damagePercent)
        {
            int difference = DefenderTrophies - AttackerTrophies;
            if (stars > 0)
            {
                int full = Math.Max(1, cEvenTrophies + difference / cTrophiesPerStep);
                int share = Math.Min(stars, 3);
                return Math.Max(1, full * share / 3);
            }

            int loss = Math.Max(1, cEvenTrophies - difference / cTrophiesPerStep);
            FixedPointNumber kept = FixedPointNumber.One - FixedPointNumber.Clamp(damagePercent, FixedPointNumber.Zero, FixedPointNumber.One);
            return -Math.Max(1, ((FixedPointNumber)loss * kept).ToInt());
        }

        private void CopyFrom(OpponentBuilderData other)
        {
            if (other == null)
            {
                return;
            }

            User = other.User;
            Map = other.Map;
            DefenderTrophies = other.DefenderTrophies;
            AttackerTrophies = other.AttackerTrophies;
            IsAutotown = other.IsAutotown;
            Buildings = other.Buildings;
            WallCard = other.WallCard;
            InteriorWallCard = other.InteriorWallCard;
            ExpansionsClearedIds = other.ExpansionsClearedIds;
            Resources = other.Resources;
        }

        public void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            writer.Write(cVersion);
            registry.Write(writer, User);
            writer.Write(Map != null ? Map.Id : ProtoId.Null);
            writer.Write7BitEncodedInt32(DefenderTrophies);
            writer.Write7BitEncodedInt32(AttackerTrophies);
            writer.Write(IsAutotown);
            writer.WriteCount(Buildings.Count);
            for (int i = 0; i < Buildings.Count; i++)
            {
                registry.Write(writer, Buildings[i]);
            }

            writer.Write(WallCard);
            writer.Write(InteriorWallCard);
            writer.WriteList(ExpansionsClearedIds);
            registry.Write(writer, Resources);
        }

        public void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            reader.ReadVersion(cVersion);
            User = registry.Read<UserInfo>(reader) ?? new UserInfo();
            ProtoId mapId = reader.Read<ProtoId>();
            Map = mapId.IsNull ? null : mapId.Proto as ProtoMap;
            DefenderTrophies = reader.Read7BitEncodedInt32();
            AttackerTrophies = reader.Read7BitEncodedInt32();
            IsAutotown = reader.ReadBoolean();
            Buildings.Clear();
            int count = reader.ReadCount();
            for (int i = 0; i < count; i++)
            {
                RTSBuilderObject building = registry.Read<RTSBuilderObject>(reader);
                if (building != null)
                {
                    Buildings.Add(building);
                }
            }

            WallCard = reader.Read<RuntimeCardReference>();
            InteriorWallCard = reader.Read<RuntimeCardReference>();
            ExpansionsClearedIds = reader.ReadList(new List<int>());
            Resources = registry.Read<RaidableResources>(reader) ?? new RaidableResources();
        }
    }
}
