/*
 * Defines a stat modification effect: which stat, how the amount applies, tag targeting, freeze
 * and max-HP flags, and a chance to apply. The fields are written and read in the same fixed order
 * after the base data, with enums encoded as 7-bit unsigned values. At runtime it produces a
 * UnitStatModEffect.
 */
using EVVONEX.Core;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ProtoAbilityStatModEffect : ProtoAbilityEffect
    {
        /// <summary>
        /// Defaults to the enum's count sentinel, so a real stat is expected to come from Load or
        /// from setup code.
        /// </summary>
        public UnitStatType StatType = UnitStatType.cMaxCount;
        public EffectRelativityType Relativity;
        public bool MaxOutHP = false;
        public BitVector64 UnitTags;
        public bool Freeze;

        /// <summary>
        /// Defaults to One, so the modifier applies unless a lower chance is configured.
        /// </summary>
        public FixedPointNumber StatModChance = FixedPointNumber.One;

        public override void Save(BinaryWriter writer)
        {
            base.Save(writer);

            writer.Write7BitEncodedUInt32((uint)StatType);
            writer.Write7BitEncodedUInt32((uint)Relativity);
            writer.Write(MaxOutHP);
            writer.Write(UnitTags);
            writer.Write(Freeze);
            writer.Write(StatModChance);
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);

            StatType = (UnitStatType)reader.Read7BitEncodedUInt32();
            Relativity = (EffectRelativityType)reader.Read7BitEncodedUInt32();
            MaxOutHP = reader.ReadBoolean();
            UnitTags = reader.Read<BitVector64>();
            Freeze = reader.ReadBoolean();
            StatModChance = reader.Read<FixedPointNumber>();
        }

        public override RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
        {
            return new UnitStatModEffect(owner, this);
        }
    }
}
