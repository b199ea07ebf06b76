using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    /// <summary>
    /// How long the client waits on a server request before it gives up, in seconds.
    /// </summary>
    public sealed class ProtoNetworkingGlobals
    {
        public float RequestTimeoutDelay = 30f;
        public float RequestIAPTimeoutDelay = 120f;

        public void Load(BinaryReader reader)
        {
            RequestTimeoutDelay = reader.ReadSingle();
            RequestIAPTimeoutDelay = reader.ReadSingle();
        }
    }
}
