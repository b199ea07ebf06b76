using System;
using System.Diagnostics;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    /// <summary>
    /// Base marker for data references, kept only when UNITY_EDITOR or
    /// BF_PROTO_RAWDATA_SERIALIZATION is defined.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    [Conditional("UNITY_EDITOR")]
    [Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public class ProtoDataReferenceAttribute : System.Attribute
    {
        /// <summary>
        /// Where the building reference attributes go: on reference fields and properties, and on
        /// the proto class itself.
        /// </summary>
        protected const AttributeTargets ReferenceUsage = AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Property;
    }
}
