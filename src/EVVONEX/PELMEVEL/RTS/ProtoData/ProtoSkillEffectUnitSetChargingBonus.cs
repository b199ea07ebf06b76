/*
 * Unit skill effect that holds charging bonus data. The activation distance, speed modifier and
 * work output modifier are stored in that order after the base fields.
 */
namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ProtoSkillEffectUnitSetChargingBonus : ProtoSkillUnitEffect
    {
        public UnitChargingBonusData Bonus;

        public ProtoSkillEffectUnitSetChargingBonus()
        {
        }

        public override void Save(System.IO.BinaryWriter writer)
        {
            base.Save(writer);

            writer.Write(Bonus.ActivationDistance);
            writer.Write(Bonus.SpeedModifier);
            writer.Write(Bonus.WorkOutputModifier);
        }

        public override void Load(System.IO.BinaryReader reader)
        {
            base.Load(reader);

            Bonus.ActivationDistance = reader.Read<EVVONEX.Core.Math.FixedPointNumber>();
            Bonus.SpeedModifier = reader.Read<EVVONEX.Core.Math.FixedPointNumber>();
            Bonus.WorkOutputModifier = reader.Read<EVVONEX.Core.Math.FixedPointNumber>();
        }
    }
}
