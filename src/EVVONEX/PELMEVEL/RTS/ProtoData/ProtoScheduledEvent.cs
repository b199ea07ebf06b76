/*
 * Defines the data for a scheduled-event prototype, read from a binary stream, and turns it into a
 * ScheduledEvent started at the simulation's current time. Load reads the base fields first, then
 * the event fields in a fixed order. Instantiate works out the event's lifetime, from the caller's
 * value or else from the stored Duration.
 */
namespace EVVONEX.PELMEVEL.RTS.ProtoData {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;

    using EVVONEX.Core.Localization;
    using EVVONEX.PELMEVEL.RTS;

    [ProtoDataCategoryNameAttribute("scheduled_event")]
    public class ProtoScheduledEvent : ProtoBase {
        #region Enums
        public enum EventType {
            Generic = 0,
            Tournament = 1
        }
        #endregion

        #region Public API
        public ProtoScheduledEvent() {
        }

        public ScheduledEvent Instantiate(RTSBuilderSim sim_, Dictionary<string, object> params_, TimeSpan? maybeLifetime = default(TimeSpan?), bool callCreate = true) {
            // An explicit maybeLifetime wins even when it is zero. Otherwise Duration is used only
            // when it is strictly positive, so a zero Duration gives a null lifetime. Example:
            // maybeLifetime null and Duration 2h gives 2h.
            var cachedDuration = maybeLifetime.HasValue ? maybeLifetime : (this.Duration > TimeSpan.Zero) ? (TimeSpan?)this.Duration : null;

            // The end is Now plus the lifetime, or null when there is no lifetime.
            DateTime? end = cachedDuration.HasValue ? (cachedDuration.HasValue ? (DateTime?)(sim_.Now + cachedDuration.Value) : null) : null;
            return new ScheduledEvent(sim_, this, (DateTime?)sim_.Now, end, params_);
        }

        /// <summary>
        /// There are no field tags, so the read order must match exactly the order in which the
        /// fields were written.
        /// </summary>
        public override void Load(BinaryReader reader) {
            base.Load(reader);

            this.SimScheduled = reader.ReadBoolean();
            this.DisplayName.Load(reader);
            this.Description.Load(reader);
            this.Duration = reader.ReadTimeSpan();
            this.Type = (EventType)reader.ReadPositiveInt32();
        }
        #endregion

        #region Data
        /// <summary>
        /// When true, GetScheduledValueData in ScheduledEventManager leaves this prototype out.
        /// </summary>
        public bool SimScheduled = false;
        public TimeSpan Duration;
        public LocalizedString DisplayName = LocalizedString.Uninitialized;
        public LocalizedString Description = LocalizedString.Uninitialized;
        public EventType Type = EventType.Generic;
        #endregion
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    [Conditional("UNITY_EDITOR"), Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public sealed class ProtoScheduledEventReferenceAttribute : ProtoDataReferenceAttribute {
        public ProtoScheduledEventReferenceAttribute() {
        }
    }
}
