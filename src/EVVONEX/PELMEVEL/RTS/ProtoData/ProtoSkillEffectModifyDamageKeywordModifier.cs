/*
 * Card skill effect that pairs a damage keyword id with an adjustment fraction. The stream stores
 * the id before the fraction, which is not the order the fields are declared in.
 */
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ProtoSkillEffectModifyDamageKeywordModifier : ProtoSkillCardEffect
    {
        public FixedPointNumber AdjustmentFraction;

        public ProtoId DamageKeywordId = ProtoId.Null;

        public ProtoSkillEffectModifyDamageKeywordModifier()
        {
        }

        public override void Save(System.IO.BinaryWriter writer)
        {
            base.Save(writer);
            // The keyword id is written first, and Load reads it first to match.
            writer.Write(DamageKeywordId);
            writer.Write(AdjustmentFraction);
        }

        public override void Load(System.IO.BinaryReader reader)
        {
            base.Load(reader);
            DamageKeywordId = reader.Read<ProtoId>();
            AdjustmentFraction = reader.Read<FixedPointNumber>();
        }
    }
}
