/*
 * Drives one map node on the world map. It shows the map's name, its earned stars, and a node
 * sprite chosen from current, locked or progress state. Clicking toggles a slider holding the
 * fight and insta-clear buttons, plays a scale bump tween, and reports through callbacks.
 * SetupForScenario must run first, since it stores those callbacks and the map.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using ProtoData = EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX;
using EVVONEX.Anvil;


public class MapPip : MonoBehaviour
{
    public BFSlider Slider;

    public Image PipImage;
    public Image[] Stars;

    public TMPro.TextMeshProUGUI NameOfMap;
    public Image Dot;

    public GameObject FightButton;
    public GameObject InstaClearButton;

    public ProtoData.ProtoMap Map { get; private set; }

    private Action<MapPip> _selectedCallback;
    private Action<MapPip, bool> _clickedCallback;
    private Action<MapPip> _instaClearCallback;
    private bool _locked;

    private int _bumpTweenId;

    private float yPercent;

    public float YPercent
    {
        get { return yPercent; }
    }

    public void SetupForScenario(ProtoData.ProtoMap map, ProtoCampaignUX campaignUx, bool currentMap, Action<MapPip> selectedCallback, Action<MapPip, bool> clickedCallback, Action<MapPip> instaClearCallback)
    {
        _selectedCallback = selectedCallback;
        _clickedCallback = clickedCallback;
        _instaClearCallback = instaClearCallback;

        Map = map;
        NameOfMap.SetText(Map.FriendlyName);

        _locked = Anvil.BuilderSim.IsMapLocked(Map);

        // YPercent is the absolute y of the map's world position.
        yPercent = Math.Abs(map.WorldMapPosition.ToVector3().y);

        int stars;
        // TryGetValue leaves stars at 0 for a map with no progress entry.
        Anvil.BuilderSim.MapProgress.TryGetValue(map.Id, out stars);
        SetupStars(stars);

        Dot.color = UIHelpers.HexToColor(campaignUx.PipColor);

        // Progress is clamped to at least 1, so a map with 0 stars uses node_complete_1. The
        // current map overrides both the locked and the progress sprites.
        var progess = Math.Max(stars, 1);
        PipImage.sprite = currentMap ? UIManager.GetUISpriteByName("node_contested") : UIManager.GetUISpriteByName(_locked ? "node_locked" : "node_complete_" + progess);
    }

    void SetupStars(int num)
    {
        for (int i = 0; i < Stars.Length; i++)
        {
            Stars[i].sprite = UIManager.GetUISpriteByName( i < num ? "Star_On" : "Star_Off");
        }
    }

    public void Clicked()
    {
        // A click is ignored on a locked map unless AllMapsUnlockedMode is non-zero, on a pip the
        // quest manager disables, and while a quest message blocks input.
        if (_locked && PlayerPrefs.GetInt("AllMapsUnlockedMode", 0) == 0) return;

        if (Anvil.BuilderSim.QuestManager.IsButtonDisabled("WorldMapDialog", this.name)) return;

        if (UIManager.Instance.InputBlockedByQuestMessage)
        {
            return;
        }

        var showing = Toggle(!Slider.Showing);

        if (_clickedCallback != null)
        {
            _clickedCallback(this, showing);
        }
    }

    /// <summary>
    /// Returns the new shown state. InstaClearButton appears only while shown and only when
    /// InstaClearMapMode is non-zero.
    /// </summary>
    public bool Toggle(bool show)
    {
        bool hideInstaClear = PlayerPrefs.GetInt("InstaClearMapMode", 0) == 0;
        InstaClearButton.SetActive(!hideInstaClear && show);
        
        FightButton.SetGameObjectActive(show);

        if (show)
        {
            // Moving to the last sibling draws this pip above its neighbours while it is open.
            transform.SetAsLastSibling();
            Slider.Show();
            Bump(true);
            return true;
        }
        else
        {
            Slider.Hide();
            Bump(false);
        }

        return false;
    }

    /// <summary>
    /// Tweens scale over 0.25 seconds: bumping up goes from 0.65 to 1.1 with an overshooting ease,
    /// bumping down goes from 1.1 back to 0.65. The previous tween is cancelled first so two tweens
    /// never drive localScale at once.
    /// </summary>
    private void Bump(bool up)
    {
        var add = new Vector3(0.45f, 0.45f, 0.45f);
        var scale = new Vector3(0.65f, 0.65f, 0.65f);
        var start = up ? scale : scale + add;
        var end = up ? start + add : start - add;

        LeanTween.cancel(gameObject, _bumpTweenId);
        _bumpTweenId = LeanTween.value(gameObject, (val) => transform.localScale = val, start, end, 0.25f).setEase(up ? LeanTweenType.easeOutBack : LeanTweenType.easeOutQuart).id;
    }

    public void EnterClicked()
    {
        if (_selectedCallback != null)
        {
            _selectedCallback(this);
        }
    }

    public void InstaClearButtonClicked()
    {
        if (_instaClearCallback != null)
        {
            _instaClearCallback(this);
        }
    }
}
