using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A town command the server runs before the client: the server first fetches what
    /// GetFetchData names into the sim's session data, and BuilderExecute then reads it there.
    /// </summary>
    public abstract class ServerFirstCommand : BuilderUserCommand
    {
        private const ushort cVersion = 1;

        public override bool IsServerFirst
        {
            get { return true; }
        }

        /// <summary>
        /// The session-data keys (with their arguments) the server fills before this command
        /// runs; null when the command needs nothing fetched.
        /// </summary>
        public virtual Dictionary<string, object> GetFetchData(RTSSimulation sim)
        {
            return null;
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
