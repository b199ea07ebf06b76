/*
 * A debug builder command that scans every loaded card proto and adds one instance of each card
 * that has both tag bits 2 and 1 set. Hidden cards are skipped unless ShowHidden is true. Save
 * writes ShowHidden with no version number, so Load reads exactly one boolean after the base data.
 */
using System.Collections.Generic;
using System.IO;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
	public sealed class DebugUnlockBattleCardsCommand : BuilderUserCommand
	{
		public bool ShowHidden;

		public DebugUnlockBattleCardsCommand()
		{
		}

		public DebugUnlockBattleCardsCommand(bool showHidden)
		{
			ShowHidden = showHidden;
		}

		protected override void BuilderExecute(RTSBuilderSim builderSim)
		{
			// The cheat is logged under the same name the troop unlock uses.
			CheatStat.ForBuilder("UnlockTroops", null, 0d).Log(builderSim);
			
			IList<ProtoBase> cardProtos = RTSData.LoadedData.GetProtoInstances<ProtoCard>();
			for (int i = 0; i < cardProtos.Count; i++)
			{
				if (!ShowHidden && ((ProtoCard) cardProtos[i]).Hidden)	// Hidden cards
					continue;

				if (((ProtoCard) cardProtos[i]).TagBits[2] && ((ProtoCard) cardProtos[i]).TagBits[1])	// Is this a battle card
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
