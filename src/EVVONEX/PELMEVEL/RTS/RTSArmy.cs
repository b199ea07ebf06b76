using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// The player's army: the deck (card ids, the god power first), the battle cards built from
    /// it, the friend's shared card, the deck sizes and mana of the temple level, and in battle
    /// the current mana (power points).
    /// </summary>
    public sealed class RTSArmy : IRegisteredSerializable
    {
        private const ushort cVersion = 1;

        public List<ProtoId> BattleDeck = new List<ProtoId>();
        public List<BattleCardData> BattleAbilities = new List<BattleCardData>();
        public RTSBuilderSim.SharedFriendData SharedFriendData;
        public long BFID = -1;
        public int PlayerLevel = 1;
        public int TempleLevel = 1;

        /// <summary>
        /// The mana the army has in battle.
        /// </summary>
        public FixedPointNumber CurrentPowerPoints = FixedPointNumber.Zero;

        /// <summary>
        /// The battle cards the deck may hold at the temple level, the god power's slot counted.
        /// </summary>
        public int NumberOfCardsInDeck
        {
            get { return TempleLevelProto != null ? TempleLevelProto.NumberOfCardsInDeck : 0; }
        }

        /// <summary>
        /// The consumable cards the deck may hold at the temple level.
        /// </summary>
        public int NumberOfConsumableCardsInDeck
        {
            get { return TempleLevelProto != null ? TempleLevelProto.NumberOfConsumableCardsInHand : 0; }
        }

        /// <summary>
        /// The cards in the deck that are set (not empty slots).
        /// </summary>
        public int BattleCardDeckCount
        {
            get
            {
                int count = 0;
                for (int i = 0; i < BattleDeck.Count; i++)
                {
                    if (BattleDeck[i].IsNotNull)
                    {
                        count++;
                    }
                }

                return count;
            }
        }

        private FixedPointNumber mMaxPowerPoints = FixedPointNumber.NegativeOne;

        /// <summary>
        /// The most mana the army holds in battle: the temple level's, unless an effect raised it.
        /// </summary>
        public FixedPointNumber MaxPowerPoints
        {
            get
            {
                if (mMaxPowerPoints >= FixedPointNumber.Zero)
                {
                    return mMaxPowerPoints;
                }

                return TempleLevelProto != null ? TempleLevelProto.ManaAvailableInBattle : FixedPointNumber.Zero;
            }
            set { mMaxPowerPoints = value; }
        }

        private ProtoTempleLevel TempleLevelProto
        {
            get { return ProtoTempleLevel.GetLevel(TempleLevel); }
        }

        /// <summary>
        /// Takes the owner's level, temple level and id from the town the cards belong to, and pads
        /// the deck to every slot of that temple level, empty ones null: the god power's, the
        /// battle cards' and the consumables'.
        /// </summary>
        public void AssignProtosFromCards(RTSCardManager cardManager)
        {
            RTSBuilderSim sim = cardManager != null ? cardManager.mSimulation as RTSBuilderSim : null;
            if (sim == null)
            {
                return;
            }

            int battleSlots = NumberOfCardsInDeck;
            PlayerLevel = sim.GetPlayerLevel();
            TempleLevel = sim.GetTempleLevel();
            BFID = sim.BFID;
            while (BattleDeck.Count < NumberOfCardsInDeck + NumberOfConsumableCardsInDeck)
            {
                // Slots are read by position: new battle slots go before the consumables'.
                BattleDeck.Insert(battleSlots < NumberOfCardsInDeck && battleSlots < BattleDeck.Count ? battleSlots++ : BattleDeck.Count, ProtoId.Null);
            }
        }

        /// <summary>
        /// Builds a battle card for every card of the deck (and the friend's shared card).
        /// </summary>
        public void AssignBattleAbilities(RTSCardManager cardManager)
        {
            BattleAbilities.Clear();
            for (int i = 0; i < BattleDeck.Count; i++)
            {
                RTSCardInstanceData instance = cardManager != null && BattleDeck[i].IsNotNull ? cardManager.GetInstance(BattleDeck[i]) : null;
                if (instance != null)
                {
                    BattleAbilities.Add(new BattleCardData(instance));
                }
            }

            if (SharedFriendData != null && SharedFriendData.SharedCard.IsNotNull)
            {
                BattleAbilities.Add(new BattleCardData(SharedFriendData.SharedCard, true));
            }
        }

        /// <summary>
        /// Gives each battle card the handle of its place in the team's spells, ties its ability
        /// to the battle and makes it ready to cast from the start (a new ability's ready time is
        /// invalid, which counts as a cooldown that never ends).
        /// </summary>
        public void InitForBattle(RTSBattleSim sim, Team team)
        {
            for (int i = 0; i < BattleAbilities.Count; i++)
            {
                BattleCardData card = BattleAbilities[i];
                if (card != null && card.Ability != null)
                {
                    card.Ability.Handle = RTSAbilityHandle.FromSpell(sim, team, i);
                    card.Ability.SetSimForSpellHack(card, sim);
                    card.Ability.SetReadyTimer(sim.CurrentGameTime);
                }
            }
        }

        /// <summary>
        /// Starts the battle with the temple level's initial mana.
        /// </summary>
        public void InitPowerPoints()
        {
            CurrentPowerPoints = TempleLevelProto != null ? TempleLevelProto.ManaInitialValue : FixedPointNumber.Zero;
        }

        /// <summary>
        /// Adds (or with a negative amount takes) mana, held between zero and the maximum unless
        /// overflow is allowed; tells the UX of whole points gained.
        /// </summary>
        public void AddPowerPoints(FixedPointNumber amount, RTSBattleSim sim, bool allowOverflow)
        {
            FixedPointNumber before = CurrentPowerPoints;
            FixedPointNumber after = before + amount;
            if (!allowOverflow && after > MaxPowerPoints)
            {
                after = FixedPointNumber.Max(before, MaxPowerPoints);
            }

            if (after < FixedPointNumber.Zero)
            {
                after = FixedPointNumber.Zero;
            }

            CurrentPowerPoints = after;
            if (sim != null && (after.ToInt() != before.ToInt()))
            {
                sim.UxEventManaChangedEvent(after.ToInt() - before.ToInt());
            }
        }

        public RTSAbility GetAbilityForIdx(int index)
        {
            if (index < 0 || index >= BattleAbilities.Count || BattleAbilities[index] == null)
            {
                return null;
            }

            return BattleAbilities[index].Ability;
        }

        /// <summary>
        /// Whether the mana covers the card at index.
        /// </summary>
        public bool CanPayAbilityCost(int index)
        {
            return CanPayAbilityCost(GetAbilityForIdx(index));
        }

        public bool CanPayAbilityCost(RTSAbility ability)
        {
            return ability != null && ability.CanPayAbilityCost(CurrentPowerPoints);
        }

        public bool IsAbilityOnCooldown(int index, TimeSpan currentGameTime)
        {
            RTSAbility ability = GetAbilityForIdx(index);
            return ability != null && ability.IsAbilityOnCooldown(currentGameTime);
        }

        /// <summary>
        /// A copy with its own battle cards, for a battle or its summary.
        /// </summary>
        public RTSArmy Clone()
        {
            RTSArmy copy = new RTSArmy();
            copy.BattleDeck = new List<ProtoId>(BattleDeck);
            for (int i = 0; i < BattleAbilities.Count; i++)
            {
                copy.BattleAbilities.Add(BattleAbilities[i] != null ? BattleAbilities[i].Clone() : null);
            }

            copy.SharedFriendData = SharedFriendData;
            copy.BFID = BFID;
            copy.PlayerLevel = PlayerLevel;
            copy.TempleLevel = TempleLevel;
            copy.CurrentPowerPoints = CurrentPowerPoints;
            copy.mMaxPowerPoints = mMaxPowerPoints;
            return copy;
        }

        public void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            writer.Write(cVersion);
            writer.WriteCount(BattleDeck.Count);
            for (int i = 0; i < BattleDeck.Count; i++)
            {
                writer.Write(BattleDeck[i]);
            }

            writer.WriteCount(BattleAbilities.Count);
            for (int i = 0; i < BattleAbilities.Count; i++)
            {
                registry.Write(writer, BattleAbilities[i]);
            }

            registry.Write(writer, SharedFriendData);
            writer.Write(BFID);
            writer.Write7BitEncodedInt32(PlayerLevel);
            writer.Write7BitEncodedInt32(TempleLevel);
            writer.Write(CurrentPowerPoints);
        }

        public void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            reader.ReadVersion(cVersion);
            BattleDeck.Clear();
            int count = reader.ReadCount();
            for (int i = 0; i < count; i++)
            {
                BattleDeck.Add(reader.Read<ProtoId>());
            }

            BattleAbilities.Clear();
            count = reader.ReadCount();
            for (int i = 0; i < count; i++)
            {
                BattleAbilities.Add(registry.Read<BattleCardData>(reader));
            }

            SharedFriendData = registry.Read<RTSBuilderSim.SharedFriendData>(reader);
            BFID = reader.ReadInt64();
            PlayerLevel = reader.Read7BitEncodedInt32();
            TempleLevel = reader.Read7BitEncodedInt32();
            CurrentPowerPoints = reader.Read<FixedPointNumber>();
        }
    }
}
