using System.Collections.Generic;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    /// <summary>
    /// Card lookups of the loaded database.
    /// </summary>
    public sealed partial class ProtoDatabase
    {
        /// <summary>
        /// The UX proto of a card id, or null when the id is not a card or the card has none.
        /// </summary>
        public ProtoCardUX GetProtoCardUXForCard(ProtoId cardId)
        {
            var card = cardId.Proto as ProtoCard;
            if (card == null)
            {
                return null;
            }
            return card.UxId.Proto as ProtoCardUX;
        }

        /// <summary>
        /// The cards of a rarity that may be granted (not deleted, marked grantable).
        /// </summary>
        public List<ProtoCard> GetRarityCards(ProtoCardRarity rarity)
        {
            var cards = new List<ProtoCard>();
            if (rarity == null)
            {
                return cards;
            }

            foreach (ProtoCard card in GetProtoInstances<ProtoCard>())
            {
                if (card.Rarity == rarity.Id && !card.Deleted && card.Grantable)
                {
                    cards.Add(card);
                }
            }
            return cards;
        }
    }
}
