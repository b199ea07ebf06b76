using EVVONEX.PELMEVEL.RTS;

namespace EVVONEX.Core.Math
{
    /// <summary>
    /// The area a sim object covers: a point, a circle (diameter footprint.x) or an axis-aligned
    /// rectangle. It is placed by the object's grid position, the lower-left corner of its
    /// footprint, so its centre is the position plus half the footprint. A displacement (an
    /// action footprint minus the plain footprint) moves the corner back by half of it, which
    /// keeps a larger action shape centred on the same point.
    /// </summary>
    public class Shape
    {
        readonly ShapeKind mKind;
        readonly FVector2 mSize;
        readonly FVector2 mCornerOffset;
        FVector2 mCenter;

        protected Shape(ShapeKind kind, FVector2 size, FVector2 cornerOffset)
        {
            mKind = kind;
            mSize = size;
            mCornerOffset = cornerOffset;
        }

        public static Shape FromGridPositionAndFootprint(ShapeKind kind, FVector2 gridPosition, FVector2 footprint)
        {
            return FromGridPositionAndFootprint(kind, gridPosition, footprint, FVector2.Zero);
        }

        public static Shape FromGridPositionAndFootprint(ShapeKind kind, FVector2 gridPosition, FVector2 footprint, FVector2 displacement)
        {
            FVector2 cornerOffset = new FVector2(-displacement.x * FixedPointNumber.OneHalf, -displacement.y * FixedPointNumber.OneHalf);
            Shape shape = new Shape(kind, footprint, cornerOffset);
            shape.UpdatePosition(gridPosition);
            return shape;
        }

        public FVector2 Center { get { return mCenter; } }

        /// <summary>Moves the shape to a new grid position (footprint corner).</summary>
        public void UpdatePosition(FVector2 gridPosition)
        {
            FVector2 corner = gridPosition + mCornerOffset;
            mCenter = new FVector2(corner.x + mSize.x * FixedPointNumber.OneHalf, corner.y + mSize.y * FixedPointNumber.OneHalf);
        }

        public Shape Clone()
        {
            return (Shape)MemberwiseClone();
        }

        /// <summary>The point of this shape nearest to p (p itself when inside).</summary>
        internal FVector2 ClosestPointTo(FVector2 p)
        {
            switch (mKind)
            {
                case ShapeKind.Rectangle:
                    FixedPointNumber halfX = mSize.x * FixedPointNumber.OneHalf;
                    FixedPointNumber halfY = mSize.y * FixedPointNumber.OneHalf;
                    return new FVector2(
                        FixedPointNumber.Clamp(p.x, mCenter.x - halfX, mCenter.x + halfX),
                        FixedPointNumber.Clamp(p.y, mCenter.y - halfY, mCenter.y + halfY));
                case ShapeKind.Circle:
                    FixedPointNumber radius = mSize.x * FixedPointNumber.OneHalf;
                    FVector2 offset = p - mCenter;
                    FixedPointNumber distance = offset.Magnitude();
                    if (distance <= radius)
                        return p;
                    return new FVector2(mCenter.x + offset.x * radius / distance, mCenter.y + offset.y * radius / distance);
                default:
                    return mCenter;
            }
        }
    }
}
