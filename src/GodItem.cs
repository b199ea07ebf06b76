/*
 * Fills one god-selection slot from a ProtoGod and forwards clicks on it to the god-change dialog.
 * Setup sets the slot's sprites, name and signature power card. It then decides whether the god is
 * locked by asking the builder sim whether switching to that god's temple card could run now. A
 * locked slot shows red localized "Locked" text and has its images and power card grayed. A click
 * sends the god to the ChangeGodDialog on top, or looks it up by its serialized name when Setup
 * never stored an id.
 */
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GodItem : MonoBehaviour {

    #region public fields
    public Image GodBG;

    public Image GodImage;
    public Image CampaignImage;
    public GameObject Locked;
    public TextMeshProUGUI Name;
    public TextMeshProUGUI Level;
    public GodPowerCard GodPower;
    public GameObject FadeImage;
    #endregion

    #region private fields
    /// <summary>
    /// Stays null until Setup runs; OnClickSlot uses it to choose between the id path and the name
    /// lookup, and PlayGodSlotSound compares it with the current god.
    /// </summary>
    ProtoId _protoGod;
    #endregion

    /// <summary>
    /// Serialized so that a slot set up in the editor can still select a god by name when Setup was
    /// never called.
    /// </summary>
    [SerializeField]
    private string godName;

    public void Setup(ProtoGod god) {
        GodImage.sprite = UIManager.GetUISpriteByName(god.GodSmallChooserIcon);
        GodBG.sprite = UIManager.GetUISpriteByName(god.VersusBackgroundImage);
        CampaignImage.sprite = UIManager.GetUISpriteByName(god.CampaignImageIcon);

        Name.SetText(god.GodFriendlyName);

        _protoGod = god.Id;
        this.godName = god.Name;

        // The power card is only set up when the builder sim holds an instance of the signature
        // card; otherwise GodPower keeps whatever it showed before.
        RTSCardInstanceData instanceData = Anvil.BuilderSim.CardManager.GetFirstInstanceofProtoID(god.SignatureGodBattleCardId);
        if (instanceData != null) {
            GodPower.Setup(instanceData);
        }

        bool isGodLocked = false;

        // The current god is never locked. For any other god, the lock is the inverse of whether a
        // SwitchTempleCommand for its temple card can execute. When no instance of the temple card
        // exists, a fresh instance built from the card id is used.
        if(Anvil.BuilderSim.GetCurrentGod().TempleCardId != god.TempleCardId) {
            RTSCardInstanceData cardProto = Anvil.BuilderSim.CardManager.GetFirstInstanceofProtoID(god.TempleCardId)
                                            ?? new RTSCardInstanceData(god.TempleCardId);

            if(cardProto!=null) {
                SwitchTempleCommand switchTempleCommand = new SwitchTempleCommand(cardProto.CardId, god.TempleCardId);
                isGodLocked = !switchTempleCommand.CanExecute(Anvil.BuilderSim);
            }
        }

        if (isGodLocked) {
            string red = "<color=red>" + RTSData.LocString("Locked") + "</color>";
            Level.SetText(red);
        } else {
            Level.SetText(String.Empty);
        }

        // A null material restores the default UI look, so this one flag toggles grayscale, fade
        // and the lock icon together.
        GodImage.material = isGodLocked ? UIManager.Instance.UiGrayscaleMaterial : null;
        GodBG.material = isGodLocked ? UIManager.Instance.UiGrayscaleMaterial : null;
        CampaignImage.material = isGodLocked ? UIManager.Instance.UiGrayscaleMaterial : null;
        FadeImage.SetActive(isGodLocked);
        Locked.SetActive(isGodLocked);
        if(isGodLocked) {
            // Passing true picks UiGrayscaleMaterial, the same material used on the slot images
            // above.
            GodPower.SetGrayscale(true);
        } else {
            GodPower.SetColored();
        }
    }

    public void OnClickSlot() {
        if (_protoGod.IsNotNull) {
            ChangeGodDialog changeGodDialog = UIManager.Instance.GetTopDialog<ChangeGodDialog>();
            // The god is only selected when a ChangeGodDialog is on top, but the sound plays
            // either way.
            if (changeGodDialog != null) changeGodDialog.SelectGodWithHack(_protoGod.Proto as ProtoGod);
            PlayGodSlotSound();
        }
        else if(!string.IsNullOrEmpty(godName)) {
            var godProto = RTSData.LoadedData.GetProtoObject<ProtoGod>(godName);
            ChangeGodDialog changeGodDialog = UIManager.Instance.GetTopDialog<ChangeGodDialog>();
            if (changeGodDialog != null && godProto != null) changeGodDialog.SelectGodWithHack(godProto);
            PlayGodSlotSound();
        }
    }

    private void PlayGodSlotSound() {
        // Clicking the god that is already current plays the close sound; any other god plays the
        // open sound.
        if(Anvil.BuilderSim.GetCurrentGod().Id == _protoGod) {
            BFAudioManager.PlaySound("ui_button_close");
        } else {
            BFAudioManager.PlaySound("ui_button_open");
        }
    }
}
