/*
 * Card skill effect that holds work output bonus data; only the modifier fraction and the required
 * remaining-health fraction are written and read, in that order.
 */
namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ProtoSkillEffectSetWorkOutputBonus : ProtoSkillCardEffect
    {
        public CardWorkOutputBonusData Bonus;

        public ProtoSkillEffectSetWorkOutputBonus()
        {
        }

        public override void Save(System.IO.BinaryWriter writer)
        {
            base.Save(writer);

            writer.Write(Bonus.ModifierFraction);
            writer.Write(Bonus.TargetRequiredHealthRemainingFraction);

        }

        public override void Load(System.IO.BinaryReader reader)
        {
            base.Load(reader);

            Bonus.ModifierFraction = reader.Read<EVVONEX.Core.Math.FixedPointNumber>();
            Bonus.TargetRequiredHealthRemainingFraction = reader.Read<EVVONEX.Core.Math.FixedPointNumber>();
        }
    }
}
