/*
 * Holds three fixed-point components with Zero, One and NegativeOne presets, and streams them as
 * x, y, z through each number's own Save and Load.
 */
using System.IO;

namespace EVVONEX.Core.Math
{
    /// <summary>
    /// A 3D vector of fixed-point numbers, for positions and scales read from proto data.
    /// </summary>
    public partial struct FVector3 : IStreamSerializable
    {
        public FixedPointNumber x;
        public FixedPointNumber y;
        public FixedPointNumber z;

        public FVector3(FixedPointNumber x, FixedPointNumber y, FixedPointNumber z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static FVector3 Zero { get { return new FVector3(FixedPointNumber.Zero, FixedPointNumber.Zero, FixedPointNumber.Zero); } }
        public static FVector3 One { get { return new FVector3(FixedPointNumber.One, FixedPointNumber.One, FixedPointNumber.One); } }
        public static FVector3 NegativeOne { get { return new FVector3(FixedPointNumber.NegativeOne, FixedPointNumber.NegativeOne, FixedPointNumber.NegativeOne); } }

        public void Save(BinaryWriter writer)
        {
            x.Save(writer);
            y.Save(writer);
            z.Save(writer);
        }

        /// <summary>
        /// Must read in the same x, y, z order that Save writes, and overwrites this value's fields
        /// in place.
        /// </summary>
        public void Load(BinaryReader reader)
        {
            x.Load(reader);
            y.Load(reader);
            z.Load(reader);
        }
    }
}
