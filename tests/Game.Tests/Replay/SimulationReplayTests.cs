using System.IO;
using EVVONEX.PELMEVEL.RTS;
using Game.Tests.Town;
using Xunit;

namespace Game.Tests.Replay
{
    /// <summary>
    /// Replays as the game makes and stores them: the film records the commands the sim runs
    /// until the recording stops, goes to the server and back through the sim's type registry,
    /// and plays back by queueing its commands into a sim.
    /// </summary>
    [Collection("ProtoData")]
    public class SimulationReplayTests
    {
        [Fact]
        public void TownReplay_FilmsTheCommandsUntilStopped_AndSurvivesTheServerRoundTrip()
        {
            RTSBuilderSim sim = TownJobsTests.NewTown();
            BuilderSimReplay replay = BuilderSimReplay.Create(sim);
            RTSBuilderObject mine = TownJobsTests.Find(sim, "gold_mine_1");

            sim.Update(TownJobsTests.T0.AddHours(1));
            Assert.True(sim.ProcessCommand(new CollectResourceCommand(mine.InstanceID)));
            replay.StopRecording(sim);
            sim.Update(TownJobsTests.T0.AddHours(2));
            Assert.True(sim.ProcessCommand(new CollectResourceCommand(mine.InstanceID)));

            Assert.Null(sim.FilmRecording);
            Assert.Single(replay.Film.Commands);

            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            SimSerializationTypeRegistry.Instance.Write<SimulationReplay>(writer, replay);
            writer.Flush();
            stream.Position = 0;
            BuilderSimReplay back = Assert.IsType<BuilderSimReplay>(SimSerializationTypeRegistry.Instance.Read<SimulationReplay>(new BinaryReader(stream)));

            Assert.True(back.IsValidForPlayback);
            Assert.Equal(replay.InitialState, back.InitialState);
            Assert.Equal(TownJobsTests.T0, back.Film.StartTime);
            Assert.IsType<CollectResourceCommand>(Assert.Single(back.Film.Commands));
        }

        [Fact]
        public void Playback_QueuesTheFilm_AndDetachingTakesBackWhatHasNotRun()
        {
            RTSBuilderSim recorded = TownJobsTests.NewTown();
            BuilderSimReplay replay = BuilderSimReplay.Create(recorded);
            recorded.Update(TownJobsTests.T0.AddHours(1));
            Assert.True(recorded.ProcessCommand(new CollectResourceCommand(TownJobsTests.Find(recorded, "gold_mine_1").InstanceID)));
            replay.StopRecording(recorded);

            RTSBuilderSim playback = TownJobsTests.NewTown();
            int queued = playback.Commands.Count;
            Assert.True(replay.AttachToPlayback(playback));
            Assert.Equal(queued + 1, playback.Commands.Count);
            Assert.Contains(replay.Film.Commands[0], playback.Commands);

            replay.DetachFromPlayback(playback);
            Assert.Equal(queued, playback.Commands.Count);
            // A replay without its film never plays.
            Assert.False(new BuilderSimReplay().AttachToPlayback(playback));
        }
    }
}
