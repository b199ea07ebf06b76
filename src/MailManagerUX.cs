/*
 * Coordinates mail polling for the main mailbox, the friend-request mailbox and gift mail, and
 * holds the parser their fills share. Static, lazily created singletons hold the two mailboxes.
 * One static _initial flag chooses between fetching all three lists in full and asking the server
 * only for unread counts. Update polls once the configured interval has passed, and the
 * unread-count reply refetches just the lists whose server count is ahead of the local one.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Anvil;
using EVVONEX.Core.Localization;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Server;
using EVVONEX.UX.RTS;

public class MailManagerUX
{
	public const int MAX_MAIL_HISTORY = 50;

	public const double MAX_POLL_INTERVAL_IN_SECONDS = 60.0;

	public const double MIN_POLL_INTERVAL_IN_SECONDS = 5.0;

	public const string GUILD_INVITE = "guild_invite";

	public const string SHARED_USAGE = "shared_usage";

	protected const double RAMP_REQUEST_DECAY_RATE_PER_SECOND = 1.0 / 60.0;

	private static Mailbox _mailbox;

	private static FriendMailbox _friendMailbox;

	protected int _rampRequestCount;

	public readonly TimeSpan MIN_POLL_INTERVAL = TimeSpan.FromSeconds(MIN_POLL_INTERVAL_IN_SECONDS);

	public readonly TimeSpan MAX_POLL_INTERVAL = TimeSpan.FromSeconds(MAX_POLL_INTERVAL_IN_SECONDS);

	public bool newMessages;

	public static DateTime lastPoll;

	public static BFBindable<int> TotalUnreadInInbox = new BFBindable<int>();

	/// <summary>
	/// Static, so Mailbox and FriendMailbox share one flag. Their Reset overrides set it back to
	/// true, and a completed fill of either list clears it.
	/// </summary>
	protected static bool _initial = true;

	public static Mailbox Mailbox
	{
		get
		{
			if (_mailbox == null)
			{
				_mailbox = new Mailbox();
			}
			return _mailbox;
		}
	}

	public static FriendMailbox FriendMailbox
	{
		get
		{
			if (_friendMailbox == null)
			{
				_friendMailbox = new FriendMailbox();
			}
			return _friendMailbox;
		}
	}

	/// <summary>
	/// Drops both singletons, so the next access to Mailbox or FriendMailbox creates empty ones;
	/// _initial and TotalUnreadInInbox keep their values.
	/// </summary>
	public static void Kill()
	{
		_mailbox = null;
		_friendMailbox = null;
	}

	public static void InitialGetMail()
	{
		// The full fetch runs only while _initial is set, and each response arrives through that
		// list's PopulateMailMessages. Once a fill has cleared _initial, later calls fall back to
		// the unread-count check.
		if (Anvil.Session != null && Anvil.Session.SessionID != null && _initial)
		{
			TotalUnreadInInbox.Value = 0;
			Anvil.Session.GetMail(Mailbox.PopulateMailMessages);
			Anvil.Session.GetFriendMail(FriendMailbox.PopulateMailMessages);
			Anvil.Session.GetGiftMail(GiftManagerUX.Instance.PopulateMailMessages);
		}
		else if (!_initial)
		{
			UpdateMailMessages();
		}
	}

	protected static void UpdateMailMessages()
	{
		if (Anvil.Session != null && Anvil.Session.SessionID != null)
		{
			if (!_initial)
			{
				Anvil.Session.CheckMailUnread(GetUnreadCountResponse);
				return;
			}
			Anvil.Session.GetMail(Mailbox.PopulateMailMessages);
			Anvil.Session.GetFriendMail(FriendMailbox.PopulateMailMessages);
			Anvil.Session.GetGiftMail(GiftManagerUX.Instance.PopulateMailMessages);
		}
	}

	private static void GetUnreadCountResponse(Response res)
	{
		if (res.IsError)
		{
			return;
		}
		Dictionary<string, object> counts = res.Data as Dictionary<string, object>;
		object value;
		// Each list is refetched only when the server reports more unread items than are counted
		// locally. For example, a local ServerUnreadCount of 3 against a server mail count of 5
		// triggers GetMail, while 5 against 5 does not.
		if (counts.TryGetValue("mail", out value) && Mailbox.ServerUnreadCount < (int)(long)value)
		{
			Anvil.Session.GetMail(Mailbox.PopulateMailMessages);
		}
		if (counts.TryGetValue("friends", out value) && FriendMailbox.UnreadInInbox.Value < (int)(long)value)
		{
			Anvil.Session.GetFriendMail(FriendMailbox.PopulateMailMessages);
		}
		// Gift mail is not refetched while the gift hub dialog is on the stack.
		if (counts.TryGetValue("gifts", out value) && !UIManager.Instance.IsDialogOnStack<GiftHubDialog>() && GiftManagerUX.Instance.UnreadInInbox.Value < (int)(long)value)
		{
			Anvil.Session.GetGiftMail(GiftManagerUX.Instance.PopulateMailMessages);
		}
	}

	protected virtual void PopulateMailMessages(Response res)
	{
		_initial = false;
	}

	public virtual void SendMailMessage(long BFID, string subject, string message)
	{
	}

	public virtual void MarkMailRead(string[] ids)
	{
	}

	/// <summary>
	/// Works on the Mailbox singleton's list whatever instance it is called on. It walks backwards
	/// so removals do not skip items, and the server delete is sent even when no local message
	/// matched.
	/// </summary>
	public virtual void MarkMailForDelete(string id)
	{
		for (int index = Mailbox._messageList.Count - 1; index >= 0; index--)
		{
			MailMessage mailMessage = Mailbox._messageList[index];
			if (mailMessage.Id == id)
			{
				Mailbox._messageList.RemoveAt(index);
			}
		}
		Anvil.Session.MarkMailDelete(id);
	}

	public static void UpdateUnread()
	{
		Mailbox.UpdateMailUnread();
		TotalUnreadInInbox.Value = Mailbox.UnreadInInbox.Value;
	}

	public virtual void Reset()
	{
		Mailbox.Reset();
		FriendMailbox.Reset();
	}

	public void RemoveFromMailList(MailMessage mailToRemove)
	{
		if (Mailbox._messageList.Contains(mailToRemove))
		{
			Mailbox._messageList.Remove(mailToRemove);
		}
	}

	protected MailMessage ParseMailMessageFromServer(object obj)
	{
		// A message is valid only when payload, type, msgid, sent and a from dictionary with a
		// bfid are all present; otherwise the method asserts and returns null. Read defaults to
		// true and the expiry to -1 when absent, and a null expires value is skipped.
		Dictionary<string, object> mailData = obj as Dictionary<string, object>;
		long bfid = -1L;
		long gid = -1L;
		string userName = string.Empty;
		string message = string.Empty;
		string subject = null;
		string type = "user";
		long timestamp = -1L;
		long expireTimestamp = -1L;
		object value;
		bool valid = true;
		string icon = string.Empty;
		bool read = true;
		string guildName = string.Empty;
		string id = string.Empty;
		Dictionary<string, object> payload = null;
		if (mailData.TryGetValue("payload", out value))
		{
			payload = value as Dictionary<string, object>;
			value = null;
			if (payload.TryGetValue("msg", out value))
			{
				message = value as string;
			}
			if (payload.TryGetValue("sub", out value))
			{
				subject = value as string;
			}
			if (payload.TryGetValue("gid", out value))
			{
				gid = (long)value;
			}
			if (payload.TryGetValue("guild_name", out value))
			{
				guildName = value as string;
			}
		}
		else
		{
			valid = false;
		}
		if (mailData.TryGetValue("type", out value))
		{
			type = value as string;
		}
		else
		{
			valid = false;
		}
		if (mailData.TryGetValue("msgid", out value))
		{
			id = value as string;
		}
		else
		{
			valid = false;
		}
		if (mailData.TryGetValue("sent", out value))
		{
			timestamp = (long)value;
		}
		else
		{
			valid = false;
		}
		if (mailData.TryGetValue("expires", out value) && value != null)
		{
			expireTimestamp = (long)value;
		}
		if (mailData.TryGetValue("read", out value))
		{
			read = (bool)value;
		}
		if (mailData.TryGetValue("from", out value))
		{
			Dictionary<string, object> sender = value as Dictionary<string, object>;
			if (sender != null)
			{
				if (sender.TryGetValue("bfid", out value))
				{
					bfid = (long)value;
				}
				else
				{
					valid = false;
				}
				if (sender.TryGetValue("user", out value))
				{
					userName = value as string;
				}
				if (sender.TryGetValue("icon", out value))
				{
					icon = value as string;
				}
			}
			else
			{
				valid = false;
			}
		}
		else
		{
			valid = false;
		}
		if (valid)
		{
			userName = RTSData.ProtoGlobals.MailGlobals.GetMailUsername(type, userName);
			// Guild kick and welcome messages are built without the payload and guild name, and
			// only the default case keeps them. Every case flags a sender BFID of 0 as system
			// mail.
			switch (type)
			{
			case "guild_kick":
				message = "You were kicked out of your guild";
				userName = guildName;
				return new MailMessage(bfid, userName, gid, id, icon, timestamp, type, read, subject, message, bfid == 0L, null, string.Empty, expireTimestamp);
			case "welcome":
			{
				// Welcome text comes from the loaded welcome_mail data, with its subject entry as
				// the body and its title entry as the subject.
				ProtoPropertyBag protoObject = RTSData.LoadedData.GetProtoObject<ProtoPropertyBag>("welcome_mail", false);
				message = protoObject.GetString("subject");
				subject = protoObject.GetString("title");
				return new MailMessage(bfid, userName, gid, id, icon, timestamp, type, read, subject, message, bfid == 0L, null, string.Empty, expireTimestamp);
			}
			default:
				return new MailMessage(bfid, userName, gid, id, icon, timestamp, type, read, subject, message, bfid == 0L, payload, guildName, expireTimestamp);
			}
		}
		BFDebug.Assert("Invalid Mail Message, could not be processed");
		return null;
	}

	public static void Update()
	{
		// Polls only after more seconds than the configured interval have passed since lastPoll,
		// then restarts the wait from now.
		if ((Anvil.Session.Now - lastPoll).TotalSeconds > RTSData.ProtoGlobals.RequestMailUpdateInterval)
		{
			UpdateMailMessages();
			lastPoll = Anvil.Session.Now;
		}
	}
}
