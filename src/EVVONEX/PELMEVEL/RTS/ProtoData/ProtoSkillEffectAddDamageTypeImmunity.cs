/*
 * Unit skill effect that carries one damage type id, which grants immunity; the id is stored after
 * the base fields.
 */
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ProtoSkillEffectAddDamageTypeImmunity : ProtoSkillUnitEffect
    {
        public ProtoId DamageTypeId = ProtoId.Null;

        public ProtoSkillEffectAddDamageTypeImmunity()
        {
        }

        public override void Save(System.IO.BinaryWriter writer)
        {
            base.Save(writer);
            writer.Write(DamageTypeId);
        }

        public override void Load(System.IO.BinaryReader reader)
        {
            base.Load(reader);
            DamageTypeId = reader.Read<ProtoId>();
        }
    }
}
