using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed partial class RTSBuilderSim
    {
        #region Temple, god, sockets

        /// <summary>
        /// Instance id of the temple building (the headquarters), or -1.
        /// </summary>
        public int AssociatedTemple
        {
            get { return mAssociatedTemple; }
            set { mAssociatedTemple = value; }
        }

        /// <summary>
        /// The card instance socketed as the town's wall, or Null.
        /// </summary>
        public ProtoId AssociatedWall
        {
            get { return mAssociatedWall; }
            set { mAssociatedWall = value; }
        }

        /// <summary>
        /// The card instance socketed as the economy boost, or Null.
        /// </summary>
        public ProtoId BoostCard
        {
            get { return mBoostCard; }
            set { mBoostCard = value; }
        }

        /// <summary>
        /// The temple, which is the town's headquarters; failing that, the first building tagged
        /// headquarters.
        /// </summary>
        public RTSBuilderObject GetHeadquarters()
        {
            RTSBuilderObject temple = InstanceTable.GetBuildingByInstanceID(mAssociatedTemple);
            if (temple != null)
            {
                return temple;
            }

            for (int i = 0; i < Buildings.Count; i++)
            {
                RTSBuilderObject building = Buildings[i];
                if (building.ProtoUnit != null && building.ProtoUnit.Tags[ProtoUnitTag.Headquarters])
                {
                    return building;
                }
            }

            return null;
        }

        /// <summary>
        /// The star level of the headquarters, 0 without one.
        /// </summary>
        public int GetTempleLevel()
        {
            RTSBuilderObject headquarters = GetHeadquarters();
            return headquarters != null ? headquarters.RuntimeCardReference.Stars : 0;
        }

        public ProtoTempleLevel GetProtoTempleLevel()
        {
            return ProtoTempleLevel.GetLevel(GetTempleLevel());
        }

        /// <summary>
        /// The god whose temple card stands on the temple building; failing that, the god whose
        /// name the temple building's name holds (the last such, as UpdateGodPowersFromTemple
        /// picks it). Null without a temple.
        /// </summary>
        public ProtoGod GetCurrentGod()
        {
            RTSBuilderObject temple = InstanceTable.GetBuildingByInstanceID(mAssociatedTemple);
            if (temple == null || temple.ProtoBuilding == null)
            {
                return null;
            }

            ProtoCard templeCard = temple.RuntimeCardReference.CardProto;
            ProtoGod byName = null;
            foreach (ProtoBase proto in RTSData.LoadedData.GetProtoInstances<ProtoGod>())
            {
                ProtoGod god = (ProtoGod)proto;
                if (templeCard != null && god.TempleCardId == templeCard.Id)
                {
                    return god;
                }

                if (temple.ProtoBuilding.Name.Contains(god.Name))
                {
                    byName = god;
                }
            }

            return byName;
        }

        public string GetCurrentGodName()
        {
            ProtoGod god = GetCurrentGod();
            return god != null ? god.Name : string.Empty;
        }

        #endregion

        #region Buildings

        /// <summary>
        /// Adds the building to the instance table, with a new id or under the one it has.
        /// </summary>
        public void RegisterBuilderObject(RTSBuilderObject building, bool assignNewInstanceID)
        {
            if (assignNewInstanceID)
            {
                InstanceTable.Add(building);
            }
            else
            {
                InstanceTable.Set(building.InstanceID, building);
            }

            ManaDirty = true;
        }

        /// <summary>
        /// The buildings counted against a build limit.
        /// </summary>
        public List<RTSBuilderObject> GetBuildingsOfLimitId(ProtoId limitId)
        {
            List<RTSBuilderObject> result = new List<RTSBuilderObject>();
            for (int i = 0; i < Buildings.Count; i++)
            {
                ProtoBuilding building = Buildings[i].ProtoBuilding;
                if (building != null && building.BuildLimitId == limitId)
                {
                    result.Add(Buildings[i]);
                }
            }

            return result;
        }

        /// <summary>
        /// How many buildings stand with this card placed.
        /// </summary>
        public int GetNumBuildingsOfProto(ProtoCard card)
        {
            int count = 0;
            for (int i = 0; i < Buildings.Count; i++)
            {
                RTSBuilderObject building = Buildings[i];
                if (building.AssociatedCard.IsNotNull && building.RuntimeCardReference.CardProto != null && building.RuntimeCardReference.CardProto.Id == card.Id)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// How many placed cards share the limit category.
        /// </summary>
        public int GetNumBuildingsOfLimitCategory(ProtoId limitCategory)
        {
            int count = 0;
            for (int i = 0; i < Buildings.Count; i++)
            {
                RTSBuilderObject building = Buildings[i];
                ProtoCard card = building.RuntimeCardReference.CardProto;
                if (building.AssociatedCard.IsNotNull && card != null && card.LimitCategory == limitCategory)
                {
                    count++;
                }
            }

            return count;
        }

        public int GetBuildingCountWithTag(int tag)
        {
            int count = 0;
            for (int i = 0; i < Buildings.Count; i++)
            {
                ProtoUnit unit = Buildings[i].ProtoUnit;
                if (unit != null && unit.Tags[tag])
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// The buildings whose family holds the text. Without a list to fill, a shared list is
        /// returned that the next call reuses.
        /// </summary>
        public List<RTSBuilderObject> GetBuildingsWithFamily(string family, List<RTSBuilderObject> result = null)
        {
            if (result == null)
            {
                if (mGetBuildingsWithFamilyWorkingMemory == null)
                {
                    mGetBuildingsWithFamilyWorkingMemory = new List<RTSBuilderObject>();
                }

                result = mGetBuildingsWithFamilyWorkingMemory;
            }

            result.Clear();
            for (int i = 0; i < Buildings.Count; i++)
            {
                ProtoBuilding building = Buildings[i].ProtoBuilding;
                if (building != null && building.Family != null && building.Family.Contains(family))
                {
                    result.Add(Buildings[i]);
                }
            }

            return result;
        }

        /// <summary>
        /// The mana the placed cards cost under the current god.
        /// </summary>
        public int GetBuildingManaUsed()
        {
            ProtoGod god = GetCurrentGod();
            int used = 0;
            if (god != null)
            {
                for (int i = 0; i < Buildings.Count; i++)
                {
                    RTSBuilderObject building = Buildings[i];
                    int cost;
                    if (building.AssociatedCard.IsNotNull && building.ProtoBuilding != null && building.ProtoBuilding.GodManaCost.TryGetValue(god.Id, out cost))
                    {
                        used += cost;
                    }
                }
            }

            _manaUsed = used;
            ManaDirty = false;
            return used;
        }

        #endregion

        #region Foundations

        /// <summary>
        /// Puts a card's building on a foundation: the foundation object takes the card's
        /// building (shifted to its socket), the card is linked to it, a producer starts
        /// producing, caps are recomputed. The first temple placed becomes the temple.
        /// </summary>
        public void AddCardToFoundation(int foundationId, ProtoId cardId)
        {
            RTSBuilderObject foundation = InstanceTable.GetBuildingByInstanceID(foundationId);
            RTSCardInstanceData card = CardManager.GetInstance(cardId);
            if (foundation == null || card == null)
            {
                BFDebug.Assert("AddCardToFoundation: foundation {0} or card {1} missing", foundationId, cardId);
                return;
            }

            ProtoBuilding buildingProto = card.GetAssociatedProtoBuilding();
            Vec2i16 position = foundation.Position.ToVec2i16();
            Vec2i16 socket = ProtoBuilding.CalculateSocketPosition(position, foundation.ProtoBuilding, buildingProto);

            Grid.Remove(foundation);
            if (socket != Vec2i16.NegativeOne && socket != position)
            {
                foundation.Position = socket.ToFVector2();
            }

            foundation.AssociatedCard = card.CardId;
            foundation.SetRuntimeCardData(new RuntimeCardReference(card));
            Grid.Add(foundation);

            if (!card.AssociatedInstanceIds.Contains(foundation.InstanceID))
            {
                card.AssociatedInstanceIds.Add(foundation.InstanceID);
            }

            if (foundation.IsResourceCollector && foundation.TaskCommand == null)
            {
                foundation.CreateNewProductionTask(foundation.ProductionCapacity);
            }

            if (mAssociatedTemple == -1 && IsTempleBuilding(foundation))
            {
                mAssociatedTemple = foundation.InstanceID;
                UpdateGodPowersFromTemple(foundation.ProtoBuilding);
            }

            ManaDirty = true;
            UpdateResourceCaps();
            this.SimEventFoundationChange(foundation.InstanceID);

            if (buildingProto != null && buildingProto.IsGatehouse)
            {
                RTSWallBuilder.UpdateWalls(this);
            }
        }

        /// <summary>
        /// A temple is tagged so (or of a temple family).
        /// </summary>
        private static bool IsTempleBuilding(RTSBuilderObject building)
        {
            return (building.ProtoUnit != null && building.ProtoUnit.Tags[ProtoUnitTag.Temple])
                || (building.ProtoBuilding != null && building.ProtoBuilding.Family.Contains("temple"));
        }

        /// <summary>
        /// Takes the card off a building and turns it back into its bare foundation (a building
        /// placed freely is removed).
        /// unlinkCard drops the building from the card's placed list, updateWalls rebuilds the
        /// walls when a gatehouse came off, keepTask leaves the building's task queued for the
        /// caller to move (a swap), sendSimEvent reports the change.
        /// </summary>
        public void RemoveCardFromFoundation(int buildingId, bool unlinkCard = true, bool updateWalls = true, bool keepTask = false, bool sendSimEvent = true)
        {
            RTSBuilderObject building = InstanceTable.GetBuildingByInstanceID(buildingId);
            if (building == null || building.AssociatedCard.IsNull || building.ProtoBuilding == null)
            {
                return;
            }

            ProtoBuilding foundationProto = building.ProtoBuilding.Foundation;
            bool wasGatehouse = building.ProtoBuilding.IsGatehouse;

            if (unlinkCard)
            {
                RTSCardInstanceData card = CardManager.GetInstance(building.AssociatedCard);
                if (card != null)
                {
                    card.AssociatedInstanceIds.Remove(buildingId);
                }
            }

            if (!keepTask && building.TaskCommand != null)
            {
                RemoveCommand(building.TaskCommand);
            }

            building.TaskCommand = null;

            if (foundationProto == null)
            {
                // A building placed freely has no foundation to fall back to: it goes with its card.
                UnregisterBuilding(building, sendSimEvent);
                ManaDirty = true;
                UpdateResourceCaps();
                return;
            }

            Vec2i16 position = building.Position.ToVec2i16();
            Vec2i16 socket = ProtoBuilding.CalculateSocketPosition(position, building.ProtoBuilding, foundationProto);

            Grid.Remove(building);
            if (socket != Vec2i16.NegativeOne && socket != position)
            {
                building.Position = socket.ToFVector2();
            }

            building.AssociatedCard = ProtoId.Null;
            building.SetRuntimeCardData(new RuntimeCardReference(foundationProto, 1));
            Grid.Add(building);

            if (buildingId == mAssociatedTemple)
            {
                mAssociatedTemple = -1;
            }

            ManaDirty = true;
            UpdateResourceCaps();

            if (sendSimEvent)
            {
                this.SimEventFoundationChange(buildingId);
            }

            if (updateWalls && wasGatehouse)
            {
                RTSWallBuilder.UpdateWalls(this);
            }
        }

        /// <summary>
        /// When limits in new data allow fewer buildings than the town has, the newest placed
        /// cards over a card's own limit or its category's limit are taken off their foundations;
        /// BuildingsRemovedInStartSession counts them per card.
        /// </summary>
        public void JustInTimeBuildLimitMigration()
        {
            int templeLevel = GetTempleLevel();
            Dictionary<ProtoId, int> placedPerLimit = new Dictionary<ProtoId, int>(ProtoId.Comparer);
            List<RTSBuilderObject> placed = new List<RTSBuilderObject>();
            for (int i = 0; i < Buildings.Count; i++)
            {
                if (Buildings[i].AssociatedCard.IsNotNull && Buildings[i].RuntimeCardReference.CardProto != null)
                {
                    placed.Add(Buildings[i]);
                }
            }

            placed.Sort((a, b) => a.InstanceID.CompareTo(b.InstanceID));
            for (int i = 0; i < placed.Count; i++)
            {
                RTSBuilderObject building = placed[i];
                ProtoCard card = building.RuntimeCardReference.CardProto;
                if (WithinLimit(card.IndividualBuildLimit, card.Id, templeLevel, placedPerLimit)
                    && WithinLimit(card.LimitCategory, card.LimitCategory, templeLevel, placedPerLimit))
                {
                    Count(placedPerLimit, card.Id);
                    Count(placedPerLimit, card.LimitCategory);
                    continue;
                }

                RemoveCardFromFoundation(building.InstanceID);
                Count(BuildingsRemovedInStartSession, card.Id);
            }
        }

        private static bool WithinLimit(ProtoId limitId, ProtoId key, int templeLevel, Dictionary<ProtoId, int> placed)
        {
            ProtoBuildLimits limit = limitId.Proto as ProtoBuildLimits;
            if (limit == null)
            {
                return true;
            }

            int count;
            placed.TryGetValue(key, out count);
            return count < limit.BuildingLimitForLevel(templeLevel);
        }

        private static void Count(Dictionary<ProtoId, int> counts, ProtoId key)
        {
            if (key.IsNull)
            {
                return;
            }

            int count;
            counts.TryGetValue(key, out count);
            counts[key] = count + 1;
        }

        /// <summary>
        /// Forgets what the last removal could undo.
        /// </summary>
        public void ClearUndoCache()
        {
            UndoBuildingCache.Clear();
            NorthWallCache.Clear();
            EastWallCache.Clear();
            SouthWallCache.Clear();
            WestWallCache.Clear();
        }

        /// <summary>
        /// A gatehouse may stand on the foundation when an outer wall touches one of its sides and
        /// no other gatehouse touches a corner. gatehouseId is the gatehouse to move there.
        /// </summary>
        public bool CanGatehouseBePlacedHere(RTSBuilderObject foundation, int gatehouseId)
        {
            RTSBuilderObject gatehouse = InstanceTable.GetBuildingByInstanceID(gatehouseId);
            if (foundation == null || gatehouse == null || gatehouse.ProtoBuilding == null)
            {
                return false;
            }

            FVector2 pos = foundation.CenterPoint;
            FixedPointNumber half = FixedPointNumber.Create(gatehouse.ProtoBuilding.Footprint.x) * FixedPointNumber.OneHalf;
            List<int> found = new List<int>();

            FVector2[] sides =
            {
                new FVector2(pos.x + half, pos.y), new FVector2(pos.x - half, pos.y),
                new FVector2(pos.x, pos.y + half), new FVector2(pos.x, pos.y - half),
            };
            bool foundWall = false;
            for (int i = 0; i < sides.Length && !foundWall; i++)
            {
                Grid.GetObjectsInCells(new SimObjectQuery(sides[i], FixedPointNumber.One, true), found);
                foreach (int id in found)
                {
                    RTSBuilderObject other = InstanceTable.GetBuildingByInstanceID(id);
                    if (other != null && other.ProtoUnit != null && other.ProtoUnit.Tags[ProtoUnitTag.Wall] && !other.IsInteriorWall)
                    {
                        foundWall = true;
                        break;
                    }
                }
            }

            FVector2[] corners =
            {
                new FVector2(pos.x + half, pos.y + half), new FVector2(pos.x - half, pos.y + half),
                new FVector2(pos.x + half, pos.y - half), new FVector2(pos.x - half, pos.y - half),
            };
            for (int i = 0; i < corners.Length; i++)
            {
                Grid.GetObjectsInCells(new SimObjectQuery(corners[i], FixedPointNumber.One, true), found);
                foreach (int id in found)
                {
                    RTSBuilderObject other = InstanceTable.GetBuildingByInstanceID(id);
                    if (other != null && id != gatehouseId && id != foundation.InstanceID && other.ProtoUnit != null && other.ProtoUnit.Tags[ProtoUnitTag.GateHouse])
                    {
                        return false;
                    }
                }
            }

            return foundWall;
        }

        #endregion

        #region Interior walls

        /// <summary>
        /// Interior walls standing now, over the four sides.
        /// </summary>
        public int NumUsedInteriorWalls
        {
            get { return InteriorWallsNorth.Count + InteriorWallsEast.Count + InteriorWallsSouth.Count + InteriorWallsWest.Count; }
        }

        /// <summary>
        /// Gives the building an interior wall on a side (0 north, 1 east, 2 south, 3 west) if one
        /// of the purchased walls is still free and that side has none.
        /// </summary>
        public bool AutoTownAttemptToSetInteriorWall(RTSBuilderObject building, int side)
        {
            if (building == null || NumUsedInteriorWalls >= NumInteriorWallsPurchased)
            {
                return false;
            }

            List<int> walls;
            switch (side)
            {
                case 0: walls = InteriorWallsNorth; break;
                case 1: walls = InteriorWallsEast; break;
                case 2: walls = InteriorWallsSouth; break;
                case 3: walls = InteriorWallsWest; break;
                default: return false;
            }

            if (walls.Contains(building.InstanceID))
            {
                return false;
            }

            walls.Add(building.InstanceID);
            return true;
        }

        #endregion

        #region Expansions

        /// <summary>
        /// The price tier of the next clearing: the n-th clearing (counting from 0) takes the n-th
        /// tier in data order, and the last tier goes on past the end.
        /// </summary>
        public ProtoExpansionPriceTier GetNextExpansionPriceTier()
        {
            return GetExpansionPriceTier(mClearedExpansionIds.Count);
        }

        private static ProtoExpansionPriceTier GetExpansionPriceTier(int clearedCount)
        {
            List<ProtoBase> tiers = RTSData.LoadedData.GetProtoInstances<ProtoExpansionPriceTier>();
            if (tiers.Count == 0)
            {
                return null;
            }

            return (ProtoExpansionPriceTier)tiers[clearedCount < tiers.Count ? clearedCount : tiers.Count - 1];
        }

        /// <summary>
        /// Clears expansion land: its cell is recorded as cleared and the blocker turns into the
        /// tier's replacement building (a foundation). Costs are the caller's.
        /// </summary>
        public void ClearExpansion(RTSBuilderObject expansion)
        {
            if (expansion == null || !expansion.IsExpansionBlocker)
            {
                return;
            }

            int cellId = ProtoExpansionPriceTier.CoordinateToId(expansion.Position, Grid);
            if (mClearedExpansionIds.Contains(cellId))
            {
                return;
            }

            ProtoExpansionPriceTier tier = GetNextExpansionPriceTier();
            mClearedExpansionIds.Add(cellId);
            int owned;
            mClearedExpansionTypesOwned.TryGetValue(expansion.Proto.Id, out owned);
            mClearedExpansionTypesOwned[expansion.Proto.Id] = owned + 1;

            ReplaceExpansion(expansion, tier);
            mHasPlacedFoundationsAndExpansions = false;
            FillBuilderWithExpansionsAndFoundations();

            this.SimEventFoundationChange(expansion.InstanceID);
        }

        private void ReplaceExpansion(RTSBuilderObject expansion, ProtoExpansionPriceTier tier)
        {
            ProtoBuilding replacement = tier != null ? tier.ReplacementBuildingId.Proto as ProtoBuilding : null;
            if (replacement == null)
            {
                BFDebug.Assert("Expansion tier {0} has no replacement building", tier);
                return;
            }

            Grid.Remove(expansion);
            expansion.SetRuntimeCardData(new RuntimeCardReference(replacement, 1));
            Grid.Add(expansion);
        }

        /// <summary>
        /// Makes the town's land agree with the cleared expansions (a blocker still standing on a
        /// cleared cell becomes its replacement) and works out which blockers border cleared land
        /// and may be cleared next. Done once until the land changes.
        /// </summary>
        public void FillBuilderWithExpansionsAndFoundations()
        {
            if (mHasPlacedFoundationsAndExpansions || Grid == null)
            {
                return;
            }

            mHasPlacedFoundationsAndExpansions = true;

            List<RTSBuilderObject> buildings = new List<RTSBuilderObject>(Buildings);
            for (int i = 0; i < buildings.Count; i++)
            {
                RTSBuilderObject building = buildings[i];
                if (!building.IsExpansionBlocker)
                {
                    continue;
                }

                int order = mClearedExpansionIds.IndexOf(ProtoExpansionPriceTier.CoordinateToId(building.Position, Grid));
                if (order >= 0)
                {
                    ReplaceExpansion(building, GetExpansionPriceTier(order));
                }
            }

            SimObjectExpansionData.PostprocessSim(this);
        }

        #endregion
    }
}
