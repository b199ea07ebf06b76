/*
 * Records a builder session for later playback by pairing a SimulationFilm with a base64 snapshot
 * of the simulation's state. Create attaches the film to the sim, stamps its start time and
 * captures the snapshot. Save and Load write and read the base data, then a version, then the
 * snapshot string, and both must keep that order. A replay is playable only when the base checks
 * pass and a snapshot is present.
 */
using System.IO;
using System.Linq;
using EVVONEX.Core;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class BuilderSimReplay : SimulationReplay
    {
        private const ushort cVersion = 0;

        //----------------------------------------------------------------------
        // Construction
        //----------------------------------------------------------------------
        public BuilderSimReplay()
        {
        }
        public BuilderSimReplay(string base64, SimulationFilm film) : base(film)
        {
            // The snapshot is the state playback restores before the filmed commands are replayed
            // from film.StartTime.
            InitialState = base64;
        }
        //----------------------------------------------------------------------
        private BuilderSimReplay(BuilderSimReplay src) : base(src)
        {
            // Strings are immutable, so the clone can share the source's snapshot.
            InitialState = src.InitialState;
        }

        //----------------------------------------------------------------------
        // Properties
        //----------------------------------------------------------------------
        public string InitialState { get; private set; }
        
        //----------------------------------------------------------------------
        public override SimulationReplay Clone()
        {
            return new BuilderSimReplay(this);
        }
        
        //----------------------------------------------------------------------
        public override bool IsValidForPlayback
        {
            get
            {
                if (!base.IsValidForPlayback)
                {
                    return false;
                }

                if (string.IsNullOrEmpty(InitialState))
                {
                    return false;
                }

                return true;
            }
        }

        //----------------------------------------------------------------------
        // Save/Load 
        //----------------------------------------------------------------------
        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);
            writer.Write(cVersion);
            writer.Write(InitialState);
        }
        //----------------------------------------------------------------------
        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);
            // ReadVersion is given cVersion so the stored version can be checked against the
            // current format before InitialState is read.
            SerializationExtensions.ReadVersion(reader, cVersion);
            InitialState = reader.ReadString();
        }

        //---------------------------------------------------------------------

        public static BuilderSimReplay Create(RTSBuilderSim sim)
        {
            if (sim == null)
            {
                BFDebug.Assert("sim != null");
                return null;
            }

            // Who needs playback of a battle when you can watch the whole base from New Game?
            // Start the recording.
            SimulationFilm film = new SimulationFilm();
            // The film is attached and its StartTime is set to sim.Now before the snapshot is
            // taken, so the recording and the saved state begin at the same simulation time.
            sim.SetFilmRecording(film);
            film.StartTime = sim.Now;

            // Back up the current state to a base64
            string base64 = sim.SerializeToBase64();

            // create the replay
            BuilderSimReplay replay = new BuilderSimReplay(base64, film);
            return replay;
        }
    }
}
