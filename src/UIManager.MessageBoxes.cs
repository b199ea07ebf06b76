using System;

public partial class UIManager
{
    /// <summary>
    /// Pushes a message box with the title, text and button texts (null: the prefab's own); ok and
    /// cancel run after the box closes through its check or X button.
    /// </summary>
    public void ShowMessageBox(MessageBox.ButtonState buttons, string title, string body, string okText = null, string cancelText = null, Action okCallback = null, Action cancelCallback = null)
    {
        PushDialog<MessageBox>(MessageBoxState(buttons, title, body, okText, cancelText, okCallback, cancelCallback));
    }

    /// <summary>A message box with an ok text, an ok action and maybe a cancel action.</summary>
    public void ShowMessageBox(MessageBox.ButtonState buttons, string title, string body, string okText, Action okCallback, Action cancelCallback = null)
    {
        ShowMessageBox(buttons, title, body, okText, null, okCallback, cancelCallback);
    }

    /// <summary>
    /// A message box with the prefab's button texts and ok and cancel actions (either may be null).
    /// </summary>
    public void ShowMessageBox(MessageBox.ButtonState buttons, string title, string body, Action okCallback, Action cancelCallback)
    {
        ShowMessageBox(buttons, title, body, null, null, okCallback, cancelCallback);
    }

    /// <summary>A message the server sent back, in the server's own box.</summary>
    public void ShowServerMessageBox(MessageBox.ButtonState buttons, string title, string body, string okText, string cancelText)
    {
        PushDialog<ServerMessageBox>(MessageBoxState(buttons, title, body, okText, cancelText, null, null));
    }

    /// <summary>An error to acknowledge, in the error box.</summary>
    public void ShowErrorBox(string title, string message)
    {
        PushDialog<ErrorBox>(MessageBoxState(MessageBox.ButtonState.CheckOnly, title, message, null, null, null, null));
    }

    private static MessageBox.SetupState MessageBoxState(MessageBox.ButtonState buttons, string title, string body, string okText, string cancelText, Action okCallback, Action cancelCallback)
    {
        return new MessageBox.SetupState
        {
            Buttons = buttons,
            Title = title,
            Body = body,
            OkText = okText,
            CancelText = cancelText,
            OkCallback = okCallback,
            CancelCallback = cancelCallback,
        };
    }
}
