/*
 * A debug builder command that adds one instance of each loaded card proto whose level-1 proto is
 * a ProtoUnit. It skips any card the player already has an instance of. It carries no data beyond
 * a version number.
 */
using System.Collections.Generic;
using System.IO;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
	public sealed class DebugUnlockTroopsCommand : BuilderUserCommand
	{
		const ushort cVersion = 1;

		public DebugUnlockTroopsCommand()
		{
		}

		protected override void BuilderExecute(RTSBuilderSim builderSim)
		{
			CheatStat.ForBuilder("UnlockTroops", null, 0d).Log(builderSim);
			
			IList<ProtoBase> cardProtos = RTSData.LoadedData.GetProtoInstances<ProtoCard>();
			for (int i = 0; i < cardProtos.Count; i++)
			{
				// Unlike the other unlock commands, this one filters on existing instances and
				// does not check the Hidden flag.
				if (builderSim.CardManager.GetFirstInstanceofProtoID(cardProtos[i].Id) != null)
					continue;

				if (((ProtoCard)cardProtos[i]).GetProtoForLvl(1) as ProtoUnit != null)		// Is this a troop card
				{
					builderSim.CardManager.AddCardInstance(cardProtos[i].Id, -1, 1, false, false);
				}
			}
		}

		public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
		{
			base.Save(registry, writer);
			writer.Write(cVersion);
		}

		public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
		{
			base.Load(registry, reader);
			ushort version = reader.ReadVersion(cVersion);
		}
	}
}
