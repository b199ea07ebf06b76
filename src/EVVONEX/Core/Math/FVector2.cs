/*
 * Holds a pair of fixed-point coordinates and supplies the vector arithmetic the sim needs, all in
 * FixedPointNumber: sums, differences, dot product, length, distance and normalisation. Magnitude
 * is the square root of SqrMagnitude, and Distance and Normalize build on Magnitude. ToVec2i16 and
 * Vec2i16.ToFVector2 convert between this type and grid cells. Save and Load stream x then y
 * through each number's own serialization.
 */
using System;
using System.IO;

namespace EVVONEX.Core.Math
{
    /// <summary>
    /// A 2D vector of fixed-point numbers, for sim positions and directions.
    /// </summary>
    public partial struct FVector2 : IStreamSerializable, IEquatable<FVector2>
    {
        public FixedPointNumber x;
        public FixedPointNumber y;

        public FVector2(FixedPointNumber x, FixedPointNumber y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>Whole-number coordinates.</summary>
        public FVector2(long x, long y)
        {
            // Each whole number goes through FixedPointNumber.Create, and Vec2i16.ToFVector2
            // builds its result with this constructor.
            this.x = FixedPointNumber.Create(x);
            this.y = FixedPointNumber.Create(y);
        }

        public static FVector2 Zero { get { return new FVector2(FixedPointNumber.Zero, FixedPointNumber.Zero); } }
        public static FVector2 One { get { return new FVector2(FixedPointNumber.One, FixedPointNumber.One); } }
        public static FVector2 OneHalf { get { return new FVector2(FixedPointNumber.OneHalf, FixedPointNumber.OneHalf); } }
        public static FVector2 NegativeOne { get { return new FVector2(FixedPointNumber.NegativeOne, FixedPointNumber.NegativeOne); } }
        public static FVector2 Up { get { return new FVector2(FixedPointNumber.Zero, FixedPointNumber.One); } }

        /// <summary>True when either coordinate is below zero (off the grid).</summary>
        public bool IsNegative { get { return x.IsNegative || y.IsNegative; } }
        /// <summary>True when both coordinates are zero.</summary>
        public bool IsZero { get { return x.IsZero && y.IsZero; } }

        public FixedPointNumber SqrMagnitude()
        {
            return x * x + y * y;
        }

        public FixedPointNumber Magnitude()
        {
            return SqrMagnitude().Sqrt();
        }

        /// <summary>This direction with length one; the zero vector stays zero.</summary>
        public FVector2 Normalize()
        {
            FixedPointNumber length = Magnitude();
            // The zero check keeps the division below from using a zero length. Example: (3, 4)
            // has length 5 and normalises to about (0.6, 0.8).
            if (length.IsZero)
                return Zero;
            return new FVector2(x / length, y / length);
        }

        public static FixedPointNumber Distance(FVector2 a, FVector2 b)
        {
            return (a - b).Magnitude();
        }

        public static FixedPointNumber DotProduct(FVector2 a, FVector2 b)
        {
            return a.x * b.x + a.y * b.y;
        }

        /// <summary>The grid cell holding this point (coordinates floored).</summary>
        public Vec2i16 ToVec2i16()
        {
            // Flooring instead of truncating puts negative points in the right cell: (-0.5, 1.5)
            // maps to (-1, 1), where truncation would give (0, 1).
            return new Vec2i16(FixedPointNumber.FloorToInt(x), FixedPointNumber.FloorToInt(y));
        }

        public static FVector2 operator +(FVector2 a, FVector2 b)
        {
            return new FVector2(a.x + b.x, a.y + b.y);
        }

        public static FVector2 operator -(FVector2 a, FVector2 b)
        {
            return new FVector2(a.x - b.x, a.y - b.y);
        }

        public static bool operator ==(FVector2 a, FVector2 b)
        {
            return a.x == b.x && a.y == b.y;
        }

        public static bool operator !=(FVector2 a, FVector2 b)
        {
            return !(a == b);
        }

        public bool Equals(FVector2 other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is FVector2 && this == (FVector2)obj;
        }

        public override int GetHashCode()
        {
            // Multiplying x's hash by 31 before adding y's usually gives (a, b) and (b, a)
            // different hashes.
            return x.GetHashCode() * 31 + y.GetHashCode();
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ")";
        }

        public void Save(BinaryWriter writer)
        {
            x.Save(writer);
            y.Save(writer);
        }

        /// <summary>
        /// Reads x then y in the order Save writes them, overwriting this value's fields in place.
        /// </summary>
        public void Load(BinaryReader reader)
        {
            x.Load(reader);
            y.Load(reader);
        }
    }
}
