/// <summary>
/// Edits the player's display name, with a cost label that depends on how many name changes the
/// player has already made. Setup fills the input, title, hint and cost display from the session
/// and an optional SetupState. OnAcceptClicked sends a changed name to the session. Its success
/// callback refreshes a builder overlay, may fire a quest event, pops the dialog and then runs the
/// caller's callback. Its failure callback turns error strings into message boxes. When
/// forceNameChange is set, cancel and exit do nothing, so the dialog's own handlers close it only
/// after a successful rename.
/// </summary>
public class AccountDialog : DialogBase
{
    public TMPro.TMP_InputField PlayerNameInput;
    public TMPro.TextMeshProUGUI Title;
    /// <summary>
    /// Copied from SetupState in Setup, and left unchanged when the state passed in is not a
    /// SetupState; it gates accept and cancel behaviour.
    /// </summary>
    bool mForceNameChange;
    /// <summary>
    /// Null when Setup received anything other than a SetupState. OnExitButtonClicked reads
    /// forceNameChange from here rather than from mForceNameChange, and FinishNameChange takes the
    /// optional callback from here.
    /// </summary>
    SetupState _setupState;
    public CostText NameChangeCostText;
    public TMPro.TextMeshProUGUI HintText;

    /// <summary>
    /// Caller options passed as Setup's state object. title is looked up as a localization key, and
    /// nameChangeCallback runs only after a successful change.
    /// </summary>
    public class SetupState
    {
        public bool forceNameChange;
        public string title;
        public System.Action nameChangeCallback;
    }

    public override void Setup(object state, System.Action callback)
    {
        // Prefills the current raw name, turning null into an empty string so the input never
        // receives null.
        PlayerNameInput.text = EVVONEX.Anvil.Anvil.Session.Sim.Player.RawName ?? string.Empty;

        // The 'as' cast yields null for any other type, which leaves the title and force flag as
        // they were.
        _setupState = state as SetupState;
        if (_setupState != null)
        {
            if (!string.IsNullOrEmpty(_setupState.title))
            {
                Title.SetText(EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString(_setupState.title));
            }

            mForceNameChange = _setupState.forceNameChange;
        }

        // Clears the hint so only the branches below decide whether one shows.
        HintText.SetText(string.Empty);

        var numChanges = EVVONEX.Anvil.Anvil.BuilderSim.NumberOfNameChanges;

        // With no previous changes, the input is replaced by GeneratedNameString followed by the
        // player's id, and the cost label is hidden entirely.
        if (numChanges < 1)
        {
            HintText.text = EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("first_name_hint");
            PlayerNameInput.SetText(
                EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.ProtoGlobals.GeneratedNameString + 
                EVVONEX.Anvil.Anvil.BuilderSim.Player.BFID.ToString());

            NameChangeCostText.gameObject.SetActive(false);
        }
        else if (numChanges <= EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.ProtoGlobals.NumFreeNameChanges)
        {
            // Example with NumFreeNameChanges = 2: a count of 1 shows only "Free", while a count
            // of 2 shows "Free" plus the last-free hint. A count of 3 falls to the gem price
            // below.
            if (numChanges == EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.ProtoGlobals.NumFreeNameChanges)
            {
                HintText.text = EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("last_free_name_hint");
            }

            NameChangeCostText.ResourceImage.gameObject.SetActive(false);
            NameChangeCostText.Text.SetText(EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("Free"));
        }
        else
        {
            // Past the free allowance, the label shows the gem cost NameChangeCost.
            NameChangeCostText.Setup(EVVONEX.PELMEVEL.RTS.ProtoData.RTSResource.gems, EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.ProtoGlobals.NameChangeCost);
        }

        // The base class gets null because the state has already been consumed above.
        base.Setup(null, callback);
    }

    public override void Show()
    {
        base.Show();

        // Removes the load screen once the dialog is shown, passing 0.5 as the delay argument.
        UIManager.Instance.PopLoadScreen(.5f);
    }

    public void ShowRaveClicked()
    {
        EVVONEX.Anvil.Anvil.ShowRave();
    }

    public void OnAcceptClicked()
    {
        string enteredName = PlayerNameInput.text;

        // Calls the session only for a non-empty name that differs from the raw name; the session
        // reports back through one of the two callbacks.
        if (!string.IsNullOrEmpty(enteredName) && enteredName != EVVONEX.Anvil.Anvil.Session.Sim.Player.RawName)
        {
            EVVONEX.Anvil.Anvil.Session.SetPlayerName(enteredName, OnNameChangeSuccess, OnNameChangeFailure);
        }
        else if (mForceNameChange)
        {
            // An empty or unchanged name under force is routed to the failure handler using the
            // same error strings the server path uses.
            if (string.IsNullOrEmpty(enteredName))
            {
                OnNameChangeFailure("Unacceptable");
            }
            else
            {
                OnNameChangeFailure("notchanged");
            }
        }
        else
        {
            // If they haven't changed the name, just close the dialog
            OnCancelClicked();
        }
    }

    public void OnCancelClicked()
    {
        if (mForceNameChange)
        {
            // A player in this state should not have the ability to close the dialog
            return;
        }

        UIManager.Instance.PopDialog(this);
    }

    void OnNameChangeSuccess()
    {
        // Refreshes the overlay only when one is returned; a null result skips the refresh.
        BuilderOverlay uiDlg = UIManager.Instance.GetTopDialog<BuilderOverlay>();

        if (uiDlg != null)
        {
            uiDlg.UpdatePlayerName();
        }

        FinishNameChange();
    }

    private void FinishNameChange()
    {
        UIManager.Instance.HideConnectingPopup();

        // Without a BuilderOverlay on the stack only the overlay name update is skipped.
        if(UIManager.Instance.IsDialogOnStack<BuilderOverlay>())
        {
            BuilderOverlay _builderOverlay = UIManager.Instance.GetTopDialog<BuilderOverlay>();
            // Shows Player.Name, not RawName, in the overlay label.
            _builderOverlay.PlayerName.SetText(EVVONEX.Anvil.Anvil.Session.Sim.Player.Name);
        }

        // The quest event requires an active UX with a quest manager, and fires only when the
        // change count read here is above 1.
        if(EVVONEX.Anvil.Anvil.ActiveUX != null && EVVONEX.Anvil.Anvil.ActiveUX.QuestManager != null && EVVONEX.Anvil.Anvil.BuilderSim.NumberOfNameChanges > 1)
        {
            EVVONEX.Anvil.Anvil.ActiveUX.QuestManager.FireEvent(new EVVONEX.PELMEVEL.RTS.EventDescription("nameChange", EVVONEX.Anvil.Anvil.Session.Sim.Player.Name, "success", string.Empty));
        }

        // Pops first, so the caller's callback runs after the dialog has left the stack.
        UIManager.Instance.PopDialog(this);

        if(_setupState != null && _setupState.nameChangeCallback != null)
        {
            _setupState.nameChangeCallback();
        }
    }

    private void OnNameChangeFailure(string error)
    {
        UIManager.Instance.HideConnectingPopup();

        // Matches are exact and case-sensitive. Any unrecognised error shows fixed, unlocalized
        // English text.
        if(error == "Unacceptable")
        {
            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("invalid_name"), EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("player_name_rules"), null, null);
        }
        else if (error == "Taken")
        {
            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("attention"), EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("name_taken_message"), null, null);
        }
        else if(error == "notchanged")
        {
            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("attention"), EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("name_must_be_changed"), null, null);
        }
        else
        {
            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, "Attention", "Could not change name.", null, null);
        }
    }

    public override void OnExitButtonClicked()
    {
        // Checks the SetupState flag directly, so exit is blocked only when a SetupState requested
        // a forced change.
        if (_setupState != null && _setupState.forceNameChange)
        {
            return;
        }

        base.OnExitButtonClicked();
    }
}
