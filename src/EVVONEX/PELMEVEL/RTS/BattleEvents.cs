/*
 * Payload classes for battle-simulation UX events, each a sealed RTSBattleSimUxEvent whose public
 * fields are filled in by whoever raises it. Fields start at sentinel values: -1 ids, a Null
 * instigator and expiration handle, and an invalid game time. These let a listener tell an unset
 * field from a real one. The bool properties derive start, end, added or removed states from a
 * single stored field.
 */
using System;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Math;
using Debug = UnityEngine.Debug;

namespace EVVONEX.PELMEVEL.RTS
{
    #region Events and Parameters

    public sealed class BattleAbilityParametersModdedEvent : RTSBattleSimUxEvent
    {
        public bool Added;
        public BattleEventInstigatorData Instigator = BattleEventInstigatorData.Null;
        public int TargetId = -1;
        public EffectLifeTimeHandle ExpirationHandle = EffectLifeTimeHandle.Null;

        /// <summary>
        /// Derived from Added, so every instance is exactly one of added or removed; an event built
        /// with Added left false reads as removed.
        /// </summary>
        public bool Removed
        {
            get { return !Added; }
        }
    }

    public sealed class PassiveAbilityTriggeredEvent : RTSBattleSimUxEvent
    {
        public ProtoAbility.AbilityTrigger Trigger;
        public BattleEventInstigatorData Attacker = BattleEventInstigatorData.Null;
        public TimeSpan CastTime = RTSSimulation.cInvalidGameTime;
    }

    public sealed class UnitPerformingDistractionEvent : RTSBattleSimUxEvent
    {
        public enum EventKind
        {
            None,
            Started,
            Finished,
        }

        public EventKind Kind;
        public int DistractorUnitId = -1;

        /// <summary>
        /// With Kind left at None, both IsStart and IsEnd are false.
        /// </summary>
        public bool IsStart { get { return Kind == EventKind.Started; } }
        public bool IsEnd { get { return Kind == EventKind.Finished; } }
    }

    public sealed class UnitDistractedEvent : RTSBattleSimUxEvent
    {
        public enum EventKind
        {
            None,
            Started,
            Finished
        }

        public EventKind Kind;
        public BattleEventInstigatorData Instigator = BattleEventInstigatorData.Null;
        public int TargetId = -1;
        public EffectLifeTimeHandle ExpirationHandle = EffectLifeTimeHandle.Null;

        public bool IsStart { get { return Kind == EventKind.Started; } }
        public bool IsEnd { get { return Kind == EventKind.Finished; } }
    }

    public sealed class UnitSelfDestructEvent : RTSBattleSimUxEvent
    {
        public enum EventKind
        {
            None,
            Started,
            Aborted,
            Finished
        }

        public EventKind Kind;
        public BattleEventInstigatorData Instigator = BattleEventInstigatorData.Null;
        public int TargetId = -1;

        /// <summary>
        /// Aborted, like None, makes both IsStart and IsEnd false, so a listener checking only
        /// these two properties never sees an abort.
        /// </summary>
        public bool IsStart { get { return Kind == EventKind.Started; } }
        public bool IsEnd { get { return Kind == EventKind.Finished; } }
    }

    public sealed class UnitPropertyChangedEvent : RTSBattleSimUxEvent
    {
        public BattleEventInstigatorData Instigator = BattleEventInstigatorData.Null;
        public int UnitId = -1;
        public UnitSetPropertyType Property = UnitSetPropertyType.cMaxCount;
        public FixedPointNumber PropertyValue = FixedPointNumber.NegativeOne;

        /// <summary>
        /// PropertyValue is read as a flag: zero is false and above zero is true, while the default
        /// of -1 makes both properties false.
        /// </summary>
        public bool PropertyIsFalse { get { return PropertyValue.IsZero; } }
        public bool PropertyIsTrue { get { return PropertyValue.IsGreaterThanZero; } }
    }

    #endregion Events and Parameters
}
