/*
 * A precondition that holds when a unit's hitpoint fraction lies inside an inclusive range. The
 * two range bounds are serialized after the type tag.
 */
using EVVONEX.Core.Math;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ProtoAbilityPreconditionHealth : ProtoAbilityPrecondition
    {
        /// <summary>
        /// The defaults 0 and 1 span the whole range, so an unconfigured instance passes any unit
        /// whose fraction falls within 0 to 1.
        /// </summary>
        public FixedPointNumber MinHealthPct = FixedPointNumber.Zero;
        public FixedPointNumber MaxHealthPct = FixedPointNumber.One;

        public override void Save(BinaryWriter writer)
        {
            base.Save(writer);

            writer.Write(MinHealthPct);
            writer.Write(MaxHealthPct);
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);

            MinHealthPct = reader.Read<FixedPointNumber>();
            MaxHealthPct = reader.Read<FixedPointNumber>();
        }

        public override bool PreconditionMet(RTSBattleObject unit, RTSBattleSim sim)
        {
            FixedPointNumber fraction = unit.HitpointsFraction;
            // Both bounds are inclusive. With Min 0.25 and Max 0.75, fractions of 0.25, 0.5 and
            // 0.75 pass, while 0.8 fails.
            return fraction >= MinHealthPct && fraction <= MaxHealthPct;
        }
    }
}
