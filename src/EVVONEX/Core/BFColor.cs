using System;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using EVVONEX.Core.Math;

namespace EVVONEX.Core
{
    /// <summary>
    /// Colors are a EVVONEX specific data type due to the Determinism requirements and are a client-server sim safe subset of UnityEngine.Color.
    /// The primary purpose for Colors is to enable simple UX updates.
    /// </summary>
    [SuppressMessage("ReSharper", "IdentifierTypo")]//r g b
    [SuppressMessage("Style", "IDE1006:Naming Styles")]
    public struct BFColor : IStreamSerializable
    {
        /// <summary>
        /// Alpha channel, used for alpha blending. Limited to the range of [0,1]
        /// </summary>
        public FixedPointNumber a;
        /// <summary>
        /// Blue channel. Limited to the range of [0,1]
        /// </summary>
        public FixedPointNumber b;
        /// <summary>
        /// Green channel. Limited to the range of [0,1]
        /// </summary>
        public FixedPointNumber g;
        /// <summary>
        /// Red channel. Limited to the range of [0,1]
        /// </summary>
        public FixedPointNumber r;

        /// <summary>
        /// Initialize a BFColor in RGB, with a=1
        /// </summary>
        public BFColor(FixedPointNumber initR, FixedPointNumber initG, FixedPointNumber initB) : this(initR, initG, initB, FixedPointNumber.One)
        {
        }

        /// <summary>
        /// Initialize a BFColor in RGBA
        /// </summary>
        public BFColor(FixedPointNumber initR, FixedPointNumber initG, FixedPointNumber initB, FixedPointNumber initA)
        {
            r = initR;
            g = initG;
            b = initB;
            a = initA;
        }

        /// <summary>
        /// Initialize a BFColor in RGBA
        /// </summary>
        public BFColor(double initR, double initG, double initB, double initA) : this((FixedPointNumber)initR, (FixedPointNumber)initG, (FixedPointNumber)initB, (FixedPointNumber)initA)
        {
        }

        /// <summary>
        /// Solid white. 
        /// </summary>
        public static BFColor white
        {
            get
            {
                return new BFColor(FixedPointNumber.One, FixedPointNumber.One, FixedPointNumber.One);
            }
        }

        /// <summary>
        /// Solid black. 
        /// </summary>
        public static BFColor black
        {
            get
            {
                return new BFColor(FixedPointNumber.Zero, FixedPointNumber.Zero, FixedPointNumber.Zero); ;
            }
        }

        /// <summary>
        /// Solid red. 
        /// </summary>
        public static BFColor red
        {
            get
            {
                return new BFColor(FixedPointNumber.One, FixedPointNumber.Zero, FixedPointNumber.Zero);
            }
        }

        /// <summary>
        /// Solid green. 
        /// </summary>
        public static BFColor green
        {
            get
            {
                return new BFColor(FixedPointNumber.Zero, FixedPointNumber.One, FixedPointNumber.Zero);
            }
        }

        /// <summary>
        /// Solid blue. 
        /// </summary>
        public static BFColor blue
        {
            get
            {
                return new BFColor(FixedPointNumber.Zero, FixedPointNumber.Zero, FixedPointNumber.One);
            }
        }

        /// <summary>
        /// Solid cyan. 
        /// </summary>
        public static BFColor cyan
        {
            get
            {
                return new BFColor(FixedPointNumber.Zero, FixedPointNumber.One, FixedPointNumber.One);
            }
        }

        /// <summary>
        /// Solid gray. 
        /// </summary>
        public static BFColor gray
        {
            get
            {
                return new BFColor(FixedPointNumber.OneHalf, FixedPointNumber.OneHalf, FixedPointNumber.OneHalf);
            }
        }

        /// <summary>
        /// Solid magenta. 
        /// </summary>
        public static BFColor magenta
        {
            get
            {
                return new BFColor(FixedPointNumber.One, FixedPointNumber.Zero, FixedPointNumber.One);
            }
        }

        /// <summary>
        /// Solid yellow. 
        /// </summary>
        public static BFColor yellow
        {
            get
            {
                // Fixed values, not pure RGB yellow; they match the UnityEngine.Color.yellow
                // components.
                return new BFColor(FixedPointNumber.One, (FixedPointNumber)0.92, (FixedPointNumber)0.16);
            }
        }

        private static FixedPointNumber NegativeOne
        {
            get
            {
                return FixedPointNumber.NegativeOne;
            }
        }

        private static FixedPointNumber Zero
        {
            get
            {
                return FixedPointNumber.Zero;
            }
        }

        private static FixedPointNumber One
        {
            get
            {
                return FixedPointNumber.One;
            }
        }

        private static FixedPointNumber Two
        {
            get
            {
                return FixedPointNumber.Two;
            }
        }

        private static FixedPointNumber Four
        {
            get
            {
                return FixedPointNumber.Four;
            }
        }

        private static FixedPointNumber Sixty
        {
            get
            {
                return FixedPointNumber.Sixty;
            }
        }

        private static FixedPointNumber ThreeSixty
        {
            get
            {
                // Built by cast because no 360 constant is used from FixedPointNumber.
                return (FixedPointNumber)360;
            }
        }

        /// <summary>
        /// Converts an RGB color to an HSV color
        /// </summary>
        /// <param name="r">The red [0,1]</param>
        /// <param name="g">The green [0,1]</param>
        /// <param name="b">The blue [0,1]</param>
        /// <param name="h">The out hue [0,360]</param>
        /// <param name="s">The out saturation [0,1]</param>
        /// <param name="v">The out value [0,1]</param>
        public static void RGBtoHSV(FixedPointNumber r, FixedPointNumber g, FixedPointNumber b, out FixedPointNumber h, out FixedPointNumber s, out FixedPointNumber v)
        {
            FixedPointNumber min = FixedPointNumber.Min(r, FixedPointNumber.Min(g, b));
            FixedPointNumber max = FixedPointNumber.Max(r, FixedPointNumber.Max(g, b));
            v = max;

            FixedPointNumber delta = max - min;

            // Gray, including black: hue and saturation are both 0.
            if (delta == Zero)
            {
                h = s = Zero;
            }
            else
            {
                // Since delta > 0 implies max > 0 for inputs in [0,1], the -1 hue branch is
                // reached only with negative inputs.
                if (max != Zero)
                {
                    s = delta / max;
                }
                else
                {
                    s = Zero;
                    h = NegativeOne;
                    return;
                }

                // Sector offsets are 0, 2 and 4 (times 60 degrees) for red, green and blue.
                // Example: (1,0.5,0) gives h=0.5, which becomes 30.
                if (r == max)
                {
                    h = (g - b) / delta;
                }
                else if (g == max)
                {
                    h = Two + (b - r) / delta;
                }
                else
                {
                    h = Four + (r - g) / delta;
                }

                h *= Sixty;
                // Only the red sector can go negative; wrapping keeps hue in [0,360).
                if (h < Zero)
                {
                    h += ThreeSixty;
                }
            }
        }

        /// <summary>
        /// Converts an HSV color to an RGB color 
        /// </summary>
        /// <param name="h">The hue [0,360]</param>
        /// <param name="s">The saturation [0,1]</param>
        /// <param name="v">The value [0,1]</param>
        /// <param name="r">The out red [0,1]</param>
        /// <param name="g">The out green [0,1]</param>
        /// <param name="b">The out blue [0,1]</param>
        public static void HSVtoRGB(FixedPointNumber h, FixedPointNumber s, FixedPointNumber v, out FixedPointNumber r, out FixedPointNumber g, out FixedPointNumber b)
        {
            if (s == Zero)
            {
                r = g = b = v;
            }
            else
            {
                h /= Sixty;			// sector 0 to 5
                // h=360 gives i=6, which falls to the default (sector 5) branch with f=0, so it
                // gives (v, p, v) instead of pure red.
                int i = FixedPointNumber.FloorToInt(h);
                FixedPointNumber f = h - i;			// fractional part of h
                FixedPointNumber p = v * (FixedPointNumber.One - s);
                // Example: h=90, s=1, v=1 gives i=1 and f=0.5, so q=0.5 and the result is
                // (0.5,1,0).
                FixedPointNumber q = v * (FixedPointNumber.One - s * f);
                FixedPointNumber t = v * (FixedPointNumber.One - s * (FixedPointNumber.One - f));

                switch (i)
                {
                    case 0:
                        r = v;
                        g = t;
                        b = p;
                        break;
                    case 1:
                        r = q;
                        g = v;
                        b = p;
                        break;
                    case 2:
                        r = p;
                        g = v;
                        b = t;
                        break;
                    case 3:
                        r = p;
                        g = q;
                        b = v;
                        break;
                    case 4:
                        r = t;
                        g = p;
                        b = v;
                        break;
                    default:		// case 5:
                        r = v;
                        g = p;
                        b = q;
                        break;
                }
            }
        }

        /// <summary>
        /// Overloads ==, returning true if RGBA values are equal, and false if not.
        /// </summary>
        public static bool operator ==(BFColor c1, BFColor c2)
        {
            return c1.r == c2.r && c1.g == c2.g && c1.b == c2.b && c1.a == c2.a;
        }

        /// <summary>
        /// Overloads !=, returning true if RGBA values are not equal, and false if they are.
        /// </summary>
        public static bool operator !=(BFColor c1, BFColor c2)
        {
            return c1.r != c2.r || c1.g != c2.g || c1.b != c2.b || c1.a != c2.a;
        }

        /// <summary>
        /// Overrides Object.Equals(obj), returning true if RGBA values are equal, and false if not.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is BFColor)
            {
                BFColor colObj = (BFColor)obj;

                return r == colObj.r && g == colObj.g && b == colObj.b && a == colObj.a;
            }
            else
            {
                // Throws instead of returning false, so mixed-type collections or comparisons with
                // null will throw.
                throw new ArgumentException("argument is not a BFColor");
            }
        }

        /// <summary>
        /// Returns a hash code for the struct.
        /// </summary>
        public override int GetHashCode()
        {
            // Uses the same four fields as ==, so equal colours hash equally.
            int hash = 17;
            hash = hash * 29 + r.GetHashCode();
            hash = hash * 29 + g.GetHashCode();
            hash = hash * 29 + b.GetHashCode();
            hash = hash * 29 + a.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Serializes the object
        /// </summary>
        public void Save(BinaryWriter writer_)
        {
            // Field order r,g,b,a is the stream format; Load must read in the same order.
            r.Save(writer_);
            g.Save(writer_);
            b.Save(writer_);
            a.Save(writer_);
        }

        /// <summary>
        /// deserializes the object
        /// </summary>
        public void Load(BinaryReader reader_)
        {
            // The fields are assigned through this struct, so load into a variable, not a copy
            // returned by a property.
            r.Load(reader_);
            g.Load(reader_);
            b.Load(reader_);
            a.Load(reader_);
        }
    }
}
