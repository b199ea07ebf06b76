using System.IO;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
	/// <summary>
	/// Places a building at Location, through a card instance when one exists or can be made.
	/// </summary>
	public sealed class DebugPlaceBuildingCommand : BuilderUserCommand
	{
		const ushort cVersion = 3;
		
		public ProtoId BuildingProtoId = ProtoId.Null;
		public FVector2 Location;
		public ProtoId CardId;
		public bool UseRawProto = false;

		public DebugPlaceBuildingCommand()
		{

		}

		public DebugPlaceBuildingCommand(ProtoId buildingProtoId, FVector2 location, ProtoId cardId, bool useRawProto = false)
		{
			BuildingProtoId = buildingProtoId;
			Location = location;
			CardId = cardId;
			UseRawProto = useRawProto;
		}

		protected override void BuilderExecute(RTSBuilderSim builderSim)
		{
			// Asserts and returns when the proto is missing or not a building.
			if (BuildingProtoId.IsNull || !(BuildingProtoId.Proto is ProtoBuilding))
			{
				BFDebug.Assert("BuildingProtoId.IsNull || !(BuildingProtoId.Proto is ProtoBuilding)");
				return;
			}
			
			ProtoBuilding proto = BuildingProtoId.Proto as ProtoBuilding;
			CheatStat.ForBuilder("PlaceBuilding", BuildingProtoId.Name, 0d).Log(builderSim);
			// A CardId that does not resolve falls back to building a card from the proto's
			// AssociatedProtoCard.
			RTSCardInstanceData card = builderSim.CardManager.GetInstance(CardId);

			if (card == null)
			{
				// Get the card for the building, we need a card instance
				ProtoCard cardProto = proto.AssociatedProtoCard;

				if (cardProto != null)
				{
					// NOTE: this is a dirty hack because of how card instance data is cleaned up...
					card = new RTSCardInstanceData(cardProto.Id);
					// UseRawProto keeps the proto's own star count; otherwise the card starts at 1
					// star.
					card.SetStar(UseRawProto ? proto.Stars : 1, builderSim);

					// Added to the card manager first, since placement looks the card up by its
					// ID.
					builderSim.CardManager.AddCardInstance(card);
				}
			}
			
			// Buildings without any associated card are placed through FillBuilding with a level-1
			// reference.
			if (card != null)
				builderSim.PlaceBuildingCard(card.CardId, true, Location);
			else
				// essentially throws the building in as a "free" building
				builderSim.FillBuilding(new RuntimeCardReference(BuildingProtoId, 1), Location, true);
		}

		public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
		{
			base.Save(registry, writer);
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
			
			// Version 2 has no fields of its own; the read order still has to match Save.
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
