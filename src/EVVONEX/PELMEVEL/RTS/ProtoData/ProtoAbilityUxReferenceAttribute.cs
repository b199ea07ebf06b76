/*
 * Marks a field or property as a reference to ability UX proto data; it is kept only in
 * UNITY_EDITOR or BF_PROTO_RAWDATA_SERIALIZATION builds.
 */
using System;
using System.Diagnostics;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    [Conditional("UNITY_EDITOR")]
    [Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public sealed class ProtoAbilityUxReferenceAttribute : ProtoDataReferenceAttribute
    {
    }
}
