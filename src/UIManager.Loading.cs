using System;
using System.Collections;
using EVVONEX.PELMEVEL.RTS;
using UnityEngine;

/// <summary>
/// Load screens: a push covers the game with the loading screen and calls back once it is up (at
/// once when it already is, so pushes nest); a pop uncovers it. While DialogNameToPopLoadScreen
/// names a dialog, only a pop made while that dialog is on top takes the screen away (and clears
/// the name); a name no dialog has ("DONTPOP") keeps it up until the name is cleared.
/// </summary>
public partial class UIManager
{
    private const float DefaultLoadScreenFadeSeconds = 0.5f;

    /// <summary>Pushed and not popped since.</summary>
    private bool mLoadScreenWanted;

    /// <summary>Faded in completely: a push calls back at once.</summary>
    private bool mLoadScreenUp;

    public void PushLoadScreen(string text = "", float fadeSeconds = DefaultLoadScreenFadeSeconds)
    {
        PushLoadScreenWithCallback(null, text, fadeSeconds);
    }

    /// <summary>
    /// Fades the load screen in with the text over fadeSeconds, then runs the callback.
    /// </summary>
    public void PushLoadScreenWithCallback(Action callback, string text = "", float fadeSeconds = DefaultLoadScreenFadeSeconds)
    {
        bool alreadyUp = mLoadScreenUp;
        mLoadScreenWanted = true;
        if (LoadingScreen != null)
        {
            LoadingScreen.Show(text, alreadyUp ? 0f : fadeSeconds);
        }

        if (alreadyUp || fadeSeconds <= 0f)
        {
            mLoadScreenUp = true;
            if (callback != null)
            {
                callback();
            }
            return;
        }

        StartCoroutine(CallBackWhenUp(fadeSeconds, callback));
    }

    private IEnumerator CallBackWhenUp(float fadeSeconds, Action callback)
    {
        yield return new WaitForSeconds(fadeSeconds);
        if (mLoadScreenWanted)
        {
            mLoadScreenUp = true;
        }
        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Fades the load screen out over fadeSeconds, unless it waits for another dialog.
    /// </summary>
    public void PopLoadScreen(float fadeSeconds = DefaultLoadScreenFadeSeconds)
    {
        string waitFor = DialogNameToPopLoadScreen;
        if (!string.IsNullOrEmpty(waitFor))
        {
            DialogBase top = TopDialog;
            if (top == null || top.DialogName != waitFor)
            {
                return;
            }
            DialogNameToPopLoadScreen = string.Empty;
        }

        mLoadScreenWanted = false;
        mLoadScreenUp = false;
        if (LoadingScreen != null && LoadingScreen.Showing)
        {
            LoadingScreen.Hide(fadeSeconds);
        }
    }

    /// <summary>
    /// Covers the ended battle with the load screen and shows its results on it.
    /// </summary>
    public void PushBattleResultsLoadScreen(BattleCompletedEvent battle)
    {
        PushLoadScreenWithCallback(() =>
        {
            if (LoadingScreen != null)
            {
                LoadingScreen.ShowBattleResults(battle);
            }
        });
    }
}
