namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Bits of RTSBaseEffect.DynamicAbilityEffectFlags set on an effect at run time.
    /// </summary>
    public enum RTSEffectDynamicFlags
    {
        /// <summary>
        /// The effect takes its radius from its ability's root effect.
        /// </summary>
        CopyParentRadius,

        cMaxCount
    }
}
