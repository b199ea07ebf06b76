/*
 * Holds three fixed-point tuning values that are read from a binary stream.
 */
using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.Core.Time;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ProtoAvengeGlobals
    {
        public FixedPointNumber PercentResourcesToAvenger;
        public FixedPointNumber PercentResourcesToAvenged;
        public FixedPointNumber ResourceToSocialConversion;

        /// <summary>
        /// The values carry no tag or length, so only their order ties bytes to fields: the avenger
        /// share, then the avenged share, then the resource-to-social conversion.
        /// </summary>
        public void Load(System.IO.BinaryReader reader)
        {
            this.PercentResourcesToAvenger = reader.Read<FixedPointNumber>();
            this.PercentResourcesToAvenged = reader.Read<FixedPointNumber>();
            this.ResourceToSocialConversion = reader.Read<FixedPointNumber>();
        }
    }
}
