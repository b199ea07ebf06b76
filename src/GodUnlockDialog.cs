/*
 * Plays a god-unlocked celebration and then closes itself. Setup fills the large icon and a
 * localized "{0} Unlocked" title from the ProtoGod passed as state. Show runs a timed sequence of
 * title scale-in, bursts and text effects, and the dialog pops itself about 4.3 s after Show.
 */
using UnityEngine;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using UnityEngine.UI;
using TMPro;

public class GodUnlockDialog : DialogBase {

    public Image Image;
    public TextMeshProUGUI GodName;

    public Transform TitleTransform;
    public BFFadeIn GodFader;
    public GameObject BurstFX;
    public GameObject BurstFX2;
    public GameObject TextFX;

    public override void Setup(object state, System.Action callback) {
        // The state must be a ProtoGod; the as cast yields null for anything else.
        ProtoGod god = state as ProtoGod;

        Image.sprite = UIManager.GetUISpriteByName(god.GodLargeIcon);
        // The exclamation mark is appended after formatting, outside the localized string.
        GodName.SetText(RTSData.LocStringFormat("{0} Unlocked", new object[] { god.GodFriendlyName }).ToString() + "!");

        base.Setup(state, callback);
    }

	public override void Show()
	{
		base.Show();

        // The title starts hidden at zero scale. After 0.6 s the tween activates it on its first
        // frame and scales it to full size over 0.5 s.
        TitleTransform.localScale = Vector3.zero;

        TitleTransform.gameObject.SetActive(false);

        GodFader.Show(false);

        LeanTween.value(TitleTransform.gameObject, v =>
            {
                if (!TitleTransform.gameObject.activeInHierarchy) TitleTransform.gameObject.SetActive(true);
                TitleTransform.localScale = v;
            }, Vector3.zero, Vector3.one, 0.5f).setEase(LeanTweenType.easeOutQuart).setDelay(0.6f);

        // Bursts follow at 0.2 s and text effects at 0.7 s. The null checks let either effect be
        // left unassigned.
        LeanTween.delayedCall(0.2f, () => {
            if (BurstFX != null) BurstFX.SetActive(true);
        });

        LeanTween.delayedCall(0.7f, () => {
            if (TextFX != null) TextFX.SetActive(true);
        });

        // At 4 s the second burst plays and the fader hides; 0.3 s later the dialog removes itself
        // from the UI stack.
        LeanTween.delayedCall(4.0f, () => {
            if (BurstFX2 != null) BurstFX2.SetActive(true);
            if (GodFader != null)
                GodFader.Hide(false);

            LeanTween.delayedCall(0.3f, () => {
                UIManager.Instance.PopDialog(this);
            });
        });
	}

}
