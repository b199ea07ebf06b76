/*
 * Data model of a guild, its members and pending invites, with linear lookups over the member
 * list. GuildMembers starts null, so ContainsMember, GetLeader and IsOfficer need it assigned
 * before use.
 */
using UnityEngine;
using System.Collections.Generic;

using EVVONEX.Anvil;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.RTS;

public class Guild
{
	public long GID = 0;
	public bool Open = false;
	public string Name = null;
	public string Motto = null;
	public string MOTD = null;
	public string Lang = null;
	public string CC = null;
	public long Channel = 0;
	public long GuildmasterBFID = 0;
	public long CreatedTimestamp = 0;
	public long UpdatedTimestamp = 0;
	public long PeriodTimestamp = 0;
	public int Points_total = 0;
	public int Points_period = 0;
	
	public int TotalMembers = 0;
	
	public List<GuildMember> GuildMembers;
	public List<GuildInvite> GuildInvites;
	
	public Guild()
	{
		
	}

	public bool ContainsMember( long bfid )
	{
		for( int i = 0 ; i < GuildMembers.Count ; i++ )
		{
			if( GuildMembers[i].BFID == bfid )
				return true;
		}
		return false;
	}

	/// <summary>
	/// Returns the first member ranked Leader, or null when no member is.
	/// </summary>
	public GuildMember GetLeader()
	{
		for( int i = 0 ; i < GuildMembers.Count ; i++ )
		{
			if(GuildMembers[i].GuildRank == MemberType.Leader)
				return GuildMembers[i];
		}
		return null;
	}

	/// <summary>
	/// True only for Officer rank; a Leader with the same BFID gives false.
	/// </summary>
	public bool IsOfficer( long bfid )
	{
		for( int i = 0 ; i < GuildMembers.Count ; i++ )
		{
			GuildMember member = GuildMembers[i];
			if( member.BFID == bfid && member.GuildRank == MemberType.Officer )
				return true;
		}
		return false;
	}
	
	/// <summary>
	/// A GuildMember holds None (3) until a rank is assigned.
	/// </summary>
	public enum MemberType : int 
	{
		Leader = 0, //This order needs to be the same as the server for defaults
		Officer = 1, 
		Member = 2,
		None = 3
	};
	
	public class GuildInvite
	{
		public long ToBFID = 0;
		public long FromBFID = 0;
		public string FromName = null;
		public string ToName = string.Empty;
		public long TimestampSent = 0;
		
		public bool ready = false;
		public int ToTrophies = 0;
		public int ToLevel = 0;
		
		public GuildInvite()
		{ 
			
		}
	}
	
	/// <summary>
	/// Adds guild rank, points and activity fields to the player data of UserInfo.
	/// </summary>
	public class GuildMember : UserInfo
	{
		public MemberType GuildRank = MemberType.None;
		public long JoinedTimestamp = 0;
		public int Points_Total = 0;
		public int Points_Period = 0;
		public long LastActive = 0;
		public long GID = 0;
		
		public GuildMember()
		{
			
		}
	}
}
