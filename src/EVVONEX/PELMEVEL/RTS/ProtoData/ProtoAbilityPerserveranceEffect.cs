/*
 * Carries no data beyond the base effect. Save and Load only call the base, and
 * CreateRuntimeEffect wraps this proto in a PerserveranceEffect.
 */
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ProtoAbilityPerserveranceEffect : ProtoAbilityEffect
    {
        public override void Save(BinaryWriter writer)
        {
            base.Save(writer);
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);
        }

        public override RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
        {
            return new PerserveranceEffect(owner, this);
        }
    }
}
