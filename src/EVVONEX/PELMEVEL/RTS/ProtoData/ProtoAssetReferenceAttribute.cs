/*
 * Marks a field or property as an asset reference, applied at most once; it is kept only under
 * UNITY_EDITOR or BF_PROTO_RAWDATA_SERIALIZATION.
 */
using System;
using System.Diagnostics;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    [Conditional("UNITY_EDITOR")]
    [Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public class ProtoAssetReferenceAttribute : System.Attribute
    {
    }
}
