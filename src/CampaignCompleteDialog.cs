/*
 * Shows the dialog that marks a campaign as complete. Setup reads the campaign's UX proto to set
 * the background and scroll sprites and stores the close callback. Show then runs a chain of
 * tweens: the scroll's height shrinks, the effects switch on, and a badge pops in and later out.
 * When the last tween finishes, the dialog pops itself.
 */
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using System;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using UnityEngine;
using UnityEngine.UI;

public class CampaignCompleteDialog : DialogBase
{
	public class SetupState
	{
		public ProtoCampaign ProtoCampaign;
		public Action CloseCallback;

	}

	public RectTransform ScrollRect;
	public RectTransform BadgeScrollRect;

	public Image BgImage;
	public Image ScrollImage;

	public BFFadeIn ScrollFadeIn;
	public BFFader ScrollGlowFader;

	public GameObject ScrollFX;
	public GameObject BurstFX;

	private SetupState _setupState;

	public override void Setup(object state, Action callback)
	{
		// The state must be a SetupState holding a campaign; the `as` cast gives null for any
		// other type, and the next line reads through it.
		_setupState = state as SetupState;

		var campUx = (ProtoCampaignUX)_setupState.ProtoCampaign.UxId.Proto;
		OnCloseAction = _setupState.CloseCallback;

		BgImage.SetSprite(UIManager.GetUISpriteByName(campUx.CampaignImage));
		ScrollImage.SetSprite(UIManager.GetUISpriteByName(campUx.IconName));

		base.Setup(state, callback);
	}

	public override void Show()
	{
		base.Show();

		ScrollFadeIn.Show(false);
		// The badge starts at zero scale, so it stays invisible until the inner tween grows it.
		BadgeScrollRect.localScale = Vector3.zero;
		
		BFAudioManager.PlaySound("ui_campaign_unlocked_scroll");

		float origWidth = ScrollRect.rect.width;
		// Only the height changes (456 to 220) and the width is kept; starting at 1.0 + 0.5 s, the
		// later steps add 0.3 s, a 3 s wait and 0.3 s, so the dialog pops at about 5.1 s.
		LeanTween.value(ScrollRect.gameObject, v => ScrollRect.sizeDelta = v, new Vector2(origWidth, 456.0f), new Vector2(origWidth, 220.0f), 0.5f).setEase(LeanTweenType.easeInBack).setDelay(1.0f).setOnComplete(() =>
		{
			ScrollFX.SetActive(true);
			BurstFX.SetActive(true);
			ScrollRect.SetGameObjectActive(false);
			LeanTween.value(BadgeScrollRect.gameObject, v => BadgeScrollRect.localScale = v, Vector3.zero, new Vector3(1.2f, 1.2f, 1.2f), 0.3f).setEase(LeanTweenType.easeOutBack).setOnComplete(() =>
			{
				LeanTween.value(BadgeScrollRect.gameObject, v => BadgeScrollRect.localScale = v, new Vector3(1.2f, 1.2f, 1.2f), Vector3.zero, 0.3f).setEase(LeanTweenType.easeInBack).setDelay(3.0f).setOnComplete(() =>
				{
					UIManager.Instance.PopDialog(this);
				});
			});
		});
		// The glow fade starts at once and does not wait for the tween chain.
		ScrollGlowFader.Show(null, true);
	}
}
