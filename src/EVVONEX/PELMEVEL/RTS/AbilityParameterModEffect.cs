/*
 * Applies this effect as a parameter modification to the abilities of units near the source.
 * Execute first collects target ids: it runs a radius query when the parent ability's max range is
 * positive, then adds targets from the args. For each accepted unit it builds a lifetime handle
 * from one shared expiration time. AddToUnit registers the mod on every ability of that unit and
 * raises a UX event if any ability accepted it. RemoveFromUnit undoes this per ability and raises
 * the same event with a null handle.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class AbilityParameterModEffect : RTSBaseEffectWithQuery
    {
        #region Fields (2) 

        public FixedPointNumber AreaOfEffect;
        public ProtoData.ProtoAbilityParameterModEffect ModData;

        #endregion Fields 

        #region Constructors (1) 

        public AbilityParameterModEffect(RTSAbility parentAbility, ProtoAbilityParameterModEffect protoEffect)
            : base(parentAbility, protoEffect)
        {
            // The query radius is the parent ability's MaxRange rather than the effect's own
            // radius, so a zero range disables the area search.
            AreaOfEffect = ParentProtoAbility.MaxRange;
            ModData = protoEffect;
            // This is set once here, and every Execute reuses the same ObjectQuery with walls
            // ignored.
            ObjectQuery.IgnoreWalls = true;
        }

        #endregion Constructors 

        #region Properties (1) 

        #endregion Properties 

        #region Methods (4) 
        // Protected Methods (1) 

        protected override bool Execute(RTSBattleSim sim, RTSEffectArgs args)
        {
            var instanceTable = sim.InstanceTable;
            List<int> targetUnitIds = GetTargetUnitIdsContainer();

            // With a zero or negative range the area query is skipped, so only targets supplied
            // through the args are considered.
            if (AreaOfEffect > FixedPointNumber.Zero)
            {
                SimObjectQuery abilityQuery = ObjectQuery;
                PrepareQueryForInvoke(sim, args);
                Core.Math.FVector2 center = args.GetSourceCenterOfEffect(sim);
                // The query is re-centred on the source's centre of effect at every call, because
                // the shared query keeps state between executions.
                abilityQuery.ChangeTypeToRadius(center, AreaOfEffect, true);
                // A failed cell query aborts the whole execution before any unit is modded.
                if (!QueryGetObjectsInCells(sim, center, AreaOfEffect))
                    return false;
            }
            AddTargetToTargetUnitIdsContainer(sim, args);

            // If neither the query nor the args produced a target, the effect reports failure.
            if (targetUnitIds.Count == 0)
                return false;

            // The expiration time is computed once and reused for every target, so all handles
            // from one execution expire together. Without a duration the time is the invalid game
            // time.
            TimeSpan expirationGameTime = ModData.HasDuration ? sim.GameTimerCreate(ModData.Duration) : RTSSimulation.cInvalidGameTime;

            var modData = (ProtoData.ProtoAbilityParameterModEffect)Proto;

            foreach (int targetInstanceId in targetUnitIds)
            {
                var target = instanceTable.GetUnitByInstanceID(targetInstanceId);
                // Buffer-tagged units, units without abilities and units failing the proto filter
                // are skipped silently. Execute still returns true even if every unit is skipped.
                if (target.ProtoUnit.Tags[ProtoData.ProtoUnitTag.AbilityBuffer])
                    continue;  // Ignore buffers

                if (!target.HasAbilities)
                    continue;

                if (!modData.UnitPassesFilter(target.ProtoUnit))
                    continue;
                
                // Each target gets its own handle, all built from the same expiration time.
                var handle = BuildLifeTimeHandle(sim, args, expirationGameTime);
                AddToUnit(sim, target, handle);
            }

            return true;
        }
        // Private Methods (2) 
        private void AddToUnit(RTSBattleSim sim, RTSBattleObject unit, EffectLifeTimeHandle expirationHandle)
        {
            // Add to units ability modificiation container
            bool wasModded = false;
            foreach (RTSAbility ability in unit.Abilities)
            {
                // The non-short-circuit |= makes every ability receive the mod, even after one has
                // already reported a change.
                wasModded |= ability.AddParameterMod(this, expirationHandle);
            }

            // The UX event fires only when at least one ability actually changed, which avoids
            // events for units whose abilities all rejected the mod.
            if(wasModded)
                sim.UxEventAbilityParametersModded(this, unit.InstanceID, expirationHandle, true);
        }

        private void RemoveFromUnit(RTSBattleSim sim, RTSBattleObject unit)
        {
            // Remove from units ability modificiation container
            bool wasModded = false;
            foreach (RTSAbility ability in unit.Abilities)
            {
                wasModded |= ability.RemoveParameterMod(this);
            }

            if(wasModded)
                sim.UxEventAbilityParametersModded(this, unit.InstanceID, EffectLifeTimeHandle.Null, false);
        }
        #endregion Methods 
    }
}
