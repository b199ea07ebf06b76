/*
 * Sends free-text feedback to the server and closes the dialog on success. An error message box
 * appears if the player is offline or the request fails.
 */
using EVVONEX.Anvil;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Server;
using TMPro;
using UnityEngine;

public class FeedbackDialog : DialogBase
{
    public TMP_InputField TextInput;

    public void OnClickSend()
    {
        if (TextInput.text.IsNullOrEmpty())
            return;

        // An empty session id is treated as offline, so nothing is sent.
        if(string.IsNullOrEmpty(Anvil.Session.SessionID))
        {
            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("attention"), RTSData.LocString("you_are_offline_message"), null);
            return;
        }

        // The connecting popup stays up until SendFeedbackResponse hides it, on both the success
        // and the error path.
        UIManager.Instance.ShowConnectingPopup(false);
        Anvil.Session.SendFeedback( TextInput.text, SendFeedbackResponse );
    }

    private void SendFeedbackResponse(Response res)
    {
        UIManager.Instance.HideConnectingPopup();

        if (res.IsError)
        {
            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("unable_to_send_mail"), res.ErrorMessage, null);
            return;
        }

        OnExitButtonClicked();
    }
}
