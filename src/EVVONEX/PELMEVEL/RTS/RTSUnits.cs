/*
 * Declares team, spawn-method, damage-grading, modify and ability-result enums plus two
 * fixed-point bonus records for charging and target retention.
 */
using EVVONEX.Core;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Enumerates team types
    /// </summary>
    public enum Team : sbyte
    {
        // placeholders
        None = -1,

        /// <summary>
        /// Only Attacker and Defender lie in 0 to cMaxCount - 1, so arrays sized by cMaxCount hold
        /// two entries.
        /// </summary>
        Attacker = 0,
        Defender = 1,
        cMaxCount = 2,

        /// <summary>
        /// Neutral shares -1 with None, so the two compare equal and cannot be told apart.
        /// </summary>
        Neutral = None,
    }

    public enum SpawnUnitMethod
    {
        Default,
        Summon,
        Spawn,
        Force,
        SpawnAnywhere,
    }

    public enum DamageValueGrading
    {
        Normal,
        Good,
        Bad,

        cMaxCount
    }

    public enum ModifyOperation
    {
        Set,
        Add,
    }

    public enum InvokeUserActivatedAbilityResult
    {
        Success,
        FailedStillOnCooldown,
        FailedNoMoreUses,
    }

    public struct UnitChargingBonusData
    {
        public FixedPointNumber ActivationDistance;
        public FixedPointNumber SpeedModifier;
        public FixedPointNumber WorkOutputModifier;
    }

    public struct UnitTargetRetentionBonusData
    {
        public int ActivationHitCount;
        public FixedPointNumber WorkSpeedModifier;
    }
}
