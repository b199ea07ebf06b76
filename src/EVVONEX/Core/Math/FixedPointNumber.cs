using System;
using System.Globalization;
using System.IO;

namespace EVVONEX.Core.Math
{
    /// <summary>
    /// A deterministic fixed-point number: a 64-bit raw value with 16 fractional bits. All
    /// arithmetic is integer arithmetic, so the sims give the same result on every machine.
    /// Sums, products and quotients saturate at MinValue/MaxValue instead of wrapping.
    /// </summary>
    public struct FixedPointNumber : IStreamSerializable, IComparable<FixedPointNumber>, IEquatable<FixedPointNumber>
    {
        const int cFractionalBits = 16;
        const long cOneRaw = 1L << cFractionalBits;
        const long cFractionMask = cOneRaw - 1;
        const long cTicksPerSecond = TimeSpan.TicksPerSecond;

        // pi/2, pi and 2*pi rounded to 48 fractional bits.
        const long cHalfPiQ48 = 442139859501778;
        const long cPiQ48 = 884279719003555;
        const long cTwoPiQ48 = 1768559438007110;

        long mRawValue;

        FixedPointNumber(long rawValue)
        {
            mRawValue = rawValue;
        }

        #region Constants
        public static FixedPointNumber Zero { get { return new FixedPointNumber(0); } }
        public static FixedPointNumber One { get { return new FixedPointNumber(cOneRaw); } }
        public static FixedPointNumber NegativeOne { get { return new FixedPointNumber(-cOneRaw); } }
        public static FixedPointNumber OneHalf { get { return new FixedPointNumber(cOneRaw / 2); } }
        public static FixedPointNumber OneQuarter { get { return new FixedPointNumber(cOneRaw / 4); } }
        /// <summary>One tenth, rounded to the nearest raw step.</summary>
        public static FixedPointNumber OneTenth { get { return new FixedPointNumber((cOneRaw + 5) / 10); } }
        public static FixedPointNumber Two { get { return new FixedPointNumber(2 * cOneRaw); } }
        public static FixedPointNumber Four { get { return new FixedPointNumber(4 * cOneRaw); } }
        public static FixedPointNumber Five { get { return new FixedPointNumber(5 * cOneRaw); } }
        public static FixedPointNumber Ten { get { return new FixedPointNumber(10 * cOneRaw); } }
        public static FixedPointNumber Fifteen { get { return new FixedPointNumber(15 * cOneRaw); } }
        public static FixedPointNumber Sixty { get { return new FixedPointNumber(60 * cOneRaw); } }
        public static FixedPointNumber OneHundred { get { return new FixedPointNumber(100 * cOneRaw); } }
        public static FixedPointNumber MinValue { get { return new FixedPointNumber(long.MinValue); } }
        public static FixedPointNumber MaxValue { get { return new FixedPointNumber(long.MaxValue); } }
        #endregion

        #region Creation and conversion
        /// <summary>The whole number value.</summary>
        public static FixedPointNumber Create(long value)
        {
            return new FixedPointNumber(Saturate((Int128)value << cFractionalBits));
        }

        /// <summary>The nearest fixed-point value to a float (data constants only).</summary>
        public static FixedPointNumber Create(float value)
        {
            return FromDouble(value);
        }

        /// <summary>The nearest fixed-point value to a double (data constants only).</summary>
        public static FixedPointNumber Create(double value)
        {
            return FromDouble(value);
        }

        static FixedPointNumber FromDouble(double value)
        {
            // Scaling by a power of two is exact; only the final rounding converts.
            double scaled = System.Math.Round(value * cOneRaw, MidpointRounding.AwayFromZero);
            if (double.IsNaN(scaled))
                return Zero;
            if (scaled >= long.MaxValue)
                return MaxValue;
            if (scaled <= long.MinValue)
                return MinValue;
            return new FixedPointNumber((long)scaled);
        }

        public static implicit operator FixedPointNumber(int value)
        {
            return new FixedPointNumber((long)value << cFractionalBits);
        }

        public static explicit operator FixedPointNumber(long value)
        {
            return Create(value);
        }

        public static explicit operator FixedPointNumber(double value)
        {
            return FromDouble(value);
        }

        /// <summary>Truncates toward zero, as a cast of a float does.</summary>
        public static explicit operator int(FixedPointNumber value)
        {
            return value.ToInt();
        }

        public static explicit operator double(FixedPointNumber value)
        {
            return value.ToDouble();
        }

        /// <summary>The whole part, truncated toward zero and held to the int range.</summary>
        public int ToInt()
        {
            return (int)System.Math.Clamp(AsWholeValue, int.MinValue, int.MaxValue);
        }

        /// <summary>The whole part, truncated toward zero.</summary>
        public long AsWholeValue { get { return mRawValue / cOneRaw; } }

        public float ToFloat()
        {
            return (float)ToDouble();
        }

        public double ToDouble()
        {
            return (double)mRawValue / cOneRaw;
        }

        /// <summary>This many seconds as a TimeSpan, truncated to whole ticks.</summary>
        public TimeSpan ToTimeSpan()
        {
            return TimeSpan.FromTicks(Saturate((Int128)mRawValue * cTicksPerSecond / cOneRaw));
        }

        /// <summary>The seconds of a TimeSpan, truncated to the raw step.</summary>
        internal static FixedPointNumber FromTimeSpan(TimeSpan span)
        {
            Int128 raw = ((Int128)span.Ticks << cFractionalBits) / cTicksPerSecond;
            return new FixedPointNumber(Saturate(raw));
        }

        /// <summary>
        /// Parses an invariant decimal string ("-12.375") without going through a float.
        /// </summary>
        public static bool TryParse(string text, out FixedPointNumber result)
        {
            result = Zero;
            if (string.IsNullOrEmpty(text))
                return false;
            string s = text.Trim();
            int pos = 0;
            bool negative = false;
            if (pos < s.Length && (s[pos] == '-' || s[pos] == '+'))
            {
                negative = s[pos] == '-';
                pos++;
            }
            Int128 whole = 0;
            Int128 fraction = 0;
            Int128 scale = 1;
            int digits = 0;
            for (; pos < s.Length && char.IsDigit(s[pos]); pos++, digits++)
            {
                whole = whole * 10 + (s[pos] - '0');
                if (whole > long.MaxValue)
                    return false;
            }
            if (pos < s.Length && s[pos] == '.')
            {
                for (pos++; pos < s.Length && char.IsDigit(s[pos]); pos++, digits++)
                {
                    // Digits past the 18th cannot change the 16-bit fraction.
                    if (scale < 1000000000000000000L)
                    {
                        fraction = fraction * 10 + (s[pos] - '0');
                        scale *= 10;
                    }
                }
            }
            if (digits == 0 || pos != s.Length)
                return false;
            Int128 raw = (whole << cFractionalBits) + ((fraction << cFractionalBits) + scale / 2) / scale;
            result = new FixedPointNumber(Saturate(negative ? -raw : raw));
            return true;
        }
        #endregion

        #region Queries
        public bool IsZero { get { return mRawValue == 0; } }
        public bool IsNotZero { get { return mRawValue != 0; } }
        public bool IsGreaterThanZero { get { return mRawValue > 0; } }
        /// <summary>Zero or more; the data uses -1 for "not set", so 0 counts as a set value.</summary>
        public bool IsPositive { get { return mRawValue >= 0; } }
        public bool IsNegative { get { return mRawValue < 0; } }
        #endregion

        #region Rounding
        public static FixedPointNumber Floor(FixedPointNumber value)
        {
            return new FixedPointNumber(value.mRawValue & ~cFractionMask);
        }

        public static int FloorToInt(FixedPointNumber value)
        {
            return (int)System.Math.Clamp(value.mRawValue >> cFractionalBits, int.MinValue, int.MaxValue);
        }

        public static int CeilToInt(FixedPointNumber value)
        {
            return (int)System.Math.Clamp((long)(((Int128)value.mRawValue + cFractionMask) >> cFractionalBits), int.MinValue, int.MaxValue);
        }
        #endregion

        #region Math
        public static FixedPointNumber Min(FixedPointNumber a, FixedPointNumber b)
        {
            return a.mRawValue <= b.mRawValue ? a : b;
        }

        public static FixedPointNumber Max(FixedPointNumber a, FixedPointNumber b)
        {
            return a.mRawValue >= b.mRawValue ? a : b;
        }

        public static FixedPointNumber Clamp(FixedPointNumber value, FixedPointNumber min, FixedPointNumber max)
        {
            return value < min ? min : (value > max ? max : value);
        }

        /// <summary>a at t = 0, b at t = 1; t is not clamped.</summary>
        public static FixedPointNumber Lerp(FixedPointNumber a, FixedPointNumber b, FixedPointNumber t)
        {
            return a + (b - a) * t;
        }

        /// <summary>Square root, rounded down to the raw step; zero for negative values.</summary>
        public FixedPointNumber Sqrt()
        {
            if (mRawValue <= 0)
                return Zero;
            // sqrt(raw / 2^16) * 2^16 == sqrt(raw * 2^16)
            UInt128 n = (UInt128)(ulong)mRawValue << cFractionalBits;
            UInt128 root = 0;
            UInt128 bit = (UInt128)1 << 126;
            while (bit > n)
                bit >>= 2;
            while (bit != 0)
            {
                if (n >= root + bit)
                {
                    n -= root + bit;
                    root = (root >> 1) + bit;
                }
                else
                {
                    root >>= 1;
                }
                bit >>= 2;
            }
            return new FixedPointNumber((long)root);
        }

        /// <summary>Sine of an angle in radians.</summary>
        public static FixedPointNumber Sin(FixedPointNumber radians)
        {
            return SinQ48((Int128)radians.mRawValue << 32);
        }

        /// <summary>Cosine of an angle in radians.</summary>
        public static FixedPointNumber Cos(FixedPointNumber radians)
        {
            // cos(a) = sin(pi/2 - a), with a reduced first so the difference stays small.
            return SinQ48(cHalfPiQ48 - (((Int128)radians.mRawValue << 32) % cTwoPiQ48));
        }

        /// <summary>Sine of an angle given with 48 fractional bits.</summary>
        static FixedPointNumber SinQ48(Int128 angle)
        {
            // Reduce with 2*pi held to 48 fractional bits, so whole-number angles in the
            // thousands still land within a step of the true angle; then fold into
            // [-pi/2, pi/2], where the series is accurate.
            Int128 x = angle % cTwoPiQ48;
            if (x > cPiQ48)
                x -= cTwoPiQ48;
            else if (x < -cPiQ48)
                x += cTwoPiQ48;
            if (x > cHalfPiQ48)
                x = cPiQ48 - x;
            else if (x < -cHalfPiQ48)
                x = -cPiQ48 - x;
            // Taylor series to x^13, evaluated in 32 fractional bits.
            Int128 x32 = x >> 16;
            Int128 x2 = (x32 * x32) >> 32;
            Int128 term = x32;
            Int128 sum = x32;
            for (int k = 2; k <= 12; k += 2)
            {
                term = -((term * x2) >> 32) / (k * (k + 1));
                sum += term;
            }
            return new FixedPointNumber((long)((sum + (1 << 15)) >> 16));
        }

        static long Saturate(Int128 raw)
        {
            if (raw > long.MaxValue)
                return long.MaxValue;
            if (raw < long.MinValue)
                return long.MinValue;
            return (long)raw;
        }
        #endregion

        #region Operators
        public static FixedPointNumber operator +(FixedPointNumber a, FixedPointNumber b)
        {
            return new FixedPointNumber(Saturate((Int128)a.mRawValue + b.mRawValue));
        }

        public static FixedPointNumber operator -(FixedPointNumber a, FixedPointNumber b)
        {
            return new FixedPointNumber(Saturate((Int128)a.mRawValue - b.mRawValue));
        }

        public static FixedPointNumber operator -(FixedPointNumber a)
        {
            return new FixedPointNumber(Saturate(-(Int128)a.mRawValue));
        }

        /// <summary>Product, rounded toward negative infinity to the raw step.</summary>
        public static FixedPointNumber operator *(FixedPointNumber a, FixedPointNumber b)
        {
            return new FixedPointNumber(Saturate(((Int128)a.mRawValue * b.mRawValue) >> cFractionalBits));
        }

        public static FixedPointNumber operator *(FixedPointNumber a, int b)
        {
            return new FixedPointNumber(Saturate((Int128)a.mRawValue * b));
        }

        public static FixedPointNumber operator *(FixedPointNumber a, long b)
        {
            return new FixedPointNumber(Saturate((Int128)a.mRawValue * b));
        }

        /// <summary>
        /// Quotient, truncated toward zero. Dividing by zero gives MaxValue or MinValue by the
        /// dividend's sign (zero for 0/0), so a sim never throws on it.
        /// </summary>
        public static FixedPointNumber operator /(FixedPointNumber a, FixedPointNumber b)
        {
            if (b.mRawValue == 0)
                return DivideByZero(a);
            return new FixedPointNumber(Saturate(((Int128)a.mRawValue << cFractionalBits) / b.mRawValue));
        }

        public static FixedPointNumber operator /(FixedPointNumber a, int b)
        {
            if (b == 0)
                return DivideByZero(a);
            return new FixedPointNumber(Saturate((Int128)a.mRawValue / b));
        }

        static FixedPointNumber DivideByZero(FixedPointNumber a)
        {
            return a.mRawValue == 0 ? Zero : (a.mRawValue > 0 ? MaxValue : MinValue);
        }

        public static bool operator ==(FixedPointNumber a, FixedPointNumber b) { return a.mRawValue == b.mRawValue; }
        public static bool operator !=(FixedPointNumber a, FixedPointNumber b) { return a.mRawValue != b.mRawValue; }
        public static bool operator <(FixedPointNumber a, FixedPointNumber b) { return a.mRawValue < b.mRawValue; }
        public static bool operator >(FixedPointNumber a, FixedPointNumber b) { return a.mRawValue > b.mRawValue; }
        public static bool operator <=(FixedPointNumber a, FixedPointNumber b) { return a.mRawValue <= b.mRawValue; }
        public static bool operator >=(FixedPointNumber a, FixedPointNumber b) { return a.mRawValue >= b.mRawValue; }
        public static bool operator >(long a, FixedPointNumber b) { return (FixedPointNumber)a > b; }
        public static bool operator <(long a, FixedPointNumber b) { return (FixedPointNumber)a < b; }

        // Int overloads beside the long ones: without them an int operand fits both the long
        // overload and the FixedPointNumber one through the implicit conversion, and is ambiguous.
        public static bool operator >(int a, FixedPointNumber b) { return (FixedPointNumber)a > b; }
        public static bool operator <(int a, FixedPointNumber b) { return (FixedPointNumber)a < b; }

        public static FixedPointNumber operator +(long a, FixedPointNumber b) { return (FixedPointNumber)a + b; }
        public static FixedPointNumber operator +(int a, FixedPointNumber b) { return (FixedPointNumber)a + b; }
        public static FixedPointNumber operator -(FixedPointNumber a, long b) { return a - (FixedPointNumber)b; }
        public static FixedPointNumber operator -(FixedPointNumber a, int b) { return a - (FixedPointNumber)b; }
        public static FixedPointNumber operator /(long a, FixedPointNumber b) { return (FixedPointNumber)a / b; }
        public static FixedPointNumber operator /(int a, FixedPointNumber b) { return (FixedPointNumber)a / b; }

        /// <summary>Quotient by a whole number, truncated toward zero; by zero as operator /.</summary>
        public static FixedPointNumber operator /(FixedPointNumber a, long b)
        {
            if (b == 0)
                return DivideByZero(a);
            return new FixedPointNumber(Saturate((Int128)a.mRawValue / b));
        }
        #endregion

        public int CompareTo(FixedPointNumber other)
        {
            return mRawValue.CompareTo(other.mRawValue);
        }

        public bool Equals(FixedPointNumber other)
        {
            return mRawValue == other.mRawValue;
        }

        public override bool Equals(object obj)
        {
            return obj is FixedPointNumber && Equals((FixedPointNumber)obj);
        }

        public override int GetHashCode()
        {
            return mRawValue.GetHashCode();
        }

        public override string ToString()
        {
            return ToDouble().ToString("0.####", CultureInfo.InvariantCulture);
        }

        /// <summary>The value in a numeric format ("N0": whole, with group separators).</summary>
        public string ToString(string format)
        {
            return ToDouble().ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>Writes the raw value.</summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write(mRawValue);
        }

        public void Load(BinaryReader reader)
        {
            mRawValue = reader.ReadInt64();
        }
    }
}
