/*
 * Unit skill effect that holds a team-wide bonus: a bonus type, the target unit tags and a value.
 * They are stored after the base fields in that order.
 */
namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ProtoSkillEffectUnitSetAlliedUnitPropertyBonus : ProtoSkillUnitEffect
    {
        public UnitTeamGlobalBonusData Bonus;

        public ProtoSkillEffectUnitSetAlliedUnitPropertyBonus()
        {
        }

        public override void Save(System.IO.BinaryWriter writer)
        {
            base.Save(writer);

            // The bonus type is written as a positive integer and cast back to
            // UnitTeamGlobalBonusType in Load.
            writer.WritePositiveInt32((int)Bonus.Type);
            writer.Write(Bonus.TargetUnitTags);
            writer.Write(Bonus.Value);
        }

        public override void Load(System.IO.BinaryReader reader)
        {
            base.Load(reader);

            Bonus.Type = (UnitTeamGlobalBonusType)reader.ReadPositiveInt32();
            Bonus.TargetUnitTags = reader.Read<UnitTagsData>();
            Bonus.Value = reader.Read<EVVONEX.Core.Math.FixedPointNumber>();
        }
    }
}
