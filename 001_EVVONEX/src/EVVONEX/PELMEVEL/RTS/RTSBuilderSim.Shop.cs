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
        /// How far each campaign's unlock celebration has been shown.
        /// </summary>
        public Dictionary<ProtoId, int> CampaignUnlockCelebrationProgress
        {
            get { return mCampaignUnlockCelebrationProgress; }
        }
    }
}
