/*
 * Marks one field or property as referencing a god proto; the mark is kept only when UNITY_EDITOR
 * or BF_PROTO_RAWDATA_SERIALIZATION is defined.
 */
using System;


using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property,
        AllowMultiple = false)]
    [System.Diagnostics.Conditional("UNITY_EDITOR"), System.Diagnostics.Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public sealed class ProtoGodReferenceAttribute : ProtoDataReferenceAttribute
    {
    }
}
