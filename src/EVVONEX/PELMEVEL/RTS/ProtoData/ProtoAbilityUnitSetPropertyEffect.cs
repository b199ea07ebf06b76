/*
 * Defines an effect that sets a single unit property, chosen from UnitSetPropertyType and stored
 * as a 7-bit unsigned value after the base data. At runtime it produces a UnitSetPropertyEffect.
 */
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ProtoAbilityUnitSetPropertyEffect : ProtoAbilityEffect
    {
        /// <summary>
        /// Defaults to the count sentinel until Load or setup code assigns a real property.
        /// </summary>
        public UnitSetPropertyType Property = UnitSetPropertyType.cMaxCount;

        public override void Save(BinaryWriter writer)
        {
            base.Save(writer);

            writer.Write7BitEncodedUInt32((uint)Property);
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);

            Property = (UnitSetPropertyType)reader.Read7BitEncodedUInt32();
        }

        public override RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
        {
            return new UnitSetPropertyEffect(owner, this);
        }
    }
}
