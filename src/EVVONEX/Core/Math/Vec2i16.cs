/*
 * Stores two shorts as a grid cell or a size, and gives them integer arithmetic, squared distances
 * and conversion to FVector2. The int constructor narrows each value to short, and every
 * arithmetic operator goes through it, so results outside the short range wrap. Equality, hashing
 * and the boxing-free Comparer all agree with one another. Save and Load stream x then y as two
 * 16-bit values.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace EVVONEX.Core.Math
{
    /// <summary>
    /// A pair of 16-bit grid coordinates (a cell position or a footprint size).
    /// The ordering operators are true when the test holds on either axis, which is how the
    /// callers check a cell against a map's bounds.
    /// </summary>
    public partial struct Vec2i16 : IStreamSerializable, IEquatable<Vec2i16>
    {
        public short x;
        public short y;

        public Vec2i16(short x, short y)
        {
            this.x = x;
            this.y = y;
        }

        public Vec2i16(int x, int y)
        {
            // Narrowing keeps only the low 16 bits, so 40000 becomes -25536.
            this.x = (short)x;
            this.y = (short)y;
        }

        public static Vec2i16 Zero { get { return new Vec2i16(0, 0); } }
        public static Vec2i16 NegativeOne { get { return new Vec2i16(-1, -1); } }

        /// <summary>Equality without boxing, for list searches.</summary>
        public static IEqualityComparer<Vec2i16> Comparer { get { return ComparerImpl.sInstance; } }

        public bool IsZero { get { return x == 0 && y == 0; } }
        /// <summary>True when either coordinate is below zero (NegativeOne marks "no cell").</summary>
        public bool IsNegative { get { return x < 0 || y < 0; } }

        public Vec2i16 Abs()
        {
            // Math.Abs throws OverflowException on short.MinValue, since 32768 does not fit in a
            // short.
            return new Vec2i16(System.Math.Abs(x), System.Math.Abs(y));
        }

        public FVector2 ToFVector2()
        {
            return new FVector2((long)x, (long)y);
        }

        public int SqrMagnitude()
        {
            return x * x + y * y;
        }

        public static int SqrDistance(Vec2i16 a, Vec2i16 b)
        {
            // The differences are taken in int, so subtracting two shorts cannot wrap before
            // squaring.
            int dx = a.x - b.x;
            int dy = a.y - b.y;
            return dx * dx + dy * dy;
        }

        public static Vec2i16 operator +(Vec2i16 a, Vec2i16 b) { return new Vec2i16(a.x + b.x, a.y + b.y); }
        public static Vec2i16 operator -(Vec2i16 a, Vec2i16 b) { return new Vec2i16(a.x - b.x, a.y - b.y); }
        public static Vec2i16 operator +(Vec2i16 a, int b) { return new Vec2i16(a.x + b, a.y + b); }
        public static Vec2i16 operator -(Vec2i16 a, int b) { return new Vec2i16(a.x - b, a.y - b); }
        public static Vec2i16 operator *(Vec2i16 a, int b) { return new Vec2i16(a.x * b, a.y * b); }
        /// <summary>Integer division of both coordinates, truncated toward zero.</summary>
        public static Vec2i16 operator /(Vec2i16 a, int b) { return new Vec2i16(a.x / b, a.y / b); }

        public static bool operator ==(Vec2i16 a, Vec2i16 b) { return a.x == b.x && a.y == b.y; }
        public static bool operator !=(Vec2i16 a, Vec2i16 b) { return !(a == b); }
        /// <summary>
        /// Because each test is an OR over the two axes, &lt; and &gt;= are not opposites. For a =
        /// (1, 5) and b = (2, 3), both a &lt; b and a &gt;= b are true.
        /// </summary>
        public static bool operator <(Vec2i16 a, Vec2i16 b) { return a.x < b.x || a.y < b.y; }
        public static bool operator >(Vec2i16 a, Vec2i16 b) { return a.x > b.x || a.y > b.y; }
        public static bool operator <=(Vec2i16 a, Vec2i16 b) { return a.x <= b.x || a.y <= b.y; }
        public static bool operator >=(Vec2i16 a, Vec2i16 b) { return a.x >= b.x || a.y >= b.y; }

        public bool Equals(Vec2i16 other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Vec2i16 && this == (Vec2i16)obj;
        }

        public override int GetHashCode()
        {
            // x's bits go to the high half and y's zero-extended bits to the low half, so distinct
            // pairs hash differently; (1, -1) gives 0x1FFFF.
            return (x << 16) ^ (ushort)y;
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ")";
        }

        public void Save(BinaryWriter writer)
        {
            writer.Write(x);
            writer.Write(y);
        }

        public void Load(BinaryReader reader)
        {
            x = reader.ReadInt16();
            y = reader.ReadInt16();
        }

        sealed class ComparerImpl : IEqualityComparer<Vec2i16>
        {
            /// <summary>
            /// One shared instance serves every caller, and it holds no state.
            /// </summary>
            public static readonly ComparerImpl sInstance = new ComparerImpl();

            public bool Equals(Vec2i16 a, Vec2i16 b)
            {
                return a == b;
            }

            public int GetHashCode(Vec2i16 v)
            {
                return v.GetHashCode();
            }
        }
    }
}
