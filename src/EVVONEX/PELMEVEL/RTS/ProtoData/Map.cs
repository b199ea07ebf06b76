using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using EVVONEX.Core.Localization;
using EVVONEX.Core.Math;

using System;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	[System.Diagnostics.Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
	public sealed class ProtoMapReferenceAttribute : ProtoDataReferenceAttribute
	{
	}

	[ProtoDataCategoryName("map_nodes")]
	public class ProtoMapNode : ProtoBase
	{
		private ProtoId mUxId;
		private ProtoId mRewardId;
		private ProtoId mProtoCampaignId;
		public string god;
		public bool visible;
		public EVVONEX.Core.Math.FixedPointNumber PlayerRank;
		
		public ProtoId UxId { get{return mUxId;} }
		public ProtoId RewardId { get{return mRewardId;} }
		public ProtoId CampaignId { get{return mProtoCampaignId;} }
		public bool IsPvp { get{return mProtoCampaignId.IsNull;} }

	#if (UNITY_EDITOR || BF_PROTO_RAWDATA_SERIALIZATION)	// define for external tool that reads in the serialized data files
		public override void Load(BinaryReader reader)
		{
			base.Load(reader);

			mUxId = reader.Read<ProtoId>();
			mRewardId = reader.Read<ProtoId>();
			god = reader.ReadString();
			mProtoCampaignId = reader.Read<ProtoId>();		
			visible = reader.ReadBoolean();
			PlayerRank = EVVONEX.Core.Math.FixedPointNumber.Create(reader.Read7BitEncodedInt32());
			
		}
	#endif
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	[System.Diagnostics.Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
	public sealed class ProtoMapNodeReferenceAttribute : ProtoDataReferenceAttribute
	{
	}

	[ProtoDataCategoryName("map_nodes_ux")]
	public class ProtoMapNodeUX : ProtoBase
	{
		private EVVONEX.Core.Math.FVector3 worldMapPosition;

		public enum TypeOfNode
		{
			odyssey=0,
			guild=1
		}
		
		public TypeOfNode NodeType;
		
		public string WorldMapPositionString = string.Empty;
		public string GameObjectName = string.Empty;
		public string PrefabName = string.Empty;
		
		
		public EVVONEX.Core.Math.FVector3 WorldMapPosition { get{return worldMapPosition;} }

	#if (UNITY_EDITOR || BF_PROTO_RAWDATA_SERIALIZATION)	// define for external tool that reads in the serialized data files
		public override void Load(BinaryReader reader)
		{
			base.Load(reader);
			
			WorldMapPositionString = reader.ReadString();
			var positions = WorldMapPositionString.Split(';');
			if(positions.Length >= 3)
			{
                EVVONEX.Core.Math.FixedPointNumber.TryParse(positions[0], out var x);
                EVVONEX.Core.Math.FixedPointNumber.TryParse(positions[1], out var y);
                EVVONEX.Core.Math.FixedPointNumber.TryParse(positions[2], out var z);
                
                worldMapPosition = new EVVONEX.Core.Math.FVector3(x, y, z);
			}
			
			GameObjectName = reader.ReadString();
            PrefabName = reader.ReadString();
            
            NodeType = (TypeOfNode) reader.Read7BitEncodedInt32();
		}

		public void SetNewPosition(EVVONEX.Core.Math.FVector3 position)
		{
			worldMapPosition = position;
			WorldMapPositionString = string.Format("{0};{1};{2}", position.x, position.y, position.z);
		}
	#endif
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	[System.Diagnostics.Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
	public sealed class ProtoMapNodeUXReferenceAttribute : ProtoDataReferenceAttribute
	{
	}

	[ProtoDataCategoryName("map_ux")]
	public sealed class ProtoMapUx : ProtoBase
	{
		private ProtoId mGodId;

		public string TerrainGridPrefab = null;
		public int PipSlot;
		public LocalizedString FriendlyName = LocalizedString.Uninitialized;
		public LocalizedString FriendlyDescription = LocalizedString.Uninitialized;
		public LocalizedString TipsText = LocalizedString.Uninitialized;
		public string TipImageSprite = string.Empty;
		public string TipButtonSprite = string.Empty;
		public FVector3 WorldMapPosition = FVector3.NegativeOne;
		public string VsImage = string.Empty;

		public string GodName	{ get{ return mGodId.Name; } }
		public ProtoId GodId { get{ return mGodId; } }
		public ProtoGod God { get{ return (ProtoGod)mGodId.Proto; } }

	#if (UNITY_EDITOR || BF_PROTO_RAWDATA_SERIALIZATION)	// define for external tool that reads in the serialized data files
		public override void Load(BinaryReader reader)
		{
			base.Load(reader);

			FriendlyName.Load(reader);
			FriendlyDescription.Load(reader);
			mGodId = reader.Read<ProtoId>();
			TerrainGridPrefab = reader.ReadString();
			WorldMapPosition = reader.Read<FVector3>();
			PipSlot = reader.Read7BitEncodedInt32();
			VsImage = reader.ReadString();

			TipsText.Load(reader);
			TipImageSprite = reader.ReadString();
			TipButtonSprite = reader.ReadString();
		}
	#endif
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	[System.Diagnostics.Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
	public sealed class ProtoMapUxReferenceAttribute : ProtoDataReferenceAttribute
	{
	}

	[ProtoDataCategoryName("motds")]
	public class ProtoMOTD : ProtoBase, IDynamicUIParameterSource
	{
		public ProtoId DialogProtoId;
		public ProtoDialog DialogProto = new ProtoDialog();
		public int Priority;
		public Dictionary<string, LocalizedString> DisplayStrings = new Dictionary<string, LocalizedString>();
		public List<ProtoDialog.ProtoButtonAction> actions = new List<ProtoDialog.ProtoButtonAction>();
		public string buttonSound = "";

	#if (UNITY_EDITOR || BF_PROTO_RAWDATA_SERIALIZATION)	// define for external tool that reads in the serialized data files
		public override void Load(BinaryReader reader)
		{
			base.Load(reader);
			DialogProtoId.Load(reader);
			DialogProto.Load(reader);
			Priority = reader.Read7BitEncodedInt32();
			DisplayStrings = reader.ReadDictionary(r=>r.ReadString(), r=>r.Read<LocalizedString>(), null);
			buttonSound = reader.ReadString();
			actions = reader.ReadList(actions);
		}

		public ICollection<string> GetAllAssetNames (ICollection<string> list)
		{
			var protoDialog = GetProtoDialog();
			protoDialog.GetAllAssetNames(list);
			return list;
		}

	#endif
		public object GetParameter(string paramName)
		{
			if(DisplayStrings.ContainsKey(paramName))
			{
				return DisplayStrings[paramName];
			}
			return null;
		}

		public ProtoDialog GetProtoDialog()
		{
			ProtoId id = DialogProtoId;
			ProtoDialog dialogProto = RTSData.LoadedData.GetProtoObject<ProtoDialog> (id.Name, false);
			if (dialogProto == null)
			{
				dialogProto = DialogProto;
			}
			return dialogProto;
		}
	}
	
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	[System.Diagnostics.Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
	public sealed class ProtoMOTDReferenceAttribute : ProtoDataReferenceAttribute
	{
	}

	public abstract class ProtoPlaceableUx : ProtoBase
	{
		private Dictionary<string,ProtoId> mUxComponents = new Dictionary<string, ProtoId>();
		private Dictionary<string,string> elsaNiaPrefabs = new Dictionary<string, string>();
		private Dictionary<string,string> elsaNiaMaterials = new Dictionary<string, string>();
		public string DecorIcon = string.Empty;
		public string Decor3DPrefab = string.Empty;
		public string IconName;
		public string VisualName;
		public bool UseBlobShadows = false;
		public FixedPointNumber BlobShadowScaleOverride = FixedPointNumber.NegativeOne;
		public FixedPointNumber BlobShadowSurfaceOffsetOverride = FixedPointNumber.MinValue;
		private ProtoId mSoundSet;
		
		public Dictionary<string,ProtoId> UxComponents { get{return mUxComponents;} }
		public Dictionary<string,string> FxPrefabs { get{return elsaNiaPrefabs;} }
		public Dictionary<string,string> FxMaterials { get{return elsaNiaMaterials;} }
		public ProtoSoundSet Sounds		{ get{return (ProtoSoundSet)mSoundSet.Proto;} }
		public bool UseBlobShadowSurfaceOffsetOverride  { get{ return BlobShadowSurfaceOffsetOverride != EVVONEX.Core.Math.FixedPointNumber.MinValue; } }


	#if (UNITY_EDITOR || BF_PROTO_RAWDATA_SERIALIZATION)	// define for external tool that reads in the serialized data files
		public override void Load(BinaryReader reader)
		{
			base.Load(reader);

			IconName = reader.ReadId();
			VisualName = reader.ReadString();

			mSoundSet = reader.Read<ProtoId>();
			UseBlobShadows = reader.ReadBoolean();

			if(UseBlobShadows)
			{
				BlobShadowScaleOverride = reader.Read<FixedPointNumber>();
				BlobShadowSurfaceOffsetOverride = reader.Read<FixedPointNumber>();
			}

			reader.ReadDictionary(r=>r.ReadString(), r=>r.Read<ProtoId>(), mUxComponents, null);
			reader.ReadDictionary(out elsaNiaPrefabs);
			reader.ReadDictionary(out elsaNiaMaterials);
			DecorIcon = reader.ReadString();
			Decor3DPrefab = reader.ReadString();
		}
	#endif
	
		public bool TryGetUxComponent(string key, out ProtoUxComponent component)
		{
			component = null;
			if (string.IsNullOrEmpty(key)) return false;

			ProtoId id;
			if (!UxComponents.TryGetValue(key, out id)) return false;
			component = (ProtoUxComponent)id.Proto;
			return component != null;
		}	

		public string GetFXPrefabName(string key, string defaultName=null)
		{
			string name = defaultName;
			if(elsaNiaPrefabs.TryGetValue(key, out name))
			{
				return name;
			}
			return defaultName;     // set by callers
		}
		
		public string GetFXMaterialName(string key, string defaultName=null)
		{
			string name = defaultName;
			if(elsaNiaMaterials.TryGetValue(key, out name))
			{
				return name;
			}
			return defaultName;     // set by callers
		}
	}

	[ProtoDataCategoryName("player_ranks")]
	public sealed class ProtoPlayerRank : ProtoBase
	{
		private int mLevel;
		private ProtoId mRewardTableId = ProtoId.Null;
		private int mRequiredXp;
		public int ConnectionSlots;
		public int PurchasableConnectionSlots;
		public List<int> CardsRewardedByBuildings = new List<int>();
		public List<int> CardsRewardedByBuildingsWeights = new List<int>();
		public int TempleLevel;
		public int WoodStorageLevel;
		public int GoldStorageLevel;
		public int GiftCardInventoryCap;
		public int ConsumableCardInventoryCap;
		public int BaseInventoryCap;
		public int AutoTrophyValue;
		public int AutoMaxTempleLevel;
		
		public ProtoPlayerRank()
		{
			NextPlayerRankId = ProtoId.Null;
		}

		public int Level					{ get{return mLevel;} }
		public int RequiredXp				{ get{return mRequiredXp;} }
		public ProtoId RewardTableId		{ get{return mRewardTableId;} }
		public ProtoId NextPlayerRankId { get; private set; }

	#if (UNITY_EDITOR || BF_PROTO_RAWDATA_SERIALIZATION)	// define for external tool that reads in the serialized data files
		public override void Load(BinaryReader reader)
		{
			base.Load(reader);

			mLevel = reader.Read7BitEncodedInt32();
			mRequiredXp = reader.Read7BitEncodedInt32();
			mRewardTableId = reader.Read<ProtoId>();
			NextPlayerRankId = reader.Read<ProtoId>();

			CardsRewardedByBuildings = reader.ReadList(CardsRewardedByBuildings);
			CardsRewardedByBuildingsWeights = reader.ReadList(CardsRewardedByBuildingsWeights);
			
			ConnectionSlots = reader.Read7BitEncodedInt32();
			PurchasableConnectionSlots = reader.Read7BitEncodedInt32();
			BaseInventoryCap = reader.Read7BitEncodedInt32();
			TempleLevel = reader.Read7BitEncodedInt32();
			GoldStorageLevel = reader.Read7BitEncodedInt32();
			WoodStorageLevel = reader.Read7BitEncodedInt32();
			GiftCardInventoryCap = reader.Read7BitEncodedInt32();
			ConsumableCardInventoryCap = reader.Read7BitEncodedInt32();
			AutoTrophyValue = reader.Read7BitEncodedInt32();
			AutoMaxTempleLevel = reader.Read7BitEncodedInt32();
		}
	#endif
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	[System.Diagnostics.Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
	public sealed class ProtoPlayerRankReferenceAttribute : ProtoDataReferenceAttribute
	{
	}
}
