/// <summary>
/// The connecting popup: one ConnectingDialog, loaded the first time it is asked for and kept
/// above every dialog, shown while the game waits for the server.
/// </summary>
public partial class UIManager
{
    private ConnectingDialog mConnectingPopup;
    private ConnectingDialog.SetupState mConnectingState;
    private bool mConnectingWanted;
    private bool mConnectingLoading;

    /// <summary>
    /// Shows the popup (after secondsBeforeShow; an IAP wait uses the IAP timeout). A Hide before
    /// the popup has loaded keeps it hidden.
    /// </summary>
    public void ShowConnectingPopup(bool isIAP = false, float secondsBeforeShow = 0f)
    {
        mConnectingState = new ConnectingDialog.SetupState { IsIAP = isIAP, SecondsBeforeShow = secondsBeforeShow };
        mConnectingWanted = true;

        if (mConnectingPopup != null)
        {
            mConnectingPopup.Show(mConnectingState);
            return;
        }

        if (mConnectingLoading)
        {
            return;
        }

        mConnectingLoading = true;
        LoadDialog(typeof(ConnectingDialog), dialog =>
        {
            mConnectingLoading = false;
            mConnectingPopup = dialog as ConnectingDialog;
            if (mConnectingPopup == null)
            {
                return;
            }

            mConnectingPopup.SetZOrder(short.MaxValue);
            if (mConnectingWanted)
            {
                mConnectingPopup.Show(mConnectingState);
            }
            else
            {
                mConnectingPopup.Hide();
            }
        });
    }

    public void HideConnectingPopup()
    {
        mConnectingWanted = false;
        if (mConnectingPopup != null)
        {
            mConnectingPopup.Hide();
        }
    }
}
