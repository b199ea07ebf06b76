/*
 * Stuns a living target for DeathTime and then kills it, but only when the effect's damage would
 * be enough to finish it. Execute only computes the damage through CurrentDamageReceived and
 * compares it with hit points plus armor. It then starts a stun flagged as a finisher move and
 * schedules KillCallback with the same time value. KillCallback looks the target up again through
 * GetAliveTarget and does nothing when that returns null.
 */
using System;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Deals damage to the target and then schedules a delayed kill
    /// </summary>
    public sealed class FinisherEffect : RTSBaseEffect
    {
        /// <summary>
        /// A struct that carries everything the delayed kill needs, because the callback is static.
        /// </summary>
        private struct KillCallbackParams
        {
            public RTSBattleSim   Sim;
            public FinisherEffect Effect;
            public RTSEffectArgs  EffectArgs;
        }

        public FixedPointNumber Damage;
        public FixedPointNumber DeathTime;

        public FinisherEffect(RTSAbility              parentAbility,
                              ProtoAbilityFinisherEffect protoEffect)
            : base(parentAbility, protoEffect)
        {
            DeathTime = protoEffect.DeathTime;
        }

        public override void CacheCalculatedValues()
        {
            base.CacheCalculatedValues();

            Damage = GetMainEffectAmount();
            Damage = CalculateFinalValue(ProtoAbilityEffectParameter.Amount, Damage);
        }

        protected override bool Execute(RTSBattleSim  sim,
                                        RTSEffectArgs args)
        {
            RTSBattleObject target = args.GetAliveTarget(sim);

            if (target == null)
            {
                return false;
            }

            FixedPointNumber damageDealt = target.CurrentDamageReceived(Damage);

            // For example, 120 damage against 100 hit points and 30 armor gives 120 < 130, so
            // there is no finisher and Execute returns false. Equal values pass.
            if (damageDealt < (target.Hitpoints + target.Armor))
            {
                return false;
            }

            // The same value goes to BeginStun and to DelayedCallback.
            TimeSpan timeRemaining = sim.GameTimerCreate(DeathTime);
            var      stunParams    = new RTSBattleObject.StunParameters();

            stunParams.IsFromFinisherMove = true;

            target.BeginStun(this, timeRemaining, stunParams, -1);
            sim.TimerManager.DelayedCallback<KillCallbackParams>(timeRemaining, KillCallback, new KillCallbackParams() { Sim = sim, Effect = this, EffectArgs = args});

            return true;
        }

        private static void KillCallback(KillCallbackParams args)
        {
            RTSBattleObject target = args.EffectArgs.GetAliveTarget(args.Sim);

            if (target == null)
            {
                return;
            }

            // The kill is credited to the source recorded in the original effect args.
            target.Kill(args.EffectArgs.SourceId, false, args.Effect, false);
        }
    }
}
