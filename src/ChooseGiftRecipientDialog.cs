/*
 * Dialog for splitting one stack of gift cards among guild members other than the player. Setup
 * reads the gift proto and available count, takes the per-player cap from the card proto, and
 * preselects an initial member with one gift. _recipientDict maps BFID to the chosen amount. Each
 * row's callback applies a signed change, clamps the result at zero and drops zero entries.
 * UpdateGiftAmount then recomputes the totals, and the panel is redrawn. Show rebuilds the
 * recipient list and scrolls to the preselected member. Sending builds a SendGiftsCommand from the
 * dictionary, checks it, and retries once after refreshing guild membership if the check fails.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core;
using System.Text.RegularExpressions;
using System.Linq;
using EVVONEX.Session;
using EVVONEX.Stats;
using EVVONEX.Anvil;

public class ChooseGiftRecipientDialog : DialogBase
{
    public class SetupState
    {
        /// <summary>
        /// Key is the gift card's proto id; value is how many of it are available to give.
        /// </summary>
        public KeyValuePair<ProtoId, int> GiftData;

        public UserInfo InitialPlayer;
        /// <summary>
        /// -1 means no member is preselected.
        /// </summary>
        public long InitialPlayerBFID = -1;
    }

    public BFScrollPanel ScrollPanel;
    public PlayableCard GiftCard;
    public TMP_InputField SearchInput;
    public TextMeshProUGUI GiftTotalLabel;
    public TextMeshProUGUI GiftPerPlayerTotalLabel;
    public Sprite GiftSprite;
    List<UserInfo> _recipients;
    /// <summary>
    /// Amount chosen per member BFID. An entry exists only while its amount is positive, and
    /// entries stay when a search hides a member.
    /// </summary>
    Dictionary<long, int> _recipientDict = new Dictionary<long, int>();
    int _totalGiftsDistributed;

    // gift limitations
    int _giftTotalAmount;
    int _maxGiftPerPlayer;
    int _totalPlayersSent;

    ProtoId _giftProtoId;

    public BFButton SendGiftsButton;

    SetupState _setupState;

    public override void Setup(object state, Action callback)
    {
        _setupState = state as SetupState;
        var giftData = _setupState.GiftData;
        _giftProtoId = giftData.Key;

        RuntimeCardReference giftCardRef = new RuntimeCardReference(_giftProtoId, 1);
        GiftCard.Setup(new PlayableCard.SetupState
        {
            CardReference = giftCardRef,
            Mode = PlayableCard.Mode.Gift
        });

        _giftTotalAmount = giftData.Value;
        _maxGiftPerPlayer = giftCardRef.CardProto.MaxGiftableToIndividual;

        GiftTotalLabel.SetText(RTSData.LocStringFormat("Limit {0} Total", _giftTotalAmount));
        GiftPerPlayerTotalLabel.SetText(RTSData.LocStringFormat("Limit {0} Per Player", _maxGiftPerPlayer));

        Guild currentGuild = GuildManagerUX.Instance.CurrentGuild;
        _recipients = new List<UserInfo>(currentGuild.GuildMembers.Count);
        foreach (var m in currentGuild.GuildMembers)
        {
            if (m.BFID == Anvil.BuilderSim.Player.BFID)
            {
                continue;
            }

            _recipients.Add(m);
            // The preselected member starts with one gift and is stored so Show can scroll to
            // them.
            if (_setupState.InitialPlayerBFID != -1 && m.BFID == _setupState.InitialPlayerBFID)
            {
                _recipientDict[m.BFID] = 1;
                _setupState.InitialPlayer = m;
            }
        }

        // Members are cast to Guild.GuildMember and sorted by ascending GuildRank.
        _recipients.Sort((a, b) =>
        {
            return ((Guild.GuildMember)a).GuildRank.CompareTo(((Guild.GuildMember)b).GuildRank);
        });

        ScrollPanel.SetupObjectFunction = (int index, Transform child) =>
        {
            GiftRecipientItem item = child.GetComponent<GiftRecipientItem>();
            UserInfo userInfo = _recipients[index];
            // Each row gets its stored amount, the per-player cap and the number still unassigned.
            // The callback adds a signed change: a stored 2 with a change of -3 gives max(0, -1) =
            // 0, and the entry is removed.
            item.Setup(userInfo, _maxGiftPerPlayer, _recipientDict.GetOrDefault(userInfo.BFID), _giftTotalAmount - _totalGiftsDistributed, amount =>
            {
                _recipientDict[userInfo.BFID] = Math.Max(0, _recipientDict.GetOrDefault(userInfo.BFID) + amount);
                if (_recipientDict[userInfo.BFID] == 0)
                {
                    _recipientDict.Remove(userInfo.BFID);
                }

                UpdateGiftAmount();
                // The whole panel is redrawn so every row sees the new unassigned count.
                ScrollPanel.Refresh();
            });
        };
        UpdateGiftAmount();

        base.Setup(state, callback);
    }

    void UpdateGiftAmount()
    {
        // Totals are rebuilt from scratch. With {A:2, B:1} out of 5, three gifts go to two players
        // and 2 remain, shown in white; at 0 remaining the count turns red.
        _totalGiftsDistributed = 0;
        _totalPlayersSent = 0;

        foreach (int amount in _recipientDict.Values)
        {
            _totalGiftsDistributed += amount;

            if(amount > 0)
            {
                _totalPlayersSent++;
            }
        }

        if (_totalPlayersSent <= 0)
        {
            SendGiftsButton.SetAvailable(false);
        }
        else
        {
            SendGiftsButton.SetAvailable(true);
        }

        int remainingGifts = _giftTotalAmount - _totalGiftsDistributed;
        GiftCard.CardCountText.SetText("x" + remainingGifts);

        if (remainingGifts <= 0)
        {
            GiftCard.CardCountText.color = Color.red;
        }
        else
        {
            GiftCard.CardCountText.color = Color.white;
        }
    }

    public override void Show()
    {
        base.Show();

        PopulateRecipients();

        ScrollPanel.ScrollToItem(_setupState.InitialPlayer);
    }

    public void OnSearchUsersClick()
    {
        string text = SearchInput.text;

        // Both branches search only when the text is non-empty, so an empty search leaves the list
        // unchanged.
        if (Regex.IsMatch(text, @"^[0-9]*$"))
        {
            if (!text.IsNullOrEmpty())
            {
                PopulateRecipients(text);
            }
        }
        else if (!text.IsNullOrEmpty())
        {
            PopulateRecipients(text);
        }
    }

    void PopulateRecipients(string text = null)
    {
        Guild currentGuild = GuildManagerUX.Instance.CurrentGuild;
        _recipients = new List<UserInfo>(currentGuild.GuildMembers.Count);
        foreach (var m in currentGuild.GuildMembers)
        {
            if(m.BFID == Anvil.BuilderSim.Player.BFID)
            {
                continue;
            }
            // Matches a case-insensitive name substring or the exact BFID. For example, "12"
            // matches the name "Ab12", or BFID 12 but not BFID 120.
            if (text.IsNullOrEmpty() || m.Name.ToLower().Contains(text.ToLower()) || m.BFID.ToString() == text)
            {
                _recipients.Add(m);
            }
        }

        _recipients.Sort((a, b) =>
        {
            return ((Guild.GuildMember)a).GuildRank.CompareTo(((Guild.GuildMember)b).GuildRank);
        });

        ScrollPanel.SetupObjects(_recipients);
    }

    public void OnClickClearSearch()
    {
        PopulateRecipients();
    }

    public void OnClickChangeGifts()
    {
        // Gifts can be changed only while the inventory holds some. This dialog is closed and gift
        // selection reopens with the same preselected BFID.
        if (Anvil.BuilderSim.CardManager.GiftInventory.Count > 0)
        {
            UIManager.Instance.PopDialog(this);
            UIManager.Instance.PushDialog<SelectGiftDialog>(_setupState.InitialPlayerBFID);
        }
        else
        {
            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("can't_gift"), RTSData.LocString("no_gift_to_send"));
        }
    }

    public void OnClickSendGifts()
    {
        // Nothing is sent when no member has a positive amount.
        if (_recipientDict.Count == 0)
        {
            return;
        }

        SendGiftsCommand cmd = new SendGiftsCommand(_giftProtoId, _recipientDict);
        List<string> errors = new List<string>();
        // CanExecute fills errors on failure. The guild membership is then refreshed and the same
        // command sent if the refresh succeeds; otherwise the first error is shown.
        if (cmd.CanExecute(Anvil.BuilderSim, errors))
        {
            SendCommand(cmd);
        }
        else
        {
            // we may be out of guild sync'ed up, let's try to refresh first
            GuildManagerUX.Instance.RefreshGuildMembership(success =>
            {
                if (success)
                {
                    SendCommand(cmd);
                }
                else
                {
                    UIManager.Instance.ShowErrorBox("Could not send Gifts!", errors[0]);
                }
            });
        }
    }

    void SendCommand(SendGiftsCommand cmd)
    {
        // On completion it shows a toast, closes the dialog and logs the stat. The card id is the
        // statId followed by the stars as two digits, so 3 stars gives a "03" suffix. Gift
        // selection reopens if gifts remain in the inventory.
        Anvil.UxManager.ProcessBuilderCommand(cmd, results =>
        {
            UIManager.ToasterInstance.PushToaster(new ToasterMessage.MessageData()
            {
                Icon = GiftSprite,
                Text = "Gift Sent!",
            });
            UIManager.Instance.PopDialog(this);

            RuntimeCardReference giftCardRef = new RuntimeCardReference(_giftProtoId, 1);
            string giftCardId = giftCardRef.CardProto.statId + giftCardRef.Stars.ToString("00");
            StatsTracking.LogBFEGiftSent(giftCardId, _totalGiftsDistributed, _totalPlayersSent, _giftTotalAmount);

            if (Anvil.BuilderSim.CardManager.GiftInventory.Count > 0)
            {
                UIManager.Instance.PushDialog<SelectGiftDialog>(_setupState.InitialPlayerBFID);
            }
        });
    }
}
