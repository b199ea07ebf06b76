/*
 * Declares the enums, small structs and interfaces shared by ability, grid-zone, AI and card proto
 * data; none of them carries behaviour, only values and read contracts.
 */
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    /// <summary>
    /// Holds a base value and a multiplier as separate fixed-point numbers; nothing here combines
    /// them.
    /// </summary>
    public struct AbilityAdjustedValue
    {
        public FixedPointNumber BaseValue;
        public FixedPointNumber Multiplier;
    }

    public enum AbilityCanInvokeResult
    {
        Success,
        Failure,
        OutsideMap,
        OnCooldown,
        DeployLimitReached,
        InvalidTarget,
        InvalidArea,
        InvalidAreaIsProtected,
    }

    public enum CompassDirection
    {
        /// <summary>
        /// None is -1 so North to East fill 0 to 3 and cMaxCount comes out as 4, the count of real
        /// directions.
        /// </summary>
        None = -1,
        North = 0,
        South,
        West,
        East,

        cMaxCount
    }

    public enum DamageOverTimeType
    {
        Damage,
        Poison,
        Fire,

        cMaxCount
    }

    public enum DialogLocations
    {
        BottomLeft,
        BottomCenter,
        BottomRight,
        CenterLeft,
        Center,
        CenterRight,
        TopLeft,
        TopCenter,
        TopRight,
    }

    public enum GridZoneAppType
    {
        Disabled,
        Buildable,
        Landing,
        AreaOfEffect,
        Tag,
    }

    public enum GridZoneAreaType
    {
        None,
        Cells,
        Box,

        /// <summary>
        /// cNumberOf counts None as well, giving 3.
        /// </summary>
        cNumberOf
    }

    public enum GridZonePathableAreaFilterMask
    {
        Off,
        Restrict,
        Allow,
    }

    public enum GridZoneUnitFilterMask
    {
        Off,
        Inclusive,
        Exclusive,
    }

    public enum HotSpotHeight
    {
        Any,
        Low,
        High,
    }

    public interface IDynamicUIParameterSource
    {
        /// <summary>
        /// Returns object, so callers must cast the parameter to the type they expect.
        /// </summary>
        object GetParameter(string paramName);
    }

    public interface IPlayableProtoObject
    {
        ProtoAbility PlayCardAbility { get; }
    }

    /// <summary>
    /// Read-only upgrade data with two resource and cost pairs; only AssociatedProtoCard can be
    /// set.
    /// </summary>
    public interface IProtoAssociatedWithCard
    {
        ProtoId UpgradeToId { get; }
        ProtoCard AssociatedProtoCard { get; set; }
        ProtoResource UpgradeResource1 { get; }
        FixedPointNumber UpgradeResource1Cost { get; }
        ProtoResource UpgradeResource2 { get; }
        FixedPointNumber UpgradeResource2Cost { get; }
        int TempleLevelToUpgrade { get; }
    }

    public interface IReferenceDamageTypes
    {
        /// <summary>
        /// A BitVector32 holds 32 bits, so at most 32 flags fit.
        /// </summary>
        BitVector32 DamageTypesReferenced { get; }
    }

    public enum LimitType
    {
        Once,
        Unlimited,
        Daily,
    }

    public enum MessageType
    {
        Dialog,
        Toaster,
        NameInput,
    }

    public enum ProtoAIType
    {
        None,
        Fighter,
        Healer,
        Sapper,
        WallBreaker,
        WallBreaker2,
        Civilian,
        Tower,
        Spawner,

        /// <summary>
        /// cMaxCount is 9 and counts None as an entry.
        /// </summary>
        cMaxCount
    }

    public enum ProtoAbilityEffectLifeTime
    {
        Duration,
        InstigatorIsAlive,
        Indefinite,
    }

    public enum ProtoAbilityEffectParameter
    {
        Amount,
        Duration,
        Radius,
        Chance,
        Count,
        CritChance,
        CritModifier,

        /// <summary>
        /// cMaxCount is 7, one per parameter; the type enum below ends at 4.
        /// </summary>
        cMaxCount
    }

    public enum ProtoAbilityEffectParameterType
    {
        FixedPointNumber,
        TimeSpan,
        Int,
        Boolean,

        cMaxCount
    }
}
