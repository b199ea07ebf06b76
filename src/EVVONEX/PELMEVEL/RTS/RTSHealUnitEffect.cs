/*
 * Heals units in an area or a single target. When Radius is positive, Execute queries units with
 * the required tags and the configured heal relation types; it then adds the direct target. It
 * queues one pending heal per unit at the current game time, either a flat amount or a share of
 * that unit's MaxHP.
 */
using System;
using EVVONEX.Core.Math;
using EVVONEX.Core.Time;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Collections;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class RTSHealUnitEffect : RTSBaseEffectWithQuery
    {
        public FixedPointNumber Amount;
        public BitVector64 UnitTags;
        private BitVector32 HealRelationshipTypes;
        public Boolean AmountIsPercent;
        
        public RTSHealUnitEffect(RTSAbility parentAbility, ProtoAbilityHealEffect protoEffect)
            : base(parentAbility, protoEffect)
        {
            UnitTags = protoEffect.UnitTags;
            AmountIsPercent = protoEffect.AmountIsPercent;
            // Units that cannot be healed are left out of the query results.
            ObjectQuery.ExcludeCannotBeHealed = true;
            HealRelationshipTypes = protoEffect.HealRelationTypes;
        }

        public FixedPointNumber SplashRadius => Radius; 
        
        public override void CacheCalculatedValues() 
        {
            base.CacheCalculatedValues();
            
            Radius = Proto.Radius;
            Radius = CalculateFinalValue(ProtoAbilityEffectParameter.Radius, Radius);
            Amount = CalculateFinalDamageValue().BaseValue;
        }
        
        protected override Boolean Execute(RTSBattleSim sim, RTSEffectArgs args)
        {
            InstanceTable instanceTable = sim.InstanceTable;
            var targetIds = GetTargetUnitIdsContainer();

            if (Radius.IsGreaterThanZero)
            {
                PrepareQueryForInvoke(sim, args);
                ObjectQuery.IncludeTags = UnitTags;
                // The heal relations are ORed onto what PrepareQueryForInvoke set, so they can
                // only widen the allowed relations, never remove any.
                ObjectQuery.RelationTypes |= HealRelationshipTypes;
                if (!QueryGetObjectsInCells(sim, args, Radius))
                {
                    return false;
                }
            }

            AddTargetToTargetUnitIdsContainer(sim, args);
            
            if (targetIds.Count == 0)
            {
                return false;
            }
            
            TimeSpan currentTime = sim.CurrentGameTime;
            foreach (Int32 unitId in targetIds)
            {
                RTSBattleObject obj = instanceTable.GetUnitByInstanceID(unitId);
                DamageValue damage;
                
                // With AmountIsPercent, 0.1 on a unit with 800 MaxHP heals 80; otherwise every
                // unit gets the flat Amount.
                if (AmountIsPercent)
                {
                    damage = new DamageValue(Amount * obj.MaxHP);
                }
                else
                {
                    damage = new DamageValue(Amount);
                }
                
                sim.AddPendingHeal(currentTime, unitId, args.SourceId, this, damage, false);
            }
            return true;
        }
    }
}
