/*
 * Marks a field or property as referring to a damage keyword. Because it is Conditional, it is
 * applied only where UNITY_EDITOR or BF_PROTO_RAWDATA_SERIALIZATION is defined.
 */
using System;
using System.Diagnostics;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    [Conditional("UNITY_EDITOR"), Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public sealed class ProtoDamageKeywordReferenceAttribute : ProtoDataReferenceAttribute
    {
    }
}
