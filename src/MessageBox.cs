using System;
using UnityEngine;
using TMPro;

/// <summary>
/// A message with a title and one or two buttons. The check button runs the ok action; the X
/// button (CheckAndX) and, where allowed, a click outside run the cancel action. Either closes it.
/// </summary>
public class MessageBox : DialogBase
{
    public enum ButtonState
    {
        /// <summary>Only the check button; the box waits for it.</summary>
        CheckOnly,
        /// <summary>The check button and an X button that cancels.</summary>
        CheckAndX,
        /// <summary>Only the check button; a click outside closes it as a cancel.</summary>
        CheckOnlyExitClick,
    }

    /// <summary>What ShowMessageBox hands to Setup.</summary>
    public class SetupState
    {
        public ButtonState Buttons;
        public string Title;
        public string Body;
        public string OkText;
        public string CancelText;
        public Action OkCallback;
        public Action CancelCallback;
    }

    public TextMeshProUGUI TitleText;
    public TextMeshProUGUI BodyText;
    public TextMeshProUGUI OkButtonText;
    public TextMeshProUGUI CancelButtonText;
    public GameObject CancelButton;

    private SetupState mState;

    public override void Setup(object state, Action callback)
    {
        mState = state as SetupState ?? new SetupState();
        if (TitleText != null)
        {
            TitleText.SetText(mState.Title ?? string.Empty);
        }
        if (BodyText != null)
        {
            BodyText.SetText(mState.Body ?? string.Empty);
        }
        if (OkButtonText != null && !string.IsNullOrEmpty(mState.OkText))
        {
            OkButtonText.SetText(mState.OkText);
        }
        if (CancelButtonText != null && !string.IsNullOrEmpty(mState.CancelText))
        {
            CancelButtonText.SetText(mState.CancelText);
        }
        if (CancelButton != null)
        {
            CancelButton.SetActive(mState.Buttons == ButtonState.CheckAndX);
        }

        base.Setup(state, callback);
    }

    /// <summary>The check button: closes the box, then runs the ok action.</summary>
    public void OnOkButtonClicked()
    {
        Close(mState != null ? mState.OkCallback : null);
    }

    /// <summary>The X button: closes the box, then runs the cancel action.</summary>
    public void OnCancelButtonClicked()
    {
        Close(mState != null ? mState.CancelCallback : null);
    }

    /// <summary>Back or a click outside: a cancel, except on a box that waits for its check button.</summary>
    public override void OnExitButtonClicked()
    {
        if (mState != null && mState.Buttons == ButtonState.CheckOnly)
        {
            return;
        }
        OnCancelButtonClicked();
    }

    private void Close(Action then)
    {
        UIManager.Instance.PopDialog(this);
        if (then != null)
        {
            then();
        }
    }
}
