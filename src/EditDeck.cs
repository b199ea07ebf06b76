/*
 * Keeps a six-slot battle deck for the current god in step between the card grid UI and the
 * builder sim's army. Setup copies the army's battle deck, minus its first entry, into
 * _currentDeck. SetupCurrentDeck then draws those slots along with the god power card, the god's
 * skills and the exclusive badge. OnClickCard either puts a clicked card into the first empty slot
 * or takes a deck card out. SaveDeck then rebuilds the full deck list, validates it as a
 * SetDeckCommand and applies it. A failed save is undone by reloading from the army through Setup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Anvil;
using EVVONEX.Core.Localization;
using EVVONEX.PELMEVEL;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.UX.RTS;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using EVVONEX.PELMEVEL.RTS.ProtoData;

public class EditDeck : MonoBehaviour
{
    public GameObject CardsPanel;  
    public GameObject PlayableCardPrefab; 
    public GodPowerCard GodPower;
    public GameObject GodSkillsPanel;
    public GameObject SkillSliderPrefab;
    public TextMeshProUGUI GodName;
    public Image GodExclusiveBadge;
    public GameObject PassiveLabel;            
    
    public Action<bool> CardsUpdated;

    /// <summary>
    /// Deck slots after the god power card. ProtoId.Null marks an empty slot, and SetupCurrentDeck
    /// reads each slot by its card's sibling index in CardsPanel.
    /// </summary>
    private List<ProtoId> _currentDeck = new List<ProtoId>();
        
    public void Setup()
    {
        _currentDeck = new List<ProtoId>();
        // Entry 0 of the army deck goes to GodPower, so the slots read entries 1..6. With
        // BattleCardDeckCount 4, the slots hold BattleDeck[1..3] followed by three Null entries.
        for (int i = 1; i <= 6; ++i)
        {
            if (i < Anvil.BuilderSim.Army.BattleCardDeckCount)
            {
                _currentDeck.Add(Anvil.BuilderSim.Army.BattleDeck[i]);
            }
            else
            {
                _currentDeck.Add(ProtoId.Null);
            }
        }
        SetupCurrentDeck();
    }
    
        
    private void SetupCurrentDeck()
    {
        UIHelpers.SetupContainer<PlayableCard, ProtoId>(PlayableCardPrefab, CardsPanel, _currentDeck, (card, idx) =>
        {
            var socketLock = card.SocketLock.gameObject;
            // The slot is chosen by sibling index, and the callback's second argument is used only
            // as a card id.
            var index = card.transform.GetSiblingIndex();
            if (index < _currentDeck.Count && _currentDeck[index].IsNotNull)
            {
                var cardData = Anvil.BuilderSim.CardManager.GetInstance(idx);
                // The pop plays only when a new card lands in a slot whose card panel was hidden,
                // that is, a slot that was empty on the previous render.
                var showPop = card.CardData != cardData && !card.CardPanel.gameObject.activeInHierarchy;
                card.Setup(new PlayableCard.SetupState { CardInstanceData = cardData, Callback = OnClickCard, Mode = PlayableCard.Mode.Battle });
                card.Socket.SetGameObjectActive(true);
                card.Shadow.SetGameObjectActive(false);
                if (showPop)
                {
                    card.Pop();
                }
                card.SocketLockHint.SetText(string.Empty);
                
                _currentDeck[index] = cardData.CardId;
            } 
            else
            {
                card.SetMode(PlayableCard.Mode.SocketOnly);
                // Empty slots at or past NumberOfCardsInDeck - 1 show a lock. With
                // NumberOfCardsInDeck 5, slots 4 and 5 are locked and slots 0..3 stay open.
                var lockIndex = Anvil.BuilderSim.Army.NumberOfCardsInDeck - 1;
                socketLock.SetActive(index >= lockIndex);
                if (socketLock.activeSelf)
                {
                    // The slot number is index + 1 because slot i holds BattleDeck[i + 1]. A rank
                    // of -1 switches the hint to the shared card label.
                    var deckSlotUnlockRank = ProtoTempleLevel.GetBattleDeckSlotUnlockRank(index+1);
                    if (deckSlotUnlockRank > -1)
                    {
                        card.SocketLockHint.SetText($"{RTSData.LocStringFormat("Temple Star {0}", deckSlotUnlockRank)}");
                    }
                    else
                    {
                        card.SocketLockHint.SetText($"{RTSData.LocString("Shared Card")}");
                    }
                    socketLock.AddTooltip($"{RTSData.LocString("Locked")}", $"{RTSData.LocStringFormat("Temple Star {0} Required", deckSlotUnlockRank)}");				
                }
                // Hiding the panel is what lets the pop check above fire when this slot is filled
                // later.
                card.CardPanel.gameObject.SetActive(false);
                
            }
        });
        
        var card = Anvil.BuilderSim.CardManager.GetInstance(Anvil.BuilderSim.Army.BattleDeck[0]);
        GodPower.Setup(card);
        var currentGod = Anvil.BuilderSim.GetCurrentGod();
        // Only offense abilities whose UX proto is not Hidden are listed, sorted by the temple
        // level they require. PassiveLabel is hidden when none remain.
        var godSkills = currentGod.OffenseAbilities.Where(a=>((ProtoAbilityUx)((ProtoAbility)a.Proto).UxId.Proto).Hidden==false).OrderBy(a=>((ProtoAbility)a.Proto).RequiredTempleLevel).ToList();
        PassiveLabel.SetGameObjectActive(godSkills.Count > 0);
        UIHelpers.SetupContainer<SkillXPSlider, ProtoId>(SkillSliderPrefab, GodSkillsPanel, godSkills, (skillSlider, protoId) =>
        {
            var skill = (ProtoAbility) protoId.Proto;
            skillSlider.Setup(skill, currentGod);
            // Turning off the LayoutElement and letting width drive height makes each slider's
            // size follow the panel width rather than its preferred size.
            skillSlider.GetComponent<LayoutElement>().enabled = false;
            skillSlider.GetComponent<AspectRatioFitter>().aspectMode = AspectRatioFitter.AspectMode.WidthControlsHeight;
            skillSlider.Level.SetGameObjectActive(false);
            var ux = skill.UxId.Proto as ProtoAbilityUx;
            skillSlider.AddTooltip(ux.FriendlyName, ux.FriendlyDescription);
        });

        GodName.SetText(currentGod.GodFriendlyName);
        GodExclusiveBadge.sprite = UIManager.GetUISpriteByName(currentGod.ExclusiveCardBadge);
        GodExclusiveBadge.AddTooltip($"{RTSData.LocStringFormat("god_exclusive", currentGod.GodFriendlyName)}", $"{RTSData.LocStringFormat("god_exclusive_tooltip_msg", currentGod.GodFriendlyName)}");				
    }  
    
    /// <summary>
    /// Returns true when the command passes validation and goes to the UX manager. Otherwise it
    /// shows the joined error messages in a message box, returns false and leaves _currentDeck
    /// untouched.
    /// </summary>
    bool SaveDeck()
    {
        // Example: with BattleDeck.Count 7 and slots [A, Null, B, Null, Null, Null], the list
        // becomes [G, A, B, Null, Null, Null, Null], so empty slots move to the end.
        var cards = new List<ProtoId>() { GodPower.CardData.CardId};
        cards.AddRange(_currentDeck);
        cards.RemoveAll(a => a.IsNull);
        if (cards.Count < Anvil.BuilderSim.Army.BattleDeck.Count)
        {
            while (cards.Count < Anvil.BuilderSim.Army.BattleDeck.Count)
            {
                cards.Add(ProtoId.Null);
            }
        }
        var command = new SetDeckCommand(new List<ProtoId>(cards));

        var result = command.EvaluateExecute(Anvil.BuilderSim);
        if (result.Passed)
        {
            Anvil.UxManager.ProcessBuilderCommand(command, null);
            return true;
        }
        UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly,
            RTSData.LocString("invalid_card"), result.GetJoinedErrorMessages("\n"),
            null, null);
        return false;    }
    /// <summary>
    /// Not-in-deck cards go to the first empty slot. Deck cards are removed, except the pinned god
    /// card, which opens god switching. Each change is saved at once.
    /// </summary>
    public void OnClickCard(PlayableCard cardClicked)
    {
        if (cardClicked.CardData == null)
        {
            return;
        }
        if (_currentDeck.Contains(cardClicked.CardData.CardId) == false)
        {		
            var manager = Anvil.BuilderSim.CardManager;
            var cardData = manager.GetInstance(cardClicked.CardData.CardId);
            // A card exclusive to another god is refused with a message naming that god before any
            // slot changes.
            if (cardData.Proto.IsGodExclusive&&cardData.Proto.GodExclusiveTo.Equals(Anvil.BuilderSim.GetCurrentGodName())==false)
            {
                var god = RTSData.LoadedData.GetProtoObject<ProtoGod>(cardData.Proto.GodExclusiveTo);
                UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly,
                RTSData.LocString("exclusive_card"), RTSData.LocStringFormat("exclusive_card_message", god.GodFriendlyName),
                null, null);
                BFAudioManager.PlaySound("ui_error");
                return;
            }

            // Cards without tag bit 2 set are ignored, with no message or sound.
            if (cardData.Proto.TagBits[2] == false)
            {
                return;
            }
			
            int cardCount = 0;
            foreach (var card in _currentDeck)
            {
                if (card.IsNull)
                {
                    continue;
                }
                var cardInst = manager.CardInventory[card];
                if (cardInst != null && cardInst.Proto == cardData.Proto)
                {
                    cardCount ++;
                }	
            }

            int idx = -1;
            // The new card fills the lowest-index empty slot. If no slot is empty, only the error
            // sound plays.
            idx = _currentDeck.IndexOf(ProtoId.Null);

            if (idx > -1)
                _currentDeck[idx] = cardClicked.CardData.CardId;

            if (idx > -1)
            {
                if (SaveDeck())
                {
                    SetupCurrentDeck();
                    CardsUpdated(false);
                    var cardCollectionDialog = UIManager.Instance.GetTopDialog<CardCollectionDialog>();
                    cardCollectionDialog.CardScrollPanel.Refresh();
                }
                else
                {
                    // Reloading from the army drops the slot written above.
                    Setup();
                }
                BFAudioManager.PlaySound("ui_button_card");
            }
            else
            {
                BFAudioManager.PlaySound("ui_error");
            }

        }
        else if (_currentDeck.Contains(cardClicked.CardData.CardId) && Anvil.BuilderSim.QuestManager.IsFTUEComplete)	
        {
            // Deck cards respond only after the FTUE is complete. Before that, the click falls
            // through to the notification reset below.
            BFAudioManager.PlaySound("ui_button_default");
            if (cardClicked.CardData.Proto.IsPinnedGodCard)
            {
                if (RTSData.ProtoGlobals.GodSwitchingEnabled)
                {
                    UIManager.Instance.PushDialog<ChangeGodDialog>();
                }		
            }
            else
            {
                var idx = _currentDeck.IndexOf(cardClicked.CardData.CardId);
                // Removal leaves a Null gap in place instead of shifting later slots. Only the
                // list SaveDeck sends is compacted.
                _currentDeck[idx] = ProtoId.Null;
                if (SaveDeck())
                {
                    SetupCurrentDeck();
                    CardsUpdated(false);
                }
                else
                {
                    Setup();
                }
            }
        }
        
        // Runs on every path that gets past the early returns. It clears the notification on the
        // first owned instance of the clicked card's proto.
        var mySearchedCard = Anvil.BuilderSim.CardManager.GetFirstInstanceofProtoID(cardClicked.CardProto.Id);
        if (mySearchedCard != null) 
            mySearchedCard.ActiveNotification = false;
    }

    /// <summary>
    /// On a failed save the deck is kept and false is returned.
    /// </summary>
    public bool Close()
    {
        if (SaveDeck())
        {
            _currentDeck.Clear();
            return true;
        }
        return false;
    }
    
    public void ClearDecks()
    { 
        _currentDeck.Clear();
    }

    /// <summary>
    /// Membership is checked by CardId, the same ids SetupCurrentDeck writes back into the slots.
    /// </summary>
    public bool CardSelected(PlayableCard card)
    {
        return _currentDeck.Contains(card.CardData.CardId);
    }
}
