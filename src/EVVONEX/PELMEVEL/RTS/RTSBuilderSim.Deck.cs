using System;
using System.Collections.Generic;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed partial class RTSBuilderSim
    {
        #region Deck

        /// <summary>
        /// Whether an owned battle card not yet in the deck fits in an empty battle slot (slot 0
        /// is the god power's); error says why not.
        /// </summary>
        public bool CanPutCardInDeck(ProtoId cardId, ref string error)
        {
            RTSCardInstanceData card = CardManager.GetInstance(cardId);
            if (card == null)
            {
                error = "Card not owned.";
                return false;
            }

            if (card.Proto.IsConsumable || !card.Proto.TagBits[(int)RTSData.cRTSCardTag.Battle])
            {
                error = "Cannot put non-battle card in deck";
                return false;
            }

            if (Army.BattleDeck.Contains(cardId))
            {
                error = SetDeckCommand.cDuplicateCard;
                return false;
            }

            if (FindEmptyBattleSlot() == -1)
            {
                error = string.Format(SetDeckCommand.cBattleCardOverflow, Army.NumberOfCardsInDeck);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Puts the card in the first empty battle slot.
        /// </summary>
        public void PutCardInDeck(ProtoId cardId)
        {
            int slot = FindEmptyBattleSlot();
            while (Army.BattleDeck.Count <= slot)
            {
                Army.BattleDeck.Add(ProtoId.Null);
            }

            Army.BattleDeck[slot] = cardId;
            Army.AssignBattleAbilities(CardManager);
        }

        /// <summary>
        /// Empties the card's slot; the other cards keep theirs.
        /// </summary>
        public void RemoveCardFromDeck(ProtoId cardId)
        {
            int slot = Army.BattleDeck.IndexOf(cardId);
            if (slot < 0)
            {
                return;
            }

            Army.BattleDeck[slot] = ProtoId.Null;
            Army.AssignBattleAbilities(CardManager);
        }

        private int FindEmptyBattleSlot()
        {
            for (int slot = 1; slot < Army.NumberOfCardsInDeck; slot++)
            {
                if (slot >= Army.BattleDeck.Count || Army.BattleDeck[slot].IsNull)
                {
                    return slot;
                }
            }

            return -1;
        }

        #endregion

        #region Daily reward

        /// <summary>
        /// The daily reward can be taken once between two daily reset hours (UTC).
        /// </summary>
        public bool IsDailyRewardReady()
        {
            return Now >= DailyRewardAvailableTime;
        }

        /// <summary>
        /// Grants the daily reward of the player's laurels (glory), the highest one they reach, and
        /// closes it until the next reset hour.
        /// </summary>
        public void ConsumeDailyReward()
        {
            FixedPointNumber laurels = GetResourceAmount(RTSResource.glory);
            ProtoDailyReward reward = null;
            foreach (ProtoDailyReward candidate in RTSData.LoadedData.GetProtoInstances<ProtoDailyReward>())
            {
                if (candidate.LaurelsRequired <= laurels && (reward == null || candidate.LaurelsRequired > reward.LaurelsRequired))
                {
                    reward = candidate;
                }
            }

            if (reward != null)
            {
                Dictionary<string, object> details = new Dictionary<string, object>();
                details.Add("category", transactionType.Other);
                AddResource(RTSResource.gold, reward.Gold, details, false);
                AddResource(RTSResource.wood, reward.Wood, details, false);
                AddResource(RTSResource.food, reward.Food, details, false);
                AddResource(RTSResource.ichor, reward.Ichor, details, false);
            }

            int resetHour = RTSData.ProtoGlobals.DailyRewardResetHour;
            DateTime next = new DateTime(Now.Year, Now.Month, Now.Day, resetHour, 0, 0, DateTimeKind.Utc);
            if (Now.Hour >= resetHour)
            {
                next += TimeSpan.FromDays(1);
            }

            DailyRewardAvailableTime = next;
            QuestManager.OnEventFired(new EventDescription("daily_reward", "claim", reward != null ? reward.Name : string.Empty, "1"));
        }

        #endregion
    }
}
