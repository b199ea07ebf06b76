namespace EVVONEX.PELMEVEL.RTS {
    using System;
    using System.Collections.Generic;

    using EVVONEX.Core.Serialization;

    using EVVONEX.PELMEVEL.RTS.ProtoData;

    /// <summary>
    /// Runtime instance of a scheduled event. Only the proto and start time are kept; the end and parameters
    /// are accepted by the constructor but not stored.
    /// </summary>
    public class ScheduledEvent : IRegisteredSerializable {
        #region Public API
        public ScheduledEvent() {
        }

        public ScheduledEvent(RTSBuilderSim sim_, ProtoScheduledEvent proto_, DateTime? start_, DateTime? end_, Dictionary<string, object> params_ = null) {
            this.mProto = proto_;
            this.StartTime = start_.GetValueOrDefault();
        }

        private ProtoScheduledEvent ScheduledEventProto {
            get {
                return this.mProto;
            }
        }

        public DateTime StartTime { get; private set; }

        public TimeSpan Elapsed(DateTime now) {
            // StartTime is set by the constructor, or stays at its default when no start is given.
            return now - this.StartTime;
        }

        public void EventSessionStart() {
            this.UpdateUniqueLoginDays();
        }
        #endregion

        #region Internal Implementation
        private void UpdateUniqueLoginDays() {
        }
        #endregion

        #region IRegisteredSerializable API
        public void Save(SerializationTypeRegistry registry, System.IO.BinaryWriter writer) {
            // Only the version is written, so the proto reference is not saved or restored.
            writer.Write(cVersion);
        }

        public void Load(SerializationTypeRegistry registry, System.IO.BinaryReader reader) {
            reader.ReadVersion(cVersion);
        }
        #endregion

        #region Data
        private const ushort cVersion = 1;
        private ProtoScheduledEvent mProto;
        #endregion
    }
}
