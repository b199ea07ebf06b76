/*
 * Checks and applies playing a building card onto a foundation already on the map.
 * BuilderRequirementsMet validates the foundation, the card, god exclusivity, mana, gatehouse
 * placement, per-building and shared build limits, and that the card's building belongs on this
 * exact foundation. It records every failure in errors rather than stopping at the first, except
 * the mana check, which returns at once. BuilderExecute hands the foundation and card to the sim
 * and clears its undo cache. FoundationId and CardId are the only state, and Save and Load carry
 * both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Time;
using EVVONEX.Core;
using EVVONEX.Core.Serialization;
using System.Linq;

namespace EVVONEX.PELMEVEL.RTS
{
	public sealed class PlaceCardOnFoundationCommand : BuilderUserCommand
    {
        #region Data

		/// <summary>
		/// Instance id of the target foundation; CardId is resolved through
		/// CardManager.GetInstance, not read as a building prototype.
		/// </summary>
		public int FoundationId = -1;
		public ProtoId CardId = ProtoId.Null;

		#endregion

		#region Error Strings
		public const string cStarLimitReachedError = "Will put town over star limit";
		public const string cNoAdjacentWallError = "Gatehouses can only be placed next to a wall";
		public const string cAdjacentGatehouseError = "Gatehouses can not be placed next to another gatehouse.";

		#endregion

		#region Construction / Destruction

		public PlaceCardOnFoundationCommand() : base() { }

		public PlaceCardOnFoundationCommand(int foundationId, ProtoId cardIndex) : base ()
		{
			FoundationId = foundationId;
			CardId = cardIndex;
		}

		#endregion

		#region Override methods

		/// <summary>
		/// Perform any additional conditions that must be met for this command to be queued.
		/// </summary>
		/// <param name="builderSim">Builder sim to use to evaluate this.</param>
		/// <param name="errors">Optional list of errors that will be appended to if things arent ok.</param>
		/// <returns>True if conditions are met, false if they are not.</returns>
		protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
		{
			bool ret = true;

			// Done first so the instance-table and grid lookups below run against a builder filled
			// with expansions and foundations.
			builderSim.FillBuilderWithExpansionsAndFoundations();

            // With this debug flag set, the mana, gatehouse and build-limit checks are skipped,
            // but the card and foundation-match checks still run.
            bool debugAllowEverything = builderSim.GetDebugPlayerFlag(RTSBuilderSim.DebugFlags.IgnoreBuildingRequirements);

            RTSBuilderObject foundationObject = builderSim.InstanceTable.GetBuildingByInstanceID(FoundationId);
			// Foundation failures set ret but do not return, so the card checks below still run
			// and add their own errors.
			if(foundationObject == null)
			{
				errors.ConditionallyAdd("Failed getting foundation by id.");
				ret = false;
			}
			else if(!foundationObject.ProtoBuilding.IsFoundation)
            {
                errors.ConditionallyAdd("object specified is not a foundation: " + foundationObject.ProtoBuilding.Name);
                ret = false;
            }

			RTSCardInstanceData card = builderSim.CardManager.GetInstance(CardId);
			if(card == null)
			{
				errors.ConditionallyAdd("CardInstance is null.  index:" + CardId);
				ret = false;
			}
			else if(card.Proto == null)
			{
				errors.ConditionallyAdd("ProtoCard is null.");
				ret = false;
			}
            else if (!card.Proto.IsBuildingCard)
            {
                errors.ConditionallyAdd("ProtoCard is not a building: " + card.Proto.Name);
                ret = false;
            }
            else if (!card.Proto.Removable)
            {
                errors.ConditionallyAdd("Card cannot be placed");
                ret = false;
            }
            else if (card.Proto.IsGodExclusive && !builderSim.GetCurrentGod().GodExclusiveCardIds.Contains(card.CardId))
            {            
                errors.ConditionallyAdd("Card exclusive to a different God");
                ret = false;
            }
            else
            {
        		// Check mana cost
        		if(!debugAllowEverything)
        		{
    	            ProtoBuilding building = card.GetAssociatedProtoBuilding();
                    if (building != null)
                    {
                        ProtoGod god = builderSim.GetCurrentGod();
                        ProtoTempleLevel proto = builderSim.GetProtoTempleLevel();

                        // Check mana cost
                        if (proto.ManaAvailableInBuilder < builderSim.GetBuildingManaUsed() + building.GodManaCost[god.Id])
                        {
                            errors.ConditionallyAdd("Not enough mana to play this card");
                            ret = false;
                            return ret;
                        }


                        // A gatehouse must touch a non-interior wall along one side and must not
                        // have another gatehouse at any diagonal corner.
                        if (building != null && building.IsGatehouse)
                        {
                            RTSBuilderObject ins = builderSim.InstanceTable.GetBuildingByInstanceID(FoundationId);
                            if (ins != null)
                            {
                                FVector2 pos = ins.CenterPoint;
                                List<int> found = new List<int>();

                                // Four probes of radius one, placed half the footprint's x size
                                // from the center along each axis. For a center of (10, 10) and a
                                // footprint x of 4 they sit at (12, 10), (8, 10), (10, 12) and
                                // (10, 8). The x size is used for both axes.
                                SimObjectQuery[] checkFoundationObjs =
                                {
                                    new SimObjectQuery(new FVector2(pos.x + FixedPointNumber.Create(building.Footprint.x)*FixedPointNumber.OneHalf, pos.y), FixedPointNumber.One, true),
                                    new SimObjectQuery(new FVector2(pos.x - FixedPointNumber.Create(building.Footprint.x)*FixedPointNumber.OneHalf, pos.y), FixedPointNumber.One, true),
                                    new SimObjectQuery(new FVector2(pos.x, pos.y + FixedPointNumber.Create(building.Footprint.x)*FixedPointNumber.OneHalf), FixedPointNumber.One, true),
                                    new SimObjectQuery(new FVector2(pos.x, pos.y - FixedPointNumber.Create(building.Footprint.x)*FixedPointNumber.OneHalf), FixedPointNumber.One, true)
                                };

                                bool foundWall = false;
                                foreach(SimObjectQuery q in checkFoundationObjs)
                                {
                                    builderSim.Grid.GetObjectsInCells(q, found);
                                    foreach(int id in found)
                                    {
                                        RTSBuilderObject building2 = builderSim.InstanceTable.GetBuildingByInstanceID(id);
                                        if(building2 != null)
                                        {
                                            // Only walls that are not interior walls count. The
                                            // break leaves only the inner loop, so the remaining
                                            // probes still run, but foundWall stays true.
                                            if(building2.ProtoUnit.Tags[ProtoUnitTag.Wall] && !building2.IsInteriorWall)
                                            {
                                                foundWall = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                if(!foundWall)
                                {
                                    errors.ConditionallyAdd(cNoAdjacentWallError);
                                    ret = false;
                                }

                                // Diagonal probes at the four corners, with the same offset on
                                // both axes: (12, 12), (8, 12), (12, 8) and (8, 8) in the example
                                // above. Any object tagged as a gatehouse there fails the check.
                                checkFoundationObjs = new SimObjectQuery[]
                                {
                                    new SimObjectQuery(new FVector2(pos.x + FixedPointNumber.Create(building.Footprint.x)*FixedPointNumber.OneHalf, pos.y + FixedPointNumber.Create(building.Footprint.x)*FixedPointNumber.OneHalf), FixedPointNumber.One, true),
                                    new SimObjectQuery(new FVector2(pos.x - FixedPointNumber.Create(building.Footprint.x)*FixedPointNumber.OneHalf, pos.y + FixedPointNumber.Create(building.Footprint.x)*FixedPointNumber.OneHalf), FixedPointNumber.One, true),
                                    new SimObjectQuery(new FVector2(pos.x + FixedPointNumber.Create(building.Footprint.x)*FixedPointNumber.OneHalf, pos.y - FixedPointNumber.Create(building.Footprint.x)*FixedPointNumber.OneHalf), FixedPointNumber.One, true),
                                    new SimObjectQuery(new FVector2(pos.x - FixedPointNumber.Create(building.Footprint.x)*FixedPointNumber.OneHalf, pos.y - FixedPointNumber.Create(building.Footprint.x)*FixedPointNumber.OneHalf), FixedPointNumber.One, true)
                                };

                                bool foundGatehouse = false;
                                foreach(SimObjectQuery q in checkFoundationObjs)
                                {
                                    builderSim.Grid.GetObjectsInCells(q, found);
                                    foreach(int id in found)
                                    {
                                        RTSBuilderObject building2 = builderSim.InstanceTable.GetBuildingByInstanceID(id);
                                        if(building2 != null)
                                        {
                                            if(building2.ProtoUnit.Tags[ProtoUnitTag.GateHouse])
                                            {
                                                foundGatehouse = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                if(foundGatehouse)
                                {
                                    errors.ConditionallyAdd(cAdjacentGatehouseError);
                                    ret = false;
                                }
                            }
                        }
                    }

            		// Per-building limit for the current temple level: if the level allows 3 and 3
            		// already exist, current >= max fails.
            		ProtoBuildLimits individualLimit = card.Proto.IndividualBuildLimit.Proto as ProtoBuildLimits;
            		int templeLevel = builderSim.CardManager.mSimulation.GetTempleLevel();

    				if(individualLimit != null)
    				{
    					int max = individualLimit.BuildingLimitForLevel(templeLevel);
    					int current = builderSim.GetNumBuildingsOfProto(card.Proto);

    					if(current >= max)
    					{
    						errors.ConditionallyAdd("Building " + card.Proto.Name + " limit is already met.");
    						ret = false;
    					}

    				}

            		// Shared limit over every building in the same limit category, counted by the
            		// category id and checked the same way.
            		ProtoBuildLimits sharedLimit = card.Proto.LimitCategory.Proto as ProtoBuildLimits;

    				if(sharedLimit != null)
    				{
    					int max = sharedLimit.BuildingLimitForLevel(templeLevel);
    					int current = builderSim.GetNumBuildingsOfLimitCategory(sharedLimit.Id);
    					
    					if(current >= max)
    					{
    						errors.ConditionallyAdd(sharedLimit.FriendlyName + " limit is already met.");
    						ret = false;
    					}					
    				}
        		}            

				// These checks run even with the debug flag set: the card must map to a building
				// that has a foundation, and that foundation must be this foundation's prototype.
				ProtoBuilding buildingProto = card.GetAssociatedProto() as ProtoBuilding;

				if(buildingProto == null)
				{
					errors.ConditionallyAdd("ProtoBuilding is null.");
					ret = false;
				}
                else if(string.IsNullOrEmpty(buildingProto.FoundationName))
                {
                    errors.ConditionallyAdd("ProtoBuilding does belong on a foundation: " + buildingProto.Name);
                    ret = false;
                }
				else if(foundationObject != null && buildingProto.Foundation.Id != foundationObject.Proto.Id)
				{
					errors.ConditionallyAdd("ProtoBuilding foundation does not match specified foundation: " + buildingProto.Name + "  " + foundationObject.Proto.Name);
					ret = false;
				}
			}
			return ret;
		}

		/// <summary>
		/// Override for perform the command logic.
		/// </summary>
		/// <param name="builderSim">The builder sim to operate on.</param>
		protected override void BuilderExecute(RTSBuilderSim builderSim)
		{
			builderSim.AddCardToFoundation(FoundationId, CardId);
			builderSim.ClearUndoCache();
		}

		#endregion

		#region Serialization

		const ushort cVersion = 1;

		public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
		{
			base.Save(registry, writer);
			writer.Write(cVersion);
			// FoundationId is written 7-bit encoded and then CardId as a ProtoId; Load reads them
			// back in the same order.
			writer.Write7BitEncodedInt32(FoundationId);
			writer.Write(CardId);
		}

		public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
		{
			base.Load(registry, reader);
			ushort version = reader.ReadVersion(cVersion);
			if(version >= 1)
			{
				FoundationId = reader.Read7BitEncodedInt32();
				CardId = reader.Read<ProtoId>(default(ProtoId));
			}
		}

		#endregion
	}
}
