using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// What the screens read from the quests: the lists the quest viewer shows, and the UI
    /// restrictions (disabled buttons, hidden UI, long tap, tip, FTUE battle) that quests set when
    /// they activate or complete.
    /// </summary>
    public sealed partial class QuestManager
    {
        /// <summary>Dialog name that matches every dialog in a button entry.</summary>
        private const string cAnyDialog = "all";

        private List<string> mDisabledButtons = new List<string>();
        private List<string> mHiddenUI = new List<string>();
        private bool mLongTapDisabled;
        private ProtoId mTipQuestId = ProtoId.Null;
        private string mFTUEBattleMap = string.Empty;
        private int mTrophiesAwardedOverride = -1;

        /// <summary>
        /// Day of the year (on the calendar clock) the daily quests were last reset on.
        /// </summary>
        public int mDailyQuestDay = -1;

        /// <summary>
        /// Long tap on cards was switched off by a quest (and not switched on again).
        /// </summary>
        public bool LongTapDisabled
        {
            get { return mLongTapDisabled; }
        }

        /// <summary>
        /// The tip the last quest that set one shows, or empty.
        /// </summary>
        public string TipOfTheDay
        {
            get
            {
                ProtoQuest quest = mTipQuestId.Proto as ProtoQuest;
                return quest != null ? (string)quest.SetTipOfTheDayOnActivation : string.Empty;
            }
        }

        /// <summary>
        /// Name of the map a quest assigned as the FTUE battle, or empty.
        /// </summary>
        public string FTUEBattleMap
        {
            get { return mFTUEBattleMap; }
        }

        /// <summary>
        /// Trophies a quest says the next battle awards, or -1 for the normal amount.
        /// </summary>
        public int TrophiesAwardedOverride
        {
            get { return mTrophiesAwardedOverride; }
        }

        /// <summary>
        /// The first active preferred quest shown in the viewer, or Null.
        /// </summary>
        public ProtoId TaggedQuest
        {
            get
            {
                for (int i = 0; i < mActiveQuests.Count; i++)
                {
                    ProtoQuest proto = mActiveQuests[i].Proto;
                    if (proto != null && proto.Preferred && IsForViewer(proto))
                    {
                        return proto.Id;
                    }
                }

                return ProtoId.Null;
            }
        }

        /// <summary>
        /// Some first-time quest has been finished.
        /// </summary>
        public bool AnyFTUEQuestsCompleted
        {
            get
            {
                for (int i = 0; i < mCompletedQuestIds.Count; i++)
                {
                    ProtoQuest proto = mCompletedQuestIds[i].Proto as ProtoQuest;
                    if (proto != null && proto.IsFTUE)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// The quest is active (running, or done and waiting to be claimed).
        /// </summary>
        public bool IsQuestActive(ProtoId questId)
        {
            return GetInstance(questId) != null;
        }

        /// <summary>
        /// The active instance of the quest, or null.
        /// </summary>
        public QuestInstance GetActiveQuestInstanceFromProto(ProtoId questId)
        {
            return GetInstance(questId);
        }

        /// <summary>
        /// Adds the running (not done) first-time quests to quests.
        /// </summary>
        public void GetActiveFtueQuests(ref List<QuestInstance> quests)
        {
            if (quests == null)
            {
                quests = new List<QuestInstance>();
            }

            for (int i = 0; i < mActiveQuests.Count; i++)
            {
                if (!mActiveQuests[i].Completed && mActiveQuests[i].Proto != null && mActiveQuests[i].Proto.IsFTUE)
                {
                    quests.Add(mActiveQuests[i]);
                }
            }
        }

        /// <summary>
        /// The first running first-time quest, or null.
        /// </summary>
        public QuestInstance GetFirstActiveFtueQuest()
        {
            List<QuestInstance> quests = new List<QuestInstance>();
            GetActiveFtueQuests(ref quests);
            return quests.Count > 0 ? quests[0] : null;
        }

        /// <summary>
        /// Adds the running quests the viewer shows; daily picks daily or other quests, null both.
        /// </summary>
        public void GetActiveQuestsForViewer(ref List<QuestInstance> quests, bool? daily = null)
        {
            AddViewerQuests(ref quests, false, daily);
        }

        /// <summary>
        /// Adds the done quests the viewer shows whose rewards wait to be claimed.
        /// </summary>
        public void GetClaimableQuestsForViewer(ref List<QuestInstance> quests, bool? daily = null)
        {
            AddViewerQuests(ref quests, true, daily);
        }

        /// <summary>
        /// Adds the finished (claimed) quests the viewer shows.
        /// </summary>
        public void GetCompleteQuestsForViewer(ref List<ProtoQuest> quests, bool? daily = null)
        {
            if (quests == null)
            {
                quests = new List<ProtoQuest>();
            }

            for (int i = 0; i < mCompletedQuestIds.Count; i++)
            {
                ProtoQuest proto = mCompletedQuestIds[i].Proto as ProtoQuest;
                if (proto != null && IsForViewer(proto) && MatchesDaily(proto, daily) && !quests.Contains(proto))
                {
                    quests.Add(proto);
                }
            }
        }

        /// <summary>
        /// How many quests the viewer shows as finished, and how many wait to be claimed.
        /// </summary>
        public void GetVisualQuestCounts(out int numCompleted, out int numClaimable)
        {
            List<ProtoQuest> completed = null;
            GetCompleteQuestsForViewer(ref completed);
            List<QuestInstance> claimable = null;
            GetClaimableQuestsForViewer(ref claimable);
            numCompleted = completed.Count;
            numClaimable = claimable.Count;
        }

        /// <summary>
        /// Running viewer quests the player has not looked at yet.
        /// </summary>
        public int CountNewQuestsForViewer(bool? daily = null)
        {
            int count = 0;
            for (int i = 0; i < mActiveQuests.Count; i++)
            {
                QuestInstance instance = mActiveQuests[i];
                if (!instance.Completed && !instance.HasBeenViewed && instance.Proto != null && IsForViewer(instance.Proto) && MatchesDaily(instance.Proto, daily))
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// A quest switched the button off: an entry is "button" (any dialog) or "dialog/button",
        /// where the dialog "all" stands for every dialog.
        /// </summary>
        public bool IsButtonDisabled(string dialogName, string buttonName)
        {
            return mDisabledButtons.Contains(buttonName)
                || mDisabledButtons.Contains(cAnyDialog + "/" + buttonName)
                || mDisabledButtons.Contains(dialogName + "/" + buttonName);
        }

        /// <summary>
        /// A quest hid the UI element of this name.
        /// </summary>
        public bool IsButtonHidden(string name)
        {
            return mHiddenUI.Contains(name);
        }

        private static bool IsForViewer(ProtoQuest proto)
        {
            return proto.DisplayInQuestViewer && !proto.IsHiddenQuest;
        }

        private static bool MatchesDaily(ProtoQuest proto, bool? daily)
        {
            return !daily.HasValue || (proto.Limit == LimitType.Daily) == daily.Value;
        }

        private void AddViewerQuests(ref List<QuestInstance> quests, bool completed, bool? daily)
        {
            if (quests == null)
            {
                quests = new List<QuestInstance>();
            }

            for (int i = 0; i < mActiveQuests.Count; i++)
            {
                QuestInstance instance = mActiveQuests[i];
                if (instance.Completed == completed && instance.Proto != null && IsForViewer(instance.Proto) && MatchesDaily(instance.Proto, daily))
                {
                    quests.Add(instance);
                }
            }
        }

        /// <summary>
        /// The UI changes a quest makes when it becomes active.
        /// </summary>
        private void ApplyActivationEffects(ProtoQuest quest)
        {
            ApplyList(mDisabledButtons, quest.EnableButtonsOnActivation, quest.DisableButtonsOnActivation);
            ApplyList(mHiddenUI, quest.ShowUIOnActivation, quest.HideUIOnActivation);

            if (quest.EnableLongTapOnActivation)
            {
                mLongTapDisabled = false;
            }

            if (quest.DisableLongTapOnActivation)
            {
                mLongTapDisabled = true;
            }

            if (!quest.SetTipOfTheDayOnActivation.IsNullOrEmpty())
            {
                mTipQuestId = quest.Id;
            }

            if (!string.IsNullOrEmpty(quest.AssignFTUEBattleOnActivation))
            {
                mFTUEBattleMap = quest.AssignFTUEBattleOnActivation;
            }

            if (quest.SetTrophiesAwardedOnActivation != -1)
            {
                mTrophiesAwardedOverride = quest.SetTrophiesAwardedOnActivation;
            }
        }

        /// <summary>
        /// The UI changes a quest makes when it is done.
        /// </summary>
        private void ApplyCompletionEffects(ProtoQuest quest)
        {
            ApplyList(mDisabledButtons, quest.EnableButtonsOnCompletion, quest.DisableButtonsOnCompletion);
            ApplyList(mHiddenUI, quest.ShowUIOnCompletion, quest.HideUIOnCompletion);
        }

        /// <summary>
        /// Takes the names in remove out of the set, then puts the names in add in.
        /// </summary>
        private static void ApplyList(List<string> set, List<string> remove, List<string> add)
        {
            if (remove != null)
            {
                set.RemoveAll(remove.Contains);
            }

            if (add != null)
            {
                for (int i = 0; i < add.Count; i++)
                {
                    if (!set.Contains(add[i]))
                    {
                        set.Add(add[i]);
                    }
                }
            }
        }

        /// <summary>
        /// On a new calendar day the finished daily quests may run again.
        /// </summary>
        private void ResetDailyQuestsOnNewDay()
        {
            if (mSimulation == null)
            {
                return;
            }

            DateTime simTime = mSimulation.Now.Add(new TimeSpan(mSimulation.DebugCalendarDayOffset, mSimulation.DebugHourOffset, 0, 0));
            if (simTime.DayOfYear == mDailyQuestDay)
            {
                return;
            }

            mDailyQuestDay = simTime.DayOfYear;
            mCompletedQuestIds.RemoveAll(id =>
            {
                ProtoQuest proto = id.Proto as ProtoQuest;
                return proto != null && proto.Limit == LimitType.Daily;
            });
        }

        private void SaveScreenState(BinaryWriter writer)
        {
            writer.WriteList(mDisabledButtons);
            writer.WriteList(mHiddenUI);
            writer.Write(mLongTapDisabled);
            writer.Write(mTipQuestId);
            writer.Write(mFTUEBattleMap);
            writer.Write7BitEncodedInt32(mTrophiesAwardedOverride + 1);
            writer.Write7BitEncodedInt32(mDailyQuestDay + 1);
        }

        private void LoadScreenState(BinaryReader reader)
        {
            mDisabledButtons = reader.ReadList(mDisabledButtons);
            mHiddenUI = reader.ReadList(mHiddenUI);
            mLongTapDisabled = reader.ReadBoolean();
            mTipQuestId = reader.Read<ProtoId>();
            mFTUEBattleMap = reader.ReadString();
            mTrophiesAwardedOverride = reader.Read7BitEncodedInt32() - 1;
            mDailyQuestDay = reader.Read7BitEncodedInt32() - 1;
        }
    }
}
