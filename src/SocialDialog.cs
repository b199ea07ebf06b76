/*
 * Runs a tabbed social dialog that switches among the home feed, friends, guild, guild portal,
 * mail, battle log, daily rewards and options panels. Setup stores a SetupState and wires the tab
 * buttons to SwitchTab. SwitchTab fills the chosen panel and records CurrentTab, and OnFocused
 * applies the stored tab once before dropping the state. Each scroll panel gets a
 * SetupObjectFunction that reads rows by index from a backing list (_feedMessages, _socialList,
 * _guildMembers, _mailMessages, _currentBattleLogs and others), so that list must be replaced
 * before SetupObjects runs. HandleUXEvent rebuilds a panel when manager events arrive, mostly only
 * while its tab is current, and mail uses _mailPopulated as a cursor into the mailbox list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EVVONEX.UX.RTS;
using UnityEngine.Events;
using TMPro;
using UnityEngine.EventSystems;
using System.Text.RegularExpressions;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Anvil;
using EVVONEX.Session;
using EVVONEX.UX;
using EVVONEX.Server;
using EVVONEX.Core;

public class SocialDialog : DialogBaseWithListener
{
	/// <summary>
	/// Tabs the dialog can show. None is set by the GuildChanged handler so that the
	/// SwitchTab(Tab.Guild) after it is not skipped by the same-tab early return. Profile and
	/// Leaderboard have no case in SwitchTab.
	/// </summary>
	public enum Tab
	{
		Profile,
		Options,
		Friends,
		Guild,
		GuildPortal,
		Mail,
		Leaderboard,
		Log,
		Rewards,
		Home,
		None,
	}

	/// <summary>
	/// Arguments for Setup: the tab to open first, which battle-log side to select when opening
	/// Log, and an optional user to start a mail draft to when Tab is Mail.
	/// </summary>
	public class SetupState
	{
		/// <summary>
		/// Default for a SetupState built without a tab; Setup uses Home instead when it receives
		/// something that is not a SetupState.
		/// </summary>
		public Tab Tab = Tab.Leaderboard;
		public bool BattleLogAttacks = false;
		public UserInfo User;
	}

	/// <summary>
	/// Modes of the mail reader's button area; SetMailButtonStates maps each mode to which buttons
	/// show and which handlers they call.
	/// </summary>
	private enum MailButtonStates
	{
		Reading,
		Replying,
		Sending,
		GuildInvite,
		Reward,
		Clear,
	}

	[Header("Home")]
	public CyclingImages CoverFlow;

	public BFScrollPanel Feed;

	public VerticalLayoutGroup FeedLayout;

	/// <summary>
	/// Backing list for Feed's row callback. PopulateMainFeed rebuilds it as a copy of the
	/// manager's big feed, with local quest items placed in front.
	/// </summary>
	private List<FeedMessage> _feedMessages;

	public GameObject GiftPanel;

	public GameObject MainPanel;

	public NotificationPip ShopPip;

	public BFButton GiftButton;

	public GameObject GiftLockImage;

	public BFButton LeaderboardButton;

	public GameObject LeaderboardLock;

	public BFButton BattleLogButton;

	public GameObject BattleLogLock;

	[Header("Tabs")]
	public BFTabButton FriendsTab;

	public BFTabButton GuildTab;

	public BFTabButton MailTab;

	public BFTabButton RewardsTab;

	public BFTabButton HomeTab;

	public BFTabButton OptionsTab;

	public GameObject DailyRewardsPip;

	/// <summary>
	/// Indexes into _audioSettings for the current music and effects volumes. SetupOptions derives
	/// them from the audio manager, and the options buttons step them by one.
	/// </summary>
	private int _currentMusicVolume = 0;
	private int _currentSFXVolume = 0;

	/// <summary>
	/// Label text for each volume value, looked up by the exact float stored in _audioSettings, so
	/// every volume there needs a matching key here.
	/// </summary>
	private Dictionary<float, EVVONEX.Core.Localization.LocalizedString> audioLabelMap = new Dictionary<float, EVVONEX.Core.Localization.LocalizedString>
	{
		{ 0, BuiltInStrings.Instance.OFF },
		{ 1, BuiltInStrings.Instance.HIGH },
		{ 0.5f, BuiltInStrings.Instance.MED },
		{ 0.25f, BuiltInStrings.Instance.LOW },
	};
	private struct AudioObj
	{
		public float Volume;
	}
	/// <summary>
	/// Cycle order for the volume buttons: off, high, medium, low, then back to off. Stepping from
	/// index 3 gives 4, which SetAudioLevel wraps to 0.
	/// </summary>
	private static readonly List<AudioObj> _audioSettings = new List<AudioObj>
	{
		new AudioObj { Volume = 0f },
		new AudioObj { Volume = 1f },
		new AudioObj { Volume = 0.5f },
		new AudioObj { Volume = 0.25f },
	};

	[Header("Guild")]
	public GameObject GuildPanel;

	public BFTabButton GuildInfoTab;

	public BFTabButton GuildRosterTab;

	public GameObject GuildInfoPanel;

	public GameObject NotInGuildGuildLabel;

	public BFScrollPanel GuildFeedScrollPanel;

	public BFScrollPanel GuildRosterScrollPanel;

	public RectTransform GuildRectTransform;

	public RectTransform GuildRosterRectTransform;

	public BFFader GuildRosterFeedFader;

	public TextMeshProUGUI GuildName;

	public TextMeshProUGUI GuildLeader;

	public TextMeshProUGUI GuildTotalMembers;

	public TextMeshProUGUI GuildMotto;

	public TextMeshProUGUI GuildMOTD;

	public TextMeshProUGUI GuildStatus;

	public BFButton LeaveGuildButton;

	public TextMeshProUGUI GuildPublicLabel;

    /// <summary>
    /// SetupGuildInfo deactivates the first array for officers and the second for standard members.
    /// </summary>
    public GameObject[] ButtonsUnavailableToOfficers;
    public GameObject[] ButtonsUnavailableToStandardMembers;

    /// <summary>
    /// Search box read by OnSearchUsersClick and cleared by CancelUserSearch when the current tab
    /// is not Friends. It is separate from GuildSearchInputField, which feeds the guild search in
    /// the portal.
    /// </summary>
    public TMP_InputField GuildSearchInput;

	[Header("Guild Portal")]
	public GameObject GuildPortalPanel;

	public BFScrollPanel GuildListScrollPanel;

	public TMP_InputField GuildSearchInputField;

	[Header("Friends")]
	public RectTransform ScreenRectTransform;

	public BFScrollPanel FriendScrollPanel;

	public RectTransform FriendRectTransform;

	public BFFader FriendFeedFader;

	public BFScrollPanel ConnectionsFeedScrollPanel;

	public TMP_InputField UserSearchInput;

	public GameObject UserSearchCancelButton;

	public NotificationPip FriendsPip;

	[Header("Mail")]
	public Transform MailContainer;

	public BFScrollPanel MailScrollPanel;

	public TextMeshProUGUI MailFromName;

	public TextMeshProUGUI MailTime;

	public TextMeshProUGUI MailDate;

	public GameObject MailBodyScrollPanel;

	public TextMeshProUGUI MailBody;

	public BFButton SingleButton;

	public TextMeshProUGUI SingleButtonText;

	public GameObject ConfirmCancelButtons;

	public TextMeshProUGUI ConfirmButtonText;

	public BFButton ConfirmButton;

	public TextMeshProUGUI CancelButtonText;

	public BFButton MailCancelButton;

	public TMP_InputField MailReplyBody;

	public NotificationPip MailPip;

	public Transform MailGiftContainer;

	public GameObject NoMailLabel;

	public GameObject MailDivider;

	public GameObject MailGiftPrefab;

	public GameObject MailSubjectPanel;

	public GameObject MailSubjectEditIcon;

	public TMP_InputField MailSubjectInput;

	[Header("Options")]
	public GameObject OptionsPanel;

	public TextMeshProUGUI IDLabel;

	public TextMeshProUGUI ClientLabel;

	public TextMeshProUGUI SoundFXLabel;

	public TextMeshProUGUI MusicLabel;

	public TextMeshProUGUI CopyRightLabel;

	[Header("PvP")]
	public GameObject PvPLogPanel;
	public TextMeshProUGUI PvPAttacksWon;
	public TextMeshProUGUI PvPAttacksLost;
	public TextMeshProUGUI PvPDefenseWon;
	public TextMeshProUGUI PvPDefenseLost;
	public BFScrollPanel PvPLogsScrollPanel;
	public NotificationPip AttackedPip;
	public BFTabButton AttacksTab;
	public BFTabButton DefendsTab;
    public Image PVPImage;

    [Header("Daily Rewards")]
    public GameObject RewardIconSquarePrefab;
    public GameObject ClaimFX;
    public Transform[] RewardsPanels;

    /// <summary>
    /// Message shown in the mail reader, or a draft that holds only a recipient BFID while
    /// composing. Null means nothing is open, and UpdateMail then opens the first message.
    /// </summary>
    public MailMessage CurrentMailMessage;

	/// <summary>
	/// Tab last applied by SwitchTab. SwitchTab returns early when asked for this same tab, so
	/// handlers set it to None or another value to force a rebuild.
	/// </summary>
	public Tab CurrentTab;
	/// <summary>
	/// Consumed once by OnFocused and then cleared. SwitchTab also reads it for the Log side, and
	/// GetDialogTargetName reads it when CurrentTab is None.
	/// </summary>
	private SetupState _setupState;

	/// <summary>
	/// Button of the active tab. SwitchTab clicks it to show its panel and deselects it when moving
	/// to the portal or log views.
	/// </summary>
	private BFTabButton _currentTabButton;
	/// <summary>
	/// Cursor into the mailbox's MessageList. UpdateMail copies entries from this index onward into
	/// _mailMessages and advances it, and each mail deletion moves it back by one.
	/// </summary>
	private int _mailPopulated = 0;

	private List<QuestInstance> _quests;
	private List<Guild> _guildSearch;
	/// <summary>
	/// Snapshots of the manager's guild and friend feeds, indexed by the scroll panels' row
	/// callbacks. Each populate call replaces them with a fresh list.
	/// </summary>
	private List<FeedMessage> GuildFeed = new List<FeedMessage>();
	private List<FeedMessage> ConnectionsFeed = new List<FeedMessage>();
	private List<AttackRecord> _currentBattleLogs;
	private List<ProtoRandomTable> MonthOfRewards;
	/// <summary>
	/// Side of the battle log shown last (true for attacks). It is reused when the Log tab opens
	/// without a setup state asking for Log.
	/// </summary>
	private bool _battleLogAttacks;
	private List<MailMessage> _mailMessages = new List<MailMessage>();
	private List<Friend> _socialList = new List<Friend>();
	private List<Guild.GuildMember> _guildMembers = new List<Guild.GuildMember>();
	/// <summary>
	/// Cleared whenever the Friends or Guild tab is rebuilt.
	/// </summary>
	private Dictionary<long, bool> _selectedSocialPlayers = new Dictionary<long, bool>();
	/// <summary>
	/// Copied from globals in Setup; SetupOptions shows the language button only when it is true.
	/// </summary>
	private bool _canChangeGameLanguage;

	/// <summary>
	/// Builds a SetupState from a tab name string. Enum.Parse throws unless type names a Tab member
	/// exactly, such as "Mail".
	/// </summary>
	public override void SetupFromData(string type, string data, Action callback)
	{
		Setup(new SetupState
		{
			Tab = (Tab)Enum.Parse(typeof(Tab), type),
		}, callback);
	}

	/// <summary>
	/// Resets all tab selections, wires tab buttons and pips, and installs the home feed row
	/// callback before handing off to the base setup. The actual tab switch waits for OnFocused.
	/// </summary>
	public override void Setup(object state, Action callback)
	{
		_setupState = state as SetupState;
		// The as-cast already yields null for other types, and this check replaces that null with
		// a Home request.
		if (!(state is SetupState))
		{
			_setupState = new SetupState
			{
				Tab = Tab.Home,
			};
		}

		// Starts with no tab selected; SwitchTab selects one by clicking its button when the
		// dialog is focused.
		FriendsTab.SetSelected(false);
		GuildTab.SetSelected(false);
		MailTab.SetSelected(false);
		RewardsTab.SetSelected(false);
		GuildInfoTab.SetSelected(false);
		HomeTab.SetSelected(false);
		OptionsTab.SetSelected(false);

		// Each tab click routes through SwitchTab. GuildInfoTab only shows the roster/feed fader,
		// and the PvP side tabs rebuild the battle log for their side.
		FriendsTab.TabSelected += () => SwitchTab(Tab.Friends);
		GuildTab.TabSelected += () => SwitchTab(Tab.Guild);
		MailTab.TabSelected += () => SwitchTab(Tab.Mail);
		RewardsTab.TabSelected += () => SwitchTab(Tab.Rewards);
		GuildInfoTab.TabSelected += ShowGuildInfo;
		HomeTab.TabSelected += () => SwitchTab(Tab.Home);
		OptionsTab.TabSelected += () => SwitchTab(Tab.Options);
		AttacksTab.TabSelected += () => SetupPvP(true);
		DefendsTab.TabSelected += () => SetupPvP(false);

		// The mail and friend pips subscribe to live counters. The shop count is a one-time value
		// that OnFocused refreshes again.
		MailPip.Subscribe<int>(MailManagerUX.Mailbox.UnreadInInbox);
		FriendsPip.Subscribe<int>(FriendManagerUX.Instance.PendingFriendRequestCount);
		ShopPip.UpdateNotification(Anvil.BuilderSim.GetPippedShopItemCount());

		// Counts defense records the player has not viewed yet. SetupPvP later marks them viewed
		// and zeroes this pip.
		var battleLogs = Anvil.BuilderSim.AttackRecordManager.AttackRecords.Values;
		var pipCount = 0;
		foreach (AttackRecord record in battleLogs)
		{
			if (record.IsDefenseRecord(Anvil.BuilderSim.Player.BFID) && !record.Viewed)
			{
				pipCount++;
			}
		}
		AttackedPip.UpdateNotification(pipCount);

		// Without a guild, the Guild tab's panel becomes the portal, so clicking the tab opens the
		// guild list. The GuildChanged handler points it back when membership changes.
		if (GuildManagerUX.Instance.CurrentGuild == null)
		{
			GuildTab.TabPanel = GuildPortalPanel;
		}

		// Row callback for the home feed. Because i indexes _feedMessages, that list must be set
		// before Feed.SetupObjects. A row's action pushes a fresh SocialDialog on Home and then
		// calls PopLoadScreen(0.5f).
		Feed.SetupObjectFunction = (i, t) =>
		{
			GameFeedElement feedElement = t.GetComponent<GameFeedElement>();
			if (feedElement == null)
			{
				return;
			}

			feedElement.Setup(_feedMessages[i], () =>
			{
				UIManager.Instance.DialogNameToPopLoadScreen = "SocialDialog";
				UIManager.Instance.PushDialog<SocialDialog>(new SocialDialog.SetupState { Tab = Tab.Home },
					(dialog) => UIManager.Instance.PopLoadScreen(0.5f));
			});
		};

		_canChangeGameLanguage = RTSData.ProtoGlobals.CanChangeGameLanguage;

		// The active UX is captured now with an explicit cast, which throws if it is another
		// non-null type. On close, a pending first-upgrade glow on the builder overlay is turned
		// off and the town respawn runs.
		var mBuildMode = (RTSBuildModeUX)Anvil.ActiveUX;
		OnCloseAction = delegate
		{
			var builderOverlay = UIManager.Instance.GetTopDialog<BuilderOverlay>();
			if (builderOverlay != null && builderOverlay.firstUpgradeGlow)
			{
				builderOverlay.firstUpgradeGlow = false;
				mBuildMode.SetTownRespawn();
			}
		};

		// Base setup runs last, after the handlers and callbacks are in place.
		base.Setup(state, callback);
	}

	public override void Show()
	{
		FeedManagerUX.Instance.Update();
		GuildManagerUX.Instance.Update(true);
		FriendManagerUX.Instance.Update();
		MailManagerUX.Update();

		// Banners are built only while the container has no children, so later shows reuse them.
		if (CoverFlow.ImagesContainer.childCount == 0)
		{
			CoverFlow.SetupBanners();
		}
		base.Show();
	}

	/// <summary>
	/// Copies the manager's feed, then prepends one local item for each local feed type whose
	/// ShowOnQuest quest is active; types without ShowOnQuest are skipped. Each match is inserted
	/// at index 0, so matched types end up in reverse list order: types A then B give [B, A,
	/// feed...].
	/// </summary>
	private void PopulateMainFeed()
	{
		var feedMessages = FeedManagerUX.Instance.mBigFeedMessages;
		// GetRange over the whole list yields a new list, so the inserts below leave the manager's
		// list unchanged.
		_feedMessages = new List<FeedMessage>(feedMessages.GetRange(0, feedMessages.Count));

		for (int i = 0; i < ProtoFeedType.LocalFeedItemTypes.Count; i++)
		{
			ProtoFeedType proto = ProtoFeedType.LocalFeedItemTypes[i].Proto as ProtoFeedType;
			if (proto.ShowOnQuest.IsNotNull)
			{
				if (!Anvil.BuilderSim.QuestManager.IsQuestActive(proto.ShowOnQuest))
				{
					continue;
				}
			}
			else
			{
				continue;
			}
			// Local items use -1 and empty strings for the server fields and carry the feed type's
			// proto.
			_feedMessages.Insert(0, new FeedMessage(-1, string.Empty, string.Empty, "localFeedItem", 0, proto));
		}

		// The gift panel is shown only while unclaimed gifts exist.
		GiftPanel.SetActive(GiftManagerUX.Instance.UnclaimedGiftCount > 0);

		// The layout rebuild and row setup wait one frame's delta. The guard skips the work if the
		// dialog or its feed objects were destroyed in between, because Unity's == reports
		// destroyed objects as null.
		LeanTween.delayedCall(Time.deltaTime, () =>
		{
			if (this == null || FeedLayout == null || FeedLayout.transform == null || Feed == null)
			{
				return;
			}
			LayoutRebuilder.ForceRebuildLayoutImmediate(FeedLayout.transform as RectTransform);
			Feed.SetupObjects(_feedMessages);
		});
	}

	public void OnGiftsClicked()
	{
		UIManager.Instance.GetTopDialog<BuilderOverlay>().SupressFocus = true;
		UIManager.Instance.PopDialog(this);
		UIManager.Instance.PushDialog<GiftHubDialog>();
	}

	public override void Cleanup()
	{
		base.Cleanup();
		RTSBaseModeUX.UseRoomAmbientSounds = false;
	}

	/// <summary>
	/// Fills the requested tab's panel and records it in CurrentTab. For most tabs it clicks the
	/// tab's button so the tab group shows its panel, and it finally sets the options, log, portal
	/// and guild panel flags directly. Asking for the current tab does nothing. With playSound
	/// false, the button's sound is set to None for the click and restored afterwards.
	/// </summary>
	public void SwitchTab(Tab tab, bool playSound = true)
	{
		if (CurrentTab == tab)
		{
			return;
		}

		switch (tab)
		{
			case Tab.Home:
				_currentTabButton = HomeTab;
				PopulateMainFeed();

				// A GuildID of -1 is treated as no guild, so gifting stays locked with a tooltip
				// about joining a guild.
				if (Anvil.BuilderSim.Player.GuildID == -1)
				{
					GiftButton.SetAvailable(false, null, RTSData.LoadedData.GetLocString("Gifts Locked"), RTSData.LoadedData.GetLocString("Join a guild to unlock Gifting"));
                    GiftLockImage.SetGameObjectActive(true);
                }
				else
				{
					GiftButton.SetAvailable(true);
                    GiftLockImage.SetGameObjectActive(false);
                }

                var bldrSim = (RTSBuilderSim) Anvil.BuilderSim;
                var unlockPVP = false;
                // PvP counts as unlocked when no unlock quest is configured, when that quest is
                // complete, or while the first-time tutorial is still incomplete. Only a finished
                // tutorial with the quest still open locks the leaderboard and battle log buttons,
                // and only then is protoQuest's description read.
                var protoQuest = RTSData.ProtoGlobals.PvpUnlockQuestId.Proto as ProtoQuest;
                if (protoQuest == null || bldrSim.QuestManager.IsQuestCompleted(protoQuest.Id) || bldrSim.QuestManager.IsFTUEComplete == false)
                {
                    unlockPVP = true;
                }
                if (!unlockPVP)
                {
                    LeaderboardButton.SetAvailable(false, null, RTSData.LocString("Locked!"), RTSData.LocStringFormat("unlock_pvp", protoQuest.QuestDetails.Description));
                    BattleLogButton.SetAvailable(false, null, RTSData.LocString("Locked!"), RTSData.LocStringFormat("unlock_pvp", protoQuest.QuestDetails.Description));
                    BattleLogLock.SetGameObjectActive(true);
                    LeaderboardLock.SetGameObjectActive(true);
                }
                else
                {
                    LeaderboardButton.SetAvailable(true);
                    BattleLogButton.SetAvailable(true);
                    BattleLogLock.SetGameObjectActive(false);
                    LeaderboardLock.SetGameObjectActive(false);
                }
                break;
			case Tab.Options:
				_currentTabButton = OptionsTab;
				SetupOptions();
				break;
			case Tab.Friends:
				// The friend list and the connections feed are rebuilt each time the Friends tab
				// is entered.
				_currentTabButton = FriendsTab;
				SetupFriends();
				_selectedSocialPlayers.Clear();
				PopulateConnections();
				break;
			case Tab.Guild:
				// Without a guild, the Guild tab shows the portal: the old tab button is
				// deselected and a guild search runs. With a guild, the tab's panel is pointed
				// back at GuildPanel, and the info, feed and roster are rebuilt.
				if (GuildManagerUX.Instance.CurrentGuild == null)
				{
					if (_currentTabButton != null)
					{
						_currentTabButton.SetSelected(false);
					}
					SetupGuildPortal();
					GuildPortalPanel.SetActive(true);
					GuildPanel.SetActive(false);
				}
				else
				{
					GuildTab.TabPanel = GuildPanel;
					SetupGuildInfo(true);
					PopulateGuildFeed();
					_selectedSocialPlayers.Clear();
					SetupGuildRoster();
					GuildRosterTab.SetSelected(false);
					GuildPanel.SetActive(true);
				}
				// Both branches leave GuildTab as the active button, so the later click shows
				// whichever panel TabPanel now names.
				_currentTabButton = GuildTab;
				break;
			// The portal has no tab button of its own, so GuildTab is selected by hand here; the
			// generic button click below is skipped for this tab.
			case Tab.GuildPortal:
				if (_currentTabButton != null)
				{
					_currentTabButton.SetSelected(false);
				}
				SetupGuildPortal();
				GuildPortalPanel.SetActive(true);

				_currentTabButton = GuildTab;
				_currentTabButton.SetSelected(true);
				break;
			case Tab.Mail:
				_currentTabButton = MailTab;
				// The row callback is installed before UpdateMail, which returns without work
				// while the callback is missing.
				SetupMailScrollPanel();
				UpdateMail();
				break;
			case Tab.Log:
				if (_currentTabButton != null)
				{
					_currentTabButton.SetSelected(false);
				}
				PvPLogPanel.SetActive(true);

				// When the dialog was opened straight to Log, the setup state picks which side
				// button is selected. Otherwise SetupPvP rebuilds the side shown last.
				if (_setupState != null && _setupState.Tab == Tab.Log)
				{
					AttacksTab.SetSelected(_setupState.BattleLogAttacks);
					DefendsTab.SetSelected(!_setupState.BattleLogAttacks);
				}
				else
				{
					SetupPvP(_battleLogAttacks);
				}
				break;
			case Tab.Rewards:
				_currentTabButton = RewardsTab;
				SetupRewards();
				break;
		}

		CurrentTab = tab;

		// Leaderboard, portal, options and log get no button click. The other tabs click
		// _currentTabButton as if tapped, which relies on a case above having set it.
		if (tab != Tab.Leaderboard && tab != Tab.GuildPortal && tab != Tab.Options && tab != Tab.Log)
		{
			var sound = _currentTabButton.ButtonSound;
			if (!playSound)
			{
				_currentTabButton.ButtonSound = BFButton.ButtonTypes.None;
			}
			_currentTabButton.OnPointerClick(null);

			if (!playSound)
			{
				_currentTabButton.ButtonSound = sound;
			}

			// While in a guild, the portal is hidden after any tabbed switch.
			if (GuildManagerUX.Instance.CurrentGuild != null)
			{
				GuildPortalPanel.SetActive(false);
			}
		}

		// These flags are set for every tab. The portal shows for GuildPortal, or for Guild
		// without a guild, and GuildPanel shows only for Guild with a guild.
		OptionsPanel.SetActive(tab == Tab.Options);
		PvPLogPanel.SetActive(tab == Tab.Log);

		GuildPortalPanel.SetActive((tab == Tab.GuildPortal) || (tab == Tab.Guild && GuildManagerUX.Instance.CurrentGuild == null));
		GuildPanel.SetActive(tab == Tab.Guild && GuildManagerUX.Instance.CurrentGuild != null);
	}

	/// <summary>
	/// The first focus after Setup applies the requested tab without sound and, for Mail with a
	/// user given, opens a draft to that user; the state is then dropped so later focuses keep the
	/// current tab. Every focus also refreshes the visible tab, advances the reward calendar when
	/// due, updates pips, and asks for a player name once the tutorial is done and the name is
	/// empty.
	/// </summary>
	public override void OnFocused()
	{
		base.OnFocused();

		if (_setupState != null)
		{
			SwitchTab(_setupState.Tab, false);

			// A User whose BFID is -1 does not open a draft.
			if (CurrentTab == Tab.Mail && _setupState.User != null && _setupState.User.BFID != -1)
			{
				OnMailClickOpenForNew(_setupState.User);
			}
			_setupState = null;
		}

		switch (CurrentTab)
		{
			case Tab.Friends:
				ConnectionsFeedScrollPanel.Refresh(resetContent: false);
				break;
			case Tab.Guild:
				GuildFeedScrollPanel.Refresh(resetContent: false);
				SetupGuildInfo();
				SetupGuildRoster();
				break;
			case Tab.Home:
				SwitchTab(Tab.Home);
				// Viewing Home clears the manager's new-feed-items flag.
				FeedManagerUX.Instance.NewFeedItems = false;
				break;
		}

		// The month-advance command is checked with CanExecute before it is sent, and it is sent
		// without a completion callback.
		if (Anvil.BuilderSim.IsCalendarReadyToAdvanceToNextMonth())
		{
			var result = new AdvanceCalendarToNextMonthCommand();
			if (result.CanExecute(Anvil.BuilderSim))
			{
				Anvil.UxManager.ProcessBuilderCommand(result, null);
			}
		}

		DailyRewardsPip.gameObject.SetActive(Anvil.BuilderSim.IsCalendarRewardReady());
		ShopPip.UpdateNotification(Anvil.BuilderSim.GetPippedShopItemCount());

		// The name dialog opens with forceNameChange only when none is already on the stack, so
		// repeated focuses do not stack copies.
		if (Anvil.BuilderSim.QuestManager.IsFTUEComplete && string.IsNullOrEmpty(Anvil.BuilderSim.Player.RawName) && !UIManager.Instance.IsDialogOnStack<AccountDialog>())
		{
			UIManager.Instance.PushDialog<AccountDialog>(
				new AccountDialog.SetupState
				{
					title = "Set Name",
					forceNameChange = true
				});
		}
	}

	/// <summary>
	/// Routes manager events to the panel they affect. Most are ignored unless their tab is
	/// current, while main-feed updates always rebuild the home feed and guild changes always
	/// switch to the Guild tab.
	/// </summary>
	protected override void HandleUXEvent(RTSBaseModeUX.RTSUXEvent uxEvent)
	{
		base.HandleUXEvent(uxEvent);

		switch (uxEvent.Type)
		{
			case RTSBaseModeUX.RTSUXEventType.MailUpdated:
				if (CurrentTab == Tab.Mail)
				{
					UpdateMail();
				}
				break;
			case RTSBaseModeUX.RTSUXEventType.MainFeedUpdated:
				PopulateMainFeed();
				FeedManagerUX.Instance.NewFeedItems = false;
				break;
			case RTSBaseModeUX.RTSUXEventType.ConnectionsUpdated:
				if (CurrentTab == Tab.Friends)
				{
					SetupFriends();
					PopulateConnections();
				}
				break;
			case RTSBaseModeUX.RTSUXEventType.GuildFeedUpdated:
				if (CurrentTab == Tab.Guild)
				{
					PopulateGuildFeed();
				}
				break;
			case RTSBaseModeUX.RTSUXEventType.GuildInfoUpdated:
			// Info and roster-change events both refresh only the info text and the role-based
			// buttons.
			case RTSBaseModeUX.RTSUXEventType.GuildRosterChanged:
				if (CurrentTab == Tab.Guild)
				{
					SetupGuildInfo();
				}

				break;
			case RTSBaseModeUX.RTSUXEventType.GuildChanged:
				// CurrentTab is set to None so the following SwitchTab(Guild) is not skipped even
				// when Guild is already showing. The tab panel is repointed first to match the new
				// membership.
				CurrentTab = Tab.None;
				GuildTab.TabPanel = GuildManagerUX.Instance.CurrentGuild != null ? GuildPanel : GuildPortalPanel;
				SwitchTab(Tab.Guild);
				break;
		}
	}

	/// <summary>
	/// Merges friends, pending requests and suggestions, sorts them into that group order, and
	/// hands the list to PopulateFriends. The row callback is installed once and reads _socialList
	/// at the moment each row is drawn.
	/// </summary>
	private void SetupFriends()
	{
		if (FriendScrollPanel.SetupObjectFunction == null)
		{
			FriendScrollPanel.SetupObjectFunction = (i, t) =>
			{
				FriendItem friendItem = t.GetComponent<FriendItem>();
				if (friendItem == null)
				{
					return;
				}

				friendItem.Setup(_socialList[i]);
			};
		}

		List<Friend> socialList = new List<Friend>();
		socialList.AddRange(FriendManagerUX.Instance.Friends);
		socialList.AddRange(FriendManagerUX.Instance.PendingFriendRequests);
		socialList.AddRange(FriendManagerUX.Instance.SuggestedToFriend);
		// Sort order is friends first, then pending, then suggested, with each group ordered by
		// Name.CompareTo.
		socialList.Sort(delegate (Friend a, Friend b)
		{
			if (a.IsFriend)
			{
				if (b.IsFriend)
				{
					return a.Name.CompareTo(b.Name);
				}
				return -1;
			}

			if (a.IsPending)
			{
				if (b.IsPending)
				{
					return a.Name.CompareTo(b.Name);
				}

				if (b.IsFriend)
				{
					return 1;
				}
				return -1;
			}

			if (a.Suggested)
			{
				if (b.Suggested)
				{
					return a.Name.CompareTo(b.Name);
				}
				return 1;
			}
			return 0;
		});

		PopulateFriends(socialList);
	}

	/// <summary>
	/// Counts the leading friend and pending entries of an already sorted list to place category
	/// headers. With 3 friends and 2 pending, headers sit at 0 (Friends), 3 (Pending Requests) and
	/// 5 (Suggested). Counting stops at the first entry that is neither, and the Suggested header
	/// is always added. Search results pass showCategories false and show no headers.
	/// </summary>
	private void PopulateFriends(List<Friend> socialList, bool showCategories = true)
	{
		// Returns early if the dialog or panel has been destroyed, which Unity's == reports as
		// null.
		if (this == null || gameObject == null || transform == null || FriendScrollPanel == null)
		{
			return;
		}

		_socialList = socialList;

		var numFriends = 0;
		var numPending = 0;
		for (int i = 0; i < _socialList.Count; i++)
		{
			if (_socialList[i].IsFriend)
			{
				numFriends++;
				continue;
			}
			else if (socialList[i].IsPending)
			{
				numPending++;
				continue;
			}
			break;
		}

		List<BFScrollPanel.Category> categories = new List<BFScrollPanel.Category>();
		if (numFriends > 0)
		{
			categories.Add(new BFScrollPanel.Category { Index = 0, Name = "Friends" });
		}
		if (numPending > 0)
		{
			categories.Add(new BFScrollPanel.Category { Index = numFriends, Name = "Pending Requests" });
		}
		categories.Add(new BFScrollPanel.Category { Index = numFriends + numPending, Name = "Suggested" });

		FriendScrollPanel.SetupObjects(_socialList, showCategories ? categories : null);
	}
	/// <summary>
	/// Reads the Friends search box on the Friends tab and the guild box on any other tab. Empty
	/// input sends no request, yet the cancel button is still shown.
	/// </summary>
	public void OnSearchUsersClick()
	{
		string input = string.Empty;
		if (CurrentTab == Tab.Friends)
		{
			input = UserSearchInput.text;
		}
		else
		{
			input = GuildSearchInput.text;
		}

		// Input made only of digits, e.g. "12345", is parsed as a BFID; anything else is looked up
		// as a user name. The pattern also matches an empty string, which the inner check stops.
		if (Regex.IsMatch(input, "^[0-9]*$"))
		{
			if (!string.IsNullOrEmpty(input))
			{
				UIManager.Instance.ShowConnectingPopup();
				Anvil.Session.GetUserInfoByBFID(long.Parse(input), SetupSearchResult);
			}
		}
		else
		{
			if (!string.IsNullOrEmpty(input))
			{
				UIManager.Instance.ShowConnectingPopup();
				Anvil.Session.GetUserInfoByUserName(input, SetupSearchResult);
			}
		}
		UserSearchCancelButton.SetActive(true);
	}

	/// <summary>
	/// Clears both search boxes and restores the full friend list or guild roster, depending on the
	/// tab.
	/// </summary>
	public void CancelUserSearch()
	{
		UserSearchCancelButton.SetActive(false);
		UserSearchInput.text = string.Empty;
		GuildSearchInput.text = string.Empty;
		if (CurrentTab == Tab.Friends)
		{
			SetupFriends();
		}
		else
		{
			SetupGuildRoster();
		}
	}

	/// <summary>
	/// Response callback for user searches. An error, null data or an empty list shows a not-found
	/// message. Otherwise each entry is parsed into a Friend; on the Guild tab the roster panel
	/// shows these results, and on other tabs they go through PopulateFriends without headers.
	/// </summary>
	private void SetupSearchResult(Response res)
	{
		UIManager.Instance.HideConnectingPopup();
		if (res == null || res.IsError || res.Data == null || ((List<object>)res.Data).Count <= 0)
		{
			UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("unable_to_find"), RTSData.LocString("unable_to_find_player"));
			return;
		}
		else
        {
            List<object> data = (List<object>)res.Data;
            List<Friend> found = new List<Friend>();
            for (int i = 0; i < data.Count; i++)
            {
                found.Add(FriendManagerUX.Instance.ParseFriendFromServer(data[i]));
            }

            if (CurrentTab == Tab.Guild)
            {
                // This callback captures found and replaces the member callback. SetupGuildRoster
                // reinstalls the member callback when the search is cancelled.
                GuildRosterScrollPanel.SetupObjectFunction = (i, transform) =>
                {
                    FriendItem item = transform.GetComponent<FriendItem>();
                    if (item == null)
                    {
                        return;
                    }
                    item.Setup(found[i]);
                };
                GuildRosterScrollPanel.SetupObjects(found);
            }
            else
            {
                PopulateFriends(found, false);
            }
        }
	}

	/// <summary>
	/// Rebuilds ConnectionsFeed as a fresh copy of the manager's friend feed before handing it to
	/// the panel, whose callback reads it by index.
	/// </summary>
	private void PopulateConnections()
	{
		ConnectionsFeed = new List<FeedMessage>();
		SetupConnectionsScrollPanel();
		for (int i = 0; i < FeedManagerUX.Instance.mFriendFeedMessages.Count; i++)
		{
			ConnectionsFeed.Add(FeedManagerUX.Instance.mFriendFeedMessages[i]);
		}
		ConnectionsFeedScrollPanel.SetupObjects(ConnectionsFeed);
	}

	/// <summary>
	/// Installs the connections row callback once. It renders each entry through ShowReplay so that
	/// the row's action reopens this dialog on Friends.
	/// </summary>
	private void SetupConnectionsScrollPanel()
	{
		if (ConnectionsFeedScrollPanel.SetupObjectFunction != null)
		{
			return;
		}

		ConnectionsFeedScrollPanel.SetupObjectFunction = (i, obj) =>
		{
			ShowReplay(obj.GetComponent<GameFeedElement>(), ConnectionsFeed[i], Tab.Friends);
		};
	}

	/// <summary>
	/// Sets up a feed row whose action pushes a new SocialDialog on returnTab and then pops the
	/// load screen. Rows without a GameFeedElement are left alone.
	/// </summary>
	private void ShowReplay(GameFeedElement mess, FeedMessage feedMessage, Tab returnTab)
	{
		if (mess != null)
		{
			mess.Setup(feedMessage, () =>
			{
				UIManager.Instance.DialogNameToPopLoadScreen = "SocialDialog";
				UIManager.Instance.PushDialog<SocialDialog>(new SocialDialog.SetupState { Tab = returnTab },
						(dialog) => UIManager.Instance.PopLoadScreen(0.5f));
			});
		}
	}

	public void OnFriendsFilterClicked()
	{

	}

	/// <summary>
	/// Finds the first connections-type item in the social shop category and opens the shop focused
	/// on it. If none is found, the shop opens on the category with no focus item.
	/// </summary>
	public void OnFriendsAddSlotsClicked()
	{
		ProtoShopCategory shopCategory = ProtoShopCategory.SocialCategory.Proto as ProtoShopCategory;
		ProtoShopItem focusShopItem = null;
		foreach (ProtoShopItem shopItem in ProtoShopItem.GetFilteredShopItemsByCategory(Anvil.BuilderSim, shopCategory))
		{
			if (shopItem.Type == ProtoShopItem.ProtoShopItemType.connections)
			{
				focusShopItem = shopItem;
				break;
			}
		}

		UIManager.Instance.PushDialog<ShopDialog>(new ShopDialog.SetupState
		{
			Category = shopCategory,
			FocusShopItem = focusShopItem
		});
	}
	public void OnFriendsBuyGiftClicked()
	{
		UIManager.Instance.PushDialog<ShopDialog>(new ShopDialog.SetupState
		{
			Category = ProtoShopCategory.GiftsCategory.Proto as ProtoShopCategory
		});
	}

	/// <summary>
	/// Does nothing without a guild. Otherwise it always reinstalls the member row callback, which
	/// also undoes a search's callback, then copies the members, sorts them by GuildRank and shows
	/// them.
	/// </summary>
	private void SetupGuildRoster()
	{
		var guild = GuildManagerUX.Instance.CurrentGuild;
		if (guild == null)
		{
			return;
		}

		{
			GuildRosterScrollPanel.SetupObjectFunction = (i, t) =>
			{
				FriendItem friendItem = t.GetComponent<FriendItem>();
				if (friendItem == null)
				{
					return;
				}

				friendItem.Setup(_guildMembers[i]);
			};
		}

		_guildMembers = new List<Guild.GuildMember>(guild.GuildMembers);
		// Sorts by ascending rank value. List.Sort is not stable, so members of equal rank may
		// come out in any order.
		_guildMembers.Sort((a, b) =>
		{
			return a.GuildRank.CompareTo(b.GuildRank);
		});

		PopulateRoster(_guildMembers);
	}

	/// <summary>
	/// Zeroes the fader's delay first so the roster/feed view appears at once.
	/// </summary>
	private void ShowGuildInfo()
	{
		GuildRosterFeedFader.Delay = 0;
		GuildRosterFeedFader.Show(null, true);
	}

	private void PopulateRoster(List<Guild.GuildMember> members)
	{
		if (gameObject ==null)
		{
			return;
		}
		GuildRosterScrollPanel.SetupObjects(members);
	}

	/// <summary>
	/// Toggles the info panel against the not-in-guild label and enables Leave, in red, only while
	/// in a guild. With a guild, it fills the name, motto, message of the day, member count, open
	/// status and leader, using localized placeholders for a missing name or leader. setTab selects
	/// the info sub-tab, as SwitchTab does on entry.
	/// </summary>
	private void SetupGuildInfo(bool setTab = false)
	{
		var guild = GuildManagerUX.Instance.CurrentGuild;
		GuildInfoPanel.SetActive(guild != null);
		NotInGuildGuildLabel.SetActive(guild == null);
		LeaveGuildButton.SetAvailable(guild != null, guild != null ? UIManager.Instance.RedButton : UIManager.Instance.DisabledButton);

		if (setTab)
		{
			GuildInfoTab.SetSelected(true);
		}

		if (guild == null)
		{
			return;
		}

		GuildName.SetText(!string.IsNullOrEmpty(guild.Name) ? guild.Name : RTSData.LocString("Name Not Set").ToString());
		GuildMotto.SetText(!string.IsNullOrEmpty(guild.Motto) ? guild.Motto : string.Empty);
		GuildMOTD.SetText(!string.IsNullOrEmpty(guild.MOTD) ? guild.MOTD : string.Empty);
		GuildTotalMembers.SetText(RTSData.LocStringFormat("{0} members", guild.TotalMembers));
		GuildStatus.SetText(RTSData.LocStringFormat("Status: {0}", guild.Open ? RTSData.LocString("Public") : RTSData.LocString("Private")));

		Guild.GuildMember leader = guild.GetLeader();
		GuildLeader.SetText(leader != null ? leader.Name : RTSData.LocString("Nobody?").ToString());

		// Officers lose ButtonsUnavailableToOfficers and members lose
		// ButtonsUnavailableToStandardMembers; any other rank hides neither set.
		Guild.MemberType playerRank = GuildManagerUX.Instance.Player.GuildRank;
		if (playerRank == Guild.MemberType.Officer)
		{
			foreach (var button in ButtonsUnavailableToOfficers)
			{
				button.SetActive(false);
			}
		}
		else if (playerRank == Guild.MemberType.Member)
		{
			foreach (var button in ButtonsUnavailableToStandardMembers)
			{
				button.SetActive(false);
			}
        }
    }

    public void OnShareCardClicked()
    {
        UIManager.Instance.PushDialog<ShareCardDialog>();
    }

    public void OnGuildEditNameClicked()
	{
		UIManager.Instance.PushDialog<NewGuildDialog>(GuildManagerUX.Instance.CurrentGuild);
	}

	/// <summary>
	/// Shows the connecting popup and asks the guild manager to flip the guild's open flag. The
	/// label is then rewritten from CurrentGuild.Open as it reads right after the request call.
	/// </summary>
	public void OnGuildEditStatusClicked()
	{
		UIManager.Instance.ShowConnectingPopup();
		GuildManagerUX.Instance.SetGuildOptionOpen(!GuildManagerUX.Instance.CurrentGuild.Open);
		GuildPublicLabel.SetText(RTSData.LocStringFormat("Status: {0}", GuildManagerUX.Instance.CurrentGuild.Open ? RTSData.LocString("Public") : RTSData.LocString("Private")));
	}

	public void OnGuildEditLeaderClicked()
	{

	}

	public void OnGuildEditClicked()
	{
		UIManager.Instance.PushDialog<EditGuildDialog>(GuildManagerUX.Instance.CurrentGuild);
	}

	/// <summary>
	/// After the user confirms, leaves the guild. On completion it empties the manager's guild feed
	/// and refreshes the feed and info panels, which then show the not-in-guild state.
	/// </summary>
	public void OnGuildLeaveClicked()
	{
		if (GuildManagerUX.Instance.CurrentGuild != null)
		{
			UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckAndX, RTSData.LocString("are_you_sure?"), RTSData.LocString("leave_your_current_guild?"), RTSData.LocString("Yes"), RTSData.LocString("No"), () =>
			{
				GuildManagerUX.Instance.LeaveGuild(() =>
				{
					FeedManagerUX.Instance.mGuildFeedMessages.Clear();
					PopulateGuildFeed();
					SetupGuildInfo();
				});
			});
		}
	}

	/// <summary>
	/// The portal needs a session and the guild manager's first load. If either is missing, a
	/// message explains why and the tab does not switch.
	/// </summary>
	public void OnGuildSearchClicked()
	{
		if (string.IsNullOrEmpty(Anvil.Session.SessionID))
		{
			UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("currently_offline"), RTSData.LocString("guild_offline_message"));
			return;
		}

		if (!GuildManagerUX.Instance.InitialDone)
		{
			UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("check_guild_state"), RTSData.LocString("checking_guild_state_msg"));
			return;
		}
		SwitchTab(Tab.GuildPortal);
	}

	/// <summary>
	/// Rebuilds GuildFeed from the manager's guild feed in the same way as PopulateConnections; its
	/// rows return to the Guild tab.
	/// </summary>
	private void PopulateGuildFeed()
	{
		GuildFeed = new List<FeedMessage>();
		SetupGuildFeedScrollPanel();
		for (int i = 0; i < FeedManagerUX.Instance.mGuildFeedMessages.Count; i++)
		{
			GuildFeed.Add(FeedManagerUX.Instance.mGuildFeedMessages[i]);
		}
		GuildFeedScrollPanel.SetupObjects(GuildFeed);
	}

	private void SetupGuildFeedScrollPanel()
	{
		if (GuildFeedScrollPanel.SetupObjectFunction != null)
		{
			return;
		}

		GuildFeedScrollPanel.SetupObjectFunction = (i, obj) =>
		{
			ShowReplay(obj.GetComponent<GameFeedElement>(), GuildFeed[i], Tab.Guild);
		};	
	}

	/// <summary>
	/// Installs the guild list row callback once, passing 1-based positions (row 0 shows 1), then
	/// runs a search.
	/// </summary>
	private void SetupGuildPortal()
	{
		if (GuildListScrollPanel.SetupObjectFunction == null)
		{
			GuildListScrollPanel.SetupObjectFunction = (i, t) =>
			{
				GuildSearchElement guildElement = t.GetComponent<GuildSearchElement>();
				if (guildElement == null)
				{
					return;
				}

				guildElement.Setup(_guildSearch[i], i + 1);
			};
		}

		DoGuildSearch();
	}

	/// <summary>
	/// Searches with the portal's text field, and only when a session ID exists. Results arrive in
	/// PopulateGuilds.
	/// </summary>
	public void DoGuildSearch()
	{
		if (!string.IsNullOrEmpty(Anvil.Session.SessionID))
		{
			GuildManagerUX.Instance.SearchGuilds(GuildSearchInputField.text, string.Empty, PopulateGuilds);
		}
	}

	/// <summary>
	/// Stores the results before showing them, because rows read _guildSearch by index.
	/// </summary>
	private void PopulateGuilds(List<Guild> list)
	{
		_guildSearch = list;
		GuildListScrollPanel.SetupObjects(list);
	}

	public void OnClickCreateGuild()
	{
		UIManager.Instance.PushDialog<NewGuildDialog>();
	}

	public void OnClickViewInvites()
	{
		UIManager.Instance.PushDialog<GuildInvitesDialog>(GuildManagerUX.Instance.CurrentGuild);
	}

	/// <summary>
	/// Installs the mail row callback once; each row receives this dialog along with its message.
	/// </summary>
	private void SetupMailScrollPanel()
	{
		if (MailScrollPanel.SetupObjectFunction != null)
		{
			return;
		}

		MailScrollPanel.SetupObjectFunction = (i, obj) =>
		{
			MailItem mailItem = obj.GetComponent<MailItem>();
			if (mailItem != null)
			{
				mailItem.Setup(this, _mailMessages[i]);
			}
		};	
	}

	/// <summary>
	/// Appends mailbox messages not yet copied, from _mailPopulated onward, to _mailMessages. Guild
	/// invites go through an async check that adds or deletes them, shared-usage mail is kept only
	/// when its payload deserializes, and other mail is added directly. It may then add a
	/// leaderboard claim message, shows the list, and clears the reader when the list is empty or
	/// opens the first message when nothing is open.
	/// </summary>
	private void UpdateMail()
	{
		if (MailScrollPanel.SetupObjectFunction == null)
		{
			return;
		}

		// The copy runs when the mailbox reports new messages or the cursor is behind the list
		// count, and the new-messages flag is cleared afterwards.
		if (MailManagerUX.Mailbox.newMessages || _mailPopulated < MailManagerUX.Mailbox.MessageList.Count)
		{
			while (_mailPopulated >= 0 && _mailPopulated < MailManagerUX.Mailbox.MessageList.Count)
			{
				MailMessage message = MailManagerUX.Mailbox.MessageList[_mailPopulated++];
				if (message.Type.Equals("guild_invite"))
				{
					CheckGuildInviteStatus(message, message.GID);
				}
				else if (message.Type.Equals("shared_usage"))
				{
					List<RandomItemResult> loot = RTSBuilderSim.DeserializeGeneratedPayload(message.GiftPayload);
					if (loot != null)
					{
						_mailMessages.Add(message);
					}
				}
				else
				{
					_mailMessages.Add(message);
				}
			}
			MailManagerUX.Mailbox.newMessages = false;
		}

		// A leaderboard reward message is built only when rewards are claimable and session data
		// holds pvp_period_results.
		if (Anvil.BuilderSim.CanClaimLeaderboardRewards && Anvil.BuilderSim.SessionData != null && Anvil.BuilderSim.SessionData.ContainsKey("pvp_period_results"))
		{
			string body = RTSData.LocString("leaderboard_reward_text");
			var pvpResults = Anvil.BuilderSim.GetSessionData<Dictionary<string, object>>("pvp_period_results");
			if (pvpResults != null)
			{
				object earnedScore = null;
				pvpResults.TryGetValue("score", out earnedScore);
				int score = 0;
				if (earnedScore != null)
				{
					// The score arrives boxed as a long, so it is unboxed as long before narrowing
					// to int; unboxing straight to int would throw. A boxed 1500L gives 1500.
					score = (int)(long)earnedScore;
				}

				ProtoLeaderboardTier earnedTier = ProtoLeaderboardTier.GetTierForTrophies(score);
				ProtoLeaderboardTier currentTier = ProtoLeaderboardTier.GetTierForTrophies(Anvil.BuilderSim.GetResourceAmount(RTSResource.trophies).ToInt());
				// During a reset period, if the earned tier differs from the tier for current
				// trophies and both have names, the body gains a line naming both tiers.
				if (Anvil.BuilderSim.IsResetPeriod && earnedTier != currentTier && !string.IsNullOrEmpty(earnedTier.FriendlyName) && !string.IsNullOrEmpty(currentTier.FriendlyName))
				{
					body += "\n" + RTSData.LocStringFormat("leaderboard_reset_text", earnedTier.FriendlyName, currentTier.FriendlyName);
				}

				// The message uses -1 ids and the type claim_leaderboard, which OnMailClickOpen
				// and OnMailAcceptGift check for.
				MailMessage message = new MailMessage(
						-1,
						RTSData.ProtoGlobals.MailGlobals.GetMailUsername("system", "Anvil"),
						-1,
						"claim_leaderboard",
						string.Empty, -1,
						"claim_leaderboard",
						false,
						null,
						body);

				// Relies on MailMessage equality to skip a claim message that is already in the
				// list.
				if (!_mailMessages.Contains(message))
				{
					_mailMessages.Add(message);
				}
			}
		}

		MailScrollPanel.SetupObjects(_mailMessages);

		// An empty list clears the reader. Otherwise the first message opens only when none is
		// open, so refreshes keep the current selection.
		if (_mailMessages.Count == 0)
		{
			SetMailButtonStates(MailButtonStates.Clear);
		}
		else if (CurrentMailMessage == null)
		{
			OnMailClickOpen(_mailMessages[0]);
		}
	}

	/// <summary>
	/// Does nothing until OnMailClickOpen has loaded the invite's guild. In a guild, the user first
	/// confirms leaving, and the leave and accept calls then run in sequence; otherwise the invite
	/// is accepted at once. Both paths remove the invite and switch to Guild.
	/// </summary>
	private void OnMailAcceptGuildClicked()
	{
		if (CurrentMailMessage.inviteGuild == null)
		{
			return;
		}

		if (GuildManagerUX.Instance.CurrentGuild != null)
		{
			UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckAndX, RTSData.LocString("leave_current_guild?"), RTSData.LocString("leave_current_guild_to_join_this_one?"), RTSData.LocString("Yes"), RTSData.LocString("cancel"), () =>
			{
				UIManager.Instance.ShowConnectingPopup();
				GuildManagerUX.Instance.LeaveGuild(() =>
				{
					GuildManagerUX.Instance.AcceptInvite(CurrentMailMessage.Id, (a) =>
					{
						DeleteMailInvite();
						// Setting CurrentTab away from Guild keeps SwitchTab(Guild) from returning
						// early.
						CurrentTab = Tab.GuildPortal;
						SwitchTab(Tab.Guild);
						UIManager.Instance.HideConnectingPopup();
					});
				});
			});
		}
		else
		{
			UIManager.Instance.ShowConnectingPopup();
			GuildManagerUX.Instance.AcceptInvite(CurrentMailMessage.Id, (a) =>
			{
				DeleteMailInvite();
				SwitchTab(Tab.Guild);
			});
		}
	}

	/// <summary>
	/// Claims a gift mail with a claim command when it carries a payload, or claims the leaderboard
	/// reward for a synthetic claim message. Each runs only if CanExecute passes, and on completion
	/// removes the message, clears the selection and refreshes the list.
	/// </summary>
	private void OnMailAcceptGift()
	{
		if (CurrentMailMessage != null && CurrentMailMessage.GiftPayload != null)
		{
			var gift = new ClaimMailGiftCommand(CurrentMailMessage.Id);

			if (gift.CanExecute(Anvil.BuilderSim))
			{
				UIManager.Instance.ShowConnectingPopup();
				Anvil.UxManager.ProcessBuilderCommand(gift, (res) =>
				{
					UIManager.Instance.HideConnectingPopup();
					_mailMessages.Remove(CurrentMailMessage);
					MailManagerUX.Mailbox.RemoveFromMailList(CurrentMailMessage);
					CurrentMailMessage = null;
					UpdateMail();
				});
			}
		}
		else if (CurrentMailMessage != null && CurrentMailMessage.Type.Equals("claim_leaderboard"))
		{
			// Claims the previous PvP period: with CurrentPVPPeriod 12, period 11 is claimed.
			var gift = new ClaimLeaderboardPeriodRewards(Anvil.BuilderSim.CurrentPVPPeriod - 1);

			if (gift.CanExecute(Anvil.BuilderSim))
			{
				UIManager.Instance.ShowConnectingPopup();
				Anvil.UxManager.ProcessBuilderCommand(gift, (res) =>
				{
					UIManager.Instance.HideConnectingPopup();
					_mailMessages.Remove(CurrentMailMessage);
					// The claim message was never in the mailbox list, so the unread count is
					// lowered by hand instead of removing it there.
					MailManagerUX.Mailbox.UnreadInInbox.Value--;
					CurrentMailMessage = null;
					UpdateMail();
					MailScrollPanel.SetupObjects(_mailMessages);
				});
			}
		}
	}

	/// <summary>
	/// Sends the decline without acting on its reply and removes the invite locally right away.
	/// </summary>
	private void DeclineGuildInvite()
	{
		Anvil.Session.DeclineGuildInvite(CurrentMailMessage.Id, (a) => { });
		DeleteMailInvite();
	}

	/// <summary>
	/// Removes the current message from both the local list and the mailbox list, moves the cursor
	/// back one to match the shorter mailbox list, then clears the reader.
	/// </summary>
	private void DeleteMailInvite()
	{
		_mailPopulated--;
		_mailMessages.Remove(CurrentMailMessage);
		MailManagerUX.Mailbox.RemoveFromMailList(CurrentMailMessage);
		CurrentMailMessage = null;
		MailScrollPanel.Refresh(true);
		SetMailButtonStates(MailButtonStates.Clear);
	}

	/// <summary>
	/// Deletes the given message, or the open one by default. The mailbox only marks it for
	/// deletion, while the local list drops it at once.
	/// </summary>
	private void OnMailDeleteClicked(MailMessage mess = null)
	{
		if (mess == null)
		{
			mess = CurrentMailMessage;
		}
		_mailPopulated--;
		MailManagerUX.Mailbox.MarkMailForDelete(mess.Id);
		_mailMessages.Remove(mess);
		MailScrollPanel.Refresh(true);
		SetMailButtonStates(MailButtonStates.Clear);
	}

	/// <summary>
	/// Shows a message in the reader: highlights its row, fills sender, time, date and body, marks
	/// it read, and sets the buttons by type. Guild invites load their guild if needed to fill the
	/// body, and shared-usage and leaderboard mail show their loot. Other payloads show a table
	/// icon or a gift list, and a payload that fails to read closes the reader and reports the
	/// error.
	/// </summary>
	public void OnMailClickOpen(MailMessage message)
	{
		// Every row except this message's own row is deselected.
		for (int i = 0; i < MailContainer.childCount; i++)
		{
			MailItem mailFeed = MailContainer.GetChild(i).GetComponent<MailItem>();
			if (mailFeed != null && mailFeed.MyMailMessage != message)
			{
				mailFeed.SetSelected(false);
			}
			else
			{
				mailFeed.SetSelected(true);
			}
		}

		MailFromName.text = message.UserName;
		// An empty sender name is fetched by BFID. The reply applies only if this message is still
		// open, so a late reply cannot overwrite another message's sender.
		if (MailFromName.text.IsNullOrEmpty())
		{
			GuildManagerUX.Instance.GetPlayerSummaryInfo(message.BFID, obj =>
			{
				if (MailFromName != null && CurrentMailMessage == message)
				{
					MailFromName.SetText(obj.Name);
				}
			});
		}
		// A Timestamp of -1 leaves both the time and date labels empty.
		MailTime.SetText(message.Timestamp != -1 ? message.Timestamp.ToDateString("h:mm tt") : string.Empty);
		MailDate.SetText(message.Timestamp != -1 ? message.Timestamp.ToDateString("M/dd/yyyy") : string.Empty);
		MailBody.SetText(message.Message);

		if (!message.Read)
		{
			// Only messages with a sender BFID or guild ID are reported as read to the mailbox;
			// the synthetic leaderboard message, with both at -1, is flagged only locally.
			if (message.BFID != -1 || message.GID != -1)
			{
				MailManagerUX.Mailbox.MarkMailRead(new[]{message.Id});
			}
		}

		message.Read = true;

		CurrentMailMessage = message;
		MailBodyScrollPanel.SetActive(true);
		MailReplyBody.gameObject.SetActive(false);

		// The subject panel appears only when there is a subject, and it is read-only while
		// reading.
		MailSubjectPanel.SetActive(message.Subject != null);
		if (message.Subject != null)
		{
			MailSubjectInput.text = message.Subject;
			MailSubjectInput.interactable = false;
			MailSubjectEditIcon.gameObject.SetActive(false);
		}

		if (message.Type.Equals("guild_invite"))
		{
			SetMailButtonStates(MailButtonStates.GuildInvite);
			if (message.inviteGuild != null)
			{
				MailBody.SetText(RTSData.LocStringFormat("guild_invite_with_leader", message.inviteGuild.Name, message.inviteGuild.GetLeader().Name, message.inviteGuild.TotalMembers, message.Message));
			}
			else
			{
				UIManager.Instance.ShowConnectingPopup();
				GuildManagerUX.Instance.GetGuild(message.GID, guild =>
				{
					message.inviteGuild = guild;
					MailBody.SetText(RTSData.LocStringFormat("guild_invite_with_leader", message.inviteGuild.Name, message.inviteGuild.GetLeader().Name, message.inviteGuild.TotalMembers, message.Message));
					UIManager.Instance.HideConnectingPopup();
				});
			}
		}
		else if (message.Type.Equals("shared_usage"))
		{
			SetMailButtonStates(MailButtonStates.Reward);
			List<RandomItemResult> loot = RTSBuilderSim.DeserializeGeneratedPayload(message.GiftPayload);
			UIHelpers.SetupContainer<GiftItem, RandomItemResult>(MailGiftPrefab, MailGiftContainer.gameObject, loot, (item, result) =>
			{
				item.Setup(result);
			});
		}
		else if (message.Type.Equals("claim_leaderboard"))
		{
			var pvpResults = Anvil.BuilderSim.GetSessionData<Dictionary<string, object>>("pvp_period_results");
			object earnedScore = null;
			pvpResults.TryGetValue("score", out earnedScore);
			int score = 0;
			if (earnedScore != null)
			{
				score = (int)(long)earnedScore;
			}
			ProtoLeaderboardTier earnedTier = ProtoLeaderboardTier.GetTierForTrophies(score);
			// The loot preview lists every item of the tier's weekly table at its ItemQtyMin
			// quantity.
			var claimTable = earnedTier.WeeklyRewardTable.Proto as ProtoRandomTable;
			List<RandomItemResult> loot = new List<RandomItemResult>();
			for (int i = 0; i < claimTable.Items.Count; i++)
			{
				loot.Add(new RandomItemResult(claimTable.Items[i].ProtoId, claimTable.Items[i].Type, claimTable.Items[i].ItemQtyMin, claimTable.Items[i].Value, claimTable.Items[i].Star, claimTable.Items[i].Unfusable));
			}

			UIHelpers.SetupContainer<GiftItem, RandomItemResult>(MailGiftPrefab, MailGiftContainer.gameObject, loot, (item, result) =>
			{
				item.Setup(result);
			});
			SetMailButtonStates(MailButtonStates.Reward);
		}
		else if (message.GiftPayload != null)
		{
			// A payload with a payload.table entry shows one item using the table's icon, or
			// Back_Frame_Common when it has none. Otherwise a gifts list shows one item per entry,
			// and a payload with neither is treated as plain reading mail.
			try
			{
				object val = null;
				if (message.GiftPayload.TryGetValue("payload", out val))
				{
					var payload = val as Dictionary<string, object>;
					if (payload.TryGetValue("table", out val))
					{
						var protoId = val as string;
						ProtoRandomTable table = RTSData.LoadedData.GetProtoObject<ProtoRandomTable>(protoId);
						UIHelpers.SetupContainer<GiftItem, ProtoRandomTable>(MailGiftPrefab, MailGiftContainer.gameObject, new List<ProtoRandomTable> { table }, (item, p) =>
						{
							item.Setup(1, table.Icon.IsNullOrEmpty() ? "Back_Frame_Common" : table.Icon);
						});
					}
					SetMailButtonStates(MailButtonStates.Reward);
				}
				else
				{
					List<object> gifts = message.GiftPayload.GetOrDefault("gifts", null) as List<object>;
					if (gifts != null)
					{
						UIHelpers.SetupContainer<GiftItem, object>(MailGiftPrefab, MailGiftContainer.gameObject, gifts, (item, giftItem) => item.Setup(giftItem as Dictionary<string, object>));
						SetMailButtonStates(MailButtonStates.Reward);
					}
					else
					{
						SetMailButtonStates(MailButtonStates.Reading);
					}
				}
			}
			catch (Exception e)
			{
				// On any failure, clearing CurrentMailMessage makes OnMailClickCancelReply reset
				// the reader, and the exception is sent to the client error reporter.
				CurrentMailMessage = null;
				OnMailClickCancelReply();
				UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("cannot_open"), RTSData.LocString("cannot_open_mail"));
				Anvil.SendClientException(e);
			}
		}
		else
		{
			SetMailButtonStates(MailButtonStates.Reading);
		}
	}

	/// <summary>
	/// Turns the reader into a reply form under the player's name and keeps the open message as
	/// CurrentMailMessage, so Send goes to its sender. The subject is read before
	/// SetMailButtonStates empties the input and is written back with a Re: prefix unless it
	/// already has one: "Hi" becomes "Re: Hi".
	/// </summary>
	private void OnMailClickReply()
	{
		MailFromName.SetText(Anvil.BuilderSim.Player.Name);
		MailTime.SetText(string.Empty);
		MailBody.gameObject.SetActive(false);
		MailReplyBody.text = string.Empty;
		MailReplyBody.gameObject.SetActive(true);

		var subject = MailSubjectInput.text;

		SetMailButtonStates(MailButtonStates.Replying);

		if (!subject.StartsWith("Re:"))
		{
			subject = string.Format("Re: {0}", subject);
		}

		MailSubjectInput.text = subject;
	}

	/// <summary>
	/// Opens a blank draft to the given user, switching to Mail first. The draft holds only a BFID,
	/// so cancelling it clears the reader.
	/// </summary>
	public void OnMailClickOpenForNew(UserInfo info)
	{
		if (CurrentTab != Tab.Mail)
		{
			SwitchTab(Tab.Mail);
		}

		MailFromName.SetText(Anvil.BuilderSim.Player.Name);
		MailTime.SetText(string.Empty);
		MailBody.gameObject.SetActive(false);
		MailReplyBody.text = string.Empty;
		MailReplyBody.gameObject.SetActive(true);

		CurrentMailMessage = new MailMessage { BFID = info.BFID };

		SetMailButtonStates(MailButtonStates.Sending);
	}

	/// <summary>
	/// Sends only when a recipient and body exist, and an empty subject is sent as null. The reader
	/// then returns to the first message, or stays clear if there is none.
	/// </summary>
	private void OnMailClickSend()
	{
		if (CurrentMailMessage != null && !MailReplyBody.text.IsNullOrEmpty())
		{
			UIManager.Instance.ShowConnectingPopup();
			MailManagerUX.Mailbox.SendMailMessage(CurrentMailMessage.BFID, !string.IsNullOrEmpty(MailSubjectInput.text) ? MailSubjectInput.text : null, MailReplyBody.text);
			OnMailClickCancelReply();

			if (_mailMessages.Count > 0)
			{
				OnMailClickOpen(_mailMessages[0]);
			}
		}
	}

	private void OnMailClickCancelReply()
	{
		// A mail being composed from scratch has no Id, so cancelling clears the panel instead of
		// reopening a message; so does having no message.
		if (CurrentMailMessage == null || CurrentMailMessage.Id == null || CurrentMailMessage.Id.Equals(string.Empty))
		{
			SetMailButtonStates(MailButtonStates.Clear);
		}
		else
		{
			OnMailClickOpen(CurrentMailMessage);
		}
	}

	/// <summary>
	/// Removes all listeners and hides the button groups and gift container, then enables only what
	/// the state needs, so handlers do not accumulate across messages. Clear also empties the
	/// reader, deselects every row and drops CurrentMailMessage.
	/// </summary>
	private void SetMailButtonStates(MailButtonStates state)
	{
		ConfirmButton.onClick.RemoveAllListeners();
		MailCancelButton.onClick.RemoveAllListeners();
		SingleButton.onClick.RemoveAllListeners();

		ConfirmCancelButtons.SetActive(false);
		SingleButton.gameObject.SetActive(false);
		MailGiftContainer.gameObject.SetActive(false);
		SingleButton.transform.parent.gameObject.SetActive(true);
		NoMailLabel.SetActive(state == MailButtonStates.Clear);
		MailDivider.SetActive(state != MailButtonStates.Clear);

		SingleButton.image.color = UIManager.Instance.GreenButton;

		switch (state)
		{
			case MailButtonStates.Reading:
				// System mail can only be deleted; user mail offers Reply and Delete.
				if (CurrentMailMessage.IsSystem)
				{
					SingleButton.gameObject.SetActive(true);
					SingleButtonText.SetText(RTSData.LocString("Delete"));
					SingleButton.image.color = UIManager.Instance.RedButton;
					SingleButton.onClick.AddListener(() => OnMailDeleteClicked());
				}
				else
				{
					ConfirmCancelButtons.SetActive(true);
					ConfirmButtonText.SetText(RTSData.LocString("Reply"));
					CancelButtonText.SetText(RTSData.LocString("Delete"));
					ConfirmButton.onClick.AddListener(OnMailClickReply);
					MailCancelButton.onClick.AddListener(() => OnMailDeleteClicked());
				}
				break;
			case MailButtonStates.Replying:
			case MailButtonStates.Sending:
				ConfirmCancelButtons.SetActive(true);
				ConfirmButtonText.SetText(RTSData.LocString("Send"));
				CancelButtonText.SetText(RTSData.LocString("Cancel"));
				ConfirmButton.onClick.AddListener(OnMailClickSend);
				MailCancelButton.onClick.AddListener(OnMailClickCancelReply);

				// Replying and Sending make the subject editable and empty it.
				MailSubjectPanel.SetActive(true);
				MailSubjectInput.interactable = true;
				MailSubjectEditIcon.SetActive(true);
				MailSubjectInput.text = string.Empty;
				break;
			case MailButtonStates.Clear:
				MailBody.SetText(string.Empty);
				MailBody.gameObject.SetActive(true);
				MailReplyBody.gameObject.SetActive(false);
				SingleButton.transform.parent.gameObject.SetActive(false);
				MailSubjectPanel.SetActive(false);

				MailFromName.SetText(string.Empty);
				MailTime.SetText(string.Empty);
				MailDate.SetText(string.Empty);

				for (int i = 0; i < MailContainer.childCount; i++)
				{
					MailItem mailFeed = MailContainer.GetChild(i).GetComponent<MailItem>();
					if (mailFeed != null)
					{
						mailFeed.SetSelected(false);
					}
				}

				CurrentMailMessage = null;
				break;
			case MailButtonStates.GuildInvite:
				ConfirmCancelButtons.SetActive(true);
				ConfirmButtonText.SetText("Accept");
				CancelButtonText.SetText("Delete");
				ConfirmButton.onClick.AddListener(OnMailAcceptGuildClicked);
				MailCancelButton.onClick.AddListener(DeclineGuildInvite);
				break;
			case MailButtonStates.Reward:
				SingleButton.gameObject.SetActive(true);
				SingleButtonText.SetText("Accept");
				SingleButton.onClick.AddListener(OnMailAcceptGift);

				MailGiftContainer.gameObject.SetActive(true);
				break;
		}
	}

	/// <summary>
	/// Asks whether the invite's guild still invites the player. Valid invites are added and the
	/// list refreshed, and stale ones are deleted. The callback returns early if the dialog is
	/// gone.
	/// </summary>
	private void CheckGuildInviteStatus(MailMessage message, long guildId)
	{
		if (message is null)
		{
			return;
		}
		GuildManagerUX.Instance.Invited(guildId, (a) =>
		{
			if (gameObject == null)
			{
				return;
			}

			if (a)
			{
				if (MailScrollPanel == null)
				{
					return;
				}
				_mailMessages.Add(message);
				MailScrollPanel.Refresh(true);
			}
			else
			{
				OnMailDeleteClicked(message);
			}
		});
	}

	/// <summary>
	/// Returns the sibling index of the first row, in child order, whose message is no newer than
	/// timestamp, or 0 when none is; inactive rows count too. With rows at 300, 200, 100 and
	/// timestamp 250, it returns the index of the 200 row.
	/// </summary>
	public int FindPosition(long timestamp)
	{
		MailItem[] mails = MailContainer.GetComponentsInChildren<MailItem>(true);
		for (int i = 0; i < mails.Length; i++)
		{
			if (mails[i].MyMailMessage.Timestamp <= timestamp)
			{
				return mails[i].transform.GetSiblingIndex();
			}
		}
		return 0;
	}

	public void OnProfileNameClick()
	{
		if (!UIManager.Instance.IsDialogOnStack<AccountDialog>())
		{
			UIManager.Instance.PushDialog<AccountDialog>();
		}
	}

	public void OnProfileGodClick()
	{
		// Opens only when god switching is enabled in the globals.
		if (RTSData.ProtoGlobals.GodSwitchingEnabled)
		{
			UIManager.Instance.PushDialog<ChangeGodDialog>();
		}
	}

	public void OnProfileOptionsClick()
	{
		SwitchTab(Tab.Options);
	}

	public void OnProfileLeaderboardClick()
	{
		UIManager.Instance.PushDialog<LeaderboardDialog>();
	}

	public void OnProfileJoinGuildClick()
	{
		SwitchTab(Tab.GuildPortal);
	}

	public void OnLogClick()
	{
		SwitchTab(Tab.Log);
	}

	public void OnShopClick()
	{
		UIManager.Instance.PushDialog<ShopDialog>();
	}

	private void SetupOptions()
	{
		ClientLabel.SetText(RTSData.LocStringFormat("Client Version: {0}", Anvil.CurrentConfig.GetValue<string>("bundleVersion")));
		IDLabel.SetText(RTSData.LocStringFormat("Anvil ID: {0}", Anvil.BuilderSim.Player.BFID));
		CopyRightLabel.SetText(RTSData.LocStringFormat("copyright_trademark_info", Anvil.BuilderSim.Now.Year));

		float currentMusicVolume = BFAudioManager.GetMusicVolume();
		_currentMusicVolume = _audioSettings.FindIndex(delegate (AudioObj audioObj)
		{
			return audioObj.Volume == currentMusicVolume;
		});
		float currentSFXVolume = BFAudioManager.GetEffectsVolume();
		_currentSFXVolume = _audioSettings.FindIndex(delegate (AudioObj audioObj)
		{
			return (audioObj.Volume == currentSFXVolume);
		});

		SetAudioLevel(MusicLabel, RTSData.LocString("Music"), _currentMusicVolume);
		SetAudioLevel(SoundFXLabel, RTSData.LocString("Sound FX"), _currentSFXVolume);

		var languageButton = Utility.GetNamedChild(OptionsPanel, "LanguageButton");
		if (languageButton != null)
		{
			languageButton.SetActive(_canChangeGameLanguage);
		}
	}

	public void OnOptionsLanguageClicked()
	{
		UIManager.Instance.PushDialog<LanguageDialog>();
	}
	

	public void OnOptionsFeedbackClicked()
	{
		UIManager.Instance.PushDialog<FeedbackDialog>();
	}

	public void OnOptionsRaveClicked()
	{
		Anvil.ShowRave();
	}

	/// <summary>
	/// Steps to the next volume in the cycle; SetAudioLevel wraps past the end.
	/// </summary>
	public void OnOptionsMusicLevelClicked()
	{
		SetAudioLevel(MusicLabel, RTSData.LocString("Music"), _currentMusicVolume + 1);
	}

	public void OnOptionsSFXLevelClicked()
	{
		SetAudioLevel(SoundFXLabel, RTSData.LocString("Sound FX"), _currentSFXVolume + 1);
	}

	/// <summary>
	/// Wraps the level with %, e.g. 4 % 4 = 0, then stores the index and volume for whichever label
	/// was passed, saves it to PlayerPrefs, applies it and writes "prefix: label". Only MusicLabel
	/// selects music, and any other label is treated as effects. In C# a negative level stays
	/// negative under %, so the range check skips it and nothing changes.
	/// </summary>
	private void SetAudioLevel(TextMeshProUGUI label, string prefix, int audioLevel)
	{
		audioLevel = audioLevel % _audioSettings.Count;

		if (audioLevel >= 0 && audioLevel < _audioSettings.Count)
		{
			AudioObj obj = _audioSettings[audioLevel];
			if (label == MusicLabel)
			{
				_currentMusicVolume = audioLevel;
				PlayerPrefs.SetFloat("MusicVolume", obj.Volume);
				BFAudioManager.SetMusicVolume(obj.Volume);
			}
			else
			{
				_currentSFXVolume = audioLevel;
				PlayerPrefs.SetFloat("SFXVolume", obj.Volume);
				BFAudioManager.SetEffectsVolume(obj.Volume);
			}

			PlayerPrefs.Save();

			label.SetText(string.Format("{0}: {1}", prefix, audioLabelMap[obj.Volume]));
		}
	}

	public void OnPrivacyPolicyClicked()
	{
		OpenURL(RTSData.ProtoGlobals.URLPrivacyPolicy);
	}

	public void OnTOSClicked()
	{
		OpenURL(RTSData.ProtoGlobals.URLTOS);
	}

	public void OnHelpClicked()
	{
		OpenURL(RTSData.ProtoGlobals.URLHelp);
	}

	/// <summary>
	/// Passes the player level and IAP currency spent to support. A nonzero spend that ToInt turns
	/// into 0 is reported as 1, so any spending shows as some.
	/// </summary>
	public void OnSupportClicked()
    {
        var level = 0;
        if (Anvil.BuilderSim != null)
        {
            level = Anvil.BuilderSim.GetPlayerLevel();
        }


        long iapCurrencySpent = 0;
        if (Anvil.BuilderSim != null && (Anvil.BuilderSim.SimStats != null))
        {
            int ispentResourceAmount = Anvil.BuilderSim.SimStats.IAPCurrencySpent.ToInt();

            if (ispentResourceAmount == 0)
            {
                if (Anvil.BuilderSim.SimStats.IAPCurrencySpent.IsNotZero)
                {
                    ispentResourceAmount = 1;
                }
            }
            iapCurrencySpent = ispentResourceAmount;
        }

        bfgManager.setUserID(Anvil.BuilderSim.Player.BFID);
        bfgManager.showSupport(level.ToString(), iapCurrencySpent);
	}

	public void OnForumsClicked()
	{
		OpenURL(RTSData.ProtoGlobals.URLForums);
	}

	/// <summary>
	/// Empty URLs are ignored.
	/// </summary>
	private void OpenURL(string url)
	{
		if (url.IsNullOrEmpty())
		{
			return;
		}

		bfgManager.showWebBrowser(url);
	}

	/// <summary>
	/// Shows win/loss totals and the tier icon for current trophies, then lists the player's
	/// attacks or defenses, newest first, skipping tutorial records. Every unviewed defense record
	/// gets a viewed command whichever side is shown, and the attacked pip is zeroed. The list
	/// appears only after replay statuses are updated.
	/// </summary>
	private void SetupPvP(bool attacks)
	{
		var sim = Anvil.BuilderSim;

		var records = sim.AttackRecordManager.BattleRecord;
		PvPAttacksWon.SetText(RTSData.LocStringFormat("Win: {0}", records.AttacksWon));
		PvPAttacksLost.SetText(RTSData.LocStringFormat("Loss: {0}", records.AttacksLost));
		PvPDefenseWon.SetText(RTSData.LocStringFormat("Win: {0}", records.DefendsWon));
		PvPDefenseLost.SetText(RTSData.LocStringFormat("Loss: {0}", records.DefendsLost));

		var tier = ProtoLeaderboardTier.GetTierForTrophies(sim.GetResourceAmount(RTSResource.trophies).ToInt());
		PVPImage.SetSprite(UIManager.GetUISpriteByName(tier.Icon));

		if (PvPLogsScrollPanel.SetupObjectFunction == null)
		{
			PvPLogsScrollPanel.SetupObjectFunction = (i, t) =>
			{
				BattleLogItem battleLogItem = t.GetComponent<BattleLogItem>();
				if (battleLogItem == null)
				{
					return;
				}

				battleLogItem.Setup(_currentBattleLogs[i]);
			};
		}

		_currentBattleLogs = new List<AttackRecord>();

		foreach (AttackRecord record in sim.AttackRecordManager.AttackRecords.Values)
		{
			if (record.IsFTUE == true)
			{
				continue;
			}

			// && binds tighter than ||, so this keeps records the player attacked when attacks is
			// true, or defended when it is false.
			if (attacks && record.AttackerInfo.BFID == Anvil.BuilderSim.Player.BFID ||
				!attacks && record.DefenderInfo.BFID == Anvil.BuilderSim.Player.BFID)
			{
				_currentBattleLogs.Add(record);
			}

			//mark as viewed if this is a defense record
			if (record.IsDefenseRecord(Anvil.BuilderSim.Player.BFID) && !record.Viewed)
			{
				Anvil.UxManager.ProcessBuilderCommand(new MarkAttackRecordViewedCommand(record.RecordId), null);
			}
		}

		// Comparing b to a sorts by StartTime descending.
		_currentBattleLogs.Sort(delegate (AttackRecord a, AttackRecord b)
		{
			return b.StartTime.CompareTo(a.StartTime);
		});

		Anvil.Session.UpdateReplaysStatus(_currentBattleLogs, () =>
		{
			PvPLogsScrollPanel.SetupObjects(_currentBattleLogs);
		});

		AttackedPip.UpdateNotification(0);
		_battleLogAttacks = attacks;
	}

	/// <summary>
	/// Builds the calendar only once; later visits just hide the claim effect. Each day's icon goes
	/// into a panel of seven, with days numbered from 1.
	/// </summary>
	private void SetupRewards()
	{
		if (MonthOfRewards != null)
		{
			ClaimFX.SetActive(false);
			return;
		}
		
		MonthOfRewards = Anvil.BuilderSim.RetrieveCurrentCalendarRewardMonth();
		for (int i = 0; i < MonthOfRewards.Count; i++)
		{
			GameObject rewardObject = GameObject.Instantiate(RewardIconSquarePrefab);
			// Integer division picks the panel: i = 9 (day 10) gives 9 / 7 = 1, the second panel.
			rewardObject.transform.SetParent(RewardsPanels[Convert.ToInt32(Math.Floor((double)(i / 7)))]);
			rewardObject.gameObject.SetActive(true);
			rewardObject.transform.localScale = Vector3.one;

			var crew = rewardObject.GetComponent<CalendarRewardItem>();
			// Each day shows only the first item of its reward table.
			crew.Setup(MonthOfRewards[i].mItems[0], i + 1, PlayClaimFX);
		}
	}

	/// <summary>
	/// Parents the effect to the reward to copy its position, then reparents it three levels up
	/// while keeping its world position, and hides the daily pip.
	/// </summary>
	private void PlayClaimFX(GameObject reward)
	{
		ClaimFX.transform.SetParent(reward.transform);
		ClaimFX.transform.localPosition = Vector3.zero;
		ClaimFX.transform.SetParent(reward.transform.parent.parent.parent, true);
		ClaimFX.SetActive(true);
		DailyRewardsPip.SetActive(false);
	}

	/// <summary>
	/// Returns the dialog name plus the current tab, or the setup tab when CurrentTab is None, for
	/// example DialogName_Mail.
	/// </summary>
	public override string GetDialogTargetName()
	{
		string tabName = string.Empty;
		if (CurrentTab != Tab.None)
		{
			tabName = CurrentTab.ToString();
		}
		else
		{
			tabName = _setupState.Tab.ToString();
		}
		return DialogName + "_" + tabName;
	}
}
