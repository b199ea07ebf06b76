/*
 * ProtoCardRarity is one rarity tier read from binary proto data. It holds a localized name, a
 * short code, a sort index, badge and color assets, celebration and reveal effects, fixed-point
 * sell and fusion values, and a random table id. ProtoCard refers to it through its Rarity id.
 */
using System;
using System.Diagnostics;
using System.IO;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
	[ProtoDataCategoryName("card_rarity")]

	public sealed class ProtoCardRarity : ProtoBase
    {
        // Properties

        public LocalizedString RarityName = LocalizedString.Uninitialized;
        /// <summary>
        /// Load replaces the default code "XX".
        /// </summary>
        public string Code = "XX";
		public int Index;
		public string BadgeIcon = string.Empty;
		public string Badge3D = string.Empty;
		public string ColorHexcode = string.Empty;
		public string NonFrameColorHexcode = string.Empty;
		public string CelebrationText = string.Empty;
		public string RevealFX = string.Empty;
		public FixedPointNumber SellValue = FixedPointNumber.Zero;
		public FixedPointNumber FusionCost = FixedPointNumber.Zero;
		public ProtoId RandomTableId;

		public ProtoCardRarity() {}

		/// <summary>
		/// Load reads in the stored order, which differs from declaration order. Index and
		/// NonFrameColorHexcode come after the two costs, so a new field must go at the matching
		/// position.
		/// </summary>
		public override void Load(BinaryReader reader)
		{
			base.Load(reader);
		    
		    this.RarityName.Load(reader);
		    this.Code = reader.ReadString();
            this.ColorHexcode = reader.ReadString();
            this.BadgeIcon = reader.ReadString();
            this.Badge3D = reader.ReadString();
            this.CelebrationText = reader.ReadString();
            this.RevealFX = reader.ReadString();
            this.SellValue = reader.Read<FixedPointNumber>();
            this.FusionCost = reader.Read<FixedPointNumber>();
            this.Index = reader.Read7BitEncodedInt32();
            this.NonFrameColorHexcode = reader.ReadString();
			this.RandomTableId = reader.Read<ProtoId>();
        }
	}

	/// <summary>
	/// Kept in metadata only for editor or raw-data serialization builds.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
	[Conditional("UNITY_EDITOR"), Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
	public sealed class ProtoCardRarityReferenceAttribute : ProtoDataReferenceAttribute
	{
		public ProtoCardRarityReferenceAttribute() : base()
		{

		}
	}
}
