/*
 * Defines an area-scaling effect that appends one fixed-point radius scale to the base effect
 * data. At runtime it produces an AbilityScaleAOEEffect.
 */
using EVVONEX.Core.Math;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ProtoAbilityScaleAOEEffect : ProtoAbilityEffect
    {
        public FixedPointNumber ScaleRadius;

        public override void Save(BinaryWriter writer)
        {
            base.Save(writer);
            writer.Write(ScaleRadius);
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);
            ScaleRadius = reader.Read<FixedPointNumber>(ScaleRadius);
        }

        public override RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
        {
            return new AbilityScaleAOEEffect(owner, this);
        }
    }
}
