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
