namespace EVVONEX.Core
{
    /// <summary>
    /// Array helpers the proto reflection reads attributes with.
    /// </summary>
    public static class ArrayExtensions
    {
        /// <summary>
        /// The first element, or the default value for an empty or null array.
        /// </summary>
        public static T FirstOrDefault<T>(this T[] items)
        {
            return items != null && items.Length > 0 ? items[0] : default(T);
        }
    }
}
