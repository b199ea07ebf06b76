/*
 * Asks the server for recommended friends, at most once a day. GetFetchData builds the request
 * under the recommended_friends key with the global limit. The requirement check compares the sim
 * clock with the next allowed time, and BuilderExecute moves that time a day ahead. The command
 * has no fields of its own, so only the version is serialized.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Fetches recommended friends (server first, up to the global limit); the next fetch is a
    /// day later.
    /// </summary>
    public sealed class SyncRecommendedFriendsCommand : ServerFirstCommand
    {
        private const ushort cVersion = 1;

        public const string cRecommendedFriendsKey = "recommended_friends";

        public SyncRecommendedFriendsCommand() { }

        public override Dictionary<string, object> GetFetchData(RTSSimulation sim)
        {
            return new Dictionary<string, object>() { { cRecommendedFriendsKey, new Dictionary<string, object>() { { "limit", RTSData.ProtoGlobals.RecommendedFriendsLimit } } } };
        }

        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            // The comparison is inclusive, so a fetch exactly at the reset time is still refused.
            // Example: after executing at time T, the check passes only once the clock is past T
            // plus 24 hours.
            if (builderSim.Now <= builderSim.NextTimeRecommendedFriendReset)
            {
                errors.ConditionallyAdd("Recommended friends were fetched less than a day ago.");
                return false;
            }

            return true;
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            // Setting the next time here starts the one-day wait that BuilderRequirementsMet
            // enforces.
            builderSim.NextTimeRecommendedFriendReset = builderSim.Now + TimeSpan.FromDays(1);
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);
            writer.Write(cVersion);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);
            reader.ReadVersion(cVersion);
        }
    }
}
