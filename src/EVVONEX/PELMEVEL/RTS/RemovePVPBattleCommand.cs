/*
 * Builder command with no data of its own: Save writes the base command data and then the version
 * number, and Load reads them back in the same order.
 */
using System.IO;

using EVVONEX.Core;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
	public sealed class RemovePVPBattleCommand : BuilderUserCommand
	{
		private const ushort cVersion = 1;
		
		public RemovePVPBattleCommand()
		{
		}
		
		protected override void BuilderExecute(RTSBuilderSim builderSim)
		{
		}
		
		public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
		{
			base.Save(registry, writer);
			writer.Write(cVersion);
		}
		
		public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
		{
			base.Load(registry, reader);
			SerializationExtensions.ReadVersion(reader, cVersion);
		}
	}
}
