using System;
using System.IO;
using System.Linq;
using EVVONEX.Anvil;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.UX.RTS;
using Game.Tests.Battle;
using Game.Tests.Start;
using UnityEngine;
using Xunit;

namespace Game.Tests.UI
{
    /// <summary>
    /// What the screens read from the data file and the screens' manager, as the game runs them.
    /// </summary>
    [Collection("EngineLoop")]
    public class ScreenDataTests : IDisposable
    {
        private readonly GameServer.Server mServer = new GameServer.Server();

        public ScreenDataTests()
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

        /// <summary>A dialog made by hand, its prefab being a blank one with a canvas and the dialog.</summary>
        public class HandMadeDialog : DialogBase
        {
        }

        [Fact]
        public void Battle_ADamagedBuildingsView_TakesItsDamageEffectsFromTheData()
        {
            RTSBuilderSim sim = StartTests.LoadTheGame(mServer);
            BattleJobsTests.StartCampaignBattle(sim, 42, null);
            Anvil.UxManager.StartBattle(sim.GeneratedBattle, false);
            RTSBattleModeUX battle = Assert.IsType<RTSBattleModeUX>(Anvil.ActiveUX);
            // The battle overlay shows the terrain (its prefab can't be had here).
            battle.TerrainVisual.gameObject.SetActive(true);
            int logged = EngineLoop.Log.Count;

            battle.SetSelectedCard(0, false);
            RTSBattleObjectUX damaged = null;
            for (int frame = 0; frame < 5000 && damaged == null; frame++)
            {
                if (battle.mBattleSim.AttackingArmy.CanPayAbilityCost(0) && battle.mBattleSim.Commands.Count == 0)
                {
                    battle.CastSelectedCard(new Vec2i16(20, 2));
                }
                EngineLoop.Step(1f / 30f);
                damaged = battle.SimIDToUnityMap.Values.OfType<RTSBattleObjectUX>().FirstOrDefault(ux => ux.IsBuilding && ux.DamageStage > 0);
            }

            Assert.NotNull(damaged);
            Assert.DoesNotContain(EngineLoop.Log.Skip(logged), line => line.Contains("Exception"));
        }

        [Fact]
        public void UIManager_AfterAMiddleDialogCloses_ThePushedDialogGoesAboveTheTop()
        {
            string prefabFile = Path.Combine(AppContext.BaseDirectory, "Resources", "UI", "Dialogs", nameof(HandMadeDialog) + ".prefab");
            Directory.CreateDirectory(Path.GetDirectoryName(prefabFile));
            File.WriteAllText(prefabFile, string.Empty);
            try
            {
                GameObject prefab = Resources.Load<GameObject>("UI/Dialogs/" + nameof(HandMadeDialog));
                if (prefab.GetComponent<HandMadeDialog>() == null)
                {
                    prefab.AddComponent<Canvas>();
                    prefab.AddComponent<HandMadeDialog>();
                }
                UIManager ui = new GameObject("UIManager").AddComponent<UIManager>();
                for (int i = 0; i < 3; i++)
                {
                    ui.PushDialog<HandMadeDialog>();
                }
                StartTests.FramesUntil(() => ui.DialogStack.All(info => info.dialog != null && info.dialog.IsShowing));

                ui.CloseDialog(ui.DialogStack[1].dialog);
                ui.PushDialog<HandMadeDialog>();
                StartTests.FramesUntil(() => ui.DialogStack.All(info => info.dialog != null && info.dialog.IsShowing));

                int[] zOrders = ui.DialogStack.Select(info => info.dialog.GetComponent<Canvas>().sortingOrder).ToArray();
                Assert.Equal(new[] { 0, 1, 2 }, zOrders);
            }
            finally
            {
                File.Delete(prefabFile);
            }
        }
    }
}
