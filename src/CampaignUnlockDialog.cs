/*
 * Plays a timed reveal of a newly unlocked campaign. Setup fills the icon and title from the
 * campaign's UX data and hands the close callback to OnCloseAction, and Show runs a fixed
 * animation sequence that ends by popping the dialog after 4 seconds.
 */
using EVVONEX.PELMEVEL.RTS.ProtoData;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CampaignUnlockDialog : DialogBase
{
    public RectTransform ScrollRect;
	public Image Image;
	public TextMeshProUGUI CampaignTitle;
    public Transform TitleTransform;
    public BFFadeIn ScrollFadeIn;
    public BFSlider TitleSlider;
    public BFFader ScrollGlowFader;
    public GameObject ScrollFX, BurstFX, TextFX;

    private SetupState _setupState;

    public override void Setup(object state, Action callback)
    {
		_setupState = state as SetupState;

		// Expects a SetupState whose campaign links to a ProtoCampaignUX; the base Setup runs
		// last.
		var protoCampaignUx = _setupState.ProtoCampaign.UxId.Proto as ProtoCampaignUX;
		Image.sprite = UIManager.GetUISpriteByName(protoCampaignUx.IconName);
        CampaignTitle.SetText(protoCampaignUx.FriendlyName);
		OnCloseAction = _setupState.CloseCallback;

		base.Setup(state, callback);
    }

    public override void Show()
    {
        base.Show();

        //manipulate physical values
        ScrollRect.sizeDelta = new Vector2(390.2f, 220f);
        ScrollFadeIn.Show(false);

        BFAudioManager.PlaySound("ui_campaign_unlocked_scroll");

        // The width is read back so the tween below changes only the height, from 220 to 456 over
        // 0.5 s, after 0.4 s.
        float initWidth = ScrollRect.rect.width;

        LeanTween.value(ScrollRect.gameObject, v => ScrollRect.sizeDelta = v, new Vector2(initWidth, 220f), new Vector2(initWidth, 456f), 0.5f).setEase(LeanTweenType.easeOutBack).setDelay(0.4f); ;
        // The title is hidden at zero scale, switched on in the first update of its tween after
        // 0.6 s, and grows to full size.
        TitleTransform.localScale = Vector3.zero;
        TitleTransform.gameObject.SetActive(false);
        LeanTween.value(TitleTransform.gameObject, v => { if (!TitleTransform.gameObject.activeInHierarchy) TitleTransform.gameObject.SetActive(true); TitleTransform.localScale = v; }, Vector3.zero, Vector3.one, 0.5f).setEase(LeanTweenType.easeOutQuart).setDelay(0.6f); ;


        ScrollGlowFader.Hide(null, false);
        TitleSlider.Show(null);
        // Effects turn on at 0.37 s, and the text effect at 0.7 s if one is assigned.
        LeanTween.delayedCall(0.37f, () =>
        {
            ScrollFX.SetActive(true);
            BurstFX.SetActive(true);
        });
        
        LeanTween.delayedCall(0.7f, () =>
        {
            if(TextFX != null)
            {
                TextFX.SetActive(true);
            }


        });


        //close after a while
        LeanTween.delayedCall(4.0f, () =>
        {
            UIManager.Instance.PopDialog(this);
        });
	}

    public class SetupState
	{
		public ProtoCampaign ProtoCampaign;
		public System.Action CloseCallback;
	}


}
