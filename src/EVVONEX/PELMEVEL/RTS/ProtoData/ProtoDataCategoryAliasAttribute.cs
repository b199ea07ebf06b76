/*
 * Gives a class extra category names; unlike the category name attribute, it can be applied any
 * number of times.
 */
using System;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ProtoDataCategoryAliasAttribute : Attribute
    {
        public ProtoDataCategoryAliasAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
