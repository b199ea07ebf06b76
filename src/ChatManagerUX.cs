using System;
using System.Collections.Generic;
using EVVONEX.Anvil;
using EVVONEX.Server;
using EVVONEX.UX.RTS;
using UnityEngine;

/// <summary>
/// Keeps one chat channel's messages: the global chat (Instance, channel 0) or a guild's (made by
/// GuildManagerUX with the guild's channel and language). Update polls the server for new lines.
/// </summary>
public class ChatManagerUX
{
	/// <summary>Seconds between polls of the channel.</summary>
	const float PollSeconds = 5.0f;

	static ChatManagerUX _instance;

	public static ChatManagerUX Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new ChatManagerUX();
			}
			return _instance;
		}
	}

	public bool IsGuildChat;
	public int _chatChannel;
	public string _language = "english";
	/// <summary>Oldest first.</summary>
	public List<ChatMessage> _messageList = new List<ChatMessage>();
	/// <summary>Set when lines arrive; the chat screens clear it once shown.</summary>
	public bool newMessages;

	private bool mFetching;
	/// <summary>Time.realtimeSinceStartup of the next poll.</summary>
	private float mNextPoll;

	/// <summary>Starts over with an empty list and fetches the channel.</summary>
	public void InitialGetChat()
	{
		_messageList.Clear();
		mFetching = false;
		Fetch();
	}

	/// <summary>Polls once the interval has passed and no fetch is under way.</summary>
	public void Update()
	{
		if (!mFetching && Anvil.Session != null && Anvil.Session.SessionID != null && Time.realtimeSinceStartup >= mNextPoll)
		{
			Fetch();
		}
	}

	/// <summary>Sends a line to the channel, then fetches it back with any others.</summary>
	public void SendChatMessage(string userName, string text, string language)
	{
		if (string.IsNullOrEmpty(text) || Anvil.Session == null)
		{
			return;
		}
		Anvil.Session.SendChat(_chatChannel, userName, text, language, res =>
		{
			if (!res.IsError)
			{
				Fetch();
			}
		});
	}

	void Fetch()
	{
		if (mFetching || Anvil.Session == null || Anvil.Session.SessionID == null)
		{
			return;
		}
		mFetching = true;
		long since = _messageList.Count > 0 ? _messageList[_messageList.Count - 1].timestamp : 0;
		Anvil.Session.GetChat(_chatChannel, _language, since, res =>
		{
			mFetching = false;
			mNextPoll = Time.realtimeSinceStartup + PollSeconds;
			Populate(res, since);
		});
	}

	/// <summary>
	/// Adds the lines newer than the last one held, in the server's order, and tells the chat
	/// screens (ChatUpdated) when there were any.
	/// </summary>
	void Populate(Response res, long since)
	{
		List<object> lines = res.IsError ? null : res.Data as List<object>;
		if (lines == null)
		{
			return;
		}
		bool added = false;
		for (int i = 0; i < lines.Count; i++)
		{
			ChatMessage chat = ChatMessage.FromServer(lines[i] as Dictionary<string, object>);
			if (chat != null && chat.timestamp > since)
			{
				_messageList.Add(chat);
				newMessages = true;
				added = true;
			}
		}
		if (added && Anvil.ActiveUX != null)
		{
			Anvil.ActiveUX.RaiseEvent(RTSBaseModeUX.RTSUXEventType.ChatUpdated);
		}
	}
}
