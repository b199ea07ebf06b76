/*
 * A debug builder command that adds one instance of every loaded card proto marked consumable.
 * Hidden cards are skipped unless ShowHidden is true. Only ShowHidden is serialized, with no
 * version number, so Save and Load stay a single boolean after the base data.
 */
using System.Collections.Generic;
using System.IO;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
	public sealed class DebugUnlockConsumableCardsCommand : BuilderUserCommand
	{
		public bool ShowHidden;

		public DebugUnlockConsumableCardsCommand()
		{
		}

		public DebugUnlockConsumableCardsCommand(bool showHidden)
		{
			ShowHidden = showHidden;
		}

		protected override void BuilderExecute(RTSBuilderSim builderSim)
		{
			CheatStat.ForBuilder("UnlockTroops", null, 0d).Log(builderSim);
			
			// The list holds ProtoBase entries, and each is cast to ProtoCard before its flags are
			// read.
			IList<ProtoBase> cardProtos = RTSData.LoadedData.GetProtoInstances<ProtoCard>();
			for (int i = 0; i < cardProtos.Count; i++)
			{
				if (!ShowHidden && ((ProtoCard) cardProtos[i]).Hidden)	// Hidden cards
					continue;

				if (((ProtoCard) cardProtos[i]).IsConsumable)	// Consumable cards
				{
					builderSim.CardManager.AddCardInstance(cardProtos[i].Id, -1, 1, false, false);
				}
			}
		}

		public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
		{
			base.Save(registry, writer);
			writer.Write(ShowHidden);
		}

		public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
		{
			base.Load(registry, reader);
			ShowHidden = reader.ReadBoolean();
		}
	}
}
