/*
 * Runs the shop dialog: a tab for each visible shop category and a scrolling list of the active
 * category's items. Setup or SetupFromData fills a SetupState, then SetupShop settles the starting
 * category, builds the tab buttons in priority order and installs the scroll panel's per-row setup
 * delegate. The first Show fills in the starting category. PopulateShop and ReloadCategoryItems
 * take item lists from a per-category cache, except for the rotating shop category, whose list is
 * fetched again every time; OnFocused empties the cache after the first focus. Update keeps the
 * rotating shop timer current and rerolls the shop when it is due. The boost category uses its own
 * row prefab and shows the active boost's details.
 */
using System.Collections.Generic;
using System;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.Anvil;
using EVVONEX.UX.RTS;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Yield = System.Collections.IEnumerator;
using EVVONEX.Session;
using EVVONEX.Stats;

public class ShopDialog : DialogBase
{
    public BFScrollPanel ShopItemScrollPanel;
    public TextMeshProUGUI ShopTitle;
    public GameObject TabPrefab;
    public Transform TabPanel;
    public TextMeshProUGUI CategoryHintText;
    public GameObject HintTalkerImageB;

    public GameObject ShopItemPrefab;
    public GameObject BoostItemPrefab;
    public GameObject HintPanel;

    [Header("Current Boost")]
    public GameObject TimerContainer;
    public TextMeshProUGUI TimeLeftLabel;

    [Header("Moved by timer")]
    public GameObject HintTalkerPanel;
    public GameObject HintText;

    [Header("Current Boost")]
    public TextMeshProUGUI CurrentBoostLabel;
    public TextMeshProUGUI CurrentBoostTimeLeftLabel;
    public GameObject BoostResourcesPanel;
    public GameObject CostTextPrefab;
    public GameObject BoostResourceIcon;
    public GameObject BoostResourceIconPanel;

    /// <summary>
    /// Passed in as setupData; any field left null falls back to a default chosen in Setup or
    /// SetupShop.
    /// </summary>
    public class SetupState
    {
        public bool ForFirstPlay;
        public ProtoShopCategory Category;
        public ProtoShopItem FocusShopItem;
    }

    private List<RandomItemResult> currentRewards;
    private SetupState _setupState;
    private ProtoShopCategory _currentCategory;
    /// <summary>
    /// Item lists cached per category. They are filled on first use through GetOrCreate and emptied
    /// by OnFocused.
    /// </summary>
    private Dictionary<ProtoShopCategory, List<ProtoShopItem>> _items = new Dictionary<ProtoShopCategory, List<ProtoShopItem>>();
    private Dictionary<ProtoShopCategory, BFTabButton> _categoryTabs = new Dictionary<ProtoShopCategory, BFTabButton>();
    private bool _categoriesShown = false;
    /// <summary>
    /// Becomes false at the end of the first OnFocused. It controls tab-switch stat logging and the
    /// clearing of the cache on refocus.
    /// </summary>
    private bool isFirstOpen = true;
    /// <summary>
    /// Set by SetupFromData and read and reset by FireDialogOpenStats, so only one open event is
    /// logged as an offer.
    /// </summary>
    private bool isOffer = false;

    public override void Setup(object setupData, Action callback)
    {
        if (setupData != null)
        {
            // The cast throws if setupData is not a SetupState.
            _setupState = (SetupState)setupData;
        }
        else
        {
            _setupState = new SetupState();
        }

        // Before FTUE is complete the category stays null here, and SetupShop then picks the
        // specials category.
        if (_setupState.Category == null && Anvil.BuilderSim.QuestManager.IsFTUEComplete)
        {
            _setupState.Category = RTSData.ProtoGlobals.ShopDefaultTab.Proto as ProtoShopCategory;
        }

        HintTalkerImageB.SetActive(true);

        // The reroll is requested before the shop and its tabs are built.
        if (Anvil.BuilderSim.IsTimeToRerollRotatingShop())
        {
            ProcessRotatingShopCommand cc = new ProcessRotatingShopCommand();
            Anvil.UxManager.ProcessBuilderCommand(cc, null);
        }
        
        SetupShop();
        
        if (callback != null)
        {
            callback();
        }
    }

    public override void SetupFromData(string type, string data, Action callback)
    {
        // When the lookup gives null, Category stays null and SetupShop chooses the fallback
        // category.
        ProtoShopCategory category = RTSData.LoadedData.GetProtoObject<ProtoShopCategory>(type, false);

        _setupState = new SetupState();
        if (category != null)
        {
            _setupState.Category = category;
        }

        // Set before SetupShop, because SetupShop calls FireDialogOpenStats, which reads this
        // flag.
        isOffer = true;
        SetupShop();
        base.SetupFromData(type, data, callback);
    }

    private void SetupShop()
    {
        // Order of choice: an explicit category first, then the default tab once FTUE is complete,
        // otherwise the specials category.
        ProtoShopCategory selectedTab = _setupState.Category ??
                                        (Anvil.BuilderSim.QuestManager.IsFTUEComplete
                                            ? RTSData.ProtoGlobals.ShopDefaultTab.Proto as ProtoShopCategory
                                            : ProtoShopCategory.SpecialsCategory.Proto as ProtoShopCategory);
        
        // Written back so that Show and GetDialogTargetName see the category that was actually
        // chosen.
        _setupState.Category = selectedTab;

        var categories = RTSData.LoadedData.GetProtoInstances<ProtoShopCategory>().CopyOrNew();
        // Sorted by ascending Priority, so categories with lower values get their tabs first.
        categories.Sort(delegate(ProtoBase a, ProtoBase b) { return ((ProtoShopCategory) a).Priority.CompareTo(((ProtoShopCategory) b).Priority); });
            
        for (var i = 0; i < categories.Count; i++)
        {
            ProtoShopCategory category = (ProtoShopCategory)categories[i];
            // Hidden categories get no tab and no entry in _categoryTabs, so SwitchTab can never
            // select them.
            if (category.Hidden) continue;
            GameObject tabbtn = GameObject.Instantiate(TabPrefab);
            tabbtn.transform.SetParent(TabPanel);
            tabbtn.transform.localScale = Vector3.one;
            tabbtn.name = "tab_"+category.Name;
            
            BFTabButton tab = tabbtn.GetComponent<BFTabButton>();
            UIHelperExtensions.SetText(tab.Text, category.FriendlyName);
            tab.SetAmount(Anvil.BuilderSim.GetPippedShopItemCountByCategory(category));

            // Dictionary.Add throws if the category is already a key, so _categoryTabs must be
            // empty when SetupShop runs.
            _categoryTabs.Add(category, tab);
            if (selectedTab == category) tab.SetSelected(true);
            // category is declared inside the loop body, so each tab's handler captures its own
            // category.
            tab.TabSelected += () => { PopulateShop(category); };
        }
        
        // Called for each row with index i into the current category's cached list. It returns
        // quietly if the row lacks the expected component, if the category has no cache entry, or
        // if the item is null.
        ShopItemScrollPanel.SetupObjectFunction = delegate(int i, Transform t) {
            if(_currentCategory == ProtoShopCategory.BoostCategory.Proto) {
                //Set up boosts differently
                BoostItem boostItem = t.GetComponent<BoostItem>();
                if (boostItem == null) return;
                if (!_items.ContainsKey(_currentCategory)) return;
                if (_items[_currentCategory][i] == null) return;
                boostItem.Setup(_items[_currentCategory][i], i);
                // Choosing a boost row refreshes the current boost panel.
                boostItem.SelectCallback = SetupBoost;
            }
            else {
                ShopItem shopItem = t.GetComponent<ShopItem>();
                if (shopItem == null) return;
                if (!_items.ContainsKey(_currentCategory)) return;
                if (_items[_currentCategory][i] == null) return;
                shopItem.Setup(_items[_currentCategory][i], i);
            }
        }; 
        
        FireDialogOpenStats();
    }

    private void ResetItems()
    {
        foreach(Transform child in ShopItemScrollPanel.GetChildren<Transform>())
        {
            ShopItem item = child.GetComponent<ShopItem>();
            if (item != null)
            {
                item.FadeIn.SetOut();
            }
        }
    }

    /// <summary>
    /// Only changes which tab looks selected; it does not repopulate the list.
    /// </summary>
    public void SwitchTab(ProtoShopCategory category)
    {
        foreach (ProtoShopCategory tabCategory in _categoryTabs.Keys)
        {
            _categoryTabs[tabCategory].SetSelected(tabCategory == category);
        }
    }

    public override void Show()
    {
        // Read before base.Show so the check reflects the state from before this call.
        var shownBefore = ShownBefore;
        base.Show();

        if (shownBefore) return;
        
        if (_setupState.Category == null)
        {
            PopulateShop(RTSData.ProtoGlobals.ShopDefaultTab.Proto as ProtoShopCategory);
        }
        else
        {
            PopulateShop(_setupState.Category);
            if (_setupState.FocusShopItem != null)
            {
                // Scrolling to a focused item happens only when a category was supplied.
                ShopItemScrollPanel.ScrollToItem(_setupState.FocusShopItem);
            }            
        }

        for (int i = 0; i < TabPanel.childCount; i++)
        {
            var tab = TabPanel.GetChild(i).GetComponent<BFTabButton>();
            // Every child of TabPanel must carry a BFTabButton, or this line dereferences null.
            tab.RefreshTabGroups();
        }
    }

    public override void Cleanup()
    {
        base.Cleanup();
        RTSBaseModeUX.UseRoomAmbientSounds = false;
        // The last-known shop items are updated only when sim events are not being queued.
        if (!Anvil.BuilderSim.QueueSimEvents)
        {
            Anvil.UxManager.ProcessBuilderCommand(new UpdateLastKnownShopItemsCommand());
        }

    }

    public void PopulateShop(ProtoShopCategory category)
    {
        // Choosing the category that is already open does nothing, so the list is not rebuilt.
        if(_currentCategory == category)
        {
            return;
        }

        if (!isFirstOpen)
        {
            // Logs the switch from the old tab to the new one. This is skipped until the first
            // OnFocused has run.
            StatsTracking.LogBFEMarketUI(_currentCategory.Name + "_tab", StatsTracking.UIAction.tab_open.ToString(), category.Name + "_tab");
        }
        
        _currentCategory = category;
        List<ProtoShopItem> items;
        
        // The rotating shop is filtered again on every call, and its cache entry is replaced each
        // time.
        if (category.Name == RTSData.ProtoGlobals.RotatingShopCategory)
        {
            Anvil.BuilderSim.FilterRotatingShopItems();
            var list = Anvil.BuilderSim.RotatingShopChosenItems;
            _items[category] = list;
            items = list;
        }
        else
        {
            items = _items.GetOrCreate(category, () => { return ProtoShopItem.GetFilteredShopItemsByCategory(Anvil.BuilderSim, category); });
        }
        
        // The boost category uses BoostItemPrefab, which matches the BoostItem branch of the row
        // delegate.
        ShopItemScrollPanel.SetPrefab(category == ProtoShopCategory.BoostCategory.Proto ? BoostItemPrefab : ShopItemPrefab);
        ShopItemScrollPanel.SetupObjects(items);
        ShopItemScrollPanel.gameObject.SetActive(true);
        UIHelperExtensions.SetText(CategoryHintText, category.FriendlyDesc);

        // SetupTimer must run after SetupBoost, because for the rotating category it overrides the
        // hint panel and boost label visibility that SetupBoost has just set.
        SetupBoost();
        SetupTimer(category);
    }

    /// <summary>
    /// Rebuilds the list the same way PopulateShop does, but without the same-category check and
    /// without changing the prefab, hint or timer.
    /// </summary>
    private void ReloadCategoryItems(ProtoShopCategory category)
    {
        List<ProtoShopItem> items;
        
        if (category.Name == RTSData.ProtoGlobals.RotatingShopCategory)
        {
            Anvil.BuilderSim.FilterRotatingShopItems();
            var list = Anvil.BuilderSim.RotatingShopChosenItems;
            _items[category] = list;
            items = list;
        }
        else
        {
            items = _items.GetOrCreate(category, () => { return ProtoShopItem.GetFilteredShopItemsByCategory(Anvil.BuilderSim, category); });
        }
        
        ShopItemScrollPanel.SetupObjects(items);
    }

    private void SetupBoost()
    {
        RTSCardManager cardManager = Anvil.BuilderSim.CardManager;
        RTSCardInstanceData boostInstance = cardManager.GetInstance(Anvil.BuilderSim.BoostCard);

        if (boostInstance != null)
        {
            UIHelperExtensions.SetText(CurrentBoostLabel, RTSData.LocStringFormat("Current Boost: {0}", boostInstance.Proto.ProtoUx.FriendlyName));

            var timeLeft = Anvil.BuilderSim.BoostCardConsumeCommand.RealTime - Anvil.BuilderSim.Now;
            UIHelperExtensions.SetText(CurrentBoostTimeLeftLabel, UIHelpers.ToTimeString(timeLeft));

            // TimeSpan.Hours is only the hours component, so 3h59m shows red and 4h00m shows
            // white.
            if (timeLeft.Hours < 4) { CurrentBoostTimeLeftLabel.color = Color.red; }
            else { CurrentBoostTimeLeftLabel.color = Color.white; }

            // The level 1 proto of the boost card supplies the affected resources and the
            // percentage shown as "+{0}%".
            ProtoEconomicBoost boostResources = (ProtoEconomicBoost)boostInstance.Proto.GetProtoForLvl(1);
                       
            UIHelpers.SetupContainer<CostText, RTSResource>(CostTextPrefab, BoostResourcesPanel, boostResources.ResourcesToAffect, (CostText text, RTSResource resource) =>
            {
                text.Setup(resource, boostResources.Amount, new CostText.Options()
                {
                    FormatString = "+{0}%",
                    AdjustColor = false,
                    Interactable = false
                });
            });

            List<Transform> icons = UIHelpers.SetupContainer<Image, RTSResource>(BoostResourceIcon, BoostResourceIconPanel, boostResources.ResourcesToAffect, delegate (Image image, RTSResource resource)
            {
                image.sprite = UIManager.GetSpriteForResource(resource);
            });

            UIHelpers.SpreadOut(icons, BoostResourceIconPanel.transform.position, 32, 0, 10, 25);

            UIHelpers.SetupContainer<CostText, RTSResource>(CostTextPrefab, BoostResourcesPanel, boostResources.ResourcesToAffect, (CostText text, RTSResource resource) =>
            {
                text.Setup(resource, boostResources.Amount, new CostText.Options()
                {
                    FormatString = "+{0}%",
                    AdjustColor = false,
                    Interactable = false
                });
            });
        }

        // The hint panel and the current boost panel are shown in turn: exactly one of them is
        // visible.
        HintPanel.SetActive(boostInstance == null);
        CurrentBoostLabel.transform.parent.gameObject.SetActive(boostInstance != null);
    }

    private void SetupTimer(ProtoShopCategory category)
    {
        // For the rotating category the timer is shown, the hint panel's right offset becomes -70
        // and the hint text moves to x = 0. Other categories hide the timer and set these back to
        // 0 and 108.
        if (category.Name == RTSData.ProtoGlobals.RotatingShopCategory) 
        {
            HintPanel.SetActive(true);
            CurrentBoostLabel.transform.parent.gameObject.SetActive(false);
            TimerContainer.SetActive(true);
            var timeLeft = Anvil.BuilderSim.RotatingShopResetTime - Anvil.BuilderSim.Now;
            UIHelperExtensions.SetText(TimeLeftLabel, UIHelpers.ToTimeString(timeLeft));
            
            RectTransform hintTransform = HintTalkerPanel.GetComponent<RectTransform>();
            
            hintTransform.offsetMax = new Vector2(-70, hintTransform.offsetMax.y);
            
            RectTransform textTransform = HintText.GetComponent<RectTransform>();
            textTransform.localPosition = new Vector3(0, textTransform.localPosition.y, textTransform.localPosition.z);
        }
        else
        {
            TimerContainer.SetActive(false);
            
            RectTransform hintTransform = HintTalkerPanel.GetComponent<RectTransform>();
            
            hintTransform.offsetMax = new Vector2(0, hintTransform.offsetMax.y);
            
            RectTransform textTransform = HintText.GetComponent<RectTransform>();
            textTransform.localPosition = new Vector3(108, textTransform.localPosition.y, textTransform.localPosition.z);
        }
    }
    
    public override void OnFocused()
    {
        base.OnFocused();

        // After the first focus, regaining focus empties every cached list and reloads the current
        // category from the current sim state.
        if (!isFirstOpen)
        {
            _items.Clear();
            ReloadCategoryItems(_currentCategory);
        }
        
        if (ShopItemScrollPanel.gameObject.activeInHierarchy)
        {
            ShopItemScrollPanel.Refresh(false);
        }

        // Cleared only after the reload check, so the first focus does not reload the list.
        isFirstOpen = false;
    }

    protected override void Update()
    {
        base.Update();
        // While the rotating category is open, each frame either starts a reroll that is due or
        // refreshes the countdown.
        if (_currentCategory.Name == RTSData.ProtoGlobals.RotatingShopCategory)
        {
            if (Anvil.BuilderSim.IsTimeToRerollRotatingShop())
            {
                // The countdown is blanked while the reroll is pending.
                UIHelperExtensions.SetText(TimeLeftLabel, string.Empty);

                var rotateCommand = new ProcessRotatingShopCommand();
                if (rotateCommand.CanExecute(Anvil.BuilderSim))
                {
                    Anvil.UxManager.ProcessBuilderCommand(rotateCommand,
                        processResult =>
                        {
                            // The list reloads only if the command reports no error code.
                            if (string.IsNullOrEmpty(processResult.ErrorCode))
                            {
                                ReloadCategoryItems(_currentCategory);
                            }
                        });
                }
            }
            else
            {
                var timeLeft = Anvil.BuilderSim.RotatingShopResetTime - Anvil.BuilderSim.Now;
                UIHelperExtensions.SetText(TimeLeftLabel, UIHelpers.ToTimeString(timeLeft));
            }
        }
    }

    public override void FireDialogOpenStats()
    {
        // Dialogs that are not tracked log nothing and do not increment the market ID.
        if(!IsDialogToTrack(false))
        {
            return;
        }

        // The open event is logged only when the market ID increment can run.
        var cmd = new IncrementMarketIDCommand();
        if (cmd.CanExecute(Anvil.BuilderSim))
        {
            Anvil.UxManager.ProcessBuilderCommand(cmd);
            string buttonSource = UIManager.Instance.ButtonSource;
            
            if (isOffer)
            {
                StatsTracking.LogBFEMarketUI(buttonSource, StatsTracking.UIAction.offer_open.ToString(), GetDialogTargetName());
                isOffer = false;
            }
            else
            {
                StatsTracking.LogBFEMarketUI(buttonSource, StatsTracking.UIAction.market_open.ToString(), GetDialogTargetName());
            }
        }
    }

    /// <summary>
    /// Gives DialogName plus "_" plus the category name. It uses the open category once there is
    /// one; before that, during SetupShop's stats call, it uses the category from setup.
    /// </summary>
    public override string GetDialogTargetName()
    {
        string category = String.Empty;
        
        if (_currentCategory != null)
        {
            category = _currentCategory.Name;
        }
        else
        {
            category = _setupState.Category.Name; 
        }

        return DialogName + "_" + category;
    }
}
