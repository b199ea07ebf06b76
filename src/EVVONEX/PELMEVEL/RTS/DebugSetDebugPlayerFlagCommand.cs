/*
 * A debug builder command that sets one debug player flag on the simulation to a boolean and logs
 * the change as a cheat. The flag is held as its integer index, so it is serialized as a 7-bit
 * encoded int and cast back to the flag enum when the command runs.
 */
using System;
using System.IO;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
	public sealed class DebugSetDebugPlayerFlagCommand : BuilderUserCommand
	{
		const ushort cVersion = 1;

		public int Index;
		public bool Value;
		
		public DebugSetDebugPlayerFlagCommand()
		{
		}

		public DebugSetDebugPlayerFlagCommand(RTSBuilderSim.DebugFlags flag, bool value)
		{
			Index = (int)flag;
			Value = value;
		}

		protected override void BuilderExecute(RTSBuilderSim builderSim)
		{
			// The cheat stat records the value as 1 or 0.
			CheatStat.ForBuilder("SetDebugFlag", ((RTSBuilderSim.DebugFlags) Index).ToString(), Value ? 1 : 0).Log(builderSim);
			builderSim.SetDebugPlayerFlag( (RTSBuilderSim.DebugFlags) Index, Value );
		}

		public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
		{
			base.Save(registry, writer);
			writer.Write(cVersion);
			writer.Write7BitEncodedInt32(Index);
			writer.Write(Value);
		}

		public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
		{
			base.Load(registry, reader);
			ushort version = reader.ReadVersion(cVersion);

			if (version >= 1)
			{
				Index = reader.Read7BitEncodedInt32();
				Value = reader.ReadBoolean();
			}
		}
	}
}
