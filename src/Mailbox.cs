/*
 * Main inbox for user, admin and social gift mail. A fill parses each new message with the shared
 * parser and keeps gift mail only when the builder sim says it can be claimed. It tracks two
 * unread counters and fetches uncached sender info before raising MailUpdated. Sending, marking
 * read and deleting go to the session and adjust the counters locally.
 */
using System;
using System.Collections.Generic;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Anvil;
using EVVONEX.Core;
using EVVONEX.Core.Localization;
using EVVONEX.Server;
using EVVONEX.UX.RTS;
using UnityEngine;

public class Mailbox : MailManagerUX
{
	public List<MailMessage> _messageList = new List<MailMessage>(50);

	/// <summary>
	/// Compared against the server's mail count in the polling check. Unlike UnreadInInbox, it is
	/// not reduced when a gift is rejected.
	/// </summary>
	public int ServerUnreadCount;

	public BFBindable<int> UnreadInInbox = new BFBindable<int>();

	public List<MailMessage> MessageList
	{
		get
		{
			if (_messageList == null)
			{
				_messageList = new List<MailMessage>();
			}
			return _messageList;
		}
	}

	public void UpdateMailUnread()
	{
		int unreadCount = 0;
		for (int i = 0; i < _messageList.Count; i++)
		{
			if (!_messageList[i].Read)
			{
				unreadCount++;
			}
		}
		// When leaderboard rewards can be claimed and the session holds PvP period results, one
		// more unread item is counted even though it is not in the list. Two unread messages plus
		// that case give 3.
		if (Anvil.BuilderSim.SessionData != null && Anvil.BuilderSim.CanClaimLeaderboardRewards && Anvil.BuilderSim.SessionData.ContainsKey("pvp_period_results"))
		{
			unreadCount++;
		}
		UnreadInInbox.Value = unreadCount;
	}

	public override void Reset()
	{
		_messageList.Clear();
		_initial = true;
	}

	protected override void PopulateMailMessages(Response res)
	{
		if (!res.IsError && res.Data != null)
		{
			List<object> messages = res.Data as List<object>;
			if (messages == null)
			{
				return;
			}
			for (int i = 0; i < messages.Count; i++)
			{
				MailMessage mailMessage = ParseMailMessageFromServer(messages[i]);
				// Messages already listed by Id are skipped, so repeated fills do not count them
				// twice.
				if (mailMessage == null || _messageList.Contains(mailMessage))
				{
					continue;
				}
				// Both counters rise before the gift checks. A rejected gift takes the one back
				// from UnreadInInbox but not from ServerUnreadCount. So two unread social gifts
				// with one claimable add 1 to UnreadInInbox and 2 to ServerUnreadCount.
				if (!mailMessage.Read)
				{
					UnreadInInbox.Value++;
					ServerUnreadCount++;
				}
				if (mailMessage.Type.Equals("social_gift"))
				{
					if (RTSBuilderSim.CanClaimSocialGift(mailMessage.GiftPayload))
					{
						_messageList.Add(mailMessage);
						newMessages = true;
					}
					else
					{
						UnreadInInbox.Value--;
					}
				}
				else if (mailMessage.Type.Equals("admin"))
				{
					if (RTSBuilderSim.CanClaimAdminGift(mailMessage.GiftPayload))
					{
						_messageList.Add(mailMessage);
						newMessages = true;
					}
					else
					{
						UnreadInInbox.Value--;
					}
				}
				else
				{
					_messageList.Add(mailMessage);
					newMessages = true;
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
		}
	}

	public override void SendMailMessage(long BFID, string subject, string message)
	{
		Anvil.Session.SendMail(BFID, subject, message, SendMailResponse);
	}

	private void SendMailResponse(Response res)
	{
		UIManager.Instance.HideConnectingPopup();
		if (res.IsError)
		{
			string message = string.Empty;
			// Known server error codes map to localized text; any other error shows the dialog
			// with an empty message.
			if (res.ErrorMessage == "InvalidRequest")
			{
				message = RTSData.LocString("mail_invalid_request");
			}
			else if (res.ErrorMessage == "NotAllowed")
			{
				message = RTSData.LocString("mail_not_allowed");
			}
			else if (res.ErrorMessage == "Filtered")
			{
				message = RTSData.LocString("mail_filtered");
			}
			else if (res.ErrorMessage == "MailboxFull")
			{
				message = RTSData.LocString("mail_mailbox_full");
			}
			UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("unable_to_send_mail"), message);
		}
	}

	/// <summary>
	/// Both counters drop by the number of ids passed, whether or not those messages were unread.
	/// </summary>
	public override void MarkMailRead(string[] ids)
	{
		Anvil.Session.MarkMailRead(ids);
		UnreadInInbox.Value -= ids.Length;
		ServerUnreadCount -= ids.Length;
	}

	public override void MarkMailForDelete(string id)
	{
		for (int index = _messageList.Count - 1; index >= 0; index--)
		{
			MailMessage mailMessage = _messageList[index];
			if (mailMessage.Id == id)
			{
				if (!mailMessage.Read)
				{
					UnreadInInbox.Value--;
					ServerUnreadCount--;
				}
				_messageList.RemoveAt(index);
			}
		}
		Anvil.Session.MarkMailDelete(id);
	}
}
