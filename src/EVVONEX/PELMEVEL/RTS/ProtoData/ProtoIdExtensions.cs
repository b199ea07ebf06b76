using System;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    /// <summary>
    /// Checks on proto ids.
    /// </summary>
    public static class ProtoIdExtensions
    {
        /// <summary>
        /// True for the null id and for an id without a name.
        /// </summary>
        public static bool IsNullOrEmpty(this ProtoId id)
        {
            return id.IsNull || string.IsNullOrEmpty(id.Name);
        }
    }
}
