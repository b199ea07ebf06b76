using System.Collections.Generic;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed partial class RTSBuilderSim
    {
        private int mPlayerXp;

        #region Player

        public RTSPlayer Player
        {
            get { return mPlayer; }
        }

        public long BFID
        {
            get { return mPlayer != null ? mPlayer.BFID : -1L; }
        }

        /// <summary>
        /// Experience earned so far; the player's rank follows from it (PlayerRank).
        /// </summary>
        public int PlayerXp
        {
            get { return mPlayerXp; }
        }

        /// <summary>
        /// Followers counted at session start.
        /// </summary>
        public long SessionNumFollowers
        {
            get { return mSessionNumFollowers; }
            private set { mSessionNumFollowers = value; }
        }

        /// <summary>
        /// Mutual friends counted at session start.
        /// </summary>
        public long SessionNumFriends
        {
            get { return mSessionNumFriends; }
            private set { mSessionNumFriends = value; }
        }

        /// <summary>
        /// Sends the player's public profile (name, rank, headquarters level, shared card) to the
        /// server; immediate asks for it to be published without waiting for the next batch.
        /// </summary>
        public void PublishSocialState(bool immediate)
        {
            Dictionary<string, object> state = new Dictionary<string, object>();
            PopulateBasicStatDetails(state);
            state["shared_card"] = SharedCard.IsNotNull ? SharedCard.Name : string.Empty;
            state["immediate"] = immediate;
            RaiseDependentAction("publish_social_state", state);
        }

        public int GetPlayerLevel()
        {
            ProtoPlayerRank rank = PlayerRank;
            return rank != null ? rank.Level : 0;
        }

        /// <summary>
        /// Adds experience. Each rank reached on the way grants its reward table, and the rank up
        /// is reported once with all of it.
        /// </summary>
        public void AddPlayerXp(int amount)
        {
            if (amount <= 0)
            {
                return;
            }

            ProtoPlayerRank previousRank = PlayerRank;
            mPlayerXp += amount;
            ProtoPlayerRank newRank = PlayerRank;

            if (previousRank == null || newRank == null || newRank.Level <= previousRank.Level)
            {
                return;
            }

            List<RandomItemResult> rewards = new List<RandomItemResult>();
            Dictionary<string, object> details = new Dictionary<string, object>();
            details.Add("category", transactionType.Other);

            ProtoPlayerRank rank = RTSData.LoadedData.GetNextPlayerRankForXp(previousRank.RequiredXp);
            while (rank != null && rank.RequiredXp <= mPlayerXp)
            {
                ProtoRandomTable table = rank.RewardTableId.Proto as ProtoRandomTable;
                if (table != null)
                {
                    RollAndGrant(table, ref rewards, details, 1, false, default(FVector2), true);
                }

                rank = RTSData.LoadedData.GetNextPlayerRankForXp(rank.RequiredXp);
            }

            UpdateResourceCaps();
            this.SimEventRankUp(previousRank, newRank, rewards, new List<RandomItemResult>(), new List<RandomItemResult>(), new List<RandomItemResult>());
        }

        /// <summary>
        /// Sets experience outright, without rewards.
        /// </summary>
        public void DebugSetPlayerXP(int xp)
        {
            mPlayerXp = xp < 0 ? 0 : xp;
        }

        #endregion

        #region Debug flags

        public bool GetDebugPlayerFlag(DebugFlags flag)
        {
            int index = (int)flag;
            return index < mPlayerDebugFlags.Length && mPlayerDebugFlags[index];
        }

        public void SetDebugPlayerFlag(DebugFlags flag, bool value)
        {
            int index = (int)flag;
            if (index >= mPlayerDebugFlags.Length)
            {
                mPlayerDebugFlags.Length = index + 1;
            }

            mPlayerDebugFlags[index] = value;
        }

        #endregion
    }
}
