using System;
using System.Collections.Generic;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A defender building's garrison: once the battle runs it releases its socketed unit card's
    /// squad next to the building after the unit's warmup, and replaces each unit that dies after
    /// the unit's cooldown. The units guard the building within their leash.
    /// </summary>
    public sealed class RTSUnitSpawner
    {
        private readonly RTSBattleObject mOwner;
        private readonly RuntimeCardReference mUnitCard;
        private readonly List<int> mSpawnedUnitIds = new List<int>();
        private bool mStarted;

        public RTSUnitSpawner(RTSBattleObject owner, RuntimeCardReference unitCard)
        {
            mOwner = owner;
            mUnitCard = unitCard;
            ProtoUnit unit = unitCard.ProtoUnit;
            InitialSpawnDelay = unit != null ? unit.Warmup : TimeSpan.Zero;
            RespawnCooldown = unit != null ? unit.Cooldown : TimeSpan.Zero;
            MaxUnits = unit != null ? Math.Max(1, unit.Size) : 0;
            NextSpawnTime = RTSSimulation.cInvalidGameTime;
        }

        public TimeSpan InitialSpawnDelay { get; private set; }

        public TimeSpan RespawnCooldown { get; private set; }

        /// <summary>
        /// When the next unit comes out, or cInvalidGameTime when none is due.
        /// </summary>
        public TimeSpan NextSpawnTime { get; private set; }

        public int MaxUnits { get; private set; }

        public bool RequiresUpdates
        {
            get { return MaxUnits > 0; }
        }

        /// <summary>
        /// The garrison is working: its building stands and the battle runs.
        /// </summary>
        public bool IsActive
        {
            get { return mStarted && !mOwner.IsDead && mOwner.mSimulation != null && mOwner.mSimulation.IsBattleRunning; }
        }

        /// <summary>
        /// Arms the first release (after the warmup, counted from the battle's start).
        /// </summary>
        public void Start()
        {
            mStarted = true;
        }

        /// <summary>
        /// Releases the next unit at once (the first-time battle's script).
        /// </summary>
        public void SpawnNow()
        {
            mStarted = true;
            NextSpawnTime = mOwner.mSimulation.CurrentGameTime;
        }

        public void Update()
        {
            if (!IsActive)
            {
                return;
            }

            RTSBattleSim sim = mOwner.mSimulation;
            if (RTSSimulation.IsGameTimeInvalid(NextSpawnTime))
            {
                if (mSpawnedUnitIds.Count >= MaxUnits)
                {
                    return;
                }

                NextSpawnTime = sim.GameTimerCreate(mSpawnedUnitIds.Count == 0 && InitialSpawnDelay > TimeSpan.Zero ? InitialSpawnDelay : TimeSpan.Zero);
            }

            if (sim.CurrentGameTime < NextSpawnTime)
            {
                return;
            }

            NextSpawnTime = RTSSimulation.cInvalidGameTime;
            Vec2i16 cell;
            if (!sim.FindLandingCell(mOwner.Position.ToVec2i16(), mUnitCard.ProtoUnit, 0, out cell))
            {
                return;
            }

            RTSBattleObject unit = sim.CreateUnit(mUnitCard, mOwner.Team);
            unit.Position = cell.ToFVector2();
            unit.SetDefendLocation(mOwner, mUnitCard.ProtoUnit.DefenderGuardLeash, unit.Position);
            sim.SummonUnit(unit);
            mSpawnedUnitIds.Add(unit.InstanceID);
        }

        /// <summary>
        /// One of the garrison died: it is replaced after the cooldown.
        /// </summary>
        public void OnUnitDied(RTSBattleObject unit)
        {
            if (unit == null || !mSpawnedUnitIds.Remove(unit.InstanceID))
            {
                return;
            }

            NextSpawnTime = mOwner.mSimulation.GameTimerCreate(RespawnCooldown);
        }

        /// <summary>
        /// The way a guard at position faces: away from the building.
        /// </summary>
        public FVector2 GetForwardForDefensivePosition(FVector2 position)
        {
            FVector2 away = position - mOwner.CenterPoint;
            return away == FVector2.Zero ? mOwner.Facing : away.Normalize();
        }
    }
}
