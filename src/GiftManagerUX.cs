/*
 * Holds incoming gift mail and merges it with gifts already claimed in the builder sim into one
 * gift list. PopulateMailMessages handles a server mail response: it keeps unseen messages whose
 * gift can be claimed, requests missing sender info, marks unread ones read, then calls
 * BringGiftsIntoSessionData. That step asks the server for gift data only when a message has no
 * entry in the "msgs_gifts" session data, and GiftSessionDataResponse then drops messages still
 * missing from it. GiftList is a cache rebuilt when its size no longer matches the two sources.
 */
using System;
using System.Collections.Generic;

using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.UX.RTS;

public class GiftManagerUX : MailManagerUX 
{
	private static GiftManagerUX _instance = null;

	public bool GettingNewMessages;
	public bool FetchingGifts;

	public List<MailMessage> _messageList = new List<MailMessage>(50);
	private List<RTSBuilderSim.GiftData> mGiftList = new List<RTSBuilderSim.GiftData>();
	public BFBindable<int> UnreadInInbox = new BFBindable<int>();

	public GiftManagerUX() : base() { }

	/// <summary>
	/// new hides the base Instance, so only callers going through this type get a GiftManagerUX.
	/// </summary>
	public static new GiftManagerUX Instance
	{
		get 
		{ 
			if( _instance == null )
				_instance = new GiftManagerUX();
						
			return _instance;
		}
	}
	
	public void Kill()
	{
		_instance = null;
	}

	public List<MailMessage> MessageList
	{
		get
		{
			if( _messageList == null )
				_messageList = new List<MailMessage>();

			return _messageList;
		}
	}
		
	public int UnclaimedGiftCount
	{ 
		get 
		{
			// Counts entries whose Claimed flag is false, across both messages and claimed gifts.
			int claimedGifts = 0;
			foreach( RTSBuilderSim.GiftData data in GiftList )				
			{
				if( !data.Claimed )
					claimedGifts++;
			}

			return claimedGifts;
		} 
	}
	
		
	public List<RTSBuilderSim.GiftData> GiftList
	{
		get
		{
			if( mGiftList == null )
				mGiftList = new List<RTSBuilderSim.GiftData>();

			// The cached list is reused while its size equals messages plus claimed gifts.
			// Example: 3 messages and 2 claimed gifts reuse a 5-entry list; MarkGiftListDirty
			// empties it, so the next read rebuilds unless both sources are empty.
			if( mGiftList.Count == ( MessageList.Count + Anvil.BuilderSim.GiftsClaimed.Count ) )
				return mGiftList;

			mGiftList.Clear();
			for( int i = 0 ; i < MessageList.Count ; i++ )
				mGiftList.Add(MessageList[i].ToGiftData());

			// Claimed gifts follow the message gifts in the list.
			mGiftList.AddRange(Anvil.BuilderSim.GiftsClaimed);

			return mGiftList;
		}
	}

	public void MarkGiftListDirty()
	{
		mGiftList.Clear();
	}
	
	public void BringGiftsIntoSessionData()
	{
		FetchingGifts = true;
		List<string> sentIds = new List<string>();
		
		Dictionary<string, object> fetched = new Dictionary<string, object>();
		fetched = Anvil.BuilderSim.GetSessionData< Dictionary<string, object> >( "msgs_gifts" );
		bool needToRequest = false;
		
		// One message missing from session data triggers a fetch of every message id, not only the
		// missing one.
		for(int i = 0 ; i < MessageList.Count ; i++ )
		{
			if( fetched == null || !fetched.ContainsKey(MessageList[i].Id) ) //game session data, also check server
				needToRequest = true;
			
			sentIds.Add(MessageList[i].Id);
		}	

		if(sentIds.Count > 0 && needToRequest)
		{
			Anvil.Session.FetchGiftMail(GiftSessionDataResponse, sentIds);
		}
		else
		{
			FetchingGifts = false;
			// No fetch is needed, so the flag and connecting popup are cleared here instead of in
			// the response handler.
			UIManager.Instance.HideConnectingPopup();
		}
	}

	// Drop the messages whose gift data is not in Session Data
	public void GiftSessionDataResponse( EVVONEX.Server.Response res )
	{
		Dictionary<string, object> fetched = new Dictionary<string, object>();
		fetched = Anvil.BuilderSim.GetSessionData<Dictionary<string, object>>("msgs_gifts");
       	// With no gift data, no message has a gift behind it, so all are dropped.
       	if( fetched == null )
		{
			_messageList.Clear();
		}
		else
		{
			// Walks backwards so RemoveAt does not skip the next entry.
			for( int i = _messageList.Count - 1 ; i >= 0 ; i-- )
			{
				if( !fetched.ContainsKey(_messageList[i].Id) )
					_messageList.RemoveAt(i);
			}		
		}

		FetchingGifts = false;
		UIManager.Instance.HideConnectingPopup();
	}

	
	public override void Reset()
	{
		_messageList.Clear();
		_initial = true;			
	}
		
	protected override void PopulateMailMessages( EVVONEX.Server.Response res )
	{		
		if(!res.IsError && res.Data != null)
		{		
			List<object> data = res.Data as List<object>;
			// A response that is not a list ends the method here, skipping every step below.
			if (data == null) { return; }
			
			List<string> read = new List<string>();
			// server should be sending us a list in order of newest to oldest
			for( int i = 0 ; i < data.Count ; i++ )
			{
				MailMessage mm = ParseMailMessageFromServer( data[i] );
				if(mm != null) //could be a bad parse
				{
					// add the stuff to the thinger
					if( !_messageList.Contains(mm) )
					{
						// Only claimable gifts are kept, but an unread message is queued for
						// marking read either way.
						if( RTSBuilderSim.CanClaimPlayerGift(mm.GiftPayload) )
						{
							_messageList.Add(mm);
							newMessages = true;
							MarkGiftListDirty();
						}
						
						if( !mm.Read ) {
							read.Add(mm.Id);
						}						
					}
				}
			}
			// fill in the stuff to the thinger

			List<long> missingPlayerInfo = new List<long>();

			for( int i = 0 ; i < _messageList.Count ; i++ )
			{
				// Collects each sender BFID missing from PlayerInfoCache once; the fetch below is
				// started with no callback.
				if( !PlayerInfoManagerUX.Instance.PlayerInfoCache.ContainsKey( _messageList[i].BFID ) && !missingPlayerInfo.Contains( _messageList[i].BFID ) )
					missingPlayerInfo.Add( _messageList[i].BFID );
			}

			if( missingPlayerInfo.Count > 0 )
			{
				PlayerInfoManagerUX.Instance.GetNeededPlayerInfo( missingPlayerInfo, null );
			}

			base.PopulateMailMessages(res);
			_initial = false;
			
			Anvil.ActiveUX.RaiseEvent(RTSBaseModeUX.RTSUXEventType.MailUpdated);
			
			if( read.Count > 0 )
				Anvil.Session.MarkGiftMailRead( read.ToArray() , null );
			
			// Everything fetched was marked read above, so the inbox count resets to zero.
			UnreadInInbox.Value = 0;
			
		}

		// Runs for error responses too.
		BringGiftsIntoSessionData();

		GettingNewMessages = false;

	}
	
	public override void MarkMailForDelete(string id)
	{
		// Walks backwards and removes every message with this id.
		for( int i = _messageList.Count - 1 ; i >= 0 ; --i )
		{
			MailMessage cur = _messageList[i];
			if( cur.Id == id )
				_messageList.RemoveAt( i );			
		}
	}
}
