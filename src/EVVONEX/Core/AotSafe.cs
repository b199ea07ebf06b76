using System.Collections.Generic;

namespace EVVONEX.Core
{
    /// <summary>
    /// Collection searches with an explicit comparer, so value-type keys need no default
    /// comparer made at run time (which ahead-of-time compiled platforms cannot do).
    /// </summary>
    public static class AotSafe
    {
        public static bool Contains<T>(IList<T> list, T item, IEqualityComparer<T> comparer)
        {
            if (list == null)
                return false;
            for (int i = 0; i < list.Count; i++)
            {
                if (comparer.Equals(list[i], item))
                    return true;
            }
            return false;
        }
    }
}
