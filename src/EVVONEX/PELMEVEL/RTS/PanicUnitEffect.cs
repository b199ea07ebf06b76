/*
 * Makes every AI-ready unit in the effect's area, plus the cast's own target, panic for a duration
 * computed when values are cached. Execute gathers ids into the inherited target list and calls
 * BeginPanic on each unit, so CacheCalculatedValues must run first, or StunTime and Radius stay at
 * their defaults.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core.Math;
using EVVONEX.Core.Time;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class PanicUnitEffect : RTSBaseEffectWithQuery
    {
        public TimeSpan StunTime;
        
        public PanicUnitEffect(RTSAbility parentAbility, ProtoAbilityPanicEffect protoEffect) : base(parentAbility, protoEffect)
        {
            // These exclusions apply both to the area search and to the filter check on the direct
            // target.
            ObjectQuery.IgnoreElementals = true;
            ObjectQuery.IgnoreThrowVictims = true;
        }
        
        public override void CacheCalculatedValues()
        {
            base.CacheCalculatedValues();

            StunTime = GetMainEffectDuration();
            StunTime = CalculateFinalValue(ProtoAbilityEffectParameter.Duration, StunTime);
            
            Radius = Proto.Radius;

            Radius = CalculateFinalValue(ProtoAbilityEffectParameter.Radius, Radius);
        }
        
        protected override bool Execute(RTSBattleSim sim, RTSEffectArgs args)
        {
            InstanceTable table = sim.InstanceTable;
            List<int> unitIds = GetTargetUnitIdsContainer();
        
            // With a zero radius only the cast's own target is considered; unlike the lightning
            // effect, the radius is not scaled by the sim's AOE scale.
            if (this.Radius.IsGreaterThanZero)
            {
                PrepareQueryForInvoke(sim, args);

                // get all units in the searching area
                if (!QueryGetObjectsInCells(sim, args, this.Radius))
                {
                    return false;
                }
            }
            
            AddTargetToTargetUnitIdsContainer(sim, args);

            int count = unitIds.Count;
            if (count == 0)
            {
                return false;
            }

            // apply effect on every unit container within sphere
            foreach (int unitId in unitIds)
            {
                RTSBattleObject unit = table.GetUnitByInstanceID(unitId);
                
                // Skipped units still count toward the true result.
                if (!unit.IsAIReady)
                {
                    continue;
                }

                unit.BeginPanic(this, this.StunTime);
            }

            return true;
        }
    }
}
