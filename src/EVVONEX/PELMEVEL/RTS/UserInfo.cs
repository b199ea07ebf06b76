/*
 * Carries a summary of a player's public profile: id, name, level, trophies, patron, temple level,
 * guild and shared card. It can be built from a running simulation or from a keyed data map. Both
 * factory methods report a silent client exception and fill in "zeus" as the patron when none is
 * found. SetInfoFields copies one instance's fields into another, and ToFriend uses it to fill a
 * Friend. Save and Load use a versioned, compact binary layout that covers only some of the
 * fields.
 */
using System;
using System.Collections.Generic;

using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
	public class UserInfo : IRegisteredSerializable
	{
		/// <summary>
		/// Each version appends fields: version 2 adds level, trophies and patron, version 3 adds
		/// temple level, and version 4 adds guild id and guild name.
		/// </summary>
		private const ushort VERSION = 4;

		public long BFID = -1;
		public string Name = string.Empty;
		public string GuildName;
		public long GuildID = -1;
		public int Level = 1;
		public int Followers;
		public int Friends;
		public int Followed;
		public int Trophies;
		public string Patron = string.Empty;
		public int TempleLevel = 1;
		public RuntimeCardReference SharedCard;
		
		public UserInfo () {}
		
		public static UserInfo CreateFrom (RTSBuilderSim sim) {
			// Without a player, the id and guild id stay -1, and the name comes from the map's
			// friendly name.
			UserInfo info = new UserInfo {
				BFID = sim.Player != null ? sim.Player.BFID : -1,
				Name = sim.Player != null ? sim.Player.Name : sim.Map.FriendlyName,
				Level = sim.GetPlayerLevel (),
				Trophies = sim.GetResourceAmount (RTSResource.trophies).ToInt(),
				Patron = sim.GetCurrentGodName(),
				TempleLevel = sim.GetTempleLevel(),
				GuildID = sim.Player != null ? sim.Player.GuildID : -1
			};
			
			if (string.IsNullOrEmpty (info.Patron)) {
				Anvil.Anvil.SendSilentClientException(string.Format("User {0} has no god",info.BFID));
				info.Patron = "zeus";
			}
			
			return info;
		}
		//-----------------------------------------------------------------
		public Friend ToFriend () {
			Friend f = new Friend (BFID);
			f.SetInfoFields (this);
			
			return f;
		}
		
		//-----------------------------------------------------------------
		public void SetInfoFields (UserInfo info) {
			BFID = info.BFID;
			Name = info.Name;
			Level = info.Level;
			Trophies = info.Trophies;
			Followers = info.Followers;
			Friends = info.Friends;
			Followed = info.Followed;
			Patron = info.Patron;
			SharedCard = info.SharedCard;
			GuildID =info.GuildID ;
			GuildName =info.GuildName;
			TempleLevel = info.TempleLevel;
		}

		public void ReadSharedCard(Dictionary<string, object> data)
		{
			object card;

			// A missing entry and any decoding failure both leave an empty RuntimeCardReference
			// rather than null.
			if (data.TryGetValue ("shared_card", out card)) {
				var cardString = (string)card;
				try
				{
					SharedCard = SimSerializationTypeRegistry.Instance.Base64DecodeAndDeserialize<RuntimeCardReference>(cardString, (reg, reader) => {
						return reader.Read<RuntimeCardReference>();
					});
				} catch(Exception e) {

					Anvil.Anvil.SendSilentClientException(string.Format("ReadSharedCard ran into an error. {0}",e));
					SharedCard = new RuntimeCardReference();
				}
			} else {
				SharedCard = new RuntimeCardReference ();
			}
			
		}
		//-----------------------------------------------------------------
		public static UserInfo CreateFrom (Dictionary<string, object> data) {
			UserInfo info = new UserInfo ();
			object value;
			
			if (data.TryGetValue ("bfid", out value)) {
				info.BFID = (long)value;
			}
			if (data.TryGetValue ("name", out value)) {
				info.Name = (string)value;
			}
			if (data.TryGetValue ("level", out value)) {
				// Numbers in the map are unboxed as long and then narrowed, because unboxing a
				// boxed long directly to int throws.
				info.Level = (int)(long)value;
			}
			if (data.TryGetValue ("trophies", out value) && value != null) {
				info.Trophies = (int)(long)value;
			}
			if (data.TryGetValue ("follower_count", out value) && value != null) {
				info.Followers = (int)(long)value;
			}
			if (data.TryGetValue ("friends_count", out value) && value != null) {
				info.Friends = (int)(long)value;
			}
			if (data.TryGetValue ("followed", out value)) {
				// Only the number of entries in the followed list is kept. A value that is not a
				// List<object> leaves Followed at 0.
				var followed = value as List<object>;
				if (followed != null) info.Followed = followed.Count;
			}
			if (data.TryGetValue ("patron", out value)) {
				info.Patron = (string)value;
			}
			if (data.TryGetValue ("temple_level", out value)) {
				info.TempleLevel = (int)(long)value;
			}

			if( data.TryGetValue("guild", out value ) )
			{
				// A present "guild" entry is expected to hold a dictionary with "gid" and
				// "name"; if it is null or "gid" is missing or null, the guild fields keep their defaults.
				Dictionary<string, object> gdata = value as Dictionary<string, object>;
				if (gdata != null && gdata.TryGetValue("gid", out value) && value != null) {
					info.GuildID = (long)value;
					// A missing name leaves the out value null, so GuildName becomes null.
					gdata.TryGetValue("name", out value );
					info.GuildName = (string) value;
				}
			}
						
			info.ReadSharedCard(data);
			if(string.IsNullOrEmpty(info.Patron))
			{
				Anvil.Anvil.SendSilentClientException(string.Format("User {0} has no god",info.BFID));
				info.Patron = "zeus";
			}

			return info;
		}

		//-----------------------------------------------------------------
		public void Save (EVVONEX.Core.Serialization.SerializationTypeRegistry registry, System.IO.BinaryWriter writer) {
			
			writer.Write (VERSION);
			
			// Followers, Friends, Followed and SharedCard are not written, so Load leaves them at
			// whatever values the instance already had. The 7-bit encoding keeps small numbers
			// short.
			writer.Write7BitEncodedInt64(BFID);
			// Null strings are written as empty, so they load back as empty strings rather than
			// null.
			writer.Write (Name == null ? string.Empty : Name);
			
			writer.Write7BitEncodedInt32(Level);
			writer.Write7BitEncodedInt32(Trophies);
			writer.Write (Patron == null ? string.Empty : Patron);
			
			writer.Write7BitEncodedInt32(TempleLevel);
			writer.Write7BitEncodedInt64(GuildID);
			writer.Write (GuildName == null ? string.Empty : GuildName);
		}
		
		//-----------------------------------------------------------------
		public void Load (EVVONEX.Core.Serialization.SerializationTypeRegistry registry, System.IO.BinaryReader reader) {
			ushort version = reader.ReadVersion(VERSION, null);

			if (version >= 1) {
				BFID = reader.Read7BitEncodedInt64();
				Name = reader.ReadString ();
			}
			
			if (version >= 2) {
				Level = reader.Read7BitEncodedInt32();
				Trophies = reader.Read7BitEncodedInt32();
				Patron = reader.ReadString ();
				// Version 2 data has no temple level, so it keeps its prior value, which is 1 on a
				// new instance.
				if (version >= 3)
				{
					TempleLevel = reader.Read7BitEncodedInt32();
				}
			} else {
				// Data older than version 2 gets level 0, no trophies and the patron "zeus", even
				// though the field default for level is 1.
				Level = 0;
				Trophies = 0;
				Patron = "zeus";
			}
			
			if( version >= 4 )
			{
				GuildID = reader.Read7BitEncodedInt64();
				GuildName = reader.ReadString();
			}
		}
	}

}
