using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVVONEX.Core;
using EVVONEX.PELMEVEL;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Server;

namespace EVVONEX.Session
{
    /// <summary>
    /// The session's side of the simulation: the player's builder sim, the town commands sent to
    /// the server as command batches, and battle replays.
    /// </summary>
    public partial class RTSSession
    {
        private readonly TimedMetricTracker mClientMetrics = new TimedMetricTracker();
        private RTSBuilderSim mSim;
        /// <summary>The latest session data that came without a sim (with the log in), kept for it.</summary>
        private Dictionary<string, object> mPendingSessionData;

        /// <summary>
        /// The player's town simulation, set once it is loaded after log in; the session data that
        /// came before it (with the log in) goes to it then.
        /// </summary>
        public RTSBuilderSim Sim
        {
            get { return mSim; }
            set
            {
                mSim = value;
                Dictionary<string, object> pending = mPendingSessionData;
                if (mSim != null && pending != null)
                {
                    mPendingSessionData = null;
                    ApplySessionData(pending);
                }
            }
        }

        /// <summary>Client timings (frame times, screen changes) kept for the server.</summary>
        public TimedMetricTracker ClientMetrics
        {
            get { return mClientMetrics; }
        }

        /// <summary>
        /// The outcome of a builder command: whether the sim ran it, the server's error code and
        /// data, and the sim's own check of the command.
        /// </summary>
        public sealed class ProcessResults
        {
            private readonly BuilderUserCommand.EvalResult mEval;

            public ProcessResults(BuilderUserCommand.EvalResult eval)
            {
                mEval = eval ?? new BuilderUserCommand.EvalResult();
                SimProcessed = mEval.Passed;
            }

            public bool SimProcessed { get; set; }

            /// <summary>The server's refusal, e.g. "Taken"; null when it accepted.</summary>
            public string ErrorCode { get; set; }

            /// <summary>The server's answer (e.g. "guild" for a created guild), or null.</summary>
            public Dictionary<string, object> Data { get; set; }

            public List<BuilderResourceCost> FailedCosts
            {
                get { return mEval.FailedCosts; }
            }

            public int FailedCostCount
            {
                get { return mEval.FailedCostCount; }
            }

            public bool OnlyCostsFailed
            {
                get { return mEval.OnlyCostsFailed; }
            }

            public string GetJoinedErrorMessages(string separator = "\n", string fallback = "")
            {
                return mEval.GetJoinedErrorMessages(separator, fallback);
            }
        }

        /// <summary>
        /// Merges session data into the sim's: a PvP opponent ("pvp_data") becomes its node, a
        /// dictionary value adds its entries to the one held (gifts claimed in two fetches are
        /// both kept), any other value replaces it.
        /// </summary>
        partial void ApplySessionData(Dictionary<string, object> sessionData)
        {
            if (Sim == null)
            {
                mPendingSessionData = sessionData;
                return;
            }
            if (Sim.SessionData == null)
            {
                Sim.SessionData = new Dictionary<string, object>();
            }
            foreach (KeyValuePair<string, object> pair in sessionData)
            {
                object held;
                Dictionary<string, object> incoming = pair.Value as Dictionary<string, object>;
                if (pair.Key == FindPVPOpponentCommand.cPvpDataKey && incoming != null)
                {
                    Sim.SessionData[pair.Key] = PvpNode(incoming);
                }
                else if (incoming != null && Sim.SessionData.TryGetValue(pair.Key, out held) && held is Dictionary<string, object>)
                {
                    foreach (KeyValuePair<string, object> entry in incoming)
                    {
                        ((Dictionary<string, object>)held)[entry.Key] = entry.Value;
                    }
                }
                else
                {
                    Sim.SessionData[pair.Key] = pair.Value;
                }
            }
        }

        /// <summary>
        /// The node FindPVPOpponentCommand takes for an opponent the server sent (as user/town
        /// gives a player: id, name, trophies and "data", the saved town's snapshot): the snapshot
        /// under that id, name and trophies, defended by the town's god.
        /// </summary>
        private static RTSPvpNodeData PvpNode(Dictionary<string, object> opponent)
        {
            OpponentBuilderData builderData = OpponentBuilderData.Base64DecodeAndDeserialize((string)opponent["data"], null);
            builderData.User.BFID = (long)opponent["bfid"];
            builderData.User.Name = (string)opponent["name"];
            builderData.User.Trophies = builderData.DefenderTrophies = (int)(long)opponent["trophies"];
            RTSPvpNodeData node = new RTSPvpNodeData();
            node.OpponentBFID = builderData.User.BFID;
            node.BuilderData = builderData;
            node.GodType = builderData.User.Patron;
            return node;
        }

        /// <summary>
        /// Sends a command the sim has checked (eval) to the server as a one-command batch, with
        /// the town as it stands (base-64) and its trophies, which the server keeps as the
        /// player's town and score; the callback gets the sim's result with the server's error
        /// code and data added. A server-first command also sends what its GetFetchData names,
        /// which the server answers as session data before the callback runs the command; the
        /// town it leaves is saved then. What the server acts on goes beside the batch too: a
        /// rename's name (refused "Taken" or "Unacceptable"), the gift mails of gifts sent, a
        /// thank-you's thanks.
        /// </summary>
        public void SendCommand(BuilderUserCommand command, BuilderUserCommand.EvalResult eval, Action<ProcessResults> callback)
        {
            CommandBatch batch = new CommandBatch();
            batch.AddCommand(command);
            ServerFirstCommand serverFirst = command as ServerFirstCommand;
            Dictionary<string, object> fetch = serverFirst != null ? serverFirst.GetFetchData(Sim) : null;
            ChangeNameCommand rename = command as ChangeNameCommand;
            SendGiftsCommand gifts = command as SendGiftsCommand;
            SendThankYouCommand thank = command as SendThankYouCommand;
            Post("commands", "SendCommand", res =>
            {
                ProcessResults results = new ProcessResults(eval);
                if (res.IsError)
                {
                    results.SimProcessed = false;
                    results.ErrorCode = res.ErrorMessage;
                }
                results.Data = res.JSONObject;
                if (callback != null)
                {
                    callback(results);
                }
                if (serverFirst != null)
                {
                    SaveTown(Sim.SerializeToBase64(), Sim.GetResourceAmount(RTSResource.trophies).ToInt(), null);
                }
            }, "batch", batch.FinalizeBatch(), "fetch", fetch != null ? MiniJSON.Json.Serialize(fetch) : null,
                "town", Sim.SerializeToBase64(), "score", Sim.GetResourceAmount(RTSResource.trophies).ToInt(),
                "name", rename != null ? rename.Name : null, "gifts", gifts != null && gifts.Gifts != null ? MiniJSON.Json.Serialize(gifts.Gifts) : null,
                "thank", thank != null && thank.Thanks != null ? MiniJSON.Json.Serialize(thank.Thanks) : null);
        }

        /// <summary>Stores a battle's replay on the server under its record's replay key.</summary>
        public void UploadReplay(AttackRecord record, SimulationReplay replay, Action<Response> callback)
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                SimSerializationTypeRegistry.Instance.Write(writer, replay);
                writer.Flush();
                Post("replay/put", "UploadReplay", callback, "key", record.ToReplayKey(), "replay", Convert.ToBase64String(stream.ToArray()));
            }
        }

        /// <summary>Fetches and reads the replay of a record; onError gets the reason.</summary>
        public void GetReplay(AttackRecord record, Action<string, SimulationReplay> onSuccess, Action<string> onError)
        {
            Post("replay", "GetReplay", res =>
            {
                string key = null;
                string data = null;
                if (!res.VerifyNoError("GetReplay", onError) ||
                    !res.TryGetObject("GetReplay", (Error err) => onError(err), ref key, "key", "replay key") ||
                    !res.TryGetObject("GetReplay", (Error err) => onError(err), ref data, "replay", "replay data"))
                {
                    return;
                }
                SimulationReplay replay;
                try
                {
                    using (BinaryReader reader = new BinaryReader(new MemoryStream(Convert.FromBase64String(data))))
                    {
                        replay = SimSerializationTypeRegistry.Instance.Read<SimulationReplay>(reader);
                    }
                }
                catch (Exception e)
                {
                    onError(new Error(e.Message, "GetReplay"));
                    return;
                }
                onSuccess(key, replay);
            }, "key", record.ToReplayKey());
        }

        /// <summary>Asks which records' replays the server holds and sets their HasReplay.</summary>
        public void UpdateReplaysStatus(List<AttackRecord> records, Action callback)
        {
            Post("replay/status", "UpdateReplaysStatus", res =>
            {
                if (res.VerifyNoError("UpdateReplaysStatus") && res.JSONObject != null)
                {
                    foreach (AttackRecord record in records)
                    {
                        object has;
                        if (res.JSONObject.TryGetValue(record.ToReplayKey(), out has) && has is bool)
                        {
                            record.HasReplay = (bool)has;
                        }
                    }
                }
                if (callback != null)
                {
                    callback();
                }
            }, "key", records.Select(r => r.ToReplayKey()).ToList());
        }
    }
}
