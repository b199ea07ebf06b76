/*
 * Base for skill effects that target an ability. It adds one ability id, stored after the base
 * effect fields; a null id makes AppliesToAllAbilities true.
 */
namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public abstract class ProtoSkillAbilityEffect : ProtoSkillEffect
    {
        /// <summary>
        /// The ability id to modify. Null will modify all abilities.
        /// </summary>
        public ProtoId AbilityId = ProtoId.Null;

        protected ProtoSkillAbilityEffect()
        {
        }

        public override ProtoSkillEffectTarget EffectTarget { get { return ProtoSkillEffectTarget.Ability; } }
        public bool AppliesToAllAbilities { get { return AbilityId.IsNull; } }

        public override void Save(System.IO.BinaryWriter writer)
        {
            base.Save(writer);
            // Written after the base fields; Load reads it back at the same position.
            writer.Write(AbilityId);
        }

        public override void Load(System.IO.BinaryReader reader)
        {
            base.Load(reader);
            AbilityId = reader.Read<ProtoId>();
        }
    }
}
