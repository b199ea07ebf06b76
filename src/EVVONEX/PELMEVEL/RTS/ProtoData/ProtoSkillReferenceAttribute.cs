/*
 * Marks a field or property as a skill reference. Because the attribute is Conditional, uses of it
 * are kept only when UNITY_EDITOR or BF_PROTO_RAWDATA_SERIALIZATION is defined.
 */
using System.Diagnostics;
using UnityEngine;
using System;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [AttributeUsage(
        AttributeTargets.Property
        | AttributeTargets.Field
        , AllowMultiple = false)]
    [Conditional("UNITY_EDITOR")]
    [Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public sealed class ProtoSkillReferenceAttribute : ProtoDataReferenceAttribute
    {
        public ProtoSkillReferenceAttribute() {}
    }
}
