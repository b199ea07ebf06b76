using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A recorded simulation: the film of commands a sim ran, and (in the subclasses) the state it
    /// started from. Recording stops into it; playback queues the film's commands into a sim
    /// restored to that start, and detaching takes back the ones that have not run.
    /// </summary>
    public abstract partial class SimulationReplay : IRegisteredSerializable
    {
        private const ushort cVersion = 1;

        /// <summary>
        /// The sim the film is being played into, or null.
        /// </summary>
        private RTSSimulation mPlaybackSim;

        protected SimulationReplay()
        {
        }

        protected SimulationReplay(SimulationFilm film)
        {
            Film = film;
        }

        /// <summary>
        /// The copy gets its own film holding the same commands, so playing one does not touch
        /// the other's list.
        /// </summary>
        protected SimulationReplay(SimulationReplay src)
        {
            if (src.Film != null)
            {
                Film = new SimulationFilm();
                Film.StartTime = src.Film.StartTime;
                Film.Commands.AddRange(src.Film.Commands);
            }
        }

        public SimulationFilm Film { get; private set; }

        public abstract SimulationReplay Clone();

        public virtual bool IsValidForPlayback
        {
            get { return Film != null; }
        }

        /// <summary>
        /// Ends the recording: the sim stops adding commands to the film.
        /// </summary>
        public void StopRecording(RTSSimulation sim)
        {
            if (sim == null)
            {
                BFDebug.Assert("sim != null");
                return;
            }

            OnStopRecording(sim);
        }

        /// <summary>
        /// Queues every command of the film into the sim, each at the time it ran when recorded.
        /// </summary>
        public bool AttachToPlayback(RTSSimulation sim)
        {
            if (sim == null || !IsValidForPlayback)
            {
                return false;
            }

            if (mPlaybackSim != null)
            {
                DetachFromPlayback(mPlaybackSim);
            }

            mPlaybackSim = sim;
            for (int i = 0; i < Film.Commands.Count; i++)
            {
                sim.QueueCommand(Film.Commands[i]);
            }

            return true;
        }

        /// <summary>
        /// Ends the playback into the sim; nothing happens for a sim the replay does not play
        /// into.
        /// </summary>
        public void DetachFromPlayback(RTSSimulation sim)
        {
            if (sim == null || sim != mPlaybackSim)
            {
                return;
            }

            OnDetachFromPlayback(sim);
            mPlaybackSim = null;
        }

        /// <summary>
        /// Detaches the film from the sim when it is still the one being recorded into.
        /// </summary>
        protected virtual void OnStopRecording(RTSSimulation sim)
        {
            if (sim.FilmRecording == Film)
            {
                sim.SetFilmRecording(null);
            }
        }

        /// <summary>
        /// Takes the film's commands that have not run yet out of the sim's queue.
        /// </summary>
        protected virtual void OnDetachFromPlayback(RTSSimulation sim)
        {
            var pending = new HashSet<RTSSimCommand>(Film.Commands);
            var node = sim.Commands.First;
            while (node != null)
            {
                var next = node.Next;
                if (pending.Contains(node.Value))
                {
                    sim.Commands.Remove(node);
                }
                node = next;
            }
        }

        public virtual void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            writer.Write(cVersion);
            registry.Write(writer, Film);
        }

        public virtual void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            reader.ReadVersion(cVersion);
            Film = registry.Read<SimulationFilm>(reader);
        }
    }
}
