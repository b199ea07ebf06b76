/*
 * Owns the simulation's list of ScheduledEvent objects and saves and loads that list through the
 * serialization type registry. GetScheduledValueData summarizes each loaded event prototype that
 * is not marked SimScheduled, keyed by name. StoreScheduledEventData walks a nested dictionary
 * payload with an "events" list and a "valid" map, reading its fields into local variables. Its
 * result reports only whether "events" was present as a list. The simulation reference is not
 * serialized, so PostDeserialize must follow Load.
 */
namespace EVVONEX.PELMEVEL.RTS {
    using System.Collections.Generic;
    using System.IO;

    using EVVONEX.Core;
    using EVVONEX.Core.Serialization;
    using EVVONEX.PELMEVEL.RTS.ProtoData;

    using UnityEngine;

    public sealed class ScheduledEventManager : IRegisteredSerializable {
        #region Fields

        /// <summary>
        /// Set by the constructor or by PostDeserialize, and never written by Save.
        /// </summary>
        public RTSBuilderSim mSimulation;

        private const ushort cVersion = 1;

        private List<ScheduledEvent> mScheduledEvents = new List<ScheduledEvent>();
        #endregion

        #region Public API
        public ScheduledEventManager() {
        }

        public ScheduledEventManager(RTSBuilderSim sim) {
            this.mSimulation = sim;
            this.mScheduledEvents = new List<ScheduledEvent>();
        }

        /// <summary>
        /// Static. It reads from RTSData.LoadedData, so prototype data must already be loaded.
        /// </summary>
        public static Dictionary<string, object> GetScheduledValueData() {
            Dictionary<string, object> instances = new Dictionary<string, object>();

            foreach (ProtoBase eventProto in RTSData.LoadedData.GetProtoInstances<ProtoScheduledEvent>()) {
                ProtoScheduledEvent proto = (ProtoScheduledEvent)eventProto;
                if (proto.SimScheduled) {
                    continue;
                }

                Dictionary<string, object> values = new Dictionary<string, object>();
                values["name"] = proto.Name;
                values["cat"] = "ScheduledEvents";
                // Stores the LocalizedString object itself, not a resolved string.
                values["desc"] = proto.Description;
                values["type"] = proto.Type.ToString();

                // Dictionary.Add throws if two prototypes share a name.
                instances.Add(proto.Name, values);
            }

            return instances;
        }

        /// <summary>
        /// Expects "events" to be a List&lt;object&gt; of dictionaries, each with optional "id",
        /// "event" and "times" entries.
        /// </summary>
        public bool StoreScheduledEventData(Dictionary<string, object> data) {
            bool success = true;

            object value;

            if (data.TryGetValue("events", out value)) {
                // A present "events" value that is not a List<object> makes the method return
                // false.
                List<object> events = value as List<object>;

                if (events != null) {
                    foreach (object evtData in events) {
                        Dictionary<string, object> evt = evtData as Dictionary<string, object>;

                        // Entries that are not dictionaries are skipped and do not affect the
                        // result.
                        if (evt != null) {
                            string evtName = null;
                            string evtId = null;

                            if (evt.TryGetValue("id", out value)) {
                                evtId = value as string;
                            }

                            if (evt.TryGetValue("event", out value)) {
                                evtName = value as string;
                            }

                            if (evt.TryGetValue("times", out value)) {
                                Dictionary<string, object> times = value as Dictionary<string, object>;

                                if (times != null) {
                                    string timeId = null;
                                    long start = 0;
                                    long end = 0;
                                    long absStart = 0;
                                    long absEnd = 0;

                                    if (times.TryGetValue("id", out value)) {
                                        timeId = value as string;
                                    }

                                    if (times.TryGetValue("start", out value)) {
                                        // This unboxing cast and those below need the value to be
                                        // a boxed long; an int or double throws
                                        // InvalidCastException.
                                        start = (long)value;
                                    }

                                    if (times.TryGetValue("end", out value)) {
                                        end = (long)value;
                                    }

                                    if (times.TryGetValue("absStart", out value)) {
                                        absStart = (long)value;
                                    }

                                    if (times.TryGetValue("absEnd", out value)) {
                                        absEnd = (long)value;
                                    }
                                }
                            }
                        }
                    }
                }
                else {
                    success = false;
                }
            }
            else {
                // A missing "events" key also makes the method return false.
                success = false;
            }

            // An absent or mistyped "valid" entry has no effect on the result.
            if (data.TryGetValue("valid", out value)) {
                Dictionary<string, object> valid = value as Dictionary<string, object>;

                if (valid != null) {
                    foreach (KeyValuePair<string, object> kvp in valid) {
                        long ts = 0;
                        long from = 0;
                        long until = 0;

                        if (kvp.Key == "ts") {
                            ts = (long)kvp.Value;
                        }
                        else if (kvp.Key == "from") {
                            from = (long)kvp.Value;
                        }
                        else if (kvp.Key == "until") {
                            until = (long)kvp.Value;
                        }
                    }
                }
            }

            return success;
        }

        #endregion

        #region IRegisteredSerializable API
        /// <summary>
        /// Writes the version, then the event list in the form that Load reads back.
        /// </summary>
        public void Save(SerializationTypeRegistry registry, BinaryWriter writer) {
            writer.Write(cVersion);
            registry.WriteList(writer, this.mScheduledEvents);
        }

        public void Load(SerializationTypeRegistry registry, BinaryReader reader) {
            reader.ReadVersion(cVersion);
            // Replaces the list wholesale with the one deserialized.
            this.mScheduledEvents = registry.ReadList<ScheduledEvent>(reader);
        }

        /// <summary>
        /// Must run after Load to reattach the simulation. Passing null only asserts and leaves the
        /// field null.
        /// </summary>
        public void PostDeserialize(RTSBuilderSim sim) {
            this.mSimulation = sim;

            if (this.mSimulation == null) {
                BFDebug.Assert("mSimulation == null");
            }
        }
        #endregion
    }
}
