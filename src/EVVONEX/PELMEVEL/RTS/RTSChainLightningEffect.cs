/*
 * Deals area damage around a target, then sends a lightning bolt from unit to unit, one jump at a
 * time. Execute damages every unit found within Radius and starts a single chain after Delay.
 * PassOnEffect then picks the highest-priority unit not yet hit within ChainDistance and schedules
 * ApplyDamage after the bolt's travel time. ApplyDamage hits that unit, scales the damage by
 * ChainModify, schedules the next PassOnEffect after Delay and splashes nearby units. An
 * ApplyDamageParams object carries the shared hit set, the current damage and the jump count
 * through these timer callbacks.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core.Math;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Time;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class RTSChainLightningEffect : RTSBaseEffectWithQuery
    {
        /// <summary>
        /// Base damage per hit. It is set in CacheCalculatedValues, not in the constructor, so it
        /// only has a meaningful value after that has run.
        /// </summary>
        public FixedPointNumber   Amount;
        /// <summary>
        /// Multiplier applied to the bolt's damage after each jump hit; with 0.8, a 100 damage bolt
        /// drops to 80, then 64.
        /// </summary>
        public FixedPointNumber   ChainModify;
        /// <summary>
        /// Radius of the search for the next jump target, around the center of effect taken from
        /// the shared effect args.
        /// </summary>
        public FixedPointNumber   ChainDistance;
        public FixedPointNumber   ChainProjectileSpeed;
        public TimeSpan           Delay;
        public BitVector64        UnitTags;
        /// <summary>
        /// Maximum number of jumps; -1 means no limit (see HasUnlimitedChaining).
        /// </summary>
        public Int32              ChainLimit;
        public ProtoAbilityChainLightningEffect.ChainModeType ChainMode;
        /// <summary>
        /// When true, the first jump already carries Amount times ChainModify instead of the full
        /// Amount.
        /// </summary>
        public bool               ChainModifyIsAppliedOnFirstHit; 
        
        public RTSChainLightningEffect(RTSAbility parentAbility,
                                       ProtoAbilityChainLightningEffect protoEffect)
            : base(parentAbility, protoEffect)
        {
            ChainModify                    = protoEffect.ChainModify;
            ChainDistance                  = protoEffect.ChainDistance;
            ChainProjectileSpeed           = protoEffect.ChainProjectileSpeed;
            Delay                          = TimeUtils.ToTimeSpan(protoEffect.Delay);
            UnitTags                       = protoEffect.UnitTags;
            ChainLimit                     = protoEffect.ChainLimit;
            ChainMode                      = protoEffect.ChainMode;
            ChainModifyIsAppliedOnFirstHit = protoEffect.ChainModifyIsAppliedOnFirstHit;

            // Units that cannot take damage are left out of every query this effect runs: the
            // first area, each jump search and each splash.
            ObjectQuery.ExcludeCannotTakeDamage = true;
        }

        public bool HasUnlimitedChaining
        {
            get { return ChainLimit == -1; }
        }
        
        public override void CacheCalculatedValues()
        {
            base.CacheCalculatedValues();
            
            // Only the base value of the final damage is kept; GetDamage builds a DamageValue for
            // each target from it.
            Amount = CalculateFinalDamageValue().BaseValue;
            
            Radius = Proto.Radius;
            Radius = CalculateFinalValue(ProtoAbilityEffectParameter.Radius, Radius);
        }

        /// <summary>
        /// Timer callback for one jump landing. A missing or dead target ends the chain here,
        /// because nothing further is scheduled.
        /// </summary>
        private static void ApplyDamage(ApplyDamageParams args)
        {
            if (args.Target == null || args.Target.IsDead)
            {
                return;
            }
            
            // Recording the hit first keeps later jumps from choosing this unit again.
            args.UnitsHit.Add(args.Target.InstanceID);
            
            DamageValue damage = args.Effect.GetDamage(args.DamageAmount, args.Sim, args.Target, false);
            Boolean unitKilled = args.Target.ApplyAttackManual(damage, args.EffectArgs.SourceId, args.Effect);

            // The reduced amount is written back to args, so both the splash below and the next
            // jump use it.
            args.DamageAmount *= args.Effect.ChainModify;

            // In OnUnitKilled mode, a unit that survives stops the chain, and no splash is dealt
            // either.
            if (!unitKilled && args.Effect.ChainMode == ProtoAbilityChainLightningEffect.ChainModeType.OnUnitKilled)
            {
                return;
            }
            
            // pass effect to the next unit
            args.Sim.TimerManager.DelayedCallback(args.Effect.Delay, PassOnEffect, args);

            // if we have splash, handle it here
            
            InstanceTable instanceTable = args.Sim.InstanceTable;
            List<Int32> targetIds = args.Effect.GetTargetUnitIdsContainer();
            SimObjectQuery objectQuery = args.Effect.ObjectQuery;
            args.Effect.PrepareQueryForInvoke(args.Sim, args.EffectArgs);
            objectQuery.IncludeTags = args.Effect.UnitTags;
            
            if (!args.Effect.QueryGetObjectsInCells(args.Sim, args.Target.CenterPoint, args.Effect.Radius))
            {
                return;
            }
            
            args.Effect.AddTargetToTargetUnitIdsContainer(args.Sim, args.EffectArgs);
            
            if (targetIds.Count == 0)
            {
                return;
            }
            
            // Params built in PassOnEffect always set Splash to true; the false value from Execute
            // only ever reaches PassOnEffect.
            if (!args.Splash)
            {
                return;
            }
            
            for (Int32 i = 0; i < targetIds.Count; i++)
            {
                RTSBattleObject targ = instanceTable.GetUnitIfAlive(targetIds[i]);
                
                // The jump target was already damaged above.
                if (targ == null || targ == args.Target)
                {
                    continue;
                }
                
                // Splashed units also count as hit, so the chain never jumps to them.
                args.UnitsHit.Add(targ.InstanceID);
               
                DamageValue damageLocal = args.Effect.GetDamage(args.DamageAmount, args.Sim, targ, false);
                targ.ApplyAttackManual(damageLocal, args.EffectArgs.SourceId, args.Effect);
            }
        }
        
        /// <summary>
        /// Timer callback that picks and launches the next jump. It gets the same params object
        /// ApplyDamage used, so Target is the unit the bolt last struck and DamageAmount is already
        /// reduced.
        /// </summary>
        private static void PassOnEffect(ApplyDamageParams args)
        {
            HashSet<Int32> unitsHit = args.UnitsHit;
            
            InstanceTable instanceTable = args.Sim.InstanceTable;
            List<Int32> targetIds = args.Effect.GetTargetUnitIdsContainer();
            FVector2 originPos = args.EffectArgs.GetTargetCenterOfEffect(args.Sim);
            SimObjectQuery objectQuery = args.Effect.ObjectQuery;
            args.Effect.PrepareQueryForInvoke(args.Sim, args.EffectArgs);
            objectQuery.IncludeTags = args.Effect.UnitTags;
            
            // A failed query, or one that finds nobody, ends the chain.
            if (!args.Effect.QueryGetObjectsInCells(args.Sim, originPos, args.Effect.ChainDistance))
            {
                return;
            }
            
            args.Effect.AddTargetToTargetUnitIdsContainer(args.Sim, args.EffectArgs);
            
            if (targetIds.Count == 0)
            {
                return;
            }
            
            // The limit is checked after the search and compares the count from before the
            // increment. With ChainLimit 2, the first two calls see 0 and 1 and go on; the third
            // sees 2 and stops, giving two jumps. ChainLimit 0 gives none.
            if (!args.Effect.HasUnlimitedChaining)
            {
                // The iteration counter sits on this args object and is copied into the new
                // ApplyDamageParams, so the count carries over across jumps.
                if (args.PassOnEffectIterations++ == args.Effect.ChainLimit)
                {
                    return;
                }
            }
            
            // get the highest priority target
            
            RTSBattleObject highestPriorityTarget = null;
            // The search starts at zero and uses a strict comparison. So a unit whose priority
            // adjustment is zero or less is never chosen, and on a tie the earlier unit in the
            // list wins.
            FixedPointNumber highestPriorityTargetAmount = FixedPointNumber.Zero;
            for (Int32 i = 0; i < targetIds.Count; i++)
            {
                if (unitsHit.Contains(targetIds[i]))
                {
                    continue;
                }
                RTSBattleObject targ = instanceTable.GetUnitByInstanceID(targetIds[i]);
                FixedPointNumber amt = args.Effect.ParentAbility.Proto.GetTargetPriorityAdjustment(args.Team, targ.ProtoUnit, targ.Team, targ.HitpointsFraction, out RelationType _, out Boolean _, targ);
                
                if (amt > highestPriorityTargetAmount)
                {
                    highestPriorityTargetAmount = amt;
                    highestPriorityTarget       = targ;
                }
            }

            // Units already hit are skipped above, so the winner is always new; Add records it
            // as hit.
            if (highestPriorityTarget != null  && unitsHit.Add(highestPriorityTarget.InstanceID))
            {
                args.Sim.UxEventChainLightning(args.Target, highestPriorityTarget, args.Effect.ChainProjectileSpeed, args.Effect);

                // Travel time is distance divided by bolt speed: a unit 6 away with speed 3 gives
                // 2, which ToTimeSpan converts.
                FixedPointNumber delayDist    = FVector2.Distance(originPos, highestPriorityTarget.Position);
                TimeSpan         bulletPassed = TimeUtils.ToTimeSpan(delayDist / args.Effect.ChainProjectileSpeed);
                
                // A fresh params object per jump holds this jump's target, while the hit set and
                // effect args stay shared.
                args.Sim.TimerManager.DelayedCallback(bulletPassed, ApplyDamage, new ApplyDamageParams
                {
                    Target      = highestPriorityTarget,
                    UnitsHit    = unitsHit,
                    Effect      = args.Effect,
                    DamageAmount = args.DamageAmount,
                    EffectArgs = args.EffectArgs,
                    Sim = args.Sim,
                    Splash = true,
                    Team = args.Team,
                    PassOnEffectIterations = args.PassOnEffectIterations
                });
            }
        }
        
        /// <summary>
        /// Returns false when the area query fails or finds nobody; otherwise returns true, even if
        /// no chain starts.
        /// </summary>
        protected override Boolean Execute(RTSBattleSim sim, RTSEffectArgs args)
        {
            HashSet<Int32> unitsHit    = new HashSet<Int32>();
            InstanceTable  instanceTable = sim.InstanceTable;
            List<Int32>    targetIds     = GetTargetUnitIdsContainer();
            FVector2       originPos     = args.GetTargetCenterOfEffect(sim);
            SimObjectQuery objectQuery   = ObjectQuery;
            PrepareQueryForInvoke(sim, args);
            objectQuery.IncludeTags = UnitTags;
            if (!QueryGetObjectsInCells(sim, originPos, Radius))
            {
                return false;
            }

            AddTargetToTargetUnitIdsContainer(sim, args);
            
            if (targetIds.Count == 0)
            {
                return false;
            }

            Boolean hasChained = false;
            
            for (Int32 i = 0; i < targetIds.Count; i++)
            {
                RTSBattleObject targ = instanceTable.GetUnitByInstanceID(targetIds[i]);
                // Every unit hit by the first blast joins the hit set before the delayed
                // PassOnEffect runs, so the chain never jumps back to them.
                unitsHit.Add(targ.InstanceID);
                
                DamageValue damage     = GetDamage(Amount, sim, targ, false);
                Boolean     unitKilled = targ.ApplyAttackManual(damage, args.SourceId, this);

                // Only the first qualifying unit in list order starts a chain; in OnUnitKilled
                // mode, that is the first unit this blast kills.
                if (!hasChained) 
                {
                    if (!unitKilled && ChainMode == ProtoAbilityChainLightningEffect.ChainModeType.OnUnitKilled)
                    {
                        continue;
                    }

                    FixedPointNumber delayedAmount = Amount;
                    
                    if (ChainModifyIsAppliedOnFirstHit)
                    {
                        delayedAmount *= ChainModify;
                    }

                    // should be initially delayed, and then the chaining delay should happen
                    ApplyDamageParams delayedArgs = new ApplyDamageParams
                    {
                        Target       = targ,
                        UnitsHit     = unitsHit,
                        Effect       = this,
                        DamageAmount = delayedAmount,
                        Sim          = sim,
                        EffectArgs   = args,
                        Splash       = false,
                        Team         = ObjectQuery.TeamToRelate
                    };
                
                    // PassOnEffect is scheduled here rather than ApplyDamage, because this unit
                    // was already damaged above.
                    sim.TimerManager.DelayedCallback(Delay, PassOnEffect, delayedArgs);
                    hasChained = true;
                }
            }
            return true;
        }

        /// <summary>
        /// Kept as a class so ApplyDamage and the PassOnEffect it schedules share one instance,
        /// including the updated DamageAmount and PassOnEffectIterations.
        /// </summary>
        private sealed class ApplyDamageParams
        {
            public RTSBattleSim          Sim;
            public RTSBattleObject       Target;
            public RTSChainLightningEffect Effect;
            public HashSet<Int32>        UnitsHit;
            public FixedPointNumber         DamageAmount;
            public int PassOnEffectIterations;
            public RTSEffectArgs EffectArgs;
            public bool Splash;
            /// <summary>
            /// Team used to rate each candidate's priority; Execute takes it from the query's
            /// TeamToRelate.
            /// </summary>
            public Team Team;
        }
    }
}
