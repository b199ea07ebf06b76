/*
 * Instantly kills targets from the area query or the direct target. It skips units whose tags
 * overlap the excluded tags and, when the threshold is positive, units whose hit-point fraction is
 * above it. CacheCalculatedValues loads that threshold from the main effect amount, along with the
 * radius. Execute gathers targets and passes each through ShouldKillUnit before calling Kill with
 * the cast's source ID.
 */
using EVVONEX.Core.Math;
using EVVONEX.Core.Collections;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class KillUnitEffect : RTSBaseEffectWithQuery
    {
        /// <summary>
        /// Highest hit-point fraction a unit may have and still be killed; zero or less removes the
        /// health condition.
        /// </summary>
        public FixedPointNumber TargetRequiredHealthRemainingFraction;

        /// <summary>
        /// Any unit whose tags share a bit with this mask is spared.
        /// </summary>
        public BitVector64 mExcludedTags;

        public KillUnitEffect(RTSAbility                parentAbility,
                              ProtoData.ProtoAbilityKillUnitEffect protoEffect)
            : base(parentAbility, protoEffect)
        {
            ObjectQuery.ExcludeCannotTakeDamage = true;
            mExcludedTags = protoEffect.ExcludedTags;
        }

        public override void CacheCalculatedValues()
        {
            base.CacheCalculatedValues();

            TargetRequiredHealthRemainingFraction = GetMainEffectAmount();
            TargetRequiredHealthRemainingFraction =
                CalculateFinalValue(ProtoData.ProtoAbilityEffectParameter.Amount,
                                    TargetRequiredHealthRemainingFraction);

            Radius = Proto.Radius;
            Radius = CalculateFinalValue(ProtoData.ProtoAbilityEffectParameter.Radius, Radius);
        }

        protected override bool Execute(RTSBattleSim  sim,
                                        RTSEffectArgs args)
        {
            InstanceTable battleList = sim.InstanceTable;

            var targetUnitIDs = GetTargetUnitIdsContainer();

            // Radius is used without ScaleAOERange.
            if (Radius.IsGreaterThanZero)
            {
                FVector2 atPosition = GetCenterOfEffect(sim, args);

                PrepareQueryForInvoke(sim, args);

                if (!QueryGetObjectsInCells(sim, atPosition, Radius))
                {
                    return false;
                }
            }

            AddTargetToTargetUnitIdsContainer(sim, args);

            if (targetUnitIDs.Count == 0)
            {
                return false;
            }

            foreach (int currTarget in targetUnitIDs)
            {
                RTSBattleObject target = battleList.GetUnitByInstanceID(currTarget);

                if(!ShouldKillUnit(target))
                    continue;

                target.Kill(args.SourceId, false, this, false);
            }

            return true;
        }

        private bool ShouldKillUnit(RTSBattleObject unit)
        {
            // An ID that resolves to no unit is skipped rather than killed.
            if (unit == null)
                return false;

            // One shared bit is enough to spare a unit. For example, tags 0b0110 with excluded
            // 0b0100 give a nonzero AND.
            if (unit.ProtoUnit.Tags.And(mExcludedTags).IsNotZero)
                return false;

            if (TargetRequiredHealthRemainingFraction.IsGreaterThanZero)
            {
                FixedPointNumber healthFraction = unit.HitpointsFraction;
                // With a threshold of 0.25, a unit at 0.2 dies, a unit at 0.3 is spared, and a
                // unit at exactly 0.25 dies.
                if (healthFraction > TargetRequiredHealthRemainingFraction)
                    return false;
            }

            return true;
        }
    }
}
