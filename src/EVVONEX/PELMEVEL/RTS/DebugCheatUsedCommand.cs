/*
 * Records the use of a debug cheat in the sim by way of a CheatStat carried in the command. There
 * is no requirement override here; execution asks the cheat to log itself against the sim. The
 * cheat is written after the version and loaded back for version 1 and later.
 */
using System.IO;
using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using static EVVONEX.PELMEVEL.RTS.ProtoData.RTSData;
using EVVONEX.PELMEVEL.RTS;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class DebugCheatUsedCommand : BuilderUserCommand
    {
        private const ushort cVersion = 1;

        /// <summary>
        /// Set by the second constructor or by Load; the parameterless constructor leaves it at its
        /// default.
        /// </summary>
        private CheatStat mCheat;

        public DebugCheatUsedCommand()
            : base()
        { }

        public DebugCheatUsedCommand(CheatStat cheat)
        {
            mCheat = cheat;
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            mCheat.Log(builderSim);
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);

            writer.Write(cVersion);

            // Written with the generic writer; Load reads it back by calling the cheat's own Load
            // on the same reader.
            writer.Write<CheatStat>(mCheat);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);

            var version = reader.ReadVersion(cVersion, null);
            if (version >= 1)
            {
                mCheat.Load(reader);
            }
        }
    }
}
