namespace EVVONEX.Core.Math
{
    /// <summary>
    /// Grid arithmetic the town needs: scaling by another vector, and an order over cells.
    /// </summary>
    public partial struct Vec2i16
    {
        /// <summary>
        /// Multiplies each component by the other's (a footprint times a direction).
        /// </summary>
        public static Vec2i16 operator *(Vec2i16 a, Vec2i16 b)
        {
            return new Vec2i16(a.x * b.x, a.y * b.y);
        }

        /// <summary>
        /// Orders by row, then by column, as the grid's cell indices run.
        /// </summary>
        public int CompareTo(Vec2i16 other)
        {
            return y != other.y ? y.CompareTo(other.y) : x.CompareTo(other.x);
        }
    }
}
