using System.Collections.Generic;

namespace EVVONEX.Core
{
    /// <summary>
    /// List helpers called by their full name.
    /// </summary>
    public static class HelperExtensions
    {
        /// <summary>Appends the items of source to list; a null source adds nothing.</summary>
        public static void AddList<T>(this List<T> list, List<T> source)
        {
            if (source != null)
                list.AddRange(source);
        }
    }
}
