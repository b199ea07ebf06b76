/*
 * Draws one language option. Its colours show whether it is the current language, and a click
 * reports its locale back to the owner.
 */
using EVVONEX.Core.Localization;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LanguageItem : MonoBehaviour
{
    public TextMeshProUGUI Name;
    public Image Button;
    public Image Check;

    Action<BFLocale> _clickCallback;

    bool _active;
    BFLocale _locale;

    public void Setup(BFLocale locale, bool active, Action<BFLocale> clickCallback)
    {
        _clickCallback = clickCallback;
        _active = active;
        _locale = locale;

        LocalizedString cultureName =  RTSData.LocString(LocalizationUtils.LocaleToCultureInfo(_locale));
        Name.SetText(cultureName);

        // The active row is green with a white check, and the others are disabled-coloured with a
        // grey check.
        Button.color = _active ? UIManager.Instance.GreenButton : UIManager.Instance.DisabledButton;

        Check.color = _active ? Color.white : Color.gray;
    }

    public void OnClicked()
    {
        // Clicking the language already in use does nothing, so the language is not switched to
        // itself.
        if (_active)
            return;

        if(_clickCallback != null)
            _clickCallback(_locale);
    }
}
