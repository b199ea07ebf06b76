/*
 * Fetches the global or social leaderboard from the session and turns each JSON record into a
 * LeaderboardData entry. The list is stored in the matching field and then passed to the caller's
 * callback. The lazily created singleton holds both lists, and each fetch replaces only the list
 * it belongs to.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Anvil;
using EVVONEX.Core;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Time;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;

public class LeaderboardManagerUX
{
	private static LeaderboardManagerUX _instance;

	public List<LeaderboardItem.LeaderboardData> LeaderboardData;

	public List<LeaderboardItem.LeaderboardData> SocialLeaderboardData;

	public LeaderboardItem.LeaderboardData PlayerLeaderboardData;

	public static LeaderboardManagerUX Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new LeaderboardManagerUX();
			}
			return _instance;
		}
	}

	private void LeaderboardReceived(object jsonData, Action<List<LeaderboardItem.LeaderboardData>> callback, bool social)
	{
		List<object> records = jsonData as List<object>;
		if (records != null)
		{
			List<LeaderboardItem.LeaderboardData> entries = new List<LeaderboardItem.LeaderboardData>(records.Count);
			for (int i = 0; i < records.Count; i++)
			{
				Dictionary<string, object> record = records[i] as Dictionary<string, object>;
				if (record == null)
				{
					continue;
				}
				// Fields absent from a record keep these defaults, so -1 marks a missing id,
				// score, level, rank or guild id.
				object value = null;
				long playerBfid = -1L;
				long level = -1L;
				long stat = -1L;
				long gid = -1L;
				int place = -1;
				string name = string.Empty;
				string patron = string.Empty;
				string guildName = string.Empty;
				if (record.TryGetValue("id", out value))
				{
					string idText = (string)value;
					// The id arrives as a string; if it does not parse, TryParse leaves playerBfid
					// at 0 rather than -1.
					long.TryParse(idText, out playerBfid);
				}
				if (record.TryGetValue("name", out value))
				{
					name = (string)value;
				}
				if (record.TryGetValue("score", out value))
				{
					stat = (long)value;
				}
				if (record.TryGetValue("level", out value))
				{
					level = (long)value;
				}
				if (record.TryGetValue("patron", out value))
				{
					patron = (string)value;
				}
				if (record.TryGetValue("guild_name", out value))
				{
					guildName = (string)value;
				}
				if (record.TryGetValue("rank", out value))
				{
					place = (int)(long)value;
				}
				if (record.TryGetValue("gid", out value))
				{
					gid = (long)value;
				}
				// Records whose name contains Auto_ or Custom_ are left out of the list.
				if (!name.Contains("Auto_") && !name.Contains("Custom_"))
				{
					// Score and level are narrowed from long to int here, so values beyond the int
					// range wrap.
					LeaderboardItem.LeaderboardData item = new LeaderboardItem.LeaderboardData
					{
						name = name,
						stat = (int)stat,
						level = (int)level,
						place = place,
						playerBfid = playerBfid,
						patron = patron,
						guildname = guildName,
						gid = gid
					};
					entries.Add(item);
				}
			}
			if (social)
			{
				SocialLeaderboardData = entries;
			}
			else
			{
				LeaderboardData = entries;
			}
		}
		else
		{
			// When the payload is not a list nothing is stored. The callback below still runs with
			// whichever list an earlier fetch left, which may be null.
			BFDebug.Assert("LeaderboardReceived: records is null");
		}
		if (callback != null)
		{
			callback(social ? SocialLeaderboardData : LeaderboardData);
		}
	}

	public void GetLeaderboard(Action<List<LeaderboardItem.LeaderboardData>> callback, bool social = false)
	{
		// Without a session id no request is made and the callback is never called. On a server
		// error only a message box is shown and the callback is not run.
		if (!string.IsNullOrEmpty(Anvil.Session.SessionID))
		{
			Anvil.Session.GetLeaderboard(social, delegate(object res)
			{
				LeaderboardReceived(res, callback, social);
			}, delegate(EVVONEX.Session.Error error)
			{
				UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("leaderboard_error"), error.Message);
			});
		}
	}
}
