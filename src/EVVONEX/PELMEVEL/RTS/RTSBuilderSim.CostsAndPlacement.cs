/*
 * Turns a time span, gold amount or key count into a premium gem cost by interpolating between
 * paired threshold and cost tables read from loaded property bags. It also decides where buildings
 * may go on the grid and how they join and leave the simulation. Placement queries share one
 * cached occupancy bit set, which each query rebuilds before testing candidate positions. Temple
 * handling ties together the temple building, its card, the god's signature battle card and slot
 * zero of the battle deck, and a temple switch rewrites all of them in a fixed sequence. Session
 * start routines migrate and reconcile saved state, log stats and advance the simulation to the
 * new time.
 */
using System;
using System.Collections.Generic;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using System.Linq;
using EVVONEX.Stats;
using ProtoData = EVVONEX.PELMEVEL.RTS.ProtoData;
using System.Diagnostics;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// The simulation that runs everything for builder, including building and unit data, battles, etc.
    /// </summary>
    public sealed partial class RTSBuilderSim : RTSSimulation
    {
        #region Costs for time to Gems
        /// <summary>
        /// Reads two property bags whose integer entries are keyed "0", "1" and so on, in ascending
        /// threshold order. The ranges bag holds time thresholds and the costs bag holds the gem
        /// price at each threshold. Between thresholds the price is linear and rounded up, and past
        /// the last threshold the final segment is extended. Both bags need the same keys with no
        /// gaps, and at least two entries. With ranges 60 and 3600 and costs 1 and 20, a time of
        /// 1830 costs 1 + 19 * 1770 / 3540 = 10.5, which rounds up to 11.
        /// </summary>
        public FixedPointNumber GetPremiumCostForTime(FixedPointNumber time, RTSBuilderSim.CostForTime costForTime = RTSBuilderSim.CostForTime.Default)
        {
            string rangeString;
            string costString;

            // GodSwitch has its own pair of tables, while Chest and any other value fall through
            // to the default tables.
            switch(costForTime)
            {
                case CostForTime.GodSwitch:
                    rangeString = "gem_godswitch_time_conversion_ranges";
                    costString = "gem_godswitch_time_conversion_costs";
                    break;

                case CostForTime.Chest:                    
                default:
                    rangeString = "gem_time_conversion_ranges";
                    costString = "gem_time_conversion_costs";
                    break;
            }

            ProtoData.ProtoPropertyBag timeRanges = RTSData.LoadedData.GetProtoObject<ProtoData.ProtoPropertyBag>(rangeString);
            Dictionary<string, int> timeRangesDict = timeRanges.GetInts();

            ProtoData.ProtoPropertyBag costRanges = RTSData.LoadedData.GetProtoObject<ProtoData.ProtoPropertyBag>(costString);
            Dictionary<string, int> costRangesDict = costRanges.GetInts();

            FixedPointNumber gemCost = FixedPointNumber.Zero;

            // Any time at or below the first threshold, including zero or a negative time, pays
            // the first cost flat.
            if(time <= timeRangesDict["0"])
            {
                return FixedPointNumber.Create(costRangesDict["0"]);
            }

            // Time is already above threshold "0" at this point, so the first pass takes neither
            // branch and the key (i - 1) is never "-1".
            for (int i = 0; i < timeRangesDict.Count; i++)
            {
                if (time < timeRangesDict[i.ToString()])
                {
                    FixedPointNumber costThenTime = costRangesDict[(i - 1).ToString()];
                    // Multiplies before dividing, so the fraction of the segment keeps its
                    // precision.
                    FixedPointNumber someVar = ((costRangesDict[i.ToString()] - costRangesDict[(i - 1).ToString()]) * (time - timeRangesDict[(i - 1).ToString()]) / (timeRangesDict[i.ToString()] - timeRangesDict[(i - 1).ToString()]));

                    gemCost = costThenTime + someVar;

                    return FixedPointNumber.Create(FixedPointNumber.CeilToInt(gemCost));
                }
                else if ( time == timeRangesDict[i.ToString()])
                {
                    // An exact hit on a threshold returns that threshold's cost as is, without the
                    // rounding step used elsewhere.
                    gemCost += costRangesDict[i.ToString()];

                    return gemCost;
                }
            }

            // Past the last threshold the price follows the slope of the last segment. With ranges
            // 60 and 3600 and costs 1 and 20, a time of 7200 gives 1 + 19 * (7140 / 3540), about
            // 39.3, which rounds up to 40.
            FixedPointNumber beforeTimeMaxValue = costRangesDict[(timeRangesDict.Count - 2).ToString()];
            FixedPointNumber differenceHigherLowerCost = costRangesDict[(timeRangesDict.Count - 1).ToString()] - costRangesDict[(timeRangesDict.Count - 2).ToString()];
            // Here the ratio is formed first and multiplied afterwards, unlike the in-range
            // branch, which multiplies first.
            FixedPointNumber differenceHighLowTime = (time - timeRangesDict[(timeRangesDict.Count - 2).ToString()]) / (timeRangesDict[(timeRangesDict.Count - 1).ToString()] - timeRangesDict[(timeRangesDict.Count - 2).ToString()]);

            gemCost = (beforeTimeMaxValue + (differenceHigherLowerCost * differenceHighLowTime));

            return FixedPointNumber.Create(FixedPointNumber.CeilToInt(gemCost));
        }
        #endregion

        #region Costs for Gold to Gems

        /// <summary>
        /// Uses the same interpolation as the time conversion, but over the gold tables, and rounds
        /// to the nearest whole gem instead of up. With ranges 100 and 1000 and costs 1 and 10, 550
        /// gold gives 1 + 9 * 450 / 900 = 5.5, and adding one half before the integer conversion
        /// yields 6.
        /// </summary>
        public FixedPointNumber GetPremiumCostForGold(FixedPointNumber gold)
        {
            string rangeString = "gem_gold_conversion_ranges";
            string costString = "gem_gold_conversion_costs";

            ProtoData.ProtoPropertyBag timeRanges = RTSData.LoadedData.GetProtoObject<ProtoData.ProtoPropertyBag>(rangeString);
            Dictionary<string, int> timeRangesDict = timeRanges.GetInts();

            ProtoData.ProtoPropertyBag costRanges = RTSData.LoadedData.GetProtoObject<ProtoData.ProtoPropertyBag>(costString);
            Dictionary<string, int> costRangesDict = costRanges.GetInts();

            FixedPointNumber gemCost = FixedPointNumber.Zero;

            if (gold <= timeRangesDict["0"])
            {
                return FixedPointNumber.Create(costRangesDict["0"]);
            }

            for (int i = 0; i < timeRangesDict.Count; i++)
            {
                if (gold < timeRangesDict[i.ToString()])
                {
                    FixedPointNumber costThenGold = costRangesDict[(i - 1).ToString()];
                    FixedPointNumber someVar = ((costRangesDict[i.ToString()] - costRangesDict[(i - 1).ToString()]) * (gold - timeRangesDict[(i - 1).ToString()]) / (timeRangesDict[i.ToString()] - timeRangesDict[(i - 1).ToString()]));

                    gemCost = costThenGold + someVar;
                    // Adding one half before converting rounds half up for positive costs, as long
                    // as the conversion drops the fraction, so 5.4 becomes 5 and 5.5 becomes 6.
                    return FixedPointNumber.Create((int)(gemCost + FixedPointNumber.OneHalf));
                }
                else if (gold == timeRangesDict[i.ToString()])
                {
                    gemCost += costRangesDict[i.ToString()];
                    return gemCost;
                }
            }

            // Gold beyond the last threshold is extended from the last two entries, then rounded
            // the same way as the in-range case.
            FixedPointNumber beforeTimeMaxValue = costRangesDict[(timeRangesDict.Count - 2).ToString()];
            FixedPointNumber differenceHigherLowerCost = costRangesDict[(timeRangesDict.Count - 1).ToString()] - costRangesDict[(timeRangesDict.Count - 2).ToString()];
            FixedPointNumber differenceHighLowTime = (gold - timeRangesDict[(timeRangesDict.Count - 2).ToString()]) / (timeRangesDict[(timeRangesDict.Count - 1).ToString()] - timeRangesDict[(timeRangesDict.Count - 2).ToString()]);

            gemCost = (beforeTimeMaxValue + (differenceHigherLowerCost * differenceHighLowTime));

            return FixedPointNumber.Create((int)(gemCost + FixedPointNumber.OneHalf));
        }

        #endregion

        #region Costs for Keys to Gems

        /// <summary>
        /// Key counts use the same table layout and the same round-to-nearest rule as gold. As with
        /// all three conversions, the thresholds must ascend, because the loop returns at the first
        /// threshold the input falls below.
        /// </summary>
        public FixedPointNumber GetPremiumCostForKeys(FixedPointNumber keys)
        {
            string rangeString = "gem_keys_conversion_ranges";
            string costString = "gem_keys_conversion_costs";

            ProtoData.ProtoPropertyBag timeRanges = RTSData.LoadedData.GetProtoObject<ProtoData.ProtoPropertyBag>(rangeString);
            Dictionary<string, int> timeRangesDict = timeRanges.GetInts();

            ProtoData.ProtoPropertyBag costRanges = RTSData.LoadedData.GetProtoObject<ProtoData.ProtoPropertyBag>(costString);
            Dictionary<string, int> costRangesDict = costRanges.GetInts();

            FixedPointNumber gemCost = FixedPointNumber.Zero;

            if (keys <= timeRangesDict["0"])
            {
                return FixedPointNumber.Create(costRangesDict["0"]);
            }

            for (int i = 0; i < timeRangesDict.Count; i++)
            {
                if (keys < timeRangesDict[i.ToString()])
                {
                    FixedPointNumber costThenKey = costRangesDict[(i - 1).ToString()];
                    FixedPointNumber someVar = ((costRangesDict[i.ToString()] - costRangesDict[(i - 1).ToString()]) * (keys - timeRangesDict[(i - 1).ToString()]) / (timeRangesDict[i.ToString()] - timeRangesDict[(i - 1).ToString()]));

                    gemCost = costThenKey + someVar;
                    return FixedPointNumber.Create((int)(gemCost + FixedPointNumber.OneHalf));
                }
                else if (keys == timeRangesDict[i.ToString()])
                {
                    gemCost += costRangesDict[i.ToString()];
                    return gemCost;
                }
            }

            FixedPointNumber beforeTimeMaxValue = costRangesDict[(timeRangesDict.Count - 2).ToString()];
            FixedPointNumber differenceHigherLowerCost = costRangesDict[(timeRangesDict.Count - 1).ToString()] - costRangesDict[(timeRangesDict.Count - 2).ToString()];
            FixedPointNumber differenceHighLowTime = (keys - timeRangesDict[(timeRangesDict.Count - 2).ToString()]) / (timeRangesDict[(timeRangesDict.Count - 1).ToString()] - timeRangesDict[(timeRangesDict.Count - 2).ToString()]);

            gemCost = (beforeTimeMaxValue + (differenceHigherLowerCost * differenceHighLowTime));

            return FixedPointNumber.Create((int)(gemCost + FixedPointNumber.OneHalf));
        }

        #endregion

        #region Server Provided

        /// <summary>
        /// With the Conditional attribute, the compiler drops every call to this method, arguments
        /// included, unless SERVER_WRAPPER is defined where the call is compiled. The same holds
        /// for the other methods marked this way below.
        /// </summary>
        [Conditional("SERVER_WRAPPER")]
        public void RaiseServerAction(string actionName, object data)
        {
            Console.WriteLine("RaiseServerAction: " + actionName);
        }

        /// <summary>
        /// A server action that operates independently of the simulation.
        /// We don't check any of the basic actions, and we don't try and clean up the
        /// command queue if you happen to discard this command.
        /// </summary>
        /// <param name="actionName"></param>
        /// <param name="data"></param>
        [Conditional("SERVER_WRAPPER")]
        public void RaiseDependentAction(string actionName, object data)
        {
            Console.WriteLine("RaiseDependentAction: " + actionName);
            // The handler is invoked only when one is attached, and this path always passes true
            // as its third argument.
            if (null != ServerActions)
            {
                ServerActions(actionName, data, true);
            }
        }

        /// <summary>
        /// Sends a push notification to the specified friend
        /// </summary>
        /// <param name="toBfid"></param>
        /// <param name="messageFormat"></param>
        /// <param name="args"></param>
        [Conditional("SERVER_WRAPPER")]
        public void RaisePushNotification(long toBfid, string messageFormat, params object[] args)
        {

        }

        #endregion

        #region Stats
        /// <summary>
        /// Keys that are in the PlayerStats top-level object (or BasicPlayer), rank, hq_level, bfid
        /// </summary>
        /// <param name="obj"></param>
        public void PopulateBasicStatDetails(Dictionary<string, object> obj)
        {
            // Each key is filled only when it is absent, so values the caller has already set win.
            // Keys that depend on the player stay unset when there is no player.
            if (!obj.ContainsKey("bfid") && Player != null)
            {
                obj["bfid"] = Player.BFID;
            }

            if (!obj.ContainsKey("time_stamp"))
            {
                obj["time_stamp"] = Now;
            }

            if (!obj.ContainsKey("player_name") && Player != null)
            {
                obj["player_name"] = Player.Name;
            }

            if (!obj.ContainsKey("hq_level"))
            {
                // hq_level is taken from the temple level.
                obj["hq_level"] = GetTempleLevel();
            }

            if (!obj.ContainsKey("player_rank"))
            {
                obj["player_rank"] = PlayerRank.Name;
            }

            if (!obj.ContainsKey("current_gold"))
            {
                obj["current_gold"] = GetResourceAmount(RTSResource.gold).ToInt();
            }

            if (!obj.ContainsKey("current_gems"))
            {
                obj["current_gems"] = GetResourceAmount(RTSResource.gems).ToInt();
            }

            // The social figure comes from the aether resource and laurels come from trophies,
            // each converted to a whole number.
            if (!obj.ContainsKey("current_social"))
            {
                obj["current_social"] = GetResourceAmount(RTSResource.aether).ToInt();
            }

            if (!obj.ContainsKey("current_laurels"))
            {
                obj["current_laurels"] = GetResourceAmount(RTSResource.trophies).ToInt();
            }
        }

        [Conditional("SERVER_WRAPPER")]
        public void LogBuilderStat(string statId, Dictionary<string, object> details)
        {
        }

        #endregion

        /// <summary>
        /// Puts in a building without the construction flag. The place event, when raised, never
        /// asks for selection. Resource caps are refreshed last, so they reflect the new building.
        /// </summary>
        public RTSBuilderObject FillBuilding(ProtoData.RuntimeCardReference cardRef, FVector2 location, bool launchSimEvent = true)
        {
            RTSBuilderObject building = PositionAndRegisterBuilding(cardRef, location, false);

            if (launchSimEvent)
            {
                RTSBuilderEvents.SimEventPlace(this, building.InstanceID, building.Proto.Id, false);
            }

            UpdateResourceCaps();

            return building;
        }

        /// <summary>
        /// Returns the shared cache bit set itself, not a copy, so the next call overwrites it, and
        /// callers must finish with it before asking again. A set bit marks a cell the building
        /// cannot use. A null proto asserts and returns null.
        /// </summary>
        public BitSet GetOccupiedCells(ProtoData.ProtoBuilding protoBuilding)
        {
            if (protoBuilding == null)
            {
                BFDebug.Assert("protoBuilding != null");
                return null;
            }

            // Starts from the cells the building could cover and keeps only buildable zones. It
            // then removes pathing obstructions and building gutters and inverts the set, so a set
            // bit means blocked or outside the zone.
            Grid.ProtoMap.SetupBuildingPlacementCells(protoBuilding, ref mOccupiedCellsCacheBitSet, null);
            Grid.ProtoMap.ConstrainBuildingPlacementCellsToBuildableZones(protoBuilding, mOccupiedCellsCacheBitSet);
            mOccupiedCellsCacheBitSet.AndNot(Grid.PathingCellObstructions);
            mOccupiedCellsCacheBitSet.AndNot(Grid.BuildingGutterCells);
            mOccupiedCellsCacheBitSet.Not();
            return mOccupiedCellsCacheBitSet;
        }

        public bool FindOpenPosition(ProtoData.ProtoBuilding protoBuilding, out Vec2i16 position, Vec2i16 center)
        {
            // The Next available location by checking the grid, and using a box near the center of the grid.

            ProtoData.ProtoMap map = Grid.ProtoMap;
            // NegativeOne stands for no preferred center and is replaced with the middle of the
            // grid, for example (20, 20) on a 40 by 40 grid.
            if(center == Vec2i16.NegativeOne)
            {
                center = new Vec2i16(map.GridWidth / 2, map.GridHeight / 2);
            }

            position = Vec2i16.NegativeOne;

            BitSet occupiedCells = GetOccupiedCells(protoBuilding);

            Vec2i16 footPrint = protoBuilding.Footprint;

            int distSqr = int.MaxValue;
            // Tests every top-left corner that keeps the footprint inside the map and keeps the
            // valid one nearest the center by squared distance. The strict comparison keeps the
            // first corner found when two are equally near.
            foreach( GridCellPosition cellPosition in map.CellsInBox( Vec2i16.Zero, map.MapSize - footPrint ) )
            {
                //is a position valid?
                if( IsBuildingPositionValid( occupiedCells, cellPosition.Coords, protoBuilding ) )
                {
                    int d = Vec2i16.SqrDistance( center, cellPosition.Coords );
                    if(d < distSqr )
                    {
                        distSqr = d;
                        position = cellPosition.Coords;
                    }
                }
            }

            // distSqr stays at int.MaxValue only when no corner is valid, in which case position
            // remains NegativeOne.
            return distSqr < int.MaxValue;
        }

        /// <summary>
        /// Keeps pos when it is already valid, and otherwise moves it to the first valid corner in
        /// the enumeration order of two boxes. The result is therefore not necessarily the nearest
        /// position. pos is left unchanged when false is returned.
        /// </summary>
        public bool FindNearPosition(ProtoData.ProtoBuilding protoBuilding, ref Vec2i16 pos)
        {
            BitSet occupiedCells = GetOccupiedCells(protoBuilding);

            if (IsBuildingPositionValid(occupiedCells, pos, protoBuilding))
            {
                return true;
            }

            Vec2i16 footPrint = protoBuilding.Footprint;

            // First look forward
            foreach (GridCellPosition cellPosition in Grid.ProtoMap.CellsInBox(pos, Grid.ProtoMap.MapSize - footPrint))
            {
                // The first box runs from pos up to the last corner where the footprint still fits
                // inside the map.
                if (IsBuildingPositionValid(occupiedCells, cellPosition.Coords, protoBuilding))
                {
                    pos = cellPosition.Coords;
                    return true;
                }
            }

            // Look backwards!
            foreach (GridCellPosition cellPosition in Grid.ProtoMap.CellsInBox(Vec2i16.Zero, pos - footPrint))
            {
                // The second box runs from the origin up to pos minus the footprint, covering
                // positions before pos.
                if (IsBuildingPositionValid(occupiedCells, cellPosition.Coords, protoBuilding))
                {
                    pos = cellPosition.Coords;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Rebuilds the occupancy set on every call, so testing many positions is cheaper through
        /// the private overload with one set.
        /// </summary>
        public bool IsBuildingPositionValid(Vec2i16 gridPos, ProtoData.ProtoBuilding protoBuilding)
        {
            if (protoBuilding == null)
            {
                BFDebug.Assert("protoBuilding != null");
                return false;
            }

            BitSet occupiedCells = GetOccupiedCells(protoBuilding);

            return IsBuildingPositionValid(occupiedCells, gridPos, protoBuilding);
        }

        /// <summary>
        /// First shifts and resizes the position for the building's gutters. It returns false if
        /// the covered area yields no cells, if any covered cell is blocked, or if the grid already
        /// holds objects there.
        /// </summary>
        bool IsBuildingPositionValid(BitSet occupiedCells, Vec2i16 gridPos, ProtoData.ProtoBuilding protoBuilding)
        {
            KeyValuePair<Vec2i16, Vec2i16> point = protoBuilding.GetWorldPositionAdjustedForGutters(gridPos);
            Vec2i16 center = point.Key;
            Vec2i16 size = point.Value;

            // Because the flag starts false, an empty cell enumeration counts as invalid.
            bool flag = false;
            foreach (GridCellPosition cellPosition in Grid.ProtoMap.Cells(center, size, true))
            {
                if (occupiedCells[(int)cellPosition.Index])
                {
                    flag = false;
                    break;
                }

                flag = true;
            }

            // Even when every cell is free in the bit set, this separate check on grid objects can
            // still reject the spot.
            if (flag && Grid.HasObjectsInCells((int)center.x, (int)center.y, size.ToFVector2(), null))
            {
                flag = false;
            }

            return flag;
        }

        #region PlaceBuilding

        /// <summary>
        /// The position is set before registration, so the grid sees the building at its final
        /// place when it is added. Resource collectors start a production task at full capacity
        /// right away.
        /// </summary>
        private RTSBuilderObject PositionAndRegisterBuilding(ProtoData.RuntimeCardReference cardRef, FVector2 location, bool shouldConstruct)
        {
            RTSBuilderObject building = RTSBuilderObject.FromRuntimeCardReference(cardRef);
            building.Position = location;
            RegisterBuilding(building);

            if (building.IsResourceCollector)
            {
                building.CreateNewProductionTask(building.ProductionCapacity);
            }

            return building;
        }

        /// <summary>
        /// Counts the buildings of the same proto before this one is added, giving a zero-based
        /// number per type. With two farms already present, a third farm gets 2.
        /// </summary>
        public void RegisterBuilding(RTSBuilderObject building, bool assignNewInstanceID = true)
        {
            int instanceNum = 0;

            foreach (RTSBuilderObject obj in Buildings)
            {
                if (obj.ProtoBuilding == building.ProtoBuilding)
                {
                    instanceNum++;
                }
            }
            // Registration runs before the building joins the list and the grid. Spawn hooks run
            // only when a new instance ID is assigned: OnPreSpawn before the grid add and OnSpawn
            // after it.
            RegisterBuilderObject(building, assignNewInstanceID);

            Buildings.Add(building);

            building.BuilderSim = this;

            if (assignNewInstanceID)
            {
                building.OnPreSpawn(this);
            }
            Grid.Add(building);

            // This is set after OnPreSpawn, so that hook does not see the new number.
            building.InstanceNumberOfType = instanceNum;

            if (assignNewInstanceID)
            {
                building.OnSpawn(this);
            }
        }

        public void UnregisterBuilding(RTSBuilderObject building, bool sendSimEvent = true)
        {
            // Clears the temple link when this building was the temple, so temple logic finds
            // none.
            if (building.InstanceID == AssociatedTemple)
            {
                AssociatedTemple = -1;
            }

            UnRegisterSimObject(building);

            Grid.Remove(building);

            Buildings.Remove(building);

            building.BuilderSim = null;

            // Remove any command that is related to this building
            LinkedListNode<RTSSimCommand> node = Commands.First;

            while (node != null)
            {
                // Next is read before removal because LinkedList.Remove detaches the node, after
                // which its Next is null and the walk would stop.
                LinkedListNode<RTSSimCommand> next = node.Next;
                RTSBuildingTaskCommand command = node.Value as RTSBuildingTaskCommand;
                // Only building task commands that name this building are dropped, and all other
                // commands keep their order.
                if (command != null && command.BuildingId == building.InstanceID)
                {
                    Commands.Remove(node);
                }
                node = next;
            }

            // With an event, the instance ID is kept so the delete event can carry it. Without
            // one, the ID is set to -1.
            if (sendSimEvent)
            {
                RTSBuilderEvents.SimEventDelete(this, building.InstanceID);
            }
            else
            {
                building.InstanceID = -1;
            }
        }
        #endregion

        /// <summary>
        /// Battle abilities are reassigned before the checks, so the army is refreshed even when
        /// there is no temple or no associated temple.
        /// </summary>
        public void UpdateGodPowersFromTemple(ProtoData.ProtoBuilding temple)
        {
            Army.AssignBattleAbilities(this.CardManager);

            if (null == temple || AssociatedTemple == -1)
            {
                return;
            }

            ProtoGod active = null;

            // Any god whose name appears inside the temple name matches, and the last such god in
            // enumeration order wins.
            foreach (ProtoGod god in RTSData.LoadedData.GetProtoInstances<ProtoGod>())
            {
                if (temple.Name.Contains(god.Name))
                {
                    active = god;
                }
            }

            // Only a god with a signature battle card changes the deck. The card instance is found
            // or created, given the temple's stars, and put in battle deck slot 0, and abilities
            // are then reassigned again to include it.
            if (null != active && active.SignatureGodBattleCardId.IsNotNull)
            {
                ProtoId godTempleCardId = active.SignatureGodBattleCardId;
                GodManager.InitializeGod(active);

                RTSCardInstanceData godBattleCardData = CardManager.GetFirstInstanceofProtoID(godTempleCardId);

                if (null == godBattleCardData)
                {
                    godBattleCardData = new RTSCardInstanceData(godTempleCardId);
                    CardManager.AddCardInstance(godBattleCardData);
                }

                godBattleCardData.SetStar(temple.Stars, this);

                Army.BattleDeck[0] = godBattleCardData.CardId;
                Army.AssignBattleAbilities(this.CardManager);
            }
        }

        /// <summary>
        /// Replaces the temple building's card with the new god's temple card. It then rebuilds the
        /// loadout, god powers, deck slot 0, god-exclusive buildings and production. A current
        /// god's loadout is saved first. The temple must be relinked before AssociatedTemple, god
        /// powers and quests read it.
        /// </summary>
        public void SwitchTemple(ProtoGod god)
        {
            if (!GetCurrentGod().Equals(String.Empty))
            {
                GodManager.SaveCurrentLoadout(GetCurrentGod().Id, this);
            }

            // AssociatedTemple must name an existing building here, because the result is used
            // without a null check.
            RTSBuilderObject templeBuilding = InstanceTable.GetBuildingByInstanceID(AssociatedTemple);

            RTSCardInstanceData templeCardData = CardManager.GetFirstInstanceofProtoID(god.TempleCardId);

            if (null == templeCardData)
            {
                templeCardData = new RTSCardInstanceData(god.TempleCardId);
                CardManager.AddCardInstance(templeCardData);
            }

            // The new temple card takes the star count of the building's current card.
            templeCardData.SetStar(templeBuilding.RuntimeCardReference.Stars);

            // The old card loses its building links before the new card gains this building, so
            // the building ends up linked to one card.
            CardManager.CardInventory[templeBuilding.AssociatedCard].AssociatedInstanceIds.Clear();

            templeCardData.AssociatedInstanceIds.Add(templeBuilding.InstanceID);
            templeBuilding.AssociatedCard = templeCardData.CardId;
            templeBuilding.SetRuntimeCardData(templeCardData.CardReference);
            templeBuilding.ModifyProto((ProtoPlaceable)templeCardData.GetAssociatedProto());

            //update TEMPLE instance Id (should be the ID of the building the new temple card points to)
            templeBuilding = InstanceTable.GetBuildingByInstanceID(templeCardData.AssociatedInstanceIds[0]);

            // Re-reads the temple through the new card's first linked instance and stores that ID
            // as the associated temple.
            AssociatedTemple = templeBuilding.InstanceID;

            // set the timer if we switched gods
            ProtoPropertyBag switchTemple = RTSData.LoadedData.GetProtoObject<ProtoPropertyBag>("favor_temple_switch_cost");
            // The next switch is allowed only after the "time" value in seconds. A missing value
            // gives 0, so there is no wait.
            NextAllowedTempleSwitch = Now + TimeSpan.FromSeconds(switchTemple.GetInt("time", 0));

            // grant god unlock loot if the player hasn't unlocked it yet
            if (!GodManager.GodUnlocked(god) && god.GrantOnUnlockTableId.IsNotNull)
            {
                // Unlock loot is rolled only while the god is still locked and has a table. Cards
                // are never burned during this grant, and gained cards are logged only when there
                // are any.
                ProtoRandomTable randomTable = god.GrantOnUnlockTableId.Proto as ProtoRandomTable;
                if (null != randomTable)
                {
                    List<RandomItemResult> items = null;
                    Dictionary<string, object> details = null;

                    details = new Dictionary<string, object>();
                    items = new List<RandomItemResult>();

                    details.Add("category", RTSBuilderSim.transactionType.Other);

                    RollAndGrant(randomTable, ref items, details, canBurnCards: false);

                    Dictionary<RTSCardInstanceData, int> result = GetCardResult(items);

                    if (result.Count > 0)
                    {
                        StatsTracking.LogBFECardGain(result, RTSBuilderSim.transactionType.Other);
                    }
                }
            }

            GodManager.SetupLoadoutForGod(god.Id, this);

            //update the god powers for the new temple
            UpdateGodPowersFromTemple(this.InstanceTable.GetBuildingByInstanceID(templeBuilding.InstanceID).ProtoBuilding);

            //update battle card deck for sig
            if (god.SignatureGodBattleCardId.IsNotNull)
            {
                ProtoId godTempleCardId = god.SignatureGodBattleCardId;

                RTSCardInstanceData godBattleCardData = CardManager.GetFirstInstanceofProtoID(godTempleCardId);

                if (null == godBattleCardData)
                {
                    godBattleCardData = new RTSCardInstanceData(godTempleCardId);
                    CardManager.AddCardInstance(godBattleCardData);
                }

                // The signature card goes into slot 0 again after god powers are updated. Unlike
                // the temple path, its stars are not set here.
                Army.BattleDeck[0] = godBattleCardData.CardId;
                Army.AssignBattleAbilities(this.CardManager);
            }

            // remove all cards that aren't compatable with the god
            for (int i = Buildings.Count - 1; i >= 0; --i)
            {
                // Walks from the end so that, if a removal shrinks Buildings, the entries not yet
                // visited keep their indices. Buildings without a card are skipped, and
                // exclusivity is compared against the string form of the god's ID.
                RTSBuilderObject building = Buildings[i];
                if (!building.AssociatedCard.IsNotNull)
                {
                    continue;
                }

                RTSCardInstanceData cardInstanceData = CardManager.GetInstance(building.AssociatedCard);
                if (cardInstanceData.Proto.IsGodExclusive)
                {
                    if (!cardInstanceData.Proto.GodExclusiveTo.Equals(god.Id.ToString()))
                    {
                        RemoveCardFromFoundation(Buildings[i].InstanceID);
                    }
                }
            }

            templeBuilding = InstanceTable.GetBuildingByInstanceID(AssociatedTemple);
            GodManager.SaveCurrentLoadout(god.Id,this);
            QuestManager.OnEventFired(new EventDescription("templeChange", templeBuilding.ProtoBuilding.Name, "", ""));

            RTSBuilderEvents.SimEventTempleChanged(this, templeBuilding.InstanceID, -1);

            // Each producer gets a new production task for its unused capacity. A capacity of 100
            // with 30 already in production starts a task for 70.
            IEnumerator<KeyValuePair<int, RTSSimObject>> enumerator = InstanceTable.GetEnumerator();
            while (enumerator.MoveNext())
            {
                KeyValuePair<int, RTSSimObject> idValPair = enumerator.Current;

                RTSBuilderObject bo = (idValPair.Value as RTSBuilderObject);

                if (bo.ProtoBuilding.IsProducer)
                {
                    bo.CreateNewProductionTask(bo.ProductionCapacity - bo.CurrentProduction);
                }
            }
        }

        /// <summary>
        /// Places a building for a card from the inventory. An unknown card ID asserts and returns
        /// null without changing anything. The building and the card are linked both ways before
        /// caps are refreshed.
        /// </summary>
        public RTSBuilderObject PlaceBuildingCard(ProtoId cardID, bool ignoreCaps, FVector2 location, bool shouldConstruct = true, bool selectAfterPlacement = true, bool useCommands = false)
        {
            if (!CardManager.CardInventory.ContainsKey(cardID))
            {
                BFDebug.Assert("mCardManager.CardInventory.ContainsKey( {0} ) = false, that's bad. Ignoring command.", cardID);
                return null;
            }

            RTSCardInstanceData instanceData = CardManager.CardInventory[cardID];
            ProtoBuilding proto = instanceData.GetAssociatedProto() as ProtoBuilding;

            RTSBuilderObject building = null;

            // The runtime reference carries the card's star count into the building.
            ProtoData.RuntimeCardReference cardRef = new ProtoData.RuntimeCardReference(proto, instanceData.Stars);

            building = PositionAndRegisterBuilding(cardRef, location, shouldConstruct);

            building.AssociatedCard = instanceData.CardId;
            instanceData.AssociatedInstanceIds.Add(building.InstanceID);

            UpdateResourceCaps();

            // The temple is associated first, so UpdateGodPowersFromTemple sets up its god.
            if (mAssociatedTemple == -1)
            {
                // Only while no temple is associated does the first placed building whose family
                // contains "temple" become the associated temple and set up its god.
                if (proto.Family.Contains("temple") || proto.Family.Equals("ftue_temple"))
                {
                    mAssociatedTemple = building.InstanceID;
                    UpdateGodPowersFromTemple(proto);
                }
            }

            // useCommands only controls whether a player snapshot is logged.
            if (useCommands)
            {
                SimStats.StatsLogPlayerSnapshot();
            }

            RTSBuilderEvents.SimEventPlace(this, building.InstanceID, building.Proto.Id, selectAfterPlacement);

            return building;
        }

        /// <summary>
        /// An unknown ID asserts and is ignored. Otherwise the building is unregistered, and the
        /// delete event is raised.
        /// </summary>
        public void RemoveBuildingFromSim(int buildingId)
        {
            RTSBuilderObject building = InstanceTable.GetBuildingByInstanceID(buildingId);

            if (null == building)
            {
                BFDebug.Assert("RemoveBuildingFromSim - builderObj == null, that's bad. Ignoring call.");
                return;
            }

            UnregisterBuilding(building);
        }

        /// <summary>
        /// The last session is stored with the simulation's Now before Update(now) runs, while the
        /// new session is stored with the passed time and ID.
        /// </summary>
        public void StartSession(DateTime now, string sessionId)
        {
            SimStats.StoreLastSessionInfo(Now);
            SimStats.StoreThisSessionInfo(now, sessionId);

            // Migration and card and chest reconciliation run before stats are logged and the army
            // is rebuilt.
            MigrationManager.MigratePlayer();

            // compare what the server sent us with what we have, if the server has more, add them, if we have more,
            // burn some cards
            CardManager.UpdateCardsForHiddenAndDeleted(this);

            // compare card list with the loot that didn't claim
            mRewardChestManager.UpdateDeletedChests(this);

            JustInTimeBuildLimitMigration();

            //above K0, if user doesn't have the pvp temple, it clears out the overflow chest
            //need to request a new overflow chest from server before they would get it back.
            mRewardChestManager.OverflowPVPChest = null;

            StatsTracking.LogBFESessionStart();
            StatsTracking.LogBFEGuildStatus();
            StatsTracking.LogBFECardSnapshot();

            // Army protos and abilities are rebuilt from cards only when both the army and the
            // card manager exist.
            if (null != Army && null != CardManager)
            {
                Army.AssignProtosFromCards(CardManager);
                Army.AssignBattleAbilities(CardManager);
            }

            UpdateResourceCaps();
            // Caps are refreshed before the simulation is advanced to the session time.
            Update(now);

            if (null != this.QuestManager)
            {
                this.QuestManager.HandleQuestMigration();
                this.QuestManager.OnSessionRestart();
            }

            this.ExperimentManager.SetupExperiments();

            AttackRecordManager.CleanupAttackRecords();
        }

        /// <summary>
        /// Collects fetch requests keyed by name, and every request except leaderboard results
        /// needs IsFTUEComplete and a non-empty player name. PvP data also needs fetchPVP.
        /// Recommended friends also wait until NextTimeRecommendedFriendReset has passed.
        /// Leaderboard results ask for the period before the current one, so period 11 is requested
        /// when CurrentPVPPeriod is 12.
        /// </summary>
        internal void StartSessionHandleFetches(bool fetchPVP)
        {
            var dic = new Dictionary<string, object>();

            // fetch the pvp invasion information only once the user is post-K0
            if (fetchPVP && QuestManager.IsFTUEComplete && !String.IsNullOrEmpty(Player.Name))
            {
                dic.Add("pvp_data", null);
            }

            if (Now > NextTimeRecommendedFriendReset &&
                 QuestManager.IsFTUEComplete && !String.IsNullOrEmpty(Player.Name))
            {
                var recommendedFriendsData = new Dictionary<string, object>() { { "limit", ProtoData.RTSData.ProtoGlobals.RecommendedFriendsLimit } };
                dic.Add("recommended_friends",recommendedFriendsData);
            }

            if (QuestManager.IsFTUEComplete && !String.IsNullOrEmpty(Player.Name))
            {
                dic.Add("social", null);
            }

            if (CanClaimLeaderboardRewards)
            {
                var leaderboardData = new Dictionary<string, object>() { { "period", CurrentPVPPeriod - 1 } };
                dic.Add("pvp_period_results",leaderboardData);
            }
        }

        internal bool StartSessionHandleShareClearFlag()
        {
            // Once the clear time has passed, the next one is set to today's reset hour in UTC,
            // moved one day on when that hour has already begun. With a reset hour of 8, a Now of
            // 10:00 gives tomorrow at 08:00, and 05:00 gives today at 08:00. True is returned only
            // when the time had passed.
            if (Now > NextShareClear)
            {
                NextShareClear = new DateTime(Now.Year, Now.Month, Now.Day, ProtoData.RTSData.ProtoGlobals.DailyRewardResetHour, 0, 0, DateTimeKind.Utc);
                if (Now.Hour >= ProtoData.RTSData.ProtoGlobals.DailyRewardResetHour)
                {
                    NextShareClear += TimeSpan.FromDays(1);
                }
                return true;
            }

            return false;
        }

        internal void StartSessionPopulateSocial(Dictionary<string,object> data)
        {
            // num_followers defaults to 0 when it is missing.
            SessionNumFollowers = data.GetOrDefaultAs("num_followers", 0L);

            int mutualFriends = 0;
            // A missing or non-list followed entry is treated as empty, and elements that are not
            // dictionaries are skipped. Only entries with mutual set to true are counted as
            // friends.
            var followedList = data.GetOrDefault("followed", null) as List<object>;
            foreach (var element in followedList ?? new List<object>())
            {
                var followedPlayer = element as Dictionary<string, object>;
                if (null == followedPlayer)
                {
                    continue;
                }

                object mutual;
                if (followedPlayer.TryGetValue("mutual", out mutual) && true == (bool)mutual)
                {
                    ++mutualFriends;
                }
            }
            SessionNumFriends = mutualFriends;
        }
    }
}
