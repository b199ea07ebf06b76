using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A battle ready to be fought: the town to attack (OpponentData), the attacking army and
    /// player, both gods, the kind of battle (campaign, player, AI auto battle, first-time,
    /// avenge, self), its duration, the reward items hidden in the town and the best stars the
    /// player had on it before.
    /// </summary>
    public sealed class GeneratedBattle : IRegisteredSerializable
    {
        private const ushort cVersion = 1;

        /// <summary>
        /// The length of a battle when the leaderboard tiers give none.
        /// </summary>
        private static readonly TimeSpan cDefaultBattleDuration = TimeSpan.FromMinutes(3);

        public OpponentBuilderData OpponentData;
        public RTSArmy AttackerArmy;
        public UserInfo Attacker;
        public ProtoGod AttackerGod;
        public ProtoGod DefenderGod;
        public bool IsPvE;
        public bool IsAIAutoBattle;
        public bool IsFTUEBattle;
        public bool IsAvenge;
        public bool IsGW;
        public bool IsSelfBattle;
        public bool ForBuilderInspectionOnly;
        public int BestStarRatingBefore;
        public TimeSpan BattleDuration = cDefaultBattleDuration;

        /// <summary>
        /// Reward items hidden in the defender's buildings, by the building's instance id (rolled
        /// when the town takes the battle on, see RollLoot).
        /// </summary>
        public Dictionary<int, List<RandomItemResult>> LootMap = new Dictionary<int, List<RandomItemResult>>();

        /// <summary>
        /// The chests the UX may show as this battle's reward.
        /// </summary>
        public List<ProtoId> PossibleChestsToUseForUX = new List<ProtoId>();

        public int TotalGoldAwarded;
        public int TotalWoodAwarded;

        public bool IsPvp
        {
            get { return !IsPvE; }
        }

        /// <summary>
        /// A campaign battle against a map's town. With cloneArmy the battle keeps its own copy of
        /// the army, so the deck can change meanwhile.
        /// </summary>
        public static GeneratedBattle CreatePve(RTSBuilderSim builder, OpponentBuilderData opponent, RTSArmy army,
            bool isFTUEComplete, int bestStarRatingBefore, bool cloneArmy)
        {
            GeneratedBattle battle = Create(builder, opponent, army, cloneArmy);
            battle.IsPvE = true;
            battle.IsFTUEBattle = !isFTUEComplete;
            battle.BestStarRatingBefore = bestStarRatingBefore;
            battle.DefenderGod = FindGod(opponent != null && opponent.Map != null ? opponent.Map.GodName : null);
            if (opponent != null && opponent.Map != null)
            {
                if (opponent.Map.ResourceToReward == RTSResource.gold)
                {
                    battle.TotalGoldAwarded = opponent.Map.ResourceReward;
                }
                else if (opponent.Map.ResourceToReward == RTSResource.wood)
                {
                    battle.TotalWoodAwarded = opponent.Map.ResourceReward;
                }
            }

            return battle;
        }

        /// <summary>
        /// A battle against another player's town (from a PvP node, or directly).
        /// </summary>
        public static GeneratedBattle CreatePvp(RTSBuilderSim builder, RTSPvpNodeData node, OpponentBuilderData opponent, RTSArmy army,
            int bestStarRatingBefore = 0, bool cloneArmy = true, bool isAvenge = false)
        {
            GeneratedBattle battle = Create(builder, opponent, army, cloneArmy);
            battle.IsPvE = false;
            battle.IsAvenge = isAvenge;
            battle.BestStarRatingBefore = bestStarRatingBefore;
            string godName = node != null ? node.GodType : (opponent != null && opponent.User != null ? opponent.User.Patron : null);
            battle.DefenderGod = FindGod(godName);
            return battle;
        }

        private static GeneratedBattle Create(RTSBuilderSim builder, OpponentBuilderData opponent, RTSArmy army, bool cloneArmy)
        {
            GeneratedBattle battle = new GeneratedBattle();
            battle.OpponentData = opponent;
            battle.AttackerArmy = army != null && cloneArmy ? army.Clone() : army;
            if (builder != null)
            {
                battle.Attacker = UserInfo.CreateFrom(builder);
                battle.AttackerGod = builder.GetCurrentGod();
                int trophies = builder.GetResourceAmount(RTSResource.trophies).ToInt();
                if (opponent != null)
                {
                    opponent.AttackerTrophies = trophies;
                }

                battle.BattleDuration = GetBattleDuration(trophies);
            }

            return battle;
        }

        /// <summary>
        /// Rolls the reward table of each of the defender's buildings that has one, with the
        /// builder's random stream, into the loot map: a building destroyed in the battle releases
        /// its items. Done by the command with which the town takes the battle on, never for a
        /// battle only looked at (scouted, inspected).
        /// </summary>
        public static void RollLoot(RTSBuilderSim builder, GeneratedBattle battle)
        {
            if (battle.OpponentData == null)
            {
                return;
            }

            for (int i = 0; i < battle.OpponentData.Buildings.Count; i++)
            {
                RTSBuilderObject building = battle.OpponentData.Buildings[i];
                ProtoRandomTable table = building != null && building.ProtoBuilding != null ? building.ProtoBuilding.BuildingRewardId.Proto as ProtoRandomTable : null;
                if (table != null)
                {
                    battle.LootMap[building.InstanceID] = builder.Roll(table);
                }
            }
        }

        /// <summary>
        /// The battle time of the highest leaderboard tier the trophies reach.
        /// </summary>
        private static TimeSpan GetBattleDuration(int trophies)
        {
            ProtoLeaderboardTier best = null;
            foreach (ProtoBase proto in RTSData.LoadedData.GetProtoInstances<ProtoLeaderboardTier>())
            {
                ProtoLeaderboardTier tier = (ProtoLeaderboardTier)proto;
                if (tier.TrophyMin <= trophies && (best == null || tier.TrophyMin > best.TrophyMin))
                {
                    best = tier;
                }
            }

            if (best == null || best.BattleTime <= 0)
            {
                return cDefaultBattleDuration;
            }

            return TimeSpan.FromSeconds(best.BattleTime);
        }

        private static ProtoGod FindGod(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            foreach (ProtoBase proto in RTSData.LoadedData.GetProtoInstances<ProtoGod>())
            {
                if (proto.Name == name)
                {
                    return (ProtoGod)proto;
                }
            }

            return null;
        }

        public void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            writer.Write(cVersion);
            registry.Write(writer, OpponentData);
            registry.Write(writer, AttackerArmy);
            registry.Write(writer, Attacker);
            writer.Write(AttackerGod != null ? AttackerGod.Id : ProtoId.Null);
            writer.Write(DefenderGod != null ? DefenderGod.Id : ProtoId.Null);
            writer.Write(IsPvE);
            writer.Write(IsAIAutoBattle);
            writer.Write(IsFTUEBattle);
            writer.Write(IsAvenge);
            writer.Write(IsGW);
            writer.Write(IsSelfBattle);
            writer.Write(ForBuilderInspectionOnly);
            writer.Write7BitEncodedInt32(BestStarRatingBefore);
            writer.Write(BattleDuration);
            writer.WriteCount(LootMap.Count);
            foreach (KeyValuePair<int, List<RandomItemResult>> pair in LootMap)
            {
                writer.Write7BitEncodedInt32(pair.Key);
                registry.WriteList(writer, pair.Value);
            }

            writer.WriteCount(PossibleChestsToUseForUX.Count);
            for (int i = 0; i < PossibleChestsToUseForUX.Count; i++)
            {
                writer.Write(PossibleChestsToUseForUX[i]);
            }

            writer.Write7BitEncodedInt32(TotalGoldAwarded);
            writer.Write7BitEncodedInt32(TotalWoodAwarded);
        }

        public void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            reader.ReadVersion(cVersion);
            OpponentData = registry.Read<OpponentBuilderData>(reader);
            AttackerArmy = registry.Read<RTSArmy>(reader);
            Attacker = registry.Read<UserInfo>(reader);
            AttackerGod = reader.Read<ProtoId>().Proto as ProtoGod;
            DefenderGod = reader.Read<ProtoId>().Proto as ProtoGod;
            IsPvE = reader.ReadBoolean();
            IsAIAutoBattle = reader.ReadBoolean();
            IsFTUEBattle = reader.ReadBoolean();
            IsAvenge = reader.ReadBoolean();
            IsGW = reader.ReadBoolean();
            IsSelfBattle = reader.ReadBoolean();
            ForBuilderInspectionOnly = reader.ReadBoolean();
            BestStarRatingBefore = reader.Read7BitEncodedInt32();
            BattleDuration = reader.ReadTimeSpan();
            LootMap.Clear();
            int count = reader.ReadCount();
            for (int i = 0; i < count; i++)
            {
                int key = reader.Read7BitEncodedInt32();
                LootMap[key] = registry.ReadList<RandomItemResult>(reader) ?? new List<RandomItemResult>();
            }

            PossibleChestsToUseForUX.Clear();
            count = reader.ReadCount();
            for (int i = 0; i < count; i++)
            {
                PossibleChestsToUseForUX.Add(reader.Read<ProtoId>());
            }

            TotalGoldAwarded = reader.Read7BitEncodedInt32();
            TotalWoodAwarded = reader.Read7BitEncodedInt32();
        }
    }
}
