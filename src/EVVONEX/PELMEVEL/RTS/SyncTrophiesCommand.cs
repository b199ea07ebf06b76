/*
 * Replaces the local trophy count with the value kept in the session data under the trophies key.
 * GetFetchData requests that key with no payload, and BuilderExecute reads it and sets the
 * resource directly rather than through a cost.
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
    /// Takes the trophy count the server holds (server first), which defenses may have changed.
    /// </summary>
    public sealed class SyncTrophiesCommand : ServerFirstCommand
    {
        private const ushort cVersion = 1;

        public const string cTrophiesKey = "trophies";

        public SyncTrophiesCommand() { }

        public override Dictionary<string, object> GetFetchData(RTSSimulation sim)
        {
            return new Dictionary<string, object>() { { cTrophiesKey, null } };
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            // The current count is read as a whole number and passed to the session lookup with
            // the key.
            long current = builderSim.GetResourceAmount(RTSResource.trophies).ToInt();
            long trophies = builderSim.GetSessionData<long>(cTrophiesKey, true, current);
            // Negative values are clamped: a value of -5 sets the count to 0.
            builderSim.DirectlySetResource(RTSResource.trophies, FixedPointNumber.Create(Math.Max(0L, trophies)));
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
