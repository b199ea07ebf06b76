/*
 * Declares the RTS enums for battle events, commands, effects, unit properties, relations and
 * terrain, plus one interface for command validation data that is saved through the type registry
 * and compared against another instance.
 */
using System.Collections.Generic;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
    public enum BattleEvent
    {
        /// <summary>
        /// Summon starts at 1, so 0 names no event; with 44 named events cMaxCount is 45, and an
        /// array sized by it leaves slot 0 unused.
        /// </summary>
        Summon = 1,
        Die,
        Attack,
        PlayEffectInWorld,
        ResourcesStolen,
        RewardItemsReleased,
        BattleStarted,
        BattleCompleted,
        BattleEndingDueToIdleUnits,
        DamageDone,
        HealthRegen,
        ArmorRegen,
        ArmyChanged,
        BountyAwarded,
        ActivateGodPower,
        CastAbilityInvalid,
        DeployLocationInvalid,
        InvokeUserActivatedAbilityResponse,
        SpawnFlare,
        StarGained,
        DamageOverTime,
        StunnedUnit,
        TemporaryUnitStatChange,
        ManaChange,
        ManaRush,
        UxChange,
        TeamChange,
        AIStateChange,
        FlaredUnitResponse,
        TauntUnitResponse,
        UnitMove,
        AbilityCast,
        Charm,
        Taunt,
        ChainLightning,
        HealOverTime,
        HealFromDamage,
        AbilityParametersModded,
        PassiveAbilityTriggered,
        UnitPerformingDistraction,
        UnitDistracted,
        SelfDestruct,
        UnitPropertyChanged,
        OnLightning,

        cMaxCount
    }

    public enum BuildingRotation
    {
        /// <summary>
        /// Only two values: -1 for rotated and 0, the default, for none.
        /// </summary>
        Rotated = -1,
        None = 0,
    }

    public enum CampaignType
    {
        MultiPlayer,
        SinglePlayer,
    }

    public enum CheatCategory
    {
        Economy,
        Builder,
        Battle,
        Guild,
        Other,
    }

    public enum DynamicAbilityEffectFlag
    {
        CopyRootEffectRadius,

        cMaxCount
    }

    /// <summary>
    /// Stored as sbyte; Invalid is 0, so an unassigned field of this type reads as Invalid.
    /// </summary>
    public enum EffectLifeTimeSource : sbyte
    {
        Invalid,
        Time,
        Unit,
        Indefinite,

        cMaxCount
    }

    /// <summary>
    /// Stored as a byte; Absolute is 0 and so is the default value.
    /// </summary>
    public enum EffectRelativityType : byte
    {
        Absolute,
        BasePercent,
        Percent,
        Assign,
        BasePercentAssign,

        cMaxCount
    }

    /// <summary>
    /// Extends IRegisteredSerializable, so validation data also saves and loads through the
    /// registry.
    /// </summary>
    public interface ICommandValidationData : IRegisteredSerializable
    {
        /// <summary>
        /// errors_ is passed by ref, so an implementation may allocate or replace the list rather
        /// than only append to it.
        /// </summary>
        bool Matches(ICommandValidationData other_, ref List<string> errors_);
    }

    /// <summary>
    /// Stored as a byte with Invalid as the zero default; cMaxCount is 4.
    /// </summary>
    public enum RTSAbilityHandleTarget : byte
    {
        Invalid,
        Unit,
        Spell,
        God,

        cMaxCount
    }

    public enum RTSBuildingTask
    {
        Idle,
        Constructing,
        Producing,
        UpgradingBuilding,
        Clearing,
        Repairing,
    }

    public enum RTSCommandType
    {
        CastAbility,
        MoveTo,
        Attack,
        Exit,
        InvokeUserActivatedAbility,
        SignalBattleStart,
        FTUEGarrisonSpawn,
        FTUEEnableManaRecovery,
    }

    public enum RTSSimObjectFilterFlags
    {
        ExcludeCanAttack,
        ExcludeCanNotAttack,
    }

    public enum RelationType
    {
        Self,
        Ally,
        Enemy,
        Neutral,
        None,
        /// <summary>
        /// None and Any are entries too, so cMaxCount is 6.
        /// </summary>
        Any,

        cMaxCount
    }

    public enum TerrainType
    {
        Land,
        Water,
        Air,

        cMaxCount
    }

    public enum UnitAIType
    {
        None,
        Healer,
        Minion,
        Sapper,
        Defender,
        Tower,
        Spawner,
        WallBreaker,
        WallBreaker2,
    }

    public enum UnitSetPropertyType
    {
        CannotTakeDamage,
        CannotTakeDamageFtueHack,
        CannotBeHealed,
        IsProtectedFromSpellsByAbilityCaster,

        /// <summary>
        /// cMaxCount is 4, one past IsProtectedFromSpellsByAbilityCaster.
        /// </summary>
        cMaxCount
    }

    public enum UnitSkillPropertyType
    {
        ClearsDamageOverTime,
        ClearsPoisonOverTime,
        IsBrieflyInvisible,
        CanShatterTargets,
        CannotTakeDamageOverTime,
        SetUnitStatModLimits,
        StunEffectImmunity,
        MercenaryBehavior,
    }

    /// <summary>
    /// Stored as a byte; cMaxCount is 9, one per stat from Hitpoints to FireOverTime.
    /// </summary>
    public enum UnitStatType : byte
    {
        Hitpoints,
        DefenseMod,
        AttackMod,
        SpeedMod,
        ManaReward,
        ApplyElementChance,
        DamageOverTime,
        PoisonOverTime,
        FireOverTime,

        cMaxCount
    }
}
