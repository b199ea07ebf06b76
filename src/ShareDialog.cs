/*
 * Shows a share prompt for a game event and posts it when the player confirms. Setup casts the
 * payload to SetupData, whose type picks the title and icon and decides whether the replay panel
 * replaces the general panel. OnClickShare sends the matching feed post or replay share command,
 * closes the dialog and runs the payload callback. While open, the dialog also hides the loading
 * screen and the overlay dialog, and two flags record which of them to show again on exit and
 * hide.
 */
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Stats;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShareDialog : DialogBase
{
	public TMP_InputField TextInput;
	public TextMeshProUGUI Title;
	public Image Image;
	public GameObject GeneralSharePanel;
	public GameObject ReplaySharePanel;
	
	/// <summary>
	/// Set in OnFocused when it hid a visible overlay dialog; Hide then reactivates that dialog.
	/// </summary>
	bool _needToReactivateBuilderOverlay = false;

	public enum ShareEventType
	{
		TownCenterUpgrade,
		TempleUpgrade,
		BuildingUpgrade,
		UnitUpgrade,
		UnitUnlock,
		GodUnlock,
		BattleShare,
		LeaderboardRank,
		PlayerRankUp,
		FeedQuest
	};

	/// <summary>
	/// Which fields are read depends on type: building for town center and building upgrades,
	/// protoUnitCardId for the unit cases, number for leaderboard rank, prompt and action for feed
	/// quests, and attackRecord and battleSum for battle shares.
	/// </summary>
	public struct SetupData
	{
		public ShareEventType type;
		public RTSBuilderObject building;
		public AttackRecord attackRecord;
		public ProtoId protoUnitCardId;
		public int number;
		public string action;
		public string prompt;
		public System.Action callback;
		public BattleSummary battleSum;
	}

	ShareDialog.SetupData _setup;

	/// <summary>
	/// Set when Setup found the loading screen showing; OnExitButtonClicked turns the screen back
	/// on.
	/// </summary>
	bool _reenableLoadingScreen;

	public override void Setup(object setupData, System.Action callback)
	{
		// The unboxing cast throws if setupData is not a ShareDialog.SetupData.
		_setup = (ShareDialog.SetupData)setupData;
		if (UIManager.Instance.LoadingScreen.isActiveAndEnabled)
		{
			_reenableLoadingScreen = true;
			UIManager.Instance.LoadingScreen.SetGameObjectActive(false);
			// With the loading screen hidden, the top builder overlay gets SupressFocus set.
			var topBuilder = UIManager.Instance.GetTopDialog<BuilderOverlay>();
			if (topBuilder != null)
			{
				topBuilder.SupressFocus = true;
			}
		}

		// Battle shares switch to the replay panel instead, so the general panel fades in only for
		// the other types.
		if (_setup.type != ShareEventType.BattleShare)
		{
			GeneralSharePanel.GetComponent<BFFadeIn>().Show();
		}

		switch (_setup.type)
		{
			case ShareEventType.TownCenterUpgrade:
				UIHelperExtensions.SetText(Title, (string)RTSData.LocStringFormat("{0} Reached Level {1}", new object[] { ((ProtoCardUX)_setup.building.RuntimeCardReference.CardProto.UxId.Proto).FriendlyName, _setup.building.ProtoBuilding.Stars }));
				break;
			case ShareEventType.PlayerRankUp:
				// The rank comes from the player's current XP rather than from a payload field.
				UIHelperExtensions.SetText(Title, (string)RTSData.LocStringFormat("You are now player rank {0}", new object[] { RTSData.LoadedData.GetPlayerRankForXp(Anvil.BuilderSim.PlayerXp).Level }));
				break;
			case ShareEventType.BattleShare:
				GeneralSharePanel.SetGameObjectActive(false);
				ReplaySharePanel.SetGameObjectActive(true);
				break;
			case ShareEventType.LeaderboardRank:
				UIHelperExtensions.SetText(Title, (string)RTSData.LocStringFormat("You are rank {0} on the leaderboard", new object[] { _setup.number }));
				Image.sprite = UIManager.GetUISpriteByName("BuildIcon_Barracks");
				break;
			case ShareEventType.BuildingUpgrade:
				UIHelperExtensions.SetText(Title, (string)RTSData.LocStringFormat("{0} Reached Level {1}", new object[] { ((ProtoCardUX)_setup.building.RuntimeCardReference.CardProto.UxId.Proto).FriendlyName, _setup.building.ProtoBuilding.Stars }));
				break;
			case ShareEventType.UnitUpgrade:
				var uinst = Anvil.BuilderSim.CardManager.GetFirstInstanceofProtoID(_setup.protoUnitCardId);
				UIHelperExtensions.SetText(Title, (string)RTSData.LocStringFormat("{0} Reached Level {1}", new object[] { uinst.ProtoUX.FriendlyName, uinst.Stars }));

				var ux1 = uinst.ProtoUX;
				if (ux1 != null)
				{
					Sprite icon = null;
					icon = UIManager.GetUISpriteByName(ux1.Icon);
					Image.sprite = icon;
					Image.gameObject.SetActive(true);
				}
				break;
			case ShareEventType.UnitUnlock:
				var uinst2 = Anvil.BuilderSim.CardManager.GetFirstInstanceofProtoID(_setup.protoUnitCardId);
				// The title name comes from the card proto's UX data, while the icon comes from
				// the first owned instance.
				UIHelperExtensions.SetText(Title, (string)RTSData.LocStringFormat("{0} Unlocked", new object[] { ((ProtoCardUX)((ProtoCard)_setup.protoUnitCardId.Proto).UxId.Proto).FriendlyName }));

				var ux = uinst2.ProtoUX;
				if (ux != null)
				{
					Sprite icon = null;
					icon = UIManager.GetUISpriteByName(ux.Icon);
					Image.sprite = icon;
					Image.gameObject.SetActive(true);
				}
				break;
			case ShareEventType.FeedQuest:
				UIHelperExtensions.SetText(Title, _setup.prompt);
				break;

		}
		// The icon frame is shown only if the Image holds a sprite at this point, whether set
		// above or already present.
		Image.transform.parent.gameObject.SetActive(Image.sprite != null);
		// This callback runs immediately, before any sharing happens; the payload callback runs
		// only from OnClickShare.
		if (callback != null)
		{
			callback();
		}
	}

	public void OnClickShare()
	{
		switch (_setup.type)
		{
			case ShareEventType.LeaderboardRank:
				FeedManagerUX.ShareLeaderboardRank(_setup.number, TextInput.text);
				break;
			case ShareEventType.PlayerRankUp:
				FeedManagerUX.ShareRankUp(RTSData.LoadedData.GetPlayerRankForXp(Anvil.BuilderSim.PlayerXp).Level, TextInput.text);
				break;
			case ShareEventType.BattleShare:
				// A replay share goes through the builder command pipeline and is skipped silently
				// if the command cannot execute; stats are logged only when a battle summary is
				// present.
				var com = new ShareReplayCommand(_setup.attackRecord.RecordId);
				if (com.CanExecute(Anvil.BuilderSim))
				{
					Anvil.UxManager.ProcessBuilderCommand(com);
				}
				if(_setup.battleSum != null)
				{
					StatsTracking.LogBFEShareReplay(_setup.battleSum);
				}
				break;
			case ShareEventType.UnitUpgrade:
				FeedManagerUX.ShareUnitUpgrade(Anvil.BuilderSim, _setup.protoUnitCardId, TextInput.text);
				break;
			case ShareEventType.UnitUnlock:
				// Unlocks are posted through the same call as unit upgrades.
				FeedManagerUX.ShareUnitUpgrade(Anvil.BuilderSim, _setup.protoUnitCardId, TextInput.text);
				break;
			case ShareEventType.FeedQuest:
				FeedManagerUX.ShareFeedQuest(_setup.action, TextInput.text);
				break;

		}
		// Types without a case here, such as building upgrades, post nothing but still close the
		// dialog and run the callback.
		OnExitButtonClicked();
		if (_setup.callback != null)
		{
			_setup.callback();
		}
	}

	public override void OnExitButtonClicked()
	{
		base.OnExitButtonClicked();
		if (_reenableLoadingScreen)
        {
			UIManager.Instance.LoadingScreen.SetGameObjectActive(true);
		}
	}

	public override void Cleanup()
	{
		base.Cleanup();
	}

	public override void Hide()
	{
		if (_needToReactivateBuilderOverlay)
		{
			Anvil.ActiveUX.OverlayDialog.gameObject.SetActive(true);
		}
		base.Hide();
	}

	public override void OnFocused()
	{
		base.OnFocused();

		// The overlay is hidden only when its alpha is nonzero and it is active in the hierarchy;
		// otherwise the flag keeps its value.
		if (Anvil.ActiveUX.OverlayDialog.GetComponent<CanvasGroup>().alpha != 0 && Anvil.ActiveUX.OverlayDialog.gameObject.activeInHierarchy)
		{
			Anvil.ActiveUX.OverlayDialog.gameObject.SetActive(false);
			_needToReactivateBuilderOverlay = true;
		}
	}
}
