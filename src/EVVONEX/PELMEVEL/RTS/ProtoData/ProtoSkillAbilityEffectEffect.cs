/*
 * Base for skill effects that target ability effects. A null AbilityId or an AbilityEffectIndex of
 * -1 widens the target to every ability or every effect. Save and Load handle these two fields in
 * the same order after the base data.
 */
using System.IO;
using EVVONEX.PELMEVEL.RTS;
using UnityEngine;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public abstract class ProtoSkillAbilityEffectEffect : ProtoSkillEffect
    {
        public ProtoId AbilityId = ProtoId.Null;
        public int AbilityEffectIndex = -1;

        public override ProtoSkillEffectTarget EffectTarget
        {
            get { return ProtoSkillEffectTarget.AbilityEffect; }
        }

        public bool AppliesToAllAbilities
        {
            get { return AbilityId.IsNull; }
        }

        public bool AppliesToAllEffects
        {
            // -1 is the "none" value that WriteNoneOrPositiveInt32 and ReadNoneOrPositiveInt32
            // carry through the stream.
            get { return AbilityEffectIndex == -1; }
        }

        public override void Save(BinaryWriter writer)
        {
            base.Save(writer);
            writer.Write(AbilityId);
            writer.WriteNoneOrPositiveInt32(AbilityEffectIndex);
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);
            AbilityId = reader.Read(default(ProtoId));
            AbilityEffectIndex = reader.ReadNoneOrPositiveInt32();
        }
    }
}
