/*
 * Unity UI Button subclass that puts quest gating in front of the normal click. Quests can hide
 * the button on enable, disable it for a dialog, or block card inspect buttons globally. A click
 * hides tooltips and may be swallowed, then plays a sound chosen from ButtonSound, fires a uiClick
 * quest event, may reset a quest line, and only then raises the base Button click. SetAvailable is
 * a separate lock state that greys the image, swaps icons and sets interactable, keeping the
 * image's original colour so it can be restored.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core.Localization;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[Serializable]
public class BFButton : Button
{
    /// <summary>
    /// Serialized action entry held in ButtonDataActions; Type defaults to None and the strings to
    /// empty.
    /// </summary>
    [Serializable]
    public class BFButtonAction
    {
        public ProtoDialog.ProtoButtonAction.ProtoButtonActionType Type = ProtoDialog.ProtoButtonAction.ProtoButtonActionType.None;
        public string DialogName = string.Empty;
        public string TypeData = string.Empty;
        public string ExtraData = string.Empty;
    }

    /// <summary>
    /// Order matters: the first four values index mSoundTags, Other uses ButtonSoundOverride, and
    /// None plays nothing.
    /// </summary>
    public enum ButtonTypes
    {
        Default,
        Open,
        Close,
        Special,
        Other,
        None
    }

    /// <summary>
    /// Display labels in the same order as ButtonTypes.
    /// </summary>
    public static string[] ButtonTypeLabels = new string[] { "Default", "Open", "Close", "Special", "Other", "None" };
    /// <summary>
    /// One tag for each ButtonTypes value from Default to Special; Other and None fall past its
    /// end.
    /// </summary>
    private static string[] mSoundTags = new string[] { "ui_button_default", "ui_button_open", "ui_button_close", "ui_button_large" };

    public ButtonTypes ButtonSound = ButtonTypes.Default;
    /// <summary>
    /// Only used when ButtonSound is Other.
    /// </summary>
    public string ButtonSoundOverride = string.Empty;
    /// <summary>
    /// When set, replaces the dialog name found in the parent hierarchy for quest checks and events
    /// in OnPointerClick; GetParentDialogName ignores it.
    /// </summary>
    public string ParentDialogName = string.Empty;
    public GameObject Glow = null;
    public GameObject LockIcon = null;
    public GameObject RegularIcon = null;
    public List<BFButtonAction> ButtonDataActions = null;

    /// <summary>
    /// False after SetAvailable(false). Clicks then play ui_error and skip the quest event, but
    /// base.OnPointerClick is still called if the quest does not disable the button.
    /// </summary>
    private bool mAvailable = true;
    /// <summary>
    /// Image colour captured before greying; null until first captured.
    /// </summary>
    private Color? mOriginalColor = null;

    public bool Available
    {
        get { return mAvailable; }
    }

    /// <summary>
    /// Quest-hidden buttons are deactivated. With a sprite, the disabled tint is set to white so
    /// the sprite keeps its own colours when the button is disabled.
    /// </summary>
    protected override void OnEnable()
    {
        if (Anvil.BuilderSim != null && Anvil.BuilderSim.QuestManager != null && Anvil.BuilderSim.QuestManager.IsButtonHidden(this.name))
        {
            this.gameObject.SetActive(false); 
        }

        Image img = targetGraphic != null ? targetGraphic.GetComponent<Image>() : null;
        if (img != null)
        {
            if (img.sprite != null)
            {
                var colors = base.colors;
                colors.disabledColor = Color.white;
                base.colors = colors;
            }

            // Stored on first sight, or when the image has a new colour that is not gray. Example:
            // white is stored, and SetAvailable(false) has turned the image gray; white is kept.
            if (!mOriginalColor.HasValue || (mOriginalColor.GetValueOrDefault() != img.color && img.color != Color.gray))
                mOriginalColor = img.color;
        }

        base.OnEnable();
    }

    /// <summary>
    /// Walks up from this object, including itself, to the nearest DialogBase and returns its
    /// DialogName, or "unknown" when none is found.
    /// </summary>
    public string GetParentDialogName()
    {
        string parentDialogName = "unknown";
        DialogBase db = null;
        
        // The lookup sits in the iterator clause: each pass reads t's component and then moves t
        // up, and the condition stops the loop once one is found.
        for (Transform t = this.gameObject.transform; t != null && db == null; db = t.gameObject.GetComponent<DialogBase>(), t = t.parent)
        {
        }

        if (db != null) 
        {
            parentDialogName = db.DialogName;
        }
        return parentDialogName;
    }

    /// <summary>
    /// Tooltips are hidden on release as well as on click.
    /// </summary>
    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
        UIManager.Instance.HideTooltips();
    }

    /// <summary>
    /// A click is swallowed when there is no top dialog, when the loading screen is up and the
    /// button sits in a dialog, or when a quest message blocks input. Otherwise it decides on a
    /// quest disable, plays a sound, and then either runs the quest logic and the base click or
    /// shows a disabled fly-off.
    /// </summary>
    public override void OnPointerClick(PointerEventData eventData)
    {
        if (this == null || this.gameObject == null)
        {
            return;
        }

        UIManager.Instance.HideTooltips();

        // Buttons outside any dialog still respond under the loading screen, since their parent
        // name is "unknown".
        if (UIManager.Instance.TopDialog == null || (UIManager.Instance.LoadingScreen.gameObject.activeSelf && !GetParentDialogName().Equals("unknown")))
        {
            return;
        }

        if (UIManager.Instance.InputBlockedByQuestMessage)
        {
            return;
        }

        string parentDialogName = "unknown";
        DialogBase db = null;

        // Same walk as GetParentDialogName, but an explicit ParentDialogName takes precedence over
        // the name found.
        for (Transform t = this.gameObject.transform; t != null && db == null; db = t.gameObject.GetComponent<DialogBase>(), t = t.parent)
        {
        }

        if ((db != null) && (string.IsNullOrEmpty(ParentDialogName)))
        {
            parentDialogName = db.DialogName;
        }
        else if (!string.IsNullOrEmpty(ParentDialogName))
        {
            parentDialogName = ParentDialogName;
        }

        // Disable card inspect buttons along with popup buttons
        bool shouldDisable = false;
        if (Anvil.BuilderSim != null && Anvil.BuilderSim.QuestManager != null)
        {
            shouldDisable = Anvil.BuilderSim.QuestManager.IsButtonDisabled(parentDialogName, this.name);
        }
        // A global "all"/"PlayableCard" disable also blocks any button carrying
        // InspectCardHandler, whatever its own dialog.
        if (!shouldDisable && Anvil.BuilderSim != null && Anvil.BuilderSim.QuestManager != null && Anvil.BuilderSim.QuestManager.IsButtonDisabled("all", "PlayableCard"))
        {
            if (this.transform != null)
            {
                if (this.transform.GetComponent<InspectCardHandler>() != null)
                {
                    shouldDisable = true;
                }
            }
        }

        if (ButtonSound != ButtonTypes.None)
        {
            if (mAvailable && !shouldDisable)
            {
                // The cast works because the ButtonTypes order matches mSoundTags. Other falls
                // past the array end and uses the override, so no sound plays if the override is
                // empty.
                if ((int)ButtonSound < mSoundTags.Length)
                    PlaySound(mSoundTags[(int)ButtonSound]);
                else if (ButtonSound == ButtonTypes.Other && !string.IsNullOrEmpty(ButtonSoundOverride))
                    PlaySound(ButtonSoundOverride);
            }
            else
            {
                // Unavailable or quest-disabled buttons play the error sound instead, unless
                // ButtonSound is None.
                PlaySound("ui_error");
            }
        }

        if (!shouldDisable) 
        {
            // Handle firing quest events
            if (mAvailable && Anvil.ActiveUX != null && Anvil.ActiveUX.QuestManager != null)
            {
                // Only available buttons report uiClick, using the resolved dialog name.
                Anvil.ActiveUX.QuestManager.FireEvent(new EventDescription("uiClick", parentDialogName, this.name, string.Empty));

                // reset quest if clicked on something else
                if (ArrowIndicator.QuestToResetOnNonarrowedClick != null)
                {
                    // A click on a button without an arrow, in the same dialog as the arrowed
                    // object, resets the pending quest line. The arrows and the quest toaster are
                    // cleared whether or not the command could run.
                    if (!ArrowIndicator.DoesObjectHaveArrow(this.gameObject) && ArrowIndicator.DoesObjectHaveSameParentDialog(GetParentDialogName()))
                    {
                        ResetQuestlineCommand command = new ResetQuestlineCommand(ArrowIndicator.QuestToResetOnNonarrowedClick.Id);
                        if (command.CanExecute(Anvil.BuilderSim))
                        {
                            Anvil.UxManager.ProcessBuilderCommand(command);
                        }
                        ArrowIndicator.QuestToResetOnNonarrowedClick = null;
                        ArrowIndicator.RemoveAllArrowIndicators();
                        UIManager.Instance.HideQuestToaster(false);
                    }
                }
            }

            // Store last button clicked for reference
            UIManager.Instance.StoreLastButtonClicked(this);

            // Checked again after the quest handling above, since Unity's == treats a destroyed
            // object as null.
            if ((this != null) && (eventData != null))
            {
                // Raise the events the underlying Unity button handles.
                base.OnPointerClick(eventData);
            }
        }
        else
        {
            // Show a 'button is disabled' message
            ProtoPropertyBag bag = RTSData.LoadedData.GetProtoObject<ProtoPropertyBag>("ui_ftue_text");
            string msg = bag.GetString("button_disabled");

            ProtoPropertyBag ftueButtons = RTSData.LoadedData.GetProtoObject<ProtoPropertyBag>("ftue_buttons");
            List<string> noFlyoff = ftueButtons.GetNonlocalizedStringList("no_flyoff");

            // Entries in no_flyoff use the form dialog:button. Example: a button named Ok in
            // dialog Shop is skipped when "Shop:Ok" is listed.
            if (!noFlyoff.Contains(parentDialogName + ":" + this.name))
            {
                UIManager.FlyOffInstance.PushFlyOff(Anvil.ActiveUX.OverlayDialog.gameObject, new FlyOff.FlyOffObject 
                { 
                    text = (LocalizedString)msg, 
                    StartingPos = this.gameObject.transform.position, 
                    uiSpace = true 
                });
            }
        }
    }

    /// <summary>
    /// Any exception from the audio call is swallowed, so a sound failure does not stop click
    /// handling.
    /// </summary>
    private void PlaySound(string name)
    {
        try
        {
            BFAudioManager.PlaySound(name);
        }
        catch { }
    }

    public void Deselect()
    {
        EventSystem.current.SetSelectedGameObject(null);
    }

    /// <summary>
    /// Available restores the given colour, or else the stored original, and removes the tooltip.
    /// Unavailable stores the current colour unless it is gray, greys the image, and adds a tooltip
    /// only when a title or message is given. Icons swap only when RegularIcon is set, and
    /// interactable follows available.
    /// </summary>
    public void SetAvailable(bool available, Color? color = null, string lockedTooltipTitle = null, string lockedTooltipMessage = null)
    {
        // Store a reference to the original color if the current color isn't gray
        mAvailable = available;
        if (available)
        {
            // The colour is refreshed only while the button is still interactable.
            if (this.interactable && image != null)
            {
                if (!mOriginalColor.HasValue || (mOriginalColor.GetValueOrDefault() != image.color && image.color != Color.gray))
                    mOriginalColor = image.color;
            }

            if (color != null)
                image.SetColor(color.Value);
            else if(mOriginalColor != null)
                image.SetColor(mOriginalColor.Value);

            gameObject.DisableTooltip();
        }
        else
        {
            Image img = targetGraphic != null ? targetGraphic.GetComponent<Image>() : null;
            if (img != null)
            {
                if (!mOriginalColor.HasValue || (mOriginalColor.GetValueOrDefault() != img.color && img.color != Color.gray))
                    mOriginalColor = img.color;
            }

            img.SetColor(Color.gray);
            if (lockedTooltipTitle != null || lockedTooltipMessage != null)
            {
                gameObject.AddTooltip(lockedTooltipTitle, lockedTooltipMessage);
            }
        }

        if (RegularIcon != null)
        {
            RegularIcon.SetGameObjectActive(available);
            // Requires LockIcon whenever RegularIcon is assigned.
            LockIcon.SetGameObjectActive(!available);
        }

        this.interactable = available;
    }

    /// <summary>
    /// Requires Glow to be assigned.
    /// </summary>
    public void SetGlowing(bool glowing)
    {
        Glow.SetGameObjectActive(glowing);
    }
}
