/*
 * Caches player info by BFID and fetches missing entries from the session in batches.
 * GetNeededPlayerInfo either answers from the cache or sends a request. NeededPlayerInfoResponse
 * parses the reply into UserInfo entries, writes them into the cache and hands each one to
 * callbacks registered for that BFID through RequestNotification. The lazily created singleton
 * holds the cache and the callbacks.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.Server;

public class PlayerInfoManagerUX
{
	private static PlayerInfoManagerUX _instance;

	public Dictionary<long, UserInfo> PlayerInfoCache = new Dictionary<long, UserInfo>();

	/// <summary>
	/// Callbacks waiting for a BFID; each list runs once when that BFID's info arrives and is then
	/// removed.
	/// </summary>
	private Dictionary<long, List<Action<UserInfo>>> mCallbacks = new Dictionary<long, List<Action<UserInfo>>>();

	public static PlayerInfoManagerUX Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new PlayerInfoManagerUX();
			}
			return _instance;
		}
	}

	public UserInfo GetInfo(long bfid)
	{
		UserInfo value = null;
		PlayerInfoCache.TryGetValue(bfid, out value);
		return value;
	}

	/// <summary>
	/// Only reads the cache, returning null when the follower's BFID has not been fetched.
	/// </summary>
	public UserInfo UpdateAndReturnInfo(Friend follower)
	{
		UserInfo value;
		PlayerInfoCache.TryGetValue(follower.BFID, out value);
		return value;
	}

	public void RequestNotification(long bfid, Action<UserInfo> callback)
	{
		List<Action<UserInfo>> value = null;
		if (!mCallbacks.TryGetValue(bfid, out value))
		{
			value = new List<Action<UserInfo>>();
			mCallbacks.Add(bfid, value);
		}
		value.Add(callback);
	}

	public List<long> GetNeededPlayerInfoList(List<long> bfids)
	{
		List<long> missing = new List<long>();
		for (int i = 0; i < bfids.Count; i++)
		{
			if (!PlayerInfoCache.ContainsKey(bfids[i]))
			{
				missing.Add(bfids[i]);
			}
		}
		return missing;
	}

	public void GetNeededPlayerInfo(List<long> bfids, Action<List<UserInfo>> callback = null)
	{
		List<long> neededPlayerInfoList = GetNeededPlayerInfoList(bfids);
		if (neededPlayerInfoList.Count > 0)
		{
			// When any id is missing, the whole list is requested, not just the missing ones, and
			// the callback gets only the infos the reply contains.
			Anvil.Session.GetUserInfoByBFIDs(bfids, delegate(Response res)
			{
				List<UserInfo> infos = NeededPlayerInfoResponse(res);
				if (callback != null)
				{
					callback(infos);
				}
			});
			return;
		}
		// Every id is cached here, so the callback runs at once with the infos in the order of
		// bfids.
		List<UserInfo> cachedInfos = new List<UserInfo>();
		for (int i = 0; i < bfids.Count; i++)
		{
			cachedInfos.Add(GetInfo(bfids[i]));
		}
		if (callback != null)
		{
			callback(cachedInfos);
		}
	}

	public List<UserInfo> NeededPlayerInfoResponse(Response res)
	{
		if (!res.IsError)
		{
			if (mCallbacks == null)
			{
				BFDebug.Assert("NeededPlayerInfoResponse mCallbacks is null");
				return null;
			}
			List<object> records = (List<object>)res.Data;
			if (records == null)
			{
				BFDebug.Assert("NeededPlayerInfoResponse listObj is null");
				return null;
			}
			List<UserInfo> infos = new List<UserInfo>();
			for (int i = 0; i < records.Count; i++)
			{
				Dictionary<string, object> record = (Dictionary<string, object>)records[i];
				if (record == null)
				{
					BFDebug.Assert("NeededPlayerInfoResponse resObj is null");
					continue;
				}
				object value = null;
				record.TryGetValue("bfid", out value);
				long bfid = (long)value;
				string name = string.Empty;
				string patron = string.Empty;
				int trophies = 0;
				int level = 0;
				if (record.TryGetValue("name", out value))
				{
					name = value as string;
				}
				// Level and trophies default to 0 when absent or null, and an empty or missing
				// name is replaced with a placeholder.
				if (record.TryGetValue("level", out value) && value != null)
				{
					level = (int)(long)value;
				}
				if (record.TryGetValue("trophies", out value) && value != null)
				{
					trophies = (int)(long)value;
				}
				if (record.TryGetValue("patron", out value))
				{
					patron = value as string;
				}
				if (string.IsNullOrEmpty(name))
				{
					name = "UserInfo Not Set";
				}
				UserInfo userInfo = new UserInfo
				{
					BFID = bfid,
					Level = level,
					Name = name,
					Patron = patron,
					Trophies = trophies
				};
				// Cache entries are overwritten by the latest reply, and pending callbacks receive
				// that same entry.
				PlayerInfoCache[bfid] = userInfo;
				infos.Add(userInfo);
				List<Action<UserInfo>> pendingCallbacks = null;
				if (mCallbacks.TryGetValue(bfid, out pendingCallbacks))
				{
					foreach (Action<UserInfo> item in pendingCallbacks)
					{
						item(PlayerInfoCache[bfid]);
					}
					mCallbacks.Remove(bfid);
				}
			}
			return infos;
		}
		return null;
	}
}
