/*
 * Draws one guild search result and opens that guild's info dialog on click. Only the guild id is
 * kept from Setup; the click fetches the full guild again.
 */
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using TMPro;
using UnityEngine;

public class GuildSearchElement : MonoBehaviour
{
    public TextMeshProUGUI Rank;
    public TextMeshProUGUI Name;
    public TextMeshProUGUI MembersCount;
    public TextMeshProUGUI TrophiesCount;
    public long _guildId;

    public void Setup(Guild guild, int rank)
    {
        // An empty or null name shows a localized placeholder.
        Name.SetText(string.IsNullOrEmpty(guild.Name) ? RTSData.LocString("Name Not Set").ToString() : guild.Name);
        MembersCount.SetText(RTSData.LocStringFormat("Members: {0}", guild.TotalMembers));
        _guildId = guild.GID;
    }

    public void OnClick()
    {
        UIManager.Instance.ShowConnectingPopup();
        // The connecting popup is hidden before either outcome, and a null guild shows an error
        // instead of the info dialog.
        GuildManagerUX.Instance.GetGuild(_guildId, delegate (Guild guild) {
            UIManager.Instance.HideConnectingPopup();
            if (guild != null)
                UIManager.Instance.PushDialog<GuildInfoDialog>(guild);
            else
                UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("error"), RTSData.LocString("no_data_on_guild"));
        });
    }
}
