using System.Collections;
using EVVONEX.PELMEVEL.RTS;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The screen over everything while the game loads or changes scene: a picture with a loading
/// text, and after a battle the battle results on it. The UIManager shows and hides it as load
/// screens are pushed and popped.
/// </summary>
public class LoadingScreen : MonoBehaviour
{
    /// <summary>The canvas the screen draws in, above the dialogs.</summary>
    public Canvas ScreenCanvas;

    /// <summary>The picture that covers the game.</summary>
    public Image ScreenImage;

    public TextMeshProUGUI LoadingText;

    /// <summary>The loading text shown under the battle results while they are up.</summary>
    public TextMeshProUGUI BattleResultsLoadingText;

    /// <summary>The battle results, which live on this screen.</summary>
    public BattleResultsDialog BattleResultsDialog;

    /// <summary>True from Show until Hide (also while fading in).</summary>
    public bool Showing { get; private set; }

    /// <summary>
    /// Fades the screen in over fadeSeconds with the text (under the battle results when they
    /// are up).
    /// </summary>
    public void Show(string text, float fadeSeconds)
    {
        Showing = true;
        gameObject.SetActive(true);

        bool overResults = BattleResultsDialog != null && BattleResultsDialog.isActiveAndEnabled;
        TextMeshProUGUI label = overResults ? BattleResultsLoadingText : LoadingText;
        if (label != null)
        {
            label.SetGameObjectActive(true);
            label.SetText(text ?? string.Empty);
            label.CrossFadeAlpha(1f, fadeSeconds, false);
        }

        if (ScreenImage != null)
        {
            ScreenImage.CrossFadeAlpha(1f, fadeSeconds, false);
        }
    }

    /// <summary>
    /// Puts the battle's results up on the screen and sets them going.
    /// </summary>
    public void ShowBattleResults(BattleCompletedEvent battle)
    {
        if (BattleResultsDialog == null)
        {
            return;
        }

        BattleResultsDialog.SetGameObjectActive(true);
        BattleResultsDialog.Setup(battle, BattleResultsDialog.Show);
    }

    /// <summary>
    /// Fades the screen out over fadeSeconds and then turns it (and the battle results) off,
    /// unless it has been shown again meanwhile.
    /// </summary>
    public void Hide(float fadeSeconds)
    {
        Showing = false;

        if (ScreenImage != null)
        {
            ScreenImage.CrossFadeAlpha(0f, fadeSeconds, false);
        }
        if (LoadingText != null)
        {
            LoadingText.CrossFadeAlpha(0f, fadeSeconds, false);
        }

        if (isActiveAndEnabled && fadeSeconds > 0f)
        {
            StartCoroutine(TurnOffAfter(fadeSeconds));
        }
        else
        {
            TurnOff();
        }
    }

    private IEnumerator TurnOffAfter(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        if (!Showing)
        {
            TurnOff();
        }
    }

    private void TurnOff()
    {
        if (BattleResultsDialog != null)
        {
            BattleResultsDialog.SetGameObjectActive(false);
        }
        gameObject.SetActive(false);
    }
}
