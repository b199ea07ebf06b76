/*
 * ProtoCardUX holds the presentation data for a card: localized name, description, hint, favorite
 * target and damage type text, plus icon, frame, decor, star and effect asset names and a list of
 * tag proto ids. ProtoCard.ProtoUx reaches it through UxId. DecorIcon and DecorPrefab fall back to
 * CardDecorIcon and CardDecorIcon3d when the card is not a building, unit or spell type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    using EVVONEX.Core.Localization;

    [ProtoDataCategoryName("card_ux")]
	public sealed class ProtoCardUX : ProtoBase
	{

		// Properties
		public LocalizedString FriendlyName = LocalizedString.Uninitialized;
		public LocalizedString FriendlyDesc = LocalizedString.Uninitialized;
		public LocalizedString FriendlyHint = LocalizedString.Uninitialized;
		public LocalizedString FavoriteTarget = LocalizedString.Uninitialized;
		public LocalizedString DamageType = LocalizedString.Uninitialized;
		public string Icon = string.Empty;
		public string IconReadyFXPrefab = string.Empty;
		public string Type = string.Empty;
		public string CardFrameIcon = string.Empty;
		public string CardDecorIcon = string.Empty;
		public string CardStarsIcon = string.Empty;
		public string CardFrameIcon3d = string.Empty;
		public string CardDecorIcon3d = string.Empty;
		public string CardManaOrTypeIcon = string.Empty;
		public List<ProtoId> CardTags = new List< ProtoId >();

		public ProtoCardUX() {}

        /// <summary>
        /// The five localized strings load first, then the assets, in stored order.
        /// IconReadyFXPrefab is read last, even though it is declared second among the strings.
        /// </summary>
        public override void Load(BinaryReader reader)
        {
            base.Load(reader);
            
            this.FriendlyName.Load(reader);
            this.FriendlyDesc.Load(reader);
            this.FriendlyHint.Load(reader);
            this.FavoriteTarget.Load(reader);
            this.DamageType.Load(reader);
            // Icon and Type are read with ReadId rather than ReadString, unlike the other asset
            // names.
            this.Icon = reader.ReadId();
            this.Type = reader.ReadId();
            this.CardFrameIcon = reader.ReadString();
	        this.CardDecorIcon = reader.ReadString();
			this.CardStarsIcon = reader.ReadString();
			this.CardFrameIcon3d = reader.ReadString();
	        this.CardDecorIcon3d = reader.ReadString();
			this.CardManaOrTypeIcon = reader.ReadString();
	        // The existing CardTags instance is passed in, and the returned list is stored back
	        // into the field.
	        this.CardTags = reader.ReadList(this.CardTags);
	        this.IconReadyFXPrefab = reader.ReadString();
        }
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
	[Conditional("UNITY_EDITOR"), Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
	public sealed class ProtoCardUxReferenceAttribute : ProtoDataReferenceAttribute
	{
		public ProtoCardUxReferenceAttribute() : base()
		{

		}
	}
}
