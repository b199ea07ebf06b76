/*
 * A class marker that carries no data and can be applied at most once.
 */
using System;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ProtoIgnoredAttribute : Attribute
    {
    }
}
