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

        public static void LogBFEDailyRewardClaim()
        {
            Write("daily_reward_claim", string.Empty);
        }

        /// <summary>
        /// A deck edit: the deck when the collection opened, the deck it was left with, and the god.
        /// </summary>
        public static void LogBFEEditDeck(List<BattleCardData> oldDeck, List<BattleCardData> newDeck, ProtoGod god)
        {
            Write("edit_deck", string.Format("god={0} old={1} new={2}", god != null ? god.Name : string.Empty, DeckText(oldDeck), DeckText(newDeck)));
        }

        private static string DeckText(List<BattleCardData> deck)
        {
            StringBuilder text = new StringBuilder();
            foreach (BattleCardData card in deck)
            {
                if (text.Length > 0)
                {
                    text.Append(',');
                }
                text.Append(card.Card.Id.Name).Append('*').Append(card.Card.Stars);
            }
            return text.ToString();
        }

        /// <summary>
        /// Gift events; a gift is named by its stat id (the card's statId and two-digit stars).
        /// </summary>
        public static void LogBFEGiftClaim(string giftId, int quantity)
        {
            Write("gift_claim", string.Format("gift={0} qty={1}", giftId, quantity));
        }

        public static void LogBFEGiftSelect(string giftId, int available)
        {
            Write("gift_select", string.Format("gift={0} available={1}", giftId, available));
        }

        /// <summary>The gift-sending screen opened from the named button source.</summary>
        public static void LogBFEGiftSendUI(string session)
        {
            Write("gift_send_ui", "session=" + session);
        }

        public static void LogBFEGiftSent(string giftId, int giftsDistributed, int playersSent, int totalAmount)
        {
            Write("gift_sent", string.Format("gift={0} distributed={1} players={2} total={3}", giftId, giftsDistributed, playersSent, totalAmount));
        }

        /// <summary>
        /// A battle started against another player's town; source names the button that led there.
        /// </summary>
        public static void LogBFEPVPStart(string source, OpponentBuilderData opponent)
        {
            Write("pvp_start", string.Format("source={0} opponent={1} trophies={2}", source, opponent.User.BFID, opponent.DefenderTrophies));
        }

        /// <summary>
        /// The scouted town of another player passed over for a new opponent; source names the
        /// button that led there, when known.
        /// </summary>
        public static void LogBFEPVPSkip(OpponentBuilderData opponent, string source)
        {
            Write("pvp_skip", string.Format("source={0} opponent={1} trophies={2}", source ?? string.Empty, opponent.User.BFID, opponent.DefenderTrophies));
        }

        /// <summary>
        /// A campaign battle started on a map, and whether it is a replay of a won one.
        /// </summary>
        public static void LogBFEPVEStart(string source, bool replay, ProtoId map)
        {
            Write("pve_start", string.Format("source={0} replay={1} map={2}", source, replay, map.Name));
        }

        /// <summary>Whether the player thanked the friend whose card was used in the battle.</summary>
        public static void LogBFESharedCardThankYes(RTSBuilderSim.SharedFriendData friend)
        {
            Write("shared_card_thank", SharedFriendText(friend) + " thanked=True");
        }

        public static void LogBFESharedCardThankNo(RTSBuilderSim.SharedFriendData friend, bool cardUsed)
        {
            Write("shared_card_thank", SharedFriendText(friend) + string.Format(" thanked=False used={0}", cardUsed));
        }

        /// <summary>The shared card picked again from the list of friends' cards.</summary>
        public static void LogBFESharedCardRefresh(RTSBuilderSim.SharedFriendData friend)
        {
            Write("shared_card_refresh", SharedFriendText(friend));
        }

        private static string SharedFriendText(RTSBuilderSim.SharedFriendData friend)
        {
            if (friend == null || friend.SharedCard.IsNull)
            {
                return "friend=none";
            }
            return string.Format("friend={0} card={1} {2}", friend.BFID, friend.SharedCard.Id.Name, friend.SharedCard.Stars);
        }

        /// <summary>
        /// The player's own shared card changed, and whether they chose it or it was chosen for them.
        /// </summary>
        public static void LogBFEUpdateSharedCard(RuntimeCardReference oldCard, RuntimeCardReference newCard, bool chosen)
        {
            Write("update_shared_card", string.Format("{0} {1} was {2} {3} chosen={4}", newCard.Id.Name, newCard.Stars, oldCard.Id.Name, oldCard.Stars, chosen));
        }

        /// <summary>The tips panel of a battle map opened or closed, at a step of the tips.</summary>
        public static void LogBFETipsButtonOpen(ProtoId map, int tip)
        {
            Write("tips_open", string.Format("map={0} tip={1}", map.Name, tip));
        }

        public static void LogBFETipsButtonClose(ProtoId map, int tip)
        {
            Write("tips_close", string.Format("map={0} tip={1}", map.Name, tip));
        }

        /// <summary>A chest taken away from the player without opening it.</summary>
        public static void LogBFEPackDestroy(ProtoChest chest)
        {
            Write("pack_destroy", "chest=" + chest.Name);
        }

        /// <summary>A battle replay shared: who attacked whom and how it ended.</summary>
        public static void LogBFEShareReplay(BattleSummary battle)
        {
            Write("share_replay", string.Format("attacker={0} defender={1} stars={2} won={3}", battle.Attacker.BFID, battle.Defender.BFID, battle.Stars, battle.AttackerWins));
        }
    }
}
