/*
 * Defines the serialized settings for a kill-unit effect. The required health fraction is an alias
 * for the base Amount, so only the excluded tag bitset is written after the base data.
 */
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ProtoAbilityKillUnitEffect : ProtoAbilityEffect
    {
        /// <summary>
        /// Reads and writes the base Amount directly, so the base Save and Load already persist it.
        /// </summary>
        public FixedPointNumber TargetRequiredHealthRemainingFraction
        {
            get => Amount;
            set => Amount = value;
        }

        public BitVector64 ExcludedTags;

        public override void Save(BinaryWriter writer)
        {
            base.Save(writer);
            writer.Write(ExcludedTags);
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);
            ExcludedTags = reader.Read<BitVector64>();
        }

        public override RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
        {
            return new KillUnitEffect(owner, this);
        }
    }
}
