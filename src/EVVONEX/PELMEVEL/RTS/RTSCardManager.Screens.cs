using System.Collections.Generic;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// What the card screens read from the inventory: card lists, the inventory cap, and the
    /// cached notification pips (new cards not yet seen, cards ready to upgrade).
    /// </summary>
    public sealed partial class RTSCardManager
    {
        private List<ProtoId> mCardsNewUnseen = new List<ProtoId>();
        private List<ProtoId> mCardsReadyAndUnseen = new List<ProtoId>();

        /// <summary>
        /// How many cards the player's rank lets the inventory hold.
        /// </summary>
        public int InventoryCap
        {
            get { return RTSData.LoadedData.GetPlayerRankForXp(mSimulation.PlayerXp).BaseInventoryCap; }
        }

        /// <summary>
        /// Rebuilds the pip cache: owned cards marked new, and owned cards with the tokens for their
        /// next star; hidden cards count only with showHiddenCards.
        /// </summary>
        public void UpdateCardPipCache(bool showHiddenCards)
        {
            mCardsNewUnseen.Clear();
            mCardsReadyAndUnseen.Clear();
            foreach (KeyValuePair<ProtoId, RTSCardInstanceData> pair in CardInventory)
            {
                ProtoCard proto = pair.Value.Proto;
                if (proto == null || (proto.Hidden && !showHiddenCards))
                {
                    continue;
                }

                if (pair.Value.ActiveNotification)
                {
                    mCardsNewUnseen.Add(pair.Key);
                }

                if (pair.Value.HasTokensToUpgrade())
                {
                    mCardsReadyAndUnseen.Add(pair.Key);
                }
            }
        }

        /// <summary>
        /// Drops from the pip cache the cards no longer owned, seen since, or no longer ready.
        /// </summary>
        public void SetCleanCardNotifications()
        {
            mCardsNewUnseen.RemoveAll(id =>
            {
                RTSCardInstanceData card = GetInstance(id);
                return card == null || !card.ActiveNotification;
            });
            mCardsReadyAndUnseen.RemoveAll(id =>
            {
                RTSCardInstanceData card = GetInstance(id);
                return card == null || !card.HasTokensToUpgrade();
            });
        }

        /// <summary>
        /// The cached new, not yet seen cards (the list itself: a screen removes the cards it shows).
        /// </summary>
        public List<ProtoId> GetCardsNewUnseen()
        {
            return mCardsNewUnseen;
        }

        public int GetCardsNewUnseenCount()
        {
            return mCardsNewUnseen.Count;
        }

        /// <summary>
        /// The cached cards ready to upgrade and not yet looked at (the list itself).
        /// </summary>
        public List<ProtoId> GetCardsReadyAndUnseen()
        {
            return mCardsReadyAndUnseen;
        }

        /// <summary>
        /// Cards with any notification, each counted once.
        /// </summary>
        public int GetTotalUniqueNotifs()
        {
            int count = mCardsNewUnseen.Count;
            for (int i = 0; i < mCardsReadyAndUnseen.Count; i++)
            {
                if (!mCardsNewUnseen.Contains(mCardsReadyAndUnseen[i]))
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// The card is new and unseen; with orPromoted, also when an owned promoted version is.
        /// </summary>
        public bool IsCardNewUnseen(ProtoId cardId, bool orPromoted = false)
        {
            return IsInCache(mCardsNewUnseen, cardId, orPromoted);
        }

        /// <summary>
        /// The card is ready to upgrade and unseen; with orPromoted, also an owned promoted version.
        /// </summary>
        public bool IsCardReadyAndUnseen(ProtoId cardId, bool orPromoted = false)
        {
            return IsInCache(mCardsReadyAndUnseen, cardId, orPromoted);
        }

        /// <summary>
        /// The owned card of this id, or else the first owned card it is promoted to (following
        /// UpgradeToId), or null.
        /// </summary>
        public RTSCardInstanceData GetFirstInstanceofProtoIDOrPromotedVersions(ProtoId cardId)
        {
            List<ProtoId> chain = GetPromotionChain(cardId);
            for (int i = 0; i < chain.Count; i++)
            {
                RTSCardInstanceData instance = GetInstance(chain[i]);
                if (instance != null)
                {
                    return instance;
                }
            }

            return null;
        }

        /// <summary>
        /// Owned cards of this id or whose base card it is.
        /// </summary>
        public List<RTSCardInstanceData> GetAllInstancesOfProtoID(ProtoId cardId)
        {
            List<RTSCardInstanceData> result = new List<RTSCardInstanceData>();
            foreach (KeyValuePair<ProtoId, RTSCardInstanceData> pair in CardInventory)
            {
                ProtoCard proto = pair.Value.Proto;
                if (pair.Key.Equals(cardId) || (proto != null && proto.BaseCardId.Equals(cardId)))
                {
                    result.Add(pair.Value);
                }
            }

            return result;
        }

        /// <summary>
        /// Every card in the data carrying the tag, owned or not, added to result.
        /// </summary>
        public List<ProtoCard> GetAllCardsWithTag(ProtoCard.Tags tag, List<ProtoCard> result)
        {
            if (result == null)
            {
                result = new List<ProtoCard>();
            }

            foreach (ProtoCard card in RTSData.LoadedData.GetProtoInstances<ProtoCard>())
            {
                if (!card.Deleted && card.TagBits[(int)tag])
                {
                    result.Add(card);
                }
            }

            return result;
        }

        /// <summary>
        /// The owned battle (unit and spell) cards, one per base card: the most promoted, then the
        /// highest star.
        /// </summary>
        public List<RTSCardInstanceData> GetAllBestUnlockedPlayableCards()
        {
            Dictionary<ProtoId, RTSCardInstanceData> best = new Dictionary<ProtoId, RTSCardInstanceData>(ProtoId.Comparer);
            List<ProtoId> order = new List<ProtoId>();
            foreach (KeyValuePair<ProtoId, RTSCardInstanceData> pair in CardInventory)
            {
                ProtoCard proto = pair.Value.Proto;
                if (proto == null || !(proto.IsUnitCard || proto.IsSpellCard || proto.IsOldUnitCard))
                {
                    continue;
                }

                ProtoId baseId = proto.BaseCardId.IsNotNull ? proto.BaseCardId : pair.Key;
                RTSCardInstanceData current;
                if (!best.TryGetValue(baseId, out current))
                {
                    order.Add(baseId);
                    best[baseId] = pair.Value;
                }
                else if (proto.PromotionLevel > current.Proto.PromotionLevel
                    || (proto.PromotionLevel == current.Proto.PromotionLevel && pair.Value.Stars > current.Stars))
                {
                    best[baseId] = pair.Value;
                }
            }

            List<RTSCardInstanceData> result = new List<RTSCardInstanceData>();
            for (int i = 0; i < order.Count; i++)
            {
                result.Add(best[order[i]]);
            }

            return result;
        }

        private bool IsInCache(List<ProtoId> cache, ProtoId cardId, bool orPromoted)
        {
            if (!orPromoted)
            {
                return cache.Contains(cardId);
            }

            List<ProtoId> chain = GetPromotionChain(cardId);
            for (int i = 0; i < chain.Count; i++)
            {
                if (cache.Contains(chain[i]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The card followed by the cards it is promoted to, stopping at a repeat.
        /// </summary>
        private static List<ProtoId> GetPromotionChain(ProtoId cardId)
        {
            List<ProtoId> chain = new List<ProtoId>();
            ProtoId id = cardId;
            while (id.IsNotNull && !chain.Contains(id))
            {
                chain.Add(id);
                ProtoCard proto = id.Proto as ProtoCard;
                id = proto != null ? proto.UpgradeToId : ProtoId.Null;
            }

            return chain;
        }
    }
}
