/*
 * A debug builder command that moves the simulation's calendar-day debug offset forward by one. It
 * carries no data of its own, so Save writes the base fields and a version number, and Load reads
 * them back.
 */
using System.IO;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
	public sealed class DebugAddCalendarDayCommand : BuilderUserCommand
	{
		const ushort cVersion = 3;

		public DebugAddCalendarDayCommand()
		{
		}

		protected override void BuilderExecute(RTSBuilderSim builderSim)
		{
			builderSim.DebugCalendarDayOffset++;		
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
