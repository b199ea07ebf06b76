using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// What a simulation ran while it was being recorded: its commands, in the order they ran,
    /// from StartTime on. A replay plays them back into a simulation restored to that start.
    /// </summary>
    public sealed class SimulationFilm : IRegisteredSerializable
    {
        private const ushort cVersion = 1;

        public DateTime StartTime;

        public List<RTSSimCommand> Commands = new List<RTSSimCommand>();

        public void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            writer.Write(cVersion);
            writer.Write(StartTime);
            writer.WriteCount(Commands.Count);
            for (int i = 0; i < Commands.Count; i++)
            {
                registry.Write(writer, Commands[i]);
            }
        }

        public void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            ushort version = reader.ReadVersion(cVersion);
            Commands.Clear();
            if (version >= 1)
            {
                StartTime = reader.ReadDateTime();
                int count = reader.ReadCount();
                for (int i = 0; i < count; i++)
                {
                    Commands.Add(registry.Read<RTSSimCommand>(reader));
                }
            }
        }
    }
}
