using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A recorded simulation: the film of commands, with what a subclass keeps of the starting
    /// state, to be played back later.
    /// </summary>
    public abstract class SimulationReplay : IRegisteredSerializable
    {
        private const ushort cVersion = 1;

        protected SimulationReplay()
        {
        }

        protected SimulationReplay(SimulationFilm film)
        {
            Film = film;
        }

        protected SimulationReplay(SimulationReplay src)
        {
            Film = src.Film;
        }

        public SimulationFilm Film { get; private set; }

        public abstract SimulationReplay Clone();

        /// <summary>
        /// A replay plays back only with its film.
        /// </summary>
        public virtual bool IsValidForPlayback
        {
            get { return Film != null; }
        }

        /// <summary>
        /// The key the server keeps a battle's replay under: the defender and the record.
        /// </summary>
        public static string CalculateReplayKey(AttackRecord record)
        {
            return string.Format("{0}_{1}", record.DefenderInfo != null ? record.DefenderInfo.BFID : 0, record.RecordId);
        }

        /// <summary>
        /// Playback ends: the film's commands the sim has queued and not yet run are taken back.
        /// </summary>
        protected virtual void OnDetachFromPlayback(RTSSimulation sim)
        {
            if (Film == null)
            {
                return;
            }

            LinkedListNode<RTSSimCommand> node = sim.Commands.First;
            while (node != null)
            {
                LinkedListNode<RTSSimCommand> next = node.Next;
                if (Film.Commands.Contains(node.Value))
                {
                    sim.Commands.Remove(node);
                }

                node = next;
            }
        }

        /// <summary>
        /// Recording ends: the sim stops adding its commands to this film.
        /// </summary>
        protected virtual void OnStopRecording(RTSSimulation sim)
        {
            if (sim.FilmRecording == Film)
            {
                sim.SetFilmRecording(null);
            }
        }

        public virtual void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            writer.Write(cVersion);
            registry.Write(writer, Film);
        }

        public virtual void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            ushort version = reader.ReadVersion(cVersion);
            if (version >= 1)
            {
                Film = registry.Read<SimulationFilm>(reader);
            }
        }
    }
}
