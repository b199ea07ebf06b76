using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A card skill's work output bonus: the modifier, applied while the target's remaining
    /// health fraction is at or below the required fraction.
    /// </summary>
    public struct CardWorkOutputBonusData
    {
        public FixedPointNumber ModifierFraction;
        public FixedPointNumber TargetRequiredHealthRemainingFraction;
    }
}
