/*
 * Abstract base for skill effects whose EffectTarget is Unit. It adds no data, so its Save and
 * Load only pass through to ProtoSkillEffect.
 */
namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public abstract class ProtoSkillUnitEffect : ProtoSkillEffect
    {
        protected ProtoSkillUnitEffect()
        {
        }

        public override ProtoSkillEffectTarget EffectTarget { get { return ProtoSkillEffectTarget.Unit; } }

        public override void Save(System.IO.BinaryWriter writer)
        {
            base.Save(writer);
        }

        public override void Load(System.IO.BinaryReader reader)
        {
            base.Load(reader);
        }
    }
}
