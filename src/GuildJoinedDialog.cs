/*
 * Fills a guild-joined notice with the guild's name and motto, falling back to a localized default
 * motto. A state that is not a Guild leaves both labels unchanged.
 */
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using System;
using TMPro;

public class GuildJoinedDialog : DialogBase
{
    public TextMeshProUGUI Name;
    public TextMeshProUGUI Motto;

    public override void Setup(object state, Action callback)
    {
        Guild guild = state as Guild;

        if (guild != null)
        {
            Name.SetText(guild.Name);
            Motto.SetText(guild.Motto ?? RTSData.LocString("A great guild!"));
        }

        base.Setup(state, callback);
    }
}
