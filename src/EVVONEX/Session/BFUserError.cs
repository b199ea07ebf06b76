namespace EVVONEX.Session
{
    /// <summary>
    /// The server's refusal codes, as they arrive in RTSSession.ProcessResults.ErrorCode.
    /// </summary>
    public static class BFUserError
    {
        /// <summary>A gift was sent with nobody to receive it.</summary>
        public const string NoRecipients = "NoRecipients";
    }
}
