/*
 * Edit dialog for a guild's motto and message. Setup fills both fields from the Guild passed as
 * state and locks the motto for anyone who is not the guild leader. OnClickDone sends both values
 * through GuildManagerUX.SetGuildOptions and closes the dialog.
 */
using EVVONEX.Anvil;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using TMPro;
using UnityEngine;

public class EditGuildDialog : DialogBase
{

    public TMP_InputField MottoInput;
    public TMP_InputField MessageInput;
    public GameObject LockedImage;
    public GameObject LockedMotto;

    public override void Setup(object state, System.Action callback)
	{
        Guild guild = state as Guild;
        if(guild != null)
        {
            MottoInput.SetText(guild.Motto);
            MessageInput.SetText(guild.MOTD);
        }

        // Non-leaders still see the current motto, but the input is disabled and a lock icon with
        // an explanatory tooltip is shown.
        if(GuildManagerUX.Instance.GetGuildMemberRank(Anvil.BuilderSim.Player.BFID) != Guild.MemberType.Leader)
        {
            LockedMotto.SetGameObjectActive(true);
            MottoInput.enabled = false;

            LockedImage.SetGameObjectActive(true);
            LockedImage.AddTooltip(RTSData.LocString("cannot_change"), RTSData.LocString("cannot_change_motto"));
        }
        
        base.Setup(state, callback);
	}

    public void OnClickDone()
    {
        string motto = MottoInput.text;
        string message = MessageInput.text;
        // The first, fourth and fifth options are always sent as empty strings. The motto is also
        // sent empty when the input is disabled, so a non-leader never submits one.
        GuildManagerUX.Instance.SetGuildOptions(   
            string.Empty,
            motto.IsNullOrEmpty() || !MottoInput.enabled ? string.Empty : motto,
            message.IsNullOrEmpty() ? string.Empty : message,
            string.Empty,
            string.Empty);
        OnExitButtonClicked();
    }
}
