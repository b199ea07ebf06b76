/*
 * Marker attribute for a field or property that refers to an ability prototype, applied only where
 * UNITY_EDITOR or BF_PROTO_RAWDATA_SERIALIZATION is defined.
 */
using System;
using System.Diagnostics;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    [Conditional("UNITY_EDITOR")]
    [Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public sealed class ProtoAbilityReferenceAttribute : ProtoDataReferenceAttribute
    {
    }
}
