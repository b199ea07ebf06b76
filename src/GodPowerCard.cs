/*
 * Shows one card as a UI tile: frame and icon sprites from the card's UX proto, a mana cost text
 * and pip, gray or fade states, a tooltip, a cooldown fill, and LeanTween highlight, bump and pop
 * animations. The Setup overloads fill the tile from builder-sim instance data or from a bare
 * proto. SetupForInfo uses the star level of a RuntimeCardReference, and SetupForGodPower uses
 * battle data. Costs are read for the battle's attacker god when a battle sim exists, and for the
 * builder's current god otherwise. Clicks go to ClickCallback, except the first click after
 * ClickInfo has set the long-tap flag. A ready effect can be loaded asynchronously and attached
 * under the frame.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class GodPowerCard : MonoBehaviour {
    public CanvasGroup CanvasGroup;
    public CanvasGroup CardPanel;
    public Image CardFrame;
    public ProtoCard CardProto;
    // Can be used to display the card in personal dialog, without investing any effort into a reference
    public RuntimeCardReference CardReference;
    public TextMeshProUGUI Cost;
    public Image FadeImage;
    public GameObject Glow;
    public GameObject GodCardSelectedFX;
    public GameObject InUsePanel;
    public Image ItemImage;
    public ProtoAbility mAbility;
    public GameObject ManaCostPip;

    public List<Image> ImagesToGray;
    public bool PointerDown;
    public Sprite NormalFrameSprite;

    //=================================================================================================================================
    //                                  private vars
    //=================================================================================================================================
    private bool mLongTapClicked = false;
    /// <summary>
    /// Stays Null unless Setup received instance data; both the lazy CardData getter and ClickInfo
    /// require it to be set.
    /// </summary>
    private ProtoId mCardId = ProtoId.Null;
    private RTSCardInstanceData mCardData;

    private float timePointerDown = 0;
    //distance in local space that a mouse/touch-pad can move to be considered a drag instead of a click
    private float dragDistance;

    // Flags for tweening
    private bool _isHighlighted;
    private bool _isBumped;
    private bool _flipped;
    private int _highlightTweenId;
    private int _bumpTweenId;
    /// <summary>
    /// Default growth used by Bump(bool): with 0.5 added on every axis, a panel at scale 1 grows to
    /// 1.5.
    /// </summary>
    private Vector3 _bumpAmount = new Vector3(0.5f, 0.5f, 0.5f);
    /// <summary>
    /// Captured on the first Pop and reused as the start and end of every later pop, so repeated
    /// pops do not add up.
    /// </summary>
    private Vector3? _originalScale;
    /// <summary>
    /// Anchored position recorded on the first highlight and used as the rest point from then on.
    /// </summary>
    private Vector2? _highlightRestPos;

    //preview of card being dragged
    private GameObject _draggingCard;
    private ScrollRect _draggingScrollView;
    public int PowerIndex { get; set; }

    public ProtoId CardId => mCardId;

    public Action ClickCallback { get; set; }

    /// <summary>
    /// When no data is cached but an id is set, the getter fetches the instance from the builder
    /// sim, caches it, and replaces CardProto with the instance's proto.
    /// </summary>
    public RTSCardInstanceData CardData
    {
        get
        {
            if (mCardData == null && mCardId.IsNotNull) {
                mCardData = Anvil.BuilderSim.CardManager.GetInstance(CardProto.Id);
                CardProto = mCardData.Proto;
                return mCardData;
            }
            else {
                return mCardData;
            }
        }
        private set => mCardData = value;
    }

    /// <summary>
    /// Fill is remaining time divided by the cooldown if the ability was cast before, or by the
    /// warmup if it never was. Example: ready in 3 s, cast once, 10 s cooldown gives a fill of 0.3.
    /// Once the game has started, the fill tweens to 0 over those 3 s; before that it is set
    /// statically. When the ability is not on cooldown, nothing is changed.
    /// </summary>
    public void RefreshCooldownStates()
    {
        RTSBattleSim sim = Anvil.BattleSim;
        float cooldown = 0;
        if(sim.mAttackingArmy.IsAbilityOnCooldown(PowerIndex, sim.CurrentGameTime)) {
            BattleCardData cardData = sim.AttackingArmy.BattleAbilities[PowerIndex];
            RTSAbility ability = cardData.Ability;
            cooldown = Mathf.Max(cooldown, (float)((ability.ReadyTime - sim.CurrentGameTime).TotalSeconds) / (float)(cardData.TimesCast > 0 ? ability.CooldownTimeSpan.TotalSeconds : ability.WarmupTimeSpan.TotalSeconds));
            InUsePanel.SetActive(true);

            if (Anvil.BattleSim.GameHasStarted) {
                LeanTween.value(InUsePanel.gameObject, a => InUsePanel.GetComponent<Image>().fillAmount = a, cooldown, 0.0f, (float)((ability.ReadyTime - sim.CurrentGameTime).TotalSeconds));
            } else {
                InUsePanel.GetComponent<Image>().fillAmount = cooldown;
            }
        }
    }

    /// <summary>
    /// Hides the panel and clears the id, so the CardData getter will not lazily reload an instance
    /// afterwards.
    /// </summary>
    public void Setup() {
        CardPanel.gameObject.SetActive(false);
        CardData = null;
        mCardId = ProtoId.Null;
    }

    public void SetupForGodPower(BattleCardData data) {
        if(data != null) {
            int mana = data.Ability.ActivationCost;
            // A cost of -1 is shown as empty text, and the pip only appears for a positive cost.
            Cost.SetText(mana == -1 ? string.Empty : mana.ToString());
            if (ManaCostPip != null) {
                ManaCostPip.gameObject.SetActive(mana > 0);
            }
        }   

        // Reads data.Card, so a null data stops here, as the cost block above tolerates null.
        if (data == null) {
            return;
        }
        ProtoCard protoCard = data.Card.CardProto;

        if (protoCard.UxId.Proto is ProtoCardUX) {
            Sprite itemSprite = UIManager.GetUISpriteByName(((ProtoCardUX)protoCard.UxId.Proto).Icon);
            CardFrame.sprite = UIManager.GetUISpriteByName(((ProtoCardUX)protoCard.UxId.Proto).CardFrameIcon);
            ItemImage.sprite = itemSprite;
        }
    }

    /// <summary>
    /// Uses the instance's own proto, so card must be non-null here.
    /// </summary>
    public void Setup(RTSCardInstanceData card) {
        Setup(card.Proto, card);
    }

    /// <summary>
    /// useNormal true selects UiGrayscaleMaterial and false selects UiGrayscaleMaterial2DRect. Both
    /// dim the images and the cost text to 60% gray; SetColored undoes all of this.
    /// </summary>
    public void SetGrayscale(bool useNormal = false) {
        for (int i = 0; i < ImagesToGray.Count; i++) {
            ImagesToGray[i].material = useNormal ? UIManager.Instance.UiGrayscaleMaterial : UIManager.Instance.UiGrayscaleMaterial2DRect;
            ImagesToGray[i].color = new Color(0.6f, 0.6f, 0.6f);
        }

        Cost.color = new Color(0.6f, 0.6f, 0.6f);
    }

    public void SetColored() {
        for (int i = 0; i < ImagesToGray.Count; i++) {
            ImagesToGray[i].material = null;
            ImagesToGray[i].color = Color.white;
        }

        Cost.color = Color.white;
    }

    /// <summary>
    /// A null cardData turns the fade on, clears CardData and leaves mCardId Null; otherwise the
    /// instance's id is stored.
    /// </summary>
    public void Setup(ProtoCard protoCard, RTSCardInstanceData cardData) {
        ProtoGod god;
        if (Anvil.BattleSim != null) {
            god = Anvil.BattleSim.GeneratedBattle.AttackerGod;
        } else {
            god = Anvil.BuilderSim.GetCurrentGod();
        }

        CardData = cardData;
        CardProto = protoCard;

        if(cardData != null) {
            mCardId = cardData.CardId;
        } else {
            mCardId = ProtoId.Null;
        }

        InUsePanel.SetActive(false);
        // Append card info
        gameObject.AddTooltip(protoCard.ProtoUx.FriendlyName, protoCard.ProtoUx.FriendlyDesc);

        ProtoCardUX protoCardUX = protoCard.UxId.Proto as ProtoCardUX;

        // Disable the mana number
        if (ManaCostPip != null) {
            ManaCostPip.SetActive(false);
        }

        if (protoCardUX != null) {
            CardFrame.sprite = UIManager.GetUISpriteByName(protoCardUX.CardFrameIcon);
        }

        if (cardData != null) {
            if (ManaCostPip != null) {
                ManaCostPip.gameObject.SetActive(false);
            }

            if (CardFrame != null) {
                CardFrame.material = null;
            }

            ItemImage.material = null;

            mAbility = cardData.GetAssociatedProtoAbility();
            if (FadeImage != null) FadeImage.gameObject.SetActive(false);
        } else {
            FadeImage.gameObject.SetActive(true);
            CardData = null;

            if (ManaCostPip != null) {
                ManaCostPip.gameObject.SetActive(false);
            }
        }

        CardProto = protoCard;
        // The cost comes from the instance's GetManaCost when there is one. Otherwise it is read
        // from the level-1 spell or unit GodManaCost, keyed by the god's id. A value of -1 becomes
        // empty text.
        mAbility = CardProto.TryGetAbilityForLevel(1);

        if (mAbility != null) {
            if (cardData != null) {
                int mana = cardData.GetManaCost(god);
                Cost.SetText(mana == -1 ? string.Empty : mana.ToString());
            } else if (CardProto.IsSpellCard) {
                int mana = CardProto.TryGetSpellForLevel(1).GodManaCost[god.Id];
                Cost.SetText(mana == -1 ? string.Empty : mana.ToString());
            } else if (CardProto.IsUnitCard) {
                int mana = CardProto.TryGetUnitForLevel(1).GodManaCost[god.Id];
                Cost.SetText(mana == -1 ? string.Empty : mana.ToString());
            } else {
                Cost.SetText(string.Empty);
            }
        } else if (protoCard.TagBits[0]) {
            Cost.SetText(string.Empty);
        } else if (protoCard.TagBits[5]) {
            Cost.SetText(string.Empty);
        } else if (protoCard.TagBits[7]) {
            Cost.SetText(string.Empty);
            if (ManaCostPip != null) {
                ManaCostPip.SetActive(false);
            }
        }

        // Consumables always hide the pip, whatever branch ran above.
        if (protoCard.IsConsumable) {
            if (ManaCostPip != null) {
                ManaCostPip.SetActive(false);
            }
        }

        if(protoCard.UxId.Proto is ProtoCardUX) {
            Sprite itemSprite = UIManager.GetUISpriteByName(((ProtoCardUX)protoCard.UxId.Proto).Icon);
            ItemImage.sprite = itemSprite;
        }

        // Renames the GameObject after the card proto.
        name = CardProto.Name;

        if (CardPanel != null)
            CardPanel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Works like Setup but reads the ability and costs at cardRef.Stars. It leaves mCardId Null,
    /// so ClickInfo will not open the collection, and it does not touch CardPanel's active state.
    /// </summary>
    public void SetupForInfo(ProtoCard protoCard, RuntimeCardReference cardRef) {
        ProtoGod god;
        if (Anvil.BattleSim != null) {
            god = Anvil.BattleSim.GeneratedBattle.AttackerGod;
        } else {
            god = Anvil.BuilderSim.GetCurrentGod();
        }

        CardProto = protoCard;
        CardReference = cardRef;
        mCardId = ProtoId.Null;

        InUsePanel.SetActive(false);
        FadeImage.gameObject.SetActive(false);

        ProtoCardUX protoCardUX = protoCard.UxId.Proto as ProtoCardUX;

        if (protoCardUX != null) {
            CardFrame.sprite = UIManager.GetUISpriteByName(protoCardUX.CardFrameIcon);
        }

        mAbility = protoCard.TryGetAbilityForLevel(cardRef.Stars);
        if (mAbility != null) {
            if (CardProto.IsSpellCard) {
                int mana = CardProto.TryGetSpellForLevel(cardRef.Stars).GodManaCost[god.Id];
                Cost.SetText(mana == -1 ? string.Empty : mana.ToString());
            } else if (CardProto.IsUnitCard) {
                int mana = CardProto.TryGetUnitForLevel(cardRef.Stars).GodManaCost[god.Id];
                Cost.SetText(mana == -1 ? string.Empty : mana.ToString());
            } else {
                Cost.SetText(string.Empty);
            }
        } else if(protoCard.TagBits[0]) {
            Cost.SetText(string.Empty);
        } else if(protoCard.TagBits[5]) {
            Cost.SetText(string.Empty);
            Cost.SetText(string.Empty);
            if (ManaCostPip != null) {
                ManaCostPip.SetActive(false);
            }
        } else if(protoCard.TagBits[7]) {
            Cost.SetText(string.Empty);
            if (ManaCostPip != null) {
                ManaCostPip.SetActive(false);
            }
        }

        // Unlike Setup, consumables here also clear the cost text.
        if (protoCard.IsConsumable) {
            Cost.SetText(string.Empty);
            if (ManaCostPip != null) {
                ManaCostPip.SetActive(false);
            }
        }

        if (protoCard.UxId.Proto is ProtoCardUX) {
            Sprite itemSprite = UIManager.GetUISpriteByName(((ProtoCardUX)protoCard.UxId.Proto).Icon);
            ItemImage.sprite = itemSprite;
        }

        name = CardProto.Name;
    }

    /// <summary>
    /// Does nothing while a ChestRewardDialog is on top. It opens the card collection, or selects
    /// the card when the collection is already on top, and sets mLongTapClicked so that the next
    /// ClickCard is swallowed.
    /// </summary>
    private void ClickInfo() {
        if (UIManager.Instance.IsDialogOnTop<ChestRewardDialog>()) return;

        if (mCardId.IsNotNull && CardData != null) {
            CardCollectionDialog cardCollectionDialog = UIManager.Instance.GetTopDialog<CardCollectionDialog>();
            if (cardCollectionDialog == null) {
                UIManager.Instance.PushDialog<CardCollectionDialog>();
            } else {
                cardCollectionDialog.SelectCard(CardData, false, null);
            }
            mLongTapClicked = true;
        }
    }

    public void ClickCard() {
        // The long-tap flag is cleared on use, so only the one click that follows the tap is
        // ignored.
        if (mLongTapClicked) {
            mLongTapClicked = false;
            return;
        }

        if(ClickCallback!=null) {
            ClickCallback();
            return;
        }
    }

    /// <summary>
    /// Reruns the full Setup with the stored values; reading CardData may lazily load an instance
    /// first.
    /// </summary>
    public void RefreshData() {
        if (CardProto != null || CardData != null) {
            Setup(CardProto, CardData);
        }
    }

    public void SetDarkened(bool darkened) {
        if (FadeImage != null) FadeImage.gameObject.SetActive(darkened);
    }

    public void HighlightButton(bool on) {
        // Repeating the current state is a no-op, so the tween and bump only run on an actual
        // change.
        if(_isHighlighted == on) {
            return;
        }

        LeanTween.cancel(gameObject, _highlightTweenId);

        var rectTransform = GetComponent<RectTransform>();

        Vector2 origPos = rectTransform.anchoredPosition;
        Vector2 offsetPos = new Vector2(0.0f, 6.0f);
        if (!_highlightRestPos.HasValue) {
            _highlightRestPos = origPos;
        }

        // Both directions are relative to the rest position recorded on the first highlight, so
        // cancelling a rise halfway still returns the card to rest.
        Vector2 endPos = on ? _highlightRestPos.Value + offsetPos : _highlightRestPos.Value;

        // The card rises 6 units over 0.25 s with an overshoot ease, and falls back with a softer
        // one.
        _highlightTweenId = LeanTween.value(gameObject, v =>
            rectTransform.anchoredPosition = v, origPos, endPos, 0.25f
        ).setEase(on ? LeanTweenType.easeOutBack : LeanTweenType.easeOutQuart).id;

        Bump(on, new Vector3(0.2f, 0.2f, 0.2f));

        Glow.gameObject.SetActive(on);

        _isHighlighted = on;
    }

    public void Bump(bool up) {
        Bump(up, _bumpAmount);
    }

    /// <summary>
    /// Adds or subtracts bumpAmount from the panel's current scale; _isBumped blocks repeated calls
    /// in the same direction. Example: scale 1.0 bumped up by 0.2 becomes 1.2, and bumping down
    /// returns it to 1.0.
    /// </summary>
    public void Bump(bool up, Vector3 bumpAmount) {
        if(_isBumped == up) {
            return;
        }

        var rectTransform = CardPanel.GetComponent<RectTransform>();

        Vector3 origScale = rectTransform.localScale;
        Vector3 offsetScale = bumpAmount;

        Vector3 endScale = up ? origScale + offsetScale : origScale - offsetScale;

        // Cancels any running bump so that two scale tweens do not fight over the panel.
        LeanTween.cancel(gameObject, _bumpTweenId);

        _bumpTweenId = LeanTween.value(gameObject, v =>
            rectTransform.localScale = v, origScale, endScale, 0.25f
        ).setEase(up ? LeanTweenType.easeOutBack : LeanTweenType.easeOutQuart).id;

        _isBumped = up;
    }

    /// <summary>
    /// Grows the panel by 0.2 over 0.09 s after the delay, then eases back over 0.25 s. The first
    /// tween frame activates the panel, so Pop can reveal a hidden card.
    /// </summary>
    public void Pop(float delay = 0.0f) {
        if (!_originalScale.HasValue) {
            _originalScale = transform.localScale;
        }

        var rectTransform = CardPanel.GetComponent<RectTransform>();

        Vector3 offsetScale = new Vector3(0.2f, 0.2f, 0.2f);
        // Lifted nullable addition; the value is present because it was set just above.
        Vector3? endScale = _originalScale + offsetScale;

        LeanTween.value(gameObject, v => {
            if (!CardPanel.gameObject.activeInHierarchy) CardPanel.gameObject.SetActive(true);
            rectTransform.localScale = v;
        }, _originalScale.Value, endScale.Value, 0.09f).setDelay(delay).setOnComplete(() => {
            LeanTween.value(gameObject, v => {
                rectTransform.localScale = v;
            }, endScale.Value, _originalScale.Value, 0.25f).setEase(LeanTweenType.easeOutBack);
        });
    }

    //These variables needed to spawn, destroy, and asset bundle refcount UxManager effects
    List<string> pendingAssets;
    public GameObject OffCooldownFX;
    string offCooldownFXPath = String.Empty;
    public bool WasOnCooldown = true;

    /// <summary>
    /// Loads only when no effect exists yet and the UX proto names a non-empty IconReadyFXPrefab.
    /// The load is asynchronous, so the callback checks that the card still exists before
    /// instantiating.
    /// </summary>
    public void SpawnActivateOffCooldownFX(BattleCardData data) {
        pendingAssets = new List<string>();
        GameObject bindGO = CardFrame.gameObject;
        ProtoCard protoCard = data.Card.CardProto;

        if (protoCard.UxId.Proto is ProtoCardUX) {
            offCooldownFXPath = ((ProtoCardUX)protoCard.UxId.Proto).IconReadyFXPrefab;

            if (OffCooldownFX == null) {
                if (OffCooldownFX != null) {
                    Destroy(OffCooldownFX);
                }

                if (string.IsNullOrEmpty(offCooldownFXPath)) {
                    return;
                }

                if (bindGO == null || offCooldownFXPath == null) {
                    return;
                }

                UxManager.DefaultAssetCache.LoadAsset<GameObject>(offCooldownFXPath, asset => {
                    if (asset == null || this == null) {
                        return;
                    }
                    pendingAssets.Add(offCooldownFXPath);
                    OffCooldownFX = Instantiate(asset);
                    // Passing false keeps the prefab's local layout relative to the frame instead
                    // of its world position.
                    OffCooldownFX.transform.SetParent(bindGO.transform, false);
                    OffCooldownFX.SetActive(true);
                });
            }
        }
    }

    /// <summary>
    /// After Destroy takes effect, the field compares equal to null, which lets a later spawn call
    /// load the effect again.
    /// </summary>
    public void DisableOffCooldownFx() {
        if (OffCooldownFX != null) {
            OffCooldownFX.SetActive(false);
            Destroy(OffCooldownFX);
        }
    }
}
