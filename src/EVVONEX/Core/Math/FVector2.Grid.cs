namespace EVVONEX.Core.Math
{
    /// <summary>
    /// Scaling a position by a fixed-point factor (the midpoint of two corners, say).
    /// </summary>
    public partial struct FVector2
    {
        public static FVector2 operator *(FVector2 v, FixedPointNumber scale)
        {
            return new FVector2(v.x * scale, v.y * scale);
        }
    }
}
