using System;

namespace UnityAliases
{
    /// <summary>
    /// Marks a proto member the data tool leaves out of the data file: it is filled at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class NoGenerateAttribute : Attribute
    {
    }
}
