/*
 * ProtoChest describes a chest or card pack. It holds localized name, description and tier text,
 * icon and 3D prefab names, an unlock time in seconds, a key cost, a purchase price as a resource
 * kind plus a fixed-point amount, and ids of its table, description, odds and content protos.
 * Unlike the other protos here, the class is not sealed. Its string fields have no initializers,
 * so they stay null until Load fills them.
 */
using EVVONEX.Core.Math;
using EVVONEX.Core.Localization;
using System;
using System.Diagnostics;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [ProtoDataCategoryName("chest")]
	public class ProtoChest : ProtoBase
    {
        public string ChestIcon;
        public string ChestReadyIcon;
        public string DetailImage;
	    public ProtoId ChestTableId;
        public int SecondsToUnlock;
		public string Chest3DPrefabName;
        public string ChestBuckle3DPrefabName;
        public string ChestPopupAnimPrefabName;
		public FixedPointNumber KeyCost;
	    /// <summary>
	    /// Read as an int in Load and cast to RTSResource without a range check.
	    /// </summary>
	    public RTSResource CardPackCostResource;
		public FixedPointNumber CardPackCostAmount;
        public LocalizedString ChestName = LocalizedString.Uninitialized;
        public LocalizedString CardPackDescription = LocalizedString.Uninitialized;
		public ProtoId DetailedDescription;
		public ProtoId OddsDescription;
        public LocalizedString TierText = LocalizedString.Uninitialized;
		public ProtoId ChestContentDetails;


        /// <summary>
        /// The two localized strings load first, and TierText loads near the end. The order must
        /// match the stored data exactly, or every later field is misread.
        /// </summary>
        public override void Load(BinaryReader reader)
        {
            base.Load(reader);

            this.ChestName.Load(reader);
            this.CardPackDescription.Load(reader);

            this.ChestIcon = reader.ReadString();
            this.ChestReadyIcon = reader.ReadString();
            this.SecondsToUnlock = reader.Read7BitEncodedInt32();
	        this.ChestTableId = reader.Read<ProtoId>();
			this.Chest3DPrefabName = reader.ReadString();
            this.ChestBuckle3DPrefabName = reader.ReadString();
            this.ChestPopupAnimPrefabName = reader.ReadString();
			this.KeyCost = reader.Read<FixedPointNumber>();
	        // The resource kind is read before its amount. The two together form the pack price.
	        this.CardPackCostResource = (RTSResource)reader.Read7BitEncodedInt32();
			this.CardPackCostAmount = reader.Read<FixedPointNumber>();
            this.DetailImage = reader.ReadString();
			this.DetailedDescription = reader.Read<ProtoId>();
			this.OddsDescription = reader.Read<ProtoId>();
            this.TierText.Load(reader);
			this.ChestContentDetails = reader.Read<ProtoId>();
        }
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
	[Conditional("UNITY_EDITOR"), Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
	public sealed class ProtoChestReferenceAttribute : ProtoDataReferenceAttribute
	{
		public ProtoChestReferenceAttribute() : base()
		{

		}
	}
}
