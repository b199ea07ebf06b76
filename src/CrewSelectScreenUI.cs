/*
 * Keeps three server-fed message lists (connections, guild and main) in a lazily created
 * singleton, and polls all three when a configured interval has passed. Each response is routed to
 * a list by its request URL, which replaces that list's contents. The "key" string from the
 * response is stored and sent back with that feed's next request. Ids seen across all feeds set a
 * shared new-items flag that refreshes the builder overlay's community pip. Static helpers post
 * share commands for rank, unit upgrade, leaderboard and quest events through one shared error
 * handler.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using EVVONEX.Anvil;
using EVVONEX.Core.Localization;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;

public class FeedManagerUX
{
    /// <summary>
    /// Created on first access to Instance; Kill nulls it, so the next access builds a fresh object
    /// with empty lists, empty keys, no seen ids and NewFeedItems true.
    /// </summary>
    static FeedManagerUX _instance;
 
    public static FeedManagerUX Instance
    {
        get 
        {
            if (_instance == null)
            {
                _instance = new FeedManagerUX();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Starts at default(DateTime), so unless something sets it first, the first Update finds a
    /// huge elapsed time and polls at once.
    /// </summary>
    public DateTime lastPoll;

	public List<FeedMessage> mFriendFeedMessages = new List<FeedMessage>();
    public List<FeedMessage> mGuildFeedMessages = new List<FeedMessage>();
    public List<FeedMessage> mBigFeedMessages   = new List<FeedMessage>();

    /// <summary>
    /// Every feed id this instance has met, across all three feeds; only Kill discards it.
    /// </summary>
    List<string> _idsSeen = new List<string>();

    public bool NewFeedItems = true; // having this start at true to cover button color initialization

	/// <summary>
	/// Filled from the "key" field of each feed response and passed back on the next request for
	/// the same feed; empty until the first successful response.
	/// </summary>
	public string mKeyConnections  = string.Empty;
    public string mKeyGuild        = string.Empty;
    public string mKeyMain         = string.Empty;

    public void Kill()
    {
        _instance = null;
    }

    public void InitialGetGameFeedEntries()
    {
        UpdateGameFeedEntries();
    }

    /// <summary>
    /// lastPoll advances even when there is no session id, so a missing session waits a full
    /// interval before the next try. For example, with a 30-second interval, a poll skipped at t=0
    /// is retried after t=30.
    /// </summary>
    public void Update()
    {
        // update the feed
        if ((Anvil.Session.Now - lastPoll).TotalSeconds > RTSData.ProtoGlobals.RequestFeedUpdateInterval)
        {
            if (!string.IsNullOrEmpty(Anvil.Session.SessionID))
            {
                UpdateGameFeedEntries();
            }
            
            lastPoll = Anvil.Session.Now;
        }
    }

    /// <summary>
    /// The three requests are independent, and their callbacks may finish in any order. An error
    /// response is dropped silently, leaving that feed's list and key unchanged. Only guild and
    /// main raise a UX event after populating.
    /// </summary>
    private void UpdateGameFeedEntries()
    {
        if (Anvil.Session != null && Anvil.Session.SessionID != null)
        {
            Anvil.Session.GetConnectionsFeed(mKeyConnections, (res) =>
            {
                if (res.IsError)
                {
                    return;
                }

                PopulateGameFeedEntries(res);
            });

            Anvil.Session.GetGuildFeed(mKeyGuild, (res) =>
            {
                if (res.IsError)
                {
                    return;
                }

                PopulateGameFeedEntries(res);
                Anvil.ActiveUX.RaiseEvent(EVVONEX.UX.RTS.RTSBaseModeUX.RTSUXEventType.GuildFeedUpdated);
            });
            
			Anvil.Session.GetMainFeedItems(mKeyMain, (res) => {
				if (res.IsError) {
					return;
				}

				PopulateGameFeedEntries(res);
                Anvil.ActiveUX.RaiseEvent(EVVONEX.UX.RTS.RTSBaseModeUX.RTSUXEventType.MainFeedUpdated);
            });
        }
    }

    /// <summary>
    /// Timeline results go only to the callback; the stored feed lists and seen ids are left
    /// untouched.
    /// </summary>
    public void GetTimeLine(long bfid, Action<List<FeedMessage>> callback, bool isGuild = false)
    {
        Anvil.Session.GetTimeline(bfid, isGuild,  (res) =>
        {
            ParseUserTimeline(res, callback);
        });
    }

    /// <summary>
    /// On error the connecting popup is hidden, a message box is shown and the callback is not
    /// called. Otherwise entries that parse to null are dropped, and the callback gets the rest in
    /// server order.
    /// </summary>
    public void ParseUserTimeline(EVVONEX.Server.Response res, Action<List<FeedMessage>> callback)
    {
        if (res.IsError)
        {
            UIManager.Instance.HideConnectingPopup();
            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("error"), res.ErrorMessage, null, null);

            return;
        }

        List<FeedMessage> result = new List<FeedMessage>();

        List<object> args = res.Data as List<object>;
        // contract is a list of dictionaries
        for (int i = 0; i < args.Count; i++)
        {
            FeedMessage fed = ParseTimelineEntryFromServer(args[i]);
            if (fed != null)
            {
                result.Add(fed);
            }
        }

        if (callback != null)
        {
            callback(result);
        }
    }

	public void PopulateGameFeedEntries(EVVONEX.Server.Response res)
	{
		// A null or non-dictionary payload returns before the pip check below.
		if (res == null || res.Data == null)
		{
			return;
		}

		Dictionary<string, object> data = res.Data as Dictionary<string, object>;
		if (data == null)
		{
			return;
		}

		string key = string.Empty;
		object obj;
		if (data.TryGetValue("key", out obj))
		{
			key = obj as string;
		}

		List<object> feed = null;
		if (data.TryGetValue("feed", out obj))
		{
			feed = obj as List<object>;
		}
			
        // The generic "/game/feed" test must stay last, because the guild and connections URLs
        // also contain that text. With an unknown URL the assert fires, feedType stays
        // Connections, and entries are appended to the friend list without clearing it.
        if (feed != null && res.Request != null && res.Request.URL != null)
		{
            FeedMessage.GameFeedType feedType = FeedMessage.GameFeedType.Connections;
            // hack because of no included query params in C# http object
            if (res.Request.URL.Contains("/game/feed/guild"))
            {
                feedType = FeedMessage.GameFeedType.Guild;
                mKeyGuild = key;
                // Clearing before the loop means each successful response fully replaces this
                // feed's list rather than merging with it.
                mGuildFeedMessages.Clear();
            }
            else if (res.Request.URL.Contains("/game/feed/connections"))
            {
                feedType = FeedMessage.GameFeedType.Connections;
                mKeyConnections = key;
                mFriendFeedMessages.Clear();
            }
            else if (res.Request.URL.Contains("/game/feed"))
            {
                feedType = FeedMessage.GameFeedType.Main;
                mKeyMain = key;
                mBigFeedMessages.Clear();
            }
            else
            {
                BFDebug.Assert("PopulateGameFeedEntries: Unknown URL source {0}", res.Request.URL);
            }
			
			for (int i = 0; i < feed.Count; i++)
			{
				FeedMessage fed = ParseTimelineEntryFromServer(feed[i]);
				if (fed != null)
				{
                    // The flag is shared by all feeds: an id first met in any of them marks new
                    // items, and an id already seen in another feed does not.
                    if (!_idsSeen.Contains(fed.Id))
                    {
                        NewFeedItems = true;
                        _idsSeen.Add(fed.Id);
                    }

                    fed.type = feedType;

                    switch (feedType)
                    {
                    case FeedMessage.GameFeedType.Guild:
                        // The Contains check only removes duplicates inside one response, since
                        // the list was just cleared; what counts as a duplicate depends on
                        // FeedMessage equality.
                        if (!mGuildFeedMessages.Contains(fed))
                        {
                            mGuildFeedMessages.Add(fed);
                        }
                        break;
                    case FeedMessage.GameFeedType.Main:
                        if (!mBigFeedMessages.Contains(fed))
                        {
                            mBigFeedMessages.Add(fed);
                        }
                        break;
                    default:
                        if (!mFriendFeedMessages.Contains(fed))
                        {
                            mFriendFeedMessages.Add(fed);
                        }
                        break;
                    }
				}
			}
		}

        // Runs after every populated response while the flag is true, not only when this response
        // added new ids.
        if (NewFeedItems == true && Anvil.ActiveUX != null)
        {
            var bOverlay = Anvil.ActiveUX.OverlayDialog as BuilderOverlay;
            if (bOverlay != null)
            {
                bOverlay.UpdateCommunityPip();
            }
        }
	}

	public FeedMessage ParseTimelineEntryFromServer(object obj)
	{
        FeedMessage fed = FeedMessage.ParseFromData(obj);
		return fed;
	}

	public static void ShareRankUp(int playerRank, string userMessage)
	{
        // The server payload has two slots: sval takes a string and lval a number. A rank share
        // leaves sval empty.
        Dictionary<string, object> args = new Dictionary<string, object> {{ "sval", string.Empty },
                                                                          { "lval", playerRank }};
		Anvil.UxManager.ProcessBuilderCommand(new ShareGameFeedCommand(ProtoFeedType.RankUp.Proto as ProtoFeedType, userMessage, args), FeedManagerUX.ShareGameFeedResultHandler);
	}

	public static void ShareUnitUpgrade(RTSBuilderSim sim, ProtoId protoId, string userMessage)
	{
		// If no card instance matches protoId, nothing is posted and the user gets no message.
		RTSCardInstanceData cidMatch = sim.CardManager.GetFirstInstanceofProtoID(protoId);
		if (cidMatch != null)
		{
            ProtoId feedType = ProtoFeedType.UnitUpgrade;
            // A card at maximum stars is shared as UnitUpgradeMax instead; sval carries the card's
            // proto name and lval its star count.
            if (cidMatch.IsMaxStars())
            {
                feedType = ProtoFeedType.UnitUpgradeMax;
            }

			Dictionary<string, object> args = new Dictionary<string, object> { { "sval", cidMatch.Proto.Name },
                                                                                 { "lval", cidMatch.Stars } };
            Anvil.UxManager.ProcessBuilderCommand(new ShareGameFeedCommand(feedType.Proto as ProtoFeedType, userMessage, args), FeedManagerUX.ShareGameFeedResultHandler);
		}
	}

    public static void ShareLeaderboardRank(int rank, string userMessage)
    {
        Dictionary<string, object> args = new Dictionary<string, object> {{ "sval", string.Empty },
                                                                          { "lval", rank }};
        Anvil.UxManager.ProcessBuilderCommand(new ShareGameFeedCommand(ProtoFeedType.LeaderboardRank.Proto as ProtoFeedType, userMessage, args), FeedManagerUX.ShareGameFeedResultHandler);
    }

    public static void ShareFeedQuest(string actionMessage, string userMessage)
    {
        // A quest share carries its text in sval and fixes lval at 0.
        Dictionary<string, object> args = new Dictionary<string, object> {{ "sval", actionMessage },
                                                                          { "lval", 0 }};
        Anvil.UxManager.ProcessBuilderCommand(new ShareGameFeedCommand(ProtoFeedType.FeedQuest.Proto as ProtoFeedType, userMessage, args), FeedManagerUX.ShareGameFeedResultHandler);
    }

    private static void ShareGameFeedResultHandler(EVVONEX.Session.RTSSession.ProcessResults result)
    {
        // Success shows nothing. An "filtered" error code gets the profanity message, and every
        // other failure gets a generic one.
        if (!result.SimProcessed)
        {
            switch (result.ErrorCode)
            {
            case "filtered":
                UIManager.Instance.ShowServerMessageBox(MessageBox.ButtonState.CheckOnly, "Error", "Profanity not allowed in posts.", null, null);
                break;

            default:
                UIManager.Instance.ShowServerMessageBox(MessageBox.ButtonState.CheckOnly, "Error", "Unable to post.", null, null);
                break;
            }
        }
    }
}
