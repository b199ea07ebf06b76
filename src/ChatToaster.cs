/*
 * A single toast that slides and fades in to show one chat message. The sender label is orange for
 * system messages, blue for the guild channel and gold otherwise. Setup restarts the toast from
 * its base line. ShiftUp moves it up to make room for the next toast and fades it out on its
 * second shift. timesShifted counts shifts since the last FadeOut.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using EVVONEX.PELMEVEL.RTS.ProtoData;

public class ChatToaster : MonoBehaviour
{
    public BFSlider SlideIn;
    public BFFader Fader;
    public TextMeshProUGUI Text;
    int timesShifted = 0;
    bool isGuild = false;

    public void Setup(ChatMessage message)
    {
        // Comparing this with null uses Unity's overloaded check, so a destroyed toaster ignores
        // the call.
        if(this == null || this.gameObject == null || this.transform == null)
        {
            return;
        }
        // A null message hides the toast instantly, without animation.
        if(message == null)
        {
            SlideIn.SetOut();
            Fader.SetOut();
            return;
        }
        ChatManagerUX chatManager = GuildManagerUX.Instance.GuildChatManagerInstance;
        // A message counts as guild chat only when its channel equals the guild chat manager's
        // channel.
        if(chatManager != null && message.channel == chatManager._chatChannel)
        {
            isGuild = true;
        }
        else
        {
            isGuild = false;
        }
        bool isSystemMessage = message.userName == string.Empty;
        if (isSystemMessage)
        {
            // For a system message outside the guild channel, the printed name is the empty
            // userName, so only the colon appears before the text.
            string username = string.Empty;
            if(isGuild)
            {
                username = "(" + RTSData.LocString("Guild").ToString() + ")";
            }
            else
            {
                username = message.userName;
            }
            Text.SetText("<color=#f84c00>" + username + " :</color> " + message.message);
        }
        else if(isGuild)
        {
            Text.SetText("<color=#00c1f8>" + message.userName + " :</color> " + message.message);
        }
        else
        {
            Text.SetText("<color=#f8c100>" + message.userName + " :</color> " + message.message);
        }

        // Any running tween, such as an earlier ShiftUp move, is cancelled before the toast is
        // reset.
        LeanTween.cancel(this.gameObject);

        // Zeroing both y values returns the toast to its base line, whatever it was shifted to
        // before.
        SlideIn.HidePos = new Vector3(SlideIn.HidePos.x, 0);
        SlideIn.ShowPos = new Vector3(SlideIn.ShowPos.x, 0);
        SlideIn.SetOut();
        Fader.SetOut();
        SlideIn.Show();
        Fader.Show();
    }

    /// <summary>
    /// Moves up by the toast's own height plus 15 over half a second; a 60-high toast at y 0 goes
    /// to y 75. The second shift since the last fade starts a fade-out.
    /// </summary>
    public void ShiftUp()
    {
        LeanTween.moveLocalY(this.gameObject, 
            ((RectTransform)this.transform).rect.height 
            + this.transform.localPosition.y + 15, 0.5f);

        timesShifted++;
        if(timesShifted > 1)
        {
            FadeOut();
        }
    }   

    public void FadeOut()
    {
        Fader.Hide();
        timesShifted = 0;
    }

}
