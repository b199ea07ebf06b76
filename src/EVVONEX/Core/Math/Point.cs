using EVVONEX.PELMEVEL.RTS;

namespace EVVONEX.Core.Math
{
    /// <summary>
    /// A shape of no size at a given centre.
    /// </summary>
    public class Point : Shape
    {
        public Point(FVector2 center) : base(ShapeKind.Point, FVector2.Zero, FVector2.Zero)
        {
            UpdatePosition(center);
        }
    }
}
