/*
 * Gives a class its single category name, such as the "ability_ux" and "spell_ux" used on proto
 * classes here.
 */
using System;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ProtoDataCategoryNameAttribute : Attribute
    {
        public ProtoDataCategoryNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
