using System.IO;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Base of the commands a battle runs at their game time; the battle sim dispatches on Type
    /// (an RTSBattleSim.SimCommand). Saved in replays.
    /// </summary>
    public abstract class BattleSimCommand : RTSSimCommand
    {
        private const ushort cVersion = 1;

        protected BattleSimCommand()
            : base()
        {
        }

        /// <summary>
        /// Hands the command to the battle sim, which runs it by its Type.
        /// </summary>
        public override void OnProcess(RTSSimulation sim)
        {
            RTSBattleSim battleSim = sim as RTSBattleSim;
            if (battleSim == null)
            {
                BFDebug.Assert("{0} needs a battle sim", GetType().Name);
                return;
            }

            battleSim.ProcessBattleCommand(this);
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);
            writer.Write(cVersion);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);
            reader.ReadVersion(cVersion);
        }
    }
}
