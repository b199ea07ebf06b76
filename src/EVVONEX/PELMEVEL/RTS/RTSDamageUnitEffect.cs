/*
 * Damages units once or several times, in a circle or a cone. Execute collects units within Radius
 * scaled by the sim's ScaleAOERange, optionally narrowed by TestConeFilter to a cone from the
 * source toward the target, then adds the direct target. For each unit it works out one damage
 * value, applying crit, revenge and falloff, and queues NumberOfHits pending attacks spaced
 * HitDelay apart. The cone direction is kept in two instance fields that Execute sets right before
 * the query and TestConeFilter reads during it.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using EVVONEX.Core.Time;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class RTSDamageUnitEffect : RTSBaseEffectWithQuery
    {
        // Saved off Damage Value, will be used when damage is applied
        public FixedPointNumber   Damage;
        /// <summary>
        /// Minimum cosine between the source-to-target direction and the source-to-unit direction.
        /// A value of 0.5 keeps units within 60 degrees either side; a negative value turns the
        /// cone off.
        /// </summary>
        public FixedPointNumber   ConeDotProduct;
        public Boolean            DamageFalloff;
        public Int32              NumberOfHits;
        public TimeSpan           HitDelay;
        public FixedPointNumber   RevengePct;
        public FixedPointNumber   StealDamage;
        /// <summary>
        /// Set by Execute just before each query for TestConeFilter, which reaches them through the
        /// query's Context.
        /// </summary>
        private FVector2          mTestConeFilterTargetNormal;
        private FVector2          mTestConeFilterSourcePosition;
        

        public RTSDamageUnitEffect(RTSAbility parentAbility, ProtoAbilityDamageEffect protoEffect)
            : base(parentAbility, protoEffect)
        {
            DamageFalloff = protoEffect.DamageFalloff;
            ConeDotProduct = protoEffect.ConeDotProduct;
            HitDelay = TimeUtils.ToTimeSpan(protoEffect.HitDelay);
            RevengePct = protoEffect.RevengePct;
            StealDamage = protoEffect.StealDamage;

            ObjectQuery.ExcludeCannotTakeDamage = true;
        }
        
        /// <summary>
        /// The falloff in Execute reads this, so the area and the falloff share one radius.
        /// </summary>
        public FixedPointNumber SplashRadius => Radius;
        
        public override void CacheCalculatedValues() 
        {
            base.CacheCalculatedValues();
            
            ProtoAbilityDamageEffect proto = (ProtoAbilityDamageEffect)Proto;

            Damage = CalculateFinalDamageValue().BaseValue;
            
            Radius = Proto.Radius;
            Radius = CalculateFinalValue(ProtoAbilityEffectParameter.Radius, Radius);
            
            NumberOfHits = proto.NumHits; 
            // Count modifiers act on the proto hit count; a result of zero or less queues no hits.
            NumberOfHits = CalculateFinalValue(ProtoAbilityEffectParameter.Count, NumberOfHits);
        }
        
        protected override Boolean Execute(RTSBattleSim sim, RTSEffectArgs args)
        {
            RTSBattleObject targetObj = args.GetAliveTarget(sim);
            RTSBattleObject sourceObj = args.GetAliveSource(sim);
            InstanceTable instanceTable = sim.InstanceTable;
            List<Int32> targetIds = GetTargetUnitIdsContainer();
            FVector2 originPos = GetCenterOfEffect(sim, args);
            
            if (Radius.IsGreaterThanZero)
            {
                FixedPointNumber scaledRadius = Radius * sim.ScaleAOERange;
                SimObjectQuery objectQuery = ObjectQuery;
                PrepareQueryForInvoke(sim, args);
                
                // The cone needs both a live source and a live target to get a direction; without
                // either, the area stays a full circle.
                if (ConeDotProduct >= FixedPointNumber.Zero && sourceObj != null && targetObj != null)
                {
                    objectQuery.Context = this;
                    objectQuery.TestBattleObject = TestConeFilter;
                    mTestConeFilterSourcePosition = sourceObj.Position;
                    mTestConeFilterTargetNormal = (targetObj.Position - mTestConeFilterSourcePosition).Normalize();
                }

                if (!QueryGetObjectsInCells(sim, originPos, scaledRadius))
                {
                    return false;
                }
            }
            
            AddTargetToTargetUnitIdsContainer(sim, args);
            
            if (targetIds.Count == 0)
            {
                return false;
            }

            Boolean damageCrit;

            // A stored crit is used up by this one cast and then applies to every target and every
            // hit.
            if (sourceObj != null && sourceObj.NextAttackCrit)
            {
                damageCrit = true;
                sourceObj.NextAttackCrit = false;
            }
            else
            {
                damageCrit = false;
            }

            if (sourceObj != null)
            {
                // The charge flag is cleared on every cast that has a live source, crit or not.
                sourceObj.NextAttackCharge = false;
            }
            
            // Each target's hits start now, so with 2 targets, 3 hits and a 1 s delay, both
            // targets are hit at 0, 1 and 2 s.
            foreach (Int32 unitId in targetIds)
            {
                TimeSpan currentTime = sim.CurrentGameTime;
                RTSBattleObject obj = instanceTable.GetUnitByInstanceID(unitId);
                
                DamageValue damage = GetDamage(Damage, sim, obj, damageCrit);

                // if there's a revenge percent
                // damage will be forced to be the revenge value
                
                if (RevengePct.IsNotZero)
                {
                    // With Value1 200 and RevengePct 0.5, each target's base damage becomes 100;
                    // the falloff below can still scale it.
                    damage.BaseValue = args.Value1 * RevengePct;
                }
                
                if (DamageFalloff)
                {
                    if (SplashRadius.IsGreaterThanZero)
                    {
                        //Find the difference between center of attack and targeted object for falloff damage
                        FixedPointNumber   distFromOrigin  = (obj.CenterPoint - originPos).Magnitude();
                        // The damage falls off linearly and is zero at the edge. With a radius of
                        // 10, a target 4 away takes 60% of the damage. Falloff uses the same
                        // radius as the query, scaled by ScaleAOERange.
                        FixedPointNumber   damageMod       = FixedPointNumber.One - FixedPointNumber.Clamp(distFromOrigin / (SplashRadius * sim.ScaleAOERange), FixedPointNumber.Zero, FixedPointNumber.One);
                        damage.BaseValue *= damageMod;
                    }
                }

                // Every hit on a unit queues the same damage value.
                for (Int32 i = 0; i < NumberOfHits; i++)
                {
                    sim.AddPendingAttack(currentTime, obj.InstanceID, args.SourceId, this, damage);
                    currentTime += HitDelay;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Query callback: the cosine between the stored target direction and the direction to obj
        /// decides inclusion. A unit straight ahead gives 1, and one at right angles gives 0.
        /// </summary>
        private static Boolean TestConeFilter(SimObjectQuery query, RTSBattleSim sim, RTSBattleObject obj)
        {
            RTSDamageUnitEffect effect = (RTSDamageUnitEffect)query.Context;
            FVector2 toObjectNormal = obj.Position - effect.mTestConeFilterSourcePosition;
            toObjectNormal = toObjectNormal.Normalize();
            FixedPointNumber objectConeDotProduct = FVector2.DotProduct(effect.mTestConeFilterTargetNormal, toObjectNormal);
            
            return objectConeDotProduct >= effect.ConeDotProduct;
        }
    }
}
