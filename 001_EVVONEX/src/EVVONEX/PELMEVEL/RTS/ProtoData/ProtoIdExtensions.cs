namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    /// <summary>
    /// ProtoId helpers written as calls on the id.
    /// </summary>
    public static class ProtoIdExtensions
    {
        /// <summary>
        /// True for the null id (no proto), which is what a default or empty id decodes to.
        /// </summary>
        public static bool IsNullOrEmpty(this ProtoId id)
        {
            return id.IsNull;
        }
    }
}
