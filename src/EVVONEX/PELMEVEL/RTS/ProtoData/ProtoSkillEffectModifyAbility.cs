/*
 * Skill effect that adjusts one ability member, either minimum or maximum range, by a fixed-point
 * modifier.
 */
using System.IO;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using UnityEngine;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ProtoSkillEffectModifyAbility : ProtoSkillAbilityEffect
    {
        public MemberTarget Member;
        public FixedPointNumber MemberModifier;

        /// <summary>
        /// Each member is stored as its integer value, so reordering or inserting members changes
        /// how existing data loads.
        /// </summary>
        public enum MemberTarget
        {
            MinRange,
            MaxRange
        };

        public override void Save(BinaryWriter writer)
        {
            base.Save(writer);
            writer.WritePositiveInt32((int) Member);
            writer.Write(MemberModifier);
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);
            Member = (MemberTarget) reader.ReadPositiveInt32();
            MemberModifier = reader.Read<FixedPointNumber>();
        }
    }
}
