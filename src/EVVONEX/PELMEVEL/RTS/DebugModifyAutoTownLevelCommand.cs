using System.IO;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
	/// <summary>
	/// Shifts the opponent auto-town level by Delta, then snaps it to a level the table has.
	/// </summary>
	public sealed class DebugModifyAutoTownLevelCommand : BuilderUserCommand
	{
		const ushort cVersion = 1;
		
		int Delta = 0;

		public DebugModifyAutoTownLevelCommand()
		{
		}

		public DebugModifyAutoTownLevelCommand(int delta)
		{
			Delta = delta;
		}

		protected override void BuilderExecute(RTSBuilderSim builderSim)
		{
			// Delta may be negative.
			builderSim.AutotownOpponentLevel += Delta;

			// This is to make sure we fix the power level if we're wildly out of range of the existing autotowns
			ProtoAutoTown getLevel = ProtoAutoTown.GetLevel(builderSim.AutotownOpponentLevel);
			
			// Example: at level 5 with Delta 100, the level becomes whatever AutotownOpponentLevel
			// GetLevel(105) reports, not necessarily 105.
			if( getLevel.AutotownOpponentLevel != builderSim.AutotownOpponentLevel )
			{
				// We're off our target but because of the levels vs power thresholds
				builderSim.AutotownOpponentLevel = getLevel.AutotownOpponentLevel;
			}
		}

		public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
		{
			base.Save(registry, writer);
			writer.Write(cVersion);
			writer.Write7BitEncodedInt32(Delta);
		}

		public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
		{
			base.Load(registry, reader);
			ushort version = reader.ReadVersion(cVersion);

			if (version >= 1)
			{
				Delta = reader.Read7BitEncodedInt32();
			}
		}
	}
}
