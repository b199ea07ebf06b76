/*
 * Unit skill effect that holds one bonus multiplier for receiving damage the first time, stored
 * after the base effect fields.
 */
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ProtoSkillEffectUnitSetFirstReceiveDamageBonus : ProtoSkillUnitEffect
    {
        public FixedPointNumber BonusMultiplier;

        public ProtoSkillEffectUnitSetFirstReceiveDamageBonus()
        {
        }

        public override void Save(System.IO.BinaryWriter writer)
        {
            base.Save(writer);

            writer.Write(BonusMultiplier);
        }

        public override void Load(System.IO.BinaryReader reader)
        {
            base.Load(reader);

            BonusMultiplier = reader.Read<FixedPointNumber>();
        }
    }
}
