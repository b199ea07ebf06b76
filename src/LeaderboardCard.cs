/*
 * Draws one leaderboard row from a LeaderboardData and handles taps on it. When the row belongs to
 * the local player, SetData replaces the stored values with the player's live trophies, name,
 * level, patron and guild before drawing, so that row is current even if the board data is stale.
 * Tapping another player's row fetches their info for an action menu, and tapping one's own row
 * opens a share dialog for their place.
 */
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Server;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardCard : MonoBehaviour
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
        /// A value of -1 marks an entry with no player or guild; OnClick ignores rows whose
        /// playerBfid is -1.
        /// </summary>
        public long playerBfid = -1;
        public long gid = -1;
    }

    public TextMeshProUGUI  Name;
    public TextMeshProUGUI  Stat;
    public TextMeshProUGUI  Place;
    public TextMeshProUGUI  Level;
    public TextMeshProUGUI  GuildName;

    public Image            LeagueIcon;

    public Image            Background;
    public Color            RegularBG;
    public Color            BlueBG;

    LeaderboardData         _data;

    public void SetData(object leaderboardData)
    {
        // The object must be a LeaderboardData; any other type throws on this cast.
        _data = (LeaderboardData)leaderboardData;

        if (_data.playerBfid == Anvil.BuilderSim.BFID)
        {
            _data.stat = Anvil.BuilderSim.GetResourceAmount(EVVONEX.PELMEVEL.RTS.ProtoData.RTSResource.trophies).ToInt();
            _data.name = Anvil.BuilderSim.Player.Name;
            _data.level = Anvil.BuilderSim.GetPlayerLevel();
            _data.patron = Anvil.BuilderSim.GetCurrentGod().Name;
            _data.gid = Anvil.BuilderSim.Player.GuildID;
            _data.guildname = GuildManagerUX.Instance.CurrentGuild != null ? GuildManagerUX.Instance.CurrentGuild.Name : string.Empty;
        }

        Name.text = _data.name;
        Stat.text = _data.stat.ToString();
        // A place of 0 or less is shown as "-".
        Place.text = _data.place > 0 ? _data.place.ToString() : "-";
        Level.text = _data.level.ToString();
        GuildName.text = _data.guildname;

        if (Background != null)
        {
            // The background is optional; when it is present, the local player's row is tinted
            // blue.
            Background.color = Anvil.BuilderSim.BFID == _data.playerBfid ? BlueBG : RegularBG;
        }

        // Set Icon
        ProtoLeaderboardTier tier = ProtoLeaderboardTier.GetTierForTrophies(_data.stat);
        LeagueIcon.SetSprite(UIManager.GetUISpriteByName(tier.Icon));
    }

    public void OnClick()
    {
        if (_data == null || _data.playerBfid == -1)
            return;

        // This is checked against Anvil.Session.BFID, while SetData compares with
        // Anvil.BuilderSim.BFID.
        if (_data.playerBfid != Anvil.Session.BFID)
        {
            UIManager.Instance.ShowConnectingPopup();
            // The connecting popup is shown here and is left for OpenActionMenu's handling of the
            // response.
            Anvil.Session.GetUserInfoByBFID(_data.playerBfid, delegate (Response response) { UIHelpers.OpenActionMenu(response); });
        }
        else
        {
            UIManager.Instance.PushDialog<ShareDialog>(new ShareDialog.SetupData() { type = ShareDialog.ShareEventType.LeaderboardRank, number = _data.place });
        }
    }
}
