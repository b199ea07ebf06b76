/*
 * Holds an empty UIManagerNode component and CampaignButton, a campaign tile on the campaign
 * screen. Setup fills the tile's text and sprites from the campaign's UX proto, works out the lock
 * state from the campaign's maps, shows progress and draws the lock visuals. AnimateUnlock plays a
 * timed sequence that removes those visuals and then clears the locked and animating flags.
 * OnClick runs the continue callback if one is set. Otherwise it opens the world map, but only
 * when the tile is neither locked nor animating.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using EVVONEX.PELMEVEL.RTS;
using TMPro;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS.ProtoData;

public class UIManagerNode:MonoBehaviour
{

}

public class CampaignButton : MonoBehaviour
{
	private ProtoCampaign _campaign;

	private ProtoCampaign Campaign
	{
		get
		{
			// Looks the campaign up by the serialized _campaignName on first use and caches it;
			// Setup sets the cache directly.
			return _campaign ?? (_campaign = RTSData.LoadedData.GetProtoObject<ProtoCampaign>(_campaignName, false));
		}
	}

	[SerializeField]
	private string _campaignName;

	public Image Image;
	public Image ScrollImage;

	public TextMeshProUGUI Title;
	public TextMeshProUGUI Description;
	public TextMeshProUGUI Difficulty;
	public Slider Progress;
	public TextMeshProUGUI ProgressLabel;

	public GameObject lockedStuff;

	public BFFadeIn FadeIn;
	public BFFader ScrollFader;
	public BFFader LockFader;
	public GameObject LockFX;
	public GameObject ContinueLabel;

	private bool _locked;
	private bool _animating;
	private Action _continueCallBack;

	public void Setup(ProtoCampaign camp, float f, Action continueCallBack = null)
	{
		_campaign = camp;
		_campaignName = camp.Id.Name;

		var campUx = (ProtoCampaignUX)camp.UxId.Proto;

		Image.sprite = UIManager.GetUISpriteByName(campUx.IconName);
		ScrollImage.sprite = UIManager.GetUISpriteByName(campUx.ScrollColor);

		Title.SetText(campUx.FriendlyName);
		Description.SetText(campUx.FriendlyDescription);
		lockedStuff.transform.GetChild(0).gameObject.AddTooltip(RTSData.LocString("Locked!"), campUx.UnlockDescription);
		Difficulty.SetText(RTSData.LocStringFormat("Difficulty Level: {0}", campUx.DifficultyLevel));

		// CheckLockedState reads Campaign, which the first line of this method has already set.
		CheckLockedState(); // needs to be set before calling setUnlocked state so we don't show a degenerate state

		float progress = camp.GetCompletionProgress(Anvil.BuilderSim);
		Progress.value = progress;
		// The value is truncated rather than rounded: a progress of 0.456 gives 45.6 and shows
		// "45% Done".
		ProgressLabel.SetText(RTSData.LocStringFormat("{0}% Done", (int)(progress * 100.0)));

		if (FadeIn != null)
		{
			FadeIn.Show(false, f);
		}

		bool isUnlocked = Anvil.BuilderSim.IsUnlockedCampaign(_campaign);

		// With a continue callback, the tile shows only the lock state computed from the maps.
		// Without one, it is also drawn locked when BuilderSim reports the campaign as unlocked.
		if (continueCallBack != null)
		{
			SetLocked(_locked);
		}
		else
		{
			SetLocked(_locked || isUnlocked);
		}

		_continueCallBack = continueCallBack;
		ContinueLabel.SetGameObjectActive(continueCallBack != null);
	}

	public void AnimateUnlock()
	{
		// While this flag is true, OnClick ignores clicks; it is cleared by the second delayed
		// call, about 1.2 s later.
		_animating = true;
		LockFader.Show(null, true);
		ScrollFader.Show(null, true);

		BFAudioManager.PlaySound("ui_campaign_unlocked_lock");

		LeanTween.delayedCall(1.0f, () =>
		{
			// The tile may be destroyed during the 1 s delay. Unity's overloaded == reports
			// destroyed objects as null, so the callback stops here.
			if (this == null || gameObject == null || transform == null || LockFX == null || 
				LockFader == null || lockedStuff == null) 
			{
				return;
			}

			LockFX.SetActive(true);
			LockFader.Hide(null, false);
			lockedStuff.SetActive(false);
			Image.material = null;
			Image.color = Color.white;
			ScrollImage.material = null;
			ScrollImage.color = Color.white;
			Progress.transform.parent.gameObject.SetActive(true);
			ProgressLabel.gameObject.SetActive(true);

			LeanTween.delayedCall(0.2f, () =>
			{
				if (this == null || gameObject == null || transform == null || ScrollFader == null) 
				{
					return;
				}

				ScrollFader.Hide(null, false);
				_animating = false;
				// Clearing _locked here lets later clicks open the world map.
				_locked = false;
			});
		});
	}

	public void Hide()
	{
		LockFX.SetActive(false);
	}

	public void SetLocked(bool locked)
	{
		lockedStuff.SetActive(locked);
		// A locked tile gets the grayscale material plus a 0.6 gray tint; an unlocked tile gets
		// neither.
		Image.material = locked ? UIManager.Instance.UiGrayscaleMaterial : null;
		Image.color = locked ? new Color(0.6f, 0.6f, 0.6f) : Color.white;
		ScrollImage.material = locked ? UIManager.Instance.UiGrayscaleMaterial : null;
		ScrollImage.color = locked ? new Color(0.6f, 0.6f, 0.6f) : Color.white;
		ProgressLabel.gameObject.SetActive(!locked);
		Progress.transform.parent.gameObject.SetActive(!locked);
	}

	public void OnClick()
	{
		// The continue callback takes priority over both the lock check and the animation check.
		if (_continueCallBack != null)
		{
			_continueCallBack();
			return;
		}
		if (_locked)
		{
			return;
		}
		if (_animating)
		{
			return;
		}
		UIManager.Instance.PushDialog<WorldMapDialog>(Campaign);
	}

	private void CheckLockedState()
	{
		// A nonzero AllMapsUnlockedMode preference skips the check and leaves _locked unchanged.
		if (PlayerPrefs.GetInt("AllMapsUnlockedMode", 0) != 0)
		{
			return;
		}
		var allMaps = RTSData.LoadedData.GetProtoInstances<ProtoMap>();
		// The first visible map of this campaign that is not locked marks the campaign unlocked
		// and ends the scan. A locked map sets _locked only when its required map is missing or
		// belongs to another campaign.
		foreach (var protoBase in allMaps)
		{
			var protoMap = (ProtoMap)protoBase;
			if (protoMap.CampaignId == Campaign.Id && protoMap.Visible)
			{
				if (!Anvil.BuilderSim.IsMapLocked(protoMap))
				{
					_locked = false;
					return;
				}
				else
				{
					var reqProtoMap = protoMap.RequiredUnlockMapId.Proto as ProtoMap;
					if (reqProtoMap == null || reqProtoMap.CampaignId != Campaign.Id)
					{
						_locked = true;
					}
				}
			}
		}
	}
}
