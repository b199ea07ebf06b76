/*
 * Switches enemy units to another team for a set time. When Radius is positive, Execute gathers
 * enemies within it; it then adds the effect's direct target. Each unit not already charmed is
 * charmed to the query's TeamToRelate, and DurationComplete is scheduled with that unit's id.
 * DurationComplete lifts the charm if the unit is still alive.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using EVVONEX.Core.Time;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class RTSCharmEffect : RTSBaseEffectWithQuery
    {
        public TimeSpan    Duration;
        public BitVector64 UnitTags;
        
        public RTSCharmEffect(RTSAbility parentAbility, ProtoAbilityCharmEffect protoEffect)
            : base(parentAbility, protoEffect)
        {
            UnitTags = protoEffect.UnitTags;
        }
        
        public override void CacheCalculatedValues() 
        {
            base.CacheCalculatedValues();

            Duration = GetMainEffectDuration();
            Duration = CalculateFinalValue(ProtoAbilityEffectParameter.Duration, Duration);
            
            Radius = Proto.Radius;
            Radius = CalculateFinalValue(ProtoAbilityEffectParameter.Radius, Radius);
        }

        /// <summary>
        /// Sets a live unit's team to the opposite side: a unit on Attacker goes to Defender, and
        /// any other team goes to Attacker. A unit that died in the meantime is skipped.
        /// </summary>
        private static void DurationComplete(DurationCompleteParams args)
        {
            RTSBattleObject obj      = args.Sim.InstanceTable.GetUnitIfAlive(args.InstanceID);
            
            if (obj == null)
            {
                return;
            }
            
            Team              teamToSet = obj.Team == Team.Attacker ? Team.Defender : Team.Attacker;
            
            obj.ChangeCharmStatus(false, teamToSet, args.Effect);
        }
        
        protected override Boolean Execute(RTSBattleSim sim, RTSEffectArgs args)
        {
            InstanceTable  instanceTable = sim.InstanceTable;
            List<Int32>    targetIds     = GetTargetUnitIdsContainer();
            FVector2       originPos     = args.GetTargetCenterOfEffect(sim);
            
            if (Radius.IsGreaterThanZero)
            {
                SimObjectQuery objectQuery = ObjectQuery;
                PrepareQueryForInvoke(sim, args);
                objectQuery.IncludeTags = UnitTags;
                // Clearing the relation types first limits the query to enemies, whatever
                // PrepareQueryForInvoke set.
                objectQuery.RelationTypes.Clear();
                objectQuery.RelationTypes[(Int32)RelationType.Enemy] = true;
                if (!QueryGetObjectsInCells(sim, originPos, Radius))
                {
                    return false;
                }
            }
            
            // This runs whether or not the area query ran, so with a Radius of zero the target
            // list comes only from this call.
            AddTargetToTargetUnitIdsContainer(sim, args);
            
            if (targetIds.Count == 0)
            {
                return false;
            }
            
            foreach (Int32 unitId in targetIds)
            {
                RTSBattleObject obj      = instanceTable.GetUnitByInstanceID(unitId);
                // Units that are already charmed are skipped, so this effect gives them no second
                // charm and no second timer.
                if (obj.IsCharmed)
                {
                    continue;
                }
                
                obj.ChangeCharmStatus(true, ObjectQuery.TeamToRelate, this);
                
                sim.TimerManager.DelayedCallback(Duration, DurationComplete, new DurationCompleteParams
                {
                    Sim = sim,
                    Effect = this,
                    InstanceID = obj.InstanceID
                });
            }
            

            // Returns true even when every target was already charmed.
            return true;
        }
        
        /// <summary>
        /// Holds the unit's id rather than the object, so DurationComplete looks the unit up again
        /// and ignores it if it is no longer alive.
        /// </summary>
        private struct DurationCompleteParams
        {
            public RTSBattleSim       Sim;
            public RTSCharmEffect     Effect;
            public Int32              InstanceID;
        }
    }
}
