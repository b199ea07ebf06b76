using System;
using System.Collections.Generic;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Names an ability in a battle without holding it, so commands and replays can carry it: a
    /// team's spell card (Index into the team's battle cards, SpellPassiveIndex into that card's
    /// passive abilities or -1 for the card's own ability), a unit's ability (Index is the unit's
    /// instance id, SpellPassiveIndex the ability's index on it) or the team's god.
    /// </summary>
    public struct RTSAbilityHandle : IStreamSerializable, IEquatable<RTSAbilityHandle>
    {
        private const byte cVersion = 1;

        public RTSAbilityHandleTarget Target;
        public Team Team;
        public int Index;
        public int SpellPassiveIndex;

        public static RTSAbilityHandle Null
        {
            get
            {
                RTSAbilityHandle handle = new RTSAbilityHandle();
                handle.Target = RTSAbilityHandleTarget.Invalid;
                handle.Team = Team.None;
                handle.Index = -1;
                handle.SpellPassiveIndex = -1;
                return handle;
            }
        }

        public bool IsNull
        {
            get { return Target == RTSAbilityHandleTarget.Invalid; }
        }

        /// <summary>
        /// A team's spell card at index, or (passiveIndex >= 0) one of its passive abilities.
        /// </summary>
        public static RTSAbilityHandle FromSpell(RTSBattleSim sim, Team team, int index, int passiveIndex = -1)
        {
            RTSAbilityHandle handle = Null;
            handle.Target = RTSAbilityHandleTarget.Spell;
            handle.Team = team;
            handle.Index = index;
            handle.SpellPassiveIndex = passiveIndex;
            return handle;
        }

        /// <summary>
        /// All the spell cards of a team; enumerate them with GetAbilities.
        /// </summary>
        public static RTSAbilityHandle ForAllSpells(RTSBattleSim sim, Team team)
        {
            RTSAbilityHandle handle = FromSpell(sim, team, -1);
            return handle;
        }

        /// <summary>
        /// The abilities the handle names: every card of the team for ForAllSpells, else the one.
        /// </summary>
        public IEnumerator<RTSAbility> GetAbilities(RTSBattleSim sim)
        {
            if (Target == RTSAbilityHandleTarget.Spell && Index < 0)
            {
                IList<BattleCardData> cards = sim.GetBattleCards(Team);
                for (int i = 0; i < cards.Count; i++)
                {
                    if (cards[i] != null && cards[i].Ability != null)
                    {
                        yield return cards[i].Ability;
                    }
                }

                yield break;
            }

            RTSAbility ability = GetAbility(sim);
            if (ability != null)
            {
                yield return ability;
            }
        }

        /// <summary>
        /// The battle card of a spell handle, or null.
        /// </summary>
        public BattleCardData GetBattleCard(RTSBattleSim sim)
        {
            if (Target != RTSAbilityHandleTarget.Spell || sim == null)
            {
                return null;
            }

            IList<BattleCardData> cards = sim.GetBattleCards(Team);
            if (cards == null || Index < 0 || Index >= cards.Count)
            {
                return null;
            }

            return cards[Index];
        }

        /// <summary>
        /// The ability the handle names, or null when it no longer exists.
        /// </summary>
        public RTSAbility GetAbility(RTSBattleSim sim)
        {
            switch (Target)
            {
                case RTSAbilityHandleTarget.Spell:
                    BattleCardData card = GetBattleCard(sim);
                    if (card == null)
                    {
                        return null;
                    }

                    return SpellPassiveIndex < 0 ? card.Ability : card.GetPassiveAbility(SpellPassiveIndex);
                case RTSAbilityHandleTarget.Unit:
                    RTSBattleObject unit = sim.InstanceTable.GetUnitIfAlive(Index);
                    if (unit == null || SpellPassiveIndex < 0 || SpellPassiveIndex >= unit.Abilities.Count)
                    {
                        return null;
                    }

                    return unit.Abilities[SpellPassiveIndex];
                case RTSAbilityHandleTarget.God:
                    return sim.GetGodAbility(Team);
            }

            return null;
        }

        /// <summary>
        /// The passive abilities added to the spell card this handle names (empty for others).
        /// </summary>
        public List<RTSAbility> GetSpellPassiveAbilities(RTSBattleSim sim)
        {
            BattleCardData card = GetBattleCard(sim);
            if (card == null || card.PassiveAbilities == null)
            {
                return new List<RTSAbility>();
            }

            return card.PassiveAbilities;
        }

        public bool Equals(RTSAbilityHandle other)
        {
            return Target == other.Target && Team == other.Team && Index == other.Index && SpellPassiveIndex == other.SpellPassiveIndex;
        }

        public override bool Equals(object obj)
        {
            return obj is RTSAbilityHandle && Equals((RTSAbilityHandle)obj);
        }

        public override int GetHashCode()
        {
            return ((int)Target * 397) ^ ((int)Team * 31) ^ (Index * 17) ^ SpellPassiveIndex;
        }

        public static bool operator ==(RTSAbilityHandle a, RTSAbilityHandle b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(RTSAbilityHandle a, RTSAbilityHandle b)
        {
            return !a.Equals(b);
        }

        public override string ToString()
        {
            return string.Format("[{0} {1} #{2}/{3}]", Target, Team, Index, SpellPassiveIndex);
        }

        public void Save(BinaryWriter writer)
        {
            writer.Write(cVersion);
            writer.Write((byte)Target);
            writer.Write((sbyte)Team);
            writer.Write7BitEncodedInt32(Index);
            writer.Write7BitEncodedInt32(SpellPassiveIndex);
        }

        public void Load(BinaryReader reader)
        {
            reader.ReadByte();
            Target = (RTSAbilityHandleTarget)reader.ReadByte();
            Team = (Team)reader.ReadSByte();
            Index = reader.Read7BitEncodedInt32();
            SpellPassiveIndex = reader.Read7BitEncodedInt32();
        }
    }
}
