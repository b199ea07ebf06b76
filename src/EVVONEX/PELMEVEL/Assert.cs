namespace EVVONEX.PELMEVEL
{
    /// <summary>
    /// Asserts of the game's code paths, reported through BFDebug.
    /// </summary>
    public static class Assert
    {
        /// <summary>
        /// Reports a request for behaviour that is not implemented; the caller carries on.
        /// </summary>
        public static void Unimplemented(string message)
        {
            BFDebug.Assert("Unimplemented: " + message);
        }
    }
}
