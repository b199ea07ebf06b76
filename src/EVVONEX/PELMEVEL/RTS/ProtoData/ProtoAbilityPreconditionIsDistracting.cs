/*
 * A precondition that holds when the unit's IsDistractingUnits flag equals mValue. It serializes
 * nothing beyond the type tag.
 */
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ProtoAbilityPreconditionIsDistracting : ProtoAbilityPrecondition
    {
        private bool mValue;

        public override void Save(BinaryWriter writer)
        {
            base.Save(writer);
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);
        }

        public override bool PreconditionMet(RTSBattleObject unit, RTSBattleSim sim)
        {
            if (unit.IsDistractingUnits == mValue)
                return true;
            return false;
        }
    }
}
