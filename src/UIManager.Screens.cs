using System;
using System.Collections.Generic;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using UnityEngine;

/// <summary>
/// The pieces of the UI the manager holds for every screen (set in its prefab), the quest
/// toaster, the title dialog's end, and the input the screens share.
/// </summary>
public partial class UIManager
{
    /// <summary>The screen over everything while the game loads or changes scene.</summary>
    public LoadingScreen LoadingScreen;

    /// <summary>The title dialog while it is loaded; null once it has been unloaded.</summary>
    public TitleDialog TitleDialog;

    /// <summary>The toast the toaster queue shows its messages in.</summary>
    public ToasterMessage Toaster;

    /// <summary>The quest toaster, shown beside the stack.</summary>
    public QuestToaster QuestToasterInstance;

    /// <summary>The tutorial's spotlight: darkens the screen around a highlighted object.</summary>
    public DarkeningLayer DarkeningLayer;

    /// <summary>The canvas the quest arrows (and the darkening layer when no dialog holds it) live in.</summary>
    public Canvas ArrowIndicators;

    /// <summary>The chat panel of the town.</summary>
    public ChatDialog Chat;

    /// <summary>The radial menu of the selected building.</summary>
    public BuildingContextMenu BuildingContextMenu;

    /// <summary>The panel doobers fly in, above the dialogs.</summary>
    public GameObject UIDooberPanel;

    /// <summary>The account login button, shown and hidden by quests.</summary>
    public GameObject RaveLoginButton;

    /// <summary>True while a quest message plays its opening animation: buttons ignore clicks.</summary>
    public bool InputBlockedByQuestMessage;

    private bool mInputHeld;

    /// <summary>Every dialog on the stack, bottom first.</summary>
    public List<DialogBase> GetAllDialog()
    {
        return GetAllDialog<DialogBase>();
    }

    /// <summary>
    /// Pushes the dialog whose class holds the state's class (a dialog's SetupData or SetupState
    /// is nested in it) and sets it up with the state.
    /// </summary>
    public void PushDialog(object state)
    {
        Type dialogType = state != null ? state.GetType().DeclaringType : null;
        if (dialogType == null || !typeof(DialogBase).IsAssignableFrom(dialogType))
        {
            Debug.LogError(string.Format("No dialog class holds the setup state {0}.", state != null ? state.GetType().Name : "null"));
            return;
        }

        PushDialog(dialogType, (dialog, setupDone) => dialog.Setup(state, setupDone), null);
    }

    /// <summary>
    /// Hides the title dialog; unload also takes it off the stack, destroys it and forgets it.
    /// </summary>
    public void HideAndUnloadTitleDialog(bool unload)
    {
        TitleDialog title = TitleDialog;
        if (title == null)
        {
            return;
        }

        if (!unload)
        {
            title.Hide();
            return;
        }

        TitleDialog = null;
        if (IndexOf(title) >= 0)
        {
            CloseDialog(title);
            return;
        }

        title.Hide();
        title.Cleanup();
        Destroy(title.gameObject);
    }

    /// <summary>Slides in the quest's activation message in the quest toaster.</summary>
    public void ShowQuestToaster(ProtoQuest quest)
    {
        QuestToaster toaster = QuestToasterInstance;
        if (toaster == null || quest == null)
        {
            return;
        }

        toaster.Setup(new QuestToaster.SetupState { protoQuest = quest }, () => toaster.PreShow(toaster.Show));
    }

    /// <summary>Takes the quest toaster away: slides it out when animate, else at once.</summary>
    public void HideQuestToaster(bool animate = true)
    {
        QuestToaster toaster = QuestToasterInstance;
        if (toaster == null || !toaster.IsShowing)
        {
            return;
        }

        if (animate)
        {
            toaster.Hide();
        }
        else
        {
            toaster.ForceHide();
        }
    }

    public void HideTooltips()
    {
        if (Tooltip != null)
        {
            Tooltip.Hide();
        }
    }

    /// <summary>A touch (or the mouse button) went down anywhere.</summary>
    public void InputStarted()
    {
        mInputHeld = true;
    }

    /// <summary>The touch that went down ended: a tooltip held up by it goes away.</summary>
    public void InputCompleted()
    {
        if (!mInputHeld)
        {
            return;
        }

        mInputHeld = false;
        HideTooltips();
    }

    /// <summary>Keeps the clicked button's name as the source of the dialog it opens.</summary>
    public void StoreLastButtonClicked(BFButton button)
    {
        ButtonSource = button != null ? button.name : null;
    }
}
