<<<<<<< HEAD
using System;
=======
>>>>>>> data2
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
<<<<<<< HEAD
    /// A recorded simulation: the film of commands, with what a subclass keeps of the starting
    /// state, to be played back later.
    /// </summary>
    public abstract class SimulationReplay : IRegisteredSerializable
    {
        private const ushort cVersion = 1;

=======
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

>>>>>>> data2
        protected SimulationReplay()
        {
        }

        protected SimulationReplay(SimulationFilm film)
        {
            Film = film;
        }

<<<<<<< HEAD
        protected SimulationReplay(SimulationReplay src)
        {
            Film = src.Film;
=======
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
>>>>>>> data2
        }

        public SimulationFilm Film { get; private set; }

        public abstract SimulationReplay Clone();

<<<<<<< HEAD
        /// <summary>
        /// A replay plays back only with its film.
        /// </summary>
=======
>>>>>>> data2
        public virtual bool IsValidForPlayback
        {
            get { return Film != null; }
        }

        /// <summary>
<<<<<<< HEAD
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
=======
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
>>>>>>> data2
            {
                return;
            }

<<<<<<< HEAD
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
=======
            OnDetachFromPlayback(sim);
            mPlaybackSim = null;
        }

        /// <summary>
        /// Detaches the film from the sim when it is still the one being recorded into.
>>>>>>> data2
        /// </summary>
        protected virtual void OnStopRecording(RTSSimulation sim)
        {
            if (sim.FilmRecording == Film)
            {
                sim.SetFilmRecording(null);
            }
        }

<<<<<<< HEAD
=======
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

>>>>>>> data2
        public virtual void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            writer.Write(cVersion);
            registry.Write(writer, Film);
        }

        public virtual void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
<<<<<<< HEAD
            ushort version = reader.ReadVersion(cVersion);
            if (version >= 1)
            {
                Film = registry.Read<SimulationFilm>(reader);
            }
=======
            reader.ReadVersion(cVersion);
            Film = registry.Read<SimulationFilm>(reader);
>>>>>>> data2
        }
    }
}
