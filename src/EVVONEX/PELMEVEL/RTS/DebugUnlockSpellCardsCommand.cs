/*
 * A debug builder command that adds one instance of every loaded card proto with tag bit 2 set and
 * tag bit 1 clear. Within tag bit 2 this is the complement of the battle-card unlock. Hidden cards
 * are skipped unless ShowHidden is true.
 */
using System.Collections.Generic;
using System.IO;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
	public sealed class DebugUnlockSpellCardsCommand : BuilderUserCommand
	{
		public bool ShowHidden;

		public DebugUnlockSpellCardsCommand()
		{
		}

		public DebugUnlockSpellCardsCommand(bool showHidden)
		{
			ShowHidden = showHidden;
		}

		protected override void BuilderExecute(RTSBuilderSim builderSim)
		{
			CheatStat.ForBuilder("UnlockTroops", null, 0d).Log(builderSim);
			
			IList<ProtoBase> cardProtos = RTSData.LoadedData.GetProtoInstances<ProtoCard>();
			for (int i = 0; i < cardProtos.Count; i++)
			{
				if (!ShowHidden && ((ProtoCard) cardProtos[i]).Hidden)	// Hidden cards
					continue;

				if (((ProtoCard) cardProtos[i]).TagBits[2] && !((ProtoCard) cardProtos[i]).TagBits[1])	// Is this a non-battle spell card
				{
					builderSim.CardManager.AddCardInstance(cardProtos[i].Id, -1, 1, false, false);
				}
			}
		}

		public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
		{
			base.Save(registry, writer);
			// ShowHidden is the whole payload, and no version number comes before it, so Load
			// reads exactly one boolean.
			writer.Write(ShowHidden);
		}

		public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
		{
			base.Load(registry, reader);
			ShowHidden = reader.ReadBoolean();
		}
	}
}
