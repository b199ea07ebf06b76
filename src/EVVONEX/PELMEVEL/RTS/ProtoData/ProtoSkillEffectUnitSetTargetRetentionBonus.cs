/*
 * Unit skill effect that holds target retention bonus data. A positive hit count that activates it
 * and a work speed modifier are stored in that order after the base fields.
 */
namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ProtoSkillEffectUnitSetTargetRetentionBonus : ProtoSkillUnitEffect
    {
        public UnitTargetRetentionBonusData Bonus;

        public ProtoSkillEffectUnitSetTargetRetentionBonus()
        {
        }

        public override void Save(System.IO.BinaryWriter writer)
        {
            base.Save(writer);

            writer.WritePositiveInt32(Bonus.ActivationHitCount);
            writer.Write(Bonus.WorkSpeedModifier);
        }

        public override void Load(System.IO.BinaryReader reader)
        {
            base.Load(reader);

            Bonus.ActivationHitCount = reader.ReadPositiveInt32();
            Bonus.WorkSpeedModifier = reader.Read<EVVONEX.Core.Math.FixedPointNumber>();
        }
    }
}
