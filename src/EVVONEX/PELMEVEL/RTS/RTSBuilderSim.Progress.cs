using System;
using System.Collections.Generic;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed partial class RTSBuilderSim
    {
        #region Campaign and FTUE progress

        /// <summary>
        /// Every campaign with a map the player can now play is recorded as unlocked (celebration
        /// 0, not yet shown). A map opens once the map it requires has a star and the player has
        /// its rank.
        /// </summary>
        public void UpdateUnlockedBattles()
        {
            int level = GetPlayerLevel();
            foreach (ProtoMap map in RTSData.LoadedData.GetProtoInstances<ProtoMap>())
            {
                if (map.CampaignId.IsNull || mCampaignUnlockCelebrationProgress.ContainsKey(map.CampaignId) || map.PlayerRank > level)
                {
                    continue;
                }

                int stars;
                if (map.RequiredUnlockMapId.IsNull || (mMapProgress.TryGetValue(map.RequiredUnlockMapId, out stars) && stars > 0))
                {
                    mCampaignUnlockCelebrationProgress.Add(map.CampaignId, 0);
                }
            }
        }

        /// <summary>
        /// Moves the scripted first-time experience to a stage.
        /// </summary>
        public void SetFTUEStage(int stage)
        {
            mFTUEStage = stage;
            QuestManager.OnEventFired(new EventDescription("ftue", "stage", stage.ToString(), string.Empty));
        }

        #endregion
    }
}
