using UnityEngine;
using UnityEngine.UI;
using EVVONEX.Session;
using System;
using TMPro;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.UX;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.Anvil;

public class TitleDialog : DialogBase
{
    public Text ClientVersion;
    public Text BFID;
    public Text TapToPlay;
    public Text ServerMessage;
    public GameObject TapToPlayObject;
    public Image TitleScreenImage;
    public Image TitleImage;
    public Image SplashScreenOne;
    public TextMeshProUGUI Splash1;
    public TextMeshProUGUI Splash2;
    public Button DebugButton;
    public GameObject GameLoadingBar;

    private float mSoundEffectsVolume;

    protected override void Start()
    {
        ClientVersion.text = Anvil.CurrentConfig.GetValue<string>("bundleVersion");
        // BFID label comes from the session cache, not a fresh request.
        BFID.text = "BFID: " + RTSSession.GetCachedBFID();
        base.Start();
    }

    public override void Setup(System.Object state, System.Action callback)
    {
        HideTapToPlay();
        // The incoming state is dropped; the base always receives null.
        base.Setup(null, callback);
    }

    public override void Show()
    {
        base.Show();
        // Captured on Show so OnContinueClicked can restore it later.
        mSoundEffectsVolume = BFAudioManager.GetEffectsVolume();
    }

    public void OnContinueClicked()
    {
        // Set our volume back to normal, as we've reached our title screen target
        BFAudioManager.SetEffectsVolume(mSoundEffectsVolume);

        // Continues only when the tap prompt is up or loading has finished; otherwise the click
        // does nothing.
        if (TapToPlayObject.activeInHierarchy || !GameLoadingBar.activeInHierarchy)
        {
            // First launch with no tutorial quest done and no splash up: cover the transition with
            // a load screen that the QuestMessage dialog pops.
            if (!Anvil.BuilderSim.QuestManager.AnyFTUEQuestsCompleted && !SplashScreenOne.isActiveAndEnabled)
            {
                var ui = UIManager.Instance;
                ui.PushLoadScreen(string.Empty);
                ui.DialogNameToPopLoadScreen = "QuestMessage"; // HACK!
            }

            // We need to reset the subquest progress on open the title dialog. If we don't then it would be possible
            // to only do some of the tutorial, quit the game and have the prologue dialogs not show again since the
            // quest manager would see open_battle event as if the camp quest was already done.
            var command = new ResetSubquestProgressCommand();
            // Must run before titleDismiss fires below, so the quest manager sees the reset
            // progress.
            Anvil.UxManager.ProcessBuilderCommand(command, null);

            // Dialog is unloaded before the event fires, so nothing after this should touch its
            // fields.
            UIManager.Instance.HideAndUnloadTitleDialog(true);

            // Start the ftue
            var formattedText = RTSData.LoadedData.GetProtoObject<ProtoPropertyBag>("ui_ftue_text")
                .GetString("first_time_start");
            // The replaced text is not used after this point.
            formattedText = formattedText.Replace("<br>", "\n");	// Change to a newline as a crutch
            Anvil.ActiveUX.QuestManager.FireEvent(new EventDescription("titleDismiss", string.Empty, string.Empty, string.Empty));
        }
    }

    public void OnDebugClicked()
    {
    }

    public void HideTapToPlay()
    {
        TapToPlayObject.SetActive(false);
    }

    public void ShowTapToPlay()
    {
        // Continues before the prompt is shown, so the prompt is activated after the dialog has
        // been asked to unload.
        OnContinueClicked();
        TapToPlay.text = BuiltInStrings.Instance.TAP_TO_PLAY;
        TapToPlayObject.SetActive(true);

        Anvil.TryLogLocalNotificationClicked();
    }
}
