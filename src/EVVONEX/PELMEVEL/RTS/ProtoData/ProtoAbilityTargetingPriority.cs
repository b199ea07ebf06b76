/*
 * Decides whether a unit may be targeted by an ability, using relation bits, a health cap, wall
 * and gate-house state, charm state and unit tags, and saves or loads those settings in binary.
 * PassesFilter tests these rules in a fixed order and returns at the first rule that decides the
 * result. It sets impossibleTarget to true for relation and tag rejections, and to false for
 * health, wall and charm outcomes. Save and Load must keep the same field order.
 */
using System.IO;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public struct ProtoAbilityTargetingPriority : IStreamSerializable
    {
        public BitVector32 RelationTypes;
        public BitVector64 Tags;
        public BitVector64 ExcludedTags;
        public FixedPointNumber PriorityAdjustment;
        public bool OnlyUncharmed;
        public FixedPointNumber MinHealth;
        public bool ClosedWall;

        /// <summary>
        /// Only the relation bits and required tags count here, so excluded tags, MinHealth and the
        /// flags alone still leave the filter empty.
        /// </summary>
        public bool IsEmpty { get { return RelationTypes.IsAllClear && Tags.IsAllClear; } }

        public bool PassesFilter(RelationType relation, BitVector64 unitTags, FixedPointNumber existingPriority, FixedPointNumber health, out bool impossibleTarget, RTSBattleObject battleObject)
        {
            bool isCharmed = false;
            if (battleObject != null)
            {
                isCharmed = battleObject.IsCharmed;
            }
            // The relation value is used as a bit index into RelationTypes.
            if (RelationTypes[(int)relation] == false)
            {
                impossibleTarget = true;
                return false;
            }
            // A MinHealth of zero turns this check off. Otherwise a target whose health is above
            // MinHealth is rejected: with MinHealth 50, health 60 fails and health 50 passes.
            if (MinHealth != FixedPointNumber.Zero
                && health > MinHealth)
            {
                impossibleTarget = false;
                return false;
            }
            if (ClosedWall)
            {
                // A wall or gate house with a known battle object skips the charm and tag checks.
                // It passes unless it is open and is not the simulation's flare attack target.
                if (unitTags[ProtoUnitTag.Wall] || unitTags[ProtoUnitTag.GateHouse])
                {
                    if (battleObject != null)
                    {
                        impossibleTarget = false;
                        //we don't check for IsWall here, because the Gate Houses also have Wall Tag
                        if (battleObject.IsWallOpen && battleObject != battleObject.mSimulation.FlareAttackTarget)
                        {
                            return false;
                        }
                        return true;
                    }
                }
            }
            if (OnlyUncharmed && isCharmed)
            {
                impossibleTarget = false;
                return false;
            }
            // From here on, every rejection reports impossibleTarget as true.
            impossibleTarget = true;
            if (Tags.IsAllClear && ExcludedTags.IsAllClear)
            {
                // With no tag rules, the unit passes only while existingPriority still equals the
                // initial target priority.
                return existingPriority == ProtoAbility.cInitialTargetPriority;
            }
            // An empty Tags set counts as met, so a filter with only ExcludedTags rejects just the
            // units that carry one of those tags.
            bool hasOneRequiredTag = (Tags.And(unitTags).IsNotZero || Tags.IsAllClear);
            bool hasExcludedTag = !(ExcludedTags.And(unitTags).Cardinality == 0);
            return hasOneRequiredTag && !hasExcludedTag;
        }

        public void Save(BinaryWriter writer)
        {
            // MinHealth is written before the two flags, which differs from the field order; Load
            // reads in this same order.
            writer.Write(RelationTypes);
            writer.Write(Tags);
            writer.Write(ExcludedTags);
            writer.Write(PriorityAdjustment);
            writer.Write(MinHealth);
            writer.Write(OnlyUncharmed);
            writer.Write(ClosedWall);
        }

        public void Load(BinaryReader reader)
        {
            RelationTypes = reader.Read<BitVector32>();
            Tags = reader.Read<BitVector64>();
            ExcludedTags = reader.Read<BitVector64>();
            PriorityAdjustment = reader.Read<FixedPointNumber>();
            MinHealth = reader.Read<FixedPointNumber>();
            OnlyUncharmed = reader.ReadBoolean();
            ClosedWall = reader.ReadBoolean();
        }
    }
}
