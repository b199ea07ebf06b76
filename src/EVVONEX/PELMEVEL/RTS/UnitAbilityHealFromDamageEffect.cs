/*
 * Heals units by a share of the damage their source dealt. CacheCalculatedValues sets Radius and
 * the Amount multiplier, and Execute reads both. Execute finds the targets, either splits the
 * total among them or gives each the full total, and queues a pending heal and a presentation
 * event for each living target.
 */
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Heals the targets by the damage the source has dealt times the effect's amount, all of it
    /// to each target or spread evenly over them.
    /// </summary>
    public sealed class UnitAbilityHealFromDamageEffect : RTSBaseEffectWithQuery
    {
        private readonly ProtoAbilityHealFromDamageEffect mProtoHeal;
        public FixedPointNumber Amount;

        public UnitAbilityHealFromDamageEffect(RTSAbility parentAbility, ProtoAbilityHealFromDamageEffect protoEffect)
            : base(parentAbility, protoEffect)
        {
            mProtoHeal = protoEffect;
            // Keeps units that cannot be healed out of the area query's results.
            ObjectQuery.ExcludeCannotBeHealed = true;
        }

        public override void CacheCalculatedValues()
        {
            base.CacheCalculatedValues();
            Radius = CalculateFinalValue(ProtoAbilityEffectParameter.Radius, Proto.Radius);
            Amount = CalculateFinalDamageValue().BaseValue;
        }

        protected override bool Execute(RTSBattleSim sim, RTSEffectArgs args)
        {
            RTSBattleObject source = args.GetSource(sim);
            // Value1 is used as the damage dealt when it is positive; otherwise the source's
            // Damage stat is used, or zero when there is no source.
            FixedPointNumber dealt = args.Value1.IsGreaterThanZero ? args.Value1 : (source != null ? source.Damage : FixedPointNumber.Zero);
            // Example: with no Value1, a source Damage of 40 and an Amount of 0.5, the total is
            // 20.
            FixedPointNumber total = dealt * Amount;
            // A total of zero or less heals nothing and ends the effect early.
            if (total <= FixedPointNumber.Zero)
            {
                return false;
            }

            var targetIds = GetTargetUnitIdsContainer();
            if (Radius.IsGreaterThanZero)
            {
                PrepareQueryForInvoke(sim, args);
                if (!QueryGetObjectsInCells(sim, args, Radius * sim.ScaleAOERange))
                {
                    return false;
                }
            }
            else
            {
                // With no radius, the source itself is the target.
                AddSourceToTargetUnitIdsContainer(sim, args);
            }

            if (targetIds.Count == 0)
            {
                return false;
            }

            // Example: a total of 20 spread over 4 targets gives 5 each; without spreading, each
            // gets 20. The count includes targets that are later skipped as dead.
            FixedPointNumber each = mProtoHeal.SpreadAmountToAllTargets ? total / targetIds.Count : total;
            foreach (int id in targetIds)
            {
                RTSBattleObject target = sim.InstanceTable.GetUnitIfAlive(id);
                if (target == null)
                {
                    continue;
                }

                // The heal is queued at the current game time rather than applied here.
                sim.AddPendingHeal(sim.CurrentGameTime, id, args.SourceId, this, new DamageValue(each), false);
                sim.UxEventHealFromDamage(target, this, true, ParentProtoAbility != null ? ParentProtoAbility.UxId : ProtoId.Null);
            }

            CleanupQueryAfterInvoke();
            return true;
        }
    }
}
