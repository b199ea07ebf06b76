namespace EVVONEX.Core.Math
{
    /// <summary>
    /// Whole numbers as fixed-point values.
    /// </summary>
    public static class FixedPointNumberExtensions
    {
        public static FixedPointNumber ToFixedPointNumber(this int value)
        {
            return FixedPointNumber.Create(value);
        }
    }
}
