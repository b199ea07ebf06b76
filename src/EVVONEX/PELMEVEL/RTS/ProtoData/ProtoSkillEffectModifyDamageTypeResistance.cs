/*
 * Unit skill effect that changes resistance to one damage type by a fraction and by an amount,
 * both zero by default. These are stored after the base fields in the order id, fraction, amount.
 */
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ProtoSkillEffectModifyDamageTypeResistance : ProtoSkillUnitEffect
    {
        public ProtoId DamageTypeId = ProtoId.Null;
        public FixedPointNumber ResistanceFraction = FixedPointNumber.Zero;
        public FixedPointNumber ResistanceAmount = FixedPointNumber.Zero;

        public ProtoSkillEffectModifyDamageTypeResistance()
        {
        }

        public override void Save(System.IO.BinaryWriter writer)
        {
            base.Save(writer);
            writer.Write(DamageTypeId);
            writer.Write(ResistanceFraction);
            writer.Write(ResistanceAmount);
        }

        public override void Load(System.IO.BinaryReader reader)
        {
            base.Load(reader);
            DamageTypeId = reader.Read<ProtoId>();
            ResistanceFraction = reader.Read<FixedPointNumber>();
            ResistanceAmount = reader.Read<FixedPointNumber>();
        }
    }
}
