using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using System;
using System.Collections.Generic;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// The per-battle data the Sim needs to accomplish its battle Abilities
    /// This is only charge, cast count, and card reference
    /// The actual sim object still references the references core Card/Ability data
    /// This is used to represent each of the Deck Data cards each player brings in to this battle and their per battle mutable stats and data
    /// </summary>
    public sealed class BattleCardData : IRegisteredSerializable
    {
        /// <summary>
        /// Written and read back only from save version 3 onward; older data loads as false.
        /// </summary>
        public bool IsShared = false;
        public int TimesCast = 0;

        /// <summary>
        /// The durability of this card at the start of this battle.
        /// This holds the original value from which DurabilityLost is subtracted to get the current value
        /// </summary>
        public int StartOfBattleDurability = 0;

        /// <summary>
        /// The amount of Durability spent this battle.
        /// </summary>
        public int DurabilityLost = 0;
        /// <summary>
        /// Created eagerly by the card constructors so Clone can always copy it; the property
        /// getter only builds it lazily after the parameterless constructor or Load.
        /// </summary>
        RTSAbility mAbility;

        /// <summary>
        /// Passive abilities added for this card during the battle
        /// </summary>
        public List<RTSAbility> PassiveAbilities;

        /// <summary>
        /// Reference to our server card. The only place we should get the instance GUID for this card
        /// </summary>
        public RuntimeCardReference Card = RuntimeCardReference.Null;

        #region Obsolete

        /// <summary>
        /// Filled only when loading version 2 data and never written by Save.
        /// </summary>
        public int CardInventoryIndex_OLD = -1;

        #endregion //Obsolete

        #region Constructor


        public BattleCardData()
        {
        }

        public BattleCardData(RTSCardInstanceData cardData, bool isShared = false)
        {
            Card = new RuntimeCardReference(cardData);
            // Only this constructor takes durability from the card; the RuntimeCardReference
            // overload leaves it at 0, so a consumable built that way cannot be invoked until
            // durability is set.
            StartOfBattleDurability = cardData.Durability;

            IsShared = isShared;

            // Let us create the RTSAbility now instead of when we access it. This allows Cloning to work
            // without a lot of taking into account if we've actually touched this AbilityData before.
            mAbility = new RTSAbility(Card);
        }

        public BattleCardData(RuntimeCardReference card, bool isShared = false)
        {
            Card = card;
            IsShared = isShared;

            // Let us create the RTSAbility now instead of when we access it. This allows Cloning to work
            // without a lot of taking into account if we've actually touched this AbilityData before.
            mAbility = new RTSAbility(Card);
        }


        /// <summary>
        /// Copies the scalar state and clones the ability so the copy never shares a mutable
        /// RTSAbility with the source. PassiveAbilities is not copied, so a clone starts with none.
        /// </summary>
        private BattleCardData(BattleCardData other)
        {
            // Keep this info
            Card = other.Card;
            // Always clone or we could get races
            mAbility = other.Ability.Clone();

            IsShared = other.IsShared;

            // clone these
            TimesCast = other.TimesCast;

            StartOfBattleDurability = other.StartOfBattleDurability;
            DurabilityLost = other.DurabilityLost;
        }

        #endregion

        #region Public Methods

        public RTSAbility Ability
        {
            get
            {
                if (mAbility == null)
                    mAbility = new RTSAbility(Card);

                return mAbility;
            }
        }

        public BattleCardData Clone()
        {
            var nd = new BattleCardData(this);

            return nd;
        }


        public AbilityCanInvokeResult CanInvoke(RTSBattleSim sim, RTSEffectArgs args)
        {
            AbilityCanInvokeResult result = Ability.CanInvoke(sim, args);

            // Consumables are also blocked when remaining durability (start minus lost) is zero or
            // less. A card starting at 3 with 3 lost returns Failure even if the ability itself
            // could invoke.
            if (result != AbilityCanInvokeResult.Failure && Ability.ProtoCard.IsConsumable)
            {
                if ((StartOfBattleDurability - DurabilityLost) <= 0)
                    return AbilityCanInvokeResult.Failure;
            }

            return result;
        }

        public RTSAbility AddPassiveAbility(RTSBattleSim sim, ProtoAbility protoAbility)
        {
            if (PassiveAbilities == null)
                PassiveAbilities = new List<RTSAbility>(); // at the moment at most one per ProtoAbility, so we should never get huge

            RTSAbility ability = RTSAbility.ForSpellPassiveAbility(sim, Card, protoAbility);
            // The passive's handle index is its position in the list, so entries must never be
            // removed or reordered, or the handles and GetPassiveAbility would no longer agree.
            ability.Handle = RTSAbilityHandle.FromSpell(sim, Ability.Handle.Team, Ability.Handle.Index, PassiveAbilities.Count);

            PassiveAbilities.Add(ability);

            return ability;
        }

        public RTSAbility GetPassiveAbility(int index)
        {
            // Null, negative or out-of-range indexes assert and return null, so callers must
            // handle null.
            if (PassiveAbilities == null || index < 0 || index >= PassiveAbilities.Count)
            {
                BFDebug.Assert("Tried requesting invalid passive ability index #{0} on {1}", index, Card);
                return null;
            }

            return PassiveAbilities[index];
        }

        #endregion Public Methods

        /// <summary>
        /// The hash covers the card reference and the per-battle counters. IsShared and the ability
        /// objects are not part of it.
        /// </summary>
        public override int GetHashCode()
        {
            int code = Card.GetHashCode();
            code = (code * 19) + TimesCast;
            code = (code * 19) + StartOfBattleDurability;
            code = (code * 19) + DurabilityLost;
            return code;
        }

        #region Serialization

        const ushort cVersion = 3;

        public void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            // Field order must match Load exactly. Any change to the layout needs a cVersion bump
            // and a matching branch in Load.
            writer.Write(cVersion);
            writer.Write(Card);
            writer.WritePositiveInt32(TimesCast);

            writer.WritePositiveInt32(StartOfBattleDurability);
            writer.WritePositiveInt32(DurabilityLost);
            writer.Write(IsShared);
        }

        public void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            // Version 1 is rejected outright. Version 2 carries an extra inventory index after
            // Card, and version 3 drops it and adds IsShared at the end.
            ushort version = reader.ReadVersion(cVersion);

            /////// Attempt to handle safely updating old data

            if (version == 1)
            {
                throw new InvalidDataException("version 1 not supported");
            }

            /////// Load from the nice and pretty new data that can now live forever

            if (version >= 2) // 2019-11-08
            {
                Card = reader.Read<RuntimeCardReference>();

                if (version < 3)
                {
                    CardInventoryIndex_OLD = reader.ReadNoneOrPositiveInt32();
                }

                TimesCast = reader.ReadPositiveInt32();

                StartOfBattleDurability = reader.ReadPositiveInt32();
                DurabilityLost = reader.ReadPositiveInt32();
            }
            if (version >= 3)
            {
                IsShared = reader.ReadBoolean();
            }
        }
        #endregion Serialization
    }
}
