using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed partial class RTSBuilderSim
    {
        #region Gifts

        /// <summary>
        /// A gift another player sent: its payload is granted and it is kept as claimed.
        /// </summary>
        public void ProcessPlayerGiftMessage(Dictionary<string, object> gift, string msgId)
        {
            ProcessGiftMessage(gift, msgId, transactionType.GiftReceive);
        }

        /// <summary>
        /// A gift that came by mail (from the game or a friend's thanks); a missing gift grants
        /// nothing.
        /// </summary>
        public void ProcessMailGiftMessage(Dictionary<string, object> gift, string msgId)
        {
            ProcessGiftMessage(gift, msgId, transactionType.GiftReceive);
        }

        /// <summary>
        /// Grants a gift's payload: a card ("giftcard", "qty"; a resource gift card gives its value
        /// in its resource), a random table to roll ("table"),
        /// or a reward list rolled by the sender ("thank" or "base", base-64).
        /// </summary>
        private void ProcessGiftMessage(Dictionary<string, object> gift, string msgId, transactionType category)
        {
            Dictionary<string, object> payload = null;
            if (gift == null || !gift.TryGetValueAs("payload", out payload) || payload == null)
            {
                return;
            }

            Dictionary<string, object> details = new Dictionary<string, object>();
            details.Add("category", category);
            List<RandomItemResult> granted = new List<RandomItemResult>();
            GiftData claimed = new GiftData();
            claimed.MailId = msgId;
            claimed.Claimed = true;

            Dictionary<string, object> from = null;
            if (gift.TryGetValueAs("from", out from) && from != null)
            {
                object value;
                if (from.TryGetValue("bfid", out value) && value is long)
                {
                    claimed.FromBFID = (long)value;
                }

                if (from.TryGetValue("user", out value) && value is string)
                {
                    claimed.FromUsername = (string)value;
                }
            }

            object item;
            if (payload.TryGetValue("giftcard", out item) && item is string)
            {
                ProtoCard card = RTSData.LoadedData.GetProtoObject<ProtoCard>((string)item);
                object qty;
                int count = payload.TryGetValue("qty", out qty) && qty is long ? (int)(long)qty : 1;
                ProtoResource resource = card != null && card.Type == ProtoCard.CardProtoType.ResourceGift ? card.GetProtoResource() : null;
                if (resource != null)
                {
                    // A resource gift card is worth its value in its resource, each (within the cap).
                    GrantItem(new RandomItemResult(resource.Id, ProtoRandomItem.ItemType.resource, count * card.ResourceValue, resource.Name, 0, false), ref granted, details);
                    claimed.GiftId = card.Id;
                    claimed.Qty = count;
                }
                else if (card != null)
                {
                    GrantItem(new RandomItemResult(card.Id, ProtoRandomItem.ItemType.card, count, card.Name, card.MinStars, false), ref granted, details);
                    claimed.GiftId = card.Id;
                    claimed.Qty = count;
                }
            }
            else if (payload.TryGetValue("table", out item) && item is string)
            {
                RollAndGrant(RTSData.LoadedData.GetProtoObject<ProtoRandomTable>((string)item), ref granted, details);
            }
            else if ((payload.TryGetValue("thank", out item) || payload.TryGetValue("base", out item)) && item is string)
            {
                List<RandomItemResult> rewards = SimSerializationTypeRegistry.Instance.Base64DecodeAndDeserialize((string)item, (registry, reader) => registry.ReadList<RandomItemResult>(reader));
                for (int i = 0; rewards != null && i < rewards.Count; i++)
                {
                    GrantItem(rewards[i], ref granted, details);
                }
            }

            GiftsClaimed.Add(claimed);
        }

        #endregion
    }
}
