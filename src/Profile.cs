/*
 * Fills the profile panel either for the local player (when the passed user is null) or for
 * another user, pulling god art, PvP tier, guild state, friend state and the shared card from the
 * local sim or from the UserInfo. SetupProfile drives the whole refresh and finishes by calling
 * UpdateSharedCard, which can also be called alone. Most branches test only whether the user is
 * null, so null stands for "own profile" everywhere. The league lock is always judged from the
 * local player's quest progress, even when another user is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core;
using TMPro;
using EVVONEX.Core.Localization;


public class Profile : MonoBehaviour
{
    [Header("Profile")]
    public Image GodBG;

    public Image MarbleBG;

    public Image GodImage;

    public Image PvPRankImage;

    public Image GodExclusiveBadge;

    public BFFadeIn GodSlider;

    public PlayableCard SharedCard;

    public TextMeshProUGUI PlayerName;

    public GameObject GuildInfoPanel;

    public GameObject NoGuildPanel;
    public GameObject NoGuildLabel;
    public GameObject NoGuildInfoLabel;
    public GameObject NoGuildAlyx;
    public GameObject JoinGuildButton;

    public GameObject InviteToGuildButton;
    public TextMeshProUGUI InviteToGuildLabel;

    public GameObject TapToChangeSharedCard;

    public TextMeshProUGUI FollowLabel;
    public GameObject FriendButton;
    public GameObject SendGiftButton;

    public TextMeshProUGUI ProfileGuildName;

    public TextMeshProUGUI GuildRank;

    public TextMeshProUGUI Rank;

    public TextMeshProUGUI GodName;

    public ResourceWidgetAnvil TrophiesWidget;

    public ResourceWidgetAnvil PlayerLevelWidget;

    public BFButton ChangeNameButton;

    public Image ChangeNameIcon;

    public GameObject LeagueLockedIcon;


    /// <summary>
    /// Rebuilds every widget on each call; a null user shows the local player's own profile with
    /// the editing controls enabled.
    /// </summary>
    public void SetupProfile(UserInfo user)
    {

        // The widget components stay enabled only for the own profile; for another user their text
        // is written directly further down.
        TrophiesWidget.enabled = user == null;
        PlayerLevelWidget.enabled = user == null;

        // Placeholder that stays visible when no leaderboard tier matches the trophy count.
        Rank.SetText("---");

        var sim = Anvil.BuilderSim;
        var player = sim.Player;

        PlayerName.SetText(user == null ? player.Name : user.Name);

        // A user with no patron is reported and given "zeus", which changes the passed UserInfo
        // itself, so later calls with the same object no longer hit this case.
        if (user != null && user.Patron.IsNullOrEmpty())
        {
            string message = RTSData.LocStringFormat("user_has_no_god", user.BFID);
            Anvil.SendSilentClientException(message); // log this

            user.Patron = "zeus";
        }
        ChangeNameButton.SetGameObjectActive(user == null);
        ChangeNameIcon.SetGameObjectActive(user == null);

        // The own profile uses the sim's current god; another user's patron id is looked up, and
        // an unknown id falls back to "zeus" just below.
        ProtoGod protoGod = user == null ? sim.GetCurrentGod() : RTSData.LoadedData.GetProtoObject<ProtoGod>(user.Patron, false);
        if (protoGod == null)
        {
            protoGod = RTSData.LoadedData.GetProtoObject<ProtoGod>("zeus", false);
        }

        GodBG.sprite = UIManager.GetUISpriteByName(protoGod.VersusBackgroundImage);
        MarbleBG.color = UIHelpers.HexToColor(protoGod.GodBGColor);
        GodImage.sprite = UIManager.GetUISpriteByName(protoGod.GodLargeIcon);

        GodName.SetText(protoGod.GodFriendlyName);
        GodExclusiveBadge.sprite = UIManager.GetUISpriteByName(protoGod.ExclusiveCardBadge);
        GodExclusiveBadge.AddTooltip(RTSData.LocStringFormat("god_exclusive", protoGod.GodFriendlyName).ToString(), RTSData.LocStringFormat("god_exclusive_tooltip_msg", protoGod.GodFriendlyName).ToString());

        // Trophies come from the sim's trophies resource for the own profile and from
        // UserInfo.Trophies otherwise.
        ProtoLeaderboardTier protoTier = ProtoLeaderboardTier.GetTierForTrophies(user == null ? sim.GetResourceAmount(RTSResource.trophies).ToInt() : user.Trophies);
        if (protoTier != null)
        {
            PvPRankImage.SetSprite(UIManager.GetUISpriteByName(protoTier.Icon));
            Rank.SetText(protoTier.FriendlyName);
        }

        // A null guild name means "no guild": for the own profile that is when the current guild
        // is null, for another user when GuildName is null.
        string guildName = user == null ? (GuildManagerUX.Instance.CurrentGuild != null ? GuildManagerUX.Instance.CurrentGuild.Name : null) : user.GuildName;

        // NoGuildLabel is narrowed again in the no-guild branch, where it shows only for another
        // user.
        NoGuildLabel.SetActive(guildName == null);
        GuildInfoPanel.SetActive(guildName != null);
        NoGuildPanel.SetActive(guildName == null);
        NoGuildAlyx.SetActive(user == null && guildName == null);

        if (guildName != null)
        {
            ProfileGuildName.SetText(guildName);
            // A GuildMember supplies its own rank; any other case looks up the rank of the local
            // player's BFID.
            GuildRank.SetText(UIHelpers.GuildMemberRankLocString(user is Guild.GuildMember ? (user as Guild.GuildMember).GuildRank : GuildManagerUX.Instance.GetGuildMemberRank(player.BFID)));
        }
        else
        {

            NoGuildLabel.SetActive(user != null);

            JoinGuildButton.SetActive(user == null);
            NoGuildInfoLabel.SetActive(user == null);

            // Inviting is offered only when viewing a guildless user while the local player
            // belongs to a guild.
            InviteToGuildButton.SetActive(user != null && user.GuildName == null && GuildManagerUX.Instance.CurrentGuild != null);

            // The label switches to "Disinvite" for already invited users; otherwise it is not
            // rewritten here.
            if (user != null && GuildManagerUX.Instance.IsUserInvited(user.BFID))
            {
                InviteToGuildLabel.SetText(RTSData.LocString("Disinvite"));
            }
        }

        // Gifting is offered only when the viewed user is a member of the local player's current
        // guild.
        SendGiftButton.SetGameObjectActive(user != null && guildName != null && GuildManagerUX.Instance.CurrentGuild != null && GuildManagerUX.Instance.CurrentGuild.ContainsMember(user.BFID));

        FriendButton.SetGameObjectActive(user != null);

        GodSlider.Show(false, -1F, null);

        if (user != null)
        {
            UIManager.Instance.HideConnectingPopup();

            PlayerLevelWidget.ResourceValue.SetText(user.Level.ToString());

            TrophiesWidget.ResourceValue.SetText(string.Format("<sprite name=\"trophies\">{0}", user.Trophies));

            // Three friend states: a friend can be unfriended, a pending request disables the
            // button, anyone else can be added.
            if (FriendManagerUX.Instance.IsFriend(user.BFID))
            {
                FollowLabel.SetText(RTSData.LocString("Unfriend"));
                FriendButton.GetComponent<BFButton>().interactable = true;

            }
            else if (FriendManagerUX.Instance.SentFriendRequestTo(user.BFID))
            {
                FollowLabel.SetText(RTSData.LocString("Request Sent"));
                FriendButton.GetComponent<BFButton>().interactable = false;
            }
            else
            {
                FollowLabel.SetText(RTSData.LocString("Add Friend"));
                FriendButton.GetComponent<BFButton>().interactable = true;
            }
        }

        // The league stays locked unless the PvP unlock quest is unset or completed in the local
        // sim; while locked the trophies widget is hidden.
        bool showLock = true;

        ProtoQuest protoQuest = RTSData.ProtoGlobals.PvpUnlockQuestId.Proto as ProtoQuest;

        if (protoQuest == null || Anvil.BuilderSim.QuestManager.IsQuestCompleted(protoQuest.Id))
        {
            showLock = false;

        }

        if (LeagueLockedIcon != null)
        {
            LeagueLockedIcon.SetActive(showLock);
        }

        if (TrophiesWidget != null)
        {
            TrophiesWidget.SetGameObjectActive(!showLock);
        }

        UpdateSharedCard(user);
    }

    /// <summary>
    /// Picks the card to show, clears it if it cannot be displayed, then configures SharedCard. For
    /// example, with an unlock level of 10 and the local player at level 7, an empty own slot shows
    /// "Lv 10" and has no click callback; at level 10 there is no lock text and clicking opens
    /// ShareCardDialog.
    /// </summary>
    public void UpdateSharedCard(UserInfo user)
    {
        RTSBuilderSim sim = Anvil.BuilderSim;
        PlayableCard.SetupState playableSetup;
        RuntimeCardReference runtimeCardReference = RuntimeCardReference.Null;

        if (user == null)
        {
            // The own shared card is stored as a proto id and is resolved to a card instance to
            // obtain its runtime reference.
            ProtoId shardCardId = Anvil.BuilderSim.SharedCard;
            if (shardCardId.IsNotNull)
            {
                RTSCardInstanceData cardData = Anvil.BuilderSim.CardManager.GetInstance(shardCardId);

                if (cardData != null)
                {
                    runtimeCardReference = cardData.CardReference;
                }
            }
        }
        else
        {
            runtimeCardReference = user.SharedCard;
        }

        int shareCardLevel = RTSData.ProtoGlobals.LevelSharedCardUnlocksAt;
        // The level is always taken from the local player's XP, even when another user is shown.
        int playerLevel = RTSData.LoadedData.GetPlayerRankForXp(Anvil.BuilderSim.PlayerXp).Level;

        if (runtimeCardReference.IsNotNull)
        {

            // Don't display your card as hidden.
            if (runtimeCardReference.CardProto.Hidden || runtimeCardReference.CardProto.Deleted)
            {
                runtimeCardReference = RuntimeCardReference.Null;
            }
        }

        if (runtimeCardReference.IsNull)
        {
            playableSetup = new PlayableCard.SetupState { Mode = PlayableCard.Mode.ShareCard };

            if (user == null && playerLevel < shareCardLevel)
            {
                playableSetup.LockReason = RTSData.LocStringFormat("Lv {0}", shareCardLevel).ToString();
            }
        }
        else
        {
            playableSetup = new PlayableCard.SetupState
            {
                CardInstanceData = user != null ? null : sim.CardManager.GetFirstInstanceofProtoID(runtimeCardReference.CardProto.Id),
                CardReference = runtimeCardReference,
                Mode = PlayableCard.Mode.ShareCard,
            };
        }

        // Only the local player can change the shared card, and only once the unlock level is
        // reached.
        if (user == null && playerLevel >= shareCardLevel)
        {
            playableSetup.Callback = (card) =>
            {
                UIManager.Instance.PushDialog<ShareCardDialog>();

            };
        }

        SharedCard.Setup(playableSetup);
    }
}
