/*
 * Queues a heal on every unit found around the effect's target, either as a flat amount or as a
 * fraction of each unit's MaxHP. The radius is recomputed with parameter mods in
 * CacheCalculatedValues, and Execute depends on that cached value to decide whether an area query
 * runs.
 */
using System;
using System.Collections.Generic;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class AddArmorEffect : RTSBaseEffectWithQuery
    {
        #region Fields (3) 
        public FixedPointNumber Amount;
        public EVVONEX.Core.Collections.BitVector64 UnitTags;
        public bool AmountIsPercent;
        #endregion Fields 

        #region Constructors (1) 

        public AddArmorEffect(RTSAbility parentAbility, ProtoAbilityAddArmorEffect protoEffect)
            : base(parentAbility, protoEffect)
        {
            Amount = protoEffect.Amount;
            UnitTags = protoEffect.UnitTags;
            AmountIsPercent = protoEffect.AmountIsPercent;
        }

        #endregion Constructors 

        #region Methods (2) 
        // Public Methods (1) 

        public override void CacheCalculatedValues()
        {
            base.CacheCalculatedValues();
            // The radius is reset to the proto value before mods are applied, so recaching never
            // stacks mods on an already modified radius.
            Radius = Proto.Radius;
            Radius = CalculateFinalValue(ProtoAbilityEffectParameter.Radius, Radius);
        }
        // Protected Methods (1) 

        protected override bool Execute(RTSBattleSim sim, RTSEffectArgs args)
        {
            var instanceTable = sim.InstanceTable;
            // Add Armor
            List<int> targetUnitIds = GetTargetUnitIdsContainer();
            // A zero radius skips the area query, leaving only targets added from the args.
            if (Radius.IsGreaterThanZero)
            {
                PrepareQueryForInvoke(sim, args);
                // Only units carrying one of these tags are returned by the query; this filter
                // does not apply to targets added from the args.
                ObjectQuery.IncludeTags = UnitTags;
                if (!QueryGetObjectsInCells(sim, args, Radius))
                    return false;
            }
            AddTargetToTargetUnitIdsContainer(sim, args);

            // An empty target list makes the effect fail.
            if (targetUnitIds.Count == 0)
                return false;


            // Effect only once
            TimeSpan time = sim.CurrentGameTime;
            foreach (int targetInstanceId in targetUnitIds)
            {
                var target = instanceTable.GetUnitByInstanceID(targetInstanceId);

                // The amount is computed per target because percent mode depends on each unit's
                // own MaxHP.
                DamageValue dv = new DamageValue(Amount);

                if (AmountIsPercent)
                {
                    // In percent mode Amount is a fraction: 0.1 on a unit with 500 MaxHP queues a
                    // heal of 50.
                    dv = new DamageValue(Amount * target.MaxHP);
                }
                else
                {
                    dv = new DamageValue(Amount);
                }
                // All heals are queued at the current game time, so they land together rather than
                // over time.
                sim.AddPendingHeal(time, targetInstanceId, args.SourceId, this, dv, true);
            }
            return true;
        }
        #endregion Methods 
    }
}
