using System;
using System.Collections.Generic;
using System.Text;
using EVVONEX.PELMEVEL.RTS;

namespace EVVONEX.Stats
{
    /// <summary>
    /// Game events for the analytics feed, written to the log with a running event id.
    /// </summary>
    public static class StatsTracking
    {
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

        public static void LogBFESessionStart()
        {
            Write("session_start", string.Empty);
        }

        public static void LogBFEGuildStatus()
        {
            Write("guild_status", string.Empty);
        }

        public static void LogBFECardSnapshot()
        {
            Write("card_snapshot", string.Empty);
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
