/*
 * Defines the serialized settings for a meteor shower effect: a duration range, a meteor UX proto
 * id, a meteor count range and a cast time per meteor. Save and Load walk these fields in the same
 * fixed order after the base data, and an RTSMeteorShowerEffect is created at runtime.
 */
using EVVONEX.Core.Math;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ProtoAbilityMeteorShowerEffect : ProtoAbilityEffect
    {
        public FixedPointNumber DurationMin;
        public FixedPointNumber DurationMax;
        public ProtoId MeteorUX;

        public int MeteorMinCount;
        public int MeteorMaxCount;
        public FixedPointNumber MeteorCastTime;

        public override void Save(BinaryWriter writer)
        {
            base.Save(writer);

            writer.Write(DurationMin);
            writer.Write(DurationMax);
            writer.Write(MeteorUX);

            // The counts go through the positive-int encoding, so both Save and Load must keep
            // that helper pair in step.
            writer.WritePositiveInt32(MeteorMinCount);
            writer.WritePositiveInt32(MeteorMaxCount);
            writer.Write(MeteorCastTime);
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);

            DurationMin = reader.Read<FixedPointNumber>();
            DurationMax = reader.Read<FixedPointNumber>();
            MeteorUX = reader.Read<ProtoId>();

            MeteorMinCount = reader.ReadPositiveInt32();
            MeteorMaxCount = reader.ReadPositiveInt32();
            MeteorCastTime = reader.Read<FixedPointNumber>();
        }

        public override RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
        {
            return new RTSMeteorShowerEffect(owner, this);
        }
    }
}
