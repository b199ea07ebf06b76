/*
 * Changes the sim-wide mana regeneration for a time. Execute adds Modifier when the user is the
 * attacker and subtracts it otherwise. After Duration, a timer applies the opposite change, so the
 * net effect returns to zero.
 */
using System;
using EVVONEX.Core.Math;
using EVVONEX.Core.Time;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class RTSManaRegenEffect : RTSBaseEffect
    {
        private TimeSpan       Duration;
        private FixedPointNumber   Modifier;
        
        public RTSManaRegenEffect(RTSAbility parentAbility, ProtoAbilityManaRegenEffect protoEffect)
            : base(parentAbility, protoEffect)
        {
        }

        public override void CacheCalculatedValues() 
        {
            base.CacheCalculatedValues();
            
            Duration = GetMainEffectDuration();
            Duration = CalculateFinalValue(ProtoAbilityEffectParameter.Duration, Duration);
           
            Modifier = GetMainEffectAmount();
            Modifier = CalculateFinalValue(ProtoAbilityEffectParameter.Amount, Modifier);
       }

        private static void DurationComplete(DurationCompleteParams args)
        {
            FixedPointNumber modifier = args.Modifier;
            // The sign is worked out again from the stored team. For a defender with Modifier 0.5,
            // Execute applied -0.5 and this applies +0.5.
            if (args.UserTeam != Team.Attacker)
            {
                modifier = -modifier;
            }

            args.Sim.ApplyManaRegenModifier(-modifier);
        }

        protected override Boolean Execute(RTSBattleSim sim, RTSEffectArgs args)
        {
            Team usersTeam = args.SourceAbilityHandle.Team;
            FixedPointNumber modifier = Modifier;
            if (usersTeam != Team.Attacker)
            {
                modifier = -modifier;
            }
            
            sim.ApplyManaRegenModifier(modifier);            

            // A Duration of zero or less leaves the change in place for good.
            if (Duration > TimeSpan.Zero)
            {
                TimeSpan modifiedDuration = Duration;

                sim.TimerManager.DelayedCallback(modifiedDuration, DurationComplete, new DurationCompleteParams
                {
                    Sim = sim,
                    Modifier = Modifier,
                    UserTeam = usersTeam
                });
            }
            return true;
        }

        /// <summary>
        /// Stores the un-negated Modifier as it was at cast time, so a later recalculation of
        /// Modifier does not change the amount that is undone.
        /// </summary>
        private struct DurationCompleteParams
        {
            public RTSBattleSim Sim;
            public FixedPointNumber Modifier;
            public Team UserTeam;
        }
    }
}
