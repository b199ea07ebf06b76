/*
 * A debug builder command that grants Count instances of a card proto at a given level to the
 * simulation's card manager and logs the grant as a cheat. Save writes the proto id, the level and
 * Count in a fixed order, and Load reads them back in that same order.
 */
using System.IO;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
	public sealed class DebugAddCardCommand : BuilderUserCommand
	{
		const ushort cVersion = 3;
		
		public ProtoId CardProtoId = ProtoId.Null;
		public int Level;
		public int Count;

		public DebugAddCardCommand()
		{
		}

		/// <summary>
		/// Both Level and Count default to -1 here, while the three-argument constructor defaults
		/// count to 1.
		/// </summary>
		public DebugAddCardCommand(ProtoId proto)
			: this(proto, -1, -1)
		{
		}

		public DebugAddCardCommand(ProtoId proto, int level, int count = 1)
		{
			CardProtoId = proto;
			Level = level;
			Count = count;
		}

		protected override void BuilderExecute(RTSBuilderSim builderSim)
		{
			CheatStat.ForBuilder("AddCard", CardProtoId.Name, Count).Log(builderSim);
			
			builderSim.CardManager.AddCardInstance(CardProtoId, Level, Count, false, true);
		}

		public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
		{
			base.Save(registry, writer);
			writer.Write(cVersion);
			writer.Write<ProtoId>(CardProtoId);
			writer.Write(Level);
			writer.Write7BitEncodedInt32(Count);
		}

		public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
		{
			base.Load(registry, reader);
			ushort version = reader.ReadVersion(cVersion);

			if (version >= 1)
			{
				CardProtoId = reader.Read<ProtoId>();
				// Streams older than version 3 hold an extra int32 between the proto id and the
				// level. Reading and discarding it keeps the later reads aligned.
				if (version < 3)
					reader.ReadInt32();		// used to be usage override
				Level = reader.ReadInt32();
				Count = reader.Read7BitEncodedInt32();
			}
		}
	}
}
