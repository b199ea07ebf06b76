/*
 * Spawns a temporary hurricane unit at the target position for the casting ability's team and
 * removes it after Duration. The unit card is resolved once, in the constructor. Execute spawns
 * the unit, sets it moving with PanicStart and schedules DurationComplete, which kills the unit if
 * it is still alive.
 */
using System;
using EVVONEX.Core.Math;
using EVVONEX.Core.Time;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class RTSHurricaneEffect : RTSBaseEffect
    {
        public TimeSpan Duration;
        public ProtoUnit Unit;
        public RuntimeCardReference HurricaneUnitCard = RuntimeCardReference.Null;
        
        public RTSHurricaneEffect(RTSAbility parentAbility, ProtoAbilityHurricaneEffect protoEffect)
            : base(parentAbility, protoEffect)
        {
            Unit = protoEffect.Unit;
            // Resolved once from Unit and the parent ability's card, so every cast spawns from the
            // same card.
            HurricaneUnitCard = ProtoAbilityHurricaneEffect.GetHurricaneUnitCard(Unit, parentAbility.CardReference);
        }
        
        public override void CacheCalculatedValues() 
        {
            base.CacheCalculatedValues();
            
            Duration = GetMainEffectDuration();
            Duration = CalculateFinalValue(ProtoAbilityEffectParameter.Duration, Duration);
        }
        
        
        private static void DurationComplete(DurationCompleteParams args)
        {
            RTSBattleObject hurricaneUnit = args.Sim.InstanceTable.GetUnitIfAlive(args.HurricaneUnitId);
            if (hurricaneUnit == null)
            {
                return;
            }

            hurricaneUnit.Kill(args.HurricaneUnitId, false, args.Effect, false);
        }
        
        protected override Boolean Execute(RTSBattleSim sim, RTSEffectArgs args)
        {
            RTSBattleObject hurricaneObject = sim.SpawnSingleUnit(args.TargetPosition, HurricaneUnitCard, args.SourceAbilityHandle.Team, false);
            // The position is set again after spawning, from the exact target position.
            hurricaneObject.Position = args.TargetPosition.ToFVector2();
            hurricaneObject.IsElemental = true;

            hurricaneObject.UseReservedDestinations = false;
            hurricaneObject.PanicStart();

            // With a Duration of zero or less, no timer is set, so the unit stays until something
            // else kills it.
            if (Duration > TimeSpan.Zero)
            {
                sim.TimerManager.DelayedCallback(Duration, DurationComplete, new DurationCompleteParams
                {
                    Sim = sim,
                    Effect = this,
                    HurricaneUnitId = hurricaneObject.InstanceID,
                });
            }
            return true;
        }
        
        /// <summary>
        /// Holds the id rather than the object, so a unit that has already died is found missing
        /// and left alone.
        /// </summary>
        private struct DurationCompleteParams
        {
            public RTSBattleSim       Sim;
            public RTSHurricaneEffect Effect;
            public Int32              HurricaneUnitId;
        }
    }
}
