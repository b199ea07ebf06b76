/*
 * Unit skill effect that turns on one unit property, chosen by Property. Only the data for that
 * property follows the property code in the stream: a damage-over-time type, a stat type with a
 * minimum, or a stun immunity type. Other properties store nothing more. Fields the chosen
 * property does not use keep their defaults after Load.
 */
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ProtoSkillEffectUnitEnableProperty : ProtoSkillUnitEffect
    {
        public UnitSkillPropertyType Property;

        // property Data
        public DamageOverTimeType CannotTakeDotType = DamageOverTimeType.cMaxCount;
        public StunEffectType StunTypeImmunity = StunEffectType.cMaxCount;
        public UnitStatType StatType = UnitStatType.cMaxCount;
        public FixedPointNumber StatMinimum = FixedPointNumber.MinValue;

        public ProtoSkillEffectUnitEnableProperty()
        {
        }

        public override void Save(System.IO.BinaryWriter writer)
        {
            base.Save(writer);
            writer.WritePositiveInt32((int)Property);
            // Save and Load must switch on the same cases. Example: SetUnitStatModLimits writes
            // the stat type and then the minimum, while a property with no case writes only its
            // code.
            switch (Property)
            {
                case UnitSkillPropertyType.CannotTakeDamageOverTime:
                    writer.WriteNoneOrPositiveInt32((int)CannotTakeDotType);
                    break;
                case UnitSkillPropertyType.SetUnitStatModLimits:
                    // The stat type is narrowed to a byte before writing, so only values from 0 to
                    // 255 round-trip; Load casts back through byte.
                    writer.WritePositiveInt32((byte)StatType);
                    writer.Write(StatMinimum);
                    break;
                case UnitSkillPropertyType.StunEffectImmunity:
                    writer.WriteNoneOrPositiveInt32((int)StunTypeImmunity);
                    break;
                default:
                    break;
            }
        }

        public override void Load(System.IO.BinaryReader reader)
        {
            base.Load(reader);
            Property = (UnitSkillPropertyType)reader.ReadPositiveInt32();
            switch (Property)
            {
                case UnitSkillPropertyType.CannotTakeDamageOverTime:
                    CannotTakeDotType = (DamageOverTimeType)reader.ReadNoneOrPositiveInt32();
                    break;
                case UnitSkillPropertyType.SetUnitStatModLimits:
                    StatType = (UnitStatType)(byte)reader.ReadPositiveInt32();
                    StatMinimum = reader.Read<FixedPointNumber>();
                    break;
                case UnitSkillPropertyType.StunEffectImmunity:
                    StunTypeImmunity = (StunEffectType)reader.ReadNoneOrPositiveInt32();
                    break;
                default:
                    break;
            }

        }
    }
}
