/*
 * Lets the player pick the interface language from a scroll list. Setup collects the candidate
 * locales and wires each row to LanguageSelected, and Show fills the panel. A selection updates
 * the label, switches the game's language and refreshes the rows so the active mark moves.
 */
using EVVONEX.Anvil;
using EVVONEX.Core.Localization;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using System;
using System.Collections.Generic;
using UnityEngine;

public class LanguageDialog : DialogBase
{
    public BFScrollPanel            ScrollPanel;
    public TMPro.TextMeshProUGUI    CurrentLanguageLabel;

    private BFLocale                _currentLocale;
    private List<BFLocale>          _locales = new List<BFLocale>();
	
    // OVERRIDES -------------------------------------------------------------------------------
	public override void Setup(object state, Action callback)
	{
        // get necessary locales
        for(int i = 0; i < 5; ++i)
        {
            // The locales are the BFLocale values cast from the integers 0 through 4, five in all.
            _locales.Add((BFLocale)i);
        }

        _currentLocale = Anvil.CurrentLocale;
        SetCurrentLanguageText(_currentLocale);

        ScrollPanel.SetupObjectFunction = (i, t) =>
        {
            LanguageItem item = t.GetComponent<LanguageItem>();
            if (item == null)
                return;
            // A row is marked active when its locale equals _currentLocale at the time the row is
            // set up.
            item.Setup(_locales[i], _currentLocale == _locales[i], LanguageSelected);
        };

        base.Setup(state, callback);
	}

	// PRIVATE METHODS -------------------------------------------------------------------------

    private void SetCurrentLanguageText(BFLocale locale)
    {
        // The locale is turned into a culture name, which is then looked up as a localization key
        // for display.
        LocalizedString cultureName =  RTSData.LocString(LocalizationUtils.LocaleToCultureInfo(locale));
        CurrentLanguageLabel.SetText(RTSData.LocStringFormat("language_prompt", cultureName));
    }

    private void LanguageSelected(BFLocale locale)
    {
        _currentLocale = locale;
        SetCurrentLanguageText(_currentLocale);
        Anvil.SwitchLanguage(_currentLocale);
        // The panel is refreshed after _currentLocale changes, so rows set up again compare
        // against the new locale.
        ScrollPanel.Refresh();
    }

    public override void Show()
    {
        base.Show();
        ScrollPanel.SetupObjects(_locales);
    }
}
