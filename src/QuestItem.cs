/*
 * Fills one quest row in the quests list from either a live quest instance or a bare quest
 * definition, then handles its claim and "show me" buttons. Setup fixes which source is used,
 * SetupData colors the row and switches its panels, and SetupRewards picks one reward icon. A
 * claim sends the reward command, then either opens a reward dialog for card rewards or flies
 * resource doobers to the overlay widgets, and finally invokes the claim callback. While the
 * quests dialog reports SlidingQuestItems, both buttons do nothing.
 */
using System;
using System.Collections;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using static EVVONEX.PELMEVEL.RTS.ProtoData.RTSData;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuestItem : MonoBehaviour
{
    public TextMeshProUGUI Name;
    public TextMeshProUGUI Description;
    public BFButton Button;
    public BFButton ShowMeButton;
    public TextMeshProUGUI ButtonLabel;
    public GameObject RewardsPanel;
    public Image Image;
    public Image BG;
    public GameObject NewBorder;
    public GameObject NewText;
    public TextMeshProUGUI RewardAmount;
    public Image RewardImage;
    public Image ChestRewardImage;
    public GameObject RewardPanel;
    public GameObject NotStarted;
    public GameObject ProgressPanel;
    public Slider ProgressSlider;
    public TextMeshProUGUI ProgressText;
    public GameObject GodFXAnimation;
    public Image GodFXShine;
    /// <summary>
    /// Default shine tint for god quests whose details give no hex color; GodClaimColor replaces it
    /// once the quest is complete.
    /// </summary>
    public Color GodShineColor;
    public Color GodClaimColor;
    public GameObject ClaimFXAnimation;
    /// <summary>
    /// NormalColor is used when the quest's custom RGB is all zero, and ClaimableColor overrides
    /// any background once the quest is complete.
    /// </summary>
    public Color NormalColor;
    public Color ClaimableColor;
    public GameObject CostTextPrefab;
    public GameObject ClaimedObject;
    public float OriginalY;

    /// <summary>
    /// Null when the row was built from a ProtoQuest alone, and SetupData then draws the row as
    /// already claimed and grayed out.
    /// </summary>
    private QuestInstance _questInstance;
    private ProtoQuest _questProto;
    private Action<QuestItem> _claimCallback;
    
    public QuestInstance CurrentQuestInstance => _questInstance;

    /// <summary>
    /// Accepts either a QuestInstance or a ProtoQuest. The proto is taken from the instance when
    /// there is one, so both fields are never out of step. SetupData runs before the callback is
    /// stored, so it must not rely on _claimCallback. The forced layout rebuild makes the row's
    /// size right for the same frame, since text and panels have just changed.
    /// </summary>
    public void Setup(object quest, Action<QuestItem> claimCallback)
    {
        _questInstance = quest as QuestInstance;
        _questProto = _questInstance != null ? _questInstance.Proto : quest as ProtoQuest;
        SetupData();
        _claimCallback = claimCallback;
        
        var rect = GetComponent<RectTransform>();
        LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
    }

    void SetupData()
    {
        // Details may be null. Every use below checks for that, except the background color, which
        // reads QuestDetails directly.
        var details = _questProto.GetQuestDetails(Anvil.BuilderSim.QuestManager);
        

        bool isComplete = _questInstance != null && _questInstance.IsComplete(Anvil.BuilderSim);
        // A non-empty hex string from the details wins over the inspector default, and a complete
        // quest always uses the claim color instead.
        var godShineColor = details == null || string.IsNullOrEmpty(details.GodShineColor) ? GodShineColor : UIHelpers.HexToColor(details.GodShineColor);
        GodFXShine.SetColor(isComplete ? GodClaimColor : godShineColor);
        GodFXAnimation.SetGameObjectActive(_questProto.IsGodQuest);
        ClaimFXAnimation.SetGameObjectActive(false);

        if (details != null)
        {
            Name.SetText(details.Title);
            if (details.QuestGiverImage != null)
                Image.sprite = UIManager.GetUISpriteByName(details.QuestGiverImage);
            Description.SetText(details.Description);
        }

        
        // Live instance: the quest is active or claimable, so panels show progress and rewards.
        if (_questInstance != null)
        {
            //Mark new quests
            if (_questInstance.HasBeenViewed)
            {
                NewBorder.SetActive(false);
                NewText.SetActive(false);
            }
            else
            {
                NewBorder.SetActive(true);
                NewText.SetActive(true);
            }

            if (_questProto.CountersToBeCompleted.Count > 0)
            {
                //get the first counter, all counters should be the same type [and targets?]
                int current, target;
                // Only the first counter drives the bar, so a quest with several counters shows
                // the progress of that one alone.
                _questInstance.GetCounterInfo(_questInstance.Proto.CountersToBeCompleted[0], out _, out _, out current, out target);

                //error with backgrounds not appearing if not set to custom color
                if(isComplete)
                {
                    BG.color = ClaimableColor;
                }
                else if(_questProto.QuestDetails.ColorR == 0 && _questProto.QuestDetails.ColorG == 0 && _questProto.QuestDetails.ColorB == 0)
                {
                       BG.color = NormalColor;
                }
                else
                {
                    // Channels are stored as 0–255 and divided into Unity's 0–1 range, e.g. R 255,
                    // G 128, B 0 gives roughly (1, 0.502, 0).
                    BG.color = new Color(_questProto.QuestDetails.ColorR / 255f, _questProto.QuestDetails.ColorG / 255f, _questProto.QuestDetails.ColorB / 255f);
                }

                
                RewardPanel.SetActive(true);
                RewardAmount.gameObject.SetActive(true);
                RewardImage.gameObject.SetActive(true);
                
                SetupRewards();

                // At most one of NotStarted and ProgressPanel is active. Neither shows once the
                // quest is complete, which leaves room for the claim button.
                NotStarted.SetActive(current == 0 && !isComplete);
                ProgressPanel.SetActive(current != 0 && !isComplete);

                // Float division so that, for example, current 3 and target 10 gives 0.3 on the
                // slider and "3/10" as text.
                ProgressSlider.value = (float)current / target;
                ProgressText.SetText(string.Format("{0}/{1}", current, target));
            }
            else
            {
                NotStarted.SetActive(true);
                RewardPanel.SetActive(false);
                RewardAmount.gameObject.SetActive(false);
                RewardImage.gameObject.SetActive(false);
                ProgressPanel.SetActive(false);
            }
            
            //Setup button
            Button.gameObject.SetActive(isComplete);

            // "Show me" is offered only while the quest is unfinished and its definition names a
            // show type other than None.
            ShowMeButton.gameObject.SetActive(!isComplete && _questInstance.Proto.QuestShowMe != null && _questInstance.Proto.QuestShowMe.Show != QuestShowMeDefinition.ShowType.None);            

            SetGrayscale(false);

            ClaimedObject.SetActive(false);
        }
        else
        {
            GodFXAnimation.SetGameObjectActive(_questProto.IsGodQuest);
            NotStarted.SetActive(false);
            RewardPanel.SetActive(false);
            RewardAmount.gameObject.SetActive(false);
            RewardImage.gameObject.SetActive(false);
            ChestRewardImage.SetGameObjectActive(false);
            ProgressPanel.SetActive(false);
            Button.gameObject.SetActive(false);
            ShowMeButton.gameObject.SetActive(false);
            ClaimedObject.SetActive(true);
            
            SetGrayscale(true);
        }
        

    }
    
    /// <summary>
    /// Turning grayscale off only clears the materials and leaves BG as it is. In the counter
    /// branch SetupData sets BG before calling this, so the order matters there.
    /// </summary>
    public void SetGrayscale(bool grayscale)
    {
        if (grayscale)
        {
            BG.color = Color.grey;
            // The portrait uses a different grayscale material from the two text fields.
            Image.material = UIManager.Instance.UiGrayscaleMaterial2DRect;
            Name.material = UIManager.Instance.UiGrayscaleMaterial;
            Description.material = UIManager.Instance.UiGrayscaleMaterial;
        }
        else
        {
            Image.material = null;
            Name.material = null;
            Description.material = null;
        }
    }

    /// <summary>
    /// Fills the single reward slot. It returns without touching anything when there is no instance
    /// or no reward, so whatever SetupData already enabled stays as is.
    /// </summary>
    void SetupRewards()
    {
        if(_questInstance == null)
            return;
        
        if(_questInstance.RewardsToGrantOnCompletion.Count == 0)
            return;

        // Several rewards are not listed one by one: the slot shows a locked chest icon with "x1"
        // in their place.
        if (_questInstance.RewardsToGrantOnCompletion.Count > 1)
        {
            
                RewardAmount.SetText("x1");
                ChestRewardImage.sprite = UIManager.GetUISpriteByName("Icon_Chest_Small_Locked");
                ChestRewardImage.SetGameObjectActive(true);
                RewardImage.SetGameObjectActive(false);
                
        }
        else
        {
            // Resets any tint so the reward sprite shows in its own colors.
            RewardImage.SetColor(Color.white);
            RandomItemResult reward = _questInstance.RewardsToGrantOnCompletion[0];

            switch (reward.Type)
            {
                case ProtoRandomItem.ItemType.resource:
                    var resource = reward.ProtoAsResource;
                    if (resource != null)
                    {
                        RewardAmount.SetText(string.Format("x{0}", reward.ItemQty));
                        RewardImage.sprite = UIManager.GetSpriteForResource(resource.ResourceType);
                        RewardImage.SetGameObjectActive(true);
                        ChestRewardImage.SetGameObjectActive(false);
                        RewardImage.gameObject.AddTooltip(resource.Name, string.Format("{0} {1}", reward.ItemQty, resource.ResourceType));
                    }
                    break;
                case ProtoRandomItem.ItemType.chest:
                    var chest = reward.ProtoAsChest;
                    if (chest != null)
                    {
                        var sprite = UIManager.GetUISpriteByName(chest.ChestIcon);
                        //if the sprite is a chest, put it in the Chest spot, otherwise put it in the Reward Portrait Image
                        if (chest.ChestIcon.Contains("Chest") || chest.ChestIcon.Contains("chest"))
                        {
                            ChestRewardImage.sprite = sprite;
                            RewardImage.SetGameObjectActive(false);
                            ChestRewardImage.SetGameObjectActive(true);
                            ChestRewardImage.gameObject.AddTooltip(chest.ChestName, chest.CardPackDescription);
                        }
                        else
                        {
                            RewardImage.sprite = sprite;
                            RewardImage.SetGameObjectActive(true);
                            ChestRewardImage.SetGameObjectActive(false);
                            RewardImage.gameObject.AddTooltip(chest.ChestName, chest.CardPackDescription);
                        }
                        RewardAmount.SetText("x1");
                    }
                    break;
                case ProtoRandomItem.ItemType.card:
                    var card = reward.ProtoAsCard;
                    if (card != null)
                    {
                        RewardAmount.SetText("x1");
                        RewardImage.sprite = UIManager.GetUISpriteByName(card.ProtoUx.Icon);
                        RewardImage.SetGameObjectActive(true);
                        ChestRewardImage.SetGameObjectActive(false);
                        // The tooltip needs the card's UX proto. Without one the tooltip is
                        // disabled rather than left showing an earlier reward's text.
                        if (card.UxId.Proto is ProtoCardUX cardUx)
                            RewardImage.gameObject.AddTooltip(cardUx.FriendlyName, string.Format("x1 {0}", cardUx.FriendlyName));
                        else
                            RewardImage.gameObject.DisableTooltip();
                    }
                    break;
                // A reward type not handled here hides the whole reward panel and its tooltip.
                default:
                    RewardAmount.gameObject.SetActive(false);
                    RewardImage.gameObject.SetActive(false);
                    ChestRewardImage.gameObject.SetActive(false);
                    RewardPanel.SetActive(false);
                    RewardImage.gameObject.DisableTooltip();
                    break;
            }
        }
    }

    //BFButton onClick
    public void OnShowMeButton()
    {
        var dialog = UIManager.Instance.GetTopDialog<QuestsDialog>();
        // Clicks are ignored while the dialog is sliding rows, which OnClicked also sets right
        // after a claim.
        if (dialog != null && dialog.SlidingQuestItems) return;

        // Until FTUE is complete the button does nothing, not even the sound.
        if (Anvil.BuilderSim.QuestManager.IsFTUEComplete)
        {
            EVVONEX.Anvil.Anvil.ActiveUX.QuestManager.ShowMeButton(_questInstance.Proto);

            BFAudioManager.PlaySound("ui_button_open");
        }
    }

    //BFButton onClick
    public void OnClicked()
    {
        var dialog = UIManager.Instance.GetTopDialog<QuestsDialog>();
        if (dialog != null && dialog.SlidingQuestItems) return;

        RTSBuilderSim sim = Anvil.BuilderSim;
        // Nothing happens unless this row has a live instance that is complete and the claim
        // command reports it can execute.
        if (_questInstance != null && _questInstance.IsComplete(sim))
        {
            var command = new ClaimQuestRewardCommand(_questInstance.Proto.Id);
            if (command.CanExecute(Anvil.BuilderSim))
            {
                BFAudioManager.PlaySound("ui_button_claim_quest_reward");
                ClaimFXAnimation.SetGameObjectActive(true);
                
                // Set when any reward is a card. Such a claim gets the reward dialog and no
                // resource doobers, even for resource rewards mixed in.
                bool cardCache = false;
                if (_questInstance.RewardsToGrantOnCompletion != null)
                {
                    foreach (RandomItemResult reward in _questInstance.RewardsToGrantOnCompletion)
                    {
                        if (reward.Type == ProtoRandomItem.ItemType.card)
                            cardCache = true;
                    }
                }

                // Stays 0 unless a resource doober run starts. It then becomes 1 so the claim
                // callback waits for the doobers.
                float delay = 0;
                if (cardCache)
                {
                    // Captures the instance in a local for the delayed lambda, so the dialog reads
                    // the instance from the moment of the claim.
                    var copy = _questInstance;
                    LeanTween.delayedCall(1f, () =>
                    {
                        // The same reward list serves as both new and current rewards for the
                        // dialog, which opens one second later.
                        var data = new ChestRewardDialog.SetupData
                        {
                            NewRewards = copy.RewardsToGrantOnCompletion,
                            CurRewards = copy.RewardsToGrantOnCompletion,
                        };

                        UIManager.Instance.PushDialog<ChestRewardDialog>(data);
                    });
                }
                else
                {
                    var overlay = Anvil.ActiveUX.OverlayDialog as BuilderOverlay;
                    if( overlay != null)
                    {
                        foreach (RandomItemResult reward in _questInstance.RewardsToGrantOnCompletion)
                        {
                            if (reward.Type == ProtoRandomItem.ItemType.resource)
                            {
                                int amount = reward.ItemQty;

                                ResourceWidgetAnvil resourceWidget = null;
                                GameObject dooberPrefab = null;

                                switch (reward.ProtoAsResource.ResourceType)
                                {
                                    case RTSResource.gold:
                                        dooberPrefab = overlay.GoldUIDooberPrefab;
                                        resourceWidget = overlay.GoldWidget;
                                        // Scales the quantity against the resource cap into a
                                        // doober count, raised to at least the configured minimum.
                                        // The same formula is repeated for gems, wood and aether
                                        // with their own prefab and widget.
                                        amount = Math.Max(ProtoGlobals.UIDoobersForMinResources, ((long) amount / Anvil.BuilderSim.GetResourceCap(RTSResource.gold) * ProtoGlobals.UIDoobersForMaxResources).ToInt());
                                        break;
                                    case RTSResource.gems:
                                        dooberPrefab = overlay.GemsUIDooberPrefab;
                                        resourceWidget = overlay.GemsWidget;
                                        amount = Math.Max(ProtoGlobals.UIDoobersForMinResources, ((long) amount / Anvil.BuilderSim.GetResourceCap(RTSResource.gems) * ProtoGlobals.UIDoobersForMaxResources).ToInt());
                                        break;
                                    case RTSResource.wood:
                                        dooberPrefab = overlay.WoodUIDooberPrefab;
                                        resourceWidget = overlay.WoodWidget;
                                        amount = Math.Max(ProtoGlobals.UIDoobersForMinResources, ((long) amount / Anvil.BuilderSim.GetResourceCap(RTSResource.wood) * ProtoGlobals.UIDoobersForMaxResources).ToInt());
                                        break;
                                    case RTSResource.aether:
                                        dooberPrefab = overlay.AetherUIDooberPrefab;
                                        resourceWidget = overlay.AetherWidget;
                                        amount = Math.Max(ProtoGlobals.UIDoobersForMinResources, ((long) amount / Anvil.BuilderSim.GetResourceCap(RTSResource.aether) * ProtoGlobals.UIDoobersForMaxResources).ToInt());
                                        break;
                                }

                                // The count never exceeds the real quantity: with a minimum of 5
                                // and a reward of 3 gold, the Max step gives 5 and this step
                                // brings it back to 3.
                                amount = Math.Min(amount, reward.ItemQty);

                                // Resource types without a case here have no widget, so they spawn
                                // nothing and leave delay unchanged.
                                if (resourceWidget != null)
                                {
                                    delay = 1f;

                                    StartCoroutine(ResourceDooberSequence(amount, 1.0f,
                                        RewardAmount.gameObject.transform.position, resourceWidget,
                                        dooberPrefab));
                                    
                                }
                            }
                        }
                        
                    }
                }
                // The command is processed after the effects are scheduled. The doobers and dialog
                // work from the reward list read before this call.
                Anvil.UxManager.ProcessBuilderCommand(command, null);

                if (!Anvil.BuilderSim.QuestManager.IsFTUEComplete)
                {
                    // During FTUE the quests dialog is closed as soon as a reward is claimed.
                    UIManager.Instance.CloseDialog<QuestsDialog>();
                }
                
                // Blocks both buttons on every row until the dialog clears the flag.
                if (dialog != null) dialog.SlidingQuestItems = true;
                // The unbraced if makes the whole delay choice below its body, so nothing is
                // scheduled when no callback was given.
                if( _claimCallback!= null)
                if (delay == 0)
                {
                    _claimCallback(this);
                }
                else
                {
                    // The tween id is stored on the dialog, which can then track the pending
                    // callback by that id.
                    var id = LeanTween.delayedCall(delay, () => { _claimCallback(this); }).id;
                    if (dialog != null) dialog.TweenIds.Add(id);
                }
            }
        }
    }

    /// <summary>
    /// Spreads count doobers evenly over duration seconds, starting near the reward amount's
    /// position and flying to the resource widget. The prefab is instantiated once and used as the
    /// template for every spawn.
    /// </summary>
    IEnumerator ResourceDooberSequence(int count, float duration, Vector3 startScreenPos,
        ResourceWidgetAnvil resourceWidget, GameObject dooberPrefab)
        {
            GameObject dooberObject = Instantiate(dooberPrefab);

                // Count is clamped to 1–100, so 20 doobers over 1 second spawn about every 0.05
                // seconds.
                count = Mathf.Max(count, 1);
                count = Mathf.Min(count, 100);

                float delay = duration / count;
                float spawnTimer = delay;

                WaitForEndOfFrame waitFrame = new WaitForEndOfFrame();
                Vector3 spawnRange = new Vector3(100f, 100f, 0f);

                if (dooberObject != null)
                {
                    while (count > 0)
                    {
                        delay -= Time.deltaTime;

                        // The inner loop spawns several doobers in one frame when a long frame
                        // covers more than one interval, so the total time still tracks duration.
                        while (delay <= 0f)
                        {
                            Vector2 randomPos = UnityEngine.Random.insideUnitCircle;
                            // The random point in the unit circle is mapped to x and z and scaled
                            // by 100, so spawns scatter up to 100 units from the start with no y
                            // offset.
                            Vector3 spawnPos = new Vector3(randomPos.x, 0f, randomPos.y);
                            spawnPos.Scale(spawnRange);

                            DooberUI doober = DooberUI.Spawn(dooberObject, startScreenPos + spawnPos, resourceWidget, duration);
                            if(doober != null)
                            {
                                        // Reparenting keeps the world position, so the doober
                                        // stays where it spawned while moving under the shared
                                        // doober panel.
                                        doober.transform.SetParent(UIManager.Instance.UIDooberPanel.transform, true);
                            }
                            --count;
                            delay += spawnTimer;
                        }

                        yield return waitFrame;
                    }
                }
        }
}
