/*
 * Implements a chain-lightning ability effect: a cast either sets units on lightning or, for units
 * already on lightning, starts a chain that jumps from unit to unit through delayed timer
 * callbacks. Execute finds the affected units, rolls for each one, and collects chain starts that
 * it hands to PassOnEffect only after its loop ends. PassOnEffect picks the best unhit unit near
 * the last target and schedules ApplyDamage after the bolt's travel time. ApplyDamage deals
 * dampened damage and, while hops remain, schedules PassOnEffect again after the pass-on delay.
 * One ApplyDamageParams object carries each hop's state, and every hop of a chain shares one
 * HashSet of hit instance ids, so a chain never returns to a unit.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core.Math;
using EVVONEX.Core.Time;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class LightningDamageUnitEffect : RTSBaseEffectWithQuery
    {
        /// <summary>
        /// State for one hop of a chain, passed as the timer callback argument; PassOnEffect builds
        /// a fresh instance per hop, but ApplyDamage hands its own instance on to PassOnEffect
        /// after changing its Dampener.
        /// </summary>
        private class ApplyDamageParams
        {
            public RTSBattleSim Sim;
            public RTSBattleObject Target;
            public LightningDamageUnitEffect Effect;
            /// <summary>
            /// Shared by all hops of one chain; Execute creates one set per chain start.
            /// </summary>
            public HashSet<int> UnitsHit;
            /// <summary>
            /// Running damage multiplier; ApplyDamage multiplies it by LightningEffectPassOnAmount
            /// before dealing damage, so it shrinks with each hop when that amount is below one.
            /// </summary>
            public FixedPointNumber Dampener;
            public RTSEffectArgs EffectArgs;
            public bool Splash;
            public Team Team;
            /// <summary>
            /// Hops still allowed after this one; PassOnEffect passes it on minus one, and
            /// ApplyDamage only schedules another pass while it is above zero.
            /// </summary>
            public int PassOnLeft;
        }

        public TimeSpan Duration;
        public FixedPointNumber Damage;
        public FixedPointNumber SetOnLightningChance;
        public FixedPointNumber LightningEffectPassOnChance;
        public FixedPointNumber LightningEffectPassOnAmount;
        public FixedPointNumber LightningEffectPassOnSpeed;
        public TimeSpan LightningEffectPassOnDelay;
        public FixedPointNumber LightningEffectPassOnDistance;
        public int LightningEffectPassOnLimit;

        public LightningDamageUnitEffect(RTSAbility parentAbility, ProtoAbilityLightningDamageEffect protoEffect) : base(parentAbility, protoEffect)
        {
            Duration = protoEffect.Duration;
            Damage = protoEffect.Amount;
            SetOnLightningChance = protoEffect.SetOnLightningChance;

            // Each pass-on setting comes from the parent ability's proto unless that field holds
            // its sentinel (TimeSpan.MinValue, FixedPointNumber.NegativeOne or -1), in which case
            // the battle-wide value from RTSData.ProtoGlobals is used.
            if (parentAbility.Proto.LightningEffectPassOnDelay != TimeSpan.MinValue)
            {
                LightningEffectPassOnDelay = parentAbility.Proto.LightningEffectPassOnDelay;
            }
            else
            {
                LightningEffectPassOnDelay = RTSData.ProtoGlobals.Battle.LightningEffectPassOnDelay;
            }

            if (parentAbility.Proto.LightningEffectPassOnChance != FixedPointNumber.NegativeOne)
            {
                LightningEffectPassOnChance = parentAbility.Proto.LightningEffectPassOnChance;
            }
            else
            {
                LightningEffectPassOnChance = RTSData.ProtoGlobals.Battle.LightningEffectPassOnChance;
            }

            if (parentAbility.Proto.LightningEffectPassOnAmount != FixedPointNumber.NegativeOne)
            {
                LightningEffectPassOnAmount = parentAbility.Proto.LightningEffectPassOnAmount;
            }
            else
            {
                LightningEffectPassOnAmount = RTSData.ProtoGlobals.Battle.LightningEffectPassOnAmount;
            }

            if (parentAbility.Proto.LightningEffectPassOnSpeed != FixedPointNumber.NegativeOne)
            {
                LightningEffectPassOnSpeed = parentAbility.Proto.LightningEffectPassOnSpeed;
            }
            else
            {
                LightningEffectPassOnSpeed = RTSData.ProtoGlobals.Battle.LightningEffectPassOnSpeed;
            }

            if (parentAbility.Proto.LightningEffectPassOnDistance != FixedPointNumber.NegativeOne)
            {
                LightningEffectPassOnDistance = parentAbility.Proto.LightningEffectPassOnDistance;
            }
            else
            {
                LightningEffectPassOnDistance = RTSData.ProtoGlobals.Battle.LightningEffectPassOnDistance;
            }

            if (parentAbility.Proto.LightningEffectPassOnLimit != -1)
            {
                LightningEffectPassOnLimit = parentAbility.Proto.LightningEffectPassOnLimit;
            }
            else
            {
                LightningEffectPassOnLimit = RTSData.ProtoGlobals.Battle.LightningEffectPassOnLimit;
            }
            
            // The same query serves the initial search, every hop's neighbour search and the
            // direct-target filter check, so units that cannot take damage are dropped from all
            // three.
            ObjectQuery.ExcludeCannotTakeDamage = true;
        }

        public override void CacheCalculatedValues()
        {
            base.CacheCalculatedValues();
            
            Radius = Proto.Radius;

            // Radius is rebuilt from the proto on every call before ability modifiers are applied,
            // so repeated calls do not stack the adjustment.
            Radius = CalculateFinalValue(ProtoAbilityEffectParameter.Radius, Radius);

            // if this is attached to a damage effect, allow that damage effect to modify our damage
            RTSDamageUnitEffect damageEffect = this.ParentAbility.RootEffect as RTSDamageUnitEffect;
            if (damageEffect != null)
            {
                // Otherwise Damage keeps the proto Amount set in the constructor; only the base
                // value of the root damage effect's final damage is taken here.
                Damage = ParentAbility.CalculateFinalDamageValue(damageEffect).BaseValue;
            }
        }

        /// <summary>
        /// Runs when a bolt reaches its target; a null or dead target ends the chain there, with no
        /// damage and no further hops.
        /// </summary>
        private static void ApplyDamage(ApplyDamageParams args)
        {
            if (args.Target == null || args.Target.IsDead)
            {
                return;
            }
            
            args.UnitsHit.Add(args.Target.InstanceID);

            // The multiply happens before damage is dealt, so each hop pays it once more than the
            // hop before: with a pass-on amount of 0.5, Execute starts the dampener at 0.5, the
            // first hop deals 0.25 of Damage and the second 0.125.
            args.Dampener *= args.Effect.LightningEffectPassOnAmount;
            
            if (args.PassOnLeft > 0)
            {
                // The same args object is handed on, carrying the updated Dampener and this target
                // as the next search centre. With a limit of 3 the hops carry 2, 1 and 0, so the
                // chain makes three hops; with a limit of 0 it still makes one, because Execute
                // calls PassOnEffect directly.
                args.Sim.TimerManager.DelayedCallback(args.Effect.LightningEffectPassOnDelay, PassOnEffect, args);
            }
            
            // Crit and other modifiers come from GetDamage on the parent ability; the dampener
            // then scales only the base value.
            DamageValue dmgValue = args.Effect.GetDamage(args.Effect.Damage, args.Sim, args.Target);
            dmgValue.BaseValue *= args.Dampener;
            args.Target.ApplyAttackManual(dmgValue, args.EffectArgs.SourceId, args.Effect);
        }

        /// <summary>
        /// Picks the next unit for a chain and schedules its hit. It reuses the effect's shared
        /// target-id list, which GetTargetUnitIdsContainer clears, so it must not run while a
        /// caller is still enumerating that list.
        /// </summary>
        private static void PassOnEffect(ApplyDamageParams args)
        {
            HashSet<int> hitUnits = args.UnitsHit;
            InstanceTable table = args.Sim.InstanceTable;
            List<int> unitIds = args.Effect.GetTargetUnitIdsContainer();
            FVector2 center = args.Target.CenterPoint;
            SimObjectQuery query = args.Effect.ObjectQuery;
            
            // The query is prepared again for every hop because QueryGetObjectsInCells clears the
            // self object and the priority filter after each search.
            args.Effect.PrepareQueryForInvoke(args.Sim, args.EffectArgs);
            
            // The search radius is the per-ability LightningEffectPassOnDistance, which falls back
            // to the battle globals when the ability does not set it.
            if (!args.Effect.QueryGetObjectsInCells(args.Sim, center, args.Effect.LightningEffectPassOnDistance))
            {
                return;
            }
            
            // The cast's own target is appended if it is alive and passes the query filter, even
            // when it lies outside the search circle; the hit set still keeps it from being chosen
            // a second time.
            args.Effect.AddTargetToTargetUnitIdsContainer(args.Sim, args.EffectArgs);
        
            int count = unitIds.Count;
            if (count == 0)
            {
                return;
            }
            
            RTSBattleObject bestTarget = null;
            // Starting at -1 means a unit is chosen only if its priority adjustment exceeds -1; on
            // equal priority the earlier unit in the list wins.
            FixedPointNumber bestTargetPriority = FixedPointNumber.NegativeOne;
            for (int i = 0; i < count; ++i)
            {
                RTSBattleObject victim = table.GetUnitByInstanceID(unitIds[i]);
                
                if (hitUnits.Contains(victim.InstanceID))
                {
                    continue;
                }
                
                FixedPointNumber priority = args.Effect.ParentAbility.Proto.GetTargetPriorityAdjustment(
                    args.Team, victim.ProtoUnit, victim.Team, victim.HitpointsFraction, 
                    out RelationType relationType, out bool battleObjectStateMatch, victim);
                if (priority > bestTargetPriority)
                {
                    bestTargetPriority = priority;
                    bestTarget = victim;
                }
            }
            
            if (bestTarget != null)
            {
                // The unit is marked hit when it is chosen, before the bolt lands; ApplyDamage
                // adds it again later, which the set ignores.
                if (hitUnits.Add(bestTarget.InstanceID))
                {
                    args.Sim.UxEventChainLightning(args.Target, bestTarget, args.Effect.LightningEffectPassOnSpeed, args.Effect);
                    FixedPointNumber distance = FVector2.Distance(center, bestTarget.Position);
                    // Travel time is distance over pass-on speed, measured from the previous
                    // target's centre point to the new target's position: 6 units at speed 3 gives
                    // 2, converted by ToTimeSpan.
                    TimeSpan travelTime = (distance / args.Effect.LightningEffectPassOnSpeed).ToTimeSpan();

                    // Each hop gets a fresh parameter object but shares the hit set, effect args
                    // and team, and starts from the dampener as it stood after the previous hit.
                    args.Sim.TimerManager.DelayedCallback(travelTime, ApplyDamage, new ApplyDamageParams()
                    {
                        Target = bestTarget,
                        UnitsHit = hitUnits,
                        Effect = args.Effect,
                        Dampener = args.Dampener,
                        EffectArgs = args.EffectArgs,
                        Sim = args.Sim,
                        Splash = true,
                        Team = args.Team,
                        PassOnLeft = args.PassOnLeft - 1
                    });
                }
            }
        }

        /// <summary>
        /// Returns false only when no unit is found; once any unit is in the list it returns true,
        /// even if no roll succeeds.
        /// </summary>
        protected override bool Execute(RTSBattleSim sim, RTSEffectArgs args)
        {
            InstanceTable table = sim.InstanceTable;
            List<int> unitIds = GetTargetUnitIdsContainer();

            // Without a live source, the pass-on roll is left unscaled.
            FixedPointNumber chanceForEffect = FixedPointNumber.One;
            RTSBattleObject source = args.GetSource(sim);
            if (source != null)
            {
                chanceForEffect = source.ApplyElementChance;
            }

            if (this.Radius > FixedPointNumber.Zero)
            {
                // Only the initial search is scaled by the sim's AOE scale; the hop searches in
                // PassOnEffect use LightningEffectPassOnDistance unscaled.
                FixedPointNumber radius = this.Radius * sim.ScaleAOERange;
                FVector2 centerOfEffect = this.GetCenterOfEffect(sim, args);
            
                PrepareQueryForInvoke(sim, args);

                // get all units in the searching area
                if (!QueryGetObjectsInCells(sim, centerOfEffect, radius))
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

            // Chain starts are deferred until the loop ends because PassOnEffect clears and
            // refills the same target-id list being enumerated here, and changing a List during
            // foreach throws.
            List<ApplyDamageParams> deferredEffects = new List<ApplyDamageParams>();

            // apply effect on every unit container within sphere
            foreach (int unitId in unitIds)
            {
                RTSBattleObject unit = table.GetUnitByInstanceID(unitId);

                // The pass-on roll is multiplied by the source's element chance before the
                // comparison: a roll of 0.4 with an element chance of 1 gives 0.4, which starts a
                // chain against a pass-on chance of 0.5. A unit set on lightning during this loop
                // takes the other branch, so it can only start a chain on a later cast.
                if (unit.IsOnLightning)
                {
                    // units on lightning get passOn chance
                    // early out if we wont pass this effect on
                    if (sim.Rand.NextFPN * chanceForEffect < LightningEffectPassOnChance)
                    {
                        // Each chain start gets its own hit set seeded with this unit, so separate
                        // chains may hit the same unit. The starting unit takes no damage from the
                        // chain; the first damage lands on the unit PassOnEffect picks next to it.
                        HashSet<int> hitUnits = new HashSet<int>();
                        hitUnits.Add(unit.InstanceID);

                        ApplyDamageParams argsParam = new ApplyDamageParams()
                        {
                            Target = unit,
                            UnitsHit = hitUnits,
                            Effect = this,
                            Dampener = LightningEffectPassOnAmount,
                            Sim = sim,
                            EffectArgs = args,
                            Splash = false,
                            Team = ObjectQuery.TeamToRelate,
                            PassOnLeft = LightningEffectPassOnLimit
                        };

                        deferredEffects.Add(argsParam);
                    }
                }
                else
                {
                    // Units not yet on lightning roll against SetOnLightningChance, unscaled by
                    // the element chance, and are skipped when immune to the DaedalusLightning
                    // stun type; units already on lightning are not refreshed here.
                    if (sim.Rand.NextFPN < SetOnLightningChance && !unit.CachedValues.UnitValues.StunEffectTypeImmunities[(int)EStunEffectType.DaedalusLightning]) 
                    {
                        unit.SetOnLightning(Duration);
                    }
                }
            }

            for (int i = 0; i < deferredEffects.Count; ++i)
            {
                // Each call runs now, not after the pass-on delay, so the first hop's search
                // happens during this cast.
                PassOnEffect(deferredEffects[i]);
            }

            return true;
        }
    }
}
