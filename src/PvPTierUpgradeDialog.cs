/*
 * Plays the promotion from one PvP leaderboard tier to another and lists the card rewards. Setup
 * sets both tier icons and the new league name and hides the tap prompt. Show hides the loading
 * screen, hides the current-tier slider and shows the new one; only when that finishes does it
 * bump the new icon, fade in the rank-up and reward panels, build the cards and show the tap
 * prompt. The _running flag blocks closing until then, and Hide runs the caller's CloseCallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Anvil;
using EVVONEX.Core.Localization;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Session;
using EVVONEX.Stats;
using UnityEngine;
using UnityEngine.UI;

public class PvPTierUpgradeDialog : DialogBase
{
    public BFSlider CurrentTierSlider;
    public Image CurrentTierImage;

    public BFSlider NewTierSlider;
    public Image NewTierImage;
    public GameObject NewTierBumpFX;

    public BFFader RankUpFader;

    public BFFader CardRewardsFader;
    public BFFader AndMoreFader;

    public GameObject PlayableCardPrefab;
    public GameObject CardsPanel;
    public TMPro.TextMeshProUGUI LeagueText;
    public TMPro.TextMeshProUGUI AndXMoreLabel;
    public TMPro.TextMeshProUGUI TapToContinueLabel;

    private SetupState _setupState;

    /// <summary>
    /// Starts true so OnExitButtonClicked ignores taps during the intro, and is cleared only at the
    /// end of the NewTierSlider completion callback.
    /// </summary>
    private bool _running = true;

    public class SetupState
    {
        public ProtoLeaderboardTier CurrentTier;
        public ProtoLeaderboardTier NewTier;
        public List<ProtoCard> CardRewards;
        public Action CloseCallback;
    }

    public override void Setup(object state, Action callback)
    {
        _setupState = state as SetupState;

        CurrentTierImage.SetSprite(UIManager.GetUISpriteByName(_setupState.CurrentTier.Icon));
        NewTierImage.SetSprite(UIManager.GetUISpriteByName(_setupState.NewTier.Icon));
        LeagueText.SetText(_setupState.NewTier.FriendlyName);
        TapToContinueLabel.SetGameObjectActive(false);

        base.Setup(state, callback);
    }

    public override void Show()
    {
        base.Show();

        UIManager.Instance.LoadingScreen.SetGameObjectActive(false);

        CurrentTierSlider.Hide();
        NewTierSlider.Show(() =>
        {
            NewTierImage.transform.AsRectTransform().Bump(0, () =>
            {
                NewTierBumpFX.SetActive(true);
            });


            RankUpFader.Show(null, true);
            CardRewardsFader.Show(null, true);
            SetupRewardCards();

            TapToContinueLabel.SetGameObjectActive(true);
            _running = false;
        });
    }

    void SetupRewardCards()
    {
        // At most ten cards are shown. For example, 14 rewards gives 4 extra, trims the list to
        // the first 10 and sets "And 4 more!"; 7 rewards gives 0, and AndMoreFader is never shown.
        int additionalCards = Math.Max(_setupState.CardRewards.Count - 10, 0);
        AndXMoreLabel.SetText("And " + additionalCards + " more!");

        if (additionalCards > 0)
        {
            // This replaces the list on the SetupState object passed in, so afterwards that object
            // holds only the first ten cards.
            _setupState.CardRewards = _setupState.CardRewards.GetRange(0, 10);
        }

        // separate from other elements
        AndXMoreLabel.transform.SetParent(null, true);

        UIHelpers.SetupContainer<PlayableCard, ProtoCard>(PlayableCardPrefab, CardsPanel, _setupState.CardRewards,
            (card, protoCard) =>
            {
                card.Setup(new PlayableCard.SetupState
                {
                    ProtoCard = protoCard,
                    Mode = PlayableCard.Mode.Mini
                });
                var cardTooltip = protoCard.UxId.Proto as ProtoCardUX;
                if (cardTooltip != null)
                {
                    card.AddTooltip(cardTooltip.FriendlyName, cardTooltip.FriendlyDesc);
                }
                
                var layout = card.GetComponent<LayoutElement>();
                // Gives every mini card the same preferred width in the panel's layout.
                layout.preferredWidth = 65;
            });

        // restore to container for proper layout and deleting
        AndXMoreLabel.transform.SetParent(CardsPanel.transform, true);

        if (additionalCards > 0)
        {
            AndMoreFader.Show(null, true);
        }
    }

    public override void OnExitButtonClicked()
    {
        if (_running)
        {
            return;
        }
        
        base.OnExitButtonClicked();
    }

    public override void Hide()
    {
        base.Hide();

        // The loading screen hidden in Show is switched back on only when a CloseCallback was
        // supplied.
        if (_setupState.CloseCallback != null)
        {
            _setupState.CloseCallback();

            UIManager.Instance.LoadingScreen.SetGameObjectActive(true);
        }
    }


}
