/*
 * Makes each unit found by the area query, plus the effect's direct target, start a distraction
 * toward the effect's source, with an optional timed expiry. The constructor sets the query to
 * skip elementals, throw victims and units that are already distracted. CacheCalculatedValues sets
 * Duration only when the proto lifetime is Duration. Execute then uses it to choose between a real
 * expiry timer and cInvalidGameTime.
 */
using System;
using EVVONEX.Core.Math;
using EVVONEX.Core.Time;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Adds a command queue item which tells enemy units to move toward the source of this ability effect.
    /// </summary>
    public sealed class DistractUnitEffect : RTSBaseEffectWithQuery
    {
        public TimeSpan Duration;
        public bool InhibitsDistractorWhileActive;

        public DistractUnitEffect(RTSAbility                     parentAbility,
                                  ProtoAbilityDistractUnitEffect protoEffect) :
            base(parentAbility, protoEffect)
        {
            ObjectQuery.IgnoreElementals = true;
            ObjectQuery.IgnoreThrowVictims = true;
            ObjectQuery.IgnoreDistractedUnits = true;

            InhibitsDistractorWhileActive = protoEffect.InhibitsDistractorWhileActive;
        }

        public ProtoAbilityEffectLifeTime EffectLifeTime
        {
            get { return Proto.LifeTime; }
        }

        public override void CacheCalculatedValues()
        {
            base.CacheCalculatedValues();

            // For any other lifetime, Duration keeps its default of zero, so Execute passes
            // cInvalidGameTime.
            if (EffectLifeTime == ProtoAbilityEffectLifeTime.Duration)
            {
                Duration = GetMainEffectDuration();
                Duration = CalculateFinalValue(ProtoAbilityEffectParameter.Duration, Duration);
            }
        }

        protected override bool Execute(RTSBattleSim  sim,
                                        RTSEffectArgs args)
        {
            RTSBattleObject source    = args.GetSource(sim);
            InstanceTable   battleList = sim.InstanceTable;

            var targetUnitIDs = GetTargetUnitIdsContainer();

            // Radius is used as is, without ScaleAOERange, and the query centre comes from args.
            if (Radius.IsGreaterThanZero)
            {
                PrepareQueryForInvoke(sim, args);

                // Returns false when the query fails or no target remains; it returns true only
                // when distraction was started on at least one ID.
                if (!QueryGetObjectsInCells(sim, args, Radius))
                {
                    return false;
                }
            }

            AddTargetToTargetUnitIdsContainer(sim, args);

            if (targetUnitIDs.Count == 0)
            {
                return false;
            }

            // One expiration is created per cast and shared by all targets.
            TimeSpan expiration = 
                Duration > TimeSpan.Zero ? sim.GameTimerCreate(Duration) : RTSSimulation.cInvalidGameTime;

            foreach (int targetID in targetUnitIDs)
            {
                RTSBattleObject target = battleList.GetUnitByInstanceID(targetID);

                // Each target gets its own handle built from that shared expiration.
                EffectLifeTimeHandle handle = BuildLifeTimeHandle(sim, args, expiration);

                target.BeginDistraction(this, source, handle);
            }

            return true;
        }
    }
}
