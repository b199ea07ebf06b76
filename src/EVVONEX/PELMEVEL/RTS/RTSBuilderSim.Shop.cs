using System;
using System.Collections.Generic;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed partial class RTSBuilderSim
    {
        /// <summary>
        /// The items the rotating shop offers until its next reset.
        /// </summary>
        public List<ProtoShopItem> RotatingShopChosenItems
        {
            get { return mRotatingShopChosenItems; }
        }

        /// <summary>
        /// The rotating shop is due a new choice once its reset time has passed.
        /// </summary>
        public bool IsTimeToRerollRotatingShop()
        {
            return Now >= mRotatingShopResetTime;
        }

        /// <summary>
        /// Chooses the rotating shop's items until the next daily reset hour: the rotating items
        /// of the rotating category the player may buy, one for each priority (items of the same
        /// priority share a slot), picked with the shop's own random stream.
        /// </summary>
        public void ProcessRotatingShop()
        {
            ProtoShopCategory category = RTSData.LoadedData.GetProtoObject<ProtoShopCategory>(RTSData.ProtoGlobals.RotatingShopCategory, false);
            SortedDictionary<int, List<ProtoShopItem>> slots = new SortedDictionary<int, List<ProtoShopItem>>();
            if (category != null)
            {
                foreach (ProtoShopItem item in ProtoShopItem.GetFilteredShopItems(this, true, false, category))
                {
                    if (!item.RotatingShop)
                    {
                        continue;
                    }

                    List<ProtoShopItem> slot;
                    if (!slots.TryGetValue(item.Priority, out slot))
                    {
                        slot = new List<ProtoShopItem>();
                        slots.Add(item.Priority, slot);
                    }

                    slot.Add(item);
                }
            }

            mRotatingShopChosenItems.Clear();
            foreach (KeyValuePair<int, List<ProtoShopItem>> slot in slots)
            {
                mRotatingShopChosenItems.Add(slot.Value[mSlotMachineRand.Range(0, slot.Value.Count)]);
            }

            int resetHour = RTSData.ProtoGlobals.DailyRewardResetHour;
            DateTime next = new DateTime(Now.Year, Now.Month, Now.Day, resetHour, 0, 0, DateTimeKind.Utc);
            if (Now.Hour >= resetHour)
            {
                next += TimeSpan.FromDays(1);
            }

            mRotatingShopResetTime = next;
        }

        /// <summary>
        /// Remembers the shop items the player has seen, so items added later show as new.
        /// </summary>
        public void UpdateLastKnownShopItems()
        {
            List<ProtoShopItem> items = ProtoShopItem.GetFilteredShopItems(this);
            mLastKnownShopItems = new List<ProtoId>(items.Count);
            for (int i = 0; i < items.Count; i++)
            {
                mLastKnownShopItems.Add(items[i].Id);
            }
        }

        /// <summary>
        /// How far each campaign's unlock celebration has been shown.
        /// </summary>
        public Dictionary<ProtoId, int> CampaignUnlockCelebrationProgress
        {
            get { return mCampaignUnlockCelebrationProgress; }
        }
    }
}
