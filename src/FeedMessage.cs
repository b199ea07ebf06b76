/*
 * Holds one feed entry: its owner fields, id, timestamp, feed type and a loose payload dictionary.
 * ParseFromData builds an entry from a server dictionary, while Save and Load write and read a
 * versioned binary form with the payload stored as a JSON string. Equality and hashing depend only
 * on Id, so two entries with the same Id are equal whatever their other fields hold.
 */
using System.Collections.Generic;
using System;
using System.IO;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Anvil;
using MiniJSON;
using EVVONEX.Core.Serialization;

public class FeedMessage : IEquatable<FeedMessage>, IRegisteredSerializable
{
	//Version constants
	const ushort cVersion = 4;

	

	public long OwnerId;
	public string OwnerType;
	public string OwnerName;
	public string Id;
	/// <summary>
	/// Stays -1 unless a constructor or Load sets it.
	/// </summary>
	public long Timestamp = -1;
	public ProtoFeedType FeedType;
	public bool IsSystem;
	public GameFeedType type;
	/// <summary>
	/// Only the list constructor sets this, and Save and Load leave it out, so it is lost in a
	/// binary round trip.
	/// </summary>
	public List<AttackRecord> AttackRecords;
	/// <summary>
	/// Filled from MiniJSON output, so numbers arrive as boxed longs and nested objects as
	/// dictionaries.
	/// </summary>
	public Dictionary<string, object> Payload;
	
	public FeedMessage()
	{
		
	}

	public FeedMessage(long ownerId_, string ownerType_, string ownerName_, string id_, long timestamp_, ProtoFeedType feedType_, Dictionary<string, object> payload_ = null, bool system = false)
	{
		OwnerId = ownerId_;
		OwnerType = ownerType_;
		OwnerName = ownerName_;
		Id = id_;
		Timestamp = timestamp_;
		FeedType = feedType_;
		Payload = payload_;
		IsSystem = system;
	}

	public FeedMessage(List<AttackRecord> records)
	{
		AttackRecords = records;
	}

	public FeedMessage(string id_)
	{
		Id = id_;
	}

	public enum GameFeedType
	{
		Connections = 0,
		Guild,
		Main
	}

	/// <summary>
	/// Hashes only Id, which matches Equals; a null Id hashes to 0.
	/// </summary>
	public override int GetHashCode()
	{
		return this.Id != null ? Id.GetHashCode() : 0;
	}

	public override bool Equals(object obj)
	{
		FeedMessage fm2 = obj as FeedMessage;
		if (fm2 == null)
		{
			return false;
		}
		return this.Equals(fm2);
	}

	public bool Equals(FeedMessage other)
	{
		// Two entries whose Ids are both null compare equal.
		return string.Equals(Id, other.Id);
	}
    public string GetStringFromPayload(string key, string defaultVal = "")
    {
        object val = null;
        if(Payload != null)
            Payload.TryGetValue(key, out val);

        // A missing key, a null Payload or a non-string value all give defaultVal.
        return (val as string) ?? defaultVal;
    }

	/// <summary>
	/// Unboxes to long before narrowing to int, because MiniJSON boxes integers as long; for
	/// example, a stored 5L returns 5. A value boxed as any other type throws InvalidCastException.
	/// </summary>
	public int GetIntFromPayload(string key, int defaultVal = 0)
	{
		object valobj = null;
        

        if(Payload != null)
			Payload.TryGetValue(key, out valobj);

		if(valobj != null)
			return (int)(long)valobj;
		else
		return defaultVal;
	}

	#region Serialisation
	public void Save(SerializationTypeRegistry registry, BinaryWriter writer)
	{
		writer.Write(cVersion);

		writer.Write7BitEncodedInt64(OwnerId);
		// Null strings are written as empty, so after Load they come back as "" and not null.
		writer.Write(OwnerType ?? string.Empty);
		writer.Write(OwnerName ?? string.Empty);
		writer.Write(Id ?? string.Empty);
		writer.Write7BitEncodedInt64(Timestamp);

		//Write JSON string
		string payloadJson = string.Empty;
		if (Payload != null)
		{
			payloadJson = Json.Serialize(Payload);
		}
		writer.Write(payloadJson);

		//Version 3
		writer.Write(IsSystem);
		// FeedType goes last because Load reads it only for version 3 and later.
		writer.WriteProtoRef(FeedType);
	}

	public void Load(SerializationTypeRegistry registry, BinaryReader reader)
	{
		var version = reader.ReadVersion(cVersion);

		//Old version, bad data, just ditch this
		if(version == 1)
		{
			// Version 1 used a different field order, so fields are read in that order; the values
			// marked as dropped are read only to move the stream forward.
			OwnerId = reader.Read7BitEncodedInt64();
			OwnerName = reader.ReadString();
			Timestamp = reader.Read7BitEncodedInt64();
			//ObjId,objtype, moved into payload to save space
			reader.ReadString();reader.ReadString();
			OwnerType = reader.ReadString();
			Id = reader.ReadString();
			//No type
			reader.ReadBoolean();
			IsSystem = reader.ReadBoolean();
			if(version < 4)
			{
				//ItemId,nid, feed no longer displays item update
				reader.Read7BitEncodedInt32(); reader.Read7BitEncodedInt32();
			}
			//Will not read in old data.
			reader.Read7BitEncodedInt32();
			// Version 1 payload data is discarded and never rebuilt.
			Payload = null;
		}

		//Versions 2 or higher
		if(version >= 2)
		{
			// This order must match Save field for field, or every later read is misaligned.
			OwnerId = reader.Read7BitEncodedInt64();
			OwnerType = reader.ReadString();
			OwnerName = reader.ReadString();
			Id = reader.ReadString();
			Timestamp = reader.Read7BitEncodedInt64();

			// Version 2 kept two extra strings after Timestamp, and they are skipped here.
			if(version == 2)
			{
				//ownerTitleDefId, ownerAvatarBgDefId
				reader.ReadString();reader.ReadString();
			}

            string json = reader.ReadString();
            // An empty string stands for a null payload at save time and leaves Payload unchanged.
            // JSON that is not an object gives null through the as cast.
            if (!string.IsNullOrEmpty(json))
                Payload = Json.Deserialize(json) as Dictionary<string,object>;

            // Versions 2 and 3 carry two ints and two bools after the payload, and these are
            // skipped.
            if (version < 4)
			{
				//ItemId, Count
				reader.Read7BitEncodedInt32(); reader.Read7BitEncodedInt32();
				//Removed Uses as reaching its destination creates a notification, not this event
				reader.ReadBoolean();
				reader.ReadBoolean();
			}

			IsSystem = reader.ReadBoolean();
		}

		//Versions 3 or higher
		if(version >= 3)
		{
			FeedType = reader.ReadProtoRef<ProtoFeedType>();
		}

	}
	#endregion
	
	#region Factories

	/// <summary>
	/// Expects a dictionary as produced by MiniJSON, with owner and created held as longs. A
	/// missing required field is reported and marks failure, but parsing continues so every missing
	/// field is reported in one call.
	/// </summary>
	public static FeedMessage ParseFromData(object obj)
	{
		Dictionary<string,object> dict = obj as Dictionary<string,object>;
		string sid = string.Empty, type = string.Empty;
		long owner = -1, created = -1;
		Dictionary<string,object> payload = null;
		string category = string.Empty, subCategory = string.Empty, ownerName = string.Empty;

		object outobj;
		bool success = true;

		if(dict.TryGetValue("id",out outobj))
			sid = outobj as string;
		else
		{
			success = false;
			Anvil.SendSilentClientException("FeedManager:ParseFromData invalid field 'id'");
		}

		if(dict.TryGetValue("type",out outobj))
			type = outobj as string;
		else
		{
			success = false;
			Anvil.SendSilentClientException("FeedManager:ParseFromData invalid field 'type', id = " + sid);
		}

		if(dict.TryGetValue("owner",out outobj))
			owner = (long)outobj;
		else
		{
			success = false;
			Anvil.SendSilentClientException("FeedManager:ParseFromData invalid field 'owner', id = " + sid);
		}

		if(dict.TryGetValue("created",out outobj))
			created = (long)outobj;
		else
		{
			success = false;
			Anvil.SendSilentClientException("FeedManager:ParseFromData invalid field 'created', id = " + sid);
		}

		if(dict.TryGetValue("payload",out outobj))
			payload = outobj as Dictionary<string,object>;
		else
		{
			success = false;
			Anvil.SendSilentClientException("FeedManager:ParseFromData invalid field 'payload', id = " + sid);
		}

		if(dict.TryGetValue("category", out outobj))
			category = outobj as string;
		else
		{
			success = false;
			Anvil.SendSilentClientException("FeedManager:ParseFromData invalid field 'category', id = " + sid);
		}

		if(dict.TryGetValue("sub_category", out outobj))
			subCategory = outobj as string;
		else
		{
			success = false;
			Anvil.SendSilentClientException("FeedManager:ParseFromData invalid field 'sub_category', id = " + sid);
		}

		// Only the presence of visibility is checked, and its value is ignored.
		if(dict.TryGetValue("visibility", out outobj))
		{
			//For some reason clan feed uses different dicts for events and data
			//so check if this field exists so not to break loading
		}
		else
		{
			success = false;
			Anvil.SendSilentClientException("FeedManager:ParseFromData invalid field 'visibility', id = " + sid);
		}

		// Info is optional, so ownerName stays empty when it or its name is absent.
		if(dict.TryGetValue("info", out outobj))
		{
			var info = outobj as Dictionary<string,object>;
			if(info != null && info.TryGetValue("name", out outobj))
				ownerName = outobj as string;
		}

		if(success)
		{
            // Falls back to the category with an empty sub category; for example, if ("x","y") is
            // unknown it retries ("x","").
            ProtoFeedType feedType = ProtoFeedType.GetProtoFeedTypeByCategory(category, subCategory);
            if (feedType == null)
            {
                feedType = ProtoFeedType.GetProtoFeedTypeByCategory(category, string.Empty);
            }

            if (feedType == null)
            {
                BFDebug.Assert("Invalid FeedType, could not be processed");
                return null;
            }

            // Hidden feed types give null, the same result as a parse failure.
            if (feedType.Hidden)
                return null;


			// The server's type field becomes OwnerType.
			return new FeedMessage(owner, type, ownerName, sid, created, feedType, payload);
		}
		return null;
	}
	#endregion
}
