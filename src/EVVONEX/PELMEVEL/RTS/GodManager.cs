using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// The gods the player has unlocked, and each god's deck, kept across temple switches.
    /// </summary>
    public sealed class GodManager : IRegisteredSerializable
    {
        private const ushort cVersion = 1;

        private Dictionary<ProtoId, UserGodData> mGods = new Dictionary<ProtoId, UserGodData>(ProtoId.Comparer);

        private UserGodData GetOrCreate(ProtoId godId)
        {
            UserGodData data;
            if (!mGods.TryGetValue(godId, out data))
            {
                data = new UserGodData();
                data.GodId = godId;
                mGods.Add(godId, data);
            }

            return data;
        }

        public bool GodUnlocked(ProtoGod god)
        {
            UserGodData data;
            return god != null && mGods.TryGetValue(god.Id, out data) && data.Unlocked;
        }

        /// <summary>
        /// How far the god's temple level (its temple card's stars) has taken a passive ability:
        /// 0 while below the ability's required temple level, 1 at it, one more for each upgrade
        /// whose required level is reached.
        /// </summary>
        public int GetGodPassiveAbilityLevel(ProtoId abilityId, ProtoId godId, RTSBuilderSim sim)
        {
            ProtoGod god = godId.Proto as ProtoGod;
            RTSCardInstanceData templeCard = god != null ? sim.CardManager.GetFirstInstanceofProtoID(god.TempleCardId) : null;
            int templeLevel = templeCard != null ? templeCard.Stars : 0;

            int level = 0;
            ProtoAbility ability = abilityId.Proto as ProtoAbility;
            while (ability != null && ability.RequiredTempleLevel <= templeLevel && level < ProtoCard.cMaxCardLevel)
            {
                level++;
                ability = ability.UpgradeToId.Proto as ProtoAbility;
            }

            return level;
        }

        /// <summary>
        /// The god's temple is in the town: it counts as unlocked from now on.
        /// </summary>
        public void InitializeGod(ProtoGod god)
        {
            GetOrCreate(god.Id).Unlocked = true;
        }

        /// <summary>
        /// Keeps the army's deck as this god's deck.
        /// </summary>
        public void SaveCurrentLoadout(ProtoId godId, RTSBuilderSim sim)
        {
            UserGodData data = GetOrCreate(godId);
            data.Deck = new List<ProtoId>(sim.Army.BattleDeck);
        }

        /// <summary>
        /// Gives the army the deck last used with this god, without cards no longer owned (their
        /// slots stay empty); the god power slot is set afterwards by the caller.
        /// </summary>
        public void SetupLoadoutForGod(ProtoId godId, RTSBuilderSim sim)
        {
            UserGodData data;
            if (!mGods.TryGetValue(godId, out data) || data.Deck.Count == 0)
            {
                // The army's deck stays; it keeps its first slot for the god power.
                if (sim.Army.BattleDeck.Count == 0)
                {
                    sim.Army.BattleDeck.Add(ProtoId.Null);
                }

                return;
            }

            List<ProtoId> deck = new List<ProtoId>(data.Deck.Count);
            for (int i = 0; i < data.Deck.Count; i++)
            {
                deck.Add(sim.CardManager.GetInstance(data.Deck[i]) != null ? data.Deck[i] : ProtoId.Null);
            }

            sim.Army.BattleDeck = deck;
            sim.Army.AssignBattleAbilities(sim.CardManager);
        }

        public void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            writer.Write(cVersion);
            writer.WriteCount(mGods.Count);
            foreach (KeyValuePair<ProtoId, UserGodData> pair in mGods)
            {
                registry.Write(writer, pair.Value);
            }
        }

        public void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            ushort version = reader.ReadVersion(cVersion);
            mGods.Clear();
            if (version >= 1)
            {
                int count = reader.ReadCount();
                for (int i = 0; i < count; i++)
                {
                    UserGodData data = registry.Read<UserGodData>(reader);
                    mGods[data.GodId] = data;
                }
            }
        }
    }
}
