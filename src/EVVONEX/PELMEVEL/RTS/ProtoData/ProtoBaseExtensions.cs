namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    /// <summary>
    /// Typed access to a proto read through an untyped reference.
    /// </summary>
    public static class ProtoBaseExtensions
    {
        /// <summary>
        /// The proto as the given kind, or null when it is another kind (or null).
        /// </summary>
        public static T As<T>(this ProtoBase proto) where T : ProtoBase
        {
            return proto as T;
        }
    }
}
