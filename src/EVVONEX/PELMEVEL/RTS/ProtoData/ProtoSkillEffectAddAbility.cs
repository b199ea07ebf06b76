/*
 * Card skill effect that adds an ability, with optional trigger and chance overrides. A bool flag
 * in the stream tells whether a chance value follows.
 */
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ProtoSkillEffectAddAbility : ProtoSkillCardEffect
    {
        public ProtoId AbilityId = ProtoId.Null;

        public BitVector32 OverrideTriggers = default(BitVector32);

        /// <summary>
        /// NegativeOne means no override; HasOverrideChance is true only for a positive value.
        /// </summary>
        public FixedPointNumber OverrideChance = FixedPointNumber.NegativeOne;

        public ProtoSkillEffectAddAbility()
        {
        }

        public bool HasOverrideTriggers { get { return OverrideTriggers.IsNotZero; } }
        public bool HasOverrideChance { get { return OverrideChance.IsPositive; } }

        public override void Save(System.IO.BinaryWriter writer)
        {
            base.Save(writer);

            writer.Write(AbilityId);
            writer.Write(OverrideTriggers);

            // A zero or negative chance writes false and no value, so after Load OverrideChance
            // stays NegativeOne. Example: a chance of 0 is read back as -1.
            writer.Write(HasOverrideChance);
            if (HasOverrideChance) writer.Write(OverrideChance);
        }

        public override void Load(System.IO.BinaryReader reader)
        {
            base.Load(reader);

            AbilityId = reader.Read<ProtoId>();
            OverrideTriggers = reader.Read<BitVector32>();
            if (reader.ReadBoolean())
                OverrideChance = reader.Read<FixedPointNumber>();
        }
    }
}
