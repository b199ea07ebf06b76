/*
 * Applies a temporary UX change to every unit found around the args' target position. The duration
 * and radius come from the proto's main duration and radius, adjusted by parameter mods in
 * CacheCalculatedValues. Execute then calls BeginChangeUX on each target, passing this effect
 * along.
 */
using System;
using System.Collections.Generic;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class ChangeUXEffect : RTSBaseEffectWithQuery
    {
        #region Fields (3) 

        public ProtoUnitUx UnitUx;
        public TimeSpan Duration;
        public BitVector64 UnitTags;

        #endregion Fields 

        #region Constructors (1) 

        public ChangeUXEffect(RTSAbility parentAbility, ProtoAbilityChangeUXEffect protoEffect)
            : base(parentAbility, protoEffect)
        {
            // The UX is cast from the proto's UxId, so a different proto type here would throw at
            // construction.
            UnitUx = (ProtoUnitUx)protoEffect.UxId.Proto;
            UnitTags = protoEffect.UnitTags;

            // These exclusions are set once, and every Execute reuses the same query.
            ObjectQuery.IgnoreElementals = true;
            ObjectQuery.IgnoreThrowVictims = true;
        }

        #endregion Constructors 

        #region Methods (2) 
        // Public Methods (1) 

        public override void CacheCalculatedValues()
        {
            base.CacheCalculatedValues();
            // Duration and radius are each reset to their proto base before mods apply, so
            // recaching does not stack mods.
            Duration = GetMainEffectDuration();
            Duration = CalculateFinalValue(ProtoAbilityEffectParameter.Duration, Duration);
            Radius = Proto.Radius;
            Radius = CalculateFinalValue(ProtoAbilityEffectParameter.Radius, Radius);
        }
        // Protected Methods (1) 

        protected override bool Execute(RTSBattleSim sim, RTSEffectArgs args)
        {
            InstanceTable instanceTable = sim.InstanceTable;
            List<int> targetUnitIds = GetTargetUnitIdsContainer();
            // The query centres on the args' target position, not on the source.
            FVector2 pos = args.TargetPosition.ToFVector2();
            // A zero radius skips the area query, leaving only targets added from the args.
            if (Radius.IsGreaterThanZero)
            {
                SimObjectQuery abilityQuery = ObjectQuery;
                PrepareQueryForInvoke(sim, args);
                abilityQuery.IncludeTags = UnitTags;
                // A failed cell query aborts before any UX changes.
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
                // Every target gets the same cached duration and UX, and this effect is passed
                // along with them.
                target.BeginChangeUX(Duration, UnitUx, this);
            }
            return true;
        }
        #endregion Methods 
    }
}
