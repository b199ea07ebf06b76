/*
 * Runs a leaderboard dialog with three tabs: a global ranking, a ranking filtered to the player's
 * current guild, and a list of leagues. Setup picks the starting tab from a SetupState, clears
 * both cached rankings, wires the tab buttons and computes the player's tier and the season
 * countdown; Show then opens the chosen tab. SetupLeaderboard draws rows from a cache when one
 * exists, and otherwise RefreshLeaderboard fetches a list, rebuilds the caches and calls
 * SetupLeaderboard again to draw it. Global rows are read from
 * LeaderboardManagerUX.Instance.LeaderboardData and guild rows from _guildLeaderboard.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Anvil;
using EVVONEX.Core;
using EVVONEX.Core.Time;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.PELMEVEL.RTS;
using TMPro;
using UnityEngine;


public class LeaderboardDialog : global::DialogBaseWithListener
{
	public enum Tab
	{
		Global,
		Guild,
		Leagues,
	}

	public class SetupState
	{
		public Tab Tab;
	}

	[Header("Leaderboards")]
	public GameObject LeaderboardsPanel;
	public BFScrollPanel GlobalLeaderboardScrollPanel;
	public LeaderboardItem PlayerLeaderboardCard;
	public BFTabButton GlobalButton;
	public BFTabButton GuildsButton;

	[Header("Leagues")]
	public BFScrollPanel LeagueScrollPanel;
	public BFTabButton LeaguesButton;
	public TextMeshProUGUI SeasonEndsLabel;

	private SetupState _setupState;

	private ProtoLeaderboardTier				_playerTier;

	private List<LeaderboardItem.LeaderboardData>	_guildLeaderboard;


	public override void Setup(object setupData, Action callback)
	{
		// Any setupData that is not a SetupState, including null, falls back to the Global tab.
		if (!(setupData is SetupState))
		{
			this._setupState = new SetupState
			{
				Tab = Tab.Global,
			};
		}
		else
		{
			this._setupState = setupData as SetupState;
		}
		// Clearing both caches makes the first visit to each leaderboard tab fetch from the server
		// instead of showing rows from an earlier opening.
		LeaderboardManagerUX.Instance.LeaderboardData = null;
		this._guildLeaderboard = null;
		this.GlobalButton.TabSelected += (() => SetupLeaderboard(false));
		this.GuildsButton.TabSelected += (() => SetupLeaderboard(true));
		this.LeaguesButton.TabSelected += this.SetupLeagues;
		// The tier comes from the current trophy count and is read by every league row and by Show
		// to scroll to the player's league.
		this._playerTier = ProtoLeaderboardTier.GetTierForTrophies(Anvil.BuilderSim.GetResourceAmount(RTSResource.trophies).ToInt());
		// The reset time is in milliseconds since the Unix epoch, and the remainder is measured
		// against the sim clock. The int cast drops fractions, so 90.7 seconds left displays as
		// 90.
		var span = TimeUtils.FromMillisecondsSinceUnixEpoch(Anvil.BuilderSim.NextPvPSeasonReset) - Anvil.BuilderSim.Now;
		this.SeasonEndsLabel.SetText(UIHelpers.SecondsToTimeString((int)span.TotalSeconds));
		base.Setup(setupData, callback);
	}


	public override void Show()
	{
		base.Show();
		switch (this._setupState.Tab)
		{
			case Tab.Global:
				this.SetupLeaderboard(false);
				break;

			case Tab.Guild:
				this.SetupLeaderboard(true);
				break;

			case Tab.Leagues:
				this.SetupLeagues();
				var league = this._playerTier.GetLeague();
				// Brings the league that holds the player's tier into view.
				this.LeagueScrollPanel.ScrollToItem(league, true);
				break;
		}
	}

	private void SetupLeagues()
	{
		// The row callback is assigned only once. It reads _playerTier through this, so it always
		// uses the current field value.
		if (this.LeagueScrollPanel.SetupObjectFunction == null)
		{
			this.LeagueScrollPanel.SetupObjectFunction = ((int i, Transform t) =>
			{
				var item = t.GetComponent<LeagueItem>();
				if (item != null)
				{
					item.Setup(RTSData.ProtoGlobals.LeaderboardLeagues[i], this._playerTier);
				}
			});
		}
		this.LeagueScrollPanel.SetupObjects(RTSData.ProtoGlobals.LeaderboardLeagues);
		// Hides the ranking panel so that only the league list is shown.
		this.LeaderboardsPanel.SetActive(false);
	}

	private void SetupLeaderboard(bool guild)
	{
		// Stops any leftover scroll momentum before the rows are swapped.
		GlobalLeaderboardScrollPanel.Scroll.velocity = Vector2.zero;
		// The callback is replaced on every call because the captured guild flag decides which
		// list row i is read from.
		GlobalLeaderboardScrollPanel.SetupObjectFunction = ((int i, Transform t) => {
			if (t == null)
			{
				return;
			}
			LeaderboardItem item = t.GetComponent<LeaderboardItem>();
			if (item == null)
			{
				return;
			}
			item.SetData(guild ? _guildLeaderboard[i] : LeaderboardManagerUX.Instance.LeaderboardData[i]);
		});
		// Draws straight from the cache for the requested tab and fetches only when that cache is
		// null.
		if ((guild && this._guildLeaderboard != null) || (!guild && LeaderboardManagerUX.Instance.LeaderboardData != null))
		{
			this.GlobalLeaderboardScrollPanel.SetupObjects(guild ? _guildLeaderboard : LeaderboardManagerUX.Instance.LeaderboardData);
			// The player card uses the player's own row from the last fetch when one was found,
			// and otherwise uses local sim data with no place.
			if (LeaderboardManagerUX.Instance.PlayerLeaderboardData != null)
			{
				this.PlayerLeaderboardCard.SetData(LeaderboardManagerUX.Instance.PlayerLeaderboardData);
			}
			else
			{
				this.PlayerLeaderboardCard.SetWithSimPlayerData();
			}
		}
		else
		{
			this.RefreshLeaderboard(guild);
		}
		this.LeaderboardsPanel.SetActive(true);
	}

	private void RefreshLeaderboard(bool guild)
	{
		// Shows a card built from local data while the request is pending.
		this.PlayerLeaderboardCard.SetWithSimPlayerData();
		LeaderboardManagerUX.Instance.GetLeaderboard(leaderboardList => {
			// The reply can arrive after the dialog is destroyed; Unity's overloaded == makes
			// destroyed objects compare equal to null, so the callback stops there.
			if (this == null || this.transform ==  null || this.gameObject == null || this.PlayerLeaderboardCard == null) 
            {
                return;
            }
			if (leaderboardList != null) {
				// Reset so that only a match in this reply sets the player's row.
				LeaderboardManagerUX.Instance.PlayerLeaderboardData = null;
				if (guild)
				{
					// The guild list is rebuilt from scratch on every guild fetch. If the player
					// has no guild, it stays empty but non-null, so the tab draws an empty list
					// instead of fetching again.
					this._guildLeaderboard = new List<LeaderboardItem.LeaderboardData>();
				}
				for (int i = 0; i < leaderboardList.Count; ++i) 
				{
					LeaderboardItem.LeaderboardData leaderboardData = leaderboardList[i];
                    if (leaderboardData == null) 
                    {
                        BFDebug.Assert("RefreshLeaderboard: null leaderboardData at index {0}", i);
                        continue;
                    }
					// The player's own row also replaces the player card.
					if (leaderboardData.playerBfid == Anvil.BuilderSim.BFID && this.PlayerLeaderboardCard != null)
					{
						LeaderboardManagerUX.Instance.PlayerLeaderboardData = leaderboardData;
						this.PlayerLeaderboardCard.SetData(leaderboardData);
					}
					Guild gd = GuildManagerUX.Instance.CurrentGuild;
					if (guild && gd != null && leaderboardData.gid == gd.GID)
					{
						this._guildLeaderboard.Add(leaderboardData);
					}
				}
			}
            else {
                BFDebug.Assert("RefreshLeaderboard: leaderboardList is null");
                return;
            }
            if (this.PlayerLeaderboardCard == null) {
                BFDebug.Assert("RefreshLeaderboard: PlayerLeaderboardCard is null");
            }
            else if (this.PlayerLeaderboardCard.transform.parent == null) {
                BFDebug.Assert("RefreshLeaderboard: PlayerLeaderboardCard.transform.parent is null");
            }
			// Calls back into SetupLeaderboard to draw the rows that were just fetched.
			this.SetupLeaderboard(guild);
		}, social: guild);
		
	}
}
