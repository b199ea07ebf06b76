/*
 * Drives the game's screens against an in-process game server the way the running game opens them:
 * each test loads the game through StartTests, writes empty prefab files under the Resources
 * folder beside the test binaries, fills the loaded prefab's component fields by reflection,
 * pushes or clicks a dialog, and steps frames until a condition holds. The server started in the
 * constructor, the list of written prefab files and the engine log are shared within a test. The
 * log's count is taken after setup and before the action, so only lines logged by the action are
 * searched for "Exception". The order is the same throughout: load the game, prepare prefabs, note
 * the log count, act, then wait and assert.
 */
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
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test gets its own
        /// server, started in the constructor and disposed in Dispose.
        /// </summary>
        private readonly GameServer.Server mServer = new GameServer.Server();
        /// <summary>
        /// Every file PrefabOf writes is recorded here so Dispose can delete it, keeping the files
        /// from outliving the test that made them.
        /// </summary>
        private readonly List<string> mPrefabFiles = new List<string>();

        /// <summary>
        /// Resets the game and clears the active mode before the server starts, so no mode from an
        /// earlier test is still set when the test loads the game.
        /// </summary>
        public ScreenDataTests()
        {
            StartTests.ResetTheGame();
            Anvil.ActiveUX = null;
            mServer.Start(0);
        }

        /// <summary>
        /// Repeats the reset and clearing of the active mode, then stops the server and deletes
        /// each prefab file this test wrote.
        /// </summary>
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
            // Resources.Load takes the path without an extension, so the file must sit at that
            // path plus ".prefab"; for example "UI/Dialogs/AccountDialog" becomes
            // BaseDirectory/Resources/UI/Dialogs/AccountDialog.prefab.
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".prefab");
            // Paths such as "UI/Shop/..." need nested folders; Directory.CreateDirectory does
            // nothing when they already exist.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // The file has no content; writing it again for the same path overwrites it rather
            // than failing.
            File.WriteAllText(file, string.Empty);
            mPrefabFiles.Add(file);
            GameObject prefab = Resources.Load<GameObject>(path);
            // If the loaded object already carries T, it is returned as it is and no field
            // children are added, so T is never added twice and its fields keep the values they
            // already hold.
            T component = prefab.GetComponent<T>();
            if (component != null)
            {
                return component;
            }
            // Otherwise T is added and its fields are filled before any caller reads them, which
            // is why callers can reach into fields such as CardPath or BackgroundPrefab right
            // away.
            component = prefab.AddComponent<T>();
            AddFieldChildren(component);
            return component;
        }

        /// <summary>
        /// Sets each of the component's own object fields to a new child of the field's type, and
        /// its lists to empty ones, as Unity loads a prefab.
        /// </summary>
        internal static void AddFieldChildren(Component component)
        {
            // Only public instance fields declared on the component's exact runtime type are
            // taken; inherited fields (for example those from DialogBase) and non-public ones stay
            // as they are. The fill is one level deep: fields of the created children are not
            // filled, which is why callers call this again on children such as TabController or
            // CostLabel_TMP.
            foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => f.DeclaringType == component.GetType()))
            {
                // Any List<> field gets a new empty list of its own type; this replaces whatever
                // the list held, so items must be added after this call.
                if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                {
                    field.SetValue(component, Activator.CreateInstance(field.FieldType));
                }
                else if (field.FieldType == typeof(GameObject) || (typeof(Component).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract))
                {
                    // GameObject fields and concrete Component fields each get a new child named
                    // after the field; abstract component types, strings, numbers, arrays and
                    // other field types are left untouched.
                    GameObject child = new GameObject(field.Name);
                    // Passing false keeps the child's local position, rotation and scale rather
                    // than preserving its world placement.
                    child.transform.SetParent(component.transform, false);
                    // A GameObject field receives the child itself; a component field takes a
                    // component the child already has before adding one, so a Transform field gets
                    // the child's own transform instead of a second one.
                    field.SetValue(component, field.FieldType == typeof(GameObject) ? (object)child : child.GetComponent(field.FieldType) ?? child.AddComponent(field.FieldType));
                }
            }
        }

        /// <summary>A dialog made by hand, its prefab being a blank one with a canvas and the dialog.</summary>
        public class HandMadeDialog : DialogBase
        {
        }

        [Fact]
        public void Battle_ADamagedBuildingsView_TakesItsDamageEffectsFromTheData()
        {
            // Loads the game, starts a campaign battle through the battle helpers, and asserts
            // that the active mode became the battle mode before using it as that type.
            RTSBuilderSim sim = StartTests.LoadTheGame(mServer);
            BattleJobsTests.StartCampaignBattle(sim, 42, null);
            Anvil.UxManager.StartBattle(sim.GeneratedBattle, false);
            RTSBattleModeUX battle = Assert.IsType<RTSBattleModeUX>(Anvil.ActiveUX);
            // The battle overlay shows the terrain (its prefab can't be had here).
            battle.TerrainVisual.gameObject.SetActive(true);
            // Noted after the battle has started, so startup messages are not part of the
            // exception check below.
            int logged = EngineLoop.Log.Count;

            // Card 0 is selected once up front; each cast below uses this selection.
            battle.SetSelectedCard(0, false);
            RTSBattleObjectUX damaged = null;
            // At most 5000 frames of 1/30 s each, about 167 seconds of game time; the loop ends at
            // the first frame in which a damaged building is found.
            for (int frame = 0; frame < 5000 && damaged == null; frame++)
            {
                // Casts only when the attacking army can pay ability 0's cost and no command is
                // still queued, so at most one cast waits at a time instead of one per frame.
                if (battle.mBattleSim.AttackingArmy.CanPayAbilityCost(0) && battle.mBattleSim.Commands.Count == 0)
                {
                    // Every cast targets the same cell.
                    battle.CastSelectedCard(new Vec2i16(20, 2));
                }
                EngineLoop.Step(1f / 30f);
                // Scans every mapped battle object each frame for a building whose DamageStage has
                // risen above zero.
                damaged = battle.SimIDToUnityMap.Values.OfType<RTSBattleObjectUX>().FirstOrDefault(ux => ux.IsBuilding && ux.DamageStage > 0);
            }

            // Null here means no building took damage within the frame budget.
            Assert.NotNull(damaged);
            // The check is a substring match on each logged line, so an error logged without the
            // word "Exception" does not fail it.
            Assert.DoesNotContain(EngineLoop.Log.Skip(logged), line => line.Contains("Exception"));
        }

        [Fact]
        public void ChestReward_TheWonChestsCards_DealtFlippedAndAdded()
        {
            // The battle is won in the town, then the mode returns to the builder, which is where
            // the chest is read from.
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            RTSBuildModeUX mode = Assert.IsType<RTSBuildModeUX>(Anvil.ActiveUX);
            BattleResultsTests.WinCampaignBattle(town);
            Anvil.UxManager.ReturnToBuilderAfterBattle();
            // The chest is looked up by the slot index LastProtoChestRewarded records for the
            // battle just won.
            RewardChest won = town.mRewardChestManager.RewardChestSlots[town.LastProtoChestRewarded];
            // What the prefabs would give: the town's overlay (held inactive, as the stand-in can't
            // run the whole HUD), the reward screen, the chest and the card.
            GameObject overlay = new GameObject("BuilderOverlay");
            // Because the object is inactive when BuilderOverlay is added, Unity does not run the
            // overlay's Awake until it is activated.
            overlay.SetActive(false);
            mode.SetOverlayDialog(overlay.AddComponent<BuilderOverlay>());
            // CardPath is set on the loaded prefab's component before the dialog is pushed, and it
            // points at the card prefab prepared on the next line.
            PrefabOf<ChestRewardDialog>("UI/Dialogs/" + nameof(ChestRewardDialog)).CardPath = "UI/Cards/" + nameof(PlayableCard3D);
            PrefabOf<PlayableCard3D>("UI/Cards/" + nameof(PlayableCard3D));
            // The chest's 3D prefab name is used directly as the Resources path; it only needs an
            // Animator here.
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
            // The assignment inside the condition captures the dialog once it is on top; the &&
            // short-circuits, so DoNotContinue is never read while the dialog is null. Waiting for
            // DoNotContinue set and CardsDealing cleared means every card has been dealt and the
            // screen waits for a tap.
            StartTests.FramesUntil(() => (dialog = UIManager.Instance.GetTopDialog<ChestRewardDialog>()) != null && dialog.DoNotContinue && !dialog.CardsDealing);
            Assert.Equal("New Cards!", dialog.ContinueText.text);
            List<PlayableCard3D> cards = dialog.ActiveCards.Select(card => card.GetComponent<PlayableCard3D>()).ToList();
            // One card is shown per distinct card ProtoId: rewards holding card A twice and card B
            // once give two cards, not three.
            Assert.Equal(won.Rewards.Where(item => item.Type == ProtoRandomItem.ItemType.card).Select(item => item.ProtoId).Distinct().Count(), cards.Count);

            // A tap flips the cards; once all are face up, the next adds them to the collection.
            dialog.ClickRewardsPanel();
            // DoNotContinue clearing marks the end of the flip; the reveal check and the changed
            // label are read only after it.
            StartTests.FramesUntil(() => !dialog.DoNotContinue);
            Assert.All(cards, card => Assert.True(card.Revealed));
            Assert.Equal("Tap to continue", dialog.ContinueText.text);
            dialog.ClickRewardsPanel();
            // The second tap closes the screen, so the wait ends once the dialog has left the
            // stack.
            StartTests.FramesUntil(() => !UIManager.Instance.IsDialogOnStack<ChestRewardDialog>());

            Assert.DoesNotContain(EngineLoop.Log.Skip(logged), line => line.Contains("Exception"));
        }

        [Fact]
        public void SlotChest_ClaimedFromItsInspectScreen_ItsRevealDealsTheCardsItGrantedThenTheScreenCloses()
        {
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            RTSBuildModeUX mode = Assert.IsType<RTSBuildModeUX>(Anvil.ActiveUX);
            BattleResultsTests.WinCampaignBattle(town);
            Anvil.UxManager.ReturnToBuilderAfterBattle();
            // The slot index is kept because the slot itself is expected to be emptied once the
            // chest is claimed.
            int slot = town.LastProtoChestRewarded;
            RewardChest won = town.mRewardChestManager.RewardChestSlots[slot];
            GameObject overlay = new GameObject("BuilderOverlay");
            overlay.SetActive(false);
            mode.SetOverlayDialog(overlay.AddComponent<BuilderOverlay>());
            PrefabOf<InspectRewardPackDialog>("UI/Dialogs/" + nameof(InspectRewardPackDialog));
            // The reveal prefab's fields were filled by PrefabOf, so BackgroundPrefab and the
            // three widgets exist and can be extended below.
            ChestOpenDialog revealPrefab = PrefabOf<ChestOpenDialog>("UI/Dialogs/" + nameof(ChestOpenDialog));
            revealPrefab.CardPath = "UI/Cards/" + nameof(PlayableCard3D);
            // The background's Animator and the two named children below are added to the
            // GameObject that AddFieldChildren created for BackgroundPrefab.
            revealPrefab.BackgroundPrefab.AddComponent<Animator>();
            new GameObject("ChestContainer").transform.SetParent(revealPrefab.BackgroundPrefab.transform, false);
            new GameObject("DooberSpawnPoint").transform.SetParent(revealPrefab.BackgroundPrefab.transform, false);
            // The camera is made a child of the reveal prefab rather than left at the scene root.
            new GameObject("Camera").AddComponent<Camera>().transform.SetParent(revealPrefab.transform, false);
            // The three resource widgets are themselves components with fields, and the one-level
            // fill left those fields empty, so each is filled here.
            new[] { revealPrefab.GoldWidget, revealPrefab.GemsWidget, revealPrefab.WoodWidget }.ToList().ForEach(AddFieldChildren);
            // The build mode's terrain gets a CameraGroundTransform object before the reveal runs.
            mode.TerrainVisual.CameraGroundTransform = new GameObject("CameraGround");
            PrefabOf<PlayableCard3D>("UI/Cards/" + nameof(PlayableCard3D));
            PrefabOf<Animator>(won.Chest.Chest3DPrefabName);
            // One of its cards is owned at its top star: the copy still adds tokens, which the reveal counts up.
            ProtoId rolledCard = won.Rewards.First(item => item.Type == ProtoRandomItem.ItemType.card).ProtoId;
            // Uses the player's existing instance of the rolled card when there is one, otherwise
            // adds an instance, so the test works whether or not the town starts with that card.
            RTSCardInstanceData topStar = town.CardManager.GetInstance(rolledCard) ?? town.CardManager.AddCardInstance(rolledCard, -1, 1, true);
            topStar.SetStar(topStar.Proto.MaxStars);
            // Expected tokens are the current count plus, for each reward entry of this card, its
            // quantity times the tokens its star grants; for example 5 tokens now and one entry of
            // quantity 2 granting 3 each gives 11.
            int tokensShown = topStar.TokenCount + won.Rewards.Where(item => item.ProtoId == rolledCard).Sum(item => item.ItemQty * item.ProtoAsCard.GetTokensToGrantForLevel(item.Star));
            // It also holds a card the player doesn't own and one the town started with, at one star.
            ProtoCard unowned = new[] { "heal", "freeze", "flare", "tower" }.Select(name => RTSData.LoadedData.GetProtoObject<ProtoCard>(name)).First(card => town.CardManager.GetInstance(card.Id) == null && won.Rewards.All(item => item.ProtoId != card.Id));
            // First throws if every candidate is already in the chest's rewards. This card is also
            // never the rolled card, so the tokens computed above are unaffected by the entries
            // added next.
            ProtoCard started = new[] { "gold_mine", "wood_mill" }.Select(name => RTSData.LoadedData.GetProtoObject<ProtoCard>(name)).First(card => won.Rewards.All(item => item.ProtoId != card.Id));
            // The two extra cards are appended to the chest's own reward list after the token sum,
            // so the reveal deals them along with the rolled ones.
            won.Rewards.AddRange(new[] { unowned, started }.Select(card => new RandomItemResult(card.Id, ProtoRandomItem.ItemType.card, 1, card.Name, 1, false)));
            int logged = EngineLoop.Log.Count;

            // The slot's chest, unlocking, inspected as its slot opens it; its time runs out.
            Assert.True(Anvil.UxManager.ProcessBuilderCommand(new RewardChestStartUnlockCommand(slot)));
            UIManager.Instance.PushDialog<InspectRewardPackDialog>(new InspectRewardPackDialog.SetupState { rewardChest = won, chestSlotIdx = slot });
            InspectRewardPackDialog inspect = null;
            StartTests.FramesUntil(() => (inspect = UIManager.Instance.GetTopDialog<InspectRewardPackDialog>()) != null);
            // Moving the finish time to the town's current time makes the unlock complete on the
            // next update.
            won.UnlockFinishTime = town.Now;
            // The cost display hides once the screen sees the chest unlocked; the click below
            // happens only after that.
            StartTests.FramesUntil(() => !inspect.Cost.gameObject.activeSelf);
            inspect.OnButtonClicked();

            ChestOpenDialog reveal = null;
            StartTests.FramesUntil(() => (reveal = UIManager.Instance.GetTopDialog<ChestOpenDialog>()) != null && reveal.DoNotContinue && !reveal.CardsDealing);
            // Claiming the chest empties its slot by the time the reveal has dealt its cards.
            Assert.Null(town.mRewardChestManager.RewardChestSlots[slot]);
            // The distinct count now includes the two cards added above, each shown once.
            Assert.Equal(won.Rewards.Where(item => item.Type == ProtoRandomItem.ItemType.card).Select(item => item.ProtoId).Distinct().Count(), reveal.ActiveCards.Count);
            // The top-star copy's tokens are already added when dealing finishes, matching the sum
            // computed before the claim.
            Assert.Equal(tokensShown, topStar.TokenCount);
            reveal.ClickRewardsPanel();
            StartTests.FramesUntil(() => !reveal.DoNotContinue);
            // Cards keep tweening after DoNotContinue clears, so the labels are read only once no
            // card's 3D object is still being tweened.
            StartTests.FramesUntil(() => reveal.ActiveCards.All(card => !LeanTween.isTweening(card.GetComponent<PlayableCard3D>().Card3dObject)));
            // "New!" marks the card the player didn't own, all its tokens being this chest's; not the town's own.
            Dictionary<string, PlayableCard3D> shown = reveal.ActiveCards.Select(card => card.GetComponent<PlayableCard3D>()).ToDictionary(card => card.name);
            // The two labels are joined, so the mark may sit in either one.
            Assert.Equal("New!", shown[unowned.Name].RarityNewText.text + shown[unowned.Name].NewText.text);
            Assert.Equal(string.Empty, shown[started.Name].RarityNewText.text + shown[started.Name].NewText.text);
            reveal.ClickRewardsPanel();
            // Closing the reveal also closes the inspect screen beneath it, so the wait is for
            // both to leave the stack.
            StartTests.FramesUntil(() => !UIManager.Instance.IsDialogOnStack<ChestOpenDialog>() && !UIManager.Instance.IsDialogOnStack<InspectRewardPackDialog>());

            Assert.DoesNotContain(EngineLoop.Log.Skip(logged), line => line.Contains("Exception"));
        }

        [Fact]
        public void RankUp_OnABattlesResults_TheLevelUpScreenShowsTheNewRankAndItsRewards()
        {
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            // The XP is set before the battle is won, so the battle's experience carries the
            // player from rank 1 to rank 2, as asserted below.
            town.DebugSetPlayerXP(90);
            BattleResultsTests.WinCampaignBattle(town);
            GameObject overlay = new GameObject("BattleOverlay");
            overlay.SetActive(false);
            // The overlay is set on whatever mode is active after the battle, kept inactive as in
            // the chest tests.
            Anvil.ActiveUX.SetOverlayDialog(overlay.AddComponent<BattleOverlay>());
            GiftItem gift = PrefabOf<GiftItem>("UI/" + nameof(GiftItem));
            // GiftItem's Card is a component whose own fields the one-level fill left empty.
            AddFieldChildren(gift.Card);
            // GiftPreab is the field's name as it stands; it receives the gift row's GameObject.
            PrefabOf<PlayerLevelUpDialog>("UI/Dialogs/" + nameof(PlayerLevelUpDialog)).GiftPreab = gift.gameObject;
            int logged = EngineLoop.Log.Count;

            // As the results screen adds the battle's experience.
            Assert.True(Anvil.UxManager.ProcessBuilderCommand(new ConsumePlayerXPCommand()));
            PlayerLevelUpDialog dialog = null;
            StartTests.FramesUntil(() => (dialog = UIManager.Instance.GetTopDialog<PlayerLevelUpDialog>()) != null);

            Assert.Equal("1", dialog.CurrentLevelLabel.text);
            Assert.Equal("2", dialog.NewLevelLabel.text);
            // rank_up's gems and card.
            Assert.Equal(2, dialog.RewardsPanel.GetComponentsInChildren<GiftItem>().Length);
            Assert.DoesNotContain(EngineLoop.Log.Skip(logged), line => line.Contains("Exception"));
        }

        [Fact]
        public void Shop_ItemsTapped_TheChestOpensItsDetailsAndGoldAsksToBuy()
        {
            StartTests.LoadTheGame(mServer);
            // The shop's row and the detail screen, with the fade's canvas group and the costs' labels.
            ShopItem row = PrefabOf<ShopItem>("UI/Shop/" + nameof(ShopItem));
            // FadeIn's CanvasGroup is added on FadeIn's own object and assigned by hand, since the
            // field fill does not set it.
            row.FadeIn.CanvasGroup = row.FadeIn.gameObject.AddComponent<CanvasGroup>();
            foreach (CostText cost in new[] { row.CostTextField, PrefabOf<ShopItemDetailDialog>("UI/Dialogs/" + nameof(ShopItemDetailDialog)).Cost })
            {
                // The chained assignment puts a single TextMeshProUGUI into both Text and
                // CostType, for the row's cost and for the detail screen's cost alike.
                cost.Text = cost.CostType = cost.gameObject.AddComponent<TMPro.TextMeshProUGUI>();
            }
            int logged = EngineLoop.Log.Count;

            // As the shop screen's rows are set up and tapped: gold asks to confirm the purchase.
            ShopItem gold = UnityEngine.Object.Instantiate(row);
            gold.Setup(RTSData.LoadedData.GetProtoObject<ProtoShopItem>("gold_for_gems"), 0, true);
            gold.OnClick();
            // The confirmation is on the stack right after the click, with no frames stepped.
            Assert.True(UIManager.Instance.IsDialogOnStack<PurchaseConfirmationDialog>());
            // The chest opens its details: its contents, its odds behind the info button.
            ShopItem chest = UnityEngine.Object.Instantiate(row);
            chest.Setup(RTSData.LoadedData.GetProtoObject<ProtoShopItem>("wooden_chest_for_gems"), 1, true);
            // The chest row's click opens the detail screen, which appears on a later frame.
            chest.OnClick();
            ShopItemDetailDialog details = null;
            StartTests.FramesUntil(() => (details = UIManager.Instance.GetTopDialog<ShopItemDetailDialog>()) != null);

            // The detail screen's description list holds two entries for this chest.
            Assert.Equal(2, details.DescriptionScrollPanel.Data.Count);
            Assert.True(details.InfoButton.activeSelf);
            Assert.DoesNotContain(EngineLoop.Log.Skip(logged), line => line.Contains("Exception"));
        }

        [Fact]
        public void AccountDialog_ForcedNameAccepted_WithoutTheTownOverlay_ClosesAndCallsBack()
        {
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            PrefabOf<AccountDialog>("UI/Dialogs/" + nameof(AccountDialog));
            // The town's overlay prefab can't be had here, so no BuilderOverlay is on the stack.
            Assert.False(UIManager.Instance.IsDialogOnStack<BuilderOverlay>());
            bool calledBack = false;

            // forceNameChange together with a callback is the path whose callback is asserted
            // below.
            UIManager.Instance.PushDialog<AccountDialog>(new AccountDialog.SetupState { forceNameChange = true, nameChangeCallback = () => calledBack = true });
            AccountDialog dialog = null;
            StartTests.FramesUntil(() => (dialog = UIManager.Instance.GetTopDialog<AccountDialog>()) != null);
            // Any name works; the wait below looks for this same value on the player.
            dialog.PlayerNameInput.text = "Ann";
            dialog.OnAcceptClicked();
            // The rename goes through the game's command path, so frames are stepped until the
            // player's raw name holds the new value.
            StartTests.FramesUntil(() => town.Player.RawName == "Ann");
            // One more frame runs after the rename lands, before the callback and the stack are
            // checked.
            EngineLoop.Step(1f / 30f);

            Assert.True(calledBack);
            Assert.False(UIManager.Instance.IsDialogOnStack<AccountDialog>());
        }

        [Fact]
        public void ChatWidget_SetUpThenDestroyed_TheOtherListenersStillHearTheTownsEvents()
        {
            StartTests.LoadTheGame(mServer);
            int heard = 0;
            // Counts every UX event raised from here on; the assert below expects exactly one.
            Anvil.ActiveUX.OnUxEvent += e => heard++;
            // As the town's overlay sets up its chat widget, and later goes.
            ChatWidget widget = new GameObject(nameof(ChatWidget)).AddComponent<ChatWidget>();
            // Setup runs on the new widget before it is destroyed, as the town's overlay does.
            widget.Setup();
            UnityEngine.Object.Destroy(widget.gameObject);
            // Unity's Destroy is deferred to the end of the frame, so a frame is stepped for the
            // widget to be gone before the event is raised.
            EngineLoop.Step(1f / 30f);

            Anvil.ActiveUX.RaiseEvent(RTSBaseModeUX.RTSUXEventType.ChatUpdated);
            // The count is 1 because this handler still runs exactly once for the single raised
            // event after the widget is gone.
            Assert.Equal(1, heard);
        }

        [Fact]
        public void BuildMenu_OpenedFromDataOnATab_SelectsThatTabAndListsTheBuildingsThatAreNotHidden()
        {
            StartTests.LoadTheGame(mServer);
            // The build menu with a list per tab, and the button each building's row is made from.
            CodexPlaceBuildingDialogReplacement prefab = PrefabOf<CodexPlaceBuildingDialogReplacement>("UI/Dialogs/" + nameof(CodexPlaceBuildingDialogReplacement));
            // TabController's own fields need the second-level fill.
            AddFieldChildren(prefab.TabController);
            // One container is made per CapTags entry, each with a RectTransform and parented to
            // the prefab.
            for (int i = 0; i < ProtoBuilding.CapTags.Length; i++)
            {
                prefab.Containers.Add(new GameObject("Tab" + i, typeof(RectTransform)).GetComponent<RectTransform>());
                prefab.Containers[i].SetParent(prefab.transform, false);
            }
            BuilderButton button = PrefabOf<BuilderButton>("UI/" + nameof(BuilderButton));
            // The button's CostLabel_TMP is a component whose fields need filling too.
            AddFieldChildren(button.CostLabel_TMP);
            prefab.BuildingButtonPrefab = button.gameObject;
            int logged = EngineLoop.Log.Count;

            // As a data-driven dialog's button opens it on its second tab.
            UIManager.Instance.PushDialog(typeof(CodexPlaceBuildingDialogReplacement), null, "Economy");
            CodexPlaceBuildingDialogReplacement dialog = null;
            StartTests.FramesUntil(() => (dialog = UIManager.Instance.GetTopDialog<CodexPlaceBuildingDialogReplacement>()) != null);

            // The "Economy" tab is expected at index 1.
            Assert.Equal(1, dialog.TabController.CurrentTabIndex);
            // Buttons are gathered from every container, not only the selected tab's;
            // GetComponentsInChildren without its includeInactive argument skips inactive rows.
            List<string> listed = dialog.Containers.SelectMany(list => list.GetComponentsInChildren<BuilderButton>()).Select(row => row.name).ToList();
            Assert.Contains("button_gold_mine", listed);
            Assert.DoesNotContain("button_foundation", listed);
            Assert.DoesNotContain(EngineLoop.Log.Skip(logged), line => line.Contains("Exception"));
        }

        [Fact]
        public void Mail_OneOfTwoDeleted_LeavesOneRow_EachRowKeepsItsSender_AndALaterMailShows()
        {
            // New mail and guild managers, as at a start of the program; another player, who sends
            // the new player a mail beside the welcome mail.
            GuildManagerUX.Instance.Kill();
            // Killing both managers and moving lastPoll to the earliest DateTime makes the mail
            // state begin from nothing, as at the program's start.
            MailManagerUX.Kill();
            MailManagerUX.lastPoll = DateTime.MinValue;
            // The ServerURL preference points the other session at this test's server.
            PlayerPrefs.SetString("ServerURL", mServer.Url);
            EVVONEX.Session.RTSSession other = new EVVONEX.Session.RTSSession();
            other.LogIn(r => { });
            // The other player's session must exist before it can send mail.
            StartTests.FramesUntil(() => other.SessionID != null);
            // Clears every PlayerPrefs key, ServerURL included, before the town loads.
            PlayerPrefs.DeleteAll();
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            bool sent = false;
            other.SendMail(town.BFID, "Hi", "Hello", r => sent = true);
            // The mail is sent before the social dialog opens, so the first list already holds it
            // beside the welcome mail.
            StartTests.FramesUntil(() => sent);
            // The mail tab's list with its rows, the buttons under their panel, the scene's loading screen.
            SocialDialog prefab = PrefabOf<SocialDialog>("UI/Dialogs/" + nameof(SocialDialog));
            prefab.MailScrollPanel.Prefab = PrefabOf<MailItem>("UI/Mail/" + nameof(MailItem)).gameObject;
            // The list's rows are created in the dialog's own mail container.
            prefab.MailScrollPanel.ContentPanel = prefab.MailContainer;
            ((RectTransform)prefab.MailScrollPanel.transform).sizeDelta = new Vector2(200f, 300f);
            AddFieldChildren(prefab.CoverFlow);
            prefab.SingleButton.image = prefab.SingleButton.gameObject.AddComponent<UnityEngine.UI.Image>();
            // The delete button is moved under a new MailButtons object, which is then parented to
            // the dialog, so the button has a panel between it and the dialog.
            prefab.SingleButton.transform.SetParent(new GameObject("MailButtons").transform, false);
            prefab.SingleButton.transform.parent.SetParent(prefab.transform, false);
            UIManager.Instance.LoadingScreen = new GameObject("LoadingScreen").AddComponent<LoadingScreen>();
            // The loading screen is assigned to the UI manager but kept inactive.
            UIManager.Instance.LoadingScreen.gameObject.SetActive(false);
            int logged = EngineLoop.Log.Count;

            // The list set up again while the sender's name is on its way.
            UIManager.Instance.PushDialog<SocialDialog>(new SocialDialog.SetupState { Tab = SocialDialog.Tab.Mail });
            SocialDialog dialog = null;
            // Waits for both rows: the welcome mail and the other player's.
            StartTests.FramesUntil(() => (dialog = UIManager.Instance.GetTopDialog<SocialDialog>()) != null && dialog.MailScrollPanel.GetChildren<MailItem>().Count == 2);
            // Refresh runs while the sender's name is still being fetched, so rows are rebuilt
            // before the name arrives.
            dialog.MailScrollPanel.Refresh();
            // Once the sender is in the user cache, each row is expected to show its own sender.
            StartTests.FramesUntil(() => GuildManagerUX.Instance.UserInfoCache.ContainsKey(other.BFID));
            string[] senders = { "user Player" + other.BFID, "welcome The Gods" };
            // Rows are compared as "type name" strings in sorted order, so the row order on screen
            // does not matter.
            Assert.Equal(senders, dialog.MailScrollPanel.GetChildren<MailItem>().Select(row => row.MyMailMessage.Type + " " + row.Name.text).OrderBy(row => row));

            // The welcome mail opened and deleted.
            MailItem welcome = dialog.MailScrollPanel.GetChildren<MailItem>().Single(row => row.MyMailMessage.IsSystem);
            welcome.ClickOpen();
            // Invoking the button's onClick deletes the opened welcome mail.
            dialog.SingleButton.onClick.Invoke();

            // Take(1) keeps only the user mail's string, so the remaining row must still show the
            // other player's name.
            Assert.Equal(senders.Take(1), dialog.MailScrollPanel.GetChildren<MailItem>().Select(row => row.MyMailMessage.Type + " " + row.Name.text));

            // A mail that arrives afterwards, polled as the town's overlay polls, shows in the open tab.
            other.SendMail(town.BFID, "Again", "Hello", r => sent = false);
            // The send callback sets sent back to false, so this waits for the second mail's send
            // to finish.
            StartTests.FramesUntil(() => !sent);
            MailManagerUX.lastPoll = DateTime.MinValue;
            // lastPoll is reset again so the direct Update call polls, picking up the new mail.
            MailManagerUX.Update();
            // Two rows again: the remaining user mail and the new one.
            StartTests.FramesUntil(() => dialog.MailScrollPanel.GetChildren<MailItem>().Count == 2);
            Assert.DoesNotContain(EngineLoop.Log.Skip(logged), line => line.Contains("Exception"));
        }

        [Fact]
        public void Mail_AnUnreadMailsRow_ShowsTheUnreadIcon_AndAMailWhoseGiftDoesNotRead_IsPutAside()
        {
            GuildManagerUX.Instance.Kill();
            MailManagerUX.Kill();
            MailManagerUX.lastPoll = DateTime.MinValue;
            PlayerPrefs.SetString("ServerURL", mServer.Url);
            EVVONEX.Session.RTSSession other = new EVVONEX.Session.RTSSession();
            other.LogIn(r => { });
            StartTests.FramesUntil(() => other.SessionID != null);
            PlayerPrefs.DeleteAll();
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            bool sent = false;
            other.SendMail(town.BFID, "Hi", "Hello", r => sent = true);
            StartTests.FramesUntil(() => sent);
            SocialDialog prefab = PrefabOf<SocialDialog>("UI/Dialogs/" + nameof(SocialDialog));
            MailItem rowPrefab = PrefabOf<MailItem>("UI/Mail/" + nameof(MailItem));
            // Two separate Sprite objects let Assert.Same tell which one the row displays.
            rowPrefab.ReadMail = new Sprite();
            rowPrefab.UnreadMail = new Sprite();
            prefab.MailScrollPanel.Prefab = rowPrefab.gameObject;
            prefab.MailScrollPanel.ContentPanel = prefab.MailContainer;
            ((RectTransform)prefab.MailScrollPanel.transform).sizeDelta = new Vector2(200f, 300f);
            AddFieldChildren(prefab.CoverFlow);
            prefab.SingleButton.image = prefab.SingleButton.gameObject.AddComponent<UnityEngine.UI.Image>();
            prefab.SingleButton.transform.SetParent(new GameObject("MailButtons").transform, false);
            prefab.SingleButton.transform.parent.SetParent(prefab.transform, false);
            UIManager.Instance.LoadingScreen = new GameObject("LoadingScreen").AddComponent<LoadingScreen>();
            UIManager.Instance.LoadingScreen.gameObject.SetActive(false);

            // The welcome mail and the other player's; the tab opens one of them, the other stays unread.
            UIManager.Instance.PushDialog<SocialDialog>(new SocialDialog.SetupState { Tab = SocialDialog.Tab.Mail });
            SocialDialog dialog = null;
            StartTests.FramesUntil(() => (dialog = UIManager.Instance.GetTopDialog<SocialDialog>()) != null && dialog.MailScrollPanel.GetChildren<MailItem>().Count == 2);
            // Single throws unless exactly one of the two rows is unread.
            MailItem unread = dialog.MailScrollPanel.GetChildren<MailItem>().Single(row => !row.MyMailMessage.Read);

            Assert.Same(unread.UnreadMail, unread.OpenMailImage.sprite);

            // A mail whose gift doesn't read is put aside: the panel is cleared and a message shown.
            dialog.OnMailClickOpen(new MailMessage { Id = "7", Type = "gift", UserName = "Friend", GiftPayload = new Dictionary<string, object> { { "payload", "broken" } } });
            // A gift payload that does not read leaves no current mail message selected.
            Assert.Null(dialog.CurrentMailMessage);
        }

        [Fact]
        public void InspectCard_TheTownsTemple_OffersTheTemplesUpgrade()
        {
            RTSBuilderSim town = StartTests.LoadTheGame(mServer);
            // The inspect screen with its cards, its god power and a cost row for one and for two costs.
            InspectCardDialog prefab = PrefabOf<InspectCardDialog>("UI/Dialogs/" + nameof(InspectCardDialog));
            // AddComponent returns the new UnitInfoStatObject, so it goes straight into the list
            // of components whose fields are filled.
            new Component[] { prefab.Card, prefab.SelectedCard, prefab.GodPower, prefab.HealthStatObject, prefab.GodStatsObject.AddComponent<UnitInfoStatObject>(), prefab.GodPowerStatsObject.AddComponent<UnitInfoStatObject>() }.ToList().ForEach(AddFieldChildren);
            // Two cost rows are built: the first with one amount and icon, the second with two.
            for (int costs = 1; costs <= 2; costs++)
            {
                UpgradeButtonSetup row = new GameObject("Costs" + costs).AddComponent<UpgradeButtonSetup>();
                // Fields are filled before the loop below because AddFieldChildren replaces each
                // list with an empty one; entries added before it would be lost.
                AddFieldChildren(row);
                for (int i = 0; i < costs; i++)
                {
                    row.ResourceAmount.Add(new GameObject("Amount").AddComponent<TMPro.TextMeshProUGUI>());
                    row.ResourceIcon.Add(new GameObject("Icon").AddComponent<UnityEngine.UI.Image>());
                }
                row.transform.SetParent(prefab.transform, false);
                prefab.GodUpgradeStats.Add(row);
            }
            // The temple is the card instance tied to the headquarters' associated card.
            RTSCardInstanceData temple = town.CardManager.GetInstance(town.GetHeadquarters().AssociatedCard);
            int logged = EngineLoop.Log.Count;

            // As the town hall's menu opens it.
            UIManager.Instance.PushDialog<InspectCardDialog>(new InspectCardDialog.SetupState { CardInstance = temple, CardProto = temple.Proto, CardReference = temple.CardReference, StarsFrom = temple.Stars, Upgrading = true });
            InspectCardDialog dialog = null;
            StartTests.FramesUntil(() => (dialog = UIManager.Instance.GetTopDialog<InspectCardDialog>()) != null);

            // With Upgrading set, the god upgrade button is expected to be active.
            Assert.True(dialog.GodUpgradeButton.gameObject.activeSelf);
            Assert.Same(temple, dialog.Card.CardData);
            Assert.DoesNotContain(EngineLoop.Log.Skip(logged), line => line.Contains("Exception"));
        }

        [Fact]
        public void TemplateButtons_EachClicked_NameTheirOwnDialogForTheLoadScreen()
        {
            // A fresh UIManager is made here without loading the game.
            UIManager ui = new GameObject("UIManager").AddComponent<UIManager>();
            // Two buttons' actions, built as CyclingImages builds each button's.
            List<Action> first = TemplateDialog.CreateProtoButtonActionsList(new[] { new ProtoDialog.ProtoButtonAction { Type = ProtoDialog.ProtoButtonAction.ProtoButtonActionType.Push, DialogName = "FirstDialog" } });
            // A second list is built after the first and then discarded; the first action must
            // still name its own dialog afterwards.
            TemplateDialog.CreateProtoButtonActionsList(new[] { new ProtoDialog.ProtoButtonAction { Type = ProtoDialog.ProtoButtonAction.ProtoButtonActionType.Push, DialogName = "SecondDialog" } });

            // Runs the first button's only action after the second list exists.
            first[0]();

            Assert.Equal("FirstDialog", ui.DialogNameToPopLoadScreen);
        }

        [Fact]
        public void UIManager_AfterAMiddleDialogCloses_ThePushedDialogGoesAboveTheTop()
        {
            // This test writes its own prefab file instead of using PrefabOf, so it deletes the
            // file itself in the finally block.
            string prefabFile = Path.Combine(AppContext.BaseDirectory, "Resources", "UI", "Dialogs", nameof(HandMadeDialog) + ".prefab");
            Directory.CreateDirectory(Path.GetDirectoryName(prefabFile));
            File.WriteAllText(prefabFile, string.Empty);
            try
            {
                GameObject prefab = Resources.Load<GameObject>("UI/Dialogs/" + nameof(HandMadeDialog));
                // The Canvas and the dialog are added only when the loaded object lacks the
                // dialog, so neither is added twice.
                if (prefab.GetComponent<HandMadeDialog>() == null)
                {
                    prefab.AddComponent<Canvas>();
                    prefab.AddComponent<HandMadeDialog>();
                }
                UIManager ui = new GameObject("UIManager").AddComponent<UIManager>();
                for (int i = 0; i < 3; i++)
                {
                    // Three dialogs are pushed before any frame runs.
                    ui.PushDialog<HandMadeDialog>();
                }
                // Frames are stepped until every stacked dialog exists and is showing.
                StartTests.FramesUntil(() => ui.DialogStack.All(info => info.dialog != null && info.dialog.IsShowing));

                // Closing index 1 removes the middle of the three dialogs.
                ui.CloseDialog(ui.DialogStack[1].dialog);
                ui.PushDialog<HandMadeDialog>();
                StartTests.FramesUntil(() => ui.DialogStack.All(info => info.dialog != null && info.dialog.IsShowing));

                // With the middle closed and one pushed, three dialogs remain; sorting orders are
                // expected to follow stack position from 0, so the new dialog at index 2 gets 2,
                // above the former top at 1.
                int[] zOrders = ui.DialogStack.Select(info => info.dialog.GetComponent<Canvas>().sortingOrder).ToArray();
                Assert.Equal(new[] { 0, 1, 2 }, zOrders);
            }
            finally
            {
                // Runs even when an assert fails, so the file never lingers into later tests.
                File.Delete(prefabFile);
            }
        }
    }
}
