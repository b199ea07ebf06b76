using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// The player's card inventory, one instance per card id; a card gained again turns into
    /// tokens toward its next star.
    /// </summary>
    public sealed partial class RTSCardManager : IRegisteredSerializable
    {
        private const ushort cVersion = 1;

        public RTSBuilderSim mSimulation;

        public Dictionary<ProtoId, RTSCardInstanceData> CardInventory = new Dictionary<ProtoId, RTSCardInstanceData>(ProtoId.Comparer);

        /// <summary>
        /// Gift cards the player holds to send on, with how many of each.
        /// </summary>
        public Dictionary<ProtoId, int> GiftInventory = new Dictionary<ProtoId, int>(ProtoId.Comparer);

        /// <summary>
        /// Sets how many of a gift card the player holds; none left drops it.
        /// </summary>
        public void SetGiftQuantity(ProtoId giftId, int quantity)
        {
            if (quantity > 0)
            {
                GiftInventory[giftId] = quantity;
            }
            else
            {
                GiftInventory.Remove(giftId);
            }
        }

        /// <summary>
        /// The card collection closes; with markAllSeen no card shows as new any more.
        /// </summary>
        public void HandleCloseCardCollection(bool markAllSeen)
        {
            if (!markAllSeen)
            {
                return;
            }

            foreach (KeyValuePair<ProtoId, RTSCardInstanceData> pair in CardInventory)
            {
                pair.Value.ActiveNotification = false;
            }
        }

        public RTSCardInstanceData GetInstance(ProtoId cardId)
        {
            RTSCardInstanceData instance;
            if (cardId.IsNull || !CardInventory.TryGetValue(cardId, out instance))
            {
                return null;
            }

            return instance;
        }

        /// <summary>
        /// The owned card of this proto id, or of which it is the base card.
        /// </summary>
        public RTSCardInstanceData GetFirstInstanceofProtoID(ProtoId protoId)
        {
            RTSCardInstanceData instance = GetInstance(protoId);
            if (instance != null || protoId.IsNull)
            {
                return instance;
            }

            foreach (KeyValuePair<ProtoId, RTSCardInstanceData> pair in CardInventory)
            {
                ProtoCard proto = pair.Value.Proto;
                if (proto != null && (proto.BaseCardId.Equals(protoId) || proto.AssociatedProtoId.Equals(protoId)))
                {
                    return pair.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Adds the instance, or its duplicate's tokens when the card is owned already. Each copy,
        /// the first too, adds the tokens its star level grants.
        /// </summary>
        public RTSCardInstanceData AddCardInstance(RTSCardInstanceData instance)
        {
            RTSCardInstanceData owned = GetInstance(instance.CardId);
            if (owned == null)
            {
                instance.TokenCount += instance.Proto.GetTokensToGrantForLevel(instance.Stars);
                CardInventory[instance.CardId] = instance;
                return instance;
            }

            owned.TokenCount += instance.Proto.GetTokensToGrantForLevel(instance.Stars);
            return owned;
        }

        /// <summary>
        /// Gains count copies of a card at a star level (-1: its lowest), each adding its tokens; a
        /// gift card goes to the gift inventory instead (no instance).
        /// raiseEvent tells the client of the gain.
        /// </summary>
        public RTSCardInstanceData AddCardInstance(ProtoId cardId, int stars, int count, bool markSeen, bool raiseEvent = false)
        {
            ProtoCard proto = cardId.Proto as ProtoCard;
            if (proto == null || count <= 0)
            {
                return null;
            }

            if (proto.IsGift)
            {
                int held;
                GiftInventory.TryGetValue(cardId, out held);
                SetGiftQuantity(cardId, held + count);
                return null;
            }

            RTSCardInstanceData result = null;
            for (int i = 0; i < count; i++)
            {
                RTSCardInstanceData instance = new RTSCardInstanceData(cardId);
                if (stars > 0)
                {
                    instance.SetStar(stars);
                }

                instance.ActiveNotification = !markSeen;
                result = AddCardInstance(instance);
            }

            if (raiseEvent && mSimulation != null)
            {
                mSimulation.SimEventCardUpgraded(cardId);
            }

            return result;
        }

        /// <summary>
        /// Owned building cards, by name then star level; onlyUnplaced leaves out cards on a
        /// building, the last two leave temples and walls in.
        /// </summary>
        public List<RTSCardInstanceData> GetSortedPlaceableBuildings(bool onlyUnplaced, List<RTSCardInstanceData> result, bool includeTemples, bool includeWalls)
        {
            if (result == null)
            {
                result = new List<RTSCardInstanceData>();
            }

            foreach (KeyValuePair<ProtoId, RTSCardInstanceData> pair in CardInventory)
            {
                RTSCardInstanceData card = pair.Value;
                ProtoCard proto = card.Proto;
                if (proto == null || !proto.IsBuildingCard || proto.IsConsumable || (onlyUnplaced && card.AssociatedInstanceIds.Count > 0))
                {
                    continue;
                }

                ProtoBuilding building = card.GetAssociatedProtoBuilding();
                if (building == null || (!includeTemples && card.IsTemple) || (!includeWalls && building.IsWall))
                {
                    continue;
                }

                result.Add(card);
            }

            result.Sort((a, b) =>
            {
                int byName = string.CompareOrdinal(a.CardId.Name, b.CardId.Name);
                return byName != 0 ? byName : a.Stars.CompareTo(b.Stars);
            });
            return result;
        }

        /// <summary>
        /// Owned building cards not placed on any building.
        /// </summary>
        public int GetCountOfBuildingsAvailableToBuild()
        {
            return GetSortedPlaceableBuildings(true, null, true, true).Count;
        }

        /// <summary>
        /// Owned cards carrying the tag, in inventory order.
        /// </summary>
        public List<RTSCardInstanceData> GetUnlockedCardsWithTag(ProtoCard.Tags tag, List<RTSCardInstanceData> result)
        {
            if (result == null)
            {
                result = new List<RTSCardInstanceData>();
            }

            foreach (KeyValuePair<ProtoId, RTSCardInstanceData> pair in CardInventory)
            {
                if (pair.Value.Proto != null && pair.Value.Proto.TagBits[(int)tag])
                {
                    result.Add(pair.Value);
                }
            }

            return result;
        }

        /// <summary>
        /// Drops the cards whose proto was deleted from the data, taking them off their buildings.
        /// </summary>
        public void UpdateCardsForHiddenAndDeleted(RTSBuilderSim sim)
        {
            List<ProtoId> gone = new List<ProtoId>();
            foreach (KeyValuePair<ProtoId, RTSCardInstanceData> pair in CardInventory)
            {
                ProtoCard proto = pair.Value.Proto;
                if (proto == null || proto.Deleted)
                {
                    gone.Add(pair.Key);
                }
            }

            for (int i = 0; i < gone.Count; i++)
            {
                RTSCardInstanceData card = CardInventory[gone[i]];
                for (int j = card.AssociatedInstanceIds.Count - 1; j >= 0; j--)
                {
                    if (sim.InstanceTable.GetBuildingByInstanceID(card.AssociatedInstanceIds[j]) != null)
                    {
                        sim.RemoveCardFromFoundation(card.AssociatedInstanceIds[j]);
                    }
                }

                CardInventory.Remove(gone[i]);
            }
        }

        public void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            writer.Write(cVersion);
            writer.WriteCount(CardInventory.Count);
            foreach (KeyValuePair<ProtoId, RTSCardInstanceData> pair in CardInventory)
            {
                registry.Write(writer, pair.Value);
            }

            writer.WriteCount(GiftInventory.Count);
            foreach (KeyValuePair<ProtoId, int> pair in GiftInventory)
            {
                writer.Write(pair.Key);
                writer.Write7BitEncodedInt32(pair.Value);
            }
        }

        public void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            ushort version = reader.ReadVersion(cVersion);
            CardInventory.Clear();
            if (version >= 1)
            {
                int count = reader.ReadCount();
                for (int i = 0; i < count; i++)
                {
                    RTSCardInstanceData card = registry.Read<RTSCardInstanceData>(reader);
                    CardInventory[card.CardId] = card;
                }

                GiftInventory.Clear();
                count = reader.ReadCount();
                for (int i = 0; i < count; i++)
                {
                    ProtoId giftId = reader.Read<ProtoId>();
                    GiftInventory[giftId] = reader.Read7BitEncodedInt32();
                }
            }
        }
    }
}
