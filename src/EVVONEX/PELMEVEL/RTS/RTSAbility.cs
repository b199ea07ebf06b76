/*
 * Models one ability at battle runtime, bound to a card reference and optionally to an owning
 * unit. It keeps the resolved protos, the runtime effects built from the proto's effect list, a
 * trigger mask, a ready time for cooldowns and a use counter. When cached values from the team's
 * card cache are attached, they take priority over proto values for cost, range, timing and
 * per-effect parameters. Temporary parameter mods sit in slot lists tracked by a 64-bit mask and
 * are expired before each cast. A spell's main ability also fires its spell passives on damage or
 * kill by scheduling their casts through simulation timers.
 */
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using EVVONEX.Core.Time;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Each public constructor and factory ends in SetCardReference, which resolves the protos and
    /// builds Effects. The private copy constructor instead rebuilds Effects straight from the
    /// source's proto ability.
    /// </summary>
    public sealed class RTSAbility : IDisposable
    {
        /// <summary>
        /// Position in Effects of the proto's root effect, or -1 when there is none.
        /// InitEffectsFromProtoAbility sets it, and RootEffect and the radius copy in
        /// CalculateFinalValue read it.
        /// </summary>
        private int mRootEffectIndex = -1;
        private TeamCardCachedValues mOwnerCardCachedValues;
        private UnitTagsData mOwnerUnitTags;
        /// <summary>
        /// When non-null, this takes priority over the proto for activation cost, UX, ranges,
        /// warmup, cast time, cooldown, root amount and duration, and per-effect values.
        /// SetCachedValues assigns it.
        /// </summary>
        private CachedAbilityValues mCachedValues;
        public RTSAbilityHandle Handle = RTSAbilityHandle.Null;
        public RuntimeCardReference CardReference = RuntimeCardReference.Null;
        /// <summary>
        /// One bit per ProtoAbility.AbilityTrigger, indexed by the enum's integer value. It is
        /// copied from the proto whenever effects are rebuilt, and SetRuntimeOverrides can replace
        /// it.
        /// </summary>
        public BitVector32 Triggers;
        /// <summary>
        /// Parallel to mParameterModEffectsLifeTimes and indexed by slot. A slot holds a live mod
        /// only while its bit is set in mActiveParameterModEffectIndices. Both lists are created on
        /// the first AddParameterMod.
        /// </summary>
        private List<AbilityParameterModEffect> mParameterModEffects;
        private List<EffectLifeTimeHandle> mParameterModEffectsLifeTimes;
        public ProtoCard ProtoCard;
        public ProtoSpell ProtoSpell;
        public int OwnerUnitId = -1;
        private ProtoAbility mProtoAbility;
        /// <summary>
        /// -1 means unlimited: IsAbilityStillUsable is true for any nonzero value, and
        /// ScheduleCastAbility only decrements positive counts. 0 means the ability is used up.
        /// </summary>
        public int NumUses = -1;
        /// <summary>
        /// Once this is set, later AddAdditionalEffects calls add nothing, even when they are given
        /// a different list.
        /// </summary>
        private bool mAppliedAdditionalEffects;
        public bool IsRuntimeAbility;
        /// <summary>
        /// Used only when strictly positive. A zero span leaves the cached or proto cooldown in
        /// effect.
        /// </summary>
        public TimeSpan CooldownTimeOverride;
        /// <summary>
        /// NegativeOne marks "no override". HasOverrideChanceValue requires a positive value, so an
        /// override of zero counts as absent.
        /// </summary>
        private FixedPointNumber mOverrideChanceValue = FixedPointNumber.NegativeOne;
        /// <summary>
        /// Bit i marks slot i of the parameter mod lists as active. The 64 bits cap concurrent mods
        /// at 64, which is why AddParameterMod checks IsAllSet.
        /// </summary>
        private BitVector64 mActiveParameterModEffectIndices = default(BitVector64);

        /// <summary>
        /// Timers for passive casts scheduled by this ability. Finished entries are set to null
        /// rather than removed, so their slots can be reused.
        /// </summary>
        private List<RTSTimerBase> mScheduledAbilityCasts;
        /// <summary>
        /// Number of non-null entries in mScheduledAbilityCasts. A value of 0 lets the update and
        /// cancel paths skip the list, which may be null.
        /// </summary>
        private int mScheduledAbilityCastsActive;

        /// <summary>
        /// Shared base for every constructor. Without an owner, OwnerUnitId stays -1 and Sim stays
        /// null until a factory or SetSimForSpellHack assigns it. ReadyTime starts invalid until
        /// SetReadyTimer runs.
        /// </summary>
        private RTSAbility(RTSBattleObject ownerUnit = null)
        {
            OwnerUnitId = ownerUnit != null ? ownerUnit.InstanceID : -1;
            ReadyTime = RTSSimulation.cInvalidGameTime;
            Effects = new List<RTSBaseEffect>();
            if (ownerUnit != null)
            {
                mOwnerUnitTags = ownerUnit.ProtoUnit.TagsData;
                Sim = ownerUnit.mSimulation;
            }
        }
        public RTSAbility(RuntimeCardReference card)
            : this((RTSBattleObject)null)
        {
            SetCardReference(card, null);
        }
        /// <summary>
        /// Takes its card reference from the owner unit, but the given ProtoAbility replaces the
        /// card's own ability.
        /// </summary>
        public RTSAbility(RTSBattleObject ownerUnit, ProtoAbility ability)
            : this(ownerUnit)
        {
            SetCardReference(ownerUnit.RuntimeCardReference, ability);
        }
        public RTSAbility(RTSCardInstanceData card)
            : this((RTSBattleObject)null)
        {
            SetCardReference(new RuntimeCardReference(card), null);
        }
        /// <summary>
        /// Copies the identity, the protos, the cached values and the ready time, then builds a
        /// fresh Effects list from the proto ability. Fields not assigned here keep their defaults.
        /// These include parameter mods, scheduled casts, CooldownTimeOverride, the chance
        /// override, the owner card cached values and skill-added effects. Triggers is also reset
        /// from the proto.
        /// </summary>
        private RTSAbility(RTSAbility src)
            : this((RTSBattleObject)null)
        {
            mOwnerUnitTags = src.mOwnerUnitTags;
            mCachedValues = src.mCachedValues;
            Sim = src.Sim;
            Handle = src.Handle;
            CardReference = src.CardReference;
            ProtoCard = src.ProtoCard;
            ProtoSpell = src.ProtoSpell;
            mProtoAbility = src.mProtoAbility;
            OwnerUnitId = src.OwnerUnitId;
            NumUses = src.NumUses;
            IsRuntimeAbility = src.IsRuntimeAbility;
            SetReadyTimer(src.ReadyTime);
            InitEffectsFromProtoAbility();
        }
        private bool HasOverrideChanceValue
        {
            get
            {
                return mOverrideChanceValue.IsPositive;
            }
        }
        public RTSBattleSim Sim { get; private set; }
        public TimeSpan ReadyTime { get; private set; }
        public List<RTSBaseEffect> Effects { get; private set; }
        public bool AnyEffectsUseParameterMods { get; private set; }
        /// <summary>
        /// A god passive is identified only by its handle target, not by any proto data.
        /// </summary>
        public bool IsGodPassiveAbility
        {
            get
            {
                return Handle.Target == RTSAbilityHandleTarget.God;
            }
        }
        public bool IsSpellAbility
        {
            get
            {
                // A negative SpellPassiveIndex marks the spell's main ability. Passives attached
                // to the spell carry an index of 0 or more.
                return Handle.Target == RTSAbilityHandleTarget.Spell && Handle.SpellPassiveIndex < 0;
            }
        }
        public bool IsSpellPassiveAbility
        {
            get
            {
                return Handle.Target == RTSAbilityHandleTarget.Spell && Handle.SpellPassiveIndex >= 0;
            }
        }
        public RTSBaseEffect RootEffect
        {
            get
            {
                // Indexes Effects directly, so mRootEffectIndex must stay within the current list.
                return mRootEffectIndex != -1 ? this.Effects[this.mRootEffectIndex] : null;
            }
        }
        public ProtoAbility Proto
        {
            get
            {
                return this.mProtoAbility;
            }
        }
        public int CardLevel
        {
            get
            {
                return CardReference.Stars;
            }
        }
        public Team UserTeam
        {
            get
            {
                // A null handle has no team, so Team.None is returned instead of reading
                // Handle.Team.
                if (Handle.IsNull)
                {
                    return Team.None;
                }
                return Handle.Team;
            }
        }
        /// <summary>
        /// Sim is assigned before SetCardReference builds the effects. ReadyTime is set to the
        /// current game time rather than left invalid.
        /// </summary>
        public static RTSAbility ForSpellPassiveAbility(RTSBattleSim sim, RuntimeCardReference spellCard, ProtoAbility protoAbility)
        {
            RTSAbility result = new RTSAbility((RTSBattleObject)null);
            result.Sim = sim;
            result.SetCardReference(spellCard, protoAbility);
            result.SetReadyTimer(sim.CurrentGameTime);
            return result;
        }
        public static RTSAbility ForGodPassiveAbility(RTSBattleSim sim, ProtoAbility protoAbility)
        {
            RTSAbility result = new RTSAbility((RTSBattleObject)null);
            result.Sim = sim;
            // God passives have no card of their own, so a card reference is synthesised from the
            // proto ability with 1 as its second argument. The same proto is also passed as the
            // override.
            result.SetCardReference(new RuntimeCardReference(protoAbility, 1), protoAbility);
            result.SetReadyTimer(sim.CurrentGameTime);
            return result;
        }
        public static void GetRTSAbilityAndUpgradeRTSAbility(RuntimeCardReference cardRef, RuntimeCardReference upgradeCardRef, out RTSAbility abil, out RTSAbility upgradeAbil)
        {
            // Both abilities are built without a Sim, as with the other card-reference
            // constructors.
            abil = new RTSAbility(cardRef);
            upgradeAbil = new RTSAbility(upgradeCardRef);
        }

        public static void GetRTSAbilityForCardRef(RuntimeCardReference cardRef, out RTSAbility abil)
        {
            abil = new RTSAbility(cardRef);
        }

        public RTSAbility Clone()
        {
            // Goes through the private copy constructor, so the clone owns separate effect
            // instances created from the proto.
            RTSAbility clone = new RTSAbility(this);
            return clone;
        }
        public void Dispose()
        {
        }
        public override string ToString()
        {
            return (mProtoAbility != null) ? mProtoAbility.Name : "<null-proto>";
        }
        private void ClearEffects()
        {
            // Each runtime effect is disposed before the list is emptied.
            foreach (RTSBaseEffect current in Effects)
            {
                current.Dispose();
            }
            Effects.Clear();
        }
        private void InitEffectsFromProtoAbility()
        {
            // With no proto, this asserts and returns, leaving Effects and Triggers as they were.
            if (mProtoAbility == null)
            {
                BFDebug.Assert("mProtoAbility != null");
                return;
            }
            Triggers = mProtoAbility.Triggers;

            ClearEffects();
            ProtoAbilityEffect rootEffect = this.mProtoAbility.RootEffect;
            foreach (ProtoAbilityEffect current in this.mProtoAbility.Effects)
            {
                // A proto effect may produce no runtime effect. It is then skipped, so EffectIndex
                // counts positions in Effects rather than in the proto list. For example, with
                // proto effects A, B and C where B yields null, A gets index 0 and C gets index 1.
                RTSBaseEffect effect = current.CreateRuntimeEffect(this);
                if (effect == null)
                {
                    continue;
                }
                effect.EffectIndex = Effects.Count;
                if (current == rootEffect)
                {
                    this.mRootEffectIndex = Effects.Count;
                }
                this.Effects.Add(effect);
            }
        }
        /// <summary>
        /// Appends skill-granted effects after the proto's effects, with continuing indices, and
        /// flags them IsRuntimeEffect. It runs at most once per instance; a null list returns
        /// before the flag is set.
        /// </summary>
        private void AddAdditionalEffects(List<ProtoAbilityEffect> additionalEffects)
        {
            if (additionalEffects == null)
            {
                return;
            }
            if (this.mAppliedAdditionalEffects)
            {
                return;
            }
            this.mAppliedAdditionalEffects = true;
            foreach (ProtoAbilityEffect current in additionalEffects)
            {
                RTSBaseEffect effect = current.CreateRuntimeEffect(this);
                if (effect == null)
                {
                    continue;
                }
                effect.EffectIndex = Effects.Count;
                effect.IsRuntimeEffect = true;
                this.Effects.Add(effect);
            }
        }
        /// <summary>
        /// Resets AnyEffectsUseParameterMods, lets each effect recompute its own cached values, and
        /// then pushes per-index cached effect values onto the effects that have them. The
        /// per-index step follows the effects' own recompute.
        /// </summary>
        public void CalculateCachedValues()
        {
            AnyEffectsUseParameterMods = false;
            foreach (RTSBaseEffect current in Effects)
            {
                current.CacheCalculatedValues();
            }
            if (mCachedValues != null)
            {
                for (int i = 0; i < Effects.Count; i++)
                {
                    if (!mCachedValues.HasAbilityEffectValues(i))
                    {
                        continue;
                    }
                    RTSBaseEffect effect = Effects[i];
                    CachedAbilityEffectValues abilityEffectValues = mCachedValues.GetAbilityEffectValues(i);
                    effect.SetCachedValues(abilityEffectValues);
                }
            }
        }
        /// <summary>
        /// The owner is looked up by id on every call instead of being held as a reference. The
        /// result is null when there is no sim or no owner id.
        /// </summary>
        public RTSBattleObject GetOwnerUnit(RTSBattleSim sim)
        {
            if (sim == null || OwnerUnitId == -1)
                return null;

            RTSBattleObject unit = sim.InstanceTable.GetUnitIfAlive(OwnerUnitId);
            return unit;
        }
        public void SetReadyTimer(TimeSpan gameTime)
        {
            ReadyTime = gameTime;
        }
        internal void SetSimForSpellHack(BattleCardData spell, RTSBattleSim sim)
        {
            // Only accepts a spell whose Ability is this same instance. Otherwise it asserts and
            // leaves Sim unchanged.
            if (spell.Ability != this)
            {
                BFDebug.Assert("This method is only for working around the fact that BattleCardData lazily creates its Ability without the Sim: {0} != {1}", new object[]
                {
                 spell.Ability,
                 this
                });
                return;
            }
            Sim = sim;
        }
        /// <summary>
        /// The cooldown is scaled by the owner's speed modifier when the owner is found. If it is
        /// positive, the ready time becomes a timer that far ahead; otherwise the ability is ready
        /// at the current game time.
        /// </summary>
        public void AdjustReadyTimeWithCooldown(RTSBattleSim sim)
        {
            RTSBattleObject ownerUnit = GetOwnerUnit(sim);
            if (GetCooldownTimeSpan(ownerUnit) > TimeSpan.Zero)
            {
                TimeSpan readyTime = sim.GameTimerCreate(GetCooldownTimeSpan(ownerUnit));
                SetReadyTimer(readyTime);
            }
            else
            {
                SetReadyTimer(sim.CurrentGameTime);
            }
        }
        /// <summary>
        /// The owner must be non-null. The delay is the owner's current work rate times its speed
        /// modifier, plus timeAdjustment.
        /// </summary>
        public void AdjustReadyTimeWithWorkRate(RTSBattleSim sim, RTSBattleObject owner, FixedPointNumber timeAdjustment)
        {
            WorkRateOutput currentWorkOutput = owner.CurrentWorkOutput;
            TimeSpan readyTime = sim.GameTimerCreate(currentWorkOutput.Rate * owner.SpeedModifierScalar + timeAdjustment);
            SetReadyTimer(readyTime);
        }
        /// <summary>
        /// A non-null overrideAbility replaces the card's own ability. Effects are then rebuilt,
        /// which also resets Triggers and the root effect index.
        /// </summary>
        private void SetCardReference(RuntimeCardReference cardRef, ProtoAbility overrideAbility = null)
        {
            CardReference = cardRef;
            ProtoCard = CardReference.CardProto;
            ProtoSpell = CardReference.ProtoSpell;
            mProtoAbility = CardReference.ProtoAbility;
            if (overrideAbility != null)
            {
                mProtoAbility = overrideAbility;
            }
            this.InitEffectsFromProtoAbility();
        }

        /// <summary>
        /// Stores both cache objects. For each skill that copies effects in, it notes the effect
        /// count before adding, so only the newly appended effects get that skill's dynamic flags.
        /// It then recalculates cached values. When values is null, nothing is recalculated.
        /// </summary>
        internal void SetCachedValues(TeamCardCachedValues ownerCardValues, CachedAbilityValues values)
        {
            mOwnerCardCachedValues = ownerCardValues;
            mCachedValues = values;
            if (mCachedValues != null)
            {
                if (mCachedValues.HasEffectsToAddFromSkills)
                {
                    foreach (ProtoSkillEffectCopyAbilityEffects current in mCachedValues.EffectsToAddFromSkills)
                    {
                        int count = Effects.Count;
                        AddAdditionalEffects(current.SourceAbilityEffects);
                        for (int i = count; i < Effects.Count; i++)
                        {
                            RTSBaseEffect effect = Effects[i];
                            effect.DynamicAbilityEffectFlags = current.DynamicAbilityEffectFlags;
                        }
                    }
                }
                CalculateCachedValues();
            }
        }
        internal void SetRuntimeOverrides(ProtoSkillEffectAddAbility effect)
        {
            // Each override applies only when its Has flag is set. Otherwise the current Triggers
            // or chance override stays.
            if (effect.HasOverrideTriggers)
            {
                Triggers = effect.OverrideTriggers;
            }
            if (effect.HasOverrideChance)
            {
                mOverrideChanceValue = effect.OverrideChance;
            }
        }
        public bool CanPayAbilityCost(FixedPointNumber currentPoints)
        {
            // Compares against ActivationCost, so the team's mana-cost modifier is included.
            return currentPoints >= ActivationCost;
        }
        public bool IsAbilityStillUsable
        {
            get
            {
                // True for -1 (unlimited) and for any positive count.
                return (NumUses != 0);
            }
        }
        public bool IsAbilityOnCooldown(TimeSpan currentGameTime)
        {
            return !ReadyTime.GameTimerHasFinished(currentGameTime);
        }
        private bool IsAbilityReady(RTSBattleSim sim)
        {
            // Needs the sim only for its current game time. It ignores proto-level conditions,
            // which the public overloads add.
            return IsAbilityStillUsable && !IsAbilityOnCooldown(sim.CurrentGameTime);
        }
        public bool IsAbilityReady(RTSBattleObject battleObj, RTSBattleSim sim)
        {
            return IsAbilityReady(sim) && mProtoAbility.IsReady(battleObj, sim);
        }
        public bool IsAbilityReadyForTarget(RTSBattleSim sim, RTSEffectArgs args)
        {
            // The proto readiness check runs against the args' target, resolved as alive through
            // the sim.
            return IsAbilityReady(sim) && mProtoAbility.IsReady(args.GetAliveTarget(sim), sim);
        }
        /// <summary>
        /// The checks run in order: uses left, cooldown, trigger, then area or target. Exhausted
        /// uses and an unhandled trigger both return Failure. Only cooldown has its own result.
        /// </summary>
        public AbilityCanInvokeResult CanInvoke(RTSBattleSim sim, RTSEffectArgs args)
        {
            if (NumUses == 0)
            {
                return AbilityCanInvokeResult.Failure;
            }
            if (IsAbilityOnCooldown(sim.CurrentGameTime))
            {
                return AbilityCanInvokeResult.OnCooldown;
            }
            if (!RespondsToTrigger(args.Trigger))
            {
                return AbilityCanInvokeResult.Failure;
            }
            return CanInvokeInternal(sim, args);
        }
        private AbilityCanInvokeResult CanInvokeInternal(RTSBattleSim sim, RTSEffectArgs args)
        {
            AbilityCanInvokeResult result = AbilityCanInvokeResult.Success;
            // Any area restriction flag selects the area check and skips the target check. Without
            // area flags, the target is checked only when the args carry one, so an untargeted
            // call succeeds.
            if (Proto.UserAbilityAreaRestrictionFlags.Cardinality != 0)
            {
                if (!CanInvokeInArea(sim, args))
                {
                    result = AbilityCanInvokeResult.InvalidArea;
                }
            }
            else
            {
                if (args.TargetId != -1 && !CanInvokeOnTarget(sim, args))
                {
                    result = AbilityCanInvokeResult.InvalidTarget;
                }
            }
            return result;
        }
        private bool CanInvokeInArea(RTSBattleSim sim, RTSEffectArgs args)
        {
            Vec2i16 targetPosition = args.TargetPosition;
            if (!sim.Map.IsCellInGrid(targetPosition))
            {
                return false;
            }
            // Rebuilds the sim's shared deployment cell state for this proto before
            // LandingCellsForDeployment is read. Without this, the intersection would test cells
            // left over from an earlier build.
            sim.BuildAbilityDeploymentCellStates(Proto, false);
            return sim.Map.TestCellsIntersection(targetPosition, sim.LandingCellsForDeployment);
        }
        private bool CanInvokeOnTarget(RTSBattleSim sim, RTSEffectArgs args)
        {
            if (args.TargetId == -1)
            {
                return false;
            }
            // A target id with no unit behind it asserts and fails. A dead unit fails quietly.
            RTSBattleObject unitByInstanceID = sim.InstanceTable.GetUnitByInstanceID(args.TargetId);
            if (unitByInstanceID == null)
            {
                BFDebug.Assert("obj != null: {0} {1}", new object[]
                {
                 args.TargetId,
                 this
                });
                return false;
            }
            if (unitByInstanceID.IsDead)
            {
                return false;
            }
            Team userTeam = this.UserTeam;
            // The proto's target restriction flags are tested against the relation between the
            // user's team and the target's team.
            return Proto.UserAbilityTargetRestrictionFlags.TestRelation(userTeam, unitByInstanceID.Team);
        }
        public bool RespondsToTrigger(ProtoAbility.AbilityTrigger triggerFilter)
        {
            return Triggers[(int)triggerFilter];
        }
        public bool CastEffectsByTrigger(RTSBattleSim sim, RTSEffectArgs args)
        {
            if (!RespondsToTrigger(args.Trigger))
            {
                return false;
            }
            // Expired parameter mods are removed first, so the chance values and effect values
            // below see only live mods.
            UpdateParameterMods(sim);
            bool result = false;
            EVVONEX.Core.Random rand = sim.Rand;
            // The ability-level chance roll gates all effects. A zero chance or a missed roll
            // casts nothing.
            switch (Proto.Chance.Roll(rand).Result)
            {
                case RandomChanceRollResult.Zero:
                case RandomChanceRollResult.RollMiss:
                    return false;
                default:
                    foreach (RTSBaseEffect obj in Effects)
                    {
                        if (obj.ChanceIsZero)
                        {
                            continue;
                        }
                        // Certain effects cast without drawing a random number. Any other effect
                        // draws one and is skipped when the draw exceeds its chance: with a chance
                        // of 0.3, a draw of 0.25 casts and 0.4 does not. The number of draws
                        // therefore depends on the effects and their order, and that shapes the
                        // sim's random sequence.
                        if (!obj.ChanceIsCertain)
                        {
                            FixedPointNumber other = rand.NextFPN;
                            if (other > obj.Chance)
                            {
                                continue;
                            }
                        }
                        // The result is true if at least one cast effect reports success.
                        result |= obj.Cast(sim, args);
                    }
                    return result;
            }
        }
        /// <summary>
        /// Casts every effect, skipping the trigger check and all chance rolls, after expiring
        /// parameter mods.
        /// </summary>
        public bool ForceCastEffects(RTSBattleSim sim, RTSEffectArgs args)
        {
            this.UpdateParameterMods(sim);
            bool flag = false;
            foreach (RTSBaseEffect current in Effects)
            {
                flag |= current.Cast(sim, args);
            }
            return flag;
        }
        public int ActivationCost
        {
            get
            {
                // The base cost comes from the cached values when present, otherwise from the
                // proto. The team's ManaCost bonus is converted with ToInt and added. For example,
                // a base of 4 with a modifier of 2 gives 6.
                int num = 0;
                if (this.mCachedValues != null)
                {
                    num = this.mCachedValues.ActivationCost;
                }
                else
                {
                    num = this.Proto.ActivationCost;
                }
                FixedPointNumber activeModifier = UtilityExtensions.GetActiveModifier(UnitTeamGlobalBonusType.ManaCost, this.Sim, this.mOwnerUnitTags, this.Handle.Team);
                return num + activeModifier.ToInt();
            }
        }
        public ProtoAbilityUx AbilityUx
        {
            get
            {
                if (mCachedValues != null)
                {
                    return mCachedValues.AbilityUx;
                }
                // Without cached values, the UX proto is resolved from the ability's UX id.
                return (ProtoAbilityUx)Proto.UxId.Proto;
            }
        }
        public FixedPointNumber MinRange
        {
            get
            {
                if (mCachedValues != null)
                {
                    return mCachedValues.MinRange;
                }
                return Proto.MinRange;
            }
        }
        public FixedPointNumber MaxRange
        {
            get
            {
                if (mCachedValues != null)
                {
                    return mCachedValues.MaxRange;
                }
                return Proto.MaxRange;
            }
        }
        public TimeSpan WarmupTimeSpan
        {
            get
            {
                if (mCachedValues != null)
                {
                    return mCachedValues.WarmupTimeSpan;
                }
                return Proto.Warmup.ToTimeSpan();
            }
        }
        public FixedPointNumber CastTime
        {
            get
            {
                if (mCachedValues != null)
                {
                    return mCachedValues.CastTime;
                }
                return Proto.GetCastTime(null);
            }
        }
        public TimeSpan CooldownTimeSpan
        {
            get
            {
                // Priority is a positive override, then cached values, then the proto's cooldown.
                if (CooldownTimeOverride > TimeSpan.Zero)
                {
                    return CooldownTimeOverride;
                }
                if (mCachedValues != null)
                {
                    return mCachedValues.CooldownTimeSpan;
                }
                return Proto.GetCooldown(null).ToTimeSpan();
            }
        }
        /// <summary>
        /// Uses the same priority as CooldownTimeSpan, but each source is scaled by the unit's
        /// speed modifier. For example, a 10 s cooldown with a scalar of 0.8 gives 8 s. A null unit
        /// falls back to the unscaled property.
        /// </summary>
        public TimeSpan GetCooldownTimeSpan(RTSBattleObject bo)
        {
            if (bo == null)
            {
                return CooldownTimeSpan;
            }
            if (CooldownTimeOverride > TimeSpan.Zero)
            {
                return (CooldownTimeOverride.ToFixedPointNumber() * bo.SpeedModifierScalar).ToTimeSpan();
            }
            if (mCachedValues != null)
            {
                return (mCachedValues.CooldownTimeSpan.ToFixedPointNumber() * bo.SpeedModifierScalar).ToTimeSpan();
            }
            return (Proto.GetCooldown(null) * bo.SpeedModifierScalar).ToTimeSpan();
        }

        /// <summary>
        /// The cached amount is used only for the cached root effect and only when it is greater
        /// than zero. Every other case uses the proto's own Amount.
        /// </summary>
        public FixedPointNumber GetMainEffectAmount(ProtoAbilityEffect effectProto)
        {
            if (mCachedValues != null && effectProto == mCachedValues.RootEffect)
            {
                FixedPointNumber result = mCachedValues.RootEffectAmount;
                if (result.IsGreaterThanZero)
                {
                    return result;
                }
            }
            return effectProto.Amount;
        }
        /// <summary>
        /// Same rule as GetMainEffectAmount: a positive cached root duration wins, otherwise the
        /// proto duration is used.
        /// </summary>
        public TimeSpan GetMainEffectDuration(ProtoAbilityEffect effectProto)
        {
            if (mCachedValues != null && effectProto == mCachedValues.RootEffect)
            {
                TimeSpan rootEffectDurationTimeSpan = mCachedValues.RootEffectDurationTimeSpan;
                if (rootEffectDurationTimeSpan > TimeSpan.Zero)
                {
                    return rootEffectDurationTimeSpan;
                }
            }
            return effectProto.Duration;
        }
        public bool HasParameterMods
        {
            get
            {
                return this.mActiveParameterModEffectIndices.Cardinality > 0;
            }
        }
        /// <summary>
        /// Fills the slot index returned by NextClearBitIndex(-1). When that index equals the list
        /// length, both lists grow by one. Otherwise a cleared slot is reused, so indices stay
        /// stable. The call returns false for a null mod or when all 64 bits are set.
        /// </summary>
        public bool AddParameterMod(AbilityParameterModEffect mod, EffectLifeTimeHandle expirationHandle)
        {
            if (mod == null)
            {
                return false;
            }
            if (this.mParameterModEffects == null)
            {
                this.mParameterModEffects = new List<AbilityParameterModEffect>();
                this.mParameterModEffectsLifeTimes = new List<EffectLifeTimeHandle>();
            }
            if (this.mActiveParameterModEffectIndices.IsAllSet)
            {
                return false;
            }
            int num = this.mActiveParameterModEffectIndices.NextClearBitIndex(-1);
            if (num == this.mParameterModEffects.Count)
            {
                this.mParameterModEffects.Add(null);
                this.mParameterModEffectsLifeTimes.Add(EffectLifeTimeHandle.Null);
            }
            this.mParameterModEffects[num] = mod;
            this.mParameterModEffectsLifeTimes[num] = expirationHandle;
            this.mActiveParameterModEffectIndices[num] = true;
            return true;
        }
        public bool RemoveParameterMod(AbilityParameterModEffect mod)
        {
            if (mod == null || !this.HasParameterMods)
            {
                return false;
            }
            // Matches by reference and removes only the first active slot that holds this mod. The
            // return value does not depend on whether a match was found.
            foreach (int current in this.mActiveParameterModEffectIndices.SetBitIndices)
            {
                if (this.mParameterModEffects[current] == mod)
                {
                    this.RemoveParameterModInternal(current);
                    break;
                }
            }
            return true;
        }
        /// <summary>
        /// Clears the slot without shrinking the lists, so other active indices keep their
        /// positions.
        /// </summary>
        private void RemoveParameterModInternal(int modIndex)
        {
            this.mParameterModEffects[modIndex] = null;
            this.mParameterModEffectsLifeTimes[modIndex] = EffectLifeTimeHandle.Null;
            this.mActiveParameterModEffectIndices[modIndex] = false;
        }
        /// <summary>
        /// Removes each mod whose lifetime handle has expired and raises a UX event for its
        /// removal. If any mod was removed, cached values are recalculated once at the end.
        /// </summary>
        public void UpdateParameterMods(RTSBattleSim sim)
        {
            if (!this.HasParameterMods)
            {
                return;
            }
            bool areCachedValuesDirty = false;
            foreach (int current in this.mActiveParameterModEffectIndices.SetBitIndices)
            {
                if (!this.mParameterModEffectsLifeTimes[current].HasExpired(sim))
                {
                    continue;
                }
                AbilityParameterModEffect abilityParameterModEffect = this.mParameterModEffects[current];
                this.RemoveParameterModInternal(current);
                areCachedValuesDirty = true;
                RTSBattleSimExtensions.UxEventAbilityParametersModded(sim, abilityParameterModEffect, this.OwnerUnitId, EffectLifeTimeHandle.Null, false);
            }
            if (areCachedValuesDirty)
            {
                this.CalculateCachedValues();
            }
        }
        /// <summary>
        /// Applies its steps in order. A non-root effect flagged to copy the root radius returns
        /// the root effect's Radius and skips all later steps. Then come cached values, then the
        /// chance override, and finally parameter mods, which apply only to fixed-point parameters.
        /// A zero radius is never modded.
        /// </summary>
        public FixedPointNumber CalculateFinalValue(int abilityEffectIndex, ProtoAbilityEffectParameter param, FixedPointNumber baseVal)
        {
            if (this.mRootEffectIndex != -1 && abilityEffectIndex > -1 && abilityEffectIndex != this.mRootEffectIndex)
            {
                RTSBaseEffect effect = this.Effects[abilityEffectIndex];
                RTSBaseEffect rootEffect = this.RootEffect;
                if (param == ProtoAbilityEffectParameter.Radius && effect.FlagsCopyRootEffectRadius)
                {
                    return rootEffect.Radius;
                }
            }
            if (this.mCachedValues != null && abilityEffectIndex > -1)
            {
                baseVal = this.mCachedValues.CalculateFinalValue(abilityEffectIndex, param, baseVal);
            }
            if (param == ProtoAbilityEffectParameter.Chance && this.HasOverrideChanceValue)
            {
                baseVal = mOverrideChanceValue;
            }
            if (!this.HasParameterMods)
            {
                return baseVal;
            }
            if (UtilityExtensions.GetParameterType(param) != ProtoAbilityEffectParameterType.FixedPointNumber)
            {
                return baseVal;
            }
            if (param == ProtoAbilityEffectParameter.Radius && baseVal.IsZero)
            {
                return baseVal;
            }
            FixedPointNumber fixedPointNumber = baseVal;
            foreach (int current in this.mActiveParameterModEffectIndices.SetBitIndices)
            {
                AbilityParameterModEffect abilityParameterModEffect = this.mParameterModEffects[current];
                if (abilityParameterModEffect.ModData.Parameter == param)
                {
                    FixedPointNumber valueAsFloat = abilityParameterModEffect.ModData.ValueAsFloat;
                    bool invert = abilityParameterModEffect.ModData.Invert;
                    // Each matching mod receives both the pre-mod base and the running result, so
                    // several mods on one parameter chain. A result that differs from the base
                    // marks the ability as using parameter mods.
                    fixedPointNumber = abilityParameterModEffect.ModData.Relativity.CalculateAmount(valueAsFloat, baseVal, fixedPointNumber, invert);
                    if (fixedPointNumber != baseVal)
                    {
                        AnyEffectsUseParameterMods = true;
                    }
                }
            }
            return fixedPointNumber;
        }
        /// <summary>
        /// The integer variant has no root-radius copy or chance override. Mods apply only when the
        /// parameter's type is Int.
        /// </summary>
        public int CalculateFinalValue(int abilityEffectIndex, ProtoAbilityEffectParameter param, int baseVal)
        {
            if (mCachedValues != null && abilityEffectIndex > -1)
            {
                baseVal = mCachedValues.CalculateFinalValue(abilityEffectIndex, param, baseVal);
            }
            if (!HasParameterMods)
            {
                return baseVal;
            }
            if (UtilityExtensions.GetParameterType(param) != ProtoAbilityEffectParameterType.Int)
            {
                return baseVal;
            }
            int num = baseVal;
            foreach (int current in this.mActiveParameterModEffectIndices.SetBitIndices)
            {
                AbilityParameterModEffect abilityParameterModEffect = this.mParameterModEffects[current];
                if (abilityParameterModEffect.ModData.Parameter == param)
                {
                    int valueAsInt = abilityParameterModEffect.ModData.ValueAsInt;
                    bool invert = abilityParameterModEffect.ModData.Invert;
                    num = abilityParameterModEffect.ModData.Relativity.CalculateAmount(valueAsInt, baseVal, num, invert);
                    if (num != baseVal)
                    {
                        AnyEffectsUseParameterMods = true;
                    }
                }
            }
            return num;
        }
        /// <summary>
        /// The TimeSpan variant follows the integer path: cached values first, then mods only for
        /// TimeSpan-typed parameters.
        /// </summary>
        public TimeSpan CalculateFinalValue(int abilityEffectIndex, ProtoAbilityEffectParameter param, TimeSpan baseVal)
        {
            if (mCachedValues != null && abilityEffectIndex > -1)
            {
                baseVal = mCachedValues.CalculateFinalValue(abilityEffectIndex, param, baseVal);
            }
            if (!HasParameterMods)
            {
                return baseVal;
            }
            if (UtilityExtensions.GetParameterType(param) != ProtoAbilityEffectParameterType.TimeSpan)
            {
                return baseVal;
            }
            TimeSpan timeSpan = baseVal;
            foreach (int current in this.mActiveParameterModEffectIndices.SetBitIndices)
            {
                AbilityParameterModEffect abilityParameterModEffect = this.mParameterModEffects[current];
                if (abilityParameterModEffect.ModData.Parameter == param)
                {
                    TimeSpan valueAsTimeSpan = abilityParameterModEffect.ModData.ValueAsTimeSpan;
                    bool invert = abilityParameterModEffect.ModData.Invert;
                    timeSpan = abilityParameterModEffect.ModData.Relativity.CalculateAmount(valueAsTimeSpan, baseVal, timeSpan, invert);
                    if (timeSpan != baseVal)
                    {
                        AnyEffectsUseParameterMods = true;
                    }
                }
            }
            return timeSpan;
        }

        public AbilityAdjustedValue CalculateFinalDamageValue(RTSBaseEffect effect)
        {
            // A percentage effect takes its Amount as a fraction of the ability's base damage,
            // computed with a zero amount. For example, an Amount of 0.5 on a base of 40 gives 20.
            // Other effects run their main amount through the parameter pipeline before the base
            // damage is computed.
            if (effect.Proto.AmountIsPercentageOfMain)
            {
                FixedPointNumber percent = effect.Proto.Amount;
                AbilityAdjustedValue result = Proto.GetBaseDamageDealt(FixedPointNumber.Zero, mOwnerCardCachedValues);
                FixedPointNumber percentValue = result.BaseValue * percent;
                result.BaseValue = percentValue;
                return result;
            }
            FixedPointNumber finalAmount = GetMainEffectAmount(effect.Proto);
            finalAmount = CalculateFinalValue(effect.EffectIndex, ProtoAbilityEffectParameter.Amount, finalAmount);
            AbilityAdjustedValue damageValue = Proto.GetBaseDamageDealt(finalAmount, this.mOwnerCardCachedValues);
            return damageValue;
        }

        public bool IsTargetImmuneToEffects(RTSBattleObject unit)
        {
            // Without cached values, no target counts as immune.
            if (mCachedValues == null)
            {
                return false;
            }
            return mCachedValues.Owner.IsTargetImmuneToEffects(unit);
        }

        public FixedPointNumber GetDamageModifier(RTSBattleSim sim, RTSBattleObject unit)
        {
            // Starts at 1 and adds the owner's AttackMod stat. If the owner has an
            // AttackPercentAtFullDamage other than 1, the modifier is multiplied by a lerp from 1
            // toward that value by missing health. For example, a value of 1.5 at 60% health gives
            // t = 0.4 and a factor of 1.2, so 1.1 becomes 1.32.
            FixedPointNumber modifier = FixedPointNumber.One;
            if (sim == null || unit == null)
            {
                return modifier;
            }
            RTSBattleObject ownerUnit = GetOwnerUnit(sim);
            if(ownerUnit != null)
            {
                modifier += ownerUnit.StatModifiers.GetCurrentValue(UnitStatType.AttackMod);
                if(ownerUnit.AttackPercentAtFullDamage != FixedPointNumber.One)
                {
                    modifier *= FixedPointNumber.Lerp(FixedPointNumber.One, ownerUnit.AttackPercentAtFullDamage, FixedPointNumber.One - ownerUnit.HitpointsFraction);
                }
            }
            // The card damage and work-output modifiers, and the 0.1 floor, apply only when owner
            // card cached values exist. Otherwise the modifier is returned unclamped.
            if(mOwnerCardCachedValues == null)
            {
                return modifier;
            }
            modifier += mOwnerCardCachedValues.GetDamageModifier(unit);
            modifier += mOwnerCardCachedValues.GetWorkOutputBonusModifier(unit);
            if(modifier <= FixedPointNumber.OneTenth)
            {
                modifier = FixedPointNumber.OneTenth;
            }
            return modifier;
        }

        public DamageValue GetDamage(FixedPointNumber baseDamage, RTSBattleSim sim, RTSBattleObject unit, RTSBaseEffect abilityEffect = null, bool forcedCrit = false)
        {
            // When the owner is found, the owner's current work output is used and baseDamage is
            // ignored. baseDamage is used only without an owner.
            WorkRateOutput workOutput = GetWorkOutput(sim, baseDamage);
            DamageValue damage = new DamageValue(workOutput.Output);
            damage.Modifier = GetDamageModifier(sim, unit);
            if (mOwnerCardCachedValues != null)
            {
                // Damage types and resistances are read only when card cached values exist. This
                // path and the crit path dereference the unit, so it must be non-null there.
                damage.DamageTypes = mOwnerCardCachedValues.DamageTypes;
                damage.PercentResistance = unit.CachedValues.GetDamagePercentResistance(damage.DamageTypes);
                damage.AmountResistance = unit.CachedValues.GetDamageAmountResistance(damage.DamageTypes);
            }
            if(abilityEffect != null)
            {
                // A freeze crit on a frozen target or a poison crit on a poisoned one forces a
                // crit. Otherwise the caller's forcedCrit stands, and the effect decides the crit
                // through the ref damage.
                if(abilityEffect.Crit.FreezeCrit && unit.IsFrozen)
                {
                    forcedCrit = true;
                }
                else if (abilityEffect.Crit.PoisonCrit && unit.IsPoisoned)
                {
                    forcedCrit = true;
                }
                abilityEffect.TryApplyCrit(sim, ref damage, forcedCrit);
            }
            return damage;
        }

        public WorkRateOutput GetWorkOutput(RTSBattleSim sim, FixedPointNumber cachedOutput)
        {
            RTSBattleObject ownerUnit = GetOwnerUnit(sim);
            if(ownerUnit == null)
            {
                // Without a live owner, an empty work output carries only the given output value.
                WorkRateOutput output = WorkRateOutput.Empty;
                output.Output = cachedOutput;
                return output;
            }
            WorkRateOutput currentWorkOutput = ownerUnit.CurrentWorkOutput;
            return currentWorkOutput;
        }

        public void UpdateForPassiveSpells()
        {
            // Prunes finished scheduled-cast timers so their slots can be reused.
            UpdateScheduledAbilityCasts();
        }
        private void CancelScheduledAbilityCasts()
        {
            // Cancels every remaining timer, then drops the list and resets the count.
            if (this.mScheduledAbilityCastsActive != 0)
            {
                for (int i = 0; i < this.mScheduledAbilityCasts.Count; i++)
                {
                    RTSTimerBase timer = this.mScheduledAbilityCasts[i];
                    if (timer == null)
                    {
                        continue;
                    }
                    timer.Cancel();
                }
            }
            this.mScheduledAbilityCasts = null;
            this.mScheduledAbilityCastsActive = 0;
        }
        /// <summary>
        /// Nulls each timer that is no longer running and decrements the active count. The list
        /// keeps its length.
        /// </summary>
        private void UpdateScheduledAbilityCasts()
        {
            if (this.mScheduledAbilityCastsActive == 0)
            {
                return;
            }
            for (int i = 0; i < this.mScheduledAbilityCasts.Count; i++)
            {
                RTSTimerBase timer = this.mScheduledAbilityCasts[i];
                if (timer != null)
                {
                    if (!timer.IsRunning)
                    {
                        this.mScheduledAbilityCasts[i] = null;
                        this.mScheduledAbilityCastsActive--;
                    }
                }
            }
        }
        /// <summary>
        /// Reuses the first null slot, or else appends. The active count grows by one either way.
        /// </summary>
        private void AddScheduledAbilityCast(RTSTimerBase timer)
        {
            if (timer == null)
            {
                return;
            }
            if (this.mScheduledAbilityCasts == null)
            {
                this.mScheduledAbilityCasts = new List<RTSTimerBase>();
            }
            for (int i = 0; i < this.mScheduledAbilityCasts.Count; i++)
            {
                if (this.mScheduledAbilityCasts[i] == null)
                {
                    this.mScheduledAbilityCasts[i] = timer;
                    this.mScheduledAbilityCastsActive++;
                    return;
                }
            }
            this.mScheduledAbilityCasts.Add(timer);
            this.mScheduledAbilityCastsActive++;
        }
        private bool ScheduleCastAbility(RTSAbility ability, RTSEffectArgs args, bool triggerUxEvent = false)
        {
            // Only positive counts are decremented, so unlimited (-1) passives never run out.
            if (ability.NumUses > 0)
            {
                ability.NumUses--;
            }
            // The delay is the passive's proto cast time, not its cached CastTime. The sim owns
            // the timer, and it is also tracked here so UpdateScheduledAbilityCasts can prune it.
            TimeSpan valueWithDuration = ability.Proto.GetCastTime(null).ToTimeSpan();
            RTSTimerBase timer = Sim.ScheduleAbilityCast(valueWithDuration, ability, args);
            if (triggerUxEvent)
            {
                RTSBattleSimExtensions.UxEventPassiveAbilityTriggered(Sim, this, args.Trigger, Sim.GameTimerCreate(valueWithDuration), args);
                RTSBattleSimExtensions.UxEventPlayEffectInWorld(Sim, args.TargetPosition.ToFVector2(), ability, ability.AbilityUx);
            }
            if (timer != null)
            {
                AddScheduledAbilityCast(timer);
            }
            // Returns true even when the sim schedules no timer.
            return true;
        }

        private bool CanTriggerSpellPassives()
        {
            // Only a spell's main ability with a Sim can fire spell passives. A passive cannot
            // chain further passives.
            if(IsSpellPassiveAbility || Handle.Target != RTSAbilityHandleTarget.Spell)
            {
                return false;
            }
            if(Sim == null)
            {
                return false;
            }
            return true;
        }

        internal bool TriggerOnDealDamageAbilities(RTSEffectArgs srcOnTakeDmgArgs, RTSBattleObject target)
        {
            if (!CanTriggerSpellPassives())
            {
                return false;
            }
            List<RTSAbility> spellPassiveAbilities = Handle.GetSpellPassiveAbilities(Sim);
            if(spellPassiveAbilities == null)
            {
                return false;
            }
            bool rtnVal = false;
            RTSEffectArgs triggerArgs = null;
            // Each passive that responds to OnDealDamage and is ready gets a scheduled cast and
            // then its cooldown. The trigger args are cloned once, on the first match, and shared
            // by every passive scheduled in this call. Their SourceAbilityHandle is therefore that
            // first passive's handle.
            foreach(RTSAbility current in spellPassiveAbilities)
            {
                if (!current.RespondsToTrigger(ProtoAbility.AbilityTrigger.OnDealDamage))
                {
                    continue;
                }
                if (!current.IsAbilityReady(Sim))
                {
                    continue;
                }
                if (triggerArgs == null)
                {
                    triggerArgs = srcOnTakeDmgArgs.Clone();
                    triggerArgs.Trigger = ProtoAbility.AbilityTrigger.OnDealDamage;
                    triggerArgs.SourceAbilityHandle = current.Handle;
                    triggerArgs.SetTarget(target);
                }
                ScheduleCastAbility(current, triggerArgs, true);
                rtnVal = true;
                current.AdjustReadyTimeWithCooldown(Sim);
            }
            return rtnVal;
        }
        internal bool TriggerOnKillAbilities(RTSBattleObject unitKilled)
        {
            if (!CanTriggerSpellPassives())
            {
                return false;
            }
            
            List<RTSAbility> spellPassiveAbilities = Handle.GetSpellPassiveAbilities(Sim);
            if(spellPassiveAbilities == null)
            {
                return false;
            }
            
            bool rtnVal = false;
            RTSEffectArgs triggerArgs = null;
            // Mirrors the damage path for OnKill. The shared args start from RTSEffectArgs.Empty
            // and target the killed unit instead of cloning incoming args.
            foreach(RTSAbility current in spellPassiveAbilities)
            {
                if (!current.RespondsToTrigger(ProtoAbility.AbilityTrigger.OnKill))
                {
                    continue;
                }
                if (!current.IsAbilityReady(Sim))
                {
                    continue;
                }
                if (triggerArgs == null)
                {
                    triggerArgs = RTSEffectArgs.Empty;
                    triggerArgs.SourceAbilityHandle = current.Handle;
                    triggerArgs.SetTarget(unitKilled);
                    triggerArgs.Trigger = ProtoAbility.AbilityTrigger.OnKill;
                }
                ScheduleCastAbility(current, triggerArgs, true);
                rtnVal = true;
                current.AdjustReadyTimeWithCooldown(Sim);
            }
            return rtnVal;
        }
    }
}
