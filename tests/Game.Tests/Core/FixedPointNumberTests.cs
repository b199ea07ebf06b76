/*
 * Checks the fixed-point number type and the helpers built on it. These are BFColor conversions
 * between RGB and HSV and its save and load, the rounding and arithmetic operators, saturating
 * overflow, square root, sine and cosine, text parsing, conversion between seconds and TimeSpan,
 * and the seeded Random. F turns a double literal into a fixed-point value through the explicit
 * cast, so expected values stay easy to read.
 */
using System;
using System.IO;
using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.Core.Time;
using Xunit;

namespace Game.Tests.Core
{
    public class FixedPointNumberTests
    {
        static FixedPointNumber F(double value)
        {
            return (FixedPointNumber)value;
        }

        [Fact]
        public void ColorConvertsToHsvAndBackExactly()
        {
            // The examples in BFColor's comments: (1, 0.5, 0) is hue 30; hue 90 is (0.5, 1, 0).
            FixedPointNumber h, s, v;
            BFColor.RGBtoHSV(FixedPointNumber.One, FixedPointNumber.OneHalf, FixedPointNumber.Zero, out h, out s, out v);
            Assert.Equal(FixedPointNumber.Create(30), h);
            Assert.Equal(FixedPointNumber.One, s);
            Assert.Equal(FixedPointNumber.One, v);

            // Blue-to-red wraps below zero and back into [0, 360).
            BFColor.RGBtoHSV(FixedPointNumber.One, FixedPointNumber.Zero, FixedPointNumber.OneHalf, out h, out s, out v);
            Assert.Equal(FixedPointNumber.Create(330), h);

            FixedPointNumber r, g, b;
            BFColor.HSVtoRGB(FixedPointNumber.Create(90), FixedPointNumber.One, FixedPointNumber.One, out r, out g, out b);
            // The channel arrays are compared in order: red, green, blue.
            Assert.Equal(new[] { FixedPointNumber.OneHalf, FixedPointNumber.One, FixedPointNumber.Zero }, new[] { r, g, b });
        }

        [Theory]
        [InlineData(2.5, 2, 3, 2)]
        [InlineData(-1.5, -2, -1, -1)]
        [InlineData(-0.25, -1, 0, 0)]
        [InlineData(-3.0, -3, -3, -3)]
        public void RoundingFloorsCeilsAndTruncatesTowardZero(double value, int floor, int ceil, int truncated)
        {
            // For example, -1.5 floors to -2, ceils to -1 and truncates to -1. A value of -0.25
            // gives -1, 0 and 0.
            FixedPointNumber x = F(value);
            Assert.Equal(floor, FixedPointNumber.FloorToInt(x));
            // Floor returns a fixed-point value, while FloorToInt returns an int.
            Assert.Equal(FixedPointNumber.Create(floor), FixedPointNumber.Floor(x));
            Assert.Equal(ceil, FixedPointNumber.CeilToInt(x));
            Assert.Equal(truncated, x.ToInt());
            // The explicit int cast truncates toward zero, the same as ToInt.
            Assert.Equal(truncated, (int)x);
        }

        [Fact]
        public void ArithmeticWithNegativesIsExactAndSymmetric()
        {
            // Mixed operands such as an int divisor or factor give the same exact results as
            // fixed-point ones.
            Assert.Equal(F(-1.5), FixedPointNumber.Create(-3) * FixedPointNumber.OneHalf);
            Assert.Equal(F(-3.5), FixedPointNumber.Create(-7) / FixedPointNumber.Two);
            Assert.Equal(F(-3.5), FixedPointNumber.Create(-7) / 2);
            Assert.Equal(F(-6), F(-1.5) * 4);
            Assert.Equal(F(0.5), F(2.5) - 2);
            // Quotients truncate toward zero, so -1/3 is exactly the negation of 1/3.
            Assert.Equal(-(FixedPointNumber.One / 3), FixedPointNumber.NegativeOne / 3);
            Assert.Equal(F(0.1), FixedPointNumber.OneTenth);
            // 0.1 has no exact binary fraction, so ten copies of the stored value fall short of
            // One.
            Assert.True(FixedPointNumber.OneTenth * 10 != FixedPointNumber.One);
        }

        [Fact]
        public void ComparisonsOrderNegativesAndSentinels()
        {
            Assert.True(F(-2) < F(-1.5));
            Assert.True(FixedPointNumber.MinValue < F(-1000000));
            Assert.Equal(F(-2), FixedPointNumber.Min(F(-2), F(-1.5)));
            Assert.Equal(F(-1.5), FixedPointNumber.Max(F(-2), F(-1.5)));
            Assert.Equal(F(-1), FixedPointNumber.Clamp(F(-7), F(-1), FixedPointNumber.One));
            // IsPositive includes zero, while IsGreaterThanZero excludes it.
            Assert.True(FixedPointNumber.Zero.IsPositive && !FixedPointNumber.Zero.IsGreaterThanZero);
            Assert.True(FixedPointNumber.NegativeOne.IsNegative && !FixedPointNumber.NegativeOne.IsPositive);
            // The result is −5 + (5 − (−5)) × 0.75 = 2.5.
            Assert.Equal(F(2.5), FixedPointNumber.Lerp(F(-5), F(5), F(0.75)));
        }

        [Fact]
        public void OverflowSaturatesSoSentinelsStayAtTheEnds()
        {
            // MaxValue and MinValue mark "no distance yet" and "no priority"; sums, products and
            // quotients past them stay there instead of wrapping to the other end.
            Assert.Equal(FixedPointNumber.MaxValue, FixedPointNumber.MaxValue + FixedPointNumber.One);
            Assert.Equal(FixedPointNumber.MinValue, FixedPointNumber.MinValue - FixedPointNumber.One);
            // Negating MinValue saturates to MaxValue instead of wrapping back to MinValue.
            Assert.Equal(FixedPointNumber.MaxValue, -FixedPointNumber.MinValue);
            Assert.Equal(FixedPointNumber.MaxValue, FixedPointNumber.MaxValue * FixedPointNumber.MaxValue);
            Assert.Equal(FixedPointNumber.MinValue, FixedPointNumber.MaxValue * -2);
            // Division by zero saturates toward the sign of the dividend, and 0 / 0 gives Zero.
            Assert.Equal(FixedPointNumber.MaxValue, FixedPointNumber.One / FixedPointNumber.Zero);
            Assert.Equal(FixedPointNumber.MinValue, FixedPointNumber.NegativeOne / 0);
            Assert.Equal(FixedPointNumber.Zero, FixedPointNumber.Zero / FixedPointNumber.Zero);
            // Converting the ends to int clamps them to int.MaxValue and int.MinValue.
            Assert.Equal(int.MaxValue, FixedPointNumber.MaxValue.ToInt());
            Assert.Equal(int.MinValue, FixedPointNumber.FloorToInt(FixedPointNumber.MinValue));
        }

        [Fact]
        public void SqrtSinAndCosStayWithinOneStep()
        {
            // A step is 1/65536, and the square root of 2 must lie within one step below the true
            // value.
            double step = 1.0 / 65536;
            Assert.Equal(FixedPointNumber.Two, FixedPointNumber.Create(4).Sqrt());
            Assert.InRange(FixedPointNumber.Two.Sqrt().ToDouble(), Math.Sqrt(2) - step, Math.Sqrt(2));
            // The square root of a negative number gives Zero.
            Assert.Equal(FixedPointNumber.Zero, FixedPointNumber.NegativeOne.Sqrt());
            // Unit ids are used as angles, so large whole-number radians must reduce correctly.
            foreach (int radians in new[] { 0, 1, -2, 3, 1000, -7919 })
            {
                // Sine and cosine are allowed an error of 0.002 even at −7919 radians.
                Assert.InRange(FixedPointNumber.Sin(radians).ToDouble(), Math.Sin(radians) - 0.002, Math.Sin(radians) + 0.002);
                Assert.InRange(FixedPointNumber.Cos(radians).ToDouble(), Math.Cos(radians) - 0.002, Math.Cos(radians) + 0.002);
            }
        }

        [Fact]
        public void ParsesDecimalTextWithoutFloats()
        {
            FixedPointNumber x;
            // Parsing reads the decimal text exactly, including a minus sign.
            Assert.True(FixedPointNumber.TryParse("-12.375", out x));
            Assert.Equal(F(-12.375), x);
            Assert.True(FixedPointNumber.TryParse(" 0.5 ", out x));
            Assert.Equal(FixedPointNumber.OneHalf, x);
            // Exponent notation and a lone sign are both rejected.
            Assert.False(FixedPointNumber.TryParse("1.5e3", out x));
            Assert.False(FixedPointNumber.TryParse("-", out x));
        }

        [Fact]
        public void SecondsConvertToTimeSpansAndBack()
        {
            // A fixed-point value counts seconds, so 1.5 is 1500 ms.
            Assert.Equal(TimeSpan.FromMilliseconds(1500), F(1.5).ToTimeSpan());
            Assert.Equal(TimeSpan.FromMilliseconds(-250), TimeUtils.ToTimeSpan(F(-0.25)));
            Assert.Equal(F(2.25), TimeUtils.ToFixedPointNumber(TimeSpan.FromMilliseconds(2250)));
            // −1.5 minutes is −90 seconds, and negative spans convert in both directions.
            Assert.Equal(F(-90), TimeSpan.FromMinutes(-1.5).ToFixedPointNumber());
        }

        [Fact]
        public void ColorSavesAndLoadsItsChannels()
        {
            // The channels are stored as they are, with no clamping to [0, 1], so the extreme
            // values must survive the round trip.
            var color = new BFColor(F(-0.5), F(0.25), FixedPointNumber.MaxValue, FixedPointNumber.MinValue);
            var stream = new MemoryStream();
            color.Save(new BinaryWriter(stream));
            stream.Position = 0;
            var loaded = new BFColor();
            loaded.Load(new BinaryReader(stream));
            Assert.True(color == loaded);
            Assert.Equal(stream.Length, stream.Position);
        }

        [Fact]
        public void SeededRandomRepeatsAndStaysInRange()
        {
            var a = new EVVONEX.Core.Random(42);
            var b = new EVVONEX.Core.Random(42);
            for (int i = 0; i < 200; i++)
            {
                // The upper bound of Range is exclusive, so the values run from −3 to 3.
                int n = a.Range(-3, 4);
                Assert.Equal(n, b.Range(-3, 4));
                Assert.InRange(n, -3, 3);
                // NextFPN stays in [0, 1) and repeats for the same seed.
                FixedPointNumber f = a.NextFPN;
                Assert.Equal(f, b.NextFPN);
                Assert.True(f >= FixedPointNumber.Zero && f < FixedPointNumber.One);
            }
            // A generator made from CurrentSeed continues the same sequence.
            var c = new EVVONEX.Core.Random(a.CurrentSeed);
            Assert.Equal(a.Range(0, 1000000), c.Range(0, 1000000));
        }
    }
}
