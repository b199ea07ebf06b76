/*
 * A debug builder command that adds one instance of every loaded card proto with tag bit 0 set. It
 * skips cards that are not grantable and, unless ShowHidden is true, cards that are hidden. Only
 * ShowHidden is serialized, with no version number ahead of it.
 */
using System.Collections.Generic;
using System.IO;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
	public sealed class DebugUnlockBuildingCardsCommand : BuilderUserCommand
	{
		public bool ShowHidden;

		public DebugUnlockBuildingCardsCommand()
		{
		}

		public DebugUnlockBuildingCardsCommand(bool showHidden)
		{
			ShowHidden = showHidden;
		}

		protected override void BuilderExecute(RTSBuilderSim builderSim)
		{
			CheatStat.ForBuilder("UnlockTroops", null, 0d).Log(builderSim);
			
			IList<ProtoBase> cardProtos = RTSData.LoadedData.GetProtoInstances<ProtoCard>();
			for (int i = 0; i < cardProtos.Count; i++)
			{
				// && binds tighter than ||, so a non-grantable card is skipped even when
				// ShowHidden is true.
				if (!ShowHidden && ((ProtoCard) cardProtos[i]).Hidden || (!cardProtos[i].Grantable))	// Hidden cards
					continue;

				if (((ProtoCard) cardProtos[i]).TagBits[0])	// Is this a building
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
