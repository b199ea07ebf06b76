using System.Collections.Generic;

/// <summary>
/// One line of chat as the server sends it; an empty userName marks a system message.
/// </summary>
public class ChatMessage
{
	public string userName;
	public string message;
	public long bfid;
	/// <summary>Milliseconds since 1970 (UTC).</summary>
	public long timestamp;
	public int channel;

	/// <summary>
	/// Reads a server record ("user", "msg", "bfid", "ts", "channel"); null when "msg" or "ts" is
	/// missing.
	/// </summary>
	public static ChatMessage FromServer(Dictionary<string, object> data)
	{
		object value;
		if (data == null || !data.TryGetValue("msg", out value) || !(value is string))
		{
			return null;
		}
		ChatMessage chat = new ChatMessage { message = (string)value, userName = string.Empty };
		if (!data.TryGetValue("ts", out value) || !(value is long))
		{
			return null;
		}
		chat.timestamp = (long)value;
		if (data.TryGetValue("user", out value) && value is string)
		{
			chat.userName = (string)value;
		}
		if (data.TryGetValue("bfid", out value) && value is long)
		{
			chat.bfid = (long)value;
		}
		if (data.TryGetValue("channel", out value) && value is long)
		{
			chat.channel = (int)(long)value;
		}
		return chat;
	}
}
