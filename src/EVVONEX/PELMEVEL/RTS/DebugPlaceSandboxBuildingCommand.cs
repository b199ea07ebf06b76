/*
 * A debug builder command that places a building for sandbox use and tags it with a unit proto, a
 * unit count and a team. It finds or creates a card instance for the building's proto and places
 * the building through that card, or fills the building in directly when there is no card proto.
 * It then writes the sandbox fields onto the placed object. The requirement check rejects a unit
 * id that is set but whose proto type is not ProtoUnit.
 */
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
	public sealed class DebugPlaceSandboxBuildingCommand : BuilderUserCommand
	{
		const ushort cVersion = 3;
		
		public ProtoId BuildingProtoId = ProtoId.Null;
		public ProtoId UnitProtoId = ProtoId.Null;
		public int UnitCount;
		public FVector2 Location;
		public ProtoId CardId;
		Team UnitTeam;
		public bool UseRawProto = false;

		public DebugPlaceSandboxBuildingCommand()
		{

		}

		public DebugPlaceSandboxBuildingCommand(ProtoId buildingProtoId, ProtoId unitProtoId, Team team, FVector2 location, ProtoId cardId, bool useRawProto = false, int count = 1)
		{
			BuildingProtoId = buildingProtoId;
			Location = location;
			CardId = cardId;
			UseRawProto = useRawProto;
			UnitProtoId = unitProtoId;
			UnitTeam = team;
			UnitCount = count;
		}

		protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
		{
			bool met = true;

			// A null UnitProtoId passes the check, so a building may carry no sandbox unit.
			if (UnitProtoId.IsNotNull && UnitProtoId.ProtoType != typeof (ProtoUnit))
			{
				errors.ConditionallyAdd("Bad UnitProtoId: " + UnitProtoId, true);
				met = false;
			}

			return met;
		}

		protected override void BuilderExecute(RTSBuilderSim builderSim)
		{
			// A missing or non-building proto asserts and returns before anything is logged or
			// placed.
			if (BuildingProtoId.IsNull || !(BuildingProtoId.Proto is ProtoBuilding))
			{
				BFDebug.Assert("BuildingProtoId.IsNull || !(BuildingProtoId.Proto is ProtoBuilding)");
				return;
			}
			
			ProtoBuilding proto = BuildingProtoId.Proto as ProtoBuilding;
			CheatStat.ForBuilder("PlaceBuilding", BuildingProtoId.Name, 0d).Log(builderSim);
			RTSCardInstanceData card = builderSim.CardManager.GetInstance(CardId);

			// When CardId names no existing instance, a new instance of the building's associated
			// card is registered. Its star is the proto's own Stars when UseRawProto is set,
			// otherwise 1.
			if (card == null)
			{
				// Get the card for the building, we need a card instance
				ProtoCard cardProto = proto.AssociatedProtoCard;

				if (cardProto != null)
				{
					// NOTE: this is a dirty hack because of how card instance data is cleaned up...
					card = new RTSCardInstanceData(cardProto.Id);
					card.SetStar(UseRawProto ? proto.Stars : 1, builderSim);

					builderSim.CardManager.AddCardInstance(card);
				}
			}

			RTSBuilderObject setBuilding;
			if (card != null)
				setBuilding = builderSim.PlaceBuildingCard(card.CardId, true, Location);
			else
				// essentially throws the building in as a "free" building
				setBuilding = builderSim.FillBuilding(new RuntimeCardReference(BuildingProtoId, 1), Location, true);

			// Either placement path may return null, and in that case the unit, count and team are
			// not applied.
			if (setBuilding != null)
			{
				setBuilding.SandboxUnitProto = UnitProtoId;
				setBuilding.SandboxUnitCount = UnitCount;
				setBuilding.Team = UnitTeam;
			}
		}

		public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
		{
			base.Save(registry, writer);
			// The write order must match Load: proto id and location first, then UseRawProto and
			// CardId, which Load reads only for version 3 and later.
			writer.Write(cVersion);
			writer.Write<ProtoId>(BuildingProtoId);
			writer.Write<FVector2>(Location);
			writer.Write(UseRawProto);
			writer.Write<ProtoId>(CardId);
		}

		public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
		{
			base.Load(registry, reader);
			ushort version = reader.ReadVersion(cVersion);

			if (version >= 1)
			{
				BuildingProtoId = reader.Read<ProtoId>();
				Location = reader.Read<FVector2>();
			}
			
			if (version >= 2)		// previously we added star level here, but then that was all removed.
			{
			}
			if (version >= 3)	// added card instance ID
			{
				UseRawProto = reader.ReadBoolean();
				CardId = reader.Read<ProtoId>();
			}
		}
	}
}
