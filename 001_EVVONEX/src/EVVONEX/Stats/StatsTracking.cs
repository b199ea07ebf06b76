using System;
using System.Collections.Generic;
using System.Text;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.Stats
{
    /// <summary>
    /// Game events for the analytics feed, written to the log with a running event id.
    /// </summary>
    public static class StatsTracking
    {
        /// <summary>
        /// What the player did on a shop or dialog screen, as the market events name it.
        /// </summary>
        public enum UIAction
        {
            open,
            exit,
            market_open,
            offer_open,
            tab_open,
            shopItem_open,
            shopItem_close,
            click_confirm_purchase,
        }

        private static int sEventId = 1;

        /// <summary>
        /// Moves to the next event id, so the events that follow are told apart.
        /// </summary>
        public static int BumpEventID()
        {
            return sEventId++;
        }

        private static void Write(string name, string details)
        {
            UnityEngine.Debug.Log(string.Format("BFE {0} #{1} {2:o} {3}", name, sEventId, DateTime.UtcNow, details));
            BumpEventID();
        }

        /// <summary>
        /// A market screen event: the button that led here, the action and the screen it targets.
        /// </summary>
        public static void LogBFEMarketUI(string source, string action, string target)
        {
            Write("market_ui", string.Format("source={0} action={1} target={2}", source, action, target));
        }

        public static void LogBFESessionStart()
        {
            Write("session_start", string.Empty);
        }

        public static void LogBFEGuildCreate()
        {
            Write("guild_create", string.Empty);
        }

        public static void LogBFEGuildJoin()
        {
            Write("guild_join", string.Empty);
        }

        public static void LogBFEGuildLeave()
        {
            Write("guild_leave", string.Empty);
        }

        /// <summary>
        /// A guild member's rank or membership changed by the player: kick, promote, demote.
        /// </summary>
        public static void LogBFEGuildKick(long bfid)
        {
            Write("guild_kick", "bfid=" + bfid);
        }

        public static void LogBFEGuildPromote(long bfid)
        {
            Write("guild_promote", "bfid=" + bfid);
        }

        public static void LogBFEGuildDemote(long bfid)
        {
            Write("guild_demote", "bfid=" + bfid);
        }

        public static void LogBFEFriendAccept(long bfid)
        {
            Write("friend_accept", "bfid=" + bfid);
        }

        public static void LogBFEFriendDecline(long bfid)
        {
            Write("friend_decline", "bfid=" + bfid);
        }

        public static void LogBFEGuildStatus()
        {
            Write("guild_status", string.Empty);
        }

        public static void LogBFECardSnapshot()
        {
            Write("card_snapshot", string.Empty);
        }

        public static void LogBFESharedCard(RuntimeCardReference newCard, RuntimeCardReference oldCard)
        {
            Write("shared_card", string.Format("{0} {1} was {2} {3}", newCard.Id.Name, newCard.Stars, oldCard.Id.Name, oldCard.Stars));
        }

        /// <summary>
        /// The cards gained and how many of each, with why they came (the transaction type).
        /// </summary>
        public static void LogBFECardGain(Dictionary<RTSCardInstanceData, int> cards, RTSBuilderSim.transactionType category, object source = null)
        {
            StringBuilder text = new StringBuilder();
            text.Append(category);
            if (source != null)
            {
                text.Append(' ').Append(source);
            }

            foreach (KeyValuePair<RTSCardInstanceData, int> card in cards)
            {
                text.Append(' ').Append(card.Key.CardId.Name).Append('x').Append(card.Value);
            }

            Write("card_gain", text.ToString());
        }
    }
}
