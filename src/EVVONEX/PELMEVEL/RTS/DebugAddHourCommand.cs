/*
 * A debug builder command that moves the simulation's hour debug offset forward by one. Its
 * payload is only a version number.
 */
using System.IO;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
	public sealed class DebugAddHourCommand : BuilderUserCommand
	{
		const ushort cVersion = 1;

		public DebugAddHourCommand()
		{
		}

		protected override void BuilderExecute(RTSBuilderSim builderSim)
		{
			builderSim.DebugHourOffset++;
			// The hour rolls over at 24: an offset of 23 becomes 24, is reset to 0, and the day
			// offset gains one.
			if( builderSim.DebugHourOffset >= 24 )
			{
				builderSim.DebugHourOffset = 0;
				builderSim.DebugCalendarDayOffset++;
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
