using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed partial class RTSBuilderSim
    {
        #region Screens

        /// <summary>
        /// The calendar day the player is on: the count of days of this month already taken.
        /// </summary>
        public int CalendarRewardDay
        {
            get { return CalendarRewardDaysConsumed; }
        }

        /// <summary>
        /// The day tables of this calendar month, one per day, in order.
        /// </summary>
        public List<ProtoRandomTable> RetrieveCurrentCalendarRewardMonth()
        {
            List<ProtoRandomTable> days = new List<ProtoRandomTable>();
            ProtoRandomTable month = CalendarMonthTable;
            if (month == null)
            {
                return days;
            }

            for (int i = 0; i < month.Items.Count; i++)
            {
                ProtoRandomTable day = month.Items[i].ProtoId.Proto as ProtoRandomTable;
                if (day != null)
                {
                    days.Add(day);
                }
            }

            return days;
        }

        /// <summary>
        /// Connection (friend) slots: the rank's own plus those bought.
        /// </summary>
        public int ConnectionSlots
        {
            get { return PlayerRank.ConnectionSlots + mPurchasedConnectionSlots; }
        }

        #region Campaign

        /// <summary>
        /// The map has been won with at least one star.
        /// </summary>
        public bool CampaignMapHasBeenCleared(ProtoId mapId)
        {
            int stars;
            return mMapProgress.TryGetValue(mapId, out stars) && stars > 0;
        }

        /// <summary>
        /// A map is open once the map it requires has been cleared and the player has its rank
        /// (the rule UpdateUnlockedBattles records campaigns by).
        /// </summary>
        public bool IsMapLocked(ProtoMap map)
        {
            if (map == null)
            {
                return true;
            }

            bool requiredCleared = map.RequiredUnlockMapId.IsNull || CampaignMapHasBeenCleared(map.RequiredUnlockMapId);
            return !requiredCleared || map.PlayerRank > GetPlayerLevel();
        }

        /// <summary>
        /// Some map of the campaign is open.
        /// </summary>
        public bool IsUnlockedCampaign(ProtoCampaign campaign)
        {
            if (campaign == null)
            {
                return false;
            }

            List<ProtoMap> maps = campaign.GetMaps();
            for (int i = 0; i < maps.Count; i++)
            {
                if (!IsMapLocked(maps[i]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The campaign map to continue on: the open, not yet cleared map of the highest rank, or
        /// null when every open map is cleared.
        /// </summary>
        public ProtoMap ContinuePVEMap
        {
            get
            {
                ProtoMap best = null;
                foreach (ProtoMap map in RTSData.LoadedData.GetProtoInstances<ProtoMap>())
                {
                    if (map.CampaignId.IsNull || IsMapLocked(map) || CampaignMapHasBeenCleared(map.Id))
                    {
                        continue;
                    }

                    if (best == null || map.PlayerRank > best.PlayerRank)
                    {
                        best = map;
                    }
                }

                return best;
            }
        }

        /// <summary>
        /// Every campaign map has been cleared.
        /// </summary>
        public bool HasCompletedPVE()
        {
            foreach (ProtoMap map in RTSData.LoadedData.GetProtoInstances<ProtoMap>())
            {
                if (map.CampaignId.IsNotNull && !CampaignMapHasBeenCleared(map.Id))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region Shop

        /// <summary>
        /// When the rotating shop picks its items again.
        /// </summary>
        public DateTime RotatingShopResetTime
        {
            get { return mRotatingShopResetTime; }
        }

        /// <summary>
        /// Takes out of the rotating shop's choice the items the player may no longer buy (a
        /// purchase limit reached, a level left behind).
        /// </summary>
        public void FilterRotatingShopItems()
        {
            mRotatingShopChosenItems.RemoveAll(item => item == null || !item.PassesUserCriteria(this));
        }

        /// <summary>
        /// Shop items the player can see that were not there when the shop was last looked at.
        /// </summary>
        public int GetPippedShopItemCount()
        {
            return CountNewShopItems(ProtoShopItem.GetFilteredShopItems(this));
        }

        /// <summary>
        /// GetPippedShopItemCount for one category.
        /// </summary>
        public int GetPippedShopItemCountByCategory(ProtoShopCategory category)
        {
            return CountNewShopItems(ProtoShopItem.GetFilteredShopItemsByCategory(this, category));
        }

        private int CountNewShopItems(List<ProtoShopItem> items)
        {
            int count = 0;
            for (int i = 0; i < items.Count; i++)
            {
                if (mLastKnownShopItems == null || !mLastKnownShopItems.Contains(items[i].Id))
                {
                    count++;
                }
            }

            return count;
        }

        #endregion

        /// <summary>
        /// Resources a battle hands over at once: what was stolen, and in a PvP battle the tier's
        /// instant bonus on top (BonusInstantGold/Wood percent).
        /// </summary>
        public static FixedPointNumber GetInstantResourceStolen(ProtoLeaderboardTier tier, FixedPointNumber stolen, RTSResource resource, bool isPvE)
        {
            if (isPvE || tier == null)
            {
                return stolen;
            }

            int bonusPercent = resource == RTSResource.gold ? tier.BonusInstantGold : (resource == RTSResource.wood ? tier.BonusInstantWood : 0);
            return stolen * FixedPointNumber.Create(100 + bonusPercent) / FixedPointNumber.Create(100);
        }

        /// <summary>
        /// The display name of the town's headquarters (its card's name), for hints; empty
        /// without one.
        /// </summary>
        public string GetHeadquartersName()
        {
            RTSBuilderObject headquarters = GetHeadquarters();
            ProtoCard card = headquarters != null && headquarters.ProtoBuilding != null ? headquarters.ProtoBuilding.AssociatedProtoCard : null;
            ProtoCardUX cardUx = card != null ? RTSData.LoadedData.GetProtoCardUXForCard(card.Id) : null;
            return cardUx != null ? cardUx.FriendlyName.ToString() : string.Empty;
        }

        /// <summary>
        /// For the temple's next upgrade: the storage level a gold and a wood storage needs to
        /// hold its cost (0 when that resource isn't paid), and whether the caps already hold it.
        /// </summary>
        public void GetRequiredStorageLevelsForTemple(out int goldLevel, out int woodLevel, out bool withinCaps)
        {
            RTSBuilderObject headquarters = GetHeadquarters();
            RTSCardInstanceData temple = headquarters != null ? CardManager.GetInstance(headquarters.AssociatedCard) : null;
            IProtoAssociatedWithCard proto = temple != null ? temple.GetAssociatedProto() as IProtoAssociatedWithCard : null;

            goldLevel = proto != null ? GetStorageLevelToHold(RTSResource.gold, GetUpgradeCost(proto, RTSResource.gold)) : 0;
            woodLevel = proto != null ? GetStorageLevelToHold(RTSResource.wood, GetUpgradeCost(proto, RTSResource.wood)) : 0;
            withinCaps = IsTempleUpgradeCostWithinResourceCaps(temple);
        }

        private static FixedPointNumber GetUpgradeCost(IProtoAssociatedWithCard proto, RTSResource resource)
        {
            if (proto.UpgradeResource1 != null && proto.UpgradeResource1.ResourceType == resource)
            {
                return proto.UpgradeResource1Cost;
            }

            if (proto.UpgradeResource2 != null && proto.UpgradeResource2.ResourceType == resource)
            {
                return proto.UpgradeResource2Cost;
            }

            return FixedPointNumber.Zero;
        }

        /// <summary>
        /// The first level of the player's storage card for the resource whose storage holds the
        /// cost; 0 for no cost or no such card.
        /// </summary>
        private int GetStorageLevelToHold(RTSResource resource, FixedPointNumber cost)
        {
            if (!cost.IsGreaterThanZero)
            {
                return 0;
            }

            foreach (KeyValuePair<ProtoId, RTSCardInstanceData> pair in CardManager.CardInventory)
            {
                RTSCardInstanceData card = pair.Value;
                if (!(resource == RTSResource.gold ? card.IsGoldStorage : card.IsWoodStorage))
                {
                    continue;
                }

                for (int level = 1; level <= card.Proto.MaxStars; level++)
                {
                    ProtoBuilding building = card.Proto.TryGetBuildingForLevel(level);
                    int capacity;
                    if (building != null && building.ResourceStorage.TryGetValue(resource, out capacity) && FixedPointNumber.Create(capacity) >= cost)
                    {
                        return level;
                    }
                }
            }

            return 0;
        }

        #region Gift payloads

        /// <summary>
        /// A player's card gift names a card the data has, in a positive quantity.
        /// </summary>
        public static bool CanClaimPlayerGift(Dictionary<string, object> payload)
        {
            object card;
            object qty;
            return payload != null && payload.TryGetValue("giftcard", out card) && card is string
                && RTSData.LoadedData.GetProtoObject<ProtoCard>((string)card, false) != null
                && (!payload.TryGetValue("qty", out qty) || (qty is long && (long)qty > 0));
        }

        /// <summary>
        /// A game (admin) gift carries a random table the data has, or a list of gifts.
        /// </summary>
        public static bool CanClaimAdminGift(Dictionary<string, object> payload)
        {
            if (payload == null)
            {
                return false;
            }

            Dictionary<string, object> inner;
            object table;
            if (payload.TryGetValueAs("payload", out inner) && inner != null && inner.TryGetValue("table", out table) && table is string)
            {
                return RTSData.LoadedData.GetProtoObject<ProtoRandomTable>((string)table, false) != null;
            }

            List<object> gifts = payload.GetOrDefault("gifts", null) as List<object>;
            return gifts != null && gifts.Count > 0;
        }

        /// <summary>
        /// A social gift (a friend's thanks or the share of a used card) carries rewards that read
        /// back, or a card gift.
        /// </summary>
        public static bool CanClaimSocialGift(Dictionary<string, object> payload)
        {
            return DeserializeGeneratedPayload(payload) != null || CanClaimPlayerGift(payload);
        }

        /// <summary>
        /// The reward list a sender rolled into the gift ("thank", else "base", base-64); null when
        /// there is none or it doesn't read back.
        /// </summary>
        public static List<RandomItemResult> DeserializeGeneratedPayload(Dictionary<string, object> payload)
        {
            object encoded;
            if (payload == null || !((payload.TryGetValue("thank", out encoded) || payload.TryGetValue("base", out encoded)) && encoded is string))
            {
                return null;
            }

            try
            {
                return SimSerializationTypeRegistry.Instance.Base64DecodeAndDeserialize((string)encoded, (registry, reader) => registry.ReadList<RandomItemResult>(reader));
            }
            catch (FormatException)
            {
                return null;
            }
            catch (System.IO.IOException)
            {
                return null;
            }
        }

        #endregion

        #endregion
    }
}
