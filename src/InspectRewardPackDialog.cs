/*
 * Shows a reward chest's name, description and image, plus either its detailed description or its
 * odds, toggled by the info button. Setup stores a SetupState that every later method reads. While
 * the cost is visible, Update recomputes the gem cost each frame. When the chest becomes ready,
 * Update hides the cost and switches the main button to claiming. The main button claims a ready
 * chest, starts unlocking when the setup state allows it, or otherwise opens GemUseDialog. After a
 * claim or a gem use the dialog closes the next time it regains focus.
 */
using System.Collections.Generic;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Math;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class InspectRewardPackDialog : DialogBase
{
    public Image BG;
    public BFFader BGFader;

    SetupState _setupState;

    public TextMeshProUGUI Title;
    public TextMeshProUGUI Description;
    public Image PackImage;
    public CostText Cost;
    public TextMeshProUGUI ButtonLabel;
    public BFScrollPanel DescriptionScrollPanel;
    public Image InfoButtonBackground;

    /// <summary>
    /// The info button is tinted blue while the detailed description is shown and orange while the
    /// odds are shown.
    /// </summary>
    readonly Color _infoButtonDescriptionColor = new Color(0f, 0.502f, 1f);
    readonly Color _infoButtonOddsColor = new Color(1f, 0.541f, 0f);

    bool _showingOdds;
    bool _exitOnFocus;
    /// <summary>
    /// Set by UpdateCost once the chest is ready and never cleared here, so from then on the main
    /// button claims instead of unlocking.
    /// </summary>
    bool _chestIsNowReadyToOpen;

    #region Public

    public class SetupState
    {
        public RewardChest rewardChest;
        public int chestSlotIdx;
        public bool canStartUnlocking;
        public System.Action callback;
        public bool showOddsOnOpen;
    };

    public override void Setup(System.Object state, System.Action callback)
    {
        // The state must be a SetupState, because the chest, slot index and callback are all read
        // from it later.
        _setupState = state as SetupState;

        Title.SetText(_setupState.rewardChest.Chest.ChestName);
        Description.SetText(_setupState.rewardChest.Chest.CardPackDescription);
        PackImage.sprite = UIManager.GetUISpriteByName(_setupState.rewardChest.Chest.DetailImage);

        if (_setupState.showOddsOnOpen)
            ShowOdds();
        else
            ShowDetailedDescription();

        base.Setup(state, callback);
    }

    private void ShowDetailedDescription()
    {
        InfoButtonBackground.color = _infoButtonDescriptionColor;
        _showingOdds = false;
        // The chest's description reference is resolved and cast to a shop item description; the
        // odds view does the same with OddsDescription.
        ProtoShopItemDescription description = (ProtoShopItemDescription)_setupState.rewardChest.Chest.DetailedDescription.Proto;
        PopulateDescriptionInset(description);
    }

    private void ShowOdds()
    {
        InfoButtonBackground.color = _infoButtonOddsColor;
        _showingOdds = true;
        ProtoShopItemDescription oddsDescription = (ProtoShopItemDescription)_setupState.rewardChest.Chest.OddsDescription.Proto;
        PopulateDescriptionInset(oddsDescription);
    }

    private void PopulateDescriptionInset(ProtoShopItemDescription shopItemDescription)
    {
        // Without a scroll panel no lines are shown, but the button colour and _showingOdds have
        // already changed.
        if (DescriptionScrollPanel != null)
        {
            // The setup function is assigned before SetupObjects, so each created child is filled
            // from the description line at its index. It is sized to the content panel's current
            // width, and its links are routed to OnLinkCallback.
            DescriptionScrollPanel.SetupObjectFunction = (index, child) =>
            {
                RectTransform rectTransform = (RectTransform)DescriptionScrollPanel.ContentPanel;
                ShopDescriptionLine descriptionLine = child.GetComponent<ShopDescriptionLine>();
                descriptionLine.Setup(shopItemDescription.DescriptionLines[index], rectTransform.rect.width, OnLinkCallback);
            };

            DescriptionScrollPanel.SetupObjects(shopItemDescription.DescriptionLines);
        }
    }

    #endregion

    #region Unity Overrides

    protected override void Update()
    {
        base.Update();

        // The cost is only refreshed while it is visible; once UpdateCost hides it, refreshing
        // stops.
        if (Cost.gameObject.activeSelf)
        {
            UpdateCost();
        }
    }

    void UpdateCost()
    {
        if (_setupState.rewardChest.IsReadyToOpen(EVVONEX.Anvil.Anvil.BuilderSim.Now))
        {
            Cost.SetGameObjectActive(false);
            _chestIsNowReadyToOpen = true;
        }
        else
        {
            FixedPointNumber seconds;
            FixedPointNumber premiumCost;

            if (_setupState.rewardChest.IsUnlocking(EVVONEX.Anvil.Anvil.BuilderSim.Now))
            {
                // While unlocking, the time left is the finish time minus now, e.g. a finish 90
                // seconds away gives 90. Otherwise the chest's full unlock duration is priced.
                seconds = (FixedPointNumber)(_setupState.rewardChest.UnlockFinishTime - EVVONEX.Anvil.Anvil.BuilderSim.Now).TotalSeconds;
            }
            else
            {
                seconds = _setupState.rewardChest.Chest.SecondsToUnlock;
            }

            premiumCost = EVVONEX.Anvil.Anvil.BuilderSim.GetPremiumCostForTime(seconds, RTSBuilderSim.CostForTime.Default);
            Cost.Setup(RTSResource.gems, premiumCost);
        }
    }

    public override void Show()
    {
        base.Show();

        // Turn on fader
        BGFader.Show(null, true);

        BFAudioManager.PlaySound("ui_card_zoom_in");
    }

    public override void OnFocused()
    {
        base.OnFocused();

        // _exitOnFocus is set after a claim or by the gem dialog's callback, so the dialog closes
        // once focus returns to it.
        if (_exitOnFocus)
            OnExitButtonClicked();
    }

    #endregion

    #region Button Handlers

    public void OnButtonClicked()
    {
        if (_chestIsNowReadyToOpen)
        {
            RewardChestClaimCommand cmd = new RewardChestClaimCommand(_setupState.chestSlotIdx);
            // If the claim cannot run, the method returns without arming _exitOnFocus, and the
            // dialog stays open.
            if (cmd.CanExecute(EVVONEX.Anvil.Anvil.BuilderSim))
            {
                var serverAction = EVVONEX.Anvil.Anvil.UxManager.ProcessBuilderCommand(cmd);
            }
            else
            {
                return;
            }

            _exitOnFocus = true;
        }
        else
        {
            if (_setupState.canStartUnlocking)
            {
                RewardChestStartUnlockCommand cmd = new RewardChestStartUnlockCommand(_setupState.chestSlotIdx);
                List<string> message = new List<string>();
                // If unlocking cannot start, nothing happens and the dialog stays open; message
                // only collects the reasons.
                if (cmd.CanExecute(EVVONEX.Anvil.Anvil.BuilderSim, message))
                {
                    EVVONEX.Anvil.Anvil.UxManager.ProcessBuilderCommand(cmd);

                    if (_setupState.callback != null)
                    {
                        _setupState.callback();
                    }

                    // This closes at once, because no other dialog was pushed on top.
                    OnExitButtonClicked();
                }
            }
            else
            {
                // The gem dialog gets the chest slot as its value. Its callback runs the setup
                // callback and delays closing until this dialog is focused again.
                GemUseDialog.SetupData data = new GemUseDialog.SetupData
                {
                    type = GemUseDialog.GemUseCases.UnlockChest,
                    value = _setupState.chestSlotIdx,
                    callback = () =>
                    {
                        if (_setupState.callback != null)
                        {
                            _setupState.callback();
                        }

                        _exitOnFocus = true;
                    },
                };

                UIManager.Instance.PushDialog<GemUseDialog>(data);
            }
        }
    }

    private void OnLinkCallback(string link)
    {
        bfgManager.showWebBrowser(link);
    }

    #endregion Buttons Handlers

    public override void OnExitButtonClicked()
    {
        base.OnExitButtonClicked();
        BFAudioManager.PlaySound("ui_card_zoom_out");
    }

    public void OnInfoButtonClicked()
    {
        if (_showingOdds)
        {
            ShowDetailedDescription();
        }
        else
        {
            ShowOdds();
        }
    }
}
