/*
 * Keeps the incoming friend requests and their unread count. Each fill parses server items with
 * the shared base parser. A request whose sender is already in the session's friends data is
 * deleted on the server instead of being listed. Senders missing from the player info cache are
 * then fetched in one batch. Afterwards the fill raises MailUpdated and asks the friend manager to
 * rebuild its pending friends.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Anvil;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.Server;
using EVVONEX.UX.RTS;

public class FriendMailbox : MailManagerUX
{
	private List<MailMessage> _messageList = new List<MailMessage>(50);

	public BFBindable<int> UnreadInInbox = new BFBindable<int>();

	public List<MailMessage> PendingInvites
	{
		get
		{
			return _messageList;
		}
	}

	public override void Reset()
	{
		_messageList.Clear();
		_initial = true;
	}

	protected override void PopulateMailMessages(Response res)
	{
		if (res.Data == null)
		{
			return;
		}
		Dictionary<string, object> friends = Anvil.BuilderSim.GetSessionData<Dictionary<string, object>>("social");
		// The social session data is replaced by its friends entry, whose keys are sender BFIDs as
		// strings, as the lookup below shows.
		friends.TryGetValueAs("friends", out friends);
		List<object> messages = res.Data as List<object>;
		if (messages == null)
		{
			return;
		}
		for (int i = 0; i < messages.Count; i++)
		{
			MailMessage mailMessage = ParseMailMessageFromServer(messages[i]);
			// Contains compares by Id through MailMessage.Equals, so requests already listed are
			// skipped on later fills.
			if (mailMessage != null && !_messageList.Contains(mailMessage))
			{
				if (friends == null || !friends.ContainsKey(mailMessage.BFID.ToString()))
				{
					_messageList.Add(mailMessage);
					newMessages = true;
					if (!mailMessage.Read)
					{
						UnreadInInbox.Value++;
					}
				}
				else
				{
					DeleteFriendRequest(mailMessage.Id);
				}
			}
		}
		List<long> missingBfids = new List<long>();
		for (int j = 0; j < _messageList.Count; j++)
		{
			if (!PlayerInfoManagerUX.Instance.PlayerInfoCache.ContainsKey(_messageList[j].BFID) && !missingBfids.Contains(_messageList[j].BFID))
			{
				missingBfids.Add(_messageList[j].BFID);
			}
		}
		if (missingBfids.Count > 0)
		{
			PlayerInfoManagerUX.Instance.GetNeededPlayerInfo(missingBfids, null);
		}
		base.PopulateMailMessages(res);
		_initial = false;
		Anvil.ActiveUX.RaiseEvent(RTSBaseModeUX.RTSUXEventType.MailUpdated);
		FriendManagerUX.Instance.PopulatePendingFriends();
	}

	public void DeleteFriendRequest(Friend friend, bool forceDelete = true)
	{
		for (int index = _messageList.Count - 1; index >= 0; index--)
		{
			MailMessage mailMessage = _messageList[index];
			// A request matches by mail Id or by sender BFID, so every listed request from that
			// sender is removed, and each removal raises MailUpdated.
			if (mailMessage.Id == friend.MailId || mailMessage.BFID == friend.BFID)
			{
				_messageList.RemoveAt(index);
				Anvil.ActiveUX.RaiseEvent(RTSBaseModeUX.RTSUXEventType.MailUpdated);
			}
		}
		UnreadInInbox.Value--;
		if (forceDelete)
		{
			Anvil.Session.MarkFriendMailDelete(friend.MailId);
		}
	}

	public void DeleteFriendRequest(string mailId)
	{
		Anvil.Session.MarkFriendMailDelete(mailId);
	}
}
