/*
 * Keeps the player's friend list, friend suggestions, incoming friend invites and outgoing request
 * IDs in one lazily created shared instance. Friends come from the "social" session data.
 * Suggestions come from the builder sim's recommended cards and invites from the friend mailbox,
 * both resolved through PlayerInfoManagerUX; uncached players are fetched in one batch whose
 * callback finishes the work later. _friendBFIDs is the membership index behind IsFriend,
 * TotalFriends and the filters, so it changes together with Friends. Each populate step raises
 * ConnectionsUpdated for the UI, and Update re-reads friends on a timed poll.
 */
using System;
using System.Collections.Generic;

using EVVONEX;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.UX.RTS;
using EVVONEX.Core;


/// <summary>
/// Friend manager UX.
/// </summary>
public class FriendManagerUX 
{
	public const int MAX_FRIEND_HISTORY = 100;
	public const int NUM_SUGGESTIONS = 10;

	private static FriendManagerUX _instance = null;
	public readonly TimeSpan MIN_POLL_INTERVAL = TimeSpan.FromSeconds(MIN_POLL_INTERVAL_IN_SECONDS);
	public readonly TimeSpan MAX_POLL_INTERVAL = TimeSpan.FromSeconds(MAX_POLL_INTERVAL_IN_SECONDS);
	public const double MAX_POLL_INTERVAL_IN_SECONDS = 60.0;
	public const double MIN_POLL_INTERVAL_IN_SECONDS = 5.0;
	/// <summary>
	/// One full maximum interval per unit: 1 / 60 ≈ 0.0167 per second.
	/// </summary>
	private const double RAMP_REQUEST_DECAY_RATE_PER_SECOND = 1.0 / MAX_POLL_INTERVAL_IN_SECONDS;

	public List< Friend > Friends = new List< Friend >();
	public List< Friend > PendingFriendRequests = new List<Friend>();
	public List< Friend > SuggestedToFriend = new List< Friend >(); //people to friendzy

	public BFBindable< int > PendingFriendRequestCount = new BFBindable<int>();
	
	/// <summary>
	/// Membership index of friend BFIDs; IsFriend, TotalFriends and the suggestion filter read this
	/// list, not Friends.
	/// </summary>
	private List< long > _friendBFIDs = new List< long >();
	/// <summary>
	/// Maps a sender BFID to its invite mail id while that sender's player info is being fetched,
	/// so the fetch callback can attach MailId.
	/// </summary>
	private Dictionary<long, string> pendingFriendMailIds = new Dictionary<long, string>();	
	private List<long> _outgoingFriendRequests = new List<long>();
	
	/// <summary>
	/// The default DateTime is the minimum value, so the first Update call finds the interval
	/// exceeded.
	/// </summary>
	public DateTime lastPoll = new DateTime();
	public long timeStamp;
	/// <summary>
	/// Stays true until PopulateFriends finds a "friends" entry, so InitialGetFriends keeps
	/// reloading until then.
	/// </summary>
	public bool _initial = true;
	private RTSBuilderSim _builderSim;

	public FriendManagerUX()
	{
		// The sim reference is captured once; PopulateFriends reads session data through it, while
		// PopulateSuggested reads Anvil.BuilderSim on each call.
		_builderSim = Anvil.BuilderSim;
	}
	
	public static FriendManagerUX Instance
	{
		// Creates the shared instance on first access; after Kill the next access builds a new one
		// with empty lists.
		get { 
			if( _instance == null )
				_instance = new FriendManagerUX();
			
			return _instance;
		}
	}

	public int TotalFriends 
	{
		get {
			// Counts the ID index, not the Friends list.
			return _friendBFIDs.Count;
		}
	}

	public void Kill()
	{
		_instance = null;
	}

	public void InitialGetFriends()
	{		
		//just double make sure the sessionId isn't null			
		if( Anvil.Session != null && Anvil.Session.SessionID != null && _initial )
		{
			PopulateFriends();
			PopulateSuggested();
			PopulatePendingFriends();
			PruneOutActualFriends();
		}
	}
	
	
	private void AddFriend( UserInfo user )
	{
		// The ID check prevents duplicate IDs, while Friends.Contains depends on how Friend
		// compares for equality.
		if( !_friendBFIDs.Contains(user.BFID) )
			_friendBFIDs.Add( user.BFID );
		
		Friend newFriend = user.ToFriend();
		if( !Friends.Contains(newFriend) )
		{
			newFriend.IsFriend = true;
			Friends.Add(newFriend);
		}
		
		// A new friend is no longer a suggestion, so it leaves SuggestedToFriend.
		if( SuggestedToFriend.Contains( newFriend ) )
		{
			newFriend.Suggested = false;
			SuggestedToFriend.Remove( newFriend );
		}
		
	}
	
	
	public void RemoveFriend( long bfid )
	{
		_friendBFIDs.Remove(bfid);
		// Removes only the first Friend with this BFID; suggestions and pending requests are left
		// as they are.
		Friend friendToRemove = Friends.Find (friend => {
			return friend.BFID == bfid;
		});
		
		if( friendToRemove != null )
			Friends.Remove(friendToRemove);
	}

	
	public bool IsFriend( long bfid )
	{
		return _friendBFIDs.Contains(bfid);
	}

	
	public bool IsFriend( UserInfo user )
	{
		return _friendBFIDs.Contains(user.BFID);
	}

	public bool SentFriendRequestTo( long bfid )
	{
		return _outgoingFriendRequests.Contains (bfid);
	}
	
	private void PopulateFriends()
	{
		// When the "social" data or its "friends" map is absent, nothing is cleared and no event
		// is raised.
		Dictionary<string, object> data = _builderSim.GetSessionData< Dictionary< string, object > >("social");
		if( data != null )
		{
			Dictionary<string, object> friends;
			if( data.TryGetValueAs( "friends", out friends ) && friends != null )
			{
				// Both lists are rebuilt from scratch, so friends removed on the server disappear
				// locally.
				Friends.Clear();
				_friendBFIDs.Clear();
				
				foreach (KeyValuePair<string, object> item in friends) 
				{
					Dictionary<string, object> friend = item.Value as Dictionary<string, object>;
					object timestamp;
					Friend currentFriend = UserInfo.CreateFrom( friend ).ToFriend();
					if (friend.TryGetValue ("added_ts", out timestamp)) {
						// The unboxing cast needs a boxed long; any other numeric type throws
						// InvalidCastException.
						currentFriend.Timestamp = (long)timestamp;
					}
					
					AddFriend (currentFriend);
				}
				
				_initial = false;
				Anvil.ActiveUX.RaiseEvent( RTSBaseModeUX.RTSUXEventType.ConnectionsUpdated );
			}		
		}
	}
	
	public void PopulateSuggested()
	{
		List<long> bfids = new List<long>();

		// Cached players become suggestions at once; uncached ones are collected and fetched in a
		// single batch.
		for( int i = 0 ; i < Anvil.BuilderSim.RecommendedFriendCards.Count ; i++ )
		{
			Friend managerFriend = new Friend(Anvil.BuilderSim.RecommendedFriendCards[i].BFID);
			UserInfo userInfo = PlayerInfoManagerUX.Instance.UpdateAndReturnInfo( managerFriend );
			if( userInfo != null )
			{
				managerFriend = userInfo.ToFriend();
				// Skips anyone already a friend or already suggested; SuggestedToFriend is not
				// cleared here, so repeated calls only add.
				if( !managerFriend.IsFriend && !IsFriend(managerFriend.BFID) && !SuggestedToFriend.Contains(managerFriend) )
				{
					managerFriend.Suggested = true;
					SuggestedToFriend.Add( managerFriend );
				}
			}
			else
			{
				bfids.Add(managerFriend.BFID);
			}
		}

		if( bfids.Count > 0 )
		{
			// The callback runs after the fetch, applies the same filter and raises the event
			// again, so the UI can update twice.
			PlayerInfoManagerUX.Instance.GetNeededPlayerInfo( bfids, (List<UserInfo> list) => {
				for( int i = 0 ; i < list.Count ; ++i )
				{
					Friend managerFriend = list[i].ToFriend();
					if( !managerFriend.IsFriend && !IsFriend(managerFriend.BFID) && !SuggestedToFriend.Contains(managerFriend) )
					{
						managerFriend.Suggested = true;
						SuggestedToFriend.Add( managerFriend );
					}	
				}
								
				Anvil.ActiveUX.RaiseEvent( RTSBaseModeUX.RTSUXEventType.ConnectionsUpdated );
			} );
		}

		Anvil.ActiveUX.RaiseEvent( RTSBaseModeUX.RTSUXEventType.ConnectionsUpdated );		
	}
	
	
	public void PopulatePendingFriends()
	{
		List<long> bfids = new List<long>();

		pendingFriendMailIds.Clear();
		
		// Walks backwards so RemoveAt(i) shifts only visited entries. Example: invites [A m1, B
		// m2, A m3] with A and B uncached: i = 2 queues A with m3, i = 1 queues B, i = 0 finds A
		// queued and deletes m1.
		for (int i = MailManagerUX.FriendMailbox.PendingInvites.Count - 1; i >= 0 ; i--) 
		{
			MailMessage mail = MailManagerUX.FriendMailbox.PendingInvites[i];
			Friend managerFriend = new Friend(mail.BFID);
			// The map is cleared above and filled only in the fetch branch below, so this catches
			// a second invite from a sender already queued in this pass.
			if (pendingFriendMailIds.ContainsKey(managerFriend.BFID))
			{
				MailManagerUX.FriendMailbox.DeleteFriendRequest (mail.Id);
				MailManagerUX.FriendMailbox.PendingInvites.RemoveAt(i);
				continue;
			}
			
			UserInfo userInfo = PlayerInfoManagerUX.Instance.UpdateAndReturnInfo( managerFriend );
			if( userInfo != null)
			{
				managerFriend = userInfo.ToFriend();
				if( !PendingFriendRequests.Contains(managerFriend) )
				{
					managerFriend.IsPending = true;
					managerFriend.MailId = mail.Id;
					PendingFriendRequests.Add(managerFriend);
				}
			}
			else
			{
				bfids.Add (managerFriend.BFID);
				// The check above makes the key new, so Add cannot throw here.
				pendingFriendMailIds.Add(managerFriend.BFID, mail.Id);
			}			
		}
		
		if( bfids.Count > 0)
		{
			PlayerInfoManagerUX.Instance.GetNeededPlayerInfo( bfids, (List<UserInfo> list) => {
				for( int i = 0 ; i < list.Count ; ++i )
				{
					Friend managerFriend = list[i].ToFriend();
					if(!PendingFriendRequests.Contains(managerFriend) )
					{
						managerFriend.IsPending = true;						
						// Restores the mail id saved for this sender before the fetch.
						if (pendingFriendMailIds.ContainsKey(managerFriend.BFID))
						{
							managerFriend.MailId = pendingFriendMailIds[managerFriend.BFID];
						}
						
						PendingFriendRequests.Add(managerFriend);
						PendingFriendRequestCount.Value = PendingFriendRequests.Count;
					}
				}
				
				Anvil.ActiveUX.RaiseEvent( RTSBaseModeUX.RTSUXEventType.ConnectionsUpdated );
			} );
		}

		Anvil.ActiveUX.RaiseEvent( RTSBaseModeUX.RTSUXEventType.ConnectionsUpdated );	
		// Set now for cached invites; the callback sets it again as fetched ones arrive.
		PendingFriendRequestCount.Value = PendingFriendRequests.Count;
	}
	
	// For do things like get recent friends
	public Friend ParseFriendFromServer( object obj )
	{
		// -1 marks a server entry with no "timestamp" key.
		long timestamp = -1;
		Dictionary<string, object> converted = obj as Dictionary<string, object>;
		object tsObj;
		if (converted.TryGetValue("timestamp", out tsObj))
		{
			timestamp = (long)tsObj;
		}
		Friend currentFriend = UserInfo.CreateFrom( obj as Dictionary<string, object> ).ToFriend();
		currentFriend.Timestamp = timestamp;
		return currentFriend;
	}

	public void Update( bool forceUpdate = false )
	{
		// Polls when more than ProtoGlobals.RequestFollowerUpdateInterval seconds have passed, or
		// when forced.
		if( (Anvil.Session.Now - lastPoll).TotalSeconds > EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.ProtoGlobals.RequestFollowerUpdateInterval
		   || forceUpdate )		
		{
			if( !Anvil.Session.SessionID.IsNullOrEmpty() )
			{
				PopulateFriends();
				PruneOutActualFriends();
			}
			// Set even when there is no session ID, so a skipped attempt still waits a full
			// interval.
			lastPoll = Anvil.Session.Now;
		}
	}

	public void RemoveFriendRequest( Friend friend, bool forceDelete = true )
	{
		PendingFriendRequests.Remove( friend );
		// forceDelete is passed through to the mailbox, and the bound count is refreshed after.
		MailManagerUX.FriendMailbox.DeleteFriendRequest( friend, forceDelete );
		PendingFriendRequestCount.Value = PendingFriendRequests.Count;
	}

	public void AddOutgoingFriendRequest( long bfid )
	{
		// Keeps the list free of duplicate IDs.
		if( !_outgoingFriendRequests.Contains( bfid ) )
			_outgoingFriendRequests.Add( bfid );
	}

	public void RemoveOutgoingFriendRequest( long bfid )
	{
		_outgoingFriendRequests.Remove( bfid );
	}

	private void PruneOutActualFriends()
	{
		// Keeps requests to players who are not yet friends; the list is replaced only when at
		// least one entry was dropped.
		List< long > actuallyOutgoing = new List< long >();
		bool pruned = false;
		foreach( long bfid in _outgoingFriendRequests )
		{
			if( !IsFriend(bfid) ) 
				actuallyOutgoing.Add( bfid );
			else
				pruned = true;
		}
		if( pruned )
			_outgoingFriendRequests = actuallyOutgoing;
	}
	
}
