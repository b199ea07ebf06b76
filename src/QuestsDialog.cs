/*
 * Shows the player's quests in a scrolling list under Daily and Campaign tabs (the Event tab shows
 * an empty list), reading all quest data from the builder simulation's quest manager. Setup picks
 * the starting tab; OnFocused and the tab clicks call SetupQuests to rebuild the list, and Update
 * rebuilds it when the simulated calendar day changes so daily quests roll over. Completing a
 * quest plays LeanTween animations whose ids are kept in TweenIds. SlidingQuestItems is true while
 * those animations run and blocks scrolling, closing and rollover, and SetupQuests cancels any
 * tracked tweens before it rebuilds. Unviewed quests that are shown collect in tempQuestList and
 * are sent as one QuestViewedCommand when the tab changes or the dialog closes.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX;
using EVVONEX.PELMEVEL.RTS.ProtoData;

using System.Collections.Generic;
using EVVONEX.Stats;
using EVVONEX.UX.RTS;


public class QuestsDialog : DialogBaseWithListener {
	/// <summary>
	/// Optional state passed to Setup. When FocusQuest is set and the FTUE is complete, the dialog
	/// opens on the tab that matches the quest's limit. OnFocused then scrolls to that quest, or to
	/// the active quest reached through its prerequisites.
	/// </summary>
	public class SetupState
    {
        public ProtoQuest FocusQuest;
    }

    /// <summary>
    /// The tab being shown. Event has no rows in SetupQuests.
    /// </summary>
    private enum SelectedQuestType
    {
        Campaign,
        Daily,
        Event,
    }

    [Header("Quests")]
    public GameObject QuestsPanel;

    public BFScrollPanel QuestScrollPanel;
    /// <summary>
    /// The rows handed to the scroll panel. It mixes QuestInstance objects with ProtoQuest objects,
    /// which are completed dailies.
    /// </summary>
    private List<object> mQuests = new List<object>();
    private List<object> mOldQuests = new List<object>();
    /// <summary>
    /// Filled as the scroll panel sets up rows in SetupObjectFunction, and cleared at each rebuild.
    /// </summary>
    private List<QuestItem> mQuestItems = new List<QuestItem>();
    /// <summary>
    /// Set by a GodUnlock sim event. On the next focus it is shown as a GodUnlockDialog and then
    /// cleared, so each unlock is shown once.
    /// </summary>
    private ProtoGod _unlockedGod;
    private SetupState _setupState;
    public TextMeshProUGUI DailyCountdownText;
    public RectTransform QuestPanelTransform;
    /// <summary>
    /// SetupQuests applies the Campaign or Daily pair of top inset and height to
    /// QuestPanelTransform, depending on the selected tab.
    /// </summary>
    public float QuestPanelCampaignTop;
    public float QuestPanelDailyTop;
    public float QuestPanelCampaignHeight;
    public float QuestPanelDailyHeight;
    public Scrollbar VerticalScrollbar;
    public GameObject NoQuests;
    public NotificationPip QuestPipDaily;
    public NotificationPip QuestPipCampaign;
    public BFTabButton DailyTab;
    public BFTabButton CampaignTab;
    public GameObject PreferredBorder;
    /// <summary>
    /// Day of year of the simulated clock, with debug offsets, when it was last checked. A
    /// different day triggers a daily rollover.
    /// </summary>
    private int mCalendarDay;
    /// <summary>
    /// A separate item outside the scroll list that shows the quest manager's TaggedQuest on the
    /// Campaign tab. That quest is left out of the list rows.
    /// </summary>
    public QuestItem PreferredQuestItem;

    private bool mSlidingQuestItems;
    /// <summary>
    /// True while completion animations run. Vertical scrolling is turned off while it is true and
    /// back on when it clears; the scroll flag is touched only when the value actually changes.
    /// </summary>
    public bool SlidingQuestItems {
        get { return mSlidingQuestItems; }
        set {
            if (value != mSlidingQuestItems) {
                QuestScrollPanel.Scroll.vertical = !value;
            }
            mSlidingQuestItems = value;
        }
    }
    /// <summary>
    /// Duration in seconds of the shrink to 0.6 scale played by a completed list item.
    /// </summary>
    public float timeToScaleOut = 0.4f;
    /// <summary>
    /// Ids of LeanTween tweens started by this dialog. SetupQuests cancels any still running and
    /// clears the list.
    /// </summary>
    public List<int> TweenIds = new List<int>();

    /// <summary>
    /// Binds the dialog to the builder simulation, labels the tabs and picks the starting tab. The
    /// order of choice is: an incomplete FTUE forces Campaign; otherwise a FocusQuest with a Daily
    /// limit picks Daily and any other limit picks Campaign; otherwise the global TabToOpenQuestsTo
    /// decides. A TabToOpenQuestsTo value other than "Daily" or "Campaign" keeps the default Daily
    /// and leaves the tab visuals untouched. Only the FTUE branch builds the list here; the others
    /// rely on OnFocused calling SetupQuests.
    /// </summary>
    public override void Setup(object state, Action callback)
    {
        SlidingQuestItems = false;

        SetSimulation(EVVONEX.Anvil.Anvil.BuilderSim);
        _setupState = state as SetupState;
        UIHelperExtensions.SetText(DailyTab.Text, RTSData.LocString("Daily"));
        UIHelperExtensions.SetText(CampaignTab.Text, RTSData.LocString("Main"));

        // Simulated now, shifted by the debug day and hour offsets. The countdown and the rollover
        // check use the same shifted clock.
        var simTime = EVVONEX.Anvil.Anvil.BuilderSim.Now.Add(new TimeSpan(EVVONEX.Anvil.Anvil.BuilderSim.DebugCalendarDayOffset, EVVONEX.Anvil.Anvil.BuilderSim.DebugHourOffset, 0, 0));
        mCalendarDay = simTime.DayOfYear;
        // If the quest manager's daily day is stale, quests are activated before any list is
        // built, so the first view is already current.
        if(mCalendarDay != EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.mDailyQuestDay)
        {
            var cmd = new CheckForQuestsToActivateCommand();
            EVVONEX.Anvil.Anvil.UxManager.ProcessBuilderCommand(cmd);
        }

        // force us into the campaign tab if the FTUE isn't done
        if(!EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.IsFTUEComplete) 
        {
            // OnClickTabCampaign also rebuilds the list at once, because OnFocused only rebuilds
            // after the FTUE is complete.
            OnClickTabCampaign();
            CampaignTab.SetSelected(true);
            DailyTab.SetSelected(false);
        }
        else if (_setupState != null && _setupState.FocusQuest != null)
        {
            if (_setupState.FocusQuest.Limit.Equals(LimitType.Daily))
            {
                mSelectedQuestType = SelectedQuestType.Daily;
                FirstSetup = true;
                CampaignTab.SetSelected(false);
                DailyTab.SetSelected(true);
            }
            else
            {
                mSelectedQuestType = SelectedQuestType.Campaign;
                FirstSetup = true;
                CampaignTab.SetSelected(true);
                DailyTab.SetSelected(false);
            }
        }
        else
        {

            switch (RTSData.ProtoGlobals.TabToOpenQuestsTo)
            {
                case "Daily":
                    mSelectedQuestType = SelectedQuestType.Daily;
                    FirstSetup = true;
                    CampaignTab.SetSelected(false);
                    DailyTab.SetSelected(true);
                    break;
                case "Campaign":
                    mSelectedQuestType = SelectedQuestType.Campaign;
                    FirstSetup = true;
                    CampaignTab.SetSelected(true);
                    DailyTab.SetSelected(false);
                    break;
            }
        }
        CheckForDailyQuestRollover();
        base.Setup(state, callback);
    }

    public override void Cleanup()
    {
        base.Cleanup();
        RTSBaseModeUX.UseRoomAmbientSounds = false;
    }

    /// <summary>
    /// Runs each time the dialog gains focus. It rebuilds the list first, so ScrollToQuest finds
    /// the rows already in the panel. It then shows any pending god unlock and refreshes the
    /// countdown and the pips.
    /// </summary>
    public override void OnFocused()
    {
        base.OnFocused();
        if(EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.IsFTUEComplete)
            SetupQuests();
        
        if (_unlockedGod != null)
        {
            UIManager.Instance.PushDialog<GodUnlockDialog>(_unlockedGod);
            _unlockedGod = null;
        }
        if (_setupState != null && _setupState.FocusQuest != null)
        {
            ScrollToQuest();
        }
        UpdateDailiesCountdown();
        UpdatePips();
    }

    /// <summary>
    /// Shows the time left until the next simulated midnight as H:MM:SS. Only the Hours component
    /// is used, which never reaches a day. For example, 21:15:30 gives 2:44:30.
    /// </summary>
    private void UpdateDailiesCountdown()
    {
        var simTime = EVVONEX.Anvil.Anvil.BuilderSim.Now.Add(new TimeSpan(EVVONEX.Anvil.Anvil.BuilderSim.DebugCalendarDayOffset, EVVONEX.Anvil.Anvil.BuilderSim.DebugHourOffset, 0, 0));
        var midnight = new DateTime(simTime.Year, simTime.Month, simTime.Day);
        midnight = midnight + TimeSpan.FromDays(1);
        var remainingUntilMidnight = midnight - simTime;
        var remaining = string.Format("{0}:{1:00}:{2:00}", remainingUntilMidnight.Hours, remainingUntilMidnight.Minutes, remainingUntilMidnight.Seconds);
        UIHelperExtensions.SetText(DailyCountdownText, remaining);
    }

    /// <summary>
    /// Called every frame from Update. When the simulated day of year changes, it processes a
    /// CheckForQuestsToActivateCommand and rebuilds the list. The check is skipped while items are
    /// sliding, and mCalendarDay is left unchanged, so the rollover is picked up on the first frame
    /// after the animation ends.
    /// </summary>
    private void CheckForDailyQuestRollover()
    {
        var simTime = EVVONEX.Anvil.Anvil.BuilderSim.Now.Add(new TimeSpan(EVVONEX.Anvil.Anvil.BuilderSim.DebugCalendarDayOffset, EVVONEX.Anvil.Anvil.BuilderSim.DebugHourOffset, 0, 0));
        if (!SlidingQuestItems && mCalendarDay != simTime.DayOfYear)
        {
            //force a check to move quests to active. 
            mCalendarDay = simTime.DayOfYear;
            var cmd = new CheckForQuestsToActivateCommand();
            EVVONEX.Anvil.Anvil.UxManager.ProcessBuilderCommand(cmd);
            SetupQuests();
        }
    }

    protected override void Update()
    {
        base.Update();
        CheckForDailyQuestRollover();
        UpdateDailiesCountdown();
    }

    /// <summary>
    /// Ids of unviewed quests shown since the last flush. SetupQuests adds to it without
    /// duplicates, and each tab click or exit sends it as one QuestViewedCommand and then clears
    /// it.
    /// </summary>
    List<ProtoId> tempQuestList = new List<ProtoId>();
    /// <summary>
    /// Flushes the viewed ids before switching, so quests seen on the old tab are marked viewed
    /// before the pips are recounted and the Daily list is rebuilt.
    /// </summary>
    public void OnClickTabDaily()
    {
        if (tempQuestList.Count > 0)
        {
            var viewedCmd = new QuestViewedCommand(tempQuestList);
            EVVONEX.Anvil.Anvil.UxManager.ProcessBuilderCommand(viewedCmd);
        }
        tempQuestList.Clear();

        UpdatePips();
        mSelectedQuestType = SelectedQuestType.Daily;
        FirstSetup = true;
        SetupQuests();
    }

    public void OnClickTabCampaign()
    {
        if (tempQuestList.Count > 0)
        {
            var viewedCmd = new QuestViewedCommand(tempQuestList);
            EVVONEX.Anvil.Anvil.UxManager.ProcessBuilderCommand(viewedCmd);
        }
        tempQuestList.Clear();

        UpdatePips();
        mSelectedQuestType = SelectedQuestType.Campaign;
        FirstSetup = true;
        SetupQuests();
    }

    /// <summary>
    /// Same flush as the other tabs. SetupQuests then shows an empty list and hides the preferred
    /// slot.
    /// </summary>
    public void OnClickTabEvents()
    {
        if (tempQuestList.Count > 0)
        {
            var viewedCmd = new QuestViewedCommand(tempQuestList);
            EVVONEX.Anvil.Anvil.UxManager.ProcessBuilderCommand(viewedCmd);
        }
        tempQuestList.Clear();

        UpdatePips();
        mSelectedQuestType = SelectedQuestType.Event;
        FirstSetup = true;
        SetupQuests();
    }

    /// <summary>
    /// Set true before each tab rebuild and cleared at the end of SetupQuests.
    /// </summary>
    bool FirstSetup = true;
    SelectedQuestType mSelectedQuestType = SelectedQuestType.Daily;
    /// <summary>
    /// Expects _setupState.FocusQuest to be non-null, which OnFocused checks. questsViewed is
    /// cleared first because GetChildActiveQuest uses it as the visited set for a single search.
    /// </summary>
    void ScrollToQuest()
    {
        questsViewed.Clear();
        ProtoQuest activeQuest = GetChildActiveQuest(_setupState.FocusQuest);
        if(activeQuest != null)
        {
            QuestScrollPanel.ScrollToItem(EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.GetActiveQuestInstanceFromProto(activeQuest.Id), true);
        }
    }

    List<ProtoId> questsViewed = new List<ProtoId>();
    /// <summary>
    /// Depth-first search. It returns the quest itself if active; otherwise, for each id in
    /// QuestIdsRequiredForActivation in order, the prerequisite if it is active, or else the result
    /// of searching that prerequisite. Ids already in questsViewed return null, so a shared or
    /// cyclic prerequisite is visited once and the recursion ends. For example, if A requires B
    /// then C, and only C's prerequisite D is active, the search visits A, then B and its
    /// prerequisites, then C, and returns D.
    /// </summary>
    ProtoQuest GetChildActiveQuest(ProtoQuest quest)
    {
        if(questsViewed.Contains(quest.Id))
        {
            return null;
        }
        questsViewed.Add(quest.Id);
        if(EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.IsQuestActive(quest.Id)) {
            return quest;
        }
        foreach(ProtoId id in quest.QuestIdsRequiredForActivation) {
            EVVONEX.PELMEVEL.RTS.ProtoData.ProtoQuest childQuest = id.Proto as EVVONEX.PELMEVEL.RTS.ProtoData.ProtoQuest;
            if(childQuest != null && EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.IsQuestActive(id)) {
                return childQuest;
            }
            ProtoQuest nextActive = GetChildActiveQuest(childQuest);
            if(nextActive != null){
                return nextActive;
            }
        } 
        return null;
    }



    /// <summary>
    /// Each pip counts claimable quests plus new quests for its tab; the boolean argument is true
    /// for daily and false for campaign. A pip is hidden when its count is zero. For example, 2
    /// claimable and 1 new campaign quest show 3 on the campaign pip.
    /// </summary>
    public void UpdatePips()
    {
        List<QuestInstance> playerQuests = new List<QuestInstance>();
        List<QuestInstance> playerCampaignQuests = new List<QuestInstance>();
        EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.GetClaimableQuestsForViewer(ref playerQuests, true);
        EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.GetClaimableQuestsForViewer(ref playerCampaignQuests, false);

        QuestPipCampaign.gameObject.SetActive(true);
        int count = playerCampaignQuests.Count;
        count += EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.CountNewQuestsForViewer(false);
        QuestPipCampaign.UpdateNotification(count);
        QuestPipCampaign.gameObject.SetActive(count > 0);

        QuestPipDaily.gameObject.SetActive(true);
        int count2 = playerQuests.Count;
        count2 += EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.CountNewQuestsForViewer(true);
        QuestPipDaily.UpdateNotification(count2);
        QuestPipDaily.gameObject.SetActive(count2 > 0);
    }

    /// <summary>
    /// Clicks are ignored while items are sliding. Otherwise pending viewed ids are sent and the
    /// pips refreshed before the dialog closes.
    /// </summary>
    public override void OnExitButtonClicked()
    {
        if (!SlidingQuestItems)
        {
            if (tempQuestList.Count > 0)
            {
                var viewedCmd = new QuestViewedCommand(tempQuestList);
                EVVONEX.Anvil.Anvil.UxManager.ProcessBuilderCommand(viewedCmd);
            }
            tempQuestList.Clear();
            UpdatePips();
            base.OnExitButtonClicked();
        }
    }

    /// <summary>
    /// Only GodUnlock is handled. The god is stored rather than shown, and its dialog is pushed on
    /// the next OnFocused.
    /// </summary>
    protected override void HandleSimEvent(RTSSimEvent simEvent)
    {
        base.HandleSimEvent(simEvent);

        switch (simEvent.Type)
        {
            case RTSSimEventType.GodUnlock:
                var rtsEvent = simEvent as RTSGodUnlockSimEvent;
                _unlockedGod = rtsEvent.God;
                break;
        }
    }

    /// <summary>
    /// Completion callback of PreferredQuestItem. SlidingQuestItems is cleared right after
    /// OnCompleteQuest, because the branch that swaps the preferred slot does not clear it.
    /// </summary>
    void OnCompletePreferredQuest(QuestItem item)
    {
        OnCompleteQuest(item);
        SlidingQuestItems = false;
    }


    /// <summary>
    /// Completion callback for a quest item. It queries the current lists with the same rules as
    /// SetupQuests, giving the rows the panel should show next, so the panel can slide to them
    /// before the real rebuild. A list item first animates itself out. The preferred item instead
    /// slides the rows, then either shows the new tagged quest or shrinks the slot away.
    /// </summary>
    void OnCompleteQuest(QuestItem item)
    {
        SlidingQuestItems = true;
        List<QuestInstance> questsToDrop = new List<QuestInstance>();
        List<QuestInstance> campaignQuestsToDrop = new List<QuestInstance>();
        List<ProtoQuest> completeQuestsToDrop = new List<ProtoQuest>();

        bool isDaily = mSelectedQuestType == SelectedQuestType.Daily;
        EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.GetActiveQuestsForViewer(ref questsToDrop, isDaily);
        EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.GetClaimableQuestsForViewer(ref campaignQuestsToDrop, isDaily);
        if (isDaily)
        {
            EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.GetCompleteQuestsForViewer(ref completeQuestsToDrop, true);
        }

        List<object> quests = new List<object>();

        QuestInstance preferred_quest = null;
        if (isDaily)
        {
            foreach (QuestInstance quest in campaignQuestsToDrop)
                quests.Add(quest);
            foreach (QuestInstance quest in questsToDrop)
                quests.Add(quest);
        }
        else
        {
            // On Campaign, the tagged quest goes to the preferred slot and is kept out of the
            // sliding rows.
            if(EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.TaggedQuest.IsNotNull) {
                preferred_quest = EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.GetInstance(EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.TaggedQuest);
            }
            foreach (QuestInstance quest in campaignQuestsToDrop)
            {
                if(quest.Proto.Id != EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.TaggedQuest) {
                    quests.Add(quest);
                }
            }
            foreach (QuestInstance quest in questsToDrop)
            {
                if(quest.Proto.Id != EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.TaggedQuest) {
                    quests.Add(quest);
                }
            }
        }
   
        
        foreach (ProtoQuest quest in completeQuestsToDrop)
            quests.Add(quest);

        if (item != PreferredQuestItem) {
             // Stored on the item so the drop is measured from where the item stood when
             // completion started.
             item.OriginalY = item.gameObject.transform.localPosition.y;
             // The item scales to 1.02 over 0.2s. When that ends, it moves down 30 units over 0.2s
             // while shrinking to 0.6 over timeToScaleOut. When the move ends, the remaining rows
             // slide into place over 0.15s, or at once if there are none, and SetupQuests
             // rebuilds.
             TweenIds.Add(LeanTween.scale(item.gameObject, new Vector3(1.02f, 1.02f, 1.02f), 0.2f).setEase(LeanTweenType.easeOutBack).setOnComplete(() => {
                TweenIds.Add(LeanTween.moveLocalY(item.gameObject, item.OriginalY - 30, 0.2f).setEase(LeanTweenType.easeInOutBack).setOnComplete(() => {
                    if (quests.Count > 0) {
                    QuestScrollPanel.AnimateToNewPositions(quests, 0.15f, LeanTweenType.easeOutSine, () => {
                        SlidingQuestItems = false;
                        SetupQuests();
                    });
                } else {
                    SlidingQuestItems = false;
                    SetupQuests();
                }
                }).id);
                TweenIds.Add(LeanTween.scale(item.gameObject, new Vector3(0.6f, 0.6f, 0.6f), timeToScaleOut).setEase(LeanTweenType.easeInBack).id);
            }).id);
        } else if (quests.Count > 0) {
            QuestScrollPanel.AnimateToNewPositions(quests, 0.15f, LeanTweenType.easeOutSine, () => {
                        SlidingQuestItems = false;
                        if (preferred_quest != null) {
                            PreferredQuestItem.gameObject.SetActive(true);
                            SetPreferredQuest(preferred_quest);
                        } else if(PreferredQuestItem.gameObject.activeInHierarchy) {
                            TweenIds.Add(LeanTween.scale(PreferredQuestItem.gameObject, Vector3.zero, 0.15f).setOnComplete(() => {
                                PreferredQuestItem.gameObject.SetActive(false);
                                SlidingQuestItems = false;
                                SetupQuests();
                            }).id);
                        } else {
                            PreferredQuestItem.gameObject.SetActive(false);
                            SetupQuests();
                        }
                    });
        } else if (preferred_quest != null) {
            PreferredQuestItem.gameObject.SetActive(true);
            SetPreferredQuest(preferred_quest);
        } else if(PreferredQuestItem.gameObject.activeInHierarchy) {
            TweenIds.Add(LeanTween.scale(PreferredQuestItem.gameObject, Vector3.zero, 0.15f).setOnComplete(() => {
                PreferredQuestItem.gameObject.SetActive(false);
                SlidingQuestItems = false;
                    SetupQuests();
            }).id);
        } else {
            PreferredQuestItem.gameObject.SetActive(false);
            SetupQuests();
        }
    }

    /// <summary>
    /// Grows the preferred item from zero to full scale over 0.15s. It is set up with the new
    /// quest, and the list rebuilt, only when the grow finishes.
    /// </summary>
    void FadeInPreferredQuest(QuestInstance questInstance) {
        
        PreferredQuestItem.gameObject.transform.localScale = Vector3.zero;
        TweenIds.Add(LeanTween.scale(PreferredQuestItem.gameObject, Vector3.one, 0.15f).setOnComplete(()=>{
            PreferredQuestItem.Setup(questInstance, OnCompletePreferredQuest);
            SetupQuests();
        }).id);
    }

    /// <summary>
    /// An empty slot is filled at once. A different quest shrinks the slot to zero and then fades
    /// the new one in. The same instance leaves the slot untouched.
    /// </summary>
    void SetPreferredQuest(QuestInstance questInstance) {
        if (PreferredQuestItem.CurrentQuestInstance == null) {
            PreferredQuestItem.Setup(questInstance, OnCompletePreferredQuest);
        } else if (PreferredQuestItem.CurrentQuestInstance != questInstance) {
            TweenIds.Add(LeanTween.scale(PreferredQuestItem.gameObject, Vector3.zero, 0.15f).setOnComplete(()=>{
                FadeInPreferredQuest(questInstance);
            }).id);
        }
    }

    /// <summary>
    /// Rebuilds the list for the selected tab. It sets the panel layout, cancels all tracked tweens
    /// so no earlier completion animation fires into the new list, clears SlidingQuestItems and
    /// forces the layout before filling rows. Rows are claimable quests, then active quests, then
    /// completed quest protos on Daily only. On Campaign the tagged quest appears in
    /// PreferredQuestItem instead of the rows.
    /// </summary>
    void SetupQuests()
    {
        if(mSelectedQuestType == SelectedQuestType.Event) {
            QuestScrollPanel.SetupObjects(new List<QuestInstance>(), null);
            PreferredQuestItem.gameObject.SetActive(false);
            PreferredQuestItem.NewBorder.SetActive(false);
            PreferredQuestItem.NewText.SetActive(false);
            return;
        }

        if (mSelectedQuestType == SelectedQuestType.Campaign)
        {
            QuestPanelTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, QuestPanelCampaignTop, QuestPanelCampaignHeight);
            PreferredQuestItem.gameObject.SetActive(true);
            UIHelperExtensions.SetGameObjectActive(PreferredBorder, true);
        }
        else if (mSelectedQuestType == SelectedQuestType.Daily)
        {
            QuestPanelTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, QuestPanelDailyTop, QuestPanelDailyHeight);
            PreferredQuestItem.gameObject.SetActive(false);
            PreferredQuestItem.NewBorder.SetActive(false);
            PreferredQuestItem.NewText.SetActive(false);
            UIHelperExtensions.SetGameObjectActive(PreferredBorder, false);
        }
        // LeanTween.description gives null for an id it no longer holds, and such ids are skipped.
        for (int i = 0; i < TweenIds.Count; i++) {
            var tween = LeanTween.description(TweenIds[i]);
            if (tween != null) {
                tween.cancel();
            }
        }
        TweenIds.Clear();
        SlidingQuestItems = false;
        // Applies the new inset and height now, before the scroll panel lays out rows.
        LayoutRebuilder.ForceRebuildLayoutImmediate(QuestPanelTransform);

        List<QuestInstance> questsToShow = new List<QuestInstance>();
        List<QuestInstance> campaignQuestsToShow = new List<QuestInstance>();
        List<ProtoQuest> completeQuestsToShow = new List<ProtoQuest>();

        bool isDaily = mSelectedQuestType == SelectedQuestType.Daily;
        EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.GetActiveQuestsForViewer(ref questsToShow, isDaily);
        EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.GetClaimableQuestsForViewer(ref campaignQuestsToShow, isDaily);

        if (isDaily)
        {
            EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.GetCompleteQuestsForViewer(ref completeQuestsToShow, true);
        }

        // Swaps the lists instead of clearing the current one, so the list given to the panel on
        // the last rebuild is left as it was, and the older list is reused.
        List<object> oldQuests = mOldQuests;
        mOldQuests = mQuests;
        mQuests = oldQuests;

        mQuests.Clear();

        QuestInstance preferred_quest = null;
        if (isDaily)
        {
            foreach (QuestInstance quest in campaignQuestsToShow)
                mQuests.Add(quest);
            foreach (QuestInstance quest in questsToShow)
                mQuests.Add(quest);
        }
        else
        {
            if(EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.TaggedQuest.IsNotNull) {
                preferred_quest = EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.GetInstance(EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.TaggedQuest);
            }
            foreach (QuestInstance quest in campaignQuestsToShow)
            {
                if(quest.Proto.Id != EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.TaggedQuest) {
                    mQuests.Add(quest);
                }
            }
            foreach (QuestInstance quest in questsToShow)
            {
                if(quest.Proto.Id != EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.TaggedQuest) {
                    mQuests.Add(quest);
                }
            }
        }
   
        foreach (ProtoQuest quest in completeQuestsToShow)
            mQuests.Add(quest);

        mQuestItems.Clear();
        // Called by the scroll panel for each row, with the data index and the row object. It
        // binds the row to that data with OnCompleteQuest as its callback and refreshes the
        // build-mode overlay pip when that UX is active. It also shows the row at scale 1, so an
        // object left shrunk by a completion animation is drawn at full size.
        QuestScrollPanel.SetupObjectFunction = (i, t) =>
        {
            QuestItem questItem = t.GetComponent<QuestItem>();
            if (questItem != null)
            {
                questItem.Setup(QuestScrollPanel.Data[i], OnCompleteQuest);
            }
            mQuestItems.Add(questItem);
            RTSBuildModeUX uxModeUX = EVVONEX.Anvil.Anvil.ActiveUX as RTSBuildModeUX;

            if (uxModeUX != null && uxModeUX.BuilderOverlay != null)
            {
                uxModeUX.BuilderOverlay.UpdateQuestPip();
            }

            questItem.gameObject.SetActive(true);
            questItem.gameObject.transform.localScale = Vector3.one;
        };

        if (preferred_quest != null) {
            PreferredQuestItem.gameObject.SetActive(true);
            SetPreferredQuest(preferred_quest);
        } else if (PreferredQuestItem.gameObject.activeInHierarchy) {
            // No tagged quest, but the slot is still showing, so it shrinks away over 0.5s before
            // hiding.
            LeanTween.scale(PreferredQuestItem.gameObject, Vector3.zero, 0.5f).setOnComplete(()=>{
                PreferredQuestItem.gameObject.SetActive(false);
                SlidingQuestItems = false;
            });
        } else {
            PreferredQuestItem.gameObject.SetActive(false);
        }

        QuestScrollPanel.SetupObjects(mQuests);
        // The empty message shows only when there are no rows and no tagged quest.
        if (mQuests.Count == 0 && preferred_quest == null) {
            NoQuests.SetActive(true);
            PreferredQuestItem.gameObject.SetActive(false); 
        } else { 
            NoQuests.SetActive(false); 
        }

        // Only QuestInstance rows carry a viewed flag; ProtoQuest rows fail the cast and are
        // skipped.
        foreach (var quest in mQuests)
        {
            QuestInstance qInstance = quest as QuestInstance;
            if (qInstance != null)
            {
                if (!qInstance.HasBeenViewed && !tempQuestList.Contains(qInstance.Proto.Id))
                {
                    tempQuestList.Add(qInstance.Proto.Id);
                }

            }
        }
        // The tagged quest is not among the rows, so its viewed state is tracked separately.
        if (preferred_quest != null) {
             if (!preferred_quest.HasBeenViewed && !tempQuestList.Contains(preferred_quest.Proto.Id))
                    {
                        tempQuestList.Add(preferred_quest.Proto.Id);
                    }
        }
        UpdatePips();
        FirstSetup = false;
    }
}
