/*
 * Defines a lightning damage effect that writes one extra fixed-point chance after the base effect
 * data, read back in the same place by Load. At runtime it produces a LightningDamageUnitEffect.
 */
using EVVONEX.Core.Math;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ProtoAbilityLightningDamageEffect : ProtoAbilityEffect
    {
        public FixedPointNumber SetOnLightningChance;

        public override void Save(BinaryWriter writer)
        {
            base.Save(writer);

            writer.Write(SetOnLightningChance);
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);

            SetOnLightningChance = reader.Read<FixedPointNumber>();
        }

        public override RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
        {
            return new LightningDamageUnitEffect(owner, this);
        }
    }
}
