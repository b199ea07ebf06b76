using System;
using System.Collections.Generic;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using UnityEngine;
using Object = UnityEngine.Object;

namespace EVVONEX.UX.RTS
{
    /// <summary>
    /// The battle view mode: it runs the battle sim in fixed steps as frames pass, keeps one
    /// RTSBattleObjectUX per sim object, answers the sim's events (summons, moves, attacks,
    /// deaths, the start and the end) and turns the selected card and a touch into a cast.
    /// </summary>
    public class RTSBattleModeUX : RTSBaseModeUX
    {
        /// <summary>
        /// Seconds the end of the battle stays on screen before the results come up.
        /// </summary>
        private const float cResultsDelay = 2.0f;

        /// <summary>
        /// What a projectile looks like and where it leaves from.
        /// </summary>
        public class SpawnProjectileParams
        {
            public string PrefabName;
            public string AttachName;
            public GameObject AttachGO;
            public FixedPointNumber ArcHeight;
            public DamageValueGrading DamageGrade;
            public bool FromSpellTower;
            public bool TrackTarget;
        }

        public RTSBattleSim mBattleSim;

        /// <summary>
        /// The animator parameters of each loaded visual, by visual name.
        /// </summary>
        public readonly Dictionary<string, HashSet<int>> CachedAssetAnimatorParams = new Dictionary<string, HashSet<int>>();

        /// <summary>
        /// The instance id of the building destroyed last (the star fly-off starts there).
        /// </summary>
        public int LastBuildingDestroyed = -1;

        /// <summary>
        /// Where ShowErrorMessage sends its text (the battle overlay sets it).
        /// </summary>
        public Action<LocalizedString> ShowErrorMessageCallback;

        private readonly List<RTSSimEvent> mPendingEvents = new List<RTSSimEvent>();
        private readonly List<RTSBattleProjectileUx> mProjectiles = new List<RTSBattleProjectileUx>();
        private int mSelectedCardIndex = -1;
        private float mUnsimulatedTime;
        private BattleCompletedEvent mCompletedEvent;
        private float mResultsTime = -1f;
        private bool mResultsShown;

        /// <summary>
        /// The view of a battle: a UX object for every object already on the map, the input
        /// handler, and the sim's events from now on.
        /// </summary>
        public RTSBattleModeUX(RTSBattleSim battleSim, BuilderTerrain terrainVisual)
        {
            mBattleSim = battleSim;
            mSimulation = battleSim;
            TerrainVisual = terrainVisual;
            InputHandler = new RTSBattleInput(this);
            mBattleSim.OnSimEvent += QueueSimEvent;

            foreach (RTSBattleObject unit in mBattleSim.Units)
            {
                if (unit != null && !unit.IsDead)
                {
                    CreateObjectUX(unit, false);
                }
            }
        }

        /// <summary>
        /// The battle overlay once it has set itself up, else null.
        /// </summary>
        public BattleOverlay BattleOverlay
        {
            get { return OverlayDialog as BattleOverlay; }
        }

        /// <summary>
        /// The health bars of every object on the map.
        /// </summary>
        public IEnumerable<HealthIndicator> HealthIndicators
        {
            get
            {
                foreach (RTSBaseObjectUX ux in SimIDToUnityMap.Values)
                {
                    RTSBattleObjectUX battleUX = ux as RTSBattleObjectUX;
                    if (battleUX != null && battleUX.HealthIndicator != null)
                    {
                        yield return battleUX.HealthIndicator;
                    }
                }
            }
        }

        /// <summary>
        /// The index of the selected card in the attacking army's battle cards, -1 for none.
        /// </summary>
        public int SelectedCardIndex
        {
            get { return mSelectedCardIndex; }
        }

        /// <summary>
        /// The battle object UX of a sim object, or null.
        /// </summary>
        public RTSBattleObjectUX GetUnitByInstanceID(int instanceId)
        {
            return GetUxObjectByInstanceID(instanceId) as RTSBattleObjectUX;
        }

        #region Frame

        /// <summary>
        /// One frame: runs the sim steps that the frame's time covers, then the events they
        /// raised, removes landed projectiles, runs the timers and brings up the results when due.
        /// </summary>
        public void Update(float deltaTime)
        {
            float step = (float)mBattleSim.GameTimeDelta.TotalSeconds;
            mUnsimulatedTime += deltaTime;
            while (step > 0f && mUnsimulatedTime >= step && !mBattleSim.SimEndReached)
            {
                mBattleSim.Update();
                mUnsimulatedTime -= step;
            }

            if (mBattleSim.SimEndReached)
            {
                mUnsimulatedTime = 0f;
            }

            // The UX objects and projectiles are behaviours: the engine updates them each frame.
            HandlePendingEvents();
            RemoveLandedProjectiles();
            mTimers.Update();

            if (mCompletedEvent != null && !mResultsShown && Time.time >= mResultsTime)
            {
                ShowResults();
            }
        }

        private void RemoveLandedProjectiles()
        {
            for (int i = mProjectiles.Count - 1; i >= 0; i--)
            {
                RTSBattleProjectileUx projectile = mProjectiles[i];
                if (projectile == null)
                {
                    mProjectiles.RemoveAt(i);
                    continue;
                }

                if (projectile.Complete)
                {
                    mProjectiles.RemoveAt(i);
                    projectile.CleanUp();
                    Object.Destroy(projectile.gameObject);
                }
            }
        }

        #endregion

        #region Sim events

        private void QueueSimEvent(RTSSimEvent simEvent)
        {
            mPendingEvents.Add(simEvent);
        }

        private void HandlePendingEvents()
        {
            if (mPendingEvents.Count == 0)
            {
                return;
            }

            List<RTSSimEvent> events = new List<RTSSimEvent>(mPendingEvents);
            mPendingEvents.Clear();
            foreach (RTSSimEvent simEvent in events)
            {
                RTSBattleSimUxEvent battleEvent = simEvent as RTSBattleSimUxEvent;
                if (battleEvent != null)
                {
                    HandleSimEvent(battleEvent);
                }
            }
        }

        private void HandleSimEvent(RTSBattleSimUxEvent simEvent)
        {
            switch (simEvent.EventType)
            {
                case RTSBattleSim.SimEvent.SummonUnit:
                    SummonUnitEvent summon = (SummonUnitEvent)simEvent;
                    RTSBattleObject summoned = mBattleSim.InstanceTable.GetUnitIfAlive(summon.InstanceId);
                    if (summoned != null && !SimIDToUnityMap.ContainsKey(summoned.InstanceID))
                    {
                        CreateObjectUX(summoned, true);
                    }
                    break;
                case RTSBattleSim.SimEvent.UnitMove:
                    UnitMoveEvent move = (UnitMoveEvent)simEvent;
                    RTSBattleObjectUX mover = GetUnitByInstanceID(move.UnitId);
                    if (mover != null && mover.Visual != null)
                    {
                        mover.HandleSimMovement(move.Movement);
                    }
                    break;
                case RTSBattleSim.SimEvent.Attack:
                    AttackEvent attack = (AttackEvent)simEvent;
                    RTSBattleObjectUX attacker = GetUnitByInstanceID(attack.Attacker.UnitId);
                    RTSBattleObjectUX target = GetUnitByInstanceID(attack.TargetId);
                    if (attacker != null && target != null && attacker.Visual != null && target.Visual != null)
                    {
                        attacker.Attack(attack, target);
                    }
                    break;
                case RTSBattleSim.SimEvent.Die:
                    UnitDiedEvent died = (UnitDiedEvent)simEvent;
                    RTSBattleObjectUX dead = GetUnitByInstanceID(died.TargetId);
                    if (dead != null && dead.Visual != null)
                    {
                        dead.PlayDeath(false, died.Stoned);
                    }
                    break;
                case RTSBattleSim.SimEvent.AIStateChanged:
                    UnitAIStateChangeEvent aiState = (UnitAIStateChangeEvent)simEvent;
                    RTSBattleObjectUX thinker = GetUnitByInstanceID(aiState.UnitId);
                    if (thinker != null && thinker.Unit != null)
                    {
                        thinker.PlayShowFirstTargetEffect(aiState);
                    }
                    break;
                case RTSBattleSim.SimEvent.UnitSelfDestructState:
                    UnitSelfDestructEvent selfDestruct = (UnitSelfDestructEvent)simEvent;
                    RTSBattleObjectUX bomber = GetUnitByInstanceID(selfDestruct.TargetId);
                    if (bomber != null && bomber.Unit != null)
                    {
                        bomber.HandleSimUnitSelfDestructEvent(selfDestruct);
                    }
                    break;
                case RTSBattleSim.SimEvent.UnitDistracted:
                    UnitDistractedEvent distracted = (UnitDistractedEvent)simEvent;
                    RTSBattleObjectUX distractedUX = GetUnitByInstanceID(distracted.TargetId);
                    if (distractedUX != null && distractedUX.Unit != null)
                    {
                        distractedUX.HandleSimUnitDistractedEvent(distracted);
                    }
                    break;
                case RTSBattleSim.SimEvent.UnitDistraction:
                    UnitPerformingDistractionEvent distraction = (UnitPerformingDistractionEvent)simEvent;
                    RTSBattleObjectUX distractor = GetUnitByInstanceID(distraction.DistractorUnitId);
                    if (distractor != null && distractor.Unit != null)
                    {
                        distractor.HandleSimUnitPerformDistractionEvent(distraction);
                    }
                    break;
                case RTSBattleSim.SimEvent.UnitPropertyChanged:
                    UnitPropertyChangedEvent property = (UnitPropertyChangedEvent)simEvent;
                    RTSBattleObjectUX changed = GetUnitByInstanceID(property.UnitId);
                    if (changed != null && changed.Unit != null)
                    {
                        changed.HandleSimUnitPropertyChangedEvent(property);
                    }
                    break;
                case RTSBattleSim.SimEvent.PlayEffectInWorld:
                    PlayEffectInWorldEvent effect = (PlayEffectInWorldEvent)simEvent;
                    if (effect.AbilityUx != null)
                    {
                        PlayEffectInWorld(effect.AbilityUx.GroundEffectAttackNormal, string.Empty, effect.TargetPos);
                    }
                    break;
                case RTSBattleSim.SimEvent.BattleStarted:
                    if (BattleOverlay != null)
                    {
                        BattleOverlay.OnBattleStarted();
                    }
                    break;
                case RTSBattleSim.SimEvent.BattleEndingDueToIdleUnits:
                    BattleEndingDueToIdleUnitsEvent idle = (BattleEndingDueToIdleUnitsEvent)simEvent;
                    if (BattleOverlay != null)
                    {
                        BattleOverlay.OnBattleEndingDueToIdleUnits(idle.Time);
                    }
                    break;
                case RTSBattleSim.SimEvent.DeployLocationInvalid:
                    ShowErrorMessage(RTSData.LocString("Invalid deploy location"));
                    break;
                case RTSBattleSim.SimEvent.CastAbilityInvalid:
                    ShowErrorMessage(RTSData.LocString("Ability_failed_to_activate"));
                    break;
                case RTSBattleSim.SimEvent.BattleComplete:
                    OnBattleComplete((BattleCompletedEvent)simEvent);
                    break;
            }
        }

        /// <summary>
        /// A UX object for a sim object: it loads its visual, then follows the object.
        /// </summary>
        private void CreateObjectUX(RTSBattleObject unit, bool summoned)
        {
            GameObject go = new GameObject(unit.Proto.Name + "_" + unit.InstanceID);
            if (TerrainVisual != null)
            {
                go.transform.SetParent(TerrainVisual.transform, false);
            }

            RTSBattleObjectUX ux = go.AddComponent<RTSBattleObjectUX>();
            SimIDToUnityMap[unit.InstanceID] = ux;
            ux.SetUX(this);
            ux.Setup(unit.Proto.Id, this, () =>
            {
                ux.SetSimObject(unit);
                if (summoned)
                {
                    ux.PlaySummonEffects();
                }
            });
        }

        #endregion

        #region Start and end

        /// <summary>
        /// The battle has started: the battle music plays (unless it already does, e.g. from the
        /// battle button) and the card placement grid is cleared.
        /// </summary>
        public void OnBattleStart()
        {
            if (CurrentMusicState != MusicState.ActiveBattle)
            {
                StartBattleMusic();
            }

            if (TerrainVisual != null && TerrainVisual.Grid != null)
            {
                TerrainVisual.Grid.ClearCellStates();
            }
        }

        /// <summary>
        /// Plays the music of a running battle.
        /// </summary>
        public void StartBattleMusic()
        {
            StartMusic(MusicState.ActiveBattle, false);
        }

        private void OnBattleComplete(BattleCompletedEvent completed)
        {
            SetSelectedCard(-1, false);
            mCompletedEvent = completed;
            if (completed.Scouting)
            {
                mResultsTime = Time.time;
                return;
            }

            // The town takes the battle's results now, so the results screens show them.
            Anvil.Anvil.UxManager.ApplyBattleToTown(mBattleSim);
            mResultsTime = Time.time + cResultsDelay;
            StartMusic(completed.Victorious ? MusicState.PostBattleVictory : MusicState.PostBattleLoss, false);
        }

        /// <summary>
        /// A tap after the end: the results come up without waiting.
        /// </summary>
        public void SkipToResultsScreen()
        {
            if (mCompletedEvent != null && !mResultsShown)
            {
                ShowResults();
            }
        }

        /// <summary>
        /// Leaves a scouting look for the town; after a replay shows the replay's end, else the
        /// victory or defeat screen (whose flow leads back to the town).
        /// </summary>
        private void ShowResults()
        {
            mResultsShown = true;
            if (mCompletedEvent.Scouting)
            {
                // Leaving for a new opponent stays in battle mode: the next battle replaces this one.
                if (mCompletedEvent.ReturnToBuilder)
                {
                    Anvil.Anvil.UxManager.ReturnToBuilderAfterBattle(false, false);
                }
            }
            else if (mBattleSim.IsReplay)
            {
                UIManager.Instance.PushDialog<ReplayFinishedDialog>(mCompletedEvent);
            }
            else
            {
                UIManager.Instance.PushDialog<VictoryDefeatDialog>(mCompletedEvent);
            }
        }

        /// <summary>
        /// Stops following the sim and removes every UX object and projectile.
        /// </summary>
        public void CleanUp()
        {
            mBattleSim.OnSimEvent -= QueueSimEvent;
            mPendingEvents.Clear();
            foreach (RTSBaseObjectUX ux in SimIDToUnityMap.Values)
            {
                if (ux != null)
                {
                    ux.CleanUp();
                    Object.Destroy(ux.gameObject);
                }
            }

            SimIDToUnityMap.Clear();
            foreach (RTSBattleProjectileUx projectile in mProjectiles)
            {
                if (projectile != null)
                {
                    Object.Destroy(projectile.gameObject);
                }
            }

            mProjectiles.Clear();
        }

        #endregion

        #region Cards

        /// <summary>
        /// Selects a battle card by index (-1: none); with updateGrid the cells where it may be
        /// cast are worked out for the placement grid.
        /// </summary>
        public void SetSelectedCard(int index, bool updateGrid)
        {
            IList<BattleCardData> cards = mBattleSim.GetBattleCards(Team.Attacker);
            if (index < -1 || index >= cards.Count)
            {
                index = -1;
            }

            mSelectedCardIndex = index;
            if (updateGrid && index >= 0 && cards[index] != null && cards[index].Ability != null)
            {
                mBattleSim.BuildAbilityDeploymentCellStates(cards[index].Ability.Proto, true);
            }
        }

        /// <summary>
        /// Casts the selected card at no place (cards that act on click) and drops the selection;
        /// onInvoked runs once the cast is queued.
        /// </summary>
        public void InvokeSelectedCard(Action onInvoked)
        {
            if (!CastSelectedCard(Vec2i16.NegativeOne))
            {
                return;
            }

            mSelectedCardIndex = -1;
            if (onInvoked != null)
            {
                onInvoked();
            }
        }

        /// <summary>
        /// Queues the cast of the selected card at a cell. False when no card is selected, the
        /// battle has ended or a replay is playing (a replay sends no commands).
        /// </summary>
        public bool CastSelectedCard(Vec2i16 cell)
        {
            if (mSelectedCardIndex < 0 || mBattleSim.SimEndReached || mBattleSim.IsReplay)
            {
                return false;
            }

            RTSEffectArgs args = RTSEffectArgs.Empty;
            args.Trigger = ProtoAbility.AbilityTrigger.Activate;
            args.SourceAbilityHandle = RTSAbilityHandle.FromSpell(mBattleSim, Team.Attacker, mSelectedCardIndex);
            args.TargetPosition = cell;
            mBattleSim.SimCommandCastAbility(args);
            return true;
        }

        /// <summary>
        /// Tells the player what went wrong, through the overlay.
        /// </summary>
        public void ShowErrorMessage(LocalizedString message)
        {
            if (ShowErrorMessageCallback != null)
            {
                ShowErrorMessageCallback(message);
            }
            else
            {
                Debug.LogWarning(message.ToString());
            }
        }

        #endregion

        #region Effects

        /// <summary>
        /// Plays an effect prefab at a grid position (x and z on the grid, y the height); radius
        /// scales it when given. Returns the effect, or null when the prefab is missing.
        /// </summary>
        public GameObject PlayEffectInWorld(string prefabName, string soundName, Vector3 gridPosition, float radius = -1f)
        {
            GameObject fx = InstantiateEffect(prefabName, radius);
            if (fx == null)
            {
                return null;
            }

            Vector3 localPosition = gridPosition;
            if (TerrainVisual != null)
            {
                fx.transform.SetParent(TerrainVisual.transform, false);
                localPosition = TerrainVisual.GridToLocalPosition(gridPosition.x, gridPosition.z) + new Vector3(0f, gridPosition.y, 0f);
            }

            fx.transform.localPosition = localPosition;
            PlaySound(soundName, fx);
            return fx;
        }

        /// <summary>
        /// Plays an effect prefab at a sim position on the ground.
        /// </summary>
        public GameObject PlayEffectInWorld(string prefabName, string soundName, FVector2 simPosition, float radius = -1f)
        {
            return PlayEffectInWorld(prefabName, soundName, new Vector3(simPosition.x.ToFloat(), 0f, simPosition.y.ToFloat()), radius);
        }

        /// <summary>
        /// Plays an effect prefab on a named attach point of a visual (the visual itself when the
        /// point is missing), at an offset and rotation from it.
        /// </summary>
        public GameObject PlayEffectOnAttachPoint(string prefabName, string soundName, GameObject visual, string attachName, Vector3 offset, Quaternion rotation = default(Quaternion), float radius = -1f)
        {
            if (visual == null)
            {
                return null;
            }

            GameObject fx = InstantiateEffect(prefabName, radius);
            if (fx == null)
            {
                return null;
            }

            GameObject attach = string.IsNullOrEmpty(attachName) ? null : visual.GetNamedChild(attachName);
            fx.transform.SetParent((attach != null ? attach : visual).transform, false);
            fx.transform.localPosition = offset;
            fx.transform.localRotation = rotation == default(Quaternion) ? Quaternion.identity : rotation;
            PlaySound(soundName, fx);
            return fx;
        }

        /// <summary>
        /// Sends a projectile from the attacker (its launch point) to the target or the end point,
        /// arriving at hitTime on the battle's clock.
        /// </summary>
        public void SpawnProjectile(BattleEventInstigatorData attacker, GameObject target, Vector3 endPoint, TimeSpan hitTime, SpawnProjectileParams spawnParams)
        {
            RTSBattleObjectUX attackerUX = GetUnitByInstanceID(attacker.UnitId);
            Vector3 start = LaunchPosition(attackerUX, spawnParams.AttachGO, spawnParams.AttachName, endPoint);
            GameObject visual = InstantiateEffect(spawnParams.PrefabName, -1f);
            if (visual == null)
            {
                return;
            }

            GameObject go = new GameObject("Projectile_" + spawnParams.PrefabName);
            visual.transform.SetParent(go.transform, false);
            visual.transform.position = start;

            RTSBattleProjectileUx projectile = go.AddComponent<RTSBattleProjectileUx>();
            projectile.SetUX(this);
            projectile.SetVisual(visual.AddComponent<RTSBaseObjectVisual>());
            projectile.mSimulation = mBattleSim;
            projectile.StartPos = start;
            projectile.EndPos = target != null ? target.transform.position : endPoint;
            projectile.TargetGO = target;
            projectile.TargetOffset = target != null ? endPoint - target.transform.position : Vector3.zero;
            projectile.TrackTarget = spawnParams.TrackTarget;
            projectile.ArcHeight = spawnParams.ArcHeight.ToFloat();
            projectile.StartTime = mBattleSim.CurrentFractionalGameTime;
            projectile.EndTime = hitTime;
            mProjectiles.Add(projectile);
        }

        /// <summary>
        /// Plays the attack's ground effect at the end point.
        /// </summary>
        public void SpawnGroundFX(BattleEventInstigatorData attacker, GameObject target, Vector3 endPoint, string prefabName)
        {
            Vector3 gridPosition = TerrainVisual != null ? TerrainVisual.WorldToGridPosition(endPoint) : endPoint;
            gridPosition.y = 0f;
            PlayEffectInWorld(prefabName, string.Empty, gridPosition);
        }

        private static Vector3 LaunchPosition(RTSBattleObjectUX attackerUX, GameObject attachGO, string attachName, Vector3 fallback)
        {
            if (attachGO != null)
            {
                return attachGO.transform.position;
            }

            if (attackerUX == null || attackerUX.Visual == null)
            {
                return fallback;
            }

            GameObject attach = string.IsNullOrEmpty(attachName) ? null : attackerUX.Visual.gameObject.GetNamedChild(attachName);
            return attach != null ? attach.transform.position : attackerUX.GetVisualPosition();
        }

        /// <summary>
        /// A copy of an effect prefab (null when the name is empty or the prefab missing), scaled
        /// to radius when one is given.
        /// </summary>
        private static GameObject InstantiateEffect(string prefabName, float radius)
        {
            if (string.IsNullOrEmpty(prefabName))
            {
                return null;
            }

            GameObject prefab = Resources.Load<GameObject>(prefabName);
            if (prefab == null)
            {
                return null;
            }

            GameObject fx = Object.Instantiate(prefab);
            if (radius > 0f)
            {
                fx.transform.localScale = Vector3.one * radius;
            }

            return fx;
        }

        private static void PlaySound(string soundName, GameObject at)
        {
            if (!string.IsNullOrEmpty(soundName))
            {
                BFAudioManager.PlaySound(soundName, at.transform);
            }
        }

        #endregion
    }
}
