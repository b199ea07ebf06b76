/*
 * Defines a stun effect with a stun type, a shatter flag and an HP percentage used for instant
 * stone kills. These follow the base data in the order Save writes them, and a StunUnitEffect is
 * created at runtime.
 */
using EVVONEX.Core.Math;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ProtoAbilityStunEffect : ProtoAbilityEffect
    {
        public StunEffectType StunType;
        public bool TargetsCanBeShattered;
        public FixedPointNumber InstantStoneKillHPPercent = FixedPointNumber.Zero;

        public override void Save(BinaryWriter writer)
        {
            base.Save(writer);

            // The enum is cast to int and stored with the positive-int encoding, and Load casts it
            // back the same way.
            writer.WritePositiveInt32((int)StunType);
            writer.Write(TargetsCanBeShattered);
            writer.Write(InstantStoneKillHPPercent);
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);

            StunType = (StunEffectType)reader.ReadPositiveInt32();
            TargetsCanBeShattered = reader.ReadBoolean();
            InstantStoneKillHPPercent = reader.Read<FixedPointNumber>();
        }

        public override RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
        {
            return new StunUnitEffect(owner, this);
        }
    }
}
