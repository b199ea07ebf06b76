/*
 * Card skill effect that carries one damage type id, written and read after the base effect
 * fields.
 */
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ProtoSkillEffectAddDamageType : ProtoSkillCardEffect
    {
        public ProtoId DamageTypeId = ProtoId.Null;

        public ProtoSkillEffectAddDamageType()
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
