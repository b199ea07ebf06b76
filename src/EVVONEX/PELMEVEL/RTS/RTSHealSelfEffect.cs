/*
 * Heals the effect's source by a fraction of its own maximum hit points after a delay. Execute
 * checks that the source is alive and can be healed, then queues a pending heal at the time
 * GameTimerCreate returns for Delay.
 */
using System;
using EVVONEX.Core.Math;
using EVVONEX.Core.Time;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class RTSHealSelfEffect : RTSBaseEffect
    {
        /// <summary>
        /// Fraction of the source's MaxHP; 0.2 on a unit with 500 MaxHP heals 100.
        /// </summary>
        public FixedPointNumber Amount;
        public TimeSpan         Delay;
        
        public RTSHealSelfEffect(RTSAbility parentAbility, ProtoAbilityHealSelfEffect protoEffect)
            : base(parentAbility, protoEffect)
        {
            Delay = TimeUtils.ToTimeSpan(protoEffect.Delay);
        }
        
        public override void CacheCalculatedValues() 
        {
            base.CacheCalculatedValues();
            Amount = GetMainEffectAmount();
            Amount = CalculateFinalValue(ProtoAbilityEffectParameter.Amount, Amount);
        }
        
        protected override Boolean Execute(RTSBattleSim sim, RTSEffectArgs args)
        {
            // Returns false without queuing anything when the source is dead, missing or cannot be
            // healed.
            RTSBattleObject source = args.GetAliveSource(sim);
            
            if (source == null)
            {
                return false;
            }
            
            if (source.CannotBeHealed) 
            {
                return false;
            }
            
            FixedPointNumber realAmount = source.MaxHP * Amount;
            DamageValue damageValue = new DamageValue(realAmount);
            TimeSpan triggerTime = sim.GameTimerCreate(Delay);
            sim.AddPendingHeal(triggerTime, source.InstanceID, args.SourceId, this, damageValue, false);
            
            return true;
        }
    }
}
