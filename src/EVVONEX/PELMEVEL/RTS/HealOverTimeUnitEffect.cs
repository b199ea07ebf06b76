/*
 * Heals each target found by the area query, plus the direct target, by Amount spread over
 * Duration, with one chunk delivered per frame. Execute raises a start UX event for each target
 * and calls ApplyHeal with a fresh ApplyHealParams. ApplyHeal heals one chunk, subtracts it from
 * AmountLeft and schedules itself for the next frame with the same object until the amount is
 * spent. It then raises the end UX event. CacheCalculatedValues must run first, because Execute
 * copies Amount and HealPerSecond into each params object.
 */
using EVVONEX.Core.Math;
using EVVONEX.Core.Time;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using System;
using EVVONEX.Core.Collections;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Heal a target unit over time that is also healed on a frame by frame basis (over time)
    /// </summary>
    public sealed class HealOverTimeUnitEffect : RTSBaseEffectWithQuery
    {
        public FixedPointNumber Amount;
        public FixedPointNumber HealPerSecond;
        public TimeSpan Duration;

        public HealOverTimeUnitEffect(RTSAbility parentAbility,
                                      ProtoAbilityHealOverTimeEffect protoEffect)
            : base(parentAbility, protoEffect)
		{
            ObjectQuery.ExcludeCannotBeHealed = true;
		}

		public override void CacheCalculatedValues()
		{
            base.CacheCalculatedValues();

			var protoData = Proto as ProtoAbilityHealOverTimeEffect;

			Duration = GetMainEffectDuration();
            Duration = CalculateFinalValue(ProtoAbilityEffectParameter.Duration, Duration);

			Amount = CalculateFinalDamageValue().BaseValue;

            // For example, 30 over 3 seconds gives 10 per second.
            HealPerSecond = Amount / TimeUtils.ToFixedPointNumber(Duration);

			Radius = protoData.Radius;
			Radius = CalculateFinalValue(ProtoAbilityEffectParameter.Radius, Radius);
		}

        /// <summary>
        /// A mutable class, so the AmountLeft lowered in one frame is seen by the next frame's
        /// call.
        /// </summary>
        private sealed class ApplyHealParams
        {
            public RTSBattleSim Sim;
            public RTSBattleObject Target;
            public HealOverTimeUnitEffect Effect;
            public FixedPointNumber AmountLeft;
            public FixedPointNumber AmountPerSecond;
            public int SourceID;
            public ProtoId ProtoAbilityUx;
        }

        private static void ApplyHeal(ApplyHealParams args)
        {
            // A dead target ends the chain without the closing UX event.
            if (args.Target.IsDead)
            {
                return;
            }

            // Each frame delivers a tenth of a second's worth, capped at what is left. At 10 per
            // second each chunk is 1, so 30 takes 30 frames, and a remainder of 0.4 is delivered
            // as a final chunk of 0.4.
            FixedPointNumber thisHealAmount = FixedPointNumber.Min(args.AmountLeft, args.AmountPerSecond * (FixedPointNumber.OneTenth));

            DamageValue thisHeal = new DamageValue(thisHealAmount);

            args.Target.ApplyHeal(thisHeal, args.SourceID, args.Effect);

            args.AmountLeft -= thisHealAmount;

            if (args.AmountLeft > FixedPointNumber.Zero)
            {
                args.Sim.TimerManager.DoNextFrame(ApplyHeal, args);
            }
            else
            {
                args.Sim.UxEventHealOverTime(args.Target, false, args.ProtoAbilityUx);
            }
        }

		protected override bool Execute(RTSBattleSim  sim, RTSEffectArgs args)
		{
			InstanceTable battleList = sim.InstanceTable;

			var targetUnitIDs = GetTargetUnitIdsContainer();

			// Radius is used without ScaleAOERange here.
			if (Radius > FixedPointNumber.Zero)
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

            foreach (int targetId in targetUnitIDs)
			{
                var target = battleList.GetUnitByInstanceID(targetId);
			    sim.UxEventHealOverTime(target, true, this.ParentAbility.AbilityUx.Id);

				// The first chunk is healed at once inside Execute. Each target gets its own
				// params object, so the heal chains run independently.
				ApplyHeal(new ApplyHealParams { Effect = this, Sim = sim, Target = target, AmountLeft = Amount, AmountPerSecond = HealPerSecond, SourceID = args.SourceId, ProtoAbilityUx = ParentAbility.AbilityUx.Id });
			}

			return true;
		}
    }
}
