#pragma warning disable 0183

using System;
using EVVONEX.Core.Serialization;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.PELMEVEL.RTS;
using System.Linq;

namespace EVVONEX.PELMEVEL.RTS
{


public sealed class RTSBattleInstanceData : IRegisteredSerializable
{
	public enum BattleTypes
	{
		Scenario,
		PVP,
	};

	//for a given battle should always be the same.  newly generated battleinstances get the next available id.
	//instance id may differ from vector position in inventory.
	private int 		mInventoryId = -1;
	public int 			InventoryId { get { return mInventoryId;}}

	//0-10, is the position in the inventory available on the initial repopulate instance: updated on regenerates by slot
	private int 		mSlotId;
	public int 			SlotId { get { return mSlotId;}}

	//battle type, scenario for run of the mill
	//for the time being there is only a mBattleType->protoMap mapping , future we have other protos
	private BattleTypes	mBattleType;
	public BattleTypes	BattleType { get { return mBattleType;}}

	//defines level of this opponent/battle
	private int			mLevel=1;
	public int 			Level { get {return mLevel;}}

	//scouted or not
	private bool		mScouted;
	public bool 		Scouted { get {return mScouted;}} 

	//god type used
	private string 		mGodType="zeus";
	public string 		GodType { get {return mGodType;}} 

	//rewards, only used for battletype scenario mBattleType EBattleType.SCENARIO
	private int[] mRewardResources 			= new int[ 3 ];
	public int[] RewardResources { get { return mRewardResources; } }
	private ProtoId[] mRewardTableIds 	    = new ProtoId[3] ;
	public ProtoId[] RewardTableIds { get { return mRewardTableIds; } }

	//Data needed to build the actual battle, which may vary depending on mBattleType
	private ProtoId mProtoMapId = ProtoId.Null;
	public ProtoId ProtoMapId { get { return mProtoMapId; }	}

	//Convenience property
	public ProtoMap ProtoMap {get { return (ProtoMap)mProtoMapId.Proto; }}

	//if in a pvp battle, this is the ownerID, data is being used from
	private long mOwnerBFID = -1;
	public long OwnerBFID {get { return mOwnerBFID;}}
	
	//If owned by some other user, data is populated from this profile
	private OpponentBuilderData mOwnerBuilderData;
	public OpponentBuilderData OwnerBuilderData {get { return mOwnerBuilderData;}}
	
	//if in a pvp battle, this is the map node that this opponent was rolled for
	private ProtoId mNodeProtoId;
	public ProtoId NodeProtoId { get { return mNodeProtoId;}}

	private const ushort cVersion = 3;



	//trivial cosntructor, used in RTSPvpNodeData to deserialize using the intrinsic load/save functions
	public RTSBattleInstanceData()
	{
	}



	//pve constructor
	public RTSBattleInstanceData( int inventoryId , int slotId , ProtoMap protoMap , int lastStarObtained )
	{
		mInventoryId = inventoryId;
		mBattleType = BattleTypes.Scenario;

		mLevel = protoMap.PlayerRank;

		mSlotId = slotId; 

		mScouted = false;


		mGodType = protoMap.GodName;
		
		//reassemble rewards:  get the non empty rewards tables, removing up to lastStarObtained - 1 items
		List<ProtoId> rewardTableIds = new List<ProtoId>();
		// Tables at index lastStarObtained and above keep their primary id; lower indices use the
		// secondary table where one exists, else they are dropped and later ones shift down.
		// Example: lastStarObtained 1, three primary and one secondary table gives secondary[0],
		// primary[1], primary[2].
		for (int ii =0; ii < protoMap.RewardTableIds.Count; ii++ )
		{
			if (lastStarObtained <= ii  )
			{
				rewardTableIds.Add(protoMap.RewardTableIds[ ii ]);
			}
			else if (  protoMap.SecondaryRewardTableIds.Count > ii  )
			{
				rewardTableIds.Add(protoMap.SecondaryRewardTableIds[ ii ]);
			}
		}

		//if you already have a star, your resource reward is secondary
		bool secondary = lastStarObtained > 0;
		mRewardResources[ 0 ] = secondary ? protoMap.SecondaryResourceReward : protoMap.ResourceReward; //1 star
		mRewardResources[ 1 ] = secondary ? protoMap.SecondaryResourceReward : protoMap.ResourceReward; //2 stars
		mRewardResources[ 2 ] = secondary ? protoMap.SecondaryResourceReward : protoMap.ResourceReward; //3 stars

		// Slots past the number of collected tables keep their previous value, which for a new
		// instance is the default ProtoId.
		for( int ii = 0; ii < 3 && ii < rewardTableIds.Count; ++ii )
		{
			mRewardTableIds[ ii ] = rewardTableIds[ ii ];
		}
		
		//Link mProtoMapId to the proto of the battle.  We need this for load write.
		mProtoMapId = protoMap.Id;
		
		//must be null, doesn't have an owner
		mOwnerBFID = -1;
		mOwnerBuilderData=null;
	}




	//PVP - also construcotr
	public RTSBattleInstanceData( int inventoryId , int slotId , OpponentBuilderData data, ProtoId nodeProtoId )
	{
		mInventoryId = inventoryId;
		mBattleType = BattleTypes.PVP;
		mLevel = 1; //unimportant
		mSlotId = slotId;
		mScouted = false;


		mGodType = "zeus";
		
		//these are completely optional, as the player doesn't ever actually receive direct rewards in this battle
		mRewardResources[ 0 ] = 0;
		mRewardResources[ 1 ] = 0;
		mRewardResources[ 2 ] = 0;
		// Looked up by name on each call; all three slots get the same table.
		mRewardTableIds[0]=RTSData.LoadedData.GetProtoObject<ProtoRandomTable>("easy_builder_random", true).Id;
		mRewardTableIds[1]=RTSData.LoadedData.GetProtoObject<ProtoRandomTable>("easy_builder_random", true).Id;
		mRewardTableIds[2]=RTSData.LoadedData.GetProtoObject<ProtoRandomTable>("easy_builder_random", true).Id;
		
		mProtoMapId = ProtoId.Null;
		// data must not be null here; its owner id is copied so OwnerBFID and OwnerBuilderData
		// stay in step.
		mOwnerBFID = data.User.BFID;
		mOwnerBuilderData	= data;
		mNodeProtoId = nodeProtoId;
	}


	/// <summary>
	/// Copies field by field, but the reward arrays get fresh storage while OwnerBuilderData is
	/// shared with the source.
	/// </summary>
	public RTSBattleInstanceData( RTSBattleInstanceData data )
	{
		mInventoryId = data.InventoryId;
		mSlotId = data.SlotId;
		mBattleType = data.BattleType;
		mLevel = data.Level;
		mScouted = data.Scouted;
		mGodType = data.GodType;
		mRewardResources[ 0 ] = data.RewardResources[ 0 ];
		mRewardResources[ 1 ] = data.RewardResources[ 1 ];
		mRewardResources[ 2 ] = data.RewardResources[ 2 ];
		mRewardTableIds[ 0 ] = data.RewardTableIds[ 0 ];
		mRewardTableIds[ 1 ] = data.RewardTableIds[ 1 ];
		mRewardTableIds[ 2 ] = data.RewardTableIds[ 2 ];
		mProtoMapId = data.ProtoMapId;
		mOwnerBFID = data.OwnerBFID;
		mOwnerBuilderData	= data.OwnerBuilderData;
		mNodeProtoId = data.NodeProtoId;
	}


	public RTSBattleInstanceData  Clone()
	{
		RTSBattleInstanceData 	data;
		data = new RTSBattleInstanceData(this);
		return data;
	}


	public void Save( SerializationTypeRegistry registry , BinaryWriter writer )
	{

		// The field order below is the file format; Load reads the same order, so new fields go
		// only at the end with a cVersion bump and a matching version check in Load.
		writer.Write( cVersion );

		writer.Write7BitEncodedInt32(mInventoryId);
		writer.Write7BitEncodedInt32(mSlotId);
		writer.Write7BitEncodedInt32(( int )mBattleType);
		writer.Write7BitEncodedInt32(mLevel);
		writer.Write(mScouted);
		writer.Write(mGodType);
		
		writer.Write7BitEncodedInt32(mRewardResources[ 0 ]);
		writer.Write7BitEncodedInt32(mRewardResources[ 1 ]);
		writer.Write7BitEncodedInt32(mRewardResources[ 2 ]);
		writer.Write(mRewardTableIds[ 0 ]);
		writer.Write(mRewardTableIds[ 1 ]);
		writer.Write(mRewardTableIds[ 2 ]);
		
		writer.Write(mProtoMapId);
		writer.Write(mOwnerBFID);
		registry.Write(writer , mOwnerBuilderData);
		writer.Write(mNodeProtoId);
	}


	public void Load( SerializationTypeRegistry registry , BinaryReader reader )
	{
		// Each block reads only the fields its version wrote; fields missing from older saves keep
		// their constructor defaults, so OwnerBuilderData is left unset below version 2 and
		// NodeProtoId below version 3.
		ushort version = reader.ReadVersion( cVersion , null );

		if (version >=1)
		{
			mInventoryId = reader.Read7BitEncodedInt32();
			mSlotId = reader.Read7BitEncodedInt32();
			mBattleType = ( BattleTypes )reader.Read7BitEncodedInt32();
			mLevel = reader.Read7BitEncodedInt32();
			mScouted = reader.ReadBoolean();
			mGodType = reader.ReadString();
			mRewardResources[ 0 ] = reader.Read7BitEncodedInt32();
			mRewardResources[ 1 ] = reader.Read7BitEncodedInt32();
			mRewardResources[ 2 ] = reader.Read7BitEncodedInt32();
			mRewardTableIds[ 0 ] = reader.Read<ProtoId>();
			mRewardTableIds[ 1 ] = reader.Read<ProtoId>();
			mRewardTableIds[ 2 ] = reader.Read<ProtoId>();
			mProtoMapId = reader.Read<ProtoId>();
			mOwnerBFID = reader.ReadInt64();
		}


		if(version>=2)
		{
			mOwnerBuilderData = registry.Read<OpponentBuilderData>(reader);
		}
		
		if (version >= 3)
		{
			mNodeProtoId = reader.Read<ProtoId>();
		}

	}
}



public class RTSPvpNodeData : IRegisteredSerializable
{
	//version is only used to update old files.  not explicitly important on subclass level
	private const ushort cVersion = 7;

	// These variables are used for both PVE AND PVP nodes.
	private string 		mGodType = "zeus";
	public string GodType {get {return mGodType;} set {mGodType = value;}}
	
	private int 		mLevel=1;
	public int Level { get {return mLevel;} set {mLevel = value;}}

	private EVVONEX.PELMEVEL.RTS.ProtoData.RandomItemResult mTokenReward;
	public EVVONEX.PELMEVEL.RTS.ProtoData.RandomItemResult TokenReward {get {return mTokenReward;}}

	private long		mOpponentBFID = -1;
	public long 		OpponentBFID {get {return mOpponentBFID;} set {mOpponentBFID = value;}}
	
	private OpponentBuilderData mBuilderData;
	public OpponentBuilderData 	BuilderData {get {return mBuilderData;} set {mBuilderData = value;}}

	private long 		mDataField = -1;
	public long 		DataField { get { return mDataField; } set { mDataField = value; } }

	private bool 		mCompleted = false;
	public  bool 		Completed { get {return mCompleted;} set {mCompleted = value;}}

	// Specifically for the Hack for Boss fights.
	private bool 		mIsDefenderAI = false;
	public  bool 		IsDefenderAI { get { return mIsDefenderAI; } set { mIsDefenderAI = value; } }

	private int			mLossCount;
	public int 			LossCount {get {return mLossCount;} set {mLossCount = value;}}
	
	//empty constructor, used with load to bring it in
	public RTSPvpNodeData ()
	{
		//nothing
	}

	public RTSPvpNodeData( string godType,
						   int level,
						   EVVONEX.PELMEVEL.RTS.ProtoData.RandomItemResult tokenReward )
	{
		mGodType = godType;
		mLevel = level;
		mTokenReward = tokenReward;
	}
	
	//virtual functions, subclass will just call these after handling the subclass loading/saving.
	public virtual void Save( SerializationTypeRegistry registry , BinaryWriter writer )
	{
		// This header is written before any subclass data, so subclasses append their own version
		// and fields after this base block.
		writer.Write( cVersion );

		writer.Write(mGodType);								//VER 1 CHANGE
		writer.Write7BitEncodedInt32(mLevel);
		registry.Write( writer , mTokenReward );
		writer.Write7BitEncodedInt64(mOpponentBFID);		//VER 3 CHANGE
		
		//must flag if we write builder data or not: may be null for ai opponents
		//for the purpose of logic: treat mBuilderData as the check for ownerBFID, not vice versa
		if (mBuilderData != null)
		{
			writer.Write(true);
			registry.Write(writer , mBuilderData);
		}
		else
		{
			writer.Write(false);
		}
			
		writer.Write(mCompleted);
		writer.Write7BitEncodedInt32(mLossCount);
		writer.Write7BitEncodedInt64(mDataField);
		// Must stay last, since version 7 readers take it after DataField.
		writer.Write(mIsDefenderAI);						//VER 7 CHANGE: IsDefenderAI flag added, because of the boss hack.
	}



	public virtual void Load( SerializationTypeRegistry registry , BinaryReader reader )
	{
		ushort version = reader.ReadVersion( cVersion , null );

		//version 1 added : godType and level
		if (version >= 1)
		{
			mGodType = reader.ReadString();
			mLevel = reader.Read7BitEncodedInt32();
			
			//version 1 is no longer supported: reject the save
			if (version == 1)
			{
				// Version 1 saves are rejected only after godType and level have been read, so the
				// reader is left mid-record when this throws.
				throw new InvalidDataException("Version 1 is no longer supported");
			}
		}

		//version 2 added mTokenReward
        if (version >= 2)
		{
			mTokenReward = registry.Read<RandomItemResult>( reader );
        }

		
		//version 3 added opponentBFID and builderData
		if (version >= 3)
		{
			mOpponentBFID = reader.Read7BitEncodedInt64();

			mBuilderData = null;
			if (reader.ReadBoolean())
			{
				mBuilderData = registry.Read<OpponentBuilderData>(reader);
			}

			// fallback to gain nodes with valid opponent info
			if (mBuilderData == null)
			{
				mOpponentBFID = -1;
			}
		}
		else
		{
			//if version < 3, we just blindly assume we're in a pve battle
			mOpponentBFID =  -1;
		}

		//version 4 added completed
		if (version >=4)
		{
			mCompleted = reader.ReadBoolean();
		}

		//version 5 added lossCount
		if(version >= 5)
		{
			mLossCount = reader.Read7BitEncodedInt32();
		}

		// Version 6 added DataField
		if (version >= 6)
		{
			mDataField = reader.Read7BitEncodedInt64();
		}

		// Version 7 added IsDefenderAI
		if (version >= 7)
		{
			mIsDefenderAI = reader.ReadBoolean();
		}

	}
}

//this is an opponent node that is specifically one generated when your base is attacked and you wish to avenge it
public class AvengeData:RTSPvpNodeData
{
	/// <summary>
	/// Versioned separately from the base block and written after it.
	/// </summary>
	private const ushort cVersion = 1 ;

	//this is used to specifically link the report that requested revenge.
	public string FeedID;
	public long FeedOwnerBFID;
	
	public AvengeData():base()
	{
	}
	
	public override void Save( SerializationTypeRegistry registry , BinaryWriter writer )
	{

		base.Save(registry, writer);
		writer.Write( cVersion );
		writer.Write(FeedID);
		writer.Write(FeedOwnerBFID);
	}
	
	public override void Load( SerializationTypeRegistry registry , BinaryReader reader )
	{

		base.Load(registry, reader);
		// The version is read to consume it; every version currently reads the same two fields.
		ushort version = reader.ReadVersion( cVersion , null );
		FeedID = reader.ReadString();
		FeedOwnerBFID = reader.ReadInt64();
	}
}


public sealed class RTSWorldManager : IRegisteredSerializable
{
	// ------------------------------------------------------------------------
	// STATICS
	// ------------------------------------------------------------------------
	[Conditional("UNITY_EDITOR")] [Conditional("SERVER_WRAPPER")]
	private static void LogServer( string format , params object[] args )
	{
		if ( ServerLoggingEnabled == true )
		{
		}
	}
	
	[Conditional("UNITY_EDITOR")] [Conditional("SERVER_WRAPPER")]
	private static void LogServer( string message )
	{
		if ( ServerLoggingEnabled == true )
		{
		}
	}
	
	public static bool ServerLoggingEnabled	= false;
	
	//all things needed to run the actual inwardly simulation side
	public RTSBuilderSim mSimulation;

	private Dictionary<int,RTSBattleInstanceData> mBattleInventory = new Dictionary<int,RTSBattleInstanceData> ();

	//battle cap is a temporary limit on battles that may be had, should never be exceeded 
	private int mBattleCap			=  11;
	public int BattleCap { get {return mBattleCap;}}

	//is the actual amount of battles that have been opened up for a repop cycle
	private int mNumOpenedSlots 	= 11;
	public int OpenedSlots { get {return mNumOpenedSlots;}}

	//pvp specifcally
	private int mNumPvPSlots;
	public int NumPvPSlots { get {return mNumPvPSlots;}}

	//general use
	private int 		mNextId;
	public int 			NextId	 { get {return mNextId;}}

	//When was dinamic repopulation procedure last executed
	private DateTime mLastRepopulationRollTime;
	public DateTime LastRepopulationRollTime { get {return mLastRepopulationRollTime;}}

	//When was the AccumulateTribute procedure last executed
	private DateTime mLastAccumulateTributeTime;
	public DateTime LastAccumulateTributeTime { get {return mLastAccumulateTributeTime;}}

	//Amount Of tribute accumulated from projects
	private FixedPointNumber mAccumulatedTribute = FixedPointNumber.Zero;
	public FixedPointNumber AccumulatedTribute { get {return mAccumulatedTribute;}}




	//pve only: stores dinamic repop battleinstances that we have previously seen in the world version: latest instance has the oldest datetime
	//as you add, if there is an entry with that key already, it is invalidated and requires a refresh before readd
	private Dictionary<ProtoId,DateTime> mPveBattleTimes = new Dictionary<ProtoId,DateTime>();

	private Dictionary<ProtoId,RTSPvpNodeData> mActivePvpNodeData = new Dictionary<ProtoId,RTSPvpNodeData>(ProtoId.Comparer);



	//this repopulation time is in minutes/seconds
	//pve - iterations per default,	pvp(unused) - total time before repopulation begins
	public int WorldRepopulationPeriod { get { return 1;}} //one minute repopulation time




	private const ushort cVersion = 5;

	public RTSWorldManager()
	{
	}


	public List<int> GetAvailableBattleIds()
	{
		return new List<int>(mBattleInventory.Keys);
	}




	public void Save( SerializationTypeRegistry registry , BinaryWriter writer )
	{
		writer.Write( cVersion );
		
		// The two ints after mNextId are written but skipped on load; they must still be written
		// to keep the field positions that Load expects.
		writer.Write(mNextId);
		writer.Write(mBattleCap);
		writer.Write(mNumOpenedSlots);


		//no matter how many times you write any of this, even with the same instance in the dictionary, it points to the same instances when deserializing ( as it should be)
		registry.WriteDictionary<int, RTSBattleInstanceData>( writer , mBattleInventory );

		//pve only
		writer.WriteDictionary(mPveBattleTimes);

		writer.Write(mLastRepopulationRollTime);
		writer.Write(mLastAccumulateTributeTime);
		writer.Write(mAccumulatedTribute);

		registry.WriteDictionary<ProtoId, RTSPvpNodeData>(writer, mActivePvpNodeData);


	}



	public void Load( SerializationTypeRegistry registry , BinaryReader reader )
	{
		ushort version = reader.ReadVersion( cVersion , null );
		if (version >= 1)
		{
			mNextId = reader.ReadInt32();
			// Battle cap and opened slot count are read and discarded, so loaded values always
			// fall back to the field defaults of 11.
			reader.ReadInt32();
			reader.ReadInt32();
			mBattleInventory = registry.ReadDictionary<int, RTSBattleInstanceData>(reader);
		}

		//there was an issue where if you had any instances in mBattleInventory when declined the drop of some given reward for a new world instance
		//would not actually clear the slot, and have no data.
		if (version == 1)
		{
			// Version 1 inventories are dropped entirely after being read, keeping the stream
			// position correct for later fields.
			mBattleInventory.Clear();
		}

		//version 3 added the pve battle generation stuffs
		if (version >= 3)
		{
			reader.ReadDictionary(out mPveBattleTimes);
		}

		if ( version >= 4 )
		{
			mLastRepopulationRollTime = reader.ReadDateTime();
			mLastAccumulateTributeTime = reader.ReadDateTime();

			// Version 4 stored tribute as a whole int; it is widened into a fixed-point value,
			// e.g. 7 becomes FixedPointNumber 7.
			if ( version == 4 )
			{
				mAccumulatedTribute = FixedPointNumber.Create( ( long )reader.Read7BitEncodedInt32() );
			}
			else
			{
				mAccumulatedTribute = reader.Read<FixedPointNumber>();
			}

			registry.ReadDictionary<ProtoId, RTSPvpNodeData>(reader, false, mActivePvpNodeData);

			//Remove any entries with null key or null value
			mActivePvpNodeData.Remove(ProtoId.Null);
			List<ProtoId> nullProtoIds = new List<ProtoId>();
			bool clearIt = true;
			foreach ( var kvp in mActivePvpNodeData )
			{
				if ( kvp.Value == null )
				{
					nullProtoIds.Add( kvp.Key );
					continue;
				}
				var mapNode = (ProtoMapNode)kvp.Key.Proto;
				if ( mapNode.visible == false )
				{
					// clean up hidden nodes
					nullProtoIds.Add( kvp.Key );
				}
				// Hidden nodes still count here: if every remaining node is completed, including
				// an empty set, the whole dictionary is cleared.
				if ( kvp.Value.Completed == false )
				{
					clearIt = false;
				}
			}
			foreach ( var key in nullProtoIds )
			{
				mActivePvpNodeData.Remove( key );
			}
			if(clearIt) mActivePvpNodeData.Clear();
		}

	}
}




public sealed class WorldManagerUpdateCommand : RTSSimCommand
{
	private const ushort cVersion = 1;
	public enum CommandType
	{
		AccumulateTribute,
		Unused,
		RollForInvasion,
	}

	public CommandType mCommandType;

	public WorldManagerUpdateCommand()
	{
		//empty constructor
	}

	public WorldManagerUpdateCommand(CommandType type, DateTime commandTime)
	{
		mCommandType = type;
		this.RealTime = commandTime;
	}

	public override void OnProcess(RTSSimulation sim)
	{
		//nothing right now
	}

	public override void OnRemove(RTSSimulation sim)
	{
		//nothing right now
	}

	public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
	{
		base.Save(registry, writer);
		writer.Write(cVersion);
		// Written after the base command data; Load reads in the same order.
		writer.Write7BitEncodedInt32((int)mCommandType);
	}

	public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
	{
		base.Load(registry, reader);
		ushort version = reader.ReadVersion(cVersion, null);
		mCommandType = (CommandType)reader.Read7BitEncodedInt32();
	}

	public override void PostDeserialize(RTSSimulation sim)
	{
		base.PostDeserialize(sim);
	}
}



}

#pragma warning restore
