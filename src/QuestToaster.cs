/*
 * Slides a quest's activation message in and out as a toast, with an optional image on the left or
 * right. Setup stores the SetupState, fills the text and image, and zeroes the panel's CanvasGroup
 * alpha. Show then looks up the quest's ShowDialogDefinition again and tweens alpha and position
 * in. Hide repeats the position math and tweens out before it calls the base Hide. Placement comes
 * from the values table: the dialog's Location picks the anchor row, and AnimateFrom or
 * AnimateOutTo picks the row whose offsets set the slide direction.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Anvil;

/// <summary>
/// Toast dialog that slides in a quest's activation message, with an optional image
/// on the left or right side.
/// </summary>
public class QuestToaster : DialogBase
{
    /// <summary>
    /// The visible panel.  Used to tween the toast in and out.
    /// </summary>
    public RectTransform VisiblePanel;

    public TextMeshProUGUI Message;

    /// <summary>
    /// Image to animate in the left
    /// </summary>
    public Image QuestImageLeft;

    /// <summary>
    /// Image to animate in the right
    /// </summary>
    public Image QuestImageRight;

    #region State

    /// <summary>
    /// Set by Setup and read by Show and Hide; Show reads it without a null check, so Setup has to
    /// run first.
    /// </summary>
    private SetupState mState;

    #endregion

    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="QuestToaster"/> class.
    /// </summary>
    public QuestToaster ()
    {
    }
    #endregion

    #region Class Types

    public class SetupState
    {
        public ProtoQuest protoQuest;
    }
    #endregion

    /// <summary>
    /// Starts as true and is overwritten from the quest's dialog definition in Setup.
    /// </summary>
    public bool TouchToDismiss = true;

    #region Public

    /// <summary>
    /// Sets up the toast from a <see cref="SetupState"/> and keeps the panel hidden until shown.
    /// </summary>
    public override void Setup(System.Object state, System.Action callback)
    {
        // The as cast turns a state of any other type into null, which leaves the text untouched
        // and hides both images.
        Setup(state as SetupState, callback);
    }

    private void Setup(SetupState state, System.Action callback)
    {
        // Left null when state or its protoQuest is missing.
        ShowDialogDefinition questMessage = (state != null && state.protoQuest != null)
            ? state.protoQuest.GetDialogToShowOnActivation(EVVONEX.Anvil.Anvil.BuilderSim.QuestManager) : null;

        if (state != null && state.protoQuest != null)
        {
            TouchToDismiss = questMessage.TouchToDismiss;

            if (Message != null)
            {
                Message.SetText(questMessage.Action);
            }

            // Zero alpha keeps the panel invisible until Show tweens it to 1; Hide animates out
            // only when alpha is exactly 1.
            VisiblePanel.GetComponent<CanvasGroup>().alpha = 0.0f;
        }

        mState = state;

        // The image goes on the right only for CenterRight and on the left for every other
        // ImagePosition, and the unused side is deactivated.
        if (questMessage != null && questMessage.ImagePosition == DialogLocations.CenterRight)
        {
            QuestImageLeft.gameObject.SetActive(false);

            if (!string.IsNullOrEmpty(questMessage.Image))
            {
                QuestImageRight.sprite = UIManager.GetUISpriteByName(questMessage.Image);
                QuestImageRight.gameObject.SetActive(true);
            }
            else
            {
                QuestImageRight.gameObject.SetActive(false);
            }
        }
        else
        {
            QuestImageRight.gameObject.SetActive(false);

            if (questMessage != null && !string.IsNullOrEmpty(questMessage.Image))
            {
                QuestImageLeft.sprite = UIManager.GetUISpriteByName(questMessage.Image);
                QuestImageLeft.gameObject.SetActive(true);
            }
            else
            {
                QuestImageLeft.gameObject.SetActive(false);
            }
        }

        // The state is kept in mState, so the base class receives null.
        base.Setup(null, callback);
    }

    public override void Hide()
    {
        // Without a stored quest the method returns before base.Hide.
        if (mState == null || mState.protoQuest == null)
            return;

        ShowDialogDefinition showInfo
            = mState.protoQuest.GetDialogToShowOnActivation(EVVONEX.Anvil.Anvil.BuilderSim.QuestManager);


        // Only a fully faded-in panel animates out; a panel that is mid-tween or hidden, or a
        // missing definition, goes straight to base.Hide.
        if(showInfo != null && VisiblePanel.GetComponent<CanvasGroup>().alpha == 1.0f)
        {
        int index = (int)showInfo.Location;

        VisiblePanel.anchorMax = new Vector2(values[index, 0], values[index, 1]);
        VisiblePanel.anchorMin = VisiblePanel.anchorMax;

        // Maps the anchor x of the Location row to a direction: 0.0 gives 1, 0.5 gives 0 and 1.0
        // gives -1. vsign is the negated anchor y, so an anchor y of 1.0 moves the panel down by
        // its full height.
        float sign = -values[index, 0] * 2.0f + 1.0f;
        float vsign = -values[index, 1];

        int animateIndex = (int)showInfo.AnimateOutTo;

        float tweenSignY = 1.0f;

        // When the target row's anchor y is 1.0 the vertical offset is flipped, so a column 3 of
        // -30 yields a y offset of 30; the x offset is always the negated column 2, so 40 becomes
        // -40.
        if ((int)values[animateIndex, 1] == 1)
            tweenSignY = -1.0f;

        Vector3 offsetTween = new Vector3(-1.0f * values[animateIndex, 2], tweenSignY * values[animateIndex, 3]);

        // Resting position: half the width times sign plus column 2 in x, and the height times
        // vsign plus column 3 in y. For example, row {0, 0, 40, 20} gives (width/2 + 40, 20).
        Vector3 newPos = new Vector3(VisiblePanel.rect.width / 2.0f * sign + values[index, 2], VisiblePanel.rect.height * vsign + values[index, 3]);

        newPos += offsetTween;

        switch (showInfo.Location)
        {
            case DialogLocations.BottomLeft:
            case DialogLocations.CenterLeft:
            case DialogLocations.TopLeft:
                // When the image sits on the left, the panel moves by that image's width in the
                // sign direction.
                if (showInfo.ImagePosition == DialogLocations.CenterLeft)
                {
                    newPos = new Vector3(newPos.x + sign * QuestImageLeft.GetComponent<RectTransform>().rect.width, newPos.y);
                }
                break;
        }

        switch (showInfo.Location)
        {
            case DialogLocations.BottomRight:
            case DialogLocations.CenterRight:
            case DialogLocations.TopRight:
                if (showInfo.ImagePosition == DialogLocations.CenterRight)
                {
                    newPos = new Vector3(newPos.x + sign * QuestImageRight.GetComponent<RectTransform>().rect.width, newPos.y);
                }
                break;
        }

            LeanTween.value(VisiblePanel.gameObject,
                (float a)=>
                {
                VisiblePanel.GetComponent<CanvasGroup> ().alpha = a;
                // As a falls from 1 to 0, the panel moves from its resting spot (newPos minus the
                // offset) out to newPos, which includes the offset, and it fades out at the same
                // time.
                VisiblePanel.anchoredPosition = newPos - (a*offsetTween);
                }, 1.0f, 0.0f, showInfo.AnimationOutTime)
                .setEase(LeanTweenType.easeInOutQuart).setOnComplete(() => {
                    // base.Hide runs only after the tween completes, so the dialog stays up during
                    // the slide.
                    base.Hide();
                });

            BFAudioManager.PlaySound("ui_slide_out");
        }
        else
            base.Hide();
    }

    public void ForceHide()
    {
        // Skips the slide-out tween and closes at once.
        base.Hide();
    }


    /// <summary>
    /// Shows the dialog and tweens the panel in from the quest's animation start location.
    /// </summary>
    public override void Show()
    {
        var questMessage = mState.protoQuest.GetDialogToShowOnActivation(EVVONEX.Anvil.Anvil.BuilderSim.QuestManager);

        base.Show();
        // Cancelling first keeps a running tween on the panel from overwriting the alpha and
        // position set below. This includes a pending slide-out whose completion would call
        // base.Hide.
        LeanTween.cancel(VisiblePanel.gameObject);

        if (Message != null)
        {
            Message.SetText(questMessage.Action);
        }

        // Placement runs from a zero-delay LeanTween call instead of inline, after base.Show has
        // returned.
        LeanTween.delayedCall(0.0f,
            () =>
            {
        int index = (int)questMessage.Location;

        VisiblePanel.anchorMax = new Vector2(values[index,0], values[index,1]);
        VisiblePanel.anchorMin = VisiblePanel.anchorMax;

        float sign = -values[index,0] * 2.0f + 1.0f;
        float vsign = -values[index,1];

        // AnimateFrom chooses the row whose columns 2 and 3 give the slide-in offset, the same
        // math Hide applies to AnimateOutTo.
        int animateIndex = (int)questMessage.AnimateFrom;

        float tweenSignY = 1.0f;

        if((int)values[animateIndex,1] == 1)
            tweenSignY = -1.0f;

                

        Vector3 offsetTween = new Vector3(-1.0f*values[animateIndex,2], tweenSignY*values[animateIndex,3]);

        Vector3 newPos = new Vector3(VisiblePanel.rect.width / 2.0f * sign +values[index,2], VisiblePanel.rect.height * vsign +values[index,3]) + offsetTween;
        // finalPos starts equal to newPos and differs only when the image-width shift below
        // applies.
        Vector3 finalPos = new Vector3(VisiblePanel.rect.width / 2.0f * sign +values[index,2], VisiblePanel.rect.height * vsign +values[index,3]) + offsetTween;

        switch(questMessage.Location)
        {
        case DialogLocations.BottomLeft:
        case DialogLocations.CenterLeft:
        case DialogLocations.TopLeft:
                    if (questMessage.ImagePosition == DialogLocations.CenterLeft)
                    {
                        finalPos = new Vector3(newPos.x + sign * QuestImageLeft.GetComponent<RectTransform>().rect.width, newPos.y);
                    }
                    break;
        }
                    
        switch(questMessage.Location)
        { 
                case DialogLocations.BottomRight:
                case DialogLocations.CenterRight:
                case DialogLocations.TopRight:
                    if (questMessage.ImagePosition == DialogLocations.CenterRight)
                    {
                        finalPos = new Vector3(newPos.x + sign * QuestImageRight.GetComponent<RectTransform>().rect.width, newPos.y);
                    }
                    break;
        }
                
        // The panel jumps to its start point before the first tween step. At a = 0 the tween
        // places it at finalPos, and at a = 1 it rests at finalPos minus offsetTween.
        VisiblePanel.anchoredPosition = newPos;
        LeanTween.value(VisiblePanel.gameObject,
            (float a)=>
            {
            VisiblePanel.GetComponent<CanvasGroup> ().alpha = a;
            VisiblePanel.anchoredPosition = finalPos - (a*offsetTween);
            }, 0.0f, 1.0f, questMessage.AnimationInTime).setEase(LeanTweenType.easeInOutQuart);
        // The voice clip plays only when one is named; the slide sound always plays.
        if(!string.IsNullOrEmpty(questMessage.VoiceClip))
        {
            BFAudioManager.PlaySound(questMessage.VoiceClip);
        }

        BFAudioManager.PlaySound("ui_slide_in");
            });
        
    }

    public void OnDoneTweenOut()
    {
    }

    public void OnTouch()
    {
    }

    #endregion

    #region Unity Signals
    /// <summary>
    /// Nine rows indexed by the integer value of a DialogLocations. Columns 0 and 1 are the anchor
    /// x and y used for anchorMin and anchorMax. Columns 2 and 3 are x and y offsets in
    /// anchoredPosition units, used for the resting position and the slide offset.
    /// </summary>
    private static float[,] values = new float[9, 4]
  {
    { 0.0f, 0.0f, 40.0f, 20.0f },
    { 0.5f, 0.0f, 0.0f,  20.0f},
    { 1.0f, 0.0f, -40.0f, 20.0f },
    { 0.0f, 0.5f, 40.0f, 50.0f},
    { 0.5f, 0.5f, 0.0f, 50.0f},
    { 1.0f, 0.5f, -40.0f, 50.0f },
    { 0.0f, 1.0f, 40.0f, -30.0f},
    { 0.5f, 1.0f, 0.0f, -30.0f},
    { 1.0f, 1.0f, -40.0f, -30.0f }
  };

    #endregion
}
