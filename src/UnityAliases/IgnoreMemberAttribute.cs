using System;

namespace UnityAliases
{
    /// <summary>
    /// Marks a member that serialization skips: it holds run-time state, not data.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class IgnoreMemberAttribute : Attribute
    {
    }
}
