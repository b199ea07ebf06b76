using System;
using EVVONEX.Anvil;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.UX.RTS;
using Game.Tests.Start;
using Xunit;

namespace Game.Tests.Battle
{
    /// <summary>
    /// The PvP opponent UxManager.GetPvpOpponent finds when the server holds another player's
    /// town: that player's town, as its last command left it, under its id, name and trophies.
    /// </summary>
    [Collection("EngineLoop")]
    public class PvpOpponentTests : IDisposable
    {
        private readonly GameServer.Server mServer = new GameServer.Server();

        public PvpOpponentTests()
        {
            StartTests.ResetTheGame();
            Anvil.ActiveUX = null;
            mServer.Start(0);
        }

        public void Dispose()
        {
            StartTests.ResetTheGame();
            Anvil.ActiveUX = null;
            mServer.Dispose();
        }

        [Fact]
        public void PvpOpponent_IsAnotherPlayersSavedTown()
        {
            // A first player names itself and builds a tower.
            RTSBuilderSim other = StartTests.LoadTheGame(mServer);
            long otherId = Anvil.Session.BFID;
            bool named = false;
            Anvil.Session.SetPlayerName("Hector", () => named = true, null);
            other.DirectlySetResource(RTSResource.trophies, FixedPointNumber.Create(120));
            bool built = false;
            Anvil.UxManager.ProcessBuilderCommand(new BuyBuildingCommand(RTSData.LoadedData.GetProtoObject<ProtoCard>("tower"), new Vec2i16(16, 36)), result => built = result.SimProcessed);
            StartTests.FramesUntil(() => named && built);

            // A new player on another device, past the tutorial, looks for an opponent.
            StartTests.ResetTheGame();
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            Assert.NotEqual(otherId, Anvil.Session.BFID);
            Assert.True(Anvil.UxManager.ProcessBuilderCommand(new CheckForQuestsToActivateCommand()));
            Anvil.UxManager.GetPvpOpponent();
            StartTests.FramesUntil(() => Anvil.ActiveUX is RTSBattleModeUX);

            OpponentBuilderData opponent = Anvil.BattleSim.GeneratedBattle.OpponentData;
            Assert.Equal(otherId, town.PopulatedPVPNode.OpponentBFID);
            Assert.Equal(otherId, opponent.User.BFID);
            Assert.Equal("Hector", opponent.User.Name);
            Assert.Equal(120, opponent.DefenderTrophies);
            Assert.Equal(other.Buildings.Count, opponent.Buildings.Count);
        }
    }
}
