/*
 * Shows one leaderboard row, and is also used for the player's own card. SetData fills the labels
 * from a LeaderboardData and keeps it for OnClick, and SetWithSimPlayerData builds that data from
 * local sim state.
 */
using EVVONEX.Core;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;

public class LeaderboardItem : MonoBehaviour
{
	public class LeaderboardData
	{
		public string name;
		public int stat;
		public int level;
		public int place;
		public string patron;
		public string guildname;
		/// <summary>
		/// A value of -1 marks a row that has no player, and OnClick ignores such rows.
		/// </summary>
		public long playerBfid = -1;
        public long gid = -1;
	}

	public TextMeshProUGUI Name;
	public TextMeshProUGUI Stat;
	public TextMeshProUGUI Place;
	public TextMeshProUGUI Level;
	public TextMeshProUGUI GuildName;
	public Image LeagueIcon;
	public Image Background;
	public Color RegularBG; 
	public Color BlueBG;

	private LeaderboardData _data;

	public void SetWithSimPlayerData()
	{
		var data = new LeaderboardData(		);
		data.playerBfid = Anvil.BuilderSim.Player.BFID;
		// place stays 0 here, so SetData shows "-" as the rank.
		data.stat = Anvil.BuilderSim.GetResourceAmount(RTSResource.trophies).ToInt();
		data.name = Anvil.BuilderSim.Player.Name;
		data.level = Anvil.BuilderSim.GetPlayerLevel();
		data.patron = Anvil.BuilderSim.GetCurrentGod().Name;
		data.gid = Anvil.BuilderSim.Player.GuildID;
        data.guildname = GuildManagerUX.Instance.CurrentGuild != null ? GuildManagerUX.Instance.CurrentGuild.Name : string.Empty;
		this.SetData(data);
	}

	public void SetData(LeaderboardData leaderboardData)
	{
		this._data = leaderboardData;
		this.Name.text = this._data.name;
		// A stat of 0 shows "-", and a place of 0 or below also shows "-"; a place of 3 shows "3".
		this.Stat.text = this._data.stat == 0 ? "-" : this._data.stat.ToString();
		this.Place.text = this._data.place > 0 ? this._data.place.ToString() : "-";
		this.Level.text = this._data.level.ToString();
		this.GuildName.text = this._data.guildname;
		if (this.Background != null)
		{
			// The viewing player's own row gets the blue background.
			this.Background.color = Anvil.BuilderSim.BFID == this._data.playerBfid ? BlueBG : RegularBG;
		}
		// The stat is read as a trophy count to choose the tier icon.
		var tier = ProtoLeaderboardTier.GetTierForTrophies(this._data.stat);
		this.LeagueIcon.SetSprite(UIManager.GetUISpriteByName(tier.Icon));
	}

	public void OnClick()
	{
		if (this._data == null || this._data.playerBfid == -1)
			return;
		
		// Tapping another player's row fetches their info behind a connecting popup and opens the
		// action menu; tapping your own row opens a share dialog with your place.
		if (this._data.playerBfid != Anvil.Session.BFID)
		{
			UIManager.Instance.ShowConnectingPopup(false, 0);
			Anvil.Session.GetUserInfoByBFID(this._data.playerBfid, UIHelpers.OpenActionMenu);
		}
		else
		{
			var setupData = new ShareDialog.SetupData
			{
				type = ShareDialog.ShareEventType.LeaderboardRank,
				number = this._data.place,
			};
			UIManager.Instance.PushDialog<ShareDialog>(setupData);
		}
	}

}
