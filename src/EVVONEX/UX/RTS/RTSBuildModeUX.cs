using System;
using System.Collections.Generic;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using UnityEngine;
using Object = UnityEngine.Object;

namespace EVVONEX.UX.RTS
{
    /// <summary>
    /// The town view: shows the town's RTSBuilderSim on the terrain with one RTSBuilderObjectUX per
    /// building, follows the sim's events, and holds what the town screens select and edit
    /// (selected building, wall editing, building swap, editor tool, post-attack look).
    /// </summary>
    public class RTSBuildModeUX : RTSBaseModeUX
    {
        /// <summary>
        /// The editor's tool that removes the building tapped instead of selecting it.
        /// </summary>
        private const string cTrashcanTool = "Editor_Trashcan";

        /// <summary>
        /// Set while a screen keeps the town's own music from starting (the world map clears it
        /// when it closes).
        /// </summary>
        public static bool SuppressBuilderMusic;

        public RTSBuilderSim mBuilderSim;

        /// <summary>
        /// The building the player has picked on the map, or a building being placed.
        /// </summary>
        public RTSBuilderObjectUX mSelectedObject;

        /// <summary>
        /// True while the placement screen edits the town's walls.
        /// </summary>
        public bool EditWalls;

        /// <summary>
        /// Prefab of the building name banner the overlay shows over a selected building.
        /// </summary>
        public GameObject BuildingTitleDisplayPrefab;

        /// <summary>
        /// Prefab of an item flying from the map to the HUD when no other is given.
        /// </summary>
        public GameObject ItemDooberPrefab;

        /// <summary>
        /// Prefab of the price label shown over a locked expansion.
        /// </summary>
        public GameObject ExpansionCostIndicatorPrefab;

        /// <summary>
        /// Told true when building swap mode starts and false when it ends.
        /// </summary>
        public event Action<bool> OnSwapStateChanged;

        private readonly List<RTSSimEvent> mSimEventQueue = new List<RTSSimEvent>();
        private readonly Dictionary<int, ExpansionCostIndicator> mExpansionIndicators = new Dictionary<int, ExpansionCostIndicator>();
        private readonly HashSet<int> mRuinedBuildings = new HashSet<int>();
        private readonly HashSet<int> mAmbientHandles = new HashSet<int>();

        private RTSBuilderObjectUX mSwapSource;
        private string mBuildToolName;
        private bool mEditing;
        private bool mEditorMode;
        private bool mCardMode;
        private bool mFoundationsVisible = true;
        private bool mExpansionsDirty;
        private bool mCanPlaceBuilding;
        private AttackRecord mPostAttackRecord;

        /// <summary>
        /// The overlay this mode pushed (its HUD).
        /// </summary>
        public BuilderOverlay BuilderOverlay
        {
            get { return OverlayDialog as BuilderOverlay; }
        }

        /// <summary>
        /// Set when something may have changed which building cards can be placed; the next read
        /// of CanPlaceBuilding counts again.
        /// </summary>
        public bool CanPlaceBuildingDirty { get; set; }

        /// <summary>
        /// True when the player owns a building card not yet placed in the town.
        /// </summary>
        public bool CanPlaceBuilding
        {
            get
            {
                if (CanPlaceBuildingDirty && mBuilderSim != null)
                {
                    mCanPlaceBuilding = mBuilderSim.CardManager.GetCountOfBuildingsAvailableToBuild() > 0;
                    CanPlaceBuildingDirty = false;
                }
                return mCanPlaceBuilding;
            }
        }

        public bool InBuildingSwapMode
        {
            get { return mSwapSource != null; }
        }

        #region Setup

        /// <summary>
        /// The view of the town of this sim: a UX object for every building, the input handler,
        /// and the sim's events from now on.
        /// </summary>
        public RTSBuildModeUX(RTSBuilderSim builderSim, BuilderTerrain terrainVisual)
        {
            mBuilderSim = builderSim;
            mSimulation = builderSim;
            TerrainVisual = terrainVisual;
            InputHandler = new RTSBuildInput(this);
            mBuilderSim.OnSimEvent += QueueSimEvent;

            for (int i = 0; i < mBuilderSim.Buildings.Count; i++)
            {
                CreateObjectUX(mBuilderSim.Buildings[i]);
            }

            CanPlaceBuildingDirty = true;
            mExpansionsDirty = true;
        }

        /// <summary>
        /// Makes the town the active mode: pushes its overlay, lays the road patches and starts
        /// the town's music unless a screen holds it back.
        /// </summary>
        public void Show()
        {
            EVVONEX.Anvil.Anvil.ActiveUX = this;
            UIManager.Instance.PushDialog<BuilderOverlay>(new BuilderOverlay.SetupState { mBaseMode = this });
            GenerateRoadPatches();

            if (!SuppressBuilderMusic)
            {
                StartMusic(MusicState.Builder, false);
            }
        }

        private void QueueSimEvent(RTSSimEvent simEvent)
        {
            mSimEventQueue.Add(simEvent);
        }

        /// <summary>
        /// Stops following the sim and removes every building's UX, expansion label and ambient
        /// spawn.
        /// </summary>
        public void CleanUp()
        {
            mBuilderSim.OnSimEvent -= QueueSimEvent;
            mSimEventQueue.Clear();

            foreach (RTSBaseObjectUX objectUX in SimIDToUnityMap.Values)
            {
                if (objectUX != null)
                {
                    objectUX.CleanUp();
                    Object.Destroy(objectUX.gameObject);
                }
            }
            SimIDToUnityMap.Clear();

            foreach (ExpansionCostIndicator indicator in mExpansionIndicators.Values)
            {
                if (indicator != null)
                {
                    Object.Destroy(indicator.gameObject);
                }
            }
            mExpansionIndicators.Clear();

            if (TerrainVisual != null && TerrainVisual.RoadPatchManager != null)
            {
                TerrainVisual.RoadPatchManager.Clear();
            }
            mAmbientHandles.Clear();

            mSelectedObject = null;
            mSwapSource = null;
        }

        /// <summary>
        /// One frame: handles the sim events raised since the last one, runs the timers, then
        /// redoes the expansion labels if asked.
        /// </summary>
        public void Update()
        {
            if (mSimEventQueue.Count > 0)
            {
                List<RTSSimEvent> simEvents = new List<RTSSimEvent>(mSimEventQueue);
                mSimEventQueue.Clear();
                for (int i = 0; i < simEvents.Count; i++)
                {
                    HandleBuilderSimEvent(simEvents[i]);
                }
            }

            mTimers.Update();

            if (mExpansionsDirty)
            {
                UpdateExpansionsInternal();
            }
        }

        #endregion

        #region Sim events

        /// <summary>
        /// True when the event waits in this frame's queue, to be handled in the next Update.
        /// </summary>
        public bool IsQuestEventInQueue(RTSSimEvent simEvent)
        {
            return mSimEventQueue.Contains(simEvent);
        }

        /// <summary>
        /// Brings the town's view in line with one sim event.
        /// </summary>
        public void HandleBuilderSimEvent(RTSSimEvent simEvent)
        {
            RTSBuilderSimUxEvent uxEvent = simEvent as RTSBuilderSimUxEvent;
            if (uxEvent == null)
            {
                return;
            }

            switch (uxEvent.UxEventType)
            {
                case RTSBuilderEvents.BuilderEvents.Place:
                    {
                        RTSBuilderObjectUX placed = RefreshObjectUX(uxEvent.InstanceID);
                        RTSBuilderSimEvent placeEvent = uxEvent as RTSBuilderSimEvent;
                        if (placed != null && placeEvent != null && placeEvent.mBoolValue)
                        {
                            SetSelectedObject(placed, true);
                        }
                        if (placed != null && placed.SimObject != null && placed.SimObject.IsWall)
                        {
                            UpdateWallPieces();
                        }
                        CanPlaceBuildingDirty = true;
                        mExpansionsDirty = true;
                    }
                    break;

                case RTSBuilderEvents.BuilderEvents.Delete:
                    RemoveObjectUX(uxEvent.InstanceID);
                    CanPlaceBuildingDirty = true;
                    mExpansionsDirty = true;
                    break;

                case RTSBuilderEvents.BuilderEvents.Move:
                case RTSBuilderEvents.BuilderEvents.BuildingRotated:
                    {
                        RTSBuilderObjectUX moved = GetBuildingByInstanceID(uxEvent.InstanceID);
                        if (moved != null && moved.SimObject != null)
                        {
                            moved.SetGridPositionInternal(moved.SimObject.Position.ToVec2i16());
                        }
                    }
                    break;

                case RTSBuilderEvents.BuilderEvents.BuildingUpgradeComplete:
                case RTSBuilderEvents.BuilderEvents.BuildingSocketChange:
                case RTSBuilderEvents.BuilderEvents.CardUpgraded:
                    RefreshObjectUX(uxEvent.InstanceID);
                    CanPlaceBuildingDirty = true;
                    break;

                case RTSBuilderEvents.BuilderEvents.TempleChanged:
                    {
                        RefreshObjectUX(uxEvent.InstanceID);
                        RTSBuilderSimEvent templeEvent = uxEvent as RTSBuilderSimEvent;
                        if (templeEvent != null && templeEvent.Value1 != -1)
                        {
                            RefreshObjectUX(templeEvent.Value1);
                        }
                        CanPlaceBuildingDirty = true;
                    }
                    break;

                case RTSBuilderEvents.BuilderEvents.BuildingSocketSwap:
                    {
                        RTSFoundationSwapSimEvent swapEvent = uxEvent as RTSFoundationSwapSimEvent;
                        if (swapEvent != null)
                        {
                            RefreshObjectUX(swapEvent.BuildingA);
                            RefreshObjectUX(swapEvent.BuildingB);
                        }
                        if (InBuildingSwapMode)
                        {
                            SwapBuildingCancel();
                        }
                    }
                    break;

                case RTSBuilderEvents.BuilderEvents.WallSocketChange:
                    for (int i = 0; i < mBuilderSim.Buildings.Count; i++)
                    {
                        if (mBuilderSim.Buildings[i].IsWall)
                        {
                            RefreshObjectUX(mBuilderSim.Buildings[i].InstanceID);
                        }
                    }
                    UpdateWallPieces();
                    break;

                case RTSBuilderEvents.BuilderEvents.QuestMessage:
                    QuestMessage.HandleQuestMessage(uxEvent as RTSBuilderSimEvent, this);
                    break;

                case RTSBuilderEvents.BuilderEvents.QuestUpdate:
                    // Quest updates are also kept in the sim's uncaught list; once handled here
                    // they are taken out of it.
                    mBuilderSim.UncaughtQuestEvents.Remove(simEvent);
                    if (BuilderOverlay != null)
                    {
                        BuilderOverlay.UpdateQuestPip();
                    }
                    break;

                case RTSBuilderEvents.BuilderEvents.AmbientSpawned:
                case RTSBuilderEvents.BuilderEvents.AmbientExpired:
                    GenerateRoadPatches();
                    break;

                case RTSBuilderEvents.BuilderEvents.ItemGranted:
                case RTSBuilderEvents.BuilderEvents.RewardsEarned:
                case RTSBuilderEvents.BuilderEvents.PandorasBoxItemsGranted:
                    CanPlaceBuildingDirty = true;
                    break;

                case RTSBuilderEvents.BuilderEvents.DefenseChestOpenItems:
                    CanPlaceBuildingDirty = true;
                    ShowChestReveal(uxEvent as RTSDefenseChestOpenItemsGrantedSimEvent);
                    break;

                case RTSBuilderEvents.BuilderEvents.RankUp:
                    {
                        RTSRankUpSimEvent rankUp = uxEvent as RTSRankUpSimEvent;
                        UIManager.Instance.PushDialog<PlayerLevelUpDialog>(new PlayerLevelUpDialog.SetupData
                        {
                            Rewards = rankUp.Rewards,
                            From = rankUp.Value1,
                            To = ((ProtoPlayerRank)rankUp.ProtoId.Proto).Level
                        });
                    }
                    break;
            }
        }

        /// <summary>
        /// A claimed chest's reveal, chosen as the chest popup's Open chooses it: the card-pack
        /// screen for a card pack, else the chest opening.
        /// </summary>
        private static void ShowChestReveal(RTSDefenseChestOpenItemsGrantedSimEvent chestEvent)
        {
            ProtoChest chest = chestEvent.ProtoChestId.Proto as ProtoChest;
            if (!chest.Chest3DPrefabName.Contains("CardPack"))
            {
                UIManager.Instance.PushDialog<ChestOpenDialog>(new ChestOpenDialog.SetupData
                {
                    NewRewards = chestEvent.Rewards,
                    CurRewards = chestEvent.Rewards,
                    Chest = chest,
                    ResourceBefore = chestEvent.ResourcesBefore
                });
            }
            else
            {
                UIManager.Instance.PushDialog<ChestRewardDialog>(new ChestRewardDialog.SetupData
                {
                    NewRewards = chestEvent.Rewards,
                    CurRewards = chestEvent.Rewards,
                    Chest = chest
                });
            }
        }

        /// <summary>
        /// While a battle is shown, the rank-ups (its results screen adds the experience) and
        /// claimed chests raised meanwhile show their screens; the town's other events wait for it.
        /// </summary>
        public void HandleRewardSimEvents()
        {
            Predicate<RTSSimEvent> isReward = simEvent => simEvent is RTSRankUpSimEvent || simEvent is RTSDefenseChestOpenItemsGrantedSimEvent;
            List<RTSSimEvent> rewardEvents = mSimEventQueue.FindAll(isReward);
            mSimEventQueue.RemoveAll(isReward);
            rewardEvents.ForEach(HandleBuilderSimEvent);
        }

        #endregion

        #region Building UX

        public new RTSBuilderObjectUX GetBuildingByInstanceID(int instanceId)
        {
            return GetUxObjectByInstanceID(instanceId) as RTSBuilderObjectUX;
        }

        /// <summary>
        /// Makes the UX of a sim building, under the terrain, and files it by instance id.
        /// </summary>
        private RTSBuilderObjectUX CreateObjectUX(RTSBuilderObject building)
        {
            RTSBuilderObjectUX objectUX = NewObjectUX(building);
            SimIDToUnityMap[building.InstanceID] = objectUX;
            ApplyFoundationVisibility(objectUX);
            return objectUX;
        }

        private RTSBuilderObjectUX NewObjectUX(RTSBuilderObject building)
        {
            RTSBuilderObjectUX objectUX = NewObjectUX(building.Proto.Name + "_" + building.InstanceID, building.Proto.Id);
            objectUX.SetSimObject(building);
            return objectUX;
        }

        private RTSBuilderObjectUX NewObjectUX(string name, ProtoId protoId)
        {
            GameObject go = new GameObject(name);
            if (TerrainVisual != null)
            {
                go.transform.SetParent(TerrainVisual.transform, false);
            }

            RTSBuilderObjectUX objectUX = go.AddComponent<RTSBuilderObjectUX>();
            objectUX.Setup(protoId, this, null);
            return objectUX;
        }

        /// <summary>
        /// Remakes the UX of a building from the sim (its proto or card may have changed), or
        /// removes it when the sim no longer has the building.
        /// </summary>
        private RTSBuilderObjectUX RefreshObjectUX(int instanceId)
        {
            bool wasSelected = mSelectedObject != null && mSelectedObject == GetBuildingByInstanceID(instanceId);
            RemoveObjectUX(instanceId);

            RTSBuilderObject building = mBuilderSim.InstanceTable.GetBuildingByInstanceID(instanceId);
            if (building == null)
            {
                return null;
            }

            RTSBuilderObjectUX objectUX = CreateObjectUX(building);
            if (wasSelected)
            {
                mSelectedObject = objectUX;
            }
            return objectUX;
        }

        private void RemoveObjectUX(int instanceId)
        {
            RTSBuilderObjectUX objectUX = GetBuildingByInstanceID(instanceId);
            SimIDToUnityMap.Remove(instanceId);
            mRuinedBuildings.Remove(instanceId);

            if (objectUX == null)
            {
                return;
            }

            if (mSelectedObject == objectUX)
            {
                mSelectedObject = null;
            }
            if (mSwapSource == objectUX)
            {
                SwapBuildingCancel();
            }

            objectUX.CleanUp();
            Object.Destroy(objectUX.gameObject);
        }

        /// <summary>
        /// A foundation holding no card.
        /// </summary>
        private static bool IsEmptyFoundation(RTSBuilderObjectUX objectUX)
        {
            RTSBuilderObject building = objectUX.SimObject as RTSBuilderObject;
            return building != null && building.ProtoBuilding != null && building.ProtoBuilding.IsFoundation
                && building.AssociatedCard.IsNull;
        }

        private void ApplyFoundationVisibility(RTSBuilderObjectUX objectUX)
        {
            if (objectUX != null && objectUX.Visual != null && IsEmptyFoundation(objectUX))
            {
                objectUX.Visual.gameObject.SetActive(mFoundationsVisible);
            }
        }

        /// <summary>
        /// Shows or hides the empty foundations; force applies it even when unchanged.
        /// </summary>
        public void SetFoundationVisibility(bool visible, bool force = false)
        {
            if (!force && visible == mFoundationsVisible)
            {
                return;
            }

            mFoundationsVisible = visible;
            foreach (RTSBaseObjectUX objectUX in SimIDToUnityMap.Values)
            {
                ApplyFoundationVisibility(objectUX as RTSBuilderObjectUX);
            }
        }

        /// <summary>
        /// Turns each wall piece along its line: a piece with wall neighbours only to its north or
        /// south runs along y and is turned 90 degrees.
        /// </summary>
        public void UpdateWallPieces()
        {
            HashSet<Vec2i16> wallCells = new HashSet<Vec2i16>();
            for (int i = 0; i < mBuilderSim.Buildings.Count; i++)
            {
                if (mBuilderSim.Buildings[i].IsWall)
                {
                    wallCells.Add(mBuilderSim.Buildings[i].Position.ToVec2i16());
                }
            }

            for (int i = 0; i < mBuilderSim.Buildings.Count; i++)
            {
                RTSBuilderObject wall = mBuilderSim.Buildings[i];
                if (!wall.IsWall)
                {
                    continue;
                }

                RTSBuilderObjectUX wallUX = GetBuildingByInstanceID(wall.InstanceID);
                if (wallUX == null || wallUX.Visual == null)
                {
                    continue;
                }

                Vec2i16 cell = wall.Position.ToVec2i16();
                Vec2i16 footprint = wall.ProtoBuilding.Footprint;
                bool alongY = wallCells.Contains(new Vec2i16(cell.x, (short)(cell.y + footprint.y)))
                    || wallCells.Contains(new Vec2i16(cell.x, (short)(cell.y - footprint.y)));
                bool alongX = wallCells.Contains(new Vec2i16((short)(cell.x + footprint.x), cell.y))
                    || wallCells.Contains(new Vec2i16((short)(cell.x - footprint.x), cell.y));

                wallUX.Visual.transform.rotation = (alongY && !alongX) ? Quaternion.Euler(0.0f, 90.0f, 0.0f) : Quaternion.identity;
            }
        }

        /// <summary>
        /// Moves pos to the nearest cell where the building fits; false when none does.
        /// </summary>
        public bool FindNearPosition(ProtoBuilding protoBuilding, ref Vec2i16 pos)
        {
            return mBuilderSim.FindNearPosition(protoBuilding, ref pos);
        }

        /// <summary>
        /// Makes a preview of a building at the nearest free cell to grid, not yet in the sim and
        /// not selected (the wall line previews).
        /// </summary>
        public RTSBuilderObjectUX PlaceUXObjectBeforeBuildNotSelected(ProtoId buildingId, Vec2i16 grid, ProtoId cardId)
        {
            FindNearPosition(buildingId.Proto as ProtoBuilding, ref grid);

            RTSBuilderObjectUX preview = NewObjectUX(buildingId.Name + "_preview", buildingId);
            preview.CardId = cardId;
            preview.SetGridPositionInternal(grid);
            return preview;
        }

        /// <summary>
        /// Makes the preview of a building to buy, selects it, makes it the grid's building being
        /// placed (whose cells the confirm checks) and opens its confirm/cancel panel; the resources
        /// are spent only when the player confirms.
        /// </summary>
        public void PlaceUXObjectBeforeBuild(ProtoId buildingId, Vec2i16 grid, ProtoId cardId)
        {
            RTSBuilderObjectUX preview = PlaceUXObjectBeforeBuildNotSelected(buildingId, grid, cardId);

            SetSelectedObject(null, false, false, true);
            mSelectedObject = preview;
            if (TerrainVisual != null && TerrainVisual.Grid != null)
            {
                TerrainVisual.Grid.HighlightBuilding(preview);
            }

            if (BuilderOverlay != null)
            {
                BuilderOverlay.ShowBuildingConfirmCancel(preview);
            }
        }

        /// <summary>
        /// Takes the card off a building, leaving its foundation.
        /// </summary>
        public void RemoveBuilding(int simId)
        {
            RemoveCardFromFoundationCommand command = new RemoveCardFromFoundationCommand(simId);
            if (command.CanExecute(mBuilderSim))
            {
                EVVONEX.Anvil.Anvil.UxManager.ProcessBuilderCommand(command);
            }

            if (mSelectedObject != null && mSelectedObject.SimID == simId)
            {
                SetSelectedObject(null, false, false, true);
            }
        }

        #endregion

        #region Selection and modes

        /// <summary>
        /// Selects a building (null deselects). While swapping, the building picked is swapped
        /// with the first; with the editor's trashcan it is removed. force reapplies an unchanged
        /// selection; fireQuestEvent tells the quests a building was selected.
        /// </summary>
        public void SetSelectedObject(RTSBuilderObjectUX selected, bool playSound, bool panToSelected = false, bool force = false, bool fireQuestEvent = true)
        {
            if (!force && selected == mSelectedObject)
            {
                return;
            }

            if (selected != null && InBuildingSwapMode && selected != mSwapSource)
            {
                SwapBuildingCommand swap = new SwapBuildingCommand(mSwapSource.SimID, selected.SimID);
                if (swap.CanExecute(mBuilderSim))
                {
                    EVVONEX.Anvil.Anvil.UxManager.ProcessBuilderCommand(swap);
                }
                SwapBuildingCancel();
                return;
            }

            if (selected != null && mEditing && mBuildToolName == cTrashcanTool)
            {
                EVVONEX.Anvil.Anvil.UxManager.ProcessBuilderCommand(new DebugDeleteBuildingCommand(selected.SimID));
                return;
            }

            if (mSelectedObject != null && mSelectedObject.Visual != null)
            {
                mSelectedObject.Visual.OnObjectDeselected();
            }

            mSelectedObject = selected;
            // The context menu is a piece of the screens' prefab; without it the selection still holds.
            if (UIManager.Instance.BuildingContextMenu != null)
            {
                UIManager.Instance.BuildingContextMenu.SetBuilding(selected, TerrainVisual);
            }

            if (playSound)
            {
                BFAudioManager.PlaySound(selected != null ? "ui_button_open" : "ui_button_close");
            }

            if (selected == null)
            {
                return;
            }

            if (panToSelected && TerrainVisual != null && TerrainVisual.ActiveCameraControl != null)
            {
                TerrainVisual.ActiveCameraControl.PanToBuilding(selected, 1, focusOnObject: true, animateBelowTerrain: false, minDuration: 0.5f, tweenTime: 0.5f);
            }

            if (fireQuestEvent && selected.ProtoBuilding != null)
            {
                QuestManager.FireEvent(new EventDescription("buildingSelected", selected.ProtoBuilding.Name));
            }
        }

        /// <summary>
        /// A tap on the map at a screen point: with an editor tool other than the trashcan it
        /// places that building there, otherwise it selects the building on the tapped cell (or
        /// deselects on empty ground).
        /// </summary>
        public void HandleTap(Vector3 screenPosition)
        {
            if (TerrainVisual == null || TerrainVisual.ActiveCameraControl == null)
            {
                return;
            }

            Vector3 viewport = new Vector3(screenPosition.x / Screen.width, screenPosition.y / Screen.height, 0f);
            Vector3 ground = TerrainVisual.ActiveCameraControl.ViewportToGroundWorldPosition(viewport);
            Vec2i16 cell;
            TerrainVisual.WorldToGridPosition(ground, out cell);

            if (mEditing && !string.IsNullOrEmpty(mBuildToolName) && mBuildToolName != cTrashcanTool)
            {
                ProtoBuilding tool = RTSData.LoadedData.GetProtoObject<ProtoBuilding>(mBuildToolName, false);
                if (tool != null)
                {
                    EVVONEX.Anvil.Anvil.UxManager.ProcessBuilderCommand(new DebugPlaceBuildingCommand(tool.Id, cell.ToFVector2(), ProtoId.Null));
                }
                return;
            }

            SetSelectedObject(FindBuildingAt(cell), true);
        }

        /// <summary>
        /// The UX of the building whose footprint covers the cell, or null.
        /// </summary>
        private RTSBuilderObjectUX FindBuildingAt(Vec2i16 cell)
        {
            for (int i = 0; i < mBuilderSim.Buildings.Count; i++)
            {
                RTSBuilderObject building = mBuilderSim.Buildings[i];
                if (building.ProtoBuilding == null)
                {
                    continue;
                }

                Vec2i16 corner = building.Position.ToVec2i16();
                Vec2i16 footprint = building.ProtoBuilding.Footprint;
                if (cell.x >= corner.x && cell.x < corner.x + footprint.x && cell.y >= corner.y && cell.y < corner.y + footprint.y)
                {
                    return GetBuildingByInstanceID(building.InstanceID);
                }
            }

            return null;
        }

        /// <summary>
        /// Starts swap mode: the next building picked trades places with this one.
        /// </summary>
        public void SwapBuildingStart(RTSBuilderObjectUX building)
        {
            if (building == null)
            {
                return;
            }

            SetSelectedObject(null, false, false, true);
            mSwapSource = building;
            SetFoundationVisibility(true);

            if (OnSwapStateChanged != null)
            {
                OnSwapStateChanged(true);
            }
        }

        public void SwapBuildingCancel()
        {
            if (mSwapSource == null)
            {
                return;
            }

            mSwapSource = null;
            SetFoundationVisibility(mCardMode || mEditorMode);

            if (OnSwapStateChanged != null)
            {
                OnSwapStateChanged(false);
            }
        }

        /// <summary>
        /// The editor's tool: a proto name to place, the trashcan, or null for none.
        /// </summary>
        public void SetBuildMode(string toolName)
        {
            mBuildToolName = toolName;
            SetSelectedObject(null, false, false, true, false);
        }

        /// <summary>
        /// True while an editor screen is up and taps use its tool; ending it drops the tool.
        /// </summary>
        public void SetEditing(bool editing)
        {
            mEditing = editing;
            if (!editing)
            {
                mBuildToolName = null;
            }
        }

        /// <summary>
        /// The map editor shows every foundation while it is open.
        /// </summary>
        public void SetEditorMode(bool on)
        {
            mEditorMode = on;
            SetFoundationVisibility(on || mCardMode, true);
            if (!on)
            {
                SetBuildMode(null);
            }
        }

        /// <summary>
        /// Card placement shows the foundations; leaving it also ends wall editing and swapping.
        /// </summary>
        public void SetCardMode(bool on)
        {
            mCardMode = on;
            if (!on)
            {
                EditWalls = false;
                SwapBuildingCancel();
            }
            SetFoundationVisibility(on || mEditorMode);
        }

        #endregion

        #region Town after an attack

        /// <summary>
        /// Shows the town as an attack left it: each building the record lists as damaged is shown
        /// ruined until SetTownRespawn. The record already shown is not applied again.
        /// </summary>
        public void SetTownPostAttack(AttackRecord record)
        {
            if (record == mPostAttackRecord)
            {
                return;
            }

            SetTownRespawn();
            if (record == null || record.DamageMap == null)
            {
                return;
            }

            mPostAttackRecord = record;
            foreach (KeyValuePair<int, FixedPointNumber> damage in record.DamageMap)
            {
                RTSBuilderObjectUX building = GetBuildingByInstanceID(damage.Key);
                if (building != null && damage.Value > FixedPointNumber.Zero)
                {
                    building.SetAnimBool(RTSBattleObjectUX.cAnimIdDead, true);
                    mRuinedBuildings.Add(damage.Key);
                }
            }
        }

        /// <summary>
        /// Rebuilds the buildings shown ruined after an attack.
        /// </summary>
        public void SetTownRespawn()
        {
            foreach (int instanceId in mRuinedBuildings)
            {
                RTSBuilderObjectUX building = GetBuildingByInstanceID(instanceId);
                if (building != null)
                {
                    building.SetAnimBool(RTSBattleObjectUX.cAnimIdDead, false);
                }
            }

            mRuinedBuildings.Clear();
            mPostAttackRecord = null;
        }

        #endregion

        #region Expansions, roads and doobers

        /// <summary>
        /// Asks for the expansion labels to be redone in the next Update.
        /// </summary>
        public void UpdateExpansions()
        {
            mExpansionsDirty = true;
        }

        /// <summary>
        /// Gives each expansion blocker of the town a price label on the overlay (dropping those
        /// of removed ones) and lets every label recheck whether it shows.
        /// </summary>
        public void UpdateExpansionsInternal()
        {
            mExpansionsDirty = false;
            if (BuilderOverlay == null || BuilderOverlay.ExpansionIndicators == null)
            {
                return;
            }

            List<int> gone = new List<int>();
            foreach (KeyValuePair<int, ExpansionCostIndicator> pair in mExpansionIndicators)
            {
                if (pair.Value == null || GetBuildingByInstanceID(pair.Key) == null)
                {
                    gone.Add(pair.Key);
                }
            }
            for (int i = 0; i < gone.Count; i++)
            {
                ExpansionCostIndicator indicator = mExpansionIndicators[gone[i]];
                if (indicator != null)
                {
                    Object.Destroy(indicator.gameObject);
                }
                mExpansionIndicators.Remove(gone[i]);
            }

            for (int i = 0; i < mBuilderSim.Buildings.Count; i++)
            {
                RTSBuilderObject building = mBuilderSim.Buildings[i];
                if (!building.IsExpansionBlocker || mExpansionIndicators.ContainsKey(building.InstanceID))
                {
                    continue;
                }

                RTSBuilderObjectUX buildingUX = GetBuildingByInstanceID(building.InstanceID);
                if (buildingUX == null)
                {
                    continue;
                }

                if (ExpansionCostIndicatorPrefab == null)
                {
                    Debug.LogWarning("RTSBuildModeUX: no ExpansionCostIndicatorPrefab, expansion prices are not shown");
                    break;
                }

                GameObject go = Object.Instantiate(ExpansionCostIndicatorPrefab);
                go.transform.SetParent(BuilderOverlay.ExpansionIndicators, false);
                ExpansionCostIndicator label = go.GetComponent<ExpansionCostIndicator>();
                label.SetBuilding(buildingUX, TerrainVisual);
                mExpansionIndicators[building.InstanceID] = label;
            }

            UpdateExpansionIndicators(this);
        }

        /// <summary>
        /// Brings the road patches' ambient spawns in line with the sim's ambient objects: a spawn
        /// for each new one, none for those gone.
        /// </summary>
        public void GenerateRoadPatches()
        {
            if (TerrainVisual == null || TerrainVisual.RoadPatchManager == null)
            {
                return;
            }

            RoadPatchManagerUX roads = TerrainVisual.RoadPatchManager;
            Dictionary<int, AmbientObjectInstance> ambients = mBuilderSim.AmbientManager.AmbientObjects;

            List<int> gone = new List<int>();
            foreach (int handle in mAmbientHandles)
            {
                if (!ambients.ContainsKey(handle))
                {
                    gone.Add(handle);
                }
            }
            for (int i = 0; i < gone.Count; i++)
            {
                roads.RemoveAmbientSpawn(gone[i]);
                mAmbientHandles.Remove(gone[i]);
            }

            foreach (KeyValuePair<int, AmbientObjectInstance> ambient in ambients)
            {
                if (roads.GetAmbientSpawnFromHandle(ambient.Key) != null)
                {
                    continue;
                }

                string name = ambient.Value.ProtoBuilding != null ? ambient.Value.ProtoBuilding.Name : "ambient";
                GameObject go = new GameObject(name + "_" + ambient.Key);
                go.transform.SetParent(roads.transform, false);
                roads.AddAmbientSpawn(ambient.Key, go);
                mAmbientHandles.Add(ambient.Key);
            }
        }

        /// <summary>
        /// Spawns an item flying up from a point of the map, under parent (the overlay's doober
        /// panel); named after the item and amount. Null when there is no prefab.
        /// </summary>
        public GameObject SpawnItemDoober(GameObject prefab, ProtoId itemId, Transform parent, int quantity, string value, Vector3 worldPosition)
        {
            GameObject source = prefab != null ? prefab : ItemDooberPrefab;
            if (source == null)
            {
                Debug.LogWarning("RTSBuildModeUX: no doober prefab for " + itemId.Name);
                return null;
            }

            Vector3 startPoint = worldPosition;
            if (TerrainVisual != null && TerrainVisual.ActiveCamera != null)
            {
                startPoint = TerrainVisual.ActiveCamera.WorldToScreenPoint(worldPosition);
            }

            GameObject doober = Object.Instantiate(source, startPoint, Quaternion.identity);
            doober.transform.SetParent(parent, true);
            doober.name = string.IsNullOrEmpty(value)
                ? itemId.Name + " x" + quantity
                : itemId.Name + " " + value + " x" + quantity;
            return doober;
        }

        #endregion
    }
}
