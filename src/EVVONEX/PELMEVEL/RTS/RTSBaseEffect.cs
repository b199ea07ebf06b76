/*
 * Base for ability effects: it holds the parent ability and proto, caches values adjusted through
 * the parent ability, and runs an effect either at once or after a projectile's flight time.
 * EffectIndex must hold this effect's index before CacheCalculatedValues runs, since every
 * adjustment is looked up by it, and Chance and Crit keep their defaults until that call. Cast
 * resolves the centre, works out the hit delay, then runs the subclass's Execute directly or from
 * a timer callback. The damage, crit-value and final-value helpers all forward to the parent
 * ability.
 */
using System;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using EVVONEX.Core.Time;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public abstract class RTSBaseEffect : IDisposable
    {
        /// <summary>
        /// Timer payload carrying everything the static ExecuteCallback needs.
        /// </summary>
        private struct ExecuteCallbackParams
        {
            public RTSBattleSim Sim;
            public RTSBaseEffect Effect;
            public RTSEffectArgs EffectArgs;
        }

        public BitVector32 DynamicAbilityEffectFlags;

        // internal
        protected RTSAbility mParentAbility;

        public bool IsRuntimeEffect;

        /// <summary>
        /// Index of this effect within its parent ability, passed to every CalculateFinalValue
        /// lookup; -1 until assigned.
        /// </summary>
        public int EffectIndex = -1;
        
        // cached
        private bool mTargetGround;
        public FixedPointNumber Radius;
        /// <summary>
        /// Trigger chance after ability modifiers, clamped to 0..1 by CacheCalculatedValues.
        /// </summary>
        private FixedPointNumber mChance;
        public ProtoAbilityEffectLifeTime LifeTime;
        public AbilityEffectCritValues Crit;

        protected RTSBaseEffect(RTSAbility parentAbility, ProtoAbilityEffect protoEffect)
        {
            this.mParentAbility = parentAbility;
            this.Proto = protoEffect;
            this.LifeTime = this.Proto.LifeTime;
            // The ground-targeting flag is read once here; Cast uses it to drop a unit id and
            // store a position instead.
            this.mTargetGround = ParentAbility.Proto.TargetGround;
        }

        public bool FlagsCopyRootEffectRadius => this.DynamicAbilityEffectFlags[(int)RTSEffectDynamicFlags.CopyParentRadius];

        public ProtoAbilityEffect Proto { get; private set; }

        public RTSAbility ParentAbility => this.mParentAbility;

        public FixedPointNumber Chance => this.mChance;
        public bool ChanceIsCertain => this.mChance == FixedPointNumber.One;
        public bool ChanceIsZero => this.mChance.IsZero;

        public ProtoAbility ParentProtoAbility => mParentAbility != null ? mParentAbility.Proto : null;
        public FixedPointNumber ProjectileSpeed => mParentAbility != null ? mParentAbility.Proto.ProjectileSpeed : FixedPointNumber.Zero;
        /// <summary>
        /// The effect's own relation types are used when any bit is set; otherwise the parent
        /// ability's are used, and with no parent an empty set.
        /// </summary>
        public BitVector32 RelationTypes => Proto.RelationTypes.Cardinality != 0 ? Proto.RelationTypes : mParentAbility != null ? mParentAbility.Proto.RelationTypes : default;

        /// <summary>
        /// After this, any member that goes through ParentAbility or Proto will throw a null
        /// reference error.
        /// </summary>
        public virtual void Dispose()
        {
            mParentAbility = null;
            
            Proto = null;
        }
        
        public override string ToString()
        {
            string parentName = mParentAbility != null ? mParentAbility.ToString() : "<null-parent>";
            string protoName = Proto != null ? Proto.Type.ToString() : "<null-proto>";
            return string.Format("{0}.{1}", parentName, protoName);
        }

        internal void SetCachedValues(CachedAbilityEffectValues values)
        {
        }

        /// <summary>
        /// Chance is clamped after modifiers, so a modified value of 1.3 becomes 1 and counts as
        /// certain; crit chance and modifier are adjusted from the proto values and then clamped by
        /// ClampChance.
        /// </summary>
        public virtual void CacheCalculatedValues()
        {
            this.mChance = CalculateFinalValue(ProtoAbilityEffectParameter.Chance, Proto.Chance);
            this.mChance = FixedPointNumber.Clamp(mChance, FixedPointNumber.Zero, FixedPointNumber.One);

            this.Crit = Proto.Crit;
            this.Crit.Chance = this.CalculateFinalValue(ProtoAbilityEffectParameter.CritChance, Crit.Chance);
            this.Crit.Modifier = this.CalculateFinalValue(ProtoAbilityEffectParameter.CritModifier, Crit.Modifier);
            this.Crit.ClampChance();
        }

        /// <summary>
        /// A forced crit skips both checks. Otherwise a zero crit never applies, a certain chance
        /// always applies without a roll, and any other chance applies when the roll is at or below
        /// it: a roll of 0.3 against a chance of 0.3 crits.
        /// </summary>
        public bool TryApplyCrit(RTSBattleSim sim, ref DamageValue value, bool forcedCrit)
        {
            if(!forcedCrit)
            {
                if(this.Crit.IsZero)
                {
                    return false;
                }

                if(!this.Crit.ChanceIsCertain)
                {
                    var random = sim.Rand.NextFPN;
                    if(random > this.Crit.Chance)
                    {
                        return false;
                    }
                }
            }

            value.IsCrit = true;
            value.IsForcedCrit = forcedCrit;
            // The crit modifier is added to the existing modifier rather than replacing it, so
            // bonuses stack additively.
            value.Modifier += Crit.Modifier;
            return true;
        }

        /// <summary>
        /// Applies the crit unconditionally, with no roll, and always marks it as not forced.
        /// </summary>
        public bool ApplyCrit(RTSBattleSim sim, ref DamageValue value)
        {
            value.IsCrit = true;
            value.IsForcedCrit = false;
            value.Modifier += Crit.Modifier;
            return true;
        }

        public bool IsTargetImmuneToEffects(RTSBattleObject unit)
        {
            return ParentAbility.IsTargetImmuneToEffects(unit);
        }

        public FixedPointNumber GetDamageModifier(RTSBattleSim sim, RTSBattleObject unit)
        {
            return ParentAbility.GetDamageModifier(sim, unit);
        }

        public DamageValue GetDamage(FixedPointNumber baseDamage, RTSBattleSim sim, RTSBattleObject unit, bool forcedCrit = false)
        {
            return ParentAbility.GetDamage(baseDamage, sim, unit, this, forcedCrit);
        }
        
        protected FixedPointNumber GetMainEffectAmount()
        {
            return ParentAbility.GetMainEffectAmount(Proto);
        }

        protected TimeSpan GetMainEffectDuration()
        {
            return ParentAbility.GetMainEffectDuration(Proto);
        }

        protected FixedPointNumber CalculateFinalValue(ProtoAbilityEffectParameter param, FixedPointNumber baseVal)
        {
            return ParentAbility.CalculateFinalValue(EffectIndex, param, baseVal);
        }

        protected int CalculateFinalValue(ProtoAbilityEffectParameter param, int baseVal)
        {
            return ParentAbility.CalculateFinalValue(EffectIndex, param, baseVal);
        }

        protected TimeSpan CalculateFinalValue(ProtoAbilityEffectParameter param, TimeSpan baseVal)
        {
            return ParentAbility.CalculateFinalValue(EffectIndex, param, baseVal);
        }

        protected AbilityAdjustedValue CalculateFinalDamageValue()
        {
            return ParentAbility.CalculateFinalDamageValue(this);
        }

        /// <summary>
        /// A negative source centre stands for no source and gives no delay, as does a projectile
        /// speed of zero or less.
        /// </summary>
        protected TimeSpan CalculateHitDelay(FVector2 sourceCenter, FVector2 targetCenter)
        {
            if(sourceCenter.IsNegative)
            {
                return TimeSpan.Zero;
            }
            
            FixedPointNumber speed = ProjectileSpeed;
            if (speed <= FixedPointNumber.Zero)
            {
                return TimeSpan.Zero;
            }
            
            FVector2 temp = sourceCenter;
            FixedPointNumber distance = FVector2.Distance(temp, targetCenter);
            // The delay is distance over projectile speed: 10 units at speed 5 gives 2, turned
            // into a TimeSpan by TimeUtils.
            return TimeUtils.ToTimeSpan(distance / ProjectileSpeed);   
        }
        
        protected TimeSpan CalculateHitDelay(RTSSimObject source, FVector2 targetCenter)
        {
            // A missing source is passed on as FVector2.NegativeOne, so the overload above returns
            // zero delay.
            return CalculateHitDelay(source != null ? source.CenterPoint : FVector2.NegativeOne, targetCenter);
        }

        /// <summary>
        /// Returns the handle that ends an effect according to LifeTime; expirationGameTime is only
        /// used for the Duration case.
        /// </summary>
        protected EffectLifeTimeHandle BuildLifeTimeHandle(RTSBattleSim sim, RTSEffectArgs args, TimeSpan expirationGameTime)
        {
            switch (this.LifeTime)
            {
                case ProtoAbilityEffectLifeTime.Duration:
                    {
                        return EffectLifeTimeHandle.FromGameTime(expirationGameTime);
                    }

                case ProtoAbilityEffectLifeTime.InstigatorIsAlive:
                    {
                        // With no source id (-1), the handle is indefinite only for spell or god
                        // abilities; any other sourceless ability falls through to a timer created
                        // from the sim's game time delta.
                        int sourceId = args.SourceId;
                        if(sourceId == -1)
                        {
                            RTSAbilityHandle ahandle = ParentAbility.Handle;
                            if (ahandle.Target == RTSAbilityHandleTarget.Spell ||
                                ahandle.Target == RTSAbilityHandleTarget.God)
                            {
                                return EffectLifeTimeHandle.Indefinite;
                            }
                        }
                        else
                        {
                            // With a source id, the effect's lifetime is tied to that unit.
                            return EffectLifeTimeHandle.FromUnit(sim, sourceId);
                        }
                        
                        return EffectLifeTimeHandle.FromGameTime(sim.GameTimerCreate(sim.GameTimeDelta));
                    }

                case ProtoAbilityEffectLifeTime.Indefinite:
                    {
                        return EffectLifeTimeHandle.Indefinite;
                    }
            }

            // Any LifeTime value not handled above gets the same GameTimeDelta timer.
            return EffectLifeTimeHandle.FromGameTime(sim.GameTimerCreate(sim.GameTimeDelta));
        }

        protected FVector2 GetCenterOfEffect(RTSBattleSim sim, RTSEffectArgs args)
        {
            // CenterAroundSource picks the source's centre of effect; otherwise the target's is
            // used.
            FVector2 centerOfEffect = ParentAbility.Proto.CenterAroundSource ? args.GetSourceCenterOfEffect(sim) : args.GetTargetCenterOfEffect(sim);
            return centerOfEffect;
        }

        public virtual bool Cast(RTSBattleSim sim, RTSEffectArgs args)
        {
            FVector2 centerOfEffect = GetCenterOfEffect(sim, args);
            // Ground-targeted abilities clear the unit id on the centred side and store the
            // resolved centre in TargetPosition, so later steps use the point rather than a unit.
            if (mTargetGround)
            {
                if (ParentAbility.Proto.CenterAroundSource)
                {
                    args.SourceId = -1;
                }
                else
                {
                    args.TargetId = -1;
                }
                
                args.TargetPosition = centerOfEffect.ToVec2i16();
            }
            
            TimeSpan hitDelay = CalculateHitDelay(args.GetSource(sim), centerOfEffect);
            // Zero delay runs Execute now and returns its result; otherwise Cast returns true at
            // once, and the later Execute result is discarded.
            if (hitDelay == TimeSpan.Zero)
            {
                return Execute(sim, args);
            }
          
            sim.TimerManager.DelayedCallback<ExecuteCallbackParams>(
                hitDelay, 
                ExecuteCallback,
                new ExecuteCallbackParams()
                {
                    Sim = sim,
                    Effect = this,
                    EffectArgs = args
                });
            return true;
        }

        private static void ExecuteCallback(ExecuteCallbackParams args)
        {
            args.Effect.Execute(args.Sim, args.EffectArgs);
        }

        /// <summary>
        /// Subclasses override this; the base does nothing and reports failure.
        /// </summary>
        protected virtual bool Execute(RTSBattleSim sim, RTSEffectArgs args)
        {
            return false;
        }
    }
}
