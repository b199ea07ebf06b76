/*
 * Holds per-unit presentation data (altitude, effects, icons, animation counts, rotation and fade
 * options) and reads it from a binary stream after the base placeable UX fields.
 */
namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    using EVVONEX.Core;
    using EVVONEX.Core.Math;
    using System;
    using System.IO;
    using System.Runtime.CompilerServices;

    [ProtoDataCategoryName("unit_ux")]
    public sealed class ProtoUnitUx : ProtoPlaceableUx
    {
        /// <summary>
        /// The field initializers only hold until Load overwrites every field.
        /// </summary>
        public FixedPointNumber Altitude = FixedPointNumber.NegativeOne;
        public string DefenseMaterial = string.Empty;
        public bool DisableBattleRotation;
        public string GarrisonIcon = string.Empty;
        public int NumAttackAnims;
        public FixedPointNumber RotationSpeedScalar = FixedPointNumber.One;
        public string SummonFx = string.Empty;
        public bool SuppressFadeOut;
        public HotSpotHeight TargetHotSpot;

        /// <summary>
        /// Reads must stay in exactly this order, after the base fields, to match the stream
        /// layout. Reordering them misreads every later field.
        /// </summary>
        public override void Load(BinaryReader reader)
        {
            base.Load(reader);
            this.NumAttackAnims = (int)reader.Read7BitEncodedUInt32();
            this.SummonFx = reader.ReadString();
            this.Altitude = reader.Read<FixedPointNumber>(new FixedPointNumber());
            this.GarrisonIcon = reader.ReadId();
            this.RotationSpeedScalar = reader.Read<FixedPointNumber>(new FixedPointNumber());
            // The hot spot is stored as a positive integer and cast straight to the enum, so
            // stored values must match HotSpotHeight's numbering.
            this.TargetHotSpot = (HotSpotHeight)reader.ReadPositiveInt32();
            this.DefenseMaterial = reader.ReadString();
            this.SuppressFadeOut = reader.ReadBoolean();
            this.DisableBattleRotation = reader.ReadBoolean();
        }
    }
}

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Present only in builds defining UNITY_EDITOR or BF_PROTO_RAWDATA_SERIALIZATION. It marks one
    /// field or property as a reference to a unit UX proto.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple=false), Conditional("UNITY_EDITOR"), Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public sealed class ProtoUnitUxReferenceAttribute : ProtoDataReferenceAttribute
    {
        public ProtoUnitUxReferenceAttribute()
        {
        }
    }
}
