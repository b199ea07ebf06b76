/*
 * Fills one chat row from a ChatMessage and, when tapped, opens the action menu for the message's
 * sender. A message with an empty userName is treated as a system message: it is shown under a
 * localized "Guild" label, with tinted text and the system background colour.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS.ProtoData;

public class ChatItem : MonoBehaviour
{
    public RectTransform RectTransform;
    public TextMeshProUGUI Name;
    public TextMeshProUGUI Message;
    public TextMeshProUGUI WhenPosted;
    public BFFader Fader;
    public Image BG;
    public Color BGNormalColor;
    public Color BGSystemColor;
    ChatMessage _chatMessage;

    public void Setup(ChatMessage message, bool animate = false)
    {
        _chatMessage = message;
        bool isSystemMessage = _chatMessage.userName == string.Empty;
        Name.SetText(isSystemMessage ? "(" + RTSData.LocString("Guild").ToString() + ")" : _chatMessage.userName);
        Message.SetText((isSystemMessage ? "<color #FFE12D>" : string.Empty ) + _chatMessage.message);
        BG.color = isSystemMessage ? BGSystemColor : BGNormalColor;
        // The timestamp is read as milliseconds since the Unix epoch in UTC, so a value of
        // 86,400,000 means one day after the epoch.
        WhenPosted.text = UIHelpers.PastTimeToString(new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc) + System.TimeSpan.FromMilliseconds(message.timestamp));

        // The layout is rebuilt immediately so the row's size reflects the new text at once.
        LayoutRebuilder.ForceRebuildLayoutImmediate(RectTransform);
        Fader.SetIn();
    }

    public void PlayerInteractionMenu()
    {
        // The menu opens only for another player's non-system message with a positive bfid. It
        // shows a connecting popup, requests that user's info with the action menu as callback,
        // and hides the chat dialog.
        if (_chatMessage != null && _chatMessage.bfid != Anvil.Session.BFID
            && _chatMessage.bfid > 0 && _chatMessage.userName != string.Empty)
        {
            UIManager.Instance.ShowConnectingPopup(false, 0);
            Anvil.Session.GetUserInfoByBFID(_chatMessage.bfid, UIHelpers.OpenActionMenu);
            UIManager.Instance.Chat.Hide();
        }
    }
}
