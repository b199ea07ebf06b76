using EVVONEX.Core.Math;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    /// <summary>
    /// Defines the serialized settings for a knockback effect: force, per-target chance, air speed
    /// with variance, and three flags. A KnockbackUnitEffect is created at runtime. Damage reuses
    /// the base Amount and is not written separately.
    /// </summary>
    public sealed class ProtoAbilityKnockbackEffect : ProtoAbilityEffect
    {
        public FixedPointNumber Damage => Amount;
        public FixedPointNumber Force;
        public FixedPointNumber PerTargetChance;
        public FixedPointNumber AirSpeed;
        public FixedPointNumber AirSpeedVariance;
        public bool ThrowUnit;
        public bool ThrowForward;
        public bool Cyclone;

        public override void Save(BinaryWriter writer)
        {
            base.Save(writer);

            writer.Write(Force);
            writer.Write(PerTargetChance);
            writer.Write(AirSpeed);
            writer.Write(AirSpeedVariance);
            // On disk the flags come in the order ThrowUnit, Cyclone, ThrowForward, not in
            // declaration order. Load reads them in that same order, so any change here must be
            // made in both places.
            writer.Write(ThrowUnit);
            writer.Write(Cyclone);
            writer.Write(ThrowForward);
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);

            Force = reader.Read<FixedPointNumber>();
            PerTargetChance = reader.Read<FixedPointNumber>();
            AirSpeed = reader.Read<FixedPointNumber>();
            AirSpeedVariance = reader.Read<FixedPointNumber>();
            ThrowUnit = reader.ReadBoolean();
            Cyclone = reader.ReadBoolean();
            ThrowForward = reader.ReadBoolean();
        }

        public override RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
        {
            return new KnockbackUnitEffect(owner, this);
        }
    }
}
