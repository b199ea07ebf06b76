using EVVONEX.PELMEVEL.RTS;

namespace EVVONEX.Core.Math
{
    /// <summary>
    /// Tests whether a target shape is within an attacker's minimum and maximum range, measured
    /// from the attacker's centre to the nearest point of the target.
    /// </summary>
    public static class ShapeRangeTest
    {
        /// <summary>The result of a test that could not be made.</summary>
        public static ShapeRangeResultData InvalidShapeRangeResultData
        {
            get { return new ShapeRangeResultData(ShapeRangeResult.Unknown, FixedPointNumber.MaxValue); }
        }

        /// <summary>
        /// InRange when minRange &lt;= distance &lt;= maxRange, Clipping when closer than
        /// minRange, OutOfRange when farther than maxRange.
        /// </summary>
        public static ShapeRangeResultData GetRangeResult(Shape source, Shape target, FixedPointNumber maxRange, FixedPointNumber minRange)
        {
            if (source == null || target == null)
                return InvalidShapeRangeResultData;
            FixedPointNumber distance = ShapeDistance.SqrDistanceCenterToEdge(source, target).Sqrt();
            ShapeRangeResult result;
            if (distance < minRange)
                result = ShapeRangeResult.Clipping;
            else if (distance > maxRange)
                result = ShapeRangeResult.OutOfRange;
            else
                result = ShapeRangeResult.InRange;
            return new ShapeRangeResultData(result, distance);
        }
    }
}
