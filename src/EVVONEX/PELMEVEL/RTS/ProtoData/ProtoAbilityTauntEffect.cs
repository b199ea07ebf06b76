/*
 * Defines a taunt effect with a radius, a duration for affected victims and a unit tag bitset,
 * stored in that order after the base data. TauntDuration is derived from the base Duration and is
 * not serialized here. At runtime it produces an RTSTauntEffect.
 */
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using EVVONEX.Core.Time;
using System;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ProtoAbilityTauntEffect : ProtoAbilityEffect
    {
        public FixedPointNumber TauntRadius;
        /// <summary>
        /// Converts the base Duration to a fixed-point number on each read, so it always follows
        /// the base value.
        /// </summary>
        public FixedPointNumber TauntDuration => Duration.ToFixedPointNumber();
        public TimeSpan TauntVictimDuration;

        public BitVector64 UnitTags;

        public override void Save(BinaryWriter writer)
        {
            base.Save(writer);

            writer.Write(TauntRadius);
            writer.Write(TauntVictimDuration);
            writer.Write(UnitTags);
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);

            TauntRadius = reader.Read<FixedPointNumber>();
            TauntVictimDuration = reader.ReadTimeSpan();
            UnitTags = reader.Read<BitVector64>();
        }

        public override RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
        {
            return new RTSTauntEffect(owner, this);
        }
    }
}
