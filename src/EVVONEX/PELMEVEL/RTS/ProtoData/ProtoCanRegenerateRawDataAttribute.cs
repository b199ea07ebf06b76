/*
 * A class marker, applied at most once, that is kept only in builds defining UNITY_EDITOR or
 * BF_PROTO_RAWDATA_SERIALIZATION.
 */
using System;
using System.Diagnostics;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    [Conditional("UNITY_EDITOR")]
    [Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public sealed class ProtoCanRegenerateRawDataAttribute : Attribute
    {
    }
}
