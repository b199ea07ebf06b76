using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using EVVONEX.Anvil;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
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
        private readonly List<string> mPrefabFiles = new List<string>();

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
            mPrefabFiles.ForEach(File.Delete);
        }

        /// <summary>
        /// The prefab at the path (a blank placeholder file beside the tests) holding T, each of
        /// T's own object fields set to a child of the field's type, as the prefab's children would be.
        /// </summary>
        private T PrefabOf<T>(string path) where T : Component
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".prefab");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, string.Empty);
            mPrefabFiles.Add(file);
            GameObject prefab = Resources.Load<GameObject>(path);
            T component = prefab.GetComponent<T>();
            if (component != null)
            {
                return component;
            }
            component = prefab.AddComponent<T>();
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => f.DeclaringType == typeof(T)))
            {
                if (field.FieldType == typeof(GameObject) || (typeof(Component).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract))
                {
                    GameObject child = new GameObject(field.Name);
                    child.transform.SetParent(prefab.transform, false);
                    field.SetValue(component, field.FieldType == typeof(GameObject) ? (object)child : child.GetComponent(field.FieldType) ?? child.AddComponent(field.FieldType));
                }
            }
            return component;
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
        public void ChestReward_TheWonChestsCards_DealtFlippedAndAdded()
        {
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            RTSBuildModeUX mode = Assert.IsType<RTSBuildModeUX>(Anvil.ActiveUX);
            BattleResultsTests.WinCampaignBattle(town);
            Anvil.UxManager.ReturnToBuilderAfterBattle();
            RewardChest won = town.mRewardChestManager.RewardChestSlots[town.LastProtoChestRewarded];
            // What the prefabs would give: the town's overlay (held inactive, as the stand-in can't
            // run the whole HUD), the reward screen, the chest and the card.
            GameObject overlay = new GameObject("BuilderOverlay");
            overlay.SetActive(false);
            mode.SetOverlayDialog(overlay.AddComponent<BuilderOverlay>());
            PrefabOf<ChestRewardDialog>("UI/Dialogs/" + nameof(ChestRewardDialog)).CardPath = "UI/Cards/" + nameof(PlayableCard3D);
            PrefabOf<PlayableCard3D>("UI/Cards/" + nameof(PlayableCard3D));
            PrefabOf<Animator>(won.Chest.Chest3DPrefabName);
            int logged = EngineLoop.Log.Count;

            // As ChestObtainedDialog opens it for a card pack (the same setup data).
            UIManager.Instance.PushDialog<ChestRewardDialog>(new ChestRewardDialog.SetupData
            {
                NewRewards = won.Rewards,
                CurRewards = won.Rewards,
                Chest = won.Chest
            });
            ChestRewardDialog dialog = null;
            StartTests.FramesUntil(() => (dialog = UIManager.Instance.GetTopDialog<ChestRewardDialog>()) != null && dialog.DoNotContinue && !dialog.CardsDealing);
            Assert.Equal("New Cards!", dialog.ContinueText.text);
            List<PlayableCard3D> cards = dialog.ActiveCards.Select(card => card.GetComponent<PlayableCard3D>()).ToList();
            Assert.Equal(won.Rewards.Where(item => item.Type == ProtoRandomItem.ItemType.card).Select(item => item.ProtoId).Distinct().Count(), cards.Count);

            // A tap flips the cards; once all are face up, the next adds them to the collection.
            dialog.ClickRewardsPanel();
            StartTests.FramesUntil(() => !dialog.DoNotContinue);
            Assert.All(cards, card => Assert.True(card.Revealed));
            Assert.Equal("Tap to continue", dialog.ContinueText.text);
            dialog.ClickRewardsPanel();
            StartTests.FramesUntil(() => !UIManager.Instance.IsDialogOnStack<ChestRewardDialog>());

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
