/*
 * Abstract root of skill effect data. Every subtype shares a type code, a parent skill id and an
 * effect index, and factories map a ProtoSkillEffectType to a concrete subclass. Reading is done
 * in two steps: Create(reader) reads the type code and builds the instance, then Load must be
 * called on that instance to read the base fields and the subclass's own fields. Save writes the
 * type code first, followed by the same fields, so reading mirrors writing.
 */
namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public abstract class ProtoSkillEffect : IStreamSerializable
    {
        /// <summary>
        /// The effect type
        /// </summary>
        public ProtoSkillEffectType EffectType = ProtoSkillEffectType.None;

        /// <summary>
        /// ParentLevelIndex is neither written nor read by Save and Load, so after loading it keeps
        /// its initial value of -1 unless code elsewhere sets it.
        /// </summary>
        public ProtoId ParentSkillId = ProtoId.Null;
        public int ParentLevelIndex = -1;
        public int EffectIndex = -1;

        protected ProtoSkillEffect()
        {

        }

        /// <summary>
        /// Static creator func
        /// </summary>
        public static ProtoSkillEffect Create(ProtoSkillEffectType type)
        {
            switch (type)
            {
                case ProtoSkillEffectType.AddDamageType:
                    return new ProtoSkillEffectAddDamageType();
                case ProtoSkillEffectType.ModifyDamageKeywordModifier:
                    return new ProtoSkillEffectModifyDamageKeywordModifier();
                case ProtoSkillEffectType.SetWorkOutputBonus:
                    return new ProtoSkillEffectSetWorkOutputBonus();
                case ProtoSkillEffectType.AddAbility:
                    return new ProtoSkillEffectAddAbility();
                case ProtoSkillEffectType.AddDamageTypeImmunity:
                    return new ProtoSkillEffectAddDamageTypeImmunity();
                case ProtoSkillEffectType.ModifyDamageTypeResistance:
                    return new ProtoSkillEffectModifyDamageTypeResistance();
                case ProtoSkillEffectType.EnableProperty:
                    return new ProtoSkillEffectUnitEnableProperty();
                case ProtoSkillEffectType.SetChargingBonus:
                    return new ProtoSkillEffectUnitSetChargingBonus();
                case ProtoSkillEffectType.SetFirstAttackBonus:
                    return new ProtoSkillEffectUnitSetFirstAttackBonus();
                case ProtoSkillEffectType.SetFirstReceiveDamageBonus:
                    return new ProtoSkillEffectUnitSetFirstReceiveDamageBonus();
                case ProtoSkillEffectType.SetTargetRetentionBonus:
                    return new ProtoSkillEffectUnitSetTargetRetentionBonus();
                case ProtoSkillEffectType.SetAlliedUnitPropertyBonus:
                    return new ProtoSkillEffectUnitSetAlliedUnitPropertyBonus();
                case ProtoSkillEffectType.ModifyAbility:
                    return new ProtoSkillEffectModifyAbility();
                case ProtoSkillEffectType.CopyAbilityEffects:
                    return new ProtoSkillEffectCopyAbilityEffects();
                case ProtoSkillEffectType.ModifyAbilityEffect:
                    return new ProtoSkillEffectModifyAbilityEffect();
                default:
                    BFDebug.Assert("Need to add case for EffectType {0} in Create", type);
                    return null;
            }

        }

        /// <summary>
        /// Static creator func
        /// </summary>
        public static ProtoSkillEffect Create(System.IO.BinaryReader reader)
        {
            // Reads the type code that Save writes first; Load does not read it again, so Load
            // must be called after this method to pick up the remaining fields.
            ProtoSkillEffectType effectType = (ProtoSkillEffectType)reader.ReadNoneOrPositiveInt32();

            ProtoSkillEffect newEffect = Create(effectType);
            // Create(type) does not set EffectType, so it is assigned here from the code that was
            // read.
            newEffect.EffectType = effectType;

            return newEffect;
        }

        public virtual void Save(System.IO.BinaryWriter writer)
        {
            // Written in None-or-positive form because EffectType defaults to None; the base Load
            // skips this value, since Create(reader) has already read it.
            writer.WriteNoneOrPositiveInt32((int)EffectType);
            writer.Write(ParentSkillId);
            writer.WritePositiveInt32(EffectIndex);
        }

        public virtual void Load(System.IO.BinaryReader reader)
        {
            ParentSkillId = reader.Read<ProtoId>();
            EffectIndex = reader.ReadPositiveInt32();

        }

        /// <summary>
        /// Card and unit effects, and the ability subtype, each return a fixed target value.
        /// </summary>
        public abstract ProtoSkillEffectTarget EffectTarget { get; }
    }
}
