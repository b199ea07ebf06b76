/*
 * Shows quest narration in a left or right message box with character images, backers, an optional
 * darkened background and an OK button, and reacts to quest activation events by running the
 * actions a quest defines. HandleQuestMessage runs those actions, then after the definition's
 * delay either shows a toaster, pushes an account dialog, pushes this dialog, or re-runs Setup on
 * the one already on top. Setup stores a SetupState, Show applies the background and builds the
 * boxes through UpdateGodSprites, and a close goes OnDoneTweenOut, then Hide, then the Close
 * trigger, then OnCloseAnimComplete. The instance flags mClosing, mOpened and mSuppressClose,
 * together with UIManager.Instance.InputBlockedByQuestMessage, decide whether clicks count and
 * whether a finished close animation closes the dialog or only refreshes it. A static list of
 * pending quest ids keeps each quest to one scheduled message at a time.
 */
using UnityEngine;
using EVVONEX.Anvil;
using EVVONEX.Core;
using EVVONEX.UX.RTS;
using EVVONEX.PELMEVEL.RTS;
using System.Collections.Generic;
using EVVONEX.Core.Math;
using System;
using TMPro;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using UnityEngine.UI;

public class QuestMessage : DialogBase
{
    /// <summary>
    /// Hashed id of the animator's "Close" trigger, fired by Hide, OnClick and OnClickOffDialog.
    /// </summary>
    public static readonly int cAnimIdClose = BFAnimatorUtils.StringToHash("Close");

    /// <summary>
    /// Everything one message needs. HandleQuestMessage fills it field by field from a
    /// ShowDialogDefinition, and any field it leaves out keeps the default shown here.
    /// </summary>
    public sealed class SetupState
    {
        /// <summary>
        /// Supplies the name sent with the questMessageClose event (empty when null) and the id
        /// that Update polls when closeWhenQuestCompletes is set.
        /// </summary>
        public ProtoQuest quest = null;

        /// <summary>
        /// Only CenterLeft anchors and pivots the main image at bottom-left. Every other value
        /// gives bottom-right.
        /// </summary>
        public DialogLocations imageLocation;
        /// <summary>
        /// Placement of the secondary image, read only when showBoth is set, with the same
        /// CenterLeft-or-else rule as imageLocation.
        /// </summary>
        public DialogLocations otherImageLocation;


        public string sprite;
        public string anim;
        public string backerSprite;

        public string secondarySprite;
        public string secondaryBackerSprite;

        /// <summary>
        /// Chooses the message box. UpdateGodSprites handles only CenterLeft and CenterRight, so
        /// any other value shows neither box, though the background, voice clip and sounds in Show
        /// still apply.
        /// </summary>
        public DialogLocations side;
        /// <summary>
        /// When set, the opposite message box is deactivated, but its image slot shows
        /// secondarySprite with secondaryBackerSprite.
        /// </summary>
        public bool showBoth = false;
        public string message;
        /// <summary>
        /// Gates closing for both the OK and Cancel buttons and for clicks off the dialog. When
        /// false, those clicks only replay the Close animation.
        /// </summary>
        public bool closeAfterButtonPress = true;
        /// <summary>
        /// Empty or null hides the side's button. Otherwise it is the button label.
        /// </summary>
        public string okButtonText;
        public string voiceClip;
        /// <summary>
        /// Update polls this every frame and closes the dialog once the quest is no longer active.
        /// </summary>
        public bool closeWhenQuestCompletes = false;

        /// <summary>
        /// Zero turns the background off. Any other value becomes its opacity as a float, for
        /// example a value equal to 0.6 gives an opacity of 0.6.
        /// </summary>
        public FixedPointNumber darkenPct = FixedPointNumber.Zero;
        /// <summary>
        /// When false, Show sets the background alpha at once instead of fading it in.
        /// </summary>
        public bool fade = true;

        /// <summary>
        /// When set, Hide leaves the background alone, and OnCloseAnimComplete only fades out the
        /// message boxes instead of asking UIManager to close the dialog.
        /// </summary>
        public bool noFadeOut = false;
        /// <summary>
        /// Mirrors the left-side image and backers horizontally through a -1 x scale. The
        /// right-side branch does not read this field.
        /// </summary>
        public bool flip = false;

        public bool showGodBG = false;
        public bool showRaveLogin = false;
        /// <summary>
        /// When set, no Close trigger fires and OnDoneTweenOut leaves mClosing false, so
        /// OnCloseAnimComplete never takes its closing branch.
        /// </summary>
        public bool noCloseAnim = false;

        /// <summary>
        /// Read only by OnClickOffDialog. OnClick plays the close sound regardless, and
        /// HandleQuestMessage never sets this field, so it stays true there.
        /// </summary>
        public bool UseCloseSound = true;

        /// <summary>
        /// A non-empty value overrides the sound of the active side's button with
        /// ButtonTypes.Other.
        /// </summary>
        public string dialogClickSound = string.Empty;
    }

    /// <summary>
    /// LeanTween id of the pending delayed activation actions, or -1 when none are pending. While
    /// one is pending, another quest's delayed actions are not scheduled.
    /// </summary>
    private static int mDelayedActionLT = -1;

    /// <summary>
    /// Null until Setup receives a SetupState, and most instance methods dereference it, so Setup
    /// must run before Show, Hide or any click handler.
    /// </summary>
    private SetupState mState = null;

    /// <summary>
    /// Left-side widgets. UpdateGodSprites uses these when side is CenterLeft, or for the secondary
    /// image when side is CenterRight and showBoth is set.
    /// </summary>
    public List<BFSlider> LeftGodSliders;
    public GameObject LeftGodMessageBox;
    public BFFader LeftMessageFader;
    public TextMeshProUGUI LeftGodMessage;
    public TextMeshProUGUI LeftGodButtonText;
    public Image LeftGodImage;
    public Image LeftGodTopLeftBacker;
    public Image LeftGodTopRightBacker;
    public Image LeftGodBottomLeftBacker;
    public Image LeftGodBottomRightBacker;
    public GameObject LeftGodButton;

    /// <summary>
    /// Right-side mirror of the left widgets, used when side is CenterRight, or for the secondary
    /// image when side is CenterLeft and showBoth is set.
    /// </summary>
    public List<BFSlider> RightGodSliders;
    public BFFader RightMessageFader;
    public GameObject RightGodMessageBox;
    public TextMeshProUGUI RightGodMessage;
    public TextMeshProUGUI RightGodButtonText;
    public Image RightGodImage;
    public Image RightGodTopLeftBacker;
    public Image RightGodTopRightBacker;
    public Image RightGodBottomLeftBacker;
    public Image RightGodBottomRightBacker;
    public GameObject RightGodButton;

    public BFFader GodBG;

    public GameObject RaveLogin;

    public BFFader Background;

    public Animator AnimController;

    /// <summary>
    /// True from OnDoneTweenOut until OnCloseAnimComplete, but only when a close animation will
    /// play. While true, clicks and Update's quest check are ignored.
    /// </summary>
    bool mClosing = false;

    /// <summary>
    /// Set when Setup arrives during a close, so the finishing close animation only fades the boxes
    /// out instead of closing a dialog that just got new content.
    /// </summary>
    public bool mSuppressClose = false;

    /// <summary>
    /// True between Show and Hide. Show rebuilds the boxes only on the false-to-true change, and
    /// OnClick ignores clicks while it is false.
    /// </summary>
    bool mOpened = false;

    public static bool PendingHighlight = false;

    /// <summary>
    /// LeanTween id of the latest message-box rotation. It is shared by both boxes, so starting a
    /// rotation on either box replaces the tracked id.
    /// </summary>
    int mMessageBoxRotationLT = -1;
    /// <summary>
    /// Starting tilt in degrees. The left box starts at -20 and the right box at +20 around z, and
    /// both tween back to 0.
    /// </summary>
    const float RotateInAngle = 20.0f;

    /// <summary>
    /// A state object that is not a SetupState casts to null, and the typed overload then keeps the
    /// previous mState.
    /// </summary>
    public override void Setup(object state, Action callback)
    {
        Setup(state as SetupState, callback);
    }

    /// <summary>
    /// Stores the new state before base.Setup, re-runs Show when the base reports ShownBefore so a
    /// reused instance picks up the new content, and flags mSuppressClose if a close animation is
    /// already under way. Show rebuilds the boxes only when not already opened. An open dialog gets
    /// its new content when the close animation ends through OnCloseAnimComplete's refresh branch.
    /// </summary>
    void Setup(SetupState state, Action callback)
    {
        if (state != null)
        {
            mState = state;
        }

        base.Setup(null, callback);

        if (ShownBefore)
        {
            Show();
        }

        // The close already in progress must not close the dialog once the new content is set, so
        // OnCloseAnimComplete is told to fade out only.
        if (mClosing)
        {
            mSuppressClose = true;
        }
    }
    /// <summary>
    /// Marks the dialog as closing only when a close animation will follow, then runs Hide, which
    /// fires that animation.
    /// </summary>
    void OnDoneTweenOut()
    {
        if (!mState.noCloseAnim)
        {
            mClosing = true;
        }
        Hide();
    }

    /// <summary>
    /// Runs when the Close animation ends. In the closing case it either closes the dialog through
    /// UIManager or, when suppressed or noFadeOut, only snaps both message faders out. Outside a
    /// close, for example after a click with closeAfterButtonPress false replayed the animation, it
    /// fades both boxes out and rebuilds them from the current mState.
    /// </summary>
    public void OnCloseAnimComplete()
    {
        if (mClosing)
        {
            mClosing = false;
            // mClosing is cleared first, so the close that CloseDialog starts does not re-enter
            // this branch.
            if (mSuppressClose || mState.noFadeOut)
            {
                LeftMessageFader.SetOut();
                RightMessageFader.SetOut();
                // The suppression covers one close only, so it is reset here.
                mSuppressClose = false;
            }
            else
            {
                //This will animate it out again
                UIManager.Instance.CloseDialog(this);
            }
        }
        else
        {
            // Both faders are snapped out before UpdateGodSprites, so the rebuild takes its
            // not-showing path and rotates the box in with the new text directly.
            LeftMessageFader.SetOut();
            RightMessageFader.SetOut();

            UpdateGodSprites();
        }
    }

    /// <summary>
    /// Lifts the input block that Show sets when it fires an opening animation trigger.
    /// </summary>
    public void OnOpenAnimComplete()
    {
        UIManager.Instance.InputBlockedByQuestMessage = false;
    }

    /// <summary>
    /// Restores the overlay dialog, removes or fades the background, fires the Close trigger,
    /// unblocks input, hides the god background and the login panel, and clears mOpened. It does
    /// not remove the dialog from the UIManager stack.
    /// </summary>
    public override void Hide()
    {
        // The overlay dialog fades back in unless an InspectCardDialog or PlayerLevelUpDialog is
        // on the stack.
        if (Anvil.ActiveUX != null && Anvil.ActiveUX.OverlayDialog != null)
        {
            if (!UIManager.Instance.IsDialogOnStack<InspectCardDialog>()
                && !UIManager.Instance.IsDialogOnStack<PlayerLevelUpDialog>())
            {
                Anvil.ActiveUX.OverlayDialog.FadeIn();
            }

        }

        if (!mState.noFadeOut)
        {
            // ShowOpacity is set again before fading out, so the fade runs from the darkenPct
            // opacity.
            if (mState.darkenPct != FixedPointNumber.Zero)
            {
                Background.ShowOpacity = mState.darkenPct.ToFloat();
                Background.Hide();
            }
            else
            {
                Background.gameObject.SetActive(false);
            }
        }

        if (!mState.noCloseAnim)
        {
            AnimController.SetTrigger(cAnimIdClose);
        }

        // Cleared here as well, so a Hide during the opening animation does not leave input
        // blocked.
        UIManager.Instance.InputBlockedByQuestMessage = false;

        if (mState.showGodBG)
        {
            GodBG.Hide();
        }

        if (mState.showRaveLogin)
        {
            RaveLogin.SetActive(false);
        }

        mOpened = false;

        // The slide-out sound plays only while the FTUE is not complete, matching the slide-in
        // sound in Show.
        if (!Anvil.BuilderSim.QuestManager.IsFTUEComplete)
        {
            BFAudioManager.PlaySound("ui_ftue_slide_out");
        }
    }

    /// <summary>
    /// Ignores clicks while closing, before Show, or while the opening animation blocks input.
    /// Buttons are told apart by GameObject name, and OK and Cancel behave the same.
    /// </summary>
    public void OnClick(GameObject caller)
    {
        if (mClosing || !mOpened)
        {
            return;
        }

        if (UIManager.Instance.InputBlockedByQuestMessage)
        {
            return;
        }

        // With closeAfterButtonPress false, close stays false, so the click only replays the Close
        // animation and OnCloseAnimComplete refreshes the boxes.
        bool close = false;
        switch (caller.name)
        {
            case "OKButton":
                if (mState.closeAfterButtonPress)
                {
                    close = true;
                }
                break;
            case "CancelButton":
                if (mState.closeAfterButtonPress)
                {
                    close = true;
                }
                break;
            default:
                break;
        }

        // Fires questMessageClose with the quest name, so quest logic can react to the dismissal,
        // before hiding.
        if (close)
        {
            PlaySound("ui_button_close");
            Anvil.ActiveUX.QuestManager.FireEvent(new EventDescription("questMessageClose", mState.quest != null ? mState.quest.Name : string.Empty, string.Empty, string.Empty));
            OnDoneTweenOut();
        }

        // Fires even when close is false. That replay is how a non-dismissable message refreshes
        // its content on click.
        if (!mState.noCloseAnim)
        {
            AnimController.SetTrigger(cAnimIdClose);
        }
    }

    /// <summary>
    /// Handles a click outside the box. Unlike OnClick, it does not check mOpened or the input
    /// block, and it plays the close sound only when UseCloseSound is set.
    /// </summary>
    public void OnClickOffDialog()
    {
        if (mClosing)
        {
            return;
        }

        bool close = false;
        if (mState.closeAfterButtonPress)
        {
            close = true;
        }

        if (close)
        {
            if (mState.UseCloseSound)
            {
                PlaySound("ui_button_close");
            }

            Anvil.ActiveUX.QuestManager.FireEvent(new EventDescription("questMessageClose", mState.quest != null ? mState.quest.Name : string.Empty, string.Empty, string.Empty));
            OnDoneTweenOut();
        }

        if (!mState.noCloseAnim)
        {
            AnimController.SetTrigger(cAnimIdClose);
        }
    }

    /// <summary>
    /// Closes the dialog on its own when closeWhenQuestCompletes is set and the bound quest stops
    /// being active, but only while open and not already closing.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        if (mOpened && !mClosing && mState.closeWhenQuestCompletes && mState.quest != null)
        {
            if (!Anvil.BuilderSim.QuestManager.IsQuestActive(mState.quest.Id))
            {
                OnDoneTweenOut();
                // Without a close animation, OnCloseAnimComplete never runs, so close here.
                if (mState.noCloseAnim)
                {
                    UIManager.Instance.CloseDialog(this);
                }
            }
        }
    }

    /// <summary>
    /// Exceptions from the audio manager are swallowed so that a failing sound cannot stop a close.
    /// </summary>
    void PlaySound(string name)
    {
        try
        {
            BFAudioManager.PlaySound(name);
        }
        catch { }
    }


    /// <summary>
    /// Forwards straight to Anvil.ShowRave. No dialog state changes here.
    /// </summary>
    public void ShowRaveClicked()
    {
        Anvil.ShowRave();
    }

    /// <summary>
    /// Public pair that tilts a box in and fades its fader in. UpdateGodSprites does the same steps
    /// itself when no opening animation is queued.
    /// </summary>
    public void RotateInLeftMessageBox()
    {
        RotateInMessageBox(LeftGodMessageBox, new Vector3(0.0f, 0.0f, -RotateInAngle), Vector3.zero);
        LeftMessageFader.Show();
    }

    public void RotateInRightMessageBox()
    {
        RotateInMessageBox(RightGodMessageBox, new Vector3(0.0f, 0.0f, RotateInAngle), Vector3.zero);
        RightMessageFader.Show();
    }

    /// <summary>
    /// Builds the visible message from mState. It optionally shows the god background and the login
    /// panel, slides in the chosen side, swaps the text through a fade-out when the box is already
    /// showing, configures the button and its sound, and sets the image, the anchors and all four
    /// backers. showBoth also fills the opposite image.
    /// </summary>
    public void UpdateGodSprites()
    {
        if (mState.showGodBG)
        {
            //Hack
            Image img = GodBG.GetComponent<Image>();
            // The background's Image is given a fixed UI sprite, looked up by name, before it is
            // activated and faded in.
            img.sprite = UIManager.GetUISpriteByName("startingScreen02");
            GodBG.gameObject.SetActive(true);
            GodBG.Show();
        }

        // The login panel is also switched off when the new state does not ask for it, so it does
        // not stay from an earlier message.
        if (mState.showRaveLogin)
        {
            RaveLogin.SetActive(true);
        }
        else if (RaveLogin.gameObject.activeSelf)
        {
            RaveLogin.SetActive(false);
        }

        if (mState.side == DialogLocations.CenterLeft)
        {
            foreach (BFSlider slider in LeftGodSliders)
            {
                // Each left slider is shown with no callback and a speed argument of -1.0.
                const float slideInSpeed = -1.0f;
                slider.Show(null, slideInSpeed);
            }

            // True when an opening animation will run and a close animation is allowed. In that
            // case the fade-out callback below only swaps the text and leaves showing and rotating
            // to RotateInLeftMessageBox.
            bool noClose = !mState.noCloseAnim && !String.IsNullOrEmpty(mState.anim) && AnimController != null;
            // The message is captured now, but the button text inside the callback is read from
            // mState when the fade ends. A Setup between the two can pair the old message with a
            // new label.
            string messageCopy = mState.message;

            // A box that is not showing gets its text at once and rotates in without a fade-out.
            if (!LeftMessageFader.Showing)
            {
                RotateInMessageBox(LeftGodMessageBox, new Vector3(0.0f, 0.0f, -RotateInAngle), Vector3.zero);
                LeftGodMessage.SetText(messageCopy);
                LeftGodButtonText.SetText(mState.okButtonText);
            }
            else
            {
                // A box that is already showing fades out first, and the text changes only in the
                // completion callback, so old text is never seen rotating in.
                LeftMessageFader.Hide(
                    () =>
                    {
                        LeftGodMessage.SetText(messageCopy);

                        if (!noClose)
                        {
                            LeftMessageFader.Show();
                            RotateInMessageBox(LeftGodMessageBox, new Vector3(0.0f, 0.0f, -RotateInAngle), Vector3.zero);
                            LeftGodButtonText.SetText(mState.okButtonText);
                        }
                    }, false);
            }


            // An empty label hides the button. A non-empty label shows it and, when
            // dialogClickSound is set and a BFButton is present, overrides its sound.
            if (!String.IsNullOrEmpty(mState.okButtonText))
            {
                LeftGodButton.SetActive(true);
                if (!string.IsNullOrEmpty(mState.dialogClickSound))
                {
                    BFButton god_btn_left = LeftGodButton.GetComponent<BFButton>();
                    if (god_btn_left != null)
                    {
                        god_btn_left.ButtonSound = BFButton.ButtonTypes.Other;
                        god_btn_left.ButtonSoundOverride = mState.dialogClickSound;
                    }
                }
            }
            else
            {
                LeftGodButton.SetActive(false);
            }

            // The anchor and pivot follow imageLocation: CenterLeft gives bottom-left, anything
            // else bottom-right.
            UIHelpers.SetGodImage(LeftGodImage, mState.sprite, mState.imageLocation == DialogLocations.CenterLeft ? ProtoDialog.AnchorPresets.BottomLeft : ProtoDialog.AnchorPresets.BottomRight, mState.imageLocation == DialogLocations.CenterLeft ? ProtoDialog.PivotPresets.BottomLeft : ProtoDialog.PivotPresets.BottomRight);
            // Chained assignment gives all four corner backers the same sprite from one lookup.
            LeftGodTopRightBacker.sprite = LeftGodTopLeftBacker.sprite = LeftGodBottomRightBacker.sprite = LeftGodBottomLeftBacker.sprite = UIManager.GetUISpriteByName(mState.backerSprite);
            // flip true gives a scale of (-1, 1, 1) on the backer and image parents, mirroring
            // them. False restores (1, 1, 1), so an earlier flip does not persist.
            LeftGodBottomLeftBacker.transform.parent.localScale = new Vector3(mState.flip ? -1.0f : 1.0f, 1.0f, 1.0f);
            LeftGodImage.transform.parent.localScale = new Vector3(mState.flip ? -1.0f : 1.0f, 1.0f, 1.0f);

            // The right box is turned off, but its image and backers still show the secondary art,
            // so two characters appear with one message.
            if (mState.showBoth)
            {
                RightGodMessageBox.SetActive(false);
                UIHelpers.SetGodImage(RightGodImage, mState.secondarySprite, mState.otherImageLocation == DialogLocations.CenterLeft ? ProtoDialog.AnchorPresets.BottomLeft : ProtoDialog.AnchorPresets.BottomRight, mState.otherImageLocation == DialogLocations.CenterLeft ? ProtoDialog.PivotPresets.BottomLeft : ProtoDialog.PivotPresets.BottomRight);
                RightGodTopRightBacker.sprite = RightGodTopLeftBacker.sprite = RightGodBottomRightBacker.sprite = RightGodBottomLeftBacker.sprite = UIManager.GetUISpriteByName(mState.secondaryBackerSprite);
            }
        }
        else if (mState.side == DialogLocations.CenterRight)
        {
            // Mirror of the left branch for CenterRight, with the same noClose and
            // captured-message rules.
            foreach (BFSlider slider in RightGodSliders)
            {
                const float slideInSpeed = -1.0f;
                slider.Show(null, slideInSpeed);
            }

            bool noClose = !mState.noCloseAnim && !String.IsNullOrEmpty(mState.anim) && AnimController != null;
            string messageCopy = mState.message;

            // Mirror of the left-side branch, rotating in from +RotateInAngle instead of -RotateInAngle
            // degrees.
            if (!RightMessageFader.Showing)
            {
                RotateInMessageBox(RightGodMessageBox, new Vector3(0.0f, 0.0f, RotateInAngle), Vector3.zero);
                RightGodMessage.SetText(messageCopy);
                RightGodButtonText.SetText(mState.okButtonText);
            }
            else
            {
                RightMessageFader.Hide(
                    () =>
                    {
                        RightGodMessage.SetText(messageCopy);

                        if (!noClose)
                        {
                            RightMessageFader.Show();
                            RotateInMessageBox(RightGodMessageBox, new Vector3(0.0f, 0.0f, RotateInAngle), Vector3.zero);
                            RightGodButtonText.SetText(mState.okButtonText);
                        }
                    }, false);
            }


            // Same button and sound setup as the left side, applied to RightGodButton.
            if (!String.IsNullOrEmpty(mState.okButtonText))
            {
                RightGodButton.SetActive(true);

                if (!string.IsNullOrEmpty(mState.dialogClickSound))
                {
                    BFButton god_btn_left = RightGodButton.GetComponent<BFButton>();
                    if (god_btn_left != null)
                    {
                        god_btn_left.ButtonSound = BFButton.ButtonTypes.Other;
                        god_btn_left.ButtonSoundOverride = mState.dialogClickSound;
                    }
                }
            }
            else
            {
                RightGodButton.SetActive(false);
            }

            // Uses the same anchor rule as the left side, with no flip scaling on this side.
            UIHelpers.SetGodImage(RightGodImage, mState.sprite, mState.imageLocation == DialogLocations.CenterLeft ? ProtoDialog.AnchorPresets.BottomLeft : ProtoDialog.AnchorPresets.BottomRight, mState.imageLocation == DialogLocations.CenterLeft ? ProtoDialog.PivotPresets.BottomLeft : ProtoDialog.PivotPresets.BottomRight);
            RightGodTopRightBacker.sprite = RightGodTopLeftBacker.sprite = RightGodBottomRightBacker.sprite = RightGodBottomLeftBacker.sprite = UIManager.GetUISpriteByName(mState.backerSprite);

            // The left box is turned off and the left image slot takes the secondary art.
            if (mState.showBoth)
            {
                LeftGodMessageBox.SetActive(false);
                UIHelpers.SetGodImage(LeftGodImage, mState.secondarySprite, mState.otherImageLocation == DialogLocations.CenterLeft ? ProtoDialog.AnchorPresets.BottomLeft : ProtoDialog.AnchorPresets.BottomRight, mState.otherImageLocation == DialogLocations.CenterLeft ? ProtoDialog.PivotPresets.BottomLeft : ProtoDialog.PivotPresets.BottomRight);
                LeftGodTopRightBacker.sprite = LeftGodTopLeftBacker.sprite = LeftGodBottomRightBacker.sprite = LeftGodBottomLeftBacker.sprite = UIManager.GetUISpriteByName(mState.secondaryBackerSprite);
            }
        }
    }

    /// <summary>
    /// Applies the background, builds the boxes only on the first Show since the last Hide, fires
    /// the opening animation and blocks input, plays the voice clip, pops the load screen, and
    /// plays the FTUE slide-in sound.
    /// </summary>
    public override void Show()
    {
        base.Show();

        // A zero darkenPct switches the background off entirely, so an earlier message's darkening
        // cannot remain.
        if (mState.darkenPct != FixedPointNumber.Zero)
        {
            Background.gameObject.SetActive(true);

            if (mState.fade)
            {
                Background.ShowOpacity = mState.darkenPct.ToFloat();
                Background.Show();
            }
            else
            {
                // Without a fade the alpha is set directly, and Showing is marked true so Hide's
                // fade-out still treats the background as shown.
                Background.GetComponent<CanvasGroup>().alpha = mState.darkenPct.ToFloat();
                Background.Showing = true;
            }
        }
        else
        {
            Background.gameObject.SetActive(false);
        }

        // A Show while already opened, for example from Setup on a reused dialog, skips the
        // rebuild. OnCloseAnimComplete performs it after the close animation instead.
        if (!mOpened)
        {
            UpdateGodSprites();
        }
        mOpened = true;

        // Input stays blocked until OnOpenAnimComplete runs, so clicks cannot dismiss the message
        // mid-animation.
        if (!string.IsNullOrEmpty(mState.anim) && AnimController != null)
        {
            AnimController.SetTrigger(mState.anim);
            UIManager.Instance.InputBlockedByQuestMessage = true;
        }

        if (!mState.voiceClip.IsNullOrEmpty())
        {
            BFAudioManager.PlaySound(mState.voiceClip);
        }

        // The load screen is popped with a 0.5 argument every time a message shows.
        UIManager.Instance.PopLoadScreen(0.5f);

        if (!Anvil.BuilderSim.QuestManager.IsFTUEComplete)
        {
            BFAudioManager.PlaySound("ui_ftue_slide_in");
        }
    }

    /// <summary>
    /// Tweens the box's Euler angles from 'from' to 'to' over 0.5 s after a 0.08 s delay with an
    /// overshooting easeOutBack curve. The box is activated at once, before the delay elapses.
    /// </summary>
    void RotateInMessageBox(GameObject messageBox, Vector3 from, Vector3 to)
    {
        // A rotation still running is cancelled first, so two tweens never drive the angles at the
        // same time.
        if (LeanTween.isTweening(mMessageBoxRotationLT))
        {
            LeanTween.cancel(messageBox, mMessageBoxRotationLT);
        }

        LTDescr descr = LeanTween.value(
            messageBox,
            (Vector3 v) =>
            {
                messageBox.transform.eulerAngles = v;
            }, from, to, 0.5f)
            .setDelay(0.08f)
            .setEase(LeanTweenType.easeOutBack);
        messageBox.SetActive(true);
        // The id is kept so the next call can cancel this tween.
        mMessageBoxRotationLT = descr.id;
    }

    /// <summary>
    /// Hides the named UI objects once they exist and re-enables named children inside every open
    /// dialog. Either list may be null.
    /// </summary>
    public static void ApplyUIVisibilityChanges(List<string> disableUI, List<string> enableUI)
    {
        if (disableUI != null)
        {
            foreach (string elementToDisable in disableUI)
            {
                // Each entry gets its own name and timeout captured in its own closure, so retries
                // for different names do not share a budget.
                string name = elementToDisable;
                // Retry budget in seconds. Each failed frame subtracts Time.deltaTime, so at 60
                // fps (about 0.0167 s per frame) a missing object is looked for roughly 900 frames
                // before giving up.
                float timeout = 15.0f;
                Action<UXTimer> delayedHide = null;
                delayedHide = (timer) =>
                {
                    // The object is hidden only while the quest manager still marks that button as
                    // hidden. If not, the closure ends without retrying.
                    if (Anvil.BuilderSim.QuestManager.IsButtonHidden(name))
                    {
                        GameObject go = GameObject.Find(name);
                        if (go != null)
                        {
                            go.SetActive(false);
                        }
                        else
                        {
                            // A missing object costs one frame of budget and is tried again next
                            // frame until the budget falls below zero.
                            timeout -= Time.deltaTime;
                            if (timeout >= 0.0f)
                            {
                                Anvil.ActiveUX.mTimers.DoNextFrame(delayedHide);
                            }
                        }
                    }
                };
                // The first attempt is deferred one frame, so objects created in the same frame
                // can be found.
                Anvil.ActiveUX.mTimers.DoNextFrame(delayedHide);
            }
        }

        if (enableUI != null
            && UIManager.Instance != null)
        {
            // Every listed name is searched in every open dialog, and every match is activated.
            foreach (DialogBase dlg in UIManager.Instance.GetAllDialog())
            {
                if (dlg != null && dlg.gameObject != null)
                {
                    //Find all sub elements too
                    foreach (string re_enableUI in enableUI)
                    {
                        GameObject child = dlg.transform.Find(re_enableUI, true);
                        if (child != null)
                        {
                            child.gameObject.SetActive(true);
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Reacts to a quest message event. It clears toasters and arrows, and when the event says show
    /// and the quest is not completed it runs each activation action the quest defines, then
    /// schedules the quest's dialog or toaster. Many actions are deferred with LeanTween and
    /// re-check their targets or the quest state when they fire.
    /// </summary>
    public static void HandleQuestMessage(RTSBuilderSimEvent bse, RTSBaseModeUX baseUX)
    {
        if (bse == null)
        {
            return;
        }

        // The toaster and all arrows are cleared on every event, including one whose bool is
        // false.
        UIManager.Instance.HideQuestToaster();

        ArrowIndicator.RemoveAllArrowIndicators();

        // A false value, or an already completed quest, stops after the cleanup above.
        bool bShow = bse.mBoolValue;
        ProtoQuest protoQuest = (ProtoQuest)bse.ProtoId.Proto;

        if (bShow && !Anvil.BuilderSim.QuestManager.IsQuestCompleted(protoQuest.Id))
        {
            // Activation actions run at once when PerformActionDelay is zero. Otherwise they run
            // after the delay, and only if no other delayed batch is pending.
            if (protoQuest.ActionsOnActivation != null && protoQuest.ActionsOnActivation.Count > 0)
            {
                List<Action> callback = TemplateDialog.CreateProtoButtonActionsList(protoQuest.ActionsOnActivation);

                if (protoQuest.PerformActionDelay == FixedPointNumber.Zero)
                {
                    for (int i = 0; i < callback.Count; i++)
                    {
                        callback[i]();
                    }
                    // Visibility changes are applied with the actions, and the unconditional call
                    // after this block applies them again.
                    ApplyUIVisibilityChanges(protoQuest.HideUIOnActivation, protoQuest.ShowUIOnActivation);
                }
                else if (mDelayedActionLT == -1)
                {
                    // The delayed batch runs the actions and visibility changes together once the
                    // delay elapses.
                    LTDescr descr = LeanTween.delayedCall(protoQuest.PerformActionDelay.ToFloat(),
                        (System.Object f) =>
                        {
                            // The id is cleared as soon as the batch fires, so the next quest's
                            // delayed actions can be scheduled.
                            mDelayedActionLT = -1;
                            for (int i = 0; i < callback.Count; i++)
                            {
                                callback[i]();
                            }
                            ApplyUIVisibilityChanges(protoQuest.HideUIOnActivation, protoQuest.ShowUIOnActivation);
                        });

                    // While this id is set, other quests with delayed actions skip their batch.
                    mDelayedActionLT = descr.id;
                }
            }

            // Runs on every shown activation, whether or not the quest has actions.
            ApplyUIVisibilityChanges(protoQuest.HideUIOnActivation, protoQuest.ShowUIOnActivation);

            if (protoQuest.ShowMeOnActivation)
            {
                baseUX.QuestManager.ShowMe(protoQuest);
            }

            // Each entry must match a MusicState member name exactly. Enum.Parse throws on an
            // unknown name, and that stops the rest of this method.
            foreach (string songToStart in protoQuest.PlayMusicOnActivation)
            {
                MusicState theState = (MusicState)Enum.Parse(typeof(MusicState), songToStart);
                RTSBaseModeUX.StartMusic(theState, false);
            }

            if (protoQuest.OpenChestOnActivation)
            {
                ChestRewardDialog dlg = UIManager.Instance.GetTopDialog<ChestRewardDialog>();
                if (dlg != null)
                {
                    // The chest opens after PerformActionDelay, on the chest dialog found at event
                    // time.
                    LeanTween.delayedCall(protoQuest.PerformActionDelay.ToFloat(),
                        () =>
                        {
                            dlg.OpenChest();
                        });
                }
            }

            if (protoQuest.ClosePlaceCardOverlay)
            {
                PlaceCardOverlay overlay = UIManager.Instance.GetTopDialog<PlaceCardOverlay>();
                if (overlay != null)
                {
                    overlay.OnExitButtonClicked();
                }
            }

            if (protoQuest.ShowVersusOnActivation)
            {
                // The versus dialog is shown in fake mode with the left image taken from the
                // ui_versus_dialog property bag, and the LoadedCallback plays it out one second
                // after loading.
                ProtoPropertyBag bag = RTSData.LoadedData.GetProtoObject<ProtoPropertyBag>("ui_versus_dialog");
                string leftImage = bag.GetString("ftue_b_image");

                VersusDialog.SetupData versusData = new VersusDialog.SetupData
                {
                    IsFake = true,
                    LeftGodOverrideSprite = leftImage,
                    Battle = Anvil.BattleSim.GeneratedBattle,
                    LoadedCallback = () =>
                        {
                            LeanTween.delayedCall(1.0f,
                                () =>
                                {
                                    UIManager.VersusDialog.PlayOut();
                                });
                        },
                };
                UIManager.Instance.ShowDialog<VersusDialog>(versusData);
            }

            if (protoQuest.HideDeployZoneOnActivation)
            {
                baseUX.TerrainVisual.DeploymentUX.ClearDeployment();
            }

            if (protoQuest.OpenChestDialogOnActivation)
            {
                RTSBuildModeUX buildingModeUX = Anvil.ActiveUX as RTSBuildModeUX;
                if (buildingModeUX != null)
                {
                    buildingModeUX.BuilderOverlay.OnChestClick();
                }
            }

            if (protoQuest.CloseChestDialogOnActivation)
            {
                RewardChestDialog chestDlg = UIManager.Instance.GetTopDialog<RewardChestDialog>();
                if (chestDlg != null)
                {
                    chestDlg.OnExitButtonClicked();
                }
            }

            // Which dialog to show is chosen by the quest against the quest manager's current
            // state, and may be null.
            ShowDialogDefinition questMessage = protoQuest.GetDialogToShowOnActivation(Anvil.BuilderSim.QuestManager);

            // A quest id already pending is skipped, so repeated events during the delay do not
            // stack messages.
            if (questMessage != null && !PendingQuestMessages.Contains(protoQuest.Id))
            {
                PendingQuestMessages.Add(protoQuest.Id);
                // After the definition's delay the message shows only if the quest is still
                // active.
                LeanTween.delayedCall(questMessage.Delay,
                    () =>
                    {
                        // The id is removed before the activity check, so a later event can
                        // schedule again even when this one shows nothing.
                        PendingQuestMessages.Remove(protoQuest.Id);
                        if (Anvil.BuilderSim.QuestManager.IsQuestActive(protoQuest.Id))
                        {
                            if (questMessage.QuestType == MessageType.Toaster)
                            {
                                UIManager.Instance.ShowQuestToaster(protoQuest);
                            }
                            else if (questMessage.QuestType == MessageType.NameInput)
                            {
                                // A name-input request is skipped when an AccountDialog is already
                                // on the stack.
                                if (!UIManager.Instance.IsDialogOnStack<AccountDialog>())
                                {
                                    var accountState = new AccountDialog.SetupState
                                    {
                                        title = questMessage.Title,
                                        forceNameChange = true,
                                    };
                                    UIManager.Instance.PushDialog<AccountDialog>(accountState);
                                }
                            }
                            else
                            {
                                // If no QuestMessage is on the stack, a new one is pushed. If one
                                // is on top, it is reused through Setup. If one is on the stack
                                // but not on top, nothing is shown.
                                QuestMessage questMessageDialog = UIManager.Instance.GetTopDialog<QuestMessage>();
                                if (questMessageDialog == null && !UIManager.Instance.IsDialogOnStack<QuestMessage>())
                                {
                                    var setupState = new QuestMessage.SetupState
                                    {
                                        message = questMessage.Flavor,
                                        imageLocation = questMessage.ImagePosition,
                                        side = questMessage.Location,
                                        sprite = questMessage.Image,
                                        secondarySprite = questMessage.OtherImage,
                                        secondaryBackerSprite = questMessage.OtherBackerImage,
                                        otherImageLocation = questMessage.OtherImagePosition,
                                        showBoth = questMessage.Both,
                                        backerSprite = questMessage.BackerImage,
                                        anim = questMessage.Anim,
                                        closeAfterButtonPress = questMessage.TouchToDismiss,
                                        okButtonText = questMessage.Button,
                                        voiceClip = questMessage.VoiceClip,
                                        quest = protoQuest,
                                        darkenPct = questMessage.DarkenPct,
                                        fade = questMessage.Fade,
                                        noFadeOut = questMessage.NoFadeOut,
                                        flip = questMessage.Flip,
                                        showGodBG = questMessage.ShowGodBG,
                                        showRaveLogin = questMessage.ShowRaveLogin,
                                        closeWhenQuestCompletes = questMessage.DismissWhenQuestCompletes,
                                        dialogClickSound = questMessage.ButtonClickSound,
                                        noCloseAnim = questMessage.NoCloseAnim
                                    };
                                    UIManager.Instance.PushDialog<QuestMessage>(setupState);
                                }
                                else if (questMessageDialog != null)
                                {
                                    var setupState = new QuestMessage.SetupState
                                    {
                                        message = questMessage.Flavor,
                                        imageLocation = questMessage.ImagePosition,
                                        side = questMessage.Location,
                                        sprite = questMessage.Image,
                                        secondarySprite = questMessage.OtherImage,
                                        secondaryBackerSprite = questMessage.OtherBackerImage,
                                        otherImageLocation = questMessage.OtherImagePosition,
                                        showBoth = questMessage.Both,
                                        backerSprite = questMessage.BackerImage,
                                        anim = questMessage.Anim,
                                        closeAfterButtonPress = questMessage.TouchToDismiss,
                                        okButtonText = questMessage.Button,
                                        voiceClip = questMessage.VoiceClip,
                                        quest = protoQuest,
                                        darkenPct = questMessage.DarkenPct,
                                        fade = questMessage.Fade,
                                        noFadeOut = questMessage.NoFadeOut,
                                        showGodBG = questMessage.ShowGodBG,
                                        showRaveLogin = questMessage.ShowRaveLogin,
                                        flip = questMessage.Flip,
                                        closeWhenQuestCompletes = questMessage.DismissWhenQuestCompletes,
                                        dialogClickSound = questMessage.ButtonClickSound,
                                        noCloseAnim = questMessage.NoCloseAnim
                                    };
                                    // Reusing the top dialog goes through Setup with a null
                                    // callback, which re-shows it or defers the content swap to
                                    // the close animation.
                                    questMessageDialog.Setup(setupState, null);

                                    UIManager.Instance.HideQuestToaster();
                                }
                            }
                        }
                    });
            }

            if (protoQuest.CameraMoveOnActivation != null)
            {
                LeanTween.delayedCall(protoQuest.CameraMoveOnActivation.Delay,
                    delegate ()
                    {
                        RTSBaseModeUX activeUX = Anvil.ActiveUX;
                        if (activeUX.TerrainVisual != null && activeUX.TerrainVisual.ActiveCamera != null)
                        {
                            // An empty target name pans to fixed coordinates, with TargetX as
                            // world x and TargetY as world z at height 0. For example, TargetX 12
                            // and TargetY 30 give (12, 0, 30).
                            if (String.IsNullOrEmpty(protoQuest.CameraMoveOnActivation.TargetName))
                            {
                                CameraControl camera = activeUX.TerrainVisual.ActiveCamera.GetComponent<CameraControl>();
                                if (camera != null)
                                {
                                    Vector3 newPos = new Vector3((float)protoQuest.CameraMoveOnActivation.TargetX, 0.0f, (float)protoQuest.CameraMoveOnActivation.TargetY);
                                    camera.PanTo(newPos, protoQuest.CameraMoveOnActivation.MoveTime, protoQuest.CameraMoveOnActivation.ZoomIn, protoQuest.CameraMoveOnActivation.ZoomOut, (float)protoQuest.CameraMoveOnActivation.XPercent, (float)protoQuest.CameraMoveOnActivation.YPercent);
                                    UIManager.Instance.PopLoadScreen(0.5f);
                                }
                            }
                            else
                            {
                                // A named target pans to that object, or retries each frame
                                // through the closure below until the object exists.
                                RTSBaseObjectUX objectUX = activeUX.FindNamedObjectUX(protoQuest.CameraMoveOnActivation.TargetName);
                                if (objectUX != null)
                                {
                                    CameraControl camera = activeUX.TerrainVisual.ActiveCamera.GetComponent<CameraControl>();
                                    if (camera != null)
                                    {
                                        camera.PanToBuilding(objectUX, protoQuest.CameraMoveOnActivation.MoveTime, protoQuest.CameraMoveOnActivation.ZoomIn, protoQuest.CameraMoveOnActivation.ZoomOut, (float)protoQuest.CameraMoveOnActivation.XPercent, (float)protoQuest.CameraMoveOnActivation.YPercent);
                                        UIManager.Instance.PopLoadScreen(0.5f);
                                    }
                                }
                                else
                                {
                                    // Try again
                                    Action delayedCB = null;

                                    // The retry reads Anvil.ActiveUX afresh on every attempt. It
                                    // stops once the camera pans, or when the terrain or its
                                    // camera is gone.
                                    delayedCB = () =>
                                    {
                                        activeUX = Anvil.ActiveUX;
                                        if (activeUX.TerrainVisual != null && activeUX.TerrainVisual.ActiveCamera != null)
                                        {
                                            if (String.IsNullOrEmpty(protoQuest.CameraMoveOnActivation.TargetName))
                                            {
                                                CameraControl camera = activeUX.TerrainVisual.ActiveCamera.GetComponent<CameraControl>();
                                                if (camera != null)
                                                {
                                                    Vector3 newPos = new Vector3((float)protoQuest.CameraMoveOnActivation.TargetX, 0.0f, (float)protoQuest.CameraMoveOnActivation.TargetY);
                                                    camera.PanTo(newPos, protoQuest.CameraMoveOnActivation.MoveTime, protoQuest.CameraMoveOnActivation.ZoomIn, protoQuest.CameraMoveOnActivation.ZoomOut, (float)protoQuest.CameraMoveOnActivation.XPercent, (float)protoQuest.CameraMoveOnActivation.YPercent);
                                                    UIManager.Instance.PopLoadScreen(0.5f);
                                                }
                                            }
                                            else
                                            {
                                                RTSBaseObjectUX objectUX = activeUX.FindNamedObjectUX(protoQuest.CameraMoveOnActivation.TargetName);
                                                if (objectUX != null)
                                                {
                                                    CameraControl camera = activeUX.TerrainVisual.ActiveCamera.GetComponent<CameraControl>();
                                                    if (camera != null)
                                                    {

                                                        camera.PanToBuilding(objectUX, protoQuest.CameraMoveOnActivation.MoveTime, protoQuest.CameraMoveOnActivation.ZoomIn, protoQuest.CameraMoveOnActivation.ZoomOut, (float)protoQuest.CameraMoveOnActivation.XPercent, (float)protoQuest.CameraMoveOnActivation.YPercent);
                                                        UIManager.Instance.PopLoadScreen(0.5f);
                                                    }
                                                }
                                                else
                                                {
                                                    // Try again next frame
                                                    LeanTween.delayedCall(0.0f, delayedCB);
                                                }
                                            }
                                        }
                                    };

                                    // Zero-delay LeanTween calls push each attempt to a later
                                    // frame.
                                    LeanTween.delayedCall(0.0f, delayedCB);
                                }
                            }
                        }
                    });
            }

            if (protoQuest.DeploymentOnActivation != null )
            {
                var battleSim = Anvil.BattleSim;
                if (battleSim != null)
                {
                    // A runtime card reference is built from the card id and 1, then spawned on
                    // the attacker team at the configured location.
                    RuntimeCardReference cardRef = new RuntimeCardReference( protoQuest.DeploymentOnActivation.CardId, 1);
                    RTSBattleObject obj = battleSim.CreateUnit( cardRef, Team.Attacker );
                    if (obj != null)
                    {
                        obj.Position = protoQuest.DeploymentOnActivation.DeployLocation.ToFVector2();
                        battleSim.SummonUnit(obj);
                    }
                }
            }

            // Show and hide are applied in this order, so a quest setting both leaves the login
            // button hidden.
            if (protoQuest.ShowRaveOnActivation)
            {
                UIManager.Instance.RaveLoginButton.SetActive(true);
            }

            if (protoQuest.HideRaveOnActivation)
            {
                UIManager.Instance.RaveLoginButton.SetActive(false);
            }

            // Highlight and unhighlight both apply only in battle mode, and with both set the bar
            // ends unhighlighted.
            if (protoQuest.HighlightManaBarOnActivation)
            {
                RTSBattleModeUX battleUX = Anvil.ActiveUX as RTSBattleModeUX;
                if (battleUX != null && battleUX.BattleOverlay != null)
                {
                    battleUX.BattleOverlay.HighlightManaBar();
                }
            }

            if (protoQuest.UnhighlightManaBarOnActivation)
            {
                RTSBattleModeUX battleUX = Anvil.ActiveUX as RTSBattleModeUX;
                if (battleUX != null && battleUX.BattleOverlay != null)
                {
                    battleUX.BattleOverlay.UnhighlightManaBar();
                }
            }

            if (protoQuest.ShowTempleCardInfoOnActivation)
            {
                ProtoId protoId = Anvil.BuilderSim.GetHeadquarters().AssociatedCard;
                RTSCardInstanceData data = Anvil.BuilderSim.CardManager.GetInstance(protoId);

                // Opens the inspect dialog in upgrading mode for the card tied to the
                // headquarters, starting from its current stars.
                InspectCardDialog.SetupState state = new InspectCardDialog.SetupState { CardInstance = data, CardProto = data.Proto, StarsFrom = data.Stars, CardReference = data.CardReference, Upgrading = true };
                UIManager.Instance.PushDialog<InspectCardDialog>(state);
            }

            if (protoQuest.AnimTriggerTargetOnActivation != null)
            {
                Action delayedCB = null;

                // Retries each frame until the named object exists with an active animator, then
                // sets the trigger and/or bool hashed from their names.
                delayedCB = () =>
                {
                    RTSBaseObjectUX objectUX = Anvil.ActiveUX.FindNamedObjectUX(protoQuest.AnimTriggerTargetOnActivation);
                    if (objectUX != null && objectUX.AnimatorIsActiveAndEnabled)
                    {
                        if (protoQuest.AnimTriggerToSetOnActivation != null)
                        {
                            objectUX.SetAnimTrigger(BFAnimatorUtils.StringToHash(protoQuest.AnimTriggerToSetOnActivation));
                        }

                        if (protoQuest.AnimBoolToSetOnActivation != null)
                        {
                            objectUX.SetAnimBool(BFAnimatorUtils.StringToHash(protoQuest.AnimBoolToSetOnActivation), true);
                        }
                    }
                    else
                    {
                        // Try again next frame
                        LeanTween.delayedCall(0.0f, delayedCB);
                    }
                };

                // The first attempt waits PerformActionDelay.
                LeanTween.delayedCall(protoQuest.PerformActionDelay.ToFloat(), delayedCB);

            }

            if (protoQuest.PlaySound != null)
            {
                BFAudioManager.PlaySound(protoQuest.PlaySound);
            }

            if (protoQuest.RestoreAllNontempleBuildingsOnActivation)
            {
                TownAttackedUX template = new TownAttackedUX();
                template.RestoreAllNontempleBuildings(Anvil.ActiveUX as RTSBuildModeUX);
            }

            if (protoQuest.RestoreBuildingProtoOnActivation.IsNotNull)
            {
                TownAttackedUX template = new TownAttackedUX();
                // The building is given as the proto cast to ProtoBuilding, which is null when the
                // proto is not a building.
                template.RestoreBuildings(Anvil.ActiveUX as RTSBuildModeUX, protoQuest.RestoreBuildingProtoOnActivation.Proto as ProtoBuilding);
            }

            if (protoQuest.InstakillTargetOnActivation != null)
            {
                LeanTween.delayedCall(protoQuest.PerformActionDelay.ToFloat(),
                    (object f) =>
                    {
                        // Only targets that cast to RTSBattleObjectUX are killed. Other or missing
                        // targets are skipped without retrying.
                        RTSBattleObjectUX obj = baseUX.FindNamedObjectUX(protoQuest.InstakillTargetOnActivation) as RTSBattleObjectUX;

                        if (obj != null)
                        {
                            obj.Unit.InstaKill();
                        }
                    });
            }

            if (protoQuest.EndBattleOnActivation)
            {
                RTSBattleSim battleSim = Anvil.BattleSim;
                if (battleSim != null)
                {
                    battleSim.SimCommandExitBattle();
                }
            }

            // Pause is applied before unpause, so a quest setting both leaves the battle unpaused.
            if (protoQuest.PauseBattleOnActivation)
            {
                Anvil.PausedByQuest = true;
            }

            if (protoQuest.UnpauseBattleOnActivation)
            {
                Anvil.PausedByQuest = false;
            }

            if (!String.IsNullOrEmpty(protoQuest.GarrisonSpawnOnActivation))
            {
                RTSBattleSim battleSim = Anvil.BattleSim;
                if (battleSim != null)
                {
                    RTSBaseObjectUX objectUX = baseUX.FindNamedObjectUX(protoQuest.GarrisonSpawnOnActivation);
                    if (objectUX != null)
                    {
                        // The spawn command goes to the battle sim by the object's sim id, not by
                        // its name.
                        int simID = objectUX.SimID;
                        battleSim.SimCommandFTUEGarrisonSpawn(simID);
                    }
                }
            }

            if(protoQuest.ExitCampaignMenuOnActivation)
            {
                CampaignMenu menu = UIManager.Instance.GetTopDialog<CampaignMenu>();
                if (menu != null)
                {
                    menu.OnExitButtonClicked();
                }
            }

            if (protoQuest.EnableManaRegenOnActivation)
            {
                RTSBattleSim battleSim = Anvil.BattleSim;
                if (battleSim != null)
                {
                    battleSim.SimCommandFTUEEnableManaRecovery();
                }
            }

            if (!protoQuest.ClickButtonOnActivation.IsNullOrEmpty())
            {
                GameObject go = GameObject.Find(protoQuest.ClickButtonOnActivation);
                if (go != null)
                {
                    // Only check for BFButtons at this time.
                    BFButton btn = go.GetComponent<BFButton>();
                    if (btn != null)
                    {
                        // The button's onClick event is invoked directly, as if the player had
                        // clicked it.
                        btn.onClick.Invoke();
                    }
                }
            }

            if (protoQuest.ArrowToShowOnActivation != null)
            {
                Action delayedShowArrow = null;
                // Places the quest's arrow once its target exists, retrying every 0.05 s. It stops
                // quietly when the quest is no longer active.
                delayedShowArrow = () =>
                {
                    if (Anvil.BuilderSim.QuestManager.IsQuestActive(protoQuest.Id))
                    {
                        string targetName = protoQuest.ArrowToShowOnActivation.TargetName;
                        
                        // A {0} in the target name is filled with the last rare card's name. For
                        // example, "Slot_{0}" with a card named "Ogre" becomes "Slot_Ogre".
                        if (targetName.Contains("{0}"))
                        {
                            targetName = string.Format(targetName, Anvil.BuilderSim.LastRareCardRecieved.Name);
                        }

                        GameObject go = null;
                        // Unit targets prefer the named object's visual and fall back to a
                        // scene-wide search by name.
                        if (protoQuest.ArrowToShowOnActivation.TargetType == ShowArrowDefinition.ItemType.Unit)
                        {
                            RTSBaseObjectUX obj = baseUX.FindNamedObjectUX(targetName);
                            if (obj != null)
                            {
                                go = obj.Visual.gameObject;
                            }
                            else
                            {
                                go = GameObject.Find(targetName);
                            }
                        }
                        else
                        {
                            // With WaitForDialog set, the target is searched only inside that
                            // dialog's hierarchy, so it is found only once that dialog exists.
                            string dialogName = protoQuest.ArrowToShowOnActivation.WaitForDialog;
                            if (!string.IsNullOrEmpty(dialogName))
                            {
                                var dialogGo = GameObject.Find(dialogName);
                                if (dialogGo != null)
                                {
                                    var goTransform = dialogGo.transform.Find(targetName, true);
                                    if (goTransform != null)
                                    {
                                        go = goTransform.gameObject;
                                    }
                                }
                            }
                            else
                            {
                                go = GameObject.Find(targetName);
                            }

                            // append the direction if we need to
                            string arrowSubObjectText = "Arrow_" + protoQuest.ArrowToShowOnActivation.ArrowDirection.ToString();
                            // If the target has a child named after the arrow direction, such as
                            // "Arrow_" followed by the direction's name, the arrow attaches to
                            // that child instead.
                            var directionalArrow = go.GetNamedChild(arrowSubObjectText);
                            if (directionalArrow != null)
                            {
                                go = directionalArrow;
                            }
                        }

                        if (go == null)
                        {
                            // Try again in a frame - needed if we are dealing with an animating in dialog
                            LeanTween.delayedCall(0.05f, delayedShowArrow);
                        }
                        else
                        {
                            // When ResetQuestOnOther is set, the quest is passed along with the
                            // arrow. Otherwise null is passed.
                            ArrowIndicator.AddArrowIndicator(go, protoQuest.ArrowToShowOnActivation.ArrowDirectionInDegrees, Vector3.zero, protoQuest.ArrowToShowOnActivation.WaitForDialog, protoQuest.ArrowToShowOnActivation.SelectedObject, false, protoQuest.ArrowToShowOnActivation.ResetQuestOnOther ? protoQuest : null, protoQuest.ArrowToShowOnActivation.Asset);
                        }
                    }
                };
                LeanTween.delayedCall(protoQuest.ArrowToShowOnActivation.Delay, delayedShowArrow);
            }

            if (protoQuest.HighlightItemOnActivation != null)
            {
                Action delayedHighlight = null;
                // Highlights the named object once it exists, retrying after one frame's deltaTime
                // for as long as the quest stays active.
                delayedHighlight = () =>
                {
                    if (Anvil.BuilderSim.QuestManager.IsQuestActive(protoQuest.Id))
                    {
                        string targetName = protoQuest.HighlightItemOnActivation.TargetName;
                        GameObject go = null;
                        
                        if (targetName.Contains("{0}"))
                        {
                            targetName = string.Format(targetName, Anvil.BuilderSim.LastRareCardRecieved.Name);
                        }

                        go = GameObject.Find(targetName);

                        if (go == null)
                        {
                            // Try again in a frame - needed if we are dealing with an animating in dialog
                            LeanTween.delayedCall(Time.deltaTime, delayedHighlight);
                        }
                        else
                        {
                            DarkeningLayer.HighlightItem(go, protoQuest.HighlightItemOnActivation.DarkenValue, protoQuest.HighlightItemOnActivation.WaitForDialog, protoQuest.HighlightItemOnActivation.SelectedObject);
                        }
                    }
                };
                // The darkening layer and its parent are made interactive and raycast-blocking and
                // activated now, before the delayed highlight finds its target.
                UIManager.Instance.DarkeningLayer.transform.parent.GetComponent<CanvasGroup>().interactable = true;
                UIManager.Instance.DarkeningLayer.transform.parent.GetComponent<CanvasGroup>().blocksRaycasts = true;

                UIManager.Instance.DarkeningLayer.GetComponent<CanvasGroup>().interactable = true;
                UIManager.Instance.DarkeningLayer.GetComponent<CanvasGroup>().blocksRaycasts = true;
                UIManager.Instance.DarkeningLayer.gameObject.SetActive(true);
                LeanTween.delayedCall(protoQuest.HighlightItemOnActivation.Delay, delayedHighlight);
            }
        }
    }

    /// <summary>
    /// Hides the toaster and closes the QuestMessage only when it is the top dialog.
    /// </summary>
    public static void HideQuestMessaging()
    {
        UIManager.Instance.HideQuestToaster();

        QuestMessage questMessageDialog = UIManager.Instance.GetTopDialog<QuestMessage>();
        if (questMessageDialog != null)
        {
            UIManager.Instance.CloseDialog<QuestMessage>();
        }
    }

    /// <summary>
    /// Counts a showing toaster, or a QuestMessage anywhere on the stack.
    /// </summary>
    public static bool IsQuestMessageShowing()
    {
        return UIManager.Instance.QuestToasterInstance.IsShowing || UIManager.Instance.IsDialogOnStack<QuestMessage>();
    }


    /// <summary>
    /// Ids of quests whose message waits on a delayed call, created on first use.
    /// </summary>
    static List<ProtoId> sPendingQuestMessages = null;
    static List<ProtoId> PendingQuestMessages
    {
        get
        {
            if (sPendingQuestMessages == null)
            {
                sPendingQuestMessages = new List<ProtoId>();
            }
            return sPendingQuestMessages;
        }
    }


    /// <summary>
    /// Only forgets the ids. Delayed calls already scheduled still fire, and their Remove finds
    /// nothing.
    /// </summary>
    public static void ClearPendingQuestMessages()
    {
        if (sPendingQuestMessages != null)
        {
            sPendingQuestMessages.Clear();
        }
    }

    /// <summary>
    /// Gets a list of current quests and shows messaging (toast or dialog) if the quest should show.
    /// 
    /// This is used to respond to quest events that happen during splash progress screens
    /// </summary>
    static List<QuestInstance> sShowCurrentQuestMessagingQuests;
    /// <summary>
    /// Raises a quest-message sim event with true for each active FTUE quest not already pending.
    /// The static list is reused across calls and emptied at the end.
    /// </summary>
    public static void ShowCurrentQuestMessaging(RTSBaseModeUX modeUX)
    {
        RTSBuilderSim builderSim = Anvil.BuilderSim;
        builderSim.QuestManager.GetActiveFtueQuests(ref sShowCurrentQuestMessagingQuests);

        foreach (QuestInstance quest in sShowCurrentQuestMessagingQuests)
        {
            if (quest != null)
            {
                // Quests with a message already scheduled are skipped, so none is raised twice.
                if (PendingQuestMessages.Contains(quest.Proto.Id))
                {
                    continue;
                }

                RTSBuilderEvents.SimEventQuestMessage(builderSim, true, quest.Proto.Id);
            }
        }

        // Emptied after use so no stale quest instances stay in the static list between calls.
        sShowCurrentQuestMessagingQuests.Clear();
    }
}
