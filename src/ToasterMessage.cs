using TMPro;
using UnityEngine;
using UnityEngine.UI;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.UX;
using EVVONEX.PELMEVEL.RTS;

// Individual toaster messages
// They are falled into by simple messages like Not Enough Gold
public class ToasterMessage : MonoBehaviour
{
    // We have a default, but can be changed on a per message basis
    public TextMeshProUGUI MessageText;
    public TextMeshProUGUI Amount;
    public TextMeshProUGUI TitleSmall;
    public TextMeshProUGUI TextSmall;

    public Image Icon;
    public PlayableCard Card;
    public BFFadeIn FadeIn;
    public BFFadeIn IconFadeIn;
    public BFSlider Sheen;
    public BF3DSlam CheckSlam;
    public GameObject FX;
    public GameObject IconFX;
    public GameObject ButtonPanel;
    public GameObject Trophy;
    public BFFadeIn IconWin;
    public BFFadeIn IconLose;
    public Image ButtonImage;
    public TextMeshProUGUI ButtonText;

    // Here for animation check against Toaster class
    public bool Animating;
    public bool ShowCheckSlam;

    // Our data
    private MessageData _messageData;

    // Quick access to our running tween, particularly for cancel functions
    private LTDescr _tween { get { return _tweenId == -1 ? null : LeanTween.description(_tweenId); } }
    private int _tweenId = -1;

    // The kind of toaster being shown
    public enum ToasterType
    {
        QuestProgress,
        QuestComplete,
        QuestClaim,
        MailClaim,
        WasRaided,
        Default,
    }

    // Data that will be passed to this message
    public class MessageData
    {
        public string Text;
        public string Text2;
        public string TitleSmall;
        public string TextSmall;
        public Sprite Icon;
        public RuntimeCardReference CardReference;
        public bool ShowButton;
        public QuestInstance QuestInstance;
        public bool AllowInChestRewardDialog;
        /// <summary>
        /// Seconds the toast stays before its automatic fade out.
        /// </summary>
        public float Length = 3.0f;
        public string ButtonText = "Go!";
        public Color ButtonColor = new Color(0, 0.8078f, 0.039f);
        public ToasterType toastType = ToasterType.Default;

        /// <summary>
        /// ProtoId.Null for non-quest messages so the manager's dedupe check skips them.
        /// </summary>
        public ProtoId QuestId { get { return QuestInstance != null ? QuestInstance.Proto.Id : ProtoId.Null; } }
    }

    // Setup our toaster display and start it in
    public void Setup(MessageData messageData)
    {
        Animating = true;
        // Must be set before SetupDefaultToaster, which reads _messageData rather than its
        // argument.
        _messageData = messageData;

        switch (messageData.toastType)
        {
            case ToasterType.QuestProgress:
                BFAudioManager.PlaySound("ui_quest_progress");
                SetupDefaultToaster(messageData);
                break;
            case ToasterType.QuestComplete:
                BFAudioManager.PlaySound("ui_quest_complete");
                SetupDefaultToaster(messageData);
                break;
            case ToasterType.QuestClaim:
                BFAudioManager.PlaySound("ui_quest_claimed");
                SetupDefaultToaster(messageData);
                break;
            case ToasterType.MailClaim:
                BFAudioManager.PlaySound("ui_quest_claimed");
                SetupDefaultToaster(messageData);
                break;
            case ToasterType.WasRaided:
                BFAudioManager.PlaySound("ui_slide_in");
                SetupRaidedToaster(messageData);
                break;
            case ToasterType.Default:
                BFAudioManager.PlaySound("ui_slide_in");
                SetupDefaultToaster(messageData);
                break;
            default:
                BFAudioManager.PlaySound("ui_slide_in");
                SetupDefaultToaster(messageData);
                break;
        }
        // Raided toasts set their button colour and text inside SetupRaidedToaster, so these lines
        // must follow the switch.
        ButtonImage.color = messageData.ButtonColor;
        ButtonText.text = messageData.ButtonText;
        // Reset so PlayIn's fade starts from hidden.
        IconFadeIn.SetOut();

        // We turn the gameobject on in a tiny bit, so the toaster has a chance to see if its active or not
        LeanTween.delayedCall(0.3f, PlayIn);
    }

    private void SetupDefaultToaster(MessageData messageData)
    {
        TitleSmall.SetGameObjectActive(false);
        TextSmall.SetGameObjectActive(false);
        CheckSlam.SetGameObjectActive(false);
        Trophy.SetActive(false);
        IconWin.SetGameObjectActive(false);
        IconLose.SetGameObjectActive(false);

        MessageText.SetGameObjectActive(true);
        MessageText.SetText(messageData.Text);

        bool hasText2 = !string.IsNullOrEmpty(_messageData.Text2);
        Amount.gameObject.SetActive(hasText2);
        Amount.SetText(_messageData.Text2);

        // Falls back to the generic quest icon when the message has none.
        Icon.sprite = messageData.Icon ?? UIManager.GetUISpriteByName("quest_icon");

        // Check if we're using a card for this toaster
        if (_messageData.CardReference.IsNotNull)
        {
            Card.Setup(new PlayableCard.SetupState { CardReference = _messageData.CardReference, Mode = PlayableCard.Mode.Battle });
            Icon.SetGameObjectActive(false);
            Card.SetGameObjectActive(true);
            Card.CardPanel.SetGameObjectActive(false);
        }
        else
        {
            Card.SetGameObjectActive(false);
            Icon.SetGameObjectActive(true);
        }

        ShowCheckSlam = true;
    }

    private void SetupRaidedToaster(MessageData messageData)
    {
        MessageText.SetGameObjectActive(false);
        Amount.SetGameObjectActive(false);
        Card.SetGameObjectActive(false);
        CheckSlam.SetGameObjectActive(false);
        IconFadeIn.SetGameObjectActive(false);
        Icon.SetGameObjectActive(false);
        ShowCheckSlam = false;

        // Set up our Trophy
        Trophy.SetActive(true);

        // Set up our Title
        TitleSmall.SetGameObjectActive(true);
        TitleSmall.text = messageData.TitleSmall;

        // Set up our Text for Loot/Trophy
        TextSmall.SetGameObjectActive(true);
        TextSmall.text = messageData.TextSmall;

        // Set the color of our fade-in to Green: Win, Red: Loss
        bool lose = messageData.TextSmall.Contains('-');
        TextSmall.color = lose ? Color.red : Color.green;

        // Set our icon to win/lose
        IconWin.SetGameObjectActive(!lose);
        IconLose.SetGameObjectActive(lose);
        IconWin.SetOut();
        IconLose.SetOut();

        // Set the default button
        messageData.ShowButton = true;
        messageData.ButtonColor = new Color(0, 0.502f, 1.0f);
        messageData.ButtonText = RTSData.LocString("Battle Log");
    }

    // Fading in, and the fade in prompts the fade out
    private void PlayIn()
    {
        // We show the go button if its open in certain conditions
        bool showButton = _messageData.ShowButton && !UIManager.Instance.IsDialogOnStack<BattleOverlay>()
            && !UIManager.Instance.IsDialogOnStack<ChestRewardDialog>();
        ButtonPanel.SetActive(showButton);
        if (showButton)
        {
            ButtonImage.color = _messageData.ButtonColor;
            // ButtonText is localised here, so the already-localised "Battle Log" goes through
            // LocString twice.
            ButtonText.text = RTSData.LocString(_messageData.ButtonText);
        }

        // Set up our gameobject
        gameObject.SetActive(true);

        // Cancel an existing tween
        if (_tween != null)
        {
            _tween.cancel();
        }

        // Fading in, icon, Fire SFX, Sheen ELSANIA
        if (Icon.gameObject.activeSelf)
        {
            IconFadeIn.Show();
            FX.SetActive(true);
            IconFX.SetActive(true);
        }

        // For the boss battle loss, a little bling
        if (IconLose.gameObject.activeSelf)
        {
            IconLose.Show();
            FX.SetActive(true);
            IconFX.SetActive(true);
        }

        // Quest complete, go little bling
        if (IconWin.gameObject.activeSelf)
        {
            IconWin.Show();
            FX.SetActive(true);
            IconFX.SetActive(true);
        }

        // Card, do the slam down if needed
        if (Card.gameObject.activeSelf)
        {
            Card.Slam.Show();
        }

        // Check Slam Down
        if (string.IsNullOrEmpty(_messageData.Text2) && ShowCheckSlam)
        {
            CheckSlam.Show();
        }

        // Show our sheen
        Sheen.Show();

        // Fade in all the others, start automatic FadeOut after the message length
        FadeIn.Show(false, -1, null);
        // Id kept so SetOut or a new message can cancel the pending fade out.
        _tweenId = LeanTween.delayedCall(_messageData.Length, () =>
        {
            FadeIn.Hide(false, -1, SetOut);
        }).id;
    }

    // We're tapping it for a response
    public void OnClick()
    {
        SetOut();
    }

    // We're tapping the go button 
    public void OnClickGoButton()
    {
        // SetOut may start the next message and replace _messageData, so keep this message first.
        MessageData messageData = _messageData;
        SetOut();

        switch (messageData.toastType)
        {
            case ToasterType.QuestProgress:
            case ToasterType.QuestComplete:
            case ToasterType.QuestClaim:
                if (!UIManager.Instance.IsDialogOnTop<QuestsDialog>())
                {
                    // Assumes quest toast types always carry a QuestInstance; otherwise this
                    // throws.
                    UIManager.Instance.PushDialog<QuestsDialog>(new QuestsDialog.SetupState { FocusQuest = messageData.QuestInstance.Proto });
                }
                break;
            case ToasterType.MailClaim:
                if (!UIManager.Instance.IsDialogOnTop<SocialDialog>())
                {
                    UIManager.Instance.PushDialog<SocialDialog>(new SocialDialog.SetupState { Tab = SocialDialog.Tab.Mail });
                }
                break;
            case ToasterType.WasRaided:
                if (!UIManager.Instance.IsDialogOnTop<SocialDialog>())
                {
                    UIManager.Instance.PushDialog<SocialDialog>(new SocialDialog.SetupState { Tab = SocialDialog.Tab.Log });
                }
                break;
        }
    }

    // Set out
    public void SetOut()
    {
        // Kill our tween if we need to
        if (_tween != null)
        {
            _tween.cancel();
        }

        // Null only before the first Setup; SetOut can run before any message was shown.
        if (_messageData != null)
        {
            if (string.IsNullOrEmpty(_messageData.Text2) && ShowCheckSlam)
            {
                CheckSlam.SetOut();
            }
        }

        IconFX.SetActive(false);
        IconFadeIn.SetOut();
        IconWin.SetOut();
        IconLose.SetOut();

        Card.Slam.SetOut();
        Sheen.SetOut();
        FadeIn.SetOut();
        gameObject.SetActive(false);
        FX.SetActive(false);
        Animating = false;

        // Send the finish message
        UIManager.ToasterInstance.Finished();
    }
}
