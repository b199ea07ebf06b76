/*
 * Presents one battle unit or building from the RTS simulation. It loads the visual, mirrors sim
 * movement and facing, and drives animator parameters, the health, armor and cooldown bars, attack
 * and projectile effects, knockback and cyclone throws, building damage stages and death. Setup
 * loads the visual asynchronously and SetSimObject binds the sim object. Update then runs every
 * frame but does nothing past the base update while Unit is null. Sim event handlers store state
 * (move target, desired heading, last attack data, cached hotspot) that Update and the
 * animation-event methods read later. Death sets a deadline that Update turns into
 * ShouldRunCleanUp.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using EVVONEX.PELMEVEL.RTS; using EVVONEX.Core; using EVVONEX.Anvil; using EVVONEX.Core.Math; using EVVONEX.Core.Time; using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.UX.RTS
{
    /// <summary>
    /// Inherits the visual, animator, hotspot and health-indicator plumbing from RTSBaseObjectUX
    /// and adds the battle-only behaviour. Every boolean listed in the two flag enums is stored as
    /// a single bit in a bit vector rather than as its own field.
    /// </summary>
    sealed public class RTSBattleObjectUX : RTSBaseObjectUX
    {
        #region Knockback

        /// <summary>
        /// None means no knockback. StartKnockback sets Airborne, its landing timer sets OnGround,
        /// and StopKnockback returns to None. Any value other than None keeps DoSuppressFadeOut
        /// true. It also stops PlayDeath from sending the plain death trigger when there is no
        /// throw partner.
        /// </summary>
        public enum KnockbackStateEnum
        {
            None,
            Airborne,
            OnGround
        }

        #endregion

        #region Anim Params

        /// <summary>
        /// Each member is a bit index into mAnimParamFlags, a 64-bit vector. A set bit records that
        /// the loaded animator declares the matching parameter, so callers can skip writing
        /// parameters that the animator does not have.
        /// </summary>
        private enum AnimParamFlags
        {
            HasTurnDirection,
            HasTargetDirection,
            HasSpeed,
            HasDead,
            HasBurned,
            HasFlared,
            HasTaunted,
            HasShielded,
            HasStone,
            HasFlinch,
            HasDamagePlus,
            HasDamageMinus,
            HasAttackPlus,
            HasAttackMinus,
            HasAttackNormal,
            HasElectrified,
            HasFlaredTarget,
            HasWasMoving,
            HasBypass,
            HasBuffSkill,
            HasTaunt,
        }

        #endregion

        #region Flags

        /// <summary>
        /// Bit indices into mFlags, a 32-bit vector, so at most 32 members fit. Unlike
        /// AnimParamFlags, these record per-object runtime state rather than animator capabilities.
        /// </summary>
        private enum Flags
        {
            DoBattleCry,
            InitialAnimParamsSet,
            HasShownFirstTargetEffect,
            NotControlledBySim,
            InitialOrientationSet,
            ShouldRunCleanUp,
            InitialTurretRotationPop,
            KilledByStone,
            BypassFlagSet,
            BypassOverBuilding,
            ElementalBuffFlagSet
        }

        #endregion

        private const bool cEnableSelectionPips = false;

        // Anim IDs
        #region Anim Ids
        public static readonly int cAnimIdStun = BFAnimatorUtils.StringToHash("Stun");
        /// <summary>
        /// Each hash is computed once, when the type initialises, so animator calls at runtime pass
        /// ints instead of strings. These fields are public so other UX code can set the same
        /// parameters.
        /// </summary>
        public static readonly int cAnimIdHit = BFAnimatorUtils.StringToHash("Hit");
        public static readonly int cAnimIdDead = BFAnimatorUtils.StringToHash("Dead");
        public static readonly int cAnimIdDeath = BFAnimatorUtils.StringToHash("Death");
        public static readonly int cAnimIdLightningDeath = BFAnimatorUtils.StringToHash("LightningDeath");
        public static readonly int cAnimIdVictory = BFAnimatorUtils.StringToHash("Victory");
        public static readonly int cAnimIdFlinch = BFAnimatorUtils.StringToHash("Flinch");
        public static readonly int cAnimIdFlaredTarget = BFAnimatorUtils.StringToHash("FlaredTarget");
        public static readonly int cAnimIdSpeed = BFAnimatorUtils.StringToHash("Speed");
        public static readonly int cAnimIdFlared = BFAnimatorUtils.StringToHash("Flared");
        public static readonly int cAnimIdFrozen = BFAnimatorUtils.StringToHash("Frozen");
        public static readonly int cAnimIdTaunted = BFAnimatorUtils.StringToHash("Taunted");
        public static readonly int cAnimIdTaunt = BFAnimatorUtils.StringToHash("Taunt");
        public static readonly int cAnimIdElectrified = BFAnimatorUtils.StringToHash("Electrified");
        public static readonly int cAnimIdShielded = BFAnimatorUtils.StringToHash("Shielded");
        /// <summary>
        /// The field name differs from the hashed parameter, which is "Stone". PlayDeath uses this
        /// hash only after HasAnimParameter confirms that the animator declares it.
        /// </summary>
        public static readonly int cAnimIdStoneDeath = BFAnimatorUtils.StringToHash("Stone");
        public static readonly int cAnimIdTargetDistance = BFAnimatorUtils.StringToHash("TargetDistance");
        public static readonly int cAnimIdTurnDirection = BFAnimatorUtils.StringToHash("TurnDirection");
        public static readonly int cAnimIdTargetDirection = BFAnimatorUtils.StringToHash("TargetDirection");
        public static readonly int cAnimIdBuffSkill = BFAnimatorUtils.StringToHash("BuffSkill");
        public static readonly int cAnimIdKnockback_Start = BFAnimatorUtils.StringToHash("Knockback_Start");
        public static readonly int cAnimIdKnockback_End = BFAnimatorUtils.StringToHash("Knockback_End");
        public static readonly int cAnimIdKnockback_Land = BFAnimatorUtils.StringToHash("Knockback_Land");
        public static readonly int cAnimIdPetrify = BFAnimatorUtils.StringToHash("Petrify");
        /// <summary>
        /// This hashes "AttackSpecial", the same parameter name that Attack falls back to as a
        /// trigger. A distraction start (as a bool) and a special attack (as a trigger) therefore
        /// address one animator parameter.
        /// </summary>
        public static readonly int cAnimIdPerformPetrify = BFAnimatorUtils.StringToHash("AttackSpecial");
        public static readonly int cAnimIdDamagePlus = BFAnimatorUtils.StringToHash("DamagePlus");
        /// <summary>
        /// The hashed names for the minus variants end in "Min", not "Minus", here and for
        /// cAnimIdAttackMinus.
        /// </summary>
        public static readonly int cAnimIdDamageMinus = BFAnimatorUtils.StringToHash("DamageMin");
        public static readonly int cAnimIdAttackPlus = BFAnimatorUtils.StringToHash("AttackPlus");
        public static readonly int cAnimIdAttackMinus = BFAnimatorUtils.StringToHash("AttackMin");
        public static readonly int cAnimIdAttackNormal = BFAnimatorUtils.StringToHash("AttackNormal");
        public static readonly int cAnimIdCharge = BFAnimatorUtils.StringToHash("Charge");
        public static readonly int cAnimIdWasMoving = BFAnimatorUtils.StringToHash("WasMoving");
        public static readonly int cAnimIdBypass = BFAnimatorUtils.StringToHash("Bypass");
        #endregion

        #region Public properties

        #region Anim bools
        /// <summary>
        /// Each Animator* property below reads or writes one bit of mAnimParamFlags. The private
        /// setters are assigned in InitializeAnimatorParameterChecks, and Update reads this one
        /// before writing TurnDirection.
        /// </summary>
        public bool AnimatorHasTurnDirection
        {
            get { return mAnimParamFlags[(int)AnimParamFlags.HasTurnDirection]; }
            private set { mAnimParamFlags[(int)AnimParamFlags.HasTurnDirection] = value; }
        }
        /// <summary>
        /// Gates the whole wall-bypass block in Update. Without the parameter, no path scan or
        /// building check runs for the unit.
        /// </summary>
        public bool AnimatorHasBypass
        {
            get { return mAnimParamFlags[(int)AnimParamFlags.HasBypass]; }
            private set { mAnimParamFlags[(int)AnimParamFlags.HasBypass] = value; }
        }

        public bool AnimatorHasTargetDirection
        {
            get { return mAnimParamFlags[(int)AnimParamFlags.HasTargetDirection]; }
            private set { mAnimParamFlags[(int)AnimParamFlags.HasTargetDirection] = value; }
        }
        /// <summary>
        /// Checked by both Update, which latches WasMoving while running, and Attack, which clears
        /// it.
        /// </summary>
        public bool AnimatorHasWasMoving
        {
            get { return mAnimParamFlags[(int)AnimParamFlags.HasWasMoving]; }
            private set { mAnimParamFlags[(int)AnimParamFlags.HasWasMoving] = value; }
        }
        /// <summary>
        /// When false, Update writes no Speed value, alive or dead, so the animator keeps its own
        /// default.
        /// </summary>
        public bool AnimatorHasSpeed
        {
            get { return mAnimParamFlags[(int)AnimParamFlags.HasSpeed]; }
            private set { mAnimParamFlags[(int)AnimParamFlags.HasSpeed] = value; }
        }
        /// <summary>
        /// PlayDeath sets the Dead bool only when this is true. The death trigger is sent
        /// regardless.
        /// </summary>
        public bool AnimatorHasDead
        {
            get { return mAnimParamFlags[(int)AnimParamFlags.HasDead]; }
            private set { mAnimParamFlags[(int)AnimParamFlags.HasDead] = value; }
        }
        public bool AnimatorHasBurned
        {
            get { return mAnimParamFlags[(int)AnimParamFlags.HasBurned]; }
            private set { mAnimParamFlags[(int)AnimParamFlags.HasBurned] = value; }
        }
        public bool AnimatorHasFlared
        {
            get { return mAnimParamFlags[(int)AnimParamFlags.HasFlared]; }
            private set { mAnimParamFlags[(int)AnimParamFlags.HasFlared] = value; }
        }

        public bool AnimatorHasFlaredTarget
        {
            get { return mAnimParamFlags[(int)AnimParamFlags.HasFlaredTarget]; }
            private set { mAnimParamFlags[(int)AnimParamFlags.HasFlaredTarget] = value; }
        }
        public bool AnimatorHasTaunted
        {
            get { return mAnimParamFlags[(int)AnimParamFlags.HasTaunted]; }
            private set { mAnimParamFlags[(int)AnimParamFlags.HasTaunted] = value; }
        }
        public bool AnimatorHasTaunt
        {
            get { return mAnimParamFlags[(int)AnimParamFlags.HasTaunt]; }
            private set { mAnimParamFlags[(int)AnimParamFlags.HasTaunt] = value; }
        }
        public bool AnimatorHasShielded
        {
            get { return mAnimParamFlags[(int)AnimParamFlags.HasShielded]; }
            private set { mAnimParamFlags[(int)AnimParamFlags.HasShielded] = value; }
        }
        public bool AnimatorHasElectrified
        {
            get { return mAnimParamFlags[(int)AnimParamFlags.HasElectrified]; }
            private set { mAnimParamFlags[(int)AnimParamFlags.HasElectrified] = value; }
        }

        public bool AnimatorHasStone
        {
            get { return mAnimParamFlags[(int)AnimParamFlags.HasStone]; }
            private set { mAnimParamFlags[(int)AnimParamFlags.HasStone] = value; }
        }
        /// <summary>
        /// Flinch plays only when this is true, the animator is active, and there is no throw
        /// partner.
        /// </summary>
        public bool AnimatorHasFlinch
        {
            get { return mAnimParamFlags[(int)AnimParamFlags.HasFlinch]; }
            private set { mAnimParamFlags[(int)AnimParamFlags.HasFlinch] = value; }
        }
        public bool AnimatorHasBuffSkill
        {
            get { return mAnimParamFlags[(int)AnimParamFlags.HasBuffSkill]; }
            private set { mAnimParamFlags[(int)AnimParamFlags.HasBuffSkill] = value; }
        }

        public bool AnimatorHasDamagePlus
        {
            get { return mAnimParamFlags[(int)AnimParamFlags.HasDamagePlus]; }
            private set { mAnimParamFlags[(int)AnimParamFlags.HasDamagePlus] = value; }
        }
        public bool AnimatorHasDamageMinus
        {
            get { return mAnimParamFlags[(int)AnimParamFlags.HasDamageMinus]; }
            private set { mAnimParamFlags[(int)AnimParamFlags.HasDamageMinus] = value; }
        }
        public bool AnimatorHasAttackPlus
        {
            get { return mAnimParamFlags[(int)AnimParamFlags.HasAttackPlus]; }
            private set { mAnimParamFlags[(int)AnimParamFlags.HasAttackPlus] = value; }
        }
        public bool AnimatorHasAttackMinus
        {
            get { return mAnimParamFlags[(int)AnimParamFlags.HasAttackMinus]; }
            private set { mAnimParamFlags[(int)AnimParamFlags.HasAttackMinus] = value; }
        }
        public bool AnimatorHasAttackNormal
        {
            get { return mAnimParamFlags[(int)AnimParamFlags.HasAttackNormal]; }
            private set { mAnimParamFlags[(int)AnimParamFlags.HasAttackNormal] = value; }
        }

        /// <summary>
        /// Reads and writes the same HasElectrified bit as AnimatorHasElectrified, so the two
        /// properties always return the same value.
        /// </summary>
        public bool AnimatorElectrified
        {
            get { return mAnimParamFlags[(int)AnimParamFlags.HasElectrified]; }
            private set { mAnimParamFlags[(int)AnimParamFlags.HasElectrified] = value; }
        }
        #endregion

        /// <summary>
        /// Looks up the parameter-hash set cached for this visual name and sets one bit per
        /// parameter. When no set is cached for the name, the bits keep whatever they held, and
        /// every write gated on them is skipped.
        /// </summary>
        protected override void InitializeAnimatorParameterChecks()
        {
            base.InitializeAnimatorParameterChecks();

            HashSet<int> animSet;
            // The cache is keyed by visual name, so all objects that share a visual also share one
            // parameter set.
            if (BattleModeUX.CachedAssetAnimatorParams.TryGetValue(mProtoUX.VisualName, out animSet))
            {
                AnimatorHasTurnDirection = animSet.Contains(cAnimIdTurnDirection);
                AnimatorHasTargetDirection = animSet.Contains(cAnimIdTargetDirection);
                AnimatorHasSpeed = animSet.Contains(cAnimIdSpeed);
                AnimatorHasDead = animSet.Contains(cAnimIdDead);
                AnimatorHasFlared = animSet.Contains(cAnimIdFlared);
                AnimatorHasTaunted = animSet.Contains(cAnimIdTaunted);
                AnimatorHasTaunt = animSet.Contains(cAnimIdTaunt);
                AnimatorHasShielded = animSet.Contains(cAnimIdShielded);
                AnimatorHasElectrified = animSet.Contains(cAnimIdElectrified);
                AnimatorHasFlinch = animSet.Contains(cAnimIdFlinch);
                AnimatorHasBuffSkill = animSet.Contains(cAnimIdBuffSkill);
                AnimatorHasDamagePlus = animSet.Contains(cAnimIdDamagePlus);
                AnimatorHasDamageMinus = animSet.Contains(cAnimIdDamageMinus);
                AnimatorHasFlaredTarget = animSet.Contains(cAnimIdFlaredTarget);
                AnimatorHasAttackPlus = animSet.Contains(cAnimIdAttackPlus);
                AnimatorHasAttackMinus = animSet.Contains(cAnimIdAttackMinus);
                AnimatorHasAttackNormal = animSet.Contains(cAnimIdAttackNormal);
                AnimatorHasWasMoving = animSet.Contains(cAnimIdWasMoving);
                AnimatorHasBypass = animSet.Contains(cAnimIdBypass);
            }
        }
        #endregion

        #region Flags
        /// <summary>
        /// Set by Update the first time the turret snaps. The setter is public, so clearing the
        /// flag from outside allows one more snap on the next large change.
        /// </summary>
        public bool InitialTurretRotationPop
        {
            get { return mFlags[(int)Flags.InitialTurretRotationPop]; }
            set { mFlags[(int)Flags.InitialTurretRotationPop] = value; }
        }

        /// <summary>
        /// Mirrors the last value Update wrote to the Bypass animator bool. The bool is therefore
        /// written only when the bypass state changes, not every frame.
        /// </summary>
        public bool BypassFlagSet
        {
            get { return mFlags[(int)Flags.BypassFlagSet]; }
            set { mFlags[(int)Flags.BypassFlagSet] = value; }
        }
        public bool ElementalBuffFlagSet
        {
            get { return mFlags[(int)Flags.ElementalBuffFlagSet]; }
            set { mFlags[(int)Flags.ElementalBuffFlagSet] = value; }
        }

        /// <summary>
        /// Records that the unit has been over a defender building during the current bypass. It is
        /// cleared each time the bypass ends, whether by stopping or by leaving the building.
        /// </summary>
        public bool BypassOverBuilding
        {
            get { return mFlags[(int)Flags.BypassOverBuilding]; }
            set { mFlags[(int)Flags.BypassOverBuilding] = value; }
        }

        /// <summary>
        /// Set by PlayDeath for a stone death. Because DoSuppressFadeOut includes it, the death
        /// deadline keeps moving forward for as long as the flag stays set.
        /// </summary>
        public bool KilledByStone
        {
            get { return mFlags[(int)Flags.KilledByStone]; }
            set { mFlags[(int)Flags.KilledByStone] = value; }
        }

        /// <summary>
        /// One-shot request. Update consumes it on the next frame the unit is alive, queues a
        /// Victory trigger, and clears it.
        /// </summary>
        public bool DoBattleCry
        {
            get { return mFlags[(int)Flags.DoBattleCry]; }
            set { mFlags[(int)Flags.DoBattleCry] = value; }
        }

        /// <summary>
        /// Guards the one-time facing pass in Update. It stays false until the animator is active
        /// and the FTUE is complete, so the pass is retried every frame until then.
        /// </summary>
        public bool InitialAnimParamsSet
        {
            get { return mFlags[(int)Flags.InitialAnimParamsSet]; }
            set { mFlags[(int)Flags.InitialAnimParamsSet] = value; }
        }

        /// <summary>
        /// False until UpdateOrientation first snaps the visual to its heading. After that, turning
        /// is rate-limited.
        /// </summary>
        public bool InitialOrientationSet
        {
            get { return mFlags[(int)Flags.InitialOrientationSet]; }
            set { mFlags[(int)Flags.InitialOrientationSet] = value; }
        }

        /// <summary>
        /// Set by Update once the death deadline passes, and cleared at the start of CleanUp. The
        /// private setter lets outside code poll this flag but not set it.
        /// </summary>
        public bool ShouldRunCleanUp
        {
            get { return mFlags[(int)Flags.ShouldRunCleanUp]; }
            private set { mFlags[(int)Flags.ShouldRunCleanUp] = value; }
        }
        #endregion

        #region Properties
        /// <summary>
        /// True while any of these holds: knockback in either state, a throw partner, a UX proto
        /// that asks for it, or a stone death. Update pushes the death deadline forward for every
        /// frame in which this is true.
        /// </summary>
        public bool DoSuppressFadeOut
        {
            get { return (KnockbackState != KnockbackStateEnum.None) || (AnimSyncPartner != null) || (ProtoUnitUx != null && ProtoUnitUx.SuppressFadeOut) || KilledByStone; }
        }

        //! Whether this UX object should move as the sim describes
        public bool NotControlledBySim
        {
            get { return mFlags[(int)Flags.NotControlledBySim]; }
            set { mFlags[(int)Flags.NotControlledBySim] = value; }
        }

        //! The opposite of NotControlledBySim
        public bool ControlledBySim
        {
            get { return !NotControlledBySim; }
        }

        /// <summary>
        /// Guards PlayShowFirstTargetEffect, which sets it and may clear it again when no target
        /// exists.
        /// </summary>
        public bool HasShownFirstTargetEffect
        {
            get { return mFlags[(int)Flags.HasShownFirstTargetEffect]; }
            private set { mFlags[(int)Flags.HasShownFirstTargetEffect] = value; }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Assigned in SetUX through an as-cast, so it is null when the mode is not an
        /// RTSBattleModeUX. CleanUp also nulls it, and Attack, SpawnProjectile and SpawnGroundFX
        /// return early when it is null.
        /// </summary>
        public RTSBattleModeUX ParentBattleUX { get; private set; }

        /// <summary>
        /// Cast of the sim object in SetSimObject. It is null before binding and after CleanUp, and
        /// Update returns right after the base update in both cases.
        /// </summary>
        public RTSBattleObject Unit { get; private set; }

        /// <summary>
        /// The stage that UpdateDamageStage last applied. Comparing against it each frame means
        /// damage effects are rebuilt only when the stage changes.
        /// </summary>
        public int DamageStage { get; private set; }

        public GameObject SelectionPip
        {
            get { return mSelectionPip; }
        }

        /// <summary>
        /// The other object in a throw pair. While it is non-null, Flinch does nothing, fade-out is
        /// suppressed, and Update turns the visual toward the partner's knockback end point when
        /// one is set.
        /// </summary>
        public RTSBattleObjectUX AnimSyncPartner = null;

        /// <summary>
        /// While set, Update copies this object's position and rotation onto the visual each frame
        /// instead of following the sim move.
        /// </summary>
        public GameObject AnimSyncGO = null;

        /// <summary>
        /// Landing point in grid coordinates for StartKnockback. When it is null, the unit lands at
        /// its current sim position.
        /// </summary>
        public FVector2? KnockbackEndPos = null;

        public const float CycloneVictimDuration = 3.0f;

        public const float CycloneWidth = 3.0f;

        public const float CycloneRotationSpeed = 5.0f;

        /// <summary>
        /// The sim game time at which the throw ends. Knockback started from a cyclone or from a
        /// partner's death lasts this time minus the current game time.
        /// </summary>
        public System.TimeSpan PendingThrowEndTime = System.TimeSpan.Zero;

        public float CycloneTimeLeft = float.MinValue;
        #endregion

        /// <summary>
        /// When set, Update hands each frame to FlyerUX and skips orientation, charge, turn, bypass
        /// and turret handling for this object.
        /// </summary>
        public RTSFlyerUX FlyerUX = null;

        #region Overrides
        /// <summary>
        /// Loads the visual by name from the building or unit asset cache, then instantiates it and
        /// builds the visual, the animator and the parent link in that order. The callback runs
        /// only after a successful load. A failed load asserts and returns without calling it.
        /// </summary>
        public override void Setup(ProtoId protoId, RTSBaseModeUX baseMode, System.Action callback)
        {
            base.Setup(protoId, baseMode, callback);

            if (ProtoBuilding != null)
            {
                UxManager.BuildingAssetCache.LoadAsset<GameObject>(mProtoUX.VisualName, this, (asset) =>
                {
                    if (asset == null)
                    {
                        BFDebug.Assert(mProtoUX.VisualName + " failed to load");
                        return;
                    }

                    // The cached asset is instantiated, so each object owns a separate copy of the
                    // prefab.
                    GameObject newObj = GameObject.Instantiate(asset);
                    InitializeVisual(newObj);
                    InitializeAnimator(newObj);

                    SetDefaultParent();

                    // Hotspots are built here for buildings. Attack rebuilds them for a wall whose
                    // hotspot lookup returns zero.
                    InitializeHotSpots(newObj);

                    // Decorations, expansion blockers, walls and foundations get neither a health
                    // bar nor a star indicator.
                    if (ProtoBuilding.IsDecoration == false &&
                        ProtoBuilding.IsExpansionBlocker == false &&
                        ProtoBuilding.IsWall == false &&
                        ProtoBuilding.IsFoundation == false)
                    {
                        AddHealthIndicator();
                        AddStarIndicator();
                    }

                    if (callback != null)
                        callback();
                });
            }
            else
            {
                UxManager.UnitAssetCache.LoadAsset<GameObject>(mProtoUX.VisualName, this, (asset) =>
                {
                    if (asset == null)
                    {
                        BFDebug.Assert(mProtoUX.VisualName + " failed to load");
                        return;
                    }

                    GameObject newObj = GameObject.Instantiate(asset);
                    InitializeVisual(newObj);
                    InitializeAnimator(newObj);

                    SetDefaultParent();

                    // The health bar is added only when the mode's simulation is an RTSBattleSim.
                    RTSBattleSim battleSim = (BaseModeUX.mSimulation as RTSBattleSim);
                    if (battleSim != null)
                    {
                        AddHealthIndicator();

                        if (ProtoBuilding != null)
                            AddStarIndicator();
                    }

                    if (callback != null)
                        callback();
                });
            }
        }

        /// <summary>
        /// Looks up the child objects named "turret" and "pitch" each time a visual is assigned.
        /// The turret is looked up only for buildings whose UX proto rotates it, while pitch is
        /// looked up for every visual. Update aims both at the target.
        /// </summary>
        public override void SetVisual(RTSBaseObjectVisual visual)
        {
            base.SetVisual(visual);

            if (Visual == null)
                return;

            if (ProtoBuildingUx != null && ProtoBuildingUx.RotateTurret)
                mTurret = Utility.GetNamedChild(Visual.gameObject, "turret");

            mTurretPitch = Utility.GetNamedChild(Visual.gameObject, "pitch");
        }

        public override void SetUX(RTSBaseModeUX ux)
        {
            base.SetUX(ux);
            ParentBattleUX = ux as RTSBattleModeUX;
        }

        /// <summary>
        /// Binds the sim object, then prepares the armor and cooldown bars, the defender materials
        /// and the animator start parameters. It dereferences Visual for materials and, inside the
        /// cooldown setup, HealthIndicator, so both are expected to exist by now.
        /// </summary>
        public override void SetSimObject(RTSSimObject simObject)
        {
            base.SetSimObject(simObject);
            Unit = SimObject as RTSBattleObject;

            RTSBattleSim battleSim = BattleModeUX.mBattleSim;

            SetupArmorBarForNewUnit();
            SetupCooldownBarForNewUnit();

            // Make sure that the health bar of the unit is blue if the unit is a player unit
            if (HealthIndicator != null && Unit.Team == Team.Attacker)
            {
                HealthIndicator.HealthBarImage.color = new Color(0.0f, 0.545f, 1.0f);
            }

            if (Unit.Team == Team.Defender && battleSim.GeneratedBattle.IsAIAutoBattle == false)
            {
                if (Unit.IsBuilding && ProtoBuildingUx != null)
                {
                    // The null-coalescing keeps a material already assigned to these public
                    // fields, so the cache lookup happens only when the field is empty.
                    defenseMatDf = defenseMatDf ?? UxManager.AssetCaches.GetAsset<Material>(ProtoBuildingUx.DefenseMaterialDf);
                    defenseMatSp = defenseMatSp ?? UxManager.AssetCaches.GetAsset<Material>(ProtoBuildingUx.DefenseMaterialSp);
                    Visual.SetBuildingMaterial(defenseMatDf, defenseMatSp);
                }
                else
                {
                    // Units take a single defense material from their unit UX proto. No specular
                    // material is looked up for them.
                    defenseMatDf = defenseMatDf ?? UxManager.AssetCaches.GetAsset<Material>((ProtoUnit.UxId.Proto as ProtoUnitUx).DefenseMaterial);
                }

                // This runs for buildings as well, after SetBuildingMaterial, whenever a diffuse
                // defense material was found.
                if (defenseMatDf != null)
                    Visual.SetUnitMaterial(defenseMatDf);
            }

            // A new parameter set replaces any earlier one each time a sim object is bound.
            AnimStartParams = new BFAnimStart.ParamData();

            bool isMythDefender = false;
            if (ProtoUnit != null)
            {
                // A myth defender is a Myth-tagged defender outside an AI auto-battle. The check
                // is skipped entirely when the skip-cutscenes debug flag is set.
                if (ProtoUnit.Tags[ProtoUnitTag.Myth] && EVVONEX.Anvil.Anvil.BuilderSim.GetDebugPlayerFlag(RTSBuilderSim.DebugFlags.SkipBattleCutscenes) == false)
                {
                    if ((battleSim == null || battleSim.GeneratedBattle.IsAIAutoBattle == false) && Unit.Team == Team.Defender)
                    {
                        isMythDefender = true;
                    }
                }
            }

            // Myth defenders get Ready only, other defenders also get Garrison, and attackers get
            // Ready.
            if (isMythDefender)
            {
                AnimStartParams.AddBoolean("Ready", true);
            }
            else if (Unit.Team == Team.Defender)
            {
                AnimStartParams.AddBoolean("Garrison", true);
                AnimStartParams.AddBoolean("Ready", true);
            }
            else
            {
                AnimStartParams.AddBoolean("Ready", true);
            }

            // FTUE is added whenever the quest manager reports the FTUE as incomplete, whatever
            // the team.
            if (EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.IsFTUEComplete == false)
                AnimStartParams.AddBoolean("FTUE", true);
        }
        #endregion

        #region Selection
        /// <summary>
        /// Self-rescheduling loop: each 0.75 s scale tween calls this method again when it
        /// completes. The loop stops once the pip or its parent is inactive. The target scale is
        /// the initial scale times 2 × (2 − zoom), so zoom 1 gives ×2 and zoom 0.5 gives ×3, read
        /// fresh each cycle.
        /// </summary>
        private void StartScaleTween()
        {
            if (mSelectionPip == null ||
                mSelectionPip.transform.parent.gameObject.activeSelf == false)
            {
                return;
            }

            var terrainControl = BaseModeUX.TerrainVisual.ActiveCameraControl;
            float zoomLevel = terrainControl.GetCurrentZoom();
            LeanTween.scale(mSelectionPip.GetComponent<RectTransform>(), mSelectionPipInitialScale * (2.0f * (1.0f + (1.0f - zoomLevel))), 0.75f).onComplete += StartScaleTween;
        }

        /// <summary>
        /// Each cycle resets the pip to its initial colour, waits 0.5 s, then fades alpha to zero
        /// over 0.75 s with ease-out quad. It then restarts, and like the scale loop it ends once
        /// the pip's parent is inactive.
        /// </summary>
        private void StartColorTween()
        {
            if (mSelectionPip == null ||
                mSelectionPip.transform.parent.gameObject.activeSelf == false)
            {
                return;
            }

            mSelectionPip.GetComponent<Image>().color = mSelectionPipInitialColor;
            var endColor = mSelectionPipInitialColor;
            endColor.a = 0.0f;
            LeanTween.color(mSelectionPip.GetComponent<RectTransform>(), endColor, 0.75f).setEase(LeanTweenType.easeOutQuad).setDelay(0.5f).onComplete += StartColorTween;
        }

        /// <summary>
        /// Shows or hides the pip's parent. A request that matches the current active state returns
        /// at once, so the two tween loops are not started on top of ones already running.
        /// </summary>
        public void ShowSelectionPip(bool newState_)
        {
            if (mSelectionPip == null ||
                mSelectionPip.transform.parent.gameObject.activeSelf == newState_)
            {
                return;
            }

            if (newState_ == true)
            {
                mSelectionPip.transform.parent.gameObject.SetActive(true);

                StartScaleTween();
                StartColorTween();
            }
            else
            {
                mSelectionPip.transform.parent.gameObject.SetActive(false);
                // Cancelling the tweens and restoring the initial scale and colour leaves the pip
                // in its start state for the next show.
                LeanTween.cancel(mSelectionPip.gameObject);
                mSelectionPip.GetComponent<RectTransform>().localScale = mSelectionPipInitialScale;
                mSelectionPip.GetComponent<Image>().color = mSelectionPipInitialColor;
            }
        }

        #endregion

        #region Anims
        /// <summary>
        /// Plays a flinch animation
        /// </summary>
        public void Flinch()
        {
            // Can't flinch if you're in a throw/impact
            if (AnimatorIsActiveAndEnabled && AnimatorHasFlinch && AnimSyncPartner == null)
            {
                SetAnimTrigger(cAnimIdFlinch);
            }
        }


        /// <summary>
        /// Plays Knockback_Start and marks the object airborne. When a visual exists, X and Z move
        /// linearly to the landing point while Y rises and then falls in two eased halves.
        /// Separately, it schedules the getup for units that will survive the stun.
        /// </summary>
        public void StartKnockback(System.TimeSpan duration, bool isThrow = false)
        {
            SetAnimState(cAnimIdKnockback_Start);
            KnockbackState = KnockbackStateEnum.Airborne;
            if (Visual != null)
            {
                Vector3 startPos = Visual.transform.localPosition;
                // The end position is in grid coordinates. It is converted with
                // GridToLocalPosition because the tweens move the visual's local position.
                FVector2 endPos = KnockbackEndPos != null ? (FVector2)KnockbackEndPos : Unit.Position;
                Vector3 targetPos = BaseModeUX.TerrainVisual.GridToLocalPosition(endPos.x.ToFloat(), endPos.y.ToFloat());

                float dist = (targetPos - startPos).magnitude;
                // Flight time grows with distance at 50 units per second. For example, 10 units
                // takes 0.2s, split into a 0.1s rise and a 0.1s fall.
                float timeToTarget = dist / 50.0f;
                float halfPosTime = timeToTarget * 0.5f;
                LeanTween.moveLocalX(Visual.gameObject, targetPos.x, timeToTarget).setEase(LeanTweenType.linear);
                LeanTween.moveLocalZ(Visual.gameObject, targetPos.z, timeToTarget).setEase(LeanTweenType.linear);

                // The arc peak grows with distance: 1.4 + 0.2·dist, so 10 units peaks 3.4 above
                // the start.
                float startYOffset = 1.4f + (dist * 0.2f);
                LeanTween.moveLocalY(Visual.gameObject, startPos.y + startYOffset, halfPosTime).setEase(LeanTweenType.easeOutSine);

                // The sim must stop driving the visual while the tweens run, or Update would pull
                // it back toward mSimMovePosition. The landing timer hands control back to the
                // sim.
                NotControlledBySim = true;

                // The fall is scheduled as its own tween at the half-time mark, so it starts from
                // whatever height the rise reached.
                ParentBattleUX.mTimers.DelayedCall(halfPosTime, tmr =>
                    {
                        LeanTween.moveLocalY(Visual.gameObject, targetPos.y, halfPosTime).setEase(LeanTweenType.easeInSine);
                    });

                // Landing hands movement back to the sim and leaves the state at OnGround until
                // StopKnockback sets None.
                ParentBattleUX.mTimers.DelayedCall(timeToTarget, tmr =>
                    {
                        NotControlledBySim = false;
                        KnockbackState = KnockbackStateEnum.OnGround;

                        SetAnimTrigger(cAnimIdKnockback_Land);
                    });
                // Clearing mSimMoving keeps a stale sim move from resuming after landing.
                mSimMoving = false;
            }

            // Units that will die when the stun ends get no scheduled getup, so the death
            // animation is not overridden by Knockback_End.
            if (Unit != null && Unit.WillDieWhenStunEnds() == false)
            {
                // KnockbackGetupTime is a global value read at the moment knockback starts.
                float getupTime = RTSData.ProtoGlobals.Battle.KnockbackGetupTime.ToFloat();
                // The getup animation is started early by getupTime so it finishes when the stun
                // ends. A duration shorter than getupTime clamps to an immediate stop.
                float knockBackTime = (float)duration.TotalSeconds - getupTime;
                if (knockBackTime < 0.0f)
                    knockBackTime = 0.0f;
                // The getup timer runs on the base mode's timers, measured from the start of
                // knockback.
                BaseModeUX.mTimers.DelayedCall(knockBackTime, f =>
                    {
                        // This is checked again at fire time because PlayDeath or another path may
                        // already have ended the knockback.
                        if (IsKnockbackInProgress)
                            StopKnockback();
                    });
            }
        }

        /// <summary>
        /// True in both Airborne and OnGround.
        /// </summary>
        public bool IsKnockbackInProgress
        {
            get { return (KnockbackState != KnockbackStateEnum.None); }
        }

        /// <summary>
        /// Sends Knockback_End and resets the state. Position tweens and timers that are already
        /// running are left alone.
        /// </summary>
        public void StopKnockback()
        {
            SetAnimTrigger(cAnimIdKnockback_End);
            KnockbackState = KnockbackStateEnum.None;
        }

        /// <summary>
        /// The BuffSkill trigger fires on the first call, which clears AnimBuffSkillPlay. Every
        /// later call pulses a tint on the visual instead. The tint path dereferences Visual.
        /// </summary>
        public void CharBuffSkill()
        {
            if (AnimBuffSkillPlay)
            {
                AnimBuffSkillPlay = false;
                SetAnimTrigger(cAnimIdBuffSkill);
            }
            else // if already play AnimBuffSkill
            {
                Color tint = new Color(1.0f, 0.4264706f, 0.42647007f, 1.0f);
                Visual.CharacterPulseTint(tint);
            }
        }

        /// <summary>
        /// Returns the signed yaw in degrees from the visual's current heading to the wanted one,
        /// and rotates the visual toward it. Buildings, units whose UX proto disables battle
        /// rotation, and missing visuals return 0 and leave the rotation unchanged. Without an
        /// order the sim facing is used. With an order, the given look vector is used, or else the
        /// heading captured by HandleSimMovement.
        /// </summary>
        protected override float UpdateOrientation(float turnSpeedScalar, Vector3? lookatObj)
        {
            if (IsBuilding)
                return 0.0f;

            var unitUx = Unit.ProtoUnit.UxId.Proto as ProtoUnitUx;

            // hack to disable rotating certain projectile units that the client doesn't need to know/care about
            if (unitUx != null && unitUx.DisableBattleRotation)
            {
                return 0.0f;
            }

            if (Visual == null)
            {
                return 0.0f;
            }

            Vector3 lookatVec;
            if (Unit.CurrentOrder == null)
            {
                lookatVec = SimObject.Facing.ToVector3_XZ();
            }
            else
            {
                lookatVec = lookatObj != null ? lookatObj.Value : (mDesiredOrientation * Vector3.forward);
            }

            var toFreeLookRotation = Quaternion.LookRotation(lookatVec);

            // A near-zero direction returns 0 and leaves the rotation untouched.
            if (lookatVec.sqrMagnitude < 0.00001f)
            {
                return 0;
            }

            float yHeading = toFreeLookRotation.eulerAngles.y;

            // DeltaAngle takes the short way round: a current heading of 350° and a target of 10°
            // give +20, not −340.
            float angle = Mathf.DeltaAngle(Visual.transform.rotation.eulerAngles.y, yHeading);

            // Rotating the visual
            if (RotationBlockTime != 0.0f)
            {
                if (RotationTurnBeginTime != 0.0f)
                {
                    // The heading is interpolated by the fraction of the block that has elapsed.
                    // With a begin time of 1.0 and 0.25 remaining, the visual sits 75% of the way
                    // from the begin heading. A zero begin time skips the update.
                    float timePercent = 1.0f - (RotationBlockTime / RotationTurnBeginTime);
                    float newAngle = Mathf.LerpAngle(RotationTurnBeginHeading, yHeading, timePercent);
                    Visual.transform.rotation = Quaternion.Euler(0.0f, newAngle, 0.0f);
                }
            }
            else if (InitialOrientationSet)
            {
                // Turning is capped at 360 degrees per second times the scalar. A scalar of 0.5
                // allows 3 degrees in a 1/60 s frame.
                Visual.transform.rotation = Quaternion.RotateTowards(Visual.transform.rotation, toFreeLookRotation, Time.deltaTime * 360.0f * turnSpeedScalar);
            }
            else
            {
                // The first call snaps straight to the heading, so a new unit does not visibly
                // spin into place.
                Visual.transform.rotation = toFreeLookRotation;
                InitialOrientationSet = true;
            }

            return angle;
        }

        /// <summary>
        /// Per-frame driver, in this order: the one-time facing pass; the moving decision;
        /// orientation, charge, turn, bypass and turret parameters for sim-controlled units; the
        /// damage stage and bars; the mesh animation choice; death-deadline handling; and finally
        /// moving the visual, either with a sync object or toward the latest sim position.
        /// </summary>
        public override void Update()
        {
            base.Update();

            if (Unit == null)
                return;

            // ParentBattleUX is read without a check. CleanUp nulls it together with Unit, and the
            // Unit check above returns first in that case.
            var battleSim = ParentBattleUX.mBattleSim;

            // Face the HQ
            if (InitialAnimParamsSet == false && AnimatorIsActiveAndEnabled && EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.IsFTUEComplete)
            {
                // Only attackers turn toward the first Myth-tagged building. Defenders keep their
                // facing but still mark the pass done.
                if (Unit.Team == Team.Attacker)
                {
                    var myth = battleSim.InstanceTable.GetFirstBuildingByTag(ProtoUnitTag.Myth) as RTSBattleObject;

                    if (myth != null)
                    {
                        BuilderTerrain terrainVisual = ParentBattleUX.TerrainVisual;
                        var mythPosition = terrainVisual.GridToWorldPosition(myth.CenterPoint.x.ToFloat(), myth.CenterPoint.y.ToFloat());

                        // Both positions are in world space, so the rotation points the visual
                        // straight at the building's centre.
                        Visual.transform.rotation = Quaternion.LookRotation(mythPosition - Visual.transform.position);
                    }
                }

                InitialAnimParamsSet = true;
            }

            string curAnimToPlay = string.Empty;
            bool isLoopingAnim = false;
            bool doBattleCry = false;
            // Moving requires an active sim move, an unfinished order and no stun. A stunned unit
            // reads as idle even in the middle of a move.
            bool isMoving = mSimMoving && Unit.CurrentOrder != null && !Unit.CurrentOrder.IsFinished && !Unit.IsStunned;
			// Short gaps under 0.1s between sim move commands still count as moving, so run and
			// idle do not flicker. mTimeNotMoving starts at float.MaxValue, so a unit that has
			// never moved is idle at once.
			if (isMoving == false)
			{
				if (mTimeNotMoving < 0.1f)
				{
					// At 60 fps, roughly six still frames pass before the unit counts as idle.
					mTimeNotMoving += Time.deltaTime;
					isMoving = true;
				}
			}
			else
			{
                mTimeNotMoving = 0.0f;
			}

            // Flyers aren't controlled by sim, in that they don't get their position directly set by the sim.
            if (FlyerUX != null)
            {
                FlyerUX.Update(this, ParentBattleUX);
            }
            // Normal non-flying update
            else if (ControlledBySim)
            {
                // The turn speed scalar applies only while moving. Turning in place always uses
                // 1.0.
                float speedScalar = (ProtoUnitUx == null || isMoving == false) ? 1.0f : ProtoUnitUx.RotationSpeedScalar.ToFloat();
                // When the throw partner has a landing point, the look vector runs from this
                // unit's sim position to that point instead of following the sim heading.
                Vector3? overTheShoulder = null;
                if (AnimSyncPartner != null && AnimSyncPartner.KnockbackEndPos != null)
                {
                    overTheShoulder = (AnimSyncPartner.KnockbackEndPos.Value.ToVector3_XZ() - SimObject.Position.ToVector3_XZ());
                }
                float angle = UpdateOrientation(speedScalar, overTheShoulder);

                // Charge is written only on transitions, which mIsCharging tracks, so the animator
                // bool is not rewritten every frame.
                bool attacking = Unit.IsChargingTarget && isMoving;
                if (mIsCharging && attacking == false)
                {
                    mIsCharging = false;
                    SetAnimBool(cAnimIdCharge, false);
                }
                else if (!mIsCharging && attacking)
                {
                    mIsCharging = true;
                    SetAnimBool(cAnimIdCharge, true);
                }

                // UpdateOrientation returns a DeltaAngle result, already within -180..180, so this
                // wrap only matters for other overrides.
                if (angle > 180.0f)
                {
                    // Only values above 180 are wrapped. For example, 270 becomes −90.
                    angle -= 360.0f;
                }

                // The target holds the largest-magnitude angle seen in the current direction. It
                // resets only once the displayed value has caught up (within 1 degree), so short
                // turns still play a visible turn animation.
                if (angle < 0.0f)
                {
                    // Readings of −30 and then −10 keep the target at −30 until the displayed
                    // value has nearly reached it.
                    if (angle < AnimPropTurnDirectionTarget)
                        AnimPropTurnDirectionTarget = angle;
                }
                else if (angle > 0.0f)
                {
                    if (angle > AnimPropTurnDirectionTarget)
                        AnimPropTurnDirectionTarget = angle;
                }

                // While a rotation block is active, the turn parameter jumps straight to the
                // target with no easing.
                if (RotationBlockTime != 0.0f)
                {
                    AnimPropTurnDirection = AnimPropTurnDirectionTarget;
                }
                else
                {
                    // This eases the turn parameter at up to 800 degrees per second. A rotation
                    // block skips the easing and copies the target directly.
                    AnimPropTurnDirection = Mathf.MoveTowards(AnimPropTurnDirection, AnimPropTurnDirectionTarget, 800 * Time.deltaTime);

                    // Once within 1 degree, the target follows the current angle, which may be
                    // smaller or of the opposite sign.
                    if (Mathf.Abs(Mathf.DeltaAngle(AnimPropTurnDirection, AnimPropTurnDirectionTarget)) < 1)
                    {
                        AnimPropTurnDirectionTarget = angle;
                    }
                }

                if (Unit.Target != null)
                {
                    // The target's UX object is looked up by instance ID. When it is not found,
                    // the direction keeps its previous value.
                    RTSBaseObjectUX targetUXObj = ParentBattleUX.GetUxObjectByInstanceID(Unit.Target.InstanceID);
                    // A zero vector is skipped because LookRotation cannot build a rotation from
                    // it.
                    if (targetUXObj != null &&
                        targetUXObj.Visual.transform.position - Visual.transform.position != Vector3.zero)
                    {
                        // This is the target's yaw relative to the visual's own yaw. With no
                        // target it keeps its last value, which starts at 180.
                        mDirectionToTarget =
                            Quaternion.
                            LookRotation(targetUXObj.Visual.transform.position - Visual.transform.position).
                            eulerAngles.y -
                            Visual.transform.rotation.eulerAngles.y;
                    }
                }

                // This maps the heading difference into the animator's signed range. Values below
                // -180 are not wrapped here.
                if (mDirectionToTarget > 180.0f)
                    mDirectionToTarget = mDirectionToTarget - 360.0f;

                

                // Written only when the stat-modifier state differs from ElementalBuffFlagSet, so
                // the animator bool flips once per change.
                if (AnimatorHasElementalBuffed)
                {
                    bool attackBuffed =
                        Unit.StatModifiers.IsModified(Unit,
                            UnitStatType.ApplyElementChance);
                    if (ElementalBuffFlagSet != attackBuffed)
                    {
                        SetAnimBool(cAnimIdElementalBuffed, attackBuffed);
                        ElementalBuffFlagSet = attackBuffed;
                    }
                }

                if (AnimatorHasBypass)
                {

                    // Only units whose behaviour proto jumps over walls use the bypass state.
                    // Other units never touch the Bypass bool here.
                    ProtoUnitBehavior behavior2 = Unit.ProtoUnit.BehaviorId.Proto as ProtoUnitBehavior;
                    if (behavior2 != null && behavior2.JumpsOverWalls)
                    {
                        // Bypass is a two-state latch. It is off until a defender wall shows up on
                        // the path ahead, then stays on until the unit stops, or until it has
                        // passed over a defender building and left it.
                        if (BypassFlagSet)
                        {
                            if (isMoving == false)
                            {
                                SetAnimBool(cAnimIdBypass, false);
                                BypassFlagSet = false;
                                BypassOverBuilding = false;
                            }
                            else
                            {
                                // Despite its name, the flag is true when a defender building lies
                                // under the unit. The bypass ends only after the unit has been
                                // over a building and then leaves it.
                                bool checkPathNotBlocked = battleSim.Grid.HasDefenderBuildingAtPos(Unit.Position, Unit.ProtoUnit.Footprint.ToFVector2());
                                // While the footprint overlaps a defender building, the unit is
                                // marked as over one. Bypass ends on the first frame after that
                                // with no building underneath.
                                if (checkPathNotBlocked)
                                {
                                    BypassOverBuilding = true;
                                }
                                else
                                {
                                    if (BypassOverBuilding)
                                    {
                                        SetAnimBool(cAnimIdBypass, false);
                                        BypassFlagSet = false;
                                        BypassOverBuilding = false;
                                    }
                                }
                            }
                        }
                        else // Not on bypass state
                        {
                            if (Unit.CurrentOrder != null)
                            {
                                // The scan direction is from the unit to its next path point. A
                                // zero direction skips the scan, so a unit already on its next
                                // point never starts a bypass.
                                var direction = Unit.CurrentOrder.NextPathLocation - Unit.Position;

                                if (!direction.IsZero)
                                {
                                    direction = direction.Normalize();
                                    var checkPos = Unit.Position;
                                    // The scan steps one normalized unit at a time along the path,
                                    // for BypassDistanceToScan steps, starting at the unit's own
                                    // position.
                                    for (int j = 0; j < RTSData.ProtoGlobals.BypassDistanceToScan; ++j)
                                    {
                                        // With a scan distance of 3, the checked positions are the
                                        // unit's own and the next two steps. A wall three steps
                                        // ahead is therefore not seen yet.
                                        if (battleSim.Grid.HasDefenderWallAtPos(checkPos, Unit.ProtoUnit.Footprint.ToFVector2()))
                                        {
                                            SetAnimBool(cAnimIdBypass, true);
                                            BypassFlagSet = true;
                                            BypassOverBuilding = false;
                                            break;
                                        }
                                        checkPos = checkPos + direction;
                                    }
                                }
                            }
                        }
                    }
                


                }

                // DeltaAngle gives the shortest difference, so a turret at 170 aiming at −170 sees
                // 20 degrees, not 340.
                var directionDelta = Mathf.Abs(Mathf.DeltaAngle(AnimPropDirectionToTarget, mDirectionToTarget));
                // The first large jump (over 45°) snaps the turret instead of sweeping, e.g. on
                // the first target. After that it always rotates at 50 degrees per second.
                bool snapToTarget = (directionDelta > 45.0f) && !InitialTurretRotationPop;
                // The same snap decision is reused below for pitch, so turret yaw and pitch snap
                // together.
                if (snapToTarget)
                {
                    AnimPropDirectionToTarget = mDirectionToTarget;
                    InitialTurretRotationPop = true;
                }
                else
                {
                    AnimPropDirectionToTarget =
                        Mathf.MoveTowardsAngle(AnimPropDirectionToTarget,
                            mDirectionToTarget,
                            50.0f * Time.deltaTime);
                }

                if (ProtoBuildingUx != null && ProtoBuildingUx.RotateTurret)
                {
                    if (mTurret != null)
                    {
                        // The turret yaw is local to the building, matching mDirectionToTarget,
                        // which is relative to the visual's own yaw.
                        mTurret.transform.localRotation = Quaternion.Euler(0.0f, AnimPropDirectionToTarget, 0.0f);

                        // Turret buildings feed the remaining turret error into TurnDirection
                        // instead of the body turn.
                        AnimPropTurnDirection = Mathf.DeltaAngle(AnimPropDirectionToTarget, mDirectionToTarget);
                    }

                    if (mTurretPitch != null)
                    {
                        if (Unit.Target != null)
                        {
                            RTSBaseObjectUX targetUXObj = ParentBattleUX.GetUxObjectByInstanceID(Unit.Target.InstanceID);
                            if (targetUXObj != null)
                            {
                                // Pitch is the X Euler angle of the direction from the pitch pivot
                                // to the target, minus the turret's world X angle. It keeps its
                                // last value when there is no target.
                                mPitchToTarget = Quaternion.LookRotation(targetUXObj.Visual.transform.position - mTurretPitch.gameObject.transform.position).eulerAngles.x - mTurret.gameObject.transform.rotation.eulerAngles.x;
                            }
                        }

                        // Pitch snaps on the frame the turret snaps, and otherwise moves at 50
                        // degrees per second.
                        if (snapToTarget == true)
                        {
                            AnimPropPitchToTarget = mPitchToTarget;
                        }
                        else
                        {
                            AnimPropPitchToTarget = Mathf.MoveTowards(AnimPropPitchToTarget, mPitchToTarget, 50.0f * Time.deltaTime);
                        }
                        mTurretPitch.transform.localRotation = Quaternion.Euler(AnimPropPitchToTarget, 0.0f, 0.0f);
                    }
                }

                // Set the orientation properties
                if (AnimatorIsActiveAndEnabled)
                {
                    // Both orientation parameters are written only while the animator is active
                    // and declares them.
                    if (AnimatorHasTurnDirection)
                    {
                        SetAnimFloat(cAnimIdTurnDirection, AnimPropTurnDirection);
                    }

                    if (AnimatorHasTargetDirection)
                    {
                        SetAnimFloat(cAnimIdTargetDirection, AnimPropDirectionToTarget);
                    }
                }
            }

            // Runs for dead and living objects alike, so a destroyed building still changes damage
            // stage.
            UpdateDamageStage();

            if (Unit.IsDead == false)
            {
                // The armor and cooldown bars update only while the unit is alive.
                UpdateArmorBar(battleSim);
                UpdateCooldownBar(battleSim);

                if (DoBattleCry)
                {
                    curAnimToPlay = "idle_01";
                    // The chained assignment marks the battle-cry animation as looping and flags
                    // it as a battle cry for PlayAnim.
                    isLoopingAnim = doBattleCry = true;

                    //play idle cry anim all team
                    BaseModeUX.mTimers.DelayedCall(UnityEngine.Random.Range(0.0f, 1.0f), f =>
                    {
                        // Each unit waits its own random delay between 0 and 1 second before its
                        // Victory trigger, so a group's triggers spread across that second.
                        SetAnimTrigger(cAnimIdVictory);
                    });
                    // Cleared at once, so one request yields one battle cry.
                    DoBattleCry = false;
                }
                else if (isMoving)
                {
                    curAnimToPlay = "run_01";
                    isLoopingAnim = true;
                }
                else
                {
                    curAnimToPlay = "idle_01";
                }

                if (AnimatorHasSpeed)
                {
                    if (isMoving)
                    {
                        FixedPointNumber speedMulti;
                        // Myth and hero units animate at x1 speed and others at x2. Slows
                        // (modifier below 1) scale this down, e.g. 2 × 0.5 = 1. Speed-ups are
                        // ignored.
                        if (ProtoUnit.Tags[ProtoUnitTag.Myth] ||
                            ProtoUnit.Tags[ProtoUnitTag.Hero])
                        {
                            speedMulti = FixedPointNumber.One; // x1.0 speed
                        }
                        else
                        {
                            speedMulti = FixedPointNumber.Two; // x2.0 speed
                        }

                        var speedModifier = Unit.StatModifiers.GetValue(Unit, UnitStatType.SpeedMod);
                        if (speedModifier < FixedPointNumber.One)
                        {
                            speedMulti = speedMulti * speedModifier;
                        }

                        // The value is written every frame the unit moves, so a speed modifier
                        // that changes mid-run takes effect on the next frame.
                        SetAnimFloat(cAnimIdSpeed, speedMulti.ToFloat());

                        // WasMoving is latched once per run. Attack clears it.
                        if (AnimatorHasWasMoving && !mAnimWasMoving)
                        {
                            SetAnimBool(cAnimIdWasMoving, true);
                            mAnimWasMoving = true;
                        }

                    }
                    else
                    {
                        // Zero speed when idle lets the animator leave its run blend as soon as
                        // movement stops.
                        SetAnimFloat(cAnimIdSpeed, 0.0f);
                    }
                }

                // TargetDistance is gated by the TargetDirection flag rather than a flag of its
                // own.
                if (AnimatorHasTargetDirection)
                {
                    var target = Unit.Target;
                    if (target != null)
                    {
                        // Measured between sim positions, so the value is in sim units, not world
                        // units.
                        FixedPointNumber targetDistance = (Unit.Target.Position - Unit.Position).Magnitude();
                        SetAnimFloat(cAnimIdTargetDistance, targetDistance.ToFloat());
                    }
                }
            }
            else if (Unit.IsDead)
            {
                // While fade-out is suppressed, the cleanup deadline moves forward by each frame's
                // delta, so cleanup waits until the suppressing state ends.
                if (DoSuppressFadeOut)
                {
                    mDeathCleanupTime += Time.deltaTime;
                }

                // A zero or negative time means no deadline is scheduled. -1 prevents a second
                // cleanup request.
                if (mDeathCleanupTime > 0.0f && Time.time >= mDeathCleanupTime)
                {
                    // The deadline is consumed here. Returning early skips the speed reset and
                    // this frame's sync and move handling.
                    ShouldRunCleanUp = true;
                    mDeathCleanupTime = -1.0f;
                    return;
                }

                // stop moving if the instigator attack happens midway through an anim
                if (AnimatorIsActiveAndEnabled && AnimatorHasSpeed)
                {
                    // Dead units choose no mesh animation, so the mesh animation block after this
                    // is skipped for them.
                    SetAnimFloat(cAnimIdSpeed, 0.0f);
                }
            }

            // Set the animation
            if (CanPlayAnims && curAnimToPlay != string.Empty &&
                Visual != null)
            {
                // Play the anim with the correct anim type
                PlayAnim(curAnimToPlay, doBattleCry, isLoopingAnim, false);
            }

            // Update synced GO positions
            if (AnimSyncGO != null)
            {
                // The sync object's world position is the base. The cyclone offset is added on
                // top, so the victim circles around that object.
                Vector3 newPos = AnimSyncGO.transform.position;
                Visual.transform.rotation = AnimSyncGO.transform.rotation;

                // float.MinValue marks that no cyclone is active. Any other value is the time left
                // in seconds.
                if (CycloneTimeLeft != float.MinValue)
                {
                    // pct runs from 0 to 1 as CycloneTimeLeft drains from CycloneVictimDuration
                    // (3s) to 0. The victim rises toward the partner's attach1 height, or 5 units
                    // without it, while circling at radius CycloneWidth. At speed 5 that is 5π
                    // radians, i.e. 2.5 turns over the whole cyclone.
                    float pct = 1.0f - (CycloneTimeLeft / CycloneVictimDuration);
                    // The partner's attach point is looked up every frame, so its current height
                    // is followed as it moves.
                    GameObject attach1 = Utility.GetNamedChild(AnimSyncPartner.Visual.gameObject, "attach1");
                    float additionalHeight = attach1 != null ? (attach1.transform.position.y - newPos.y) : 5.0f;
                    newPos.y += additionalHeight * pct;
                    newPos.x += Mathf.Cos(pct * Mathf.PI * CycloneRotationSpeed) * CycloneWidth;
                    newPos.z += Mathf.Sin(pct * Mathf.PI * CycloneRotationSpeed) * CycloneWidth;

                    // The time is decremented after pct is computed, so the first cyclone frame
                    // has pct 0.
                    CycloneTimeLeft -= Time.deltaTime;
                    if (CycloneTimeLeft < 0.0f)
                    {
                        // we are no longer settling, start knockback
                        CycloneTimeLeft = float.MinValue;

                        // The knockback lasts only for what remains of the throw, measured in sim
                        // time, so landing lines up with the sim's throw end.
                        StartKnockback(PendingThrowEndTime - battleSim.CurrentGameTime, true);

                        // Clearing the sync fields moves the next frame off this branch.
                        // StartKnockback has already set NotControlledBySim, so the knockback
                        // tweens move the visual.
                        AnimSyncPartner = null;
                        AnimSyncGO = null;
                        AnimSyncPartner = null;
                    }
                }

                // The position is written on every frame with a sync object, whether a cyclone is
                // active or not.
                Visual.transform.position = newPos;
            }
            else if (ControlledBySim && mSimMoving && Visual != null)
            {
                // The visual eases toward the latest sim position at sim speed. Reaching it
                // exactly ends the move.
                Visual.transform.localPosition = Vector3.MoveTowards(Visual.transform.localPosition, mSimMovePosition, mSimMoveSpeed * Time.deltaTime);

                // Cap the simulation movement position.
                if (Visual.transform.localPosition == mSimMovePosition)
                {
                    // MoveTowards returns the target exactly once the remaining distance fits in
                    // one step, so exact equality is reached. For example, 4 units at speed 8
                    // takes 0.5 s, about 30 frames at 60 fps.
                    mSimMoving = false;
                }
            }
        }
        #endregion

        #region Cooldown

        /// <summary>
        /// Decides at bind time whether the cooldown bar shows and how full it starts. Spawners
        /// show it when they have a respawn cooldown. Other units show it when their ability's
        /// cooldown passes the global threshold.
        /// </summary>
        private void SetupCooldownBarForNewUnit()
        {
            if (Unit.HasUnitSpawner)
            {
                if (Unit.UnitSpawner.RespawnCooldown > System.TimeSpan.Zero)
                {
                    HealthIndicator.ToggleCooldown(true);

                    // A spawner with an initial delay starts with an empty bar, otherwise a full
                    // one.
                    float percent = Unit.UnitSpawner.InitialSpawnDelay.TotalSeconds != 0 ? 0.0f : 1.0f;
                    // A spawner with zero respawn cooldown leaves the bar in whatever state the
                    // indicator started with.
                    HealthIndicator.UpdateCooldown(percent);
                }
            }
            else
            {
                System.TimeSpan cooldown = System.TimeSpan.Zero;

                ProtoAbility ability = Unit.ProtoUnit.PrimaryAbility;

                if (ability == null)
                {
                    // Units without a primary ability fall back to the current or first
                    // non-passive ability instance.
                    RTSAbility instantiatedAbility = Unit.CurrentAbilityUsageOrFirstNonPassiveAbility;
                    if (instantiatedAbility != null)
                        ability = instantiatedAbility.Proto;
                }

                if (ability != null)
                    cooldown = TimeUtils.ToTimeSpan(ability.GetCooldown(Unit.ProtoUnit));

                // Short cooldowns, at or below the global threshold, get no bar, as do abilities
                // marked to ignore it.
                if (cooldown > TimeUtils.ToTimeSpan(RTSData.ProtoGlobals.Battle.SecondsToStartShowingCooldownWidget) &&
                    ability != null && ((ProtoAbilityUx)ability.UxId.Proto).IgnoreCooldownBar == false)
                {
                    HealthIndicator.ToggleCooldown(true);

                    // Tower spells with an initial cast delay start with an empty bar, and
                    // everything else starts full.
                    ProtoSpell spell = Unit.TowerDynamicSpell.Spell;
                    if (spell != null &&
                        spell.Ability.SpellUsage.InitialCastDelay.TotalSeconds > 0)
                        HealthIndicator.UpdateCooldown(0.0f);
                    else
                        HealthIndicator.UpdateCooldown(1.0f);

                    // Abilities[0] is assumed to exist whenever a cooldown bar is shown.
                    RTSAbility curAbility = Unit.Abilities[0];
                    // The 3D ability icon loads only when the ability UX names one and the visual
                    // has a child named "socket". SetupSpell3d receives the loaded asset.
                    ProtoAbilityUx abilityUx = curAbility.AbilityUx;
                    if (abilityUx != null &&
                        string.IsNullOrEmpty(abilityUx.IconId3d) == false &&
                        Visual.transform.Find("socket") != null)
                    {
                        UxManager.DefaultAssetCache.LoadAsset<GameObject>(abilityUx.IconId3d, this, SetupSpell3d);
                    }
                }
            }
        }

        private void SetupCooldownBarForSelfDestruct()
        {
            // A self-destruct start fills the bar at once. UpdateCooldownBarForSelfDestruction
            // then recomputes it each frame.
            HealthIndicator.UpdateCooldown(1);
        }

        /// <summary>
        /// Picks one source per frame, in priority order: self-destruct, unit spawner, tower spell,
        /// then ability-based buildings. A unit with none of these leaves the bar as it is.
        /// </summary>
        private void UpdateCooldownBar(RTSBattleSim battleSim)
        {
            if (HealthIndicator == null)
                return;

            if (Unit.IsSelfDestructing)
            {
                UpdateCooldownBarForSelfDestruction(battleSim);
            }
            else if (Unit.HasUnitSpawner)
            {
                UpdateCooldownBarForUnitSpawner(battleSim);
            }
            else if (Unit.TowerDynamicSpell.IsNotNull)
            {
                UpdateCooldownBarForTowerSpell(battleSim);
            }
            else if (Unit.Abilities.Count > 0)
            {
                UpdateCooldownBarForBuildings(battleSim);
            }
        }

        private void UpdateCooldownBarForSelfDestruction(RTSBattleSim battleSim)
        {
            // Outside a running battle the bar is frozen at its last value.
            if (battleSim.IsBattleRunning == false)
                return;

            if (Unit.IsDeadBySelfDestruction)
            {
                HealthIndicator.ToggleCooldown(false);
                return;
            }

            // The remaining countdown. With a 10 s total and 4 s left, the bar shows 1 − 4/10 =
            // 0.6.
            float curTime = (float)(Unit.SelfDestructTime - battleSim.CurrentGameTime).TotalSeconds;

            if (Unit.SelfDestructTime.TotalSeconds > TimeUtils.ToTimeSpan(RTSData.ProtoGlobals.Battle.SecondsToStartShowingCooldownWidget).TotalSeconds)
            {
                // Fill fraction of the self-destruct countdown. The threshold check compares the
                // total self-destruct time.
                HealthIndicator.UpdateCooldown(1.0f - curTime / (float)Unit.SelfDestructTime.TotalSeconds);
            }
        }

        private void UpdateCooldownBarForUnitSpawner(RTSBattleSim battleSim)
        {
            // An inactive spawner, or a battle that is not running, hides the bar rather than
            // freezing it.
            if (Unit.UnitSpawner.IsActive && battleSim.IsBattleRunning)
            {
                var gameTime = battleSim.CurrentGameTime;
                // Once NextSpawnTime has passed, the bar keeps its last value until the spawner
                // schedules its next spawn.
                if (Unit.UnitSpawner.NextSpawnTime > gameTime)
                {
                    double spawnCooldown = Unit.UnitSpawner.RespawnCooldown.TotalSeconds;
                    if (gameTime <= Unit.UnitSpawner.InitialSpawnDelay)
                    {
                        // During the initial delay the bar fills over that delay, e.g. at 2s of a
                        // 4s delay it shows 0.5.
                        HealthIndicator.UpdateCooldown((float)(gameTime).TotalSeconds / (float)Unit.UnitSpawner.InitialSpawnDelay.TotalSeconds);
                    }
                    else
                    {
                        // After that, it shows elapsed over the respawn cooldown: 10s cooldown
                        // with 4s left gives 0.6.
                        HealthIndicator.UpdateCooldown((float)(spawnCooldown - (Unit.UnitSpawner.NextSpawnTime - gameTime).TotalSeconds) / (float)spawnCooldown);
                    }
                }
            }
            else
            {
                HealthIndicator.ToggleCooldown(false);
            }
        }

        private void UpdateCooldownBarForTowerSpell(RTSBattleSim battleSim)
        {
            // Outside a running battle, or without a valid last attack time, the bar is left
            // unchanged, unlike the building path, which hides it.
            if (battleSim.IsBattleRunning && Unit.mLastAttackTime.GameTimerIsValid())
            {
                ProtoSpell spell = Unit.TowerDynamicSpell.Spell;

                // if last cast hasn't complete yet check to see if it's the first cast since that works differently.
                if (Unit.mLastAttackTime.TotalSeconds == 0 &&
                    spell != null &&
                    spell.Ability.SpellUsage.InitialCastDelay.TotalSeconds > 0)
                {
                    float spellCooldown = (battleSim.CurrentGameTime - Unit.mLastAttackTime).Seconds;
                    System.TimeSpan recastCooldown = spell.Ability.SpellUsage.RecastCooldown;

                    // So I must start with cooldown time equaling (recastCooldown - initialCastDelay).
                    spellCooldown = spellCooldown + (int)((float)recastCooldown.TotalSeconds - (float)spell.Ability.SpellUsage.InitialCastDelay.TotalSeconds);

                    // Display should be percent of initial cast until initial cast completes
                    HealthIndicator.UpdateCooldown(spellCooldown /
                        (float)spell.Ability.SpellUsage.InitialCastDelay.TotalSeconds);

                }
                else if (Unit.mLastAttackTime.TotalSeconds > 0)
                {
                    // After the first cast, the fill is the time since the last attack over the
                    // recast cooldown.
                    HealthIndicator.UpdateCooldown(
                            (battleSim.CurrentGameTime - Unit.mLastAttackTime).Seconds /
                             (float)spell.Ability.SpellUsage.RecastCooldown.TotalSeconds);
                }
            }
        }

        private void UpdateCooldownBarForBuildings(RTSBattleSim battleSim)
        {
            if (battleSim.IsBattleRunning && Unit.mLastAttackTime.GameTimerIsValid())
            {
                var ability = Unit.CurrentAbilityUsageOrFirstNonPassiveAbility;
                // Without any ability instance the bar is left as it is for this frame.
                if (ability == null)
                    return;

                // Time elapsed since the last use in scaled seconds: scaled cooldown minus time
                // still left until ready.
                float readyTime = (float)(ability.GetCooldownTimeSpan(Unit).TotalSeconds * Unit.SpeedModifierScalar.ToFloat() - (ability.ReadyTime.TotalSeconds - battleSim.CurrentGameTime.TotalSeconds));

                // cooldown indicator for building with ability
                if (ability.GetCooldownTimeSpan(Unit) > TimeUtils.ToTimeSpan(RTSData.ProtoGlobals.Battle.SecondsToStartShowingCooldownWidget))
                {
                    // The total cooldown is scaled by the same speed scalar as readyTime. For
                    // example, 8 s with scalar 1 and 3 s left gives (8 − 3) / 8 = 0.625.
                    float totalTime = (float)ability.GetCooldownTimeSpan(Unit).TotalSeconds * Unit.SpeedModifierScalar.ToFloat();

                    // A zero total is skipped to avoid division by zero.
                    if (totalTime != 0.0f)
                        HealthIndicator.UpdateCooldown(readyTime / totalTime);
                }
                else if (ability.CastTime > RTSData.ProtoGlobals.Battle.SecondsToStartShowingCooldownWidget)
                {
                    // Abilities whose cooldown is under the threshold but whose cast time is over
                    // it show cast progress instead.
                    float castTime = ability.CastTime.ToFloat() * Unit.SpeedModifierScalar.ToFloat();
                    if (castTime != 0.0f)
                        HealthIndicator.UpdateCooldown(readyTime / castTime);
                }
            }
            else
            {
                HealthIndicator.ToggleCooldown(false);
            }
        }
        #endregion

        #region Armor

        /// <summary>
        /// Sets the bar's starting scale from the proto's armor, so the first damage is measured
        /// against full armor.
        /// </summary>
        private void SetupArmorBarForNewUnit()
        {
            if (HealthIndicator == null)
                return;

            if (Unit.ProtoUnit.Armor > 0)
            {
                HealthIndicator.ToggleArmor(true);
                // MaxArmor is public and is the bar's reference value. UpdateArmorBar only ever
                // raises it, or resets it to zero.
                MaxArmor = Unit.ProtoUnit.Armor;
            }
            else
            {
                HealthIndicator.ToggleArmor(false);
                MaxArmor = FixedPointNumber.Zero;
            }
        }

        private void UpdateArmorBar(RTSBattleSim battleSim)
        {
            if (HealthIndicator == null)
                return;

            // The self-destruct check runs first. The armor check below runs on the same frame
            // either way.
            if (Unit.IsSelfDestructing)
            {
                UpdateArmorBarForSelfDestruction(battleSim);
            }

            if (Unit.Armor > FixedPointNumber.Zero)
            {
                HealthIndicator.ToggleArmor(true);

                // Max armor only grows while armor remains, so the bar scales to the highest value
                // seen. Reaching zero resets it.
                if (Unit.Armor > MaxArmor)
                    MaxArmor = Unit.Armor;
            }
            else
            {
                HealthIndicator.ToggleArmor(false);
                MaxArmor = FixedPointNumber.Zero;
            }
        }

        private void UpdateArmorBarForSelfDestruction(RTSBattleSim battleSim)
        {
            if (!battleSim.IsBattleRunning)
                return;

            // A unit dead by self-destruction has its armor bar hidden. Otherwise this method
            // changes nothing.
            if (Unit.IsDeadBySelfDestruction)
            {
                HealthIndicator.ToggleArmor(false);
                return;
            }
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// Receives each sim movement update and stores the target position, speed and moving flag
        /// that Update consumes. It also sets the heading that UpdateOrientation uses while an
        /// order is active.
        /// </summary>
        public void HandleSimMovement(UnitMovementData movement)
        {
            // Moving to the start point freezes the visual where it is and ignores the sim
            // position.
            if (movement.IsMovingToStartPoint)
            {
                mSimMoveSpeed = 0.0f;
                mSimMoving = false;
                mSimMovePosition = Visual.transform.localPosition;
                return;
            }

            // The grid position is offset by half the footprint to target the unit's centre rather
            // than its corner.
            Vector3 gridPos = BaseModeUX.TerrainVisual.GridToLocalPosition(movement.NewPosition.ToVector2() + (ProtoUnit.Footprint.ToVector2() * 0.5f));

            // NegativeOne altitude means the terrain height from the grid is kept.
            if (ProtoUnitUx.Altitude != FixedPointNumber.NegativeOne)
                gridPos.y = ProtoUnitUx.Altitude.ToFloat();

            // The grid position is offset by half the footprint, so a 2×2 unit at grid (10, 4)
            // targets the local position of (11, 5).
            mSimMovePosition = gridPos;
            // Speed arrives in sim units per second and is scaled to world units, so speed 2 at
            // scale 1.5 moves the visual 3 world units per second.
            mSimMoveSpeed = movement.Speed.ToFloat() * BaseModeUX.TerrainVisual.SimUnitsToWorldUnitsScale1D;
            mSimMoving = true;

            // If this is the first of a series of movements
            if (movement.FinishedPath == false && movement.CanceledMovement == false &&
                movement.UpdatedPathToMovingTarget == false && gridPos != Visual.gameObject.transform.localPosition)
            {
                // Only a fresh leg changes the heading: not finished, not cancelled, not a re-path
                // toward a moving target, and not a zero step. That last rule also keeps
                // LookRotation away from a zero vector.
                mDesiredOrientation = Quaternion.LookRotation(gridPos - Visual.gameObject.transform.localPosition, Vector3.up);
            }
            else
            {
                // Otherwise the current rotation is kept, so finishing or cancelling a path does
                // not turn the unit.
                mDesiredOrientation = Visual.transform.rotation;
            }
        }

        public void HandleSimUnitSelfDestructEvent(UnitSelfDestructEvent e)
        {
            // Only the start of a self-destruct is handled. Later updates come from
            // UpdateCooldownBar.
            if (e.IsStart)
            {
                SetupCooldownBarForSelfDestruct();
            }
        }

        public void HandleSimUnitDistractedEvent(UnitDistractedEvent e)
        {
            // Kinds other than Started and Finished leave the Petrify bool unchanged.
            if (e.Kind == UnitDistractedEvent.EventKind.Started)
            {
                SetAnimBool(cAnimIdPetrify, true);
            }
            else if (e.Kind == UnitDistractedEvent.EventKind.Finished)
            {
                SetAnimBool(cAnimIdPetrify, false);
            }
        }

        public void HandleSimUnitPerformDistractionEvent(UnitPerformingDistractionEvent e)
        {
            // Drives the same "AttackSpecial" parameter that Attack can trigger, here as a bool
            // held for the length of the distraction.
            if (e.Kind == UnitPerformingDistractionEvent.EventKind.Started)
            {
                SetAnimBool(cAnimIdPerformPetrify, true);
            }
            else if (e.Kind == UnitPerformingDistractionEvent.EventKind.Finished)
            {
                SetAnimBool(cAnimIdPerformPetrify, false);
            }
        }

        public void HandleSimUnitPropertyChangedEvent(UnitPropertyChangedEvent e)
        {
            // Only the spell-protection property is handled. Other properties, and values that are
            // neither true nor false, change nothing.
            switch (e.Property)
            {
                case UnitSetPropertyType.IsProtectedFromSpellsByAbilityCaster:
                    if (e.PropertyIsTrue)
                    {
                        SetAnimBool(cAnimIdShielded, true);
                    }
                    else if (e.PropertyIsFalse)
                    {
                        SetAnimBool(cAnimIdShielded, false);
                    }
                    break;
            }
        }

    #endregion

        #region Attacks

        /// <summary>
        /// Plays the attacker's side of an attack event: animation, sound, hotspot choice, and the
        /// hit, ground, melee-damage and projectile effects, each delayed against the sim's hit or
        /// launch time. It expects a non-null target object, which it dereferences before any
        /// check.
        /// </summary>
        public void Attack(AttackEvent e, RTSBattleObjectUX targetUXObj)
        {
            // Events without an attacker, or events arriving after CleanUp has nulled
            // ParentBattleUX, are dropped.
            if (e.Attacker.IsNull ||
                ParentBattleUX == null)
            {
                return;
            }

            var instigator = e.Attacker.Ability;

            ProtoAbility ability = instigator == null ? null : instigator.Proto;

            if (ability == null)
            {
                BFDebug.Assert(string.Format("Trying to play an Attack on {0} with a null instigator ability. count={1}", this, Unit.Abilities.Count));
                // Without an ability proto no animation or effect data exists, so the attack is
                // dropped.
                return;
            }

            var abilityUx = (ProtoAbilityUx)ability.UxId.Proto;
            if (abilityUx == null)
            {
                BFDebug.Assert(string.Format("Trying to play an invalid ability ({0}) on {1}. count={2}", ability.Name, this, Unit.Abilities.Count));
                return;
            }

            // The damage grade selects the attack trigger below, the ground effect, and the
            // projectile's DamageGrade.
            DamageValueGrading estimatedDmgGrade = e.EstimatedDamagePercentage.Grade;

            // −1 means no radius. A root effect with a positive radius overrides it, converted
            // from sim units to world units.
            float mainEffectRadius = -1.0f;
            if (instigator != null)
            {
                var instigatorRootEffect = instigator.RootEffect;
                if (instigatorRootEffect != null && instigatorRootEffect.Radius > FixedPointNumber.Zero)
                {
                    mainEffectRadius = instigatorRootEffect.Radius.ToFloat();
                    mainEffectRadius *= ParentBattleUX.TerrainVisual.Grid.SimUnitsToWorldUnitsScale1D;
                }
            }

            // Every delay below is measured from this sim time.
            var currTime = ParentBattleUX.mSimulation.CurrentGameTime;

            mProjectileHitTime = e.BulletHitTime;
            LastAttackInstigator = e.Attacker;
            // The instigator and target are stored for the animation-event callbacks
            // SpawnProjectile and SpawnGroundFX.
            LastAttackTarget = targetUXObj.SimID;

            if (CanPlayAnims)
            {
                string attackAnim = "attack_01";

                PlayAnim(attackAnim, true, true, true);
            }

            if (AnimatorIsActiveAndEnabled)
            {
                var attackAnimStates = abilityUx.AnimStates;
                // A random state from AnimStates takes priority. Triggers are used only when the
                // ability lists no states.
                if (attackAnimStates.Count > 0)
                {
                    var animState = attackAnimStates[UnityEngine.Random.Range(0, attackAnimStates.Count)];
                    SetAnimState(animState);
                }
                else
                {
                    List<string> attackAnimTriggers = abilityUx.AnimTrigger;
                    if (attackAnimTriggers.Count > 0)
                    {
                        // An empty trigger entry falls back to "AttackSpecial".
                        string attackSpecialAnim = attackAnimTriggers[UnityEngine.Random.Range(0, attackAnimTriggers.Count)];
                        if (string.IsNullOrEmpty(attackSpecialAnim))
                        {
                            attackSpecialAnim = "AttackSpecial";
                        }
                        SetAnimTrigger(attackSpecialAnim);
                    }
                }

                if (AnimatorHasWasMoving)
                {
                    // If Update latched WasMoving this run, the bool is left for the animator and
                    // only the latch clears. Otherwise the bool is reset.
                    if (mAnimWasMoving)
                    {
                        mAnimWasMoving = false;
                    }
                    else
                    {
                        SetAnimBool(cAnimIdWasMoving, false);
                        mAnimWasMoving = false;
                    }
                }

                // Grades other than Normal, Good and Bad fire no grade trigger.
                switch (estimatedDmgGrade)
                {
                    case DamageValueGrading.Normal:
                        if (AnimatorHasAttackNormal)
                        {
                            SetAnimTrigger(cAnimIdAttackNormal);
                        }
                        break;

                    case DamageValueGrading.Good:
                        if (AnimatorHasAttackPlus)
                        {
                            SetAnimTrigger(cAnimIdAttackPlus);
                        }
                        break;

                    case DamageValueGrading.Bad:
                        if (AnimatorHasAttackMinus)
                        {
                            SetAnimTrigger(cAnimIdAttackMinus);
                        }
                        break;
                }
            }

            if (ProtoSoundSet != null)
            {
                // The attack sound is attached to the visual's transform, so it follows the unit.
                BFAudioManager.PlayCompositeSound(ProtoSoundSet.AttackInstant, Visual.transform);
            }

            // The end point is read before the hotspot choice, so projectiles use the target's
            // visual position even when a hotspot is cached.
            Vector3 endPoint = targetUXObj.GetVisualPosition();

            // The hotspot is chosen once per target and reused on later attacks on the same
            // target. Melee uses the closest hotspot and ranged a random one.
            if (mCachedTarget != targetUXObj)
            {
                // Without a unit UX proto, any hotspot height is accepted.
                var localTargetHotspot = HotSpotHeight.Any;
                if (ProtoUnitUx != null)
                    localTargetHotspot = ProtoUnitUx.TargetHotSpot;

                var closestHotspot = Vector3.zero;
                if (ability.ProjectileSpeed.IsZero)
                {
                    closestHotspot = targetUXObj.GetClosestLocalHotSpot(localTargetHotspot, Visual.transform);
                }
                else
                {
                    closestHotspot = targetUXObj.GetLocalRandomHotSpot(localTargetHotspot, Visual.transform);
                }

                // A zero result on a wall means its hotspots may not be set up yet. They are
                // rebuilt and the lookup retried once.
                if (closestHotspot == Vector3.zero &&
                    targetUXObj.ProtoBuilding != null && targetUXObj.ProtoBuilding.IsWall)
                {
                    // Hotspots are rebuilt from the wall's current visual before the single retry.
                    targetUXObj.InitializeHotSpots(targetUXObj.Visual.gameObject);

                    if (ability.ProjectileSpeed.IsZero)
                        closestHotspot = targetUXObj.GetClosestLocalHotSpot(localTargetHotspot, Visual.transform);
                    else
                        closestHotspot = targetUXObj.GetLocalRandomHotSpot(localTargetHotspot, Visual.transform);
                }

                // Vector3.zero counts as "no hotspot", so a real hotspot at the origin is never
                // cached.
                if (closestHotspot != Vector3.zero)
                {
                    // The cache is replaced only on a successful lookup. A failed lookup keeps the
                    // previous target's cache, which the checks below then compare against this
                    // target.
                    mCachedTarget = targetUXObj;
                    mCachedTargetHotSpotLocalPosition = closestHotspot;
                }
            }

            // For example, a hit at 12.4 s with the clock at 12.0 gives 0.4 s.
            float timeUntilHit = (float)(e.BulletHitTime - currTime).TotalSeconds;
            // Hits already in the past play immediately.
            timeUntilHit = System.Math.Max(0.0f, timeUntilHit);
            if (ability.ProjectileSpeed.IsZero)
            {
                // The melee hit sound is delayed to the hit time, attached to the attacker's
                // transform.
                if (!string.IsNullOrEmpty(abilityUx.SoundFx))
                {
                    ParentBattleUX.mTimers.DelayedCall(timeUntilHit, t =>
                    {
                        // The unit may be cleaned up before the delay fires, so the effect is
                        // skipped then.
                        if (SimObject == null)
                            return;

                        BFAudioManager.PlayCompositeSound(abilityUx.SoundFx, Visual.transform);
                    });
                }

                string groundFxName = abilityUx.GetGroundEffect(estimatedDmgGrade);
                if (!string.IsNullOrEmpty(groundFxName))
                {
                    Vector3 pos;
                    // The hotspot branch keeps the hotspot's height. The fallback flattens the
                    // height to zero.
                    if (mCachedTarget == targetUXObj && mCachedTargetHotSpotLocalPosition != Vector3.zero)
                    {
                        pos = mCachedTarget.Visual.transform.TransformPoint(mCachedTargetHotSpotLocalPosition);
                        pos = ParentBattleUX.TerrainVisual.WorldToGridPosition(pos);
                    }
                    else
                    {
                        pos = ParentBattleUX.TerrainVisual.WorldToGridPosition(endPoint);
                        pos.y = 0.0f;
                    }

                    // No target position, so use the attacker's. For example, Behemoth.
                    if (ability != null && ability.CenterAroundSource)
                    {
                        pos = ParentBattleUX.TerrainVisual.WorldToGridPosition(GetVisualPosition());
                        pos.y = 0.0f;
                    }

                    // pos and mainEffectRadius are captured now, so later attacks do not change
                    // this effect.
                    ParentBattleUX.mTimers.DelayedCall(timeUntilHit, t =>
                    {
                        if (SimObject == null ||
                        ParentBattleUX == null ||
                        ParentBattleUX.TerrainVisual == null)
                            return;

                        ParentBattleUX.PlayEffectInWorld(groundFxName, string.Empty, pos, mainEffectRadius);
                    });
                }
            }

            // The melee damage effect plays only for melee abilities hitting a building whose UX
            // names such an effect.
            if (ability.ProjectileSpeed.IsZero &&
                targetUXObj.ProtoBuildingUx != null &&
                targetUXObj.ProtoBuildingUx.MeleeDamageFx != null)
            {
                string meleeDamageFxName = targetUXObj.ProtoBuildingUx.MeleeDamageFx;
                Vector3 pos = Visual.transform.localPosition; // Default to our position in case our hotspot is empty.

                if (mCachedTargetHotSpotLocalPosition != Vector3.zero)
                {
                    if (mCachedTarget != null && mCachedTarget.Visual != null)
                    {
                        pos = mCachedTarget.Visual.transform.TransformPoint(mCachedTargetHotSpotLocalPosition);
                        pos = ParentBattleUX.TerrainVisual.WorldToGridPosition(pos);
                    }
                }
                else
                {
                    // Clamp our position to the building's footprint.
                    float minX = targetUXObj.Visual.transform.localPosition.x - ((float)targetUXObj.Footprint.x * 0.5f);
                    // For example, a building at x = 10 with a footprint of 4 spans 8 to 12, so an
                    // attacker at x = 5 is placed at 8.
                    float maxX = targetUXObj.Visual.transform.localPosition.x + ((float)targetUXObj.Footprint.x * 0.5f);
                    float minZ = targetUXObj.Visual.transform.localPosition.z - ((float)targetUXObj.Footprint.y * 0.5f);
                    float maxZ = targetUXObj.Visual.transform.localPosition.z + ((float)targetUXObj.Footprint.y * 0.5f);
                    if (pos.x < minX)
                        pos.x = minX;
                    else if (pos.x > maxX)
                        pos.x = maxX;

                    if (pos.z < minZ)
                        pos.z = minZ;
                    else if (pos.z > maxZ)
                        pos.z = maxZ;
                }

                // Both this object and the target are checked at fire time, because either may
                // have been cleaned up during the delay.
                ParentBattleUX.mTimers.DelayedCall(timeUntilHit, t =>
                {
                    if (SimObject == null ||
                        ParentBattleUX == null ||
                        ParentBattleUX.TerrainVisual == null)
                        return;

                    if (targetUXObj == null ||
                        targetUXObj.Visual == null)
                        return;

                    // The melee damage effect is rate-limited per target through its damage-effect
                    // slots.
                    if (targetUXObj.DamageEffectAdded())
                        ParentBattleUX.PlayEffectInWorld(meleeDamageFxName, string.Empty, pos, mainEffectRadius);
                });
            }

            // Spell towers play their cast effect at launch point 0 straight away, with no delay.
            if (Unit.TowerDynamicSpell.IsNotNull && string.IsNullOrEmpty(abilityUx.SpellTowerCastFx) == false)
            {
                string launchPoint = abilityUx.GetProjectileLaunchPoint(0);
                ParentBattleUX.PlayEffectOnAttachPoint(abilityUx.SpellTowerCastFx, string.Empty, Visual.gameObject, launchPoint, Vector3.zero, Quaternion.identity, mainEffectRadius);
            }

            // Projectiles spawn from here only for abilities flagged NoProjectileAnim or for spell
            // towers. Otherwise projectiles come from SpawnProjectile.
            if (abilityUx.NoProjectileAnim || Unit.TowerDynamicSpell.IsNotNull)
            {
                // Spell towers use the spell-tower projectile prefab and others the regular one.
                // An empty name spawns nothing.
                string projectileName = Unit.TowerDynamicSpell.IsNotNull ? abilityUx.SpellTowerProjectileFx : abilityUx.ProjectileFx;
                if (!string.IsNullOrEmpty(projectileName))
                {
                    float timeUntilLaunch = (float)(e.BulletLaunchTime - currTime).TotalSeconds;
                    // Late launches are clamped to fire at once.
                    if (timeUntilLaunch < 0.0f)
                        timeUntilLaunch = 0.0f;

                    // This is captured now because the spell may change before the delayed call
                    // runs.
                    bool fromSpellTower = Unit.TowerDynamicSpell.IsNotNull;
                    ParentBattleUX.mTimers.DelayedCall(timeUntilLaunch, t =>
                    {
                        if (SimObject == null)
                            return;

                        string launchPoint = abilityUx.GetProjectileLaunchPoint(0);
                        var spawnParams = new EVVONEX.UX.RTS.RTSBattleModeUX.SpawnProjectileParams
                        {
                            PrefabName = projectileName,
                            AttachName = launchPoint,
                            ArcHeight = abilityUx.ProjectileArc,
                            DamageGrade = estimatedDmgGrade,
                            FromSpellTower = fromSpellTower,
                            TrackTarget = abilityUx.ProjectileTrackTarget,
						};

                        if (Unit.IsGatehouse)
                        {
                            // if the attacker is the gatehouse, we may need to select a different launch point
                            GatehouseUX gatehouse = Visual.gameObject.GetComponent<GatehouseUX>();
                            if (gatehouse != null)
                            {
                                // The gatehouse launch point closest to the end point overrides
                                // the named attach point.
                                spawnParams.AttachGO = gatehouse.GetClosestLaunchPoint(endPoint);
                            }
                        }
                        // The sim's absolute hit time is passed, so the projectile's arrival lines
                        // up with the sim hit.
                        ParentBattleUX.SpawnProjectile(e.Attacker, targetUXObj.Visual.gameObject, endPoint, e.BulletHitTime, spawnParams);
                    });
                }
            }
        }

        /// <summary>
        /// Spawns one projectile from the data stored by the latest Attack. It returns without
        /// spawning when the mode, unit, target UX, instigator ability or projectile prefab is
        /// missing. projectileNumber delays later projectiles.
        /// </summary>
        public void SpawnProjectile(int projectileNumber)
        {
            if (ParentBattleUX == null || Unit == null)
            {
                return;
            }

            // LastAttackTarget starts at −1, so a call before any Attack finds no unit and
            // returns.
            var ux = ParentBattleUX.GetUnitByInstanceID(LastAttackTarget);
            if (ux == null)
                return;

            ProtoAbility instigatorAbility = null;
            if (LastAttackInstigator.Ability != null)
            {
                instigatorAbility = LastAttackInstigator.Ability.Proto;
            }

            if (instigatorAbility == null)
                return;

            var abilityUx = (ProtoAbilityUx)instigatorAbility.UxId.Proto;
            string projectileName = abilityUx.ProjectileFx;
            if (string.IsNullOrEmpty(projectileName))
                return;

            GameObject target = ux.Visual.gameObject;
            Vector3 endPoint;

            // Ground-targeted abilities aim at the unit's sim ground position, converted to world
            // space, with no target object to follow.
            if (instigatorAbility.TargetGround)
            {
                target = null;
                // ux is nulled here, so the hotspot check below is skipped for ground targets.
                ux = null;
                endPoint = ParentBattleUX.TerrainVisual.GridToWorldPosition(Unit.TargetGroundPosition.x.ToFloat(), Unit.TargetGroundPosition.y.ToFloat());
            }
            else
            {
                endPoint = ux.GetVisualPosition();
                // A cached hotspot aims at a fixed point, so the projectile does not follow the
                // target object.
                if (ux != null && mCachedTarget == ux && mCachedTargetHotSpotLocalPosition != Vector3.zero)
                {
                    target = null;
                    endPoint = mCachedTarget.Visual.transform.TransformPoint(mCachedTargetHotSpotLocalPosition);
                }
            }

            // This holds the absolute sim hit time stored by Attack, the same kind of value Attack
            // passes from e.BulletHitTime.
            System.TimeSpan timeUntilHit = mProjectileHitTime;
            var damageEffect = LastAttackInstigator.Ability.RootEffect as RTSDamageUnitEffect;
            if (damageEffect != null)
            {
                // Each extra projectile hits HitDelay later, e.g. projectile 2 with 0.1s delay
                // arrives 0.2s after the first.
                System.TimeSpan hitDelay = new System.TimeSpan(damageEffect.HitDelay.Ticks * projectileNumber);
                // Projectile 0 hits at the stored time. Each later index adds one more HitDelay.
                timeUntilHit += hitDelay;
            }

            string launchPoint = abilityUx.GetProjectileLaunchPoint(0);
            var spawnParams = new EVVONEX.UX.RTS.RTSBattleModeUX.SpawnProjectileParams
            {
                PrefabName = projectileName,
                AttachName = launchPoint,
                ArcHeight = abilityUx.ProjectileArc,
                TrackTarget = abilityUx.ProjectileTrackTarget,
			};

            ParentBattleUX.SpawnProjectile(LastAttackInstigator, target, endPoint, timeUntilHit, spawnParams);
        }

        /// <summary>
        /// Like SpawnProjectile, but it aims at the unit's current sim target, or at the unit
        /// itself when it has none. It passes the projectile prefab name to the mode's
        /// SpawnGroundFX.
        /// </summary>
        public void SpawnGroundFX(int projectileNumber)
        {
            if (ParentBattleUX == null || Unit == null)
            {
                return;
            }

            if (LastAttackInstigator.Ability == null)
                return;

            ProtoAbility instigatorAbility = LastAttackInstigator.Ability.Proto;
            if (instigatorAbility == null)
                return;

            ProtoAbilityUx abilityUx = LastAttackInstigator.ProtoAbilityUx;
            string projectileName = abilityUx.ProjectileFx;

            if (string.IsNullOrEmpty(projectileName))
                return;

            RTSBattleObjectUX ux;
            if (Unit.Target != null)
            {
                ux = ParentBattleUX.GetUnitByInstanceID(Unit.Target.InstanceID);
            }
            else
            {
                ux = ParentBattleUX.GetUnitByInstanceID(Unit.InstanceID);
            }

            if (ux == null)
                return;

            GameObject target = ux.Visual.gameObject;
            Vector3 endPoint;

            if (instigatorAbility.TargetGround)
            {
                target = null;
                ux = null;
                endPoint = ParentBattleUX.TerrainVisual.GridToWorldPosition(Unit.TargetGroundPosition.x.ToFloat(), Unit.TargetGroundPosition.y.ToFloat());
            }
            else
            {
                endPoint = ux.GetVisualPosition();
                // A cached hotspot for this target fixes the end point and drops the target
                // object, as in SpawnProjectile.
                if (ux != null && mCachedTarget == ux && mCachedTargetHotSpotLocalPosition != Vector3.zero)
                {
                    target = null;
                    endPoint = mCachedTarget.Visual.transform.TransformPoint(mCachedTargetHotSpotLocalPosition);
                }
            }

            ParentBattleUX.SpawnGroundFX(LastAttackInstigator, target, endPoint, projectileName);
        }

        /// <summary>
        /// Applies only to buildings. It picks a stage from elemental status or health. When the
        /// stage changes, it destroys the old damage effects and spawns the new stage's effects at
        /// the fx hotspots.
        /// </summary>
        protected override void UpdateDamageStage()
        {
            base.UpdateDamageStage();

            if (Unit == null || Unit.ProtoUnit == null)
                return;

            if (Unit.IsBuilding == false)
                return;

            // With 3 stages, the division below uses 100 / 3 = 33 percent per stage.
            const int maxDamageStage = 3;
            int damageFxStage = 0;

            FixedPointNumber maxHp = Unit.MaxHP;

            // Fire, lightning and frozen take precedence over HP-based stages, so a burning
            // building shows its elemental effect whatever its health.
            if (Unit.IsOnFire)
            {
                damageFxStage = (int)DamageStageType.OnFire;
            }
            else if (Unit.IsOnLightning)
            {
                damageFxStage = (int)DamageStageType.OnLightning;
            }
            else if (Unit.IsFrozen)
            {
                damageFxStage = (int)DamageStageType.OnFrozen;
            }
            else if (Unit.Hitpoints == maxHp)
            {
                // Full health always gives stage 0, even when max HP is zero.
                damageFxStage = 0;
            }
            else if (Unit.Hitpoints == FixedPointNumber.Zero)
            {
                // At exactly zero hitpoints the stage is set straight to the top, so it never
                // depends on the percent formula.
                damageFxStage = maxDamageStage;
            }
            else if (maxHp > FixedPointNumber.Zero)
            {
                // Worked example: 100 max HP at 40 HP gives 100 - 4000/100 = 60 percent lost, then
                // 60 / 33 = stage 1. At 1 HP the result is 99 / 33 = 3, so the stage stays in
                // 0..3. Integer division truncates, so losses below 33 percent stay at stage 0.
                int hpPercent = 100 - ((100 * Unit.Hitpoints.ToInt()) / maxHp.ToInt());
                damageFxStage = hpPercent / (100 / maxDamageStage);
            }

            // Changed damage stage before last time?
            if (damageFxStage != DamageStage)
            {
                // The panic sound starts only when leaving stage 0. Moving between two damaged
                // stages does not restart it.
                if (DamageStage == 0 && damageFxStage != 0)
                {
                    // The panic sound starts on the change away from stage 0, whether the new
                    // stage comes from damage or from an elemental status.
                    PlayPanicSound();
                }

                // Effects from the previous stage are destroyed before new ones spawn, so stages
                // never stack their effects. Null entries are skipped because their objects may
                // already be destroyed.
                foreach (var fx in mDamageFxList)
                {
                    if (!fx) continue;
                    Object.Destroy(fx);
                }

                mDamageFxList.Clear();
                
                // The property bag is looked up by name on every stage change.
                var buildingDamageVfx = RTSData.LoadedData.GetProtoObject<ProtoPropertyBag>("building_damage_vfx", false);

                // The stage is recorded before effects spawn, so a stage whose effects fail to
                // spawn is not retried.
                DamageStage = damageFxStage;
                switch (DamageStage)
                {
                    // Normal spawns nothing; the previous stage's effects were already destroyed
                    // above.
                    case (int)DamageStageType.Normal:
                        break;

                    case (int)DamageStageType.Minor:
                        // The "white" list must hold at least two entries, since Minor uses index
                        // 0 and Moderate uses index 1.
                        var whiteMinor = buildingDamageVfx.GetNonlocalizedStringList("white");
                        PlayFireFx(whiteMinor[0]);
                        break;

                    case (int)DamageStageType.Moderate:
                        var whiteModerate = buildingDamageVfx.GetNonlocalizedStringList("white");
                        PlayFireFx(whiteModerate[1]);
                        break;

                    // Plus stops the panic sound and spawns no effect.
                    case (int)DamageStageType.Plus:
                        StopPanicSound();
                        break;

                    case (int)DamageStageType.OnFire:
                        var listFire = buildingDamageVfx.GetNonlocalizedStringList("fire");
                        // Random.Range with int arguments excludes the upper bound, so any index
                        // from 0 to Count-1 can be chosen. An empty list would throw.
                        PlayFireFx(listFire[UnityEngine.Random.Range(0, listFire.Count)]);
                        break;

                    case (int)DamageStageType.OnLightning:
                        var listElectric = buildingDamageVfx.GetNonlocalizedStringList("electrified");
                        PlayFireFx(listElectric[UnityEngine.Random.Range(0, listElectric.Count)]);
                        break;

                    case (int)DamageStageType.OnFrozen:
                        var listFrozen = buildingDamageVfx.GetNonlocalizedStringList("frozen");
                        PlayFireFx(listFrozen[UnityEngine.Random.Range(0, listFrozen.Count)]);
                        break;
                }
            }
        }

        /// <summary>
        /// Spawns one copy of the prefab at each fx hotspot and parents it to the hotspot, so it
        /// moves with the building. Each copy is recorded for removal at the next stage change.
        /// </summary>
        private void PlayFireFx(string firePrefabName)
        {
            // Get list of child objects
            List<GameObject> fxHotSpots = FxHotSpots;

            if (fxHotSpots == null)
                return;

            if (ParentBattleUX == null ||
                ParentBattleUX.TerrainVisual == null)
                return;

            var terrain = ParentBattleUX.TerrainVisual;

            foreach (GameObject spot in fxHotSpots)
            {
                if (spot == null || spot.transform == null)
                    continue;

                // PlayEffectInWorld receives grid-space positions throughout this class, so
                // hotspot world positions are converted first.
                Vector3 gridSpot = terrain.WorldToGridPosition(spot.transform.position);

                GameObject fx = ParentBattleUX.PlayEffectInWorld(firePrefabName, string.Empty, gridSpot);

                if (fx == null)
                    continue;

                fx.transform.parent = spot.transform;
                mDamageFxList.Add(fx);
            }

            // The fire loop starts once per building and is reused on later stage changes.
            // PlayDeath stops it.
            if (mFireAudio == null)
                mFireAudio = BFAudioManager.PlaySound("impact_fire_loop", Visual.gameObject.transform);
        }

        /// <summary>
        /// Skips the effect when a tracked effect's instance name contains the path. Matching is by
        /// substring, so the path only needs to appear within the name.
        /// </summary>
        public void PlayFx(string path, string attachNode, Vector3 offset)
        {
            for (int i = 0; i < mActiveFx.Count; i++)
            {
                if (mActiveFx[i] != null && mActiveFx[i].name.Contains(path))
                {
                    return; // Already playing that fx
                }
            }

            if (ParentBattleUX != null &&
                Visual != null &&
                Visual.gameObject != null)
            {
                // Attached to the named node with an offset, so the effect follows the visual.
                GameObject fx = ParentBattleUX.PlayEffectOnAttachPoint(path, string.Empty, Visual.gameObject, attachNode, offset);
                if (fx != null)
                {
                    mActiveFx.Add(fx);
                }
            }
        }

        /// <summary>
        /// Stops emission on every matching effect but keeps it in mActiveFx. PlayFx therefore
        /// still treats it as playing until the object is destroyed or CleanUp clears the list.
        /// </summary>
        public void EndFx(string path)
        {
            for (int i = 0; i < mActiveFx.Count; i++)
            {
                if (mActiveFx[i] != null && mActiveFx[i].name.Contains(path))
                {
                    ParticleSystem[] pSystems = mActiveFx[i].GetComponentsInChildren<ParticleSystem>();
                    foreach (ParticleSystem pSystem in pSystems)
                    {
                        pSystem.Stop();
                    }
                }
            }

        }

        /// <summary>
        /// One-shot guard: the first call sets the flag. When the unit has no target and is neither
        /// moving to nor attacking one, the flag is cleared again. With a target, the flag stays
        /// set.
        /// </summary>
        public void PlayShowFirstTargetEffect(UnitAIStateChangeEvent e)
        {
            if (HasShownFirstTargetEffect)
            {
                return;
            }

            // The flag is reset below when no target exists, so a later state change can show the
            // effect.
            HasShownFirstTargetEffect = true;

            RTSBattleObject target = Unit.Target;
            if (target == null)
            {
                if (Unit.AIState != RTSBattleObject.AIStateType.MovingToTarget &&
                    Unit.AIState != RTSBattleObject.AIStateType.Attacking)
                {
                    // If we don't have a target now, and simulation didn't stipulate that we're moving to a target or locked onto a target,
                    // then we're probably chasing a target that's too small, or whatever. We'll probably just revert to guard or patrol mode. In that case,
                    // we could attack again soon, though!
                    HasShownFirstTargetEffect = false;
                }

                return;
            }
        }
        public void PlaySummonEffects()
        {
            if (ProtoUnitUx == null)
                return;

            // Deply sound sets play on Deploy
            if (ProtoUnitUx.Sounds != null)
            {
                // The deploy sound is played without a transform, so it is not attached to the
                // unit.
                BFAudioManager.PlayCompositeSound(ProtoUnitUx.Sounds.Deploy);
            }

            // Summon FX Play on unit spawn, so play it once and for all whether its in RTS or visually scout
            if (!string.IsNullOrEmpty(ProtoUnitUx.SummonFx))
            {
                // The summon effect is placed at the unit's sim position, which is in grid
                // coordinates like the other PlayEffectInWorld calls.
                BattleModeUX.PlayEffectInWorld(ProtoUnitUx.SummonFx, string.Empty, Unit.Position);
            }
        }

        /// <summary>
        /// Chooses a death trigger: lightning or stone when requested and present in the animator,
        /// otherwise Death. Stone also sets KilledByStone. It then plays the mesh death clip, the
        /// FTUE event, the animator trigger, building cleanup and the death sound.
        /// </summary>
        public void PlayDeath(bool byLightning = false, bool byStone = false)
        {
            int deathAnimHash;
            if (byLightning && HasAnimParameter(cAnimIdLightningDeath))
            {
                deathAnimHash = cAnimIdLightningDeath;
            }
            else if (byStone && HasAnimParameter(cAnimIdStoneDeath))
            {
                KilledByStone = true;
                deathAnimHash = cAnimIdStoneDeath;
            }
            else
            {
                deathAnimHash = cAnimIdDeath;
            }

            // The selection pip is hidden and its tweens cancelled before any death animation
            // starts.
            ShowSelectionPip(false);

            if (CanPlayAnims &&mMeshAnim.GetClip("death_01") != null)
            {
                PlayAnim("death_01", true, true, false);
                // The mesh-clip path also sets the 5 s cleanup deadline, so units without an
                // active animator still clean up.
                mDeathCleanupTime = Time.time + 5.0f;
            }

            if (EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.IsFTUEComplete == false)
                BaseModeUX.QuestManager.FireEvent(new EventDescription("unitKilled", ProtoUnit.Name));

            if (AnimatorIsActiveAndEnabled)
            {
                // In a throw the partner is released into knockback, and our death trigger waits
                // 0.25s so the partner can reach its end point.
                if (AnimSyncPartner != null && AnimSyncGO == null)
                {
                    // Both sides of the pair are cleared before knockback starts, so the partner's
                    // next Update no longer follows this object.
                    AnimSyncPartner.AnimSyncPartner = null;
                    AnimSyncPartner.AnimSyncGO = null;

                    AnimSyncPartner.StartKnockback(AnimSyncPartner.PendingThrowEndTime - BaseModeUX.mSimulation.CurrentGameTime, true);

                    AnimSyncPartner = null;

                    // Add some time on to allow for the partner to get to their done point
                    ParentBattleUX.mTimers.DelayedCall(0.25f, f =>
                        {
                            SetAnimTrigger(deathAnimHash);
                        });
                }
                else if (KnockbackState == KnockbackStateEnum.None)
                {
                    // During knockback without a partner, no trigger is sent, so the knockback
                    // animation keeps playing. The Dead bool below still applies.
                    SetAnimTrigger(deathAnimHash);
                }

                if (AnimatorHasDead)
                {
                    SetAnimBool(cAnimIdDead, true);
                }

                // This sets the cleanup deadline 5s after death. Update turns it into
                // ShouldRunCleanUp.
                mDeathCleanupTime = Time.time + 5.0f;
            }

            // Buildings stop their fire loop and schedule CleanUp directly after 5 s, instead of
            // waiting for ShouldRunCleanUp. They also record themselves as the last destroyed
            // building.
            if (IsBuilding)
            {
                if (mFireAudio != null)
                {
                    BFAudioManager.StopSound(mFireAudio);
                    mFireAudio = null;
                }
                BaseModeUX.mTimers.DelayedCall(5.0f, t =>
                    {
                        CleanUp();
                    });

                BattleModeUX.LastBuildingDestroyed = SimID;
            }

            if (ProtoSoundSet != null)
            {
                // The death sound plays at a fixed world position rather than attached to the
                // transform.
                BFAudioManager.PlayCompositeSound(ProtoSoundSet.Death, Visual.gameObject.transform.position);
            }
        }

        #endregion

        #region Utils

        /// <summary>
        /// Claims a free slot by stamping it with the current game time. It returns false when
        /// every slot was used within the last second.
        /// </summary>
        public bool DamageEffectAdded()
        {
            int freeEffectIndex = GetFreeDamageEffectIndex();
            if (freeEffectIndex >= 0)
            {
                mLastDamageEffects[freeEffectIndex] = ParentBattleUX.mBattleSim.CurrentGameTime;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Scans slots from 0 upward and returns the first free one, or −1. Slots start at time
        /// zero, so none is free until the game clock passes one second.
        /// </summary>
        private int GetFreeDamageEffectIndex()
        {
            for (int i = 0; i < mLastDamageEffects.Length; ++i)
            {
                // A slot is free once its last use is over 1s old. With 5 slots, at most 5 effects
                // per second play per target.
                if (ParentBattleUX.mBattleSim.CurrentGameTime - mLastDamageEffects[i] > mDamageEffectTimeLimit)
                {
                    return i;
                }
            }

            return -1;
        }

        #endregion

        #region Cleanup

        public override void CleanUp()
        {
            // This is cleared first so Update does not request cleanup again while it is running.
            ShouldRunCleanUp = false;
            // CleanUp stops particles on the tracked effects without destroying them, destroys
            // rubble and the selection pip, and nulls ParentBattleUX and Unit, so later Update
            // calls return right after the base update.
            base.CleanUp();

            foreach (GameObject go in mActiveFx)
            {
                if (go != null)
                {
                    ParticleSystem[] pSystems = go.GetComponentsInChildren<ParticleSystem>();
                    foreach (ParticleSystem pSystem in pSystems)
                    {
                        pSystem.Stop();
                    }
                }
            }

            mActiveFx.Clear();

            foreach (GameObject go in mRubbleList)
            {
                Object.Destroy(go);
            }

            mRubbleList.Clear();

            ShowSelectionPip(false);
            if (mSelectionPip != null)
            {
                Object.Destroy(mSelectionPip.gameObject);
                mSelectionPip = null;
            }

            ParentBattleUX = null;
            Unit = null;
        }

        #endregion

        #region Private members
        /// <summary>
        /// Latched true by Update while running with the WasMoving parameter, and cleared by
        /// Attack.
        /// </summary>
        private bool mAnimWasMoving = false;
        private GameObject mSelectionPip;
        private Vector3 mSelectionPipInitialScale;
        private Color mSelectionPipInitialColor;

        private AudioObject mFireAudio;

        /// <summary>
        /// Zero means no deadline, a positive value is a Time.time deadline, and −1 marks a
        /// deadline already consumed.
        /// </summary>
        private float mDeathCleanupTime = 0.0f;

        /// <summary>
        /// Found by SetVisual. Null for buildings without a rotating turret, which skips turret yaw
        /// in Update.
        /// </summary>
        private GameObject mTurret;
        private GameObject mTurretPitch;
        /// <summary>
        /// The displayed turn value, which eases toward AnimPropTurnDirectionTarget at up to 800
        /// degrees per second.
        /// </summary>
        private float AnimPropTurnDirection;
        private float AnimPropTurnDirectionTarget;
        /// <summary>
        /// The turret's displayed yaw, which snaps once and then sweeps toward mDirectionToTarget.
        /// </summary>
        private float AnimPropDirectionToTarget;
        private float AnimPropPitchToTarget;
        private bool mIsCharging;

        /// <summary>
        /// Public so a material can be assigned ahead of SetSimObject, which then skips the cache
        /// lookup.
        /// </summary>
        public Material defenseMatDf;
        public Material defenseMatSp;

        // Params for stuff
        private EVVONEX.Core.Collections.BitVector64 mAnimParamFlags = new EVVONEX.Core.Collections.BitVector64();
        private EVVONEX.Core.Collections.BitVector32 mFlags = new EVVONEX.Core.Collections.BitVector32();

        private List<GameObject> mActiveFx = new List<GameObject>();
        private List<GameObject> mRubbleList = new List<GameObject>();
        /// <summary>
        /// The target whose hotspot is cached. Attack, SpawnProjectile and SpawnGroundFX aim at the
        /// cached hotspot only while this matches their target.
        /// </summary>
        private RTSBattleObjectUX mCachedTarget = null;
        /// <summary>
        /// Vector3.zero is used as the "no hotspot" value throughout.
        /// </summary>
        private Vector3 mCachedTargetHotSpotLocalPosition = Vector3.zero;

        public int WallNeighborNorth = -1;
        public int WallNeighborEast = -1;
        public int WallNeighborSouth = -1;
        public int WallNeighborWest = -1;
        #endregion

        #region Anim Params
        /// <summary>
        /// Starts true, so the first CharBuffSkill call fires the animator trigger.
        /// </summary>
        private bool AnimBuffSkillPlay = true;
        /// <summary>
        /// Starts at the sim's invalid game time until Attack stores a real hit time.
        /// </summary>
        private System.TimeSpan mProjectileHitTime = EVVONEX.PELMEVEL.RTS.RTSSimulation.cInvalidGameTime;  // time that the most recent projectile was supposed to hit
        public FixedPointNumber MaxArmor = FixedPointNumber.Zero;

        /// <summary>
        /// Starts at 180, so before any target is seen the turret aims straight behind.
        /// </summary>
        private float mDirectionToTarget = 180; //Result angle
        /// <summary>
        /// Five slots, one stamp each, limit melee damage effects per target. The slot window is
        /// one second.
        /// </summary>
        private System.TimeSpan[] mLastDamageEffects = new System.TimeSpan[5];
        private System.TimeSpan mDamageEffectTimeLimit = System.TimeSpan.FromMilliseconds(1000);

        /// <summary>
        /// float.MaxValue makes a unit that has never moved read as idle immediately.
        /// </summary>
        private float mTimeNotMoving = float.MaxValue;
        /// <summary>
        /// Starts as identity, which faces +Z until HandleSimMovement sets a heading.
        /// </summary>
        private Quaternion mDesiredOrientation = Quaternion.identity;

        public BattleEventInstigatorData LastAttackInstigator = BattleEventInstigatorData.Null;
        /// <summary>
        /// −1 until Attack records a target, so SpawnProjectile finds no unit before then.
        /// </summary>
        public int LastAttackTarget = -1;

        public List<int> AnimBoolsToClearOnArmorDepletion = new List<int>();
        #endregion

        #region Simulation Params
        /// <summary>
        /// Read by DoSuppressFadeOut, IsKnockbackInProgress and PlayDeath, and written only by the
        /// knockback methods.
        /// </summary>
        private KnockbackStateEnum KnockbackState = EVVONEX.UX.RTS.RTSBattleObjectUX.KnockbackStateEnum.None;
        // Damage anims
        private List<GameObject> mDamageFxList = new List<GameObject>();

        /// <summary>
        /// The last computed pitch toward the target, kept when no target is found.
        /// </summary>
        float mPitchToTarget = 0.0f;

        /// <summary>
        /// Local position the visual moves toward. It is set by HandleSimMovement and reached by
        /// Update.
        /// </summary>
        Vector3 mSimMovePosition;
        /// <summary>
        /// World units per second, already scaled from sim units.
        /// </summary>
        float mSimMoveSpeed = 0.0f;
        /// <summary>
        /// Cleared when the visual reaches the target, when knockback starts, or when the unit
        /// moves to its start point.
        /// </summary>
        bool mSimMoving = false;

        #endregion
    }
}
