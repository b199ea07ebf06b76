namespace EVVONEX.Core.Math
{
    /// <summary>
    /// Squared distances between shapes (squared, so no square root is needed to compare them).
    /// </summary>
    public static class ShapeDistance
    {
        /// <summary>From a's centre to the nearest point of b; zero when a's centre is inside b.</summary>
        public static FixedPointNumber SqrDistanceCenterToEdge(Shape a, Shape b)
        {
            return (b.ClosestPointTo(a.Center) - a.Center).SqrMagnitude();
        }

        public static FixedPointNumber SqrDistanceCenterToCenter(Shape a, Shape b)
        {
            return (b.Center - a.Center).SqrMagnitude();
        }
    }
}
