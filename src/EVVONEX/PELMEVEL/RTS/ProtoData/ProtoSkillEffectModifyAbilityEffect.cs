/*
 * Skill effect that changes one parameter of an ability effect. The value is stored either as a
 * TimeSpan or as an optional fixed-point number, and which one is chosen depends on the
 * parameter's type. Because of that, Save and Load handle Parameter before the value, and the two
 * methods must pick the same branch.
 */
using System;
using System.IO;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using UnityEngine;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ProtoSkillEffectModifyAbilityEffect : ProtoSkillAbilityEffectEffect
    {
        public ProtoAbilityEffectParameter Parameter = ProtoAbilityEffectParameter.cMaxCount; //identifies which parameter to modify
        public EffectRelativityType Relativity;
        public bool Invert;
        /// <summary>
        /// cUndefinedAmount is a sentinel meaning "no value set". The derived properties below test
        /// against it.
        /// </summary>
        public FixedPointNumber ValueAsFloat = ProtoAbilityEffect.cUndefinedAmount;
        public TimeSpan ValueAsTimeSpan;

        public bool HasValueAsFloat { get { return ValueAsFloat != ProtoAbilityEffect.cUndefinedAmount; } }
        /// <summary>
        /// Gives int.MinValue when unset, so an unset value stays distinguishable from any real
        /// value.
        /// </summary>
        public int ValueAsInt { get { return (HasValueAsFloat) ? ValueAsFloat.ToInt() : int.MinValue; } }
        /// <summary>
        /// False both when unset and when the value is zero.
        /// </summary>
        public bool ValueAsBoolean { get { return HasValueAsFloat && !ValueAsFloat.IsZero; } }

        public override void Save(BinaryWriter writer)
        {
            base.Save(writer);
            writer.Write7BitEncodedUInt32((uint) Parameter);
            // Relativity is narrowed to a byte before it is encoded, and Load reads it back
            // through a byte cast to match.
            writer.Write7BitEncodedUInt32((byte)Relativity);
            writer.Write(Invert);
            var paramType = Parameter.GetParameterType();
            switch (paramType)
            {
                // TimeSpan parameters write no presence flag, so their value is always present in
                // the stream.
                case ProtoAbilityEffectParameterType.TimeSpan:
                    writer.Write(ValueAsTimeSpan);
                    break;
                default:
                    // A presence flag is written first, and the number follows only when it is
                    // set. Load reads the flag to decide whether a number comes next.
                    writer.Write(HasValueAsFloat);
                    if (HasValueAsFloat) { writer.Write(ValueAsFloat); }

                    break;
            }
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);
            Parameter = (ProtoAbilityEffectParameter) reader.Read7BitEncodedUInt32();
            Relativity = (EffectRelativityType) (byte) reader.Read7BitEncodedUInt32();
            Invert = reader.ReadBoolean();
            var paramType = Parameter.GetParameterType();
            switch (paramType)
            {
                case ProtoAbilityEffectParameterType.TimeSpan:
                    ValueAsTimeSpan = reader.ReadTimeSpan();
                    break;
                default:
                    if (reader.ReadBoolean())
                    {
                        ValueAsFloat = reader.Read(new FixedPointNumber());
                    }
                    else { ValueAsFloat = ProtoAbilityEffect.cUndefinedAmount; }

                    break;
            }
        }
    }
}
