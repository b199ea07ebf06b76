/*
 * Defines the serialized settings for a hurricane ability effect, which add one unit id after the
 * base effect data and produce an RTSHurricaneEffect at runtime. A static helper builds the card
 * reference for the hurricane unit from the spell's card reference.
 */
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ProtoAbilityHurricaneEffect : ProtoAbilityEffect
    {
        public ProtoId mUnitId;

        /// <summary>
        /// Casts whatever proto mUnitId resolves to, so the id must name a ProtoUnit.
        /// </summary>
        public ProtoUnit Unit => (ProtoUnit)mUnitId.Proto;

        public override void Save(BinaryWriter writer)
        {
            base.Save(writer);

            writer.Write(mUnitId);
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);

            mUnitId = reader.Read<ProtoId>();
        }

        public override RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
        {
            return new RTSHurricaneEffect(owner, this);
        }

        /// <summary>
        /// If the spell card reference is null, this asserts and returns that same null reference.
        /// Otherwise it pairs the unit with the spell's card reference.
        /// </summary>
        public static RuntimeCardReference GetHurricaneUnitCard(ProtoUnit hurricaneUnit, RuntimeCardReference spellCardRef)
        {
            if (spellCardRef.IsNull)
            {
                BFDebug.Assert("spellCardRef.IsNotNull");
                return spellCardRef;
            }
            RuntimeCardReference result = new RuntimeCardReference(hurricaneUnit, spellCardRef);
            return result;
        }
    }
}
