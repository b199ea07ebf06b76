/*
 * Switches every unit found around the args' target position to a behavior taken from the proto.
 * The radius is refreshed with parameter mods in CacheCalculatedValues, and Execute depends on
 * that cached value.
 */
using System;
using System.Collections.Generic;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Math;
using EVVONEX.Core.Collections;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class ChangeBehaviorEffect : RTSBaseEffectWithQuery
    {
        #region Fields (3) 
        public ProtoUnitBehavior UnitBehavior;
        public TimeSpan Duration;
        public BitVector64 UnitTags;
        #endregion Fields 

        #region Constructors (1) 

        public ChangeBehaviorEffect(RTSAbility parentAbility, ProtoAbilityChangeBehaviorEffect protoEffect)
            : base(parentAbility, protoEffect)
        {
            // The behavior is cast from the proto's BehaviorId, so a different proto type here
            // would throw at construction.
            UnitBehavior = (ProtoUnitBehavior)protoEffect.BehaviorId.Proto;
        }

        #endregion Constructors 

        #region Methods (2) 
        // Public Methods (1) 

        public override void CacheCalculatedValues()
        {
            base.CacheCalculatedValues();
            // The radius is reset to the proto value before mods apply, so recaching does not
            // stack mods.
            Radius = Proto.Radius;
            Radius = CalculateFinalValue(ProtoAbilityEffectParameter.Radius, Radius);
        }
        // Protected Methods (1) 

        protected override bool Execute(RTSBattleSim sim, RTSEffectArgs args)
        {
            InstanceTable instanceTable = sim.InstanceTable;
            List<int> targetUnitIds = GetTargetUnitIdsContainer();
            // The query centres on the args' target position rather than the source.
            FVector2 pos = args.TargetPosition.ToFVector2();
            // A zero radius skips the area query, leaving only targets added from the args.
            if (Radius.IsGreaterThanZero)
            {
                SimObjectQuery abilityQuery = ObjectQuery;
                PrepareQueryForInvoke(sim, args);
                // UnitTags is not assigned in the constructor, so this filter uses whatever value
                // the field holds.
                abilityQuery.IncludeTags = UnitTags;
                // A failed cell query aborts before any behavior changes.
                if (!QueryGetObjectsInCells(sim, pos, Radius))
                    return false;
            }
            AddTargetToTargetUnitIdsContainer(sim, args);

            // An empty target list makes the effect fail.
            if (targetUnitIds.Count == 0)
                return false;


            foreach (Int32 targetInstanceId in targetUnitIds)
            {
                RTSBattleObject target = instanceTable.GetUnitByInstanceID(targetInstanceId);
                // Each unit found switches to the same behavior instance.
                target.ChangeBehavior(UnitBehavior);
            }
            return true;
        }
        #endregion Methods 
    }
}
