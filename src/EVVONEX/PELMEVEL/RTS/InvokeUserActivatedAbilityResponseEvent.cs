namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// The result of a user-activated ability that could not run.
    /// </summary>
    public sealed class InvokeUserActivatedAbilityResponseEvent : RTSBattleSimUxEvent
    {
        /// <summary>
        /// The result codes under the event's name, as the UX compares them.
        /// </summary>
        public static class ResultCode
        {
            public const InvokeUserActivatedAbilityResult Success = InvokeUserActivatedAbilityResult.Success;
            public const InvokeUserActivatedAbilityResult FailedStillOnCooldown = InvokeUserActivatedAbilityResult.FailedStillOnCooldown;
            public const InvokeUserActivatedAbilityResult FailedNoMoreUses = InvokeUserActivatedAbilityResult.FailedNoMoreUses;
        }

        public InvokeUserActivatedAbilityResult Result;
    }
}
