using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Time;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A building of the town: the card placed on it, its timed task, and, for producers, the
    /// resources it has gathered since the last collection.
    /// </summary>
    public sealed class RTSBuilderObject : RTSSimObject
    {
        private const ushort cVersion = 1;

        /// <summary>
        /// Production is kept as the amount held at mProductionStart plus what the rate adds since.
        /// </summary>
        private FixedPointNumber mProductionBase = FixedPointNumber.Zero;
        private DateTime mProductionStart;
        private FixedPointNumber mProductionRatePerHour = FixedPointNumber.Zero;

        public RTSBuilderObject()
        {
            AssociatedCard = ProtoId.Null;
            SandboxUnitProto = ProtoId.Null;
        }

        public static RTSBuilderObject FromRuntimeCardReference(RuntimeCardReference cardRef)
        {
            RTSBuilderObject building = new RTSBuilderObject();
            building.SetRuntimeCardData(cardRef);
            return building;
        }

        public RTSBuilderSim BuilderSim { get; set; }

        /// <summary>
        /// The card instance placed on this building, or Null for bare foundations and map pieces.
        /// </summary>
        public ProtoId AssociatedCard { get; set; }

        /// <summary>
        /// Which building of the same proto this is, counted in placement order from 0.
        /// </summary>
        public int InstanceNumberOfType { get; set; }

        public ProtoId SandboxUnitProto { get; set; }

        public int SandboxUnitCount { get; set; }

        private DateTime Now
        {
            get { return BuilderSim != null ? BuilderSim.Now : mProductionStart; }
        }

        #region Tasks

        public RTSBuildingTaskCommand TaskCommand { get; set; }

        public RTSBuildingTask Task
        {
            get { return TaskCommand != null ? TaskCommand.Task : RTSBuildingTask.Idle; }
        }

        /// <summary>
        /// A task other than production keeps the building's workers busy.
        /// </summary>
        public bool IsBusy
        {
            get { return Task != RTSBuildingTask.Idle && Task != RTSBuildingTask.Producing; }
        }

        public bool IsUnderConstruction
        {
            get { return Task == RTSBuildingTask.Constructing; }
        }

        /// <summary>
        /// Time left until the task ends; zero with no task.
        /// </summary>
        public TimeSpan TaskTimeRemaining
        {
            get
            {
                if (TaskCommand == null)
                {
                    return TimeSpan.Zero;
                }

                TimeSpan remaining = TaskCommand.EndTime - Now;
                return remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero;
            }
        }

        /// <summary>
        /// TaskTimeRemaining in seconds.
        /// </summary>
        public FixedPointNumber RemainingTaskDuration
        {
            get { return TaskTimeRemaining.ToFixedPointNumber(); }
        }

        /// <summary>
        /// Starts a task on this building that ends after duration (at the next update when zero).
        /// A task already running is dropped.
        /// </summary>
        public RTSBuildingTaskCommand CreateBuildingTaskCommand(RTSBuildingTask task, TimeSpan duration = default(TimeSpan))
        {
            if (TaskCommand != null && BuilderSim != null)
            {
                BuilderSim.RemoveCommand(TaskCommand);
            }

            TaskCommand = new RTSBuildingTaskCommand(InstanceID, task, Now, duration);
            if (BuilderSim != null)
            {
                BuilderSim.SimEventBuildingTaskStarted(InstanceID, task);
            }

            return TaskCommand;
        }

        /// <summary>
        /// Called by the task when the clock reaches its end.
        /// </summary>
        internal void CompleteTask(RTSBuildingTaskCommand command)
        {
            if (command.Task == RTSBuildingTask.Producing)
            {
                mProductionBase = ProductionCapacity;
                mProductionStart = command.EndTime;
            }

            TaskCommand = null;
        }

        #endregion

        #region Production

        public bool IsResourceCollector
        {
            get
            {
                return ProtoBuilding != null && ProtoBuilding.IsProducer
                    && ProtoBuilding.ResourceType == ProtoBuilding.ProductionType.resource
                    && ProtoBuilding.ProductionResource != RTSResource.cMaxResources;
            }
        }

        public FixedPointNumber ProductionCapacity
        {
            get { return RuntimeCardReference.ProductionCapacity; }
        }

        /// <summary>
        /// What the building holds now: capacity at most.
        /// </summary>
        public FixedPointNumber CurrentProduction
        {
            get
            {
                if (ProtoBuilding == null || !ProtoBuilding.IsProducer)
                {
                    return FixedPointNumber.Zero;
                }

                TimeSpan elapsed = Now - mProductionStart;
                if (elapsed < TimeSpan.Zero)
                {
                    elapsed = TimeSpan.Zero;
                }

                FixedPointNumber produced = mProductionBase + mProductionRatePerHour * elapsed.ToFixedPointNumber() / (FixedPointNumber.Sixty * FixedPointNumber.Sixty);
                return FixedPointNumber.Min(produced, ProductionCapacity);
            }
        }

        /// <summary>
        /// Restarts production so that amountToProduce more is made, at the current rate (god and
        /// boost included); the building then holds capacity minus that amount. The producing task
        /// ends when it is full.
        /// </summary>
        public void CreateNewProductionTask(FixedPointNumber amountToProduce)
        {
            if (ProtoBuilding == null || !ProtoBuilding.IsProducer)
            {
                return;
            }

            FixedPointNumber capacity = ProductionCapacity;
            amountToProduce = FixedPointNumber.Clamp(amountToProduce, FixedPointNumber.Zero, capacity);

            mProductionRatePerHour = GetEffectiveProductionRate();
            mProductionBase = capacity - amountToProduce;
            mProductionStart = Now;

            if (TaskCommand != null && TaskCommand.Task == RTSBuildingTask.Producing && BuilderSim != null)
            {
                BuilderSim.RemoveCommand(TaskCommand);
                TaskCommand = null;
            }

            if (TaskCommand != null || mProductionRatePerHour <= FixedPointNumber.Zero)
            {
                return;
            }

            TimeSpan duration = (amountToProduce * FixedPointNumber.Sixty * FixedPointNumber.Sixty / mProductionRatePerHour).ToTimeSpan();
            RTSBuildingTaskCommand task = CreateBuildingTaskCommand(RTSBuildingTask.Producing, duration);
            if (BuilderSim != null)
            {
                BuilderSim.QueueCommand(task);
            }
        }

        /// <summary>
        /// Takes over a producing task moved here from another building: production goes on at
        /// this building's rate so that it is full when the task ends.
        /// </summary>
        internal void ResumeProduction(RTSBuildingTaskCommand task)
        {
            mProductionRatePerHour = GetEffectiveProductionRate();
            mProductionStart = Now;
            TimeSpan left = task.EndTime > Now ? task.EndTime - Now : TimeSpan.Zero;
            FixedPointNumber toProduce = mProductionRatePerHour * left.ToFixedPointNumber() / (FixedPointNumber.Sixty * FixedPointNumber.Sixty);
            mProductionBase = FixedPointNumber.Max(ProductionCapacity - toProduce, FixedPointNumber.Zero);
        }

        private FixedPointNumber GetEffectiveProductionRate()
        {
            ProtoGod god = BuilderSim != null ? BuilderSim.GetCurrentGod() : null;
            FixedPointNumber rate = RuntimeCardReference.GetProductionRate(god);
            if (BuilderSim != null)
            {
                rate += rate * RTSBuilderBonusManager.GetResourceModifier(BuilderSim, ProtoBuilding.ProductionResource);
            }

            return rate;
        }

        /// <summary>
        /// A collector can be emptied when it holds at least one whole unit and, unless
        /// ignoreStorageCap, its resource is not already at the storage cap.
        /// </summary>
        public bool CanCollectResource(bool ignoreStorageCap, List<string> errors)
        {
            if (!IsResourceCollector)
            {
                errors.ConditionallyAdd("Building does not produce resources.");
                return false;
            }

            if (CurrentProduction < FixedPointNumber.One)
            {
                errors.ConditionallyAdd("Nothing to collect.");
                return false;
            }

            RTSResource resource = ProtoBuilding.ProductionResource;
            if (!ignoreStorageCap && BuilderSim != null && BuilderSim.GetResourceAmount(resource) >= BuilderSim.GetResourceCap(resource))
            {
                errors.ConditionallyAdd("Storage is full.");
                errors.ConditionallyAdd(resource.ToString(), true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Moves the whole units held into the town's stock, as far as the storage cap allows; what
        /// does not fit stays in the building, which starts producing again. Returns the amount
        /// collected.
        /// </summary>
        public FixedPointNumber CollectResource()
        {
            if (!IsResourceCollector || BuilderSim == null)
            {
                return FixedPointNumber.Zero;
            }

            RTSResource resource = ProtoBuilding.ProductionResource;
            FixedPointNumber held = CurrentProduction;
            FixedPointNumber space = BuilderSim.GetResourceCap(resource) - BuilderSim.GetResourceAmount(resource);
            FixedPointNumber collected = FixedPointNumber.Min(FixedPointNumber.Floor(held), FixedPointNumber.Max(space, FixedPointNumber.Zero));

            if (collected > FixedPointNumber.Zero)
            {
                BuilderSim.AddResource(resource, collected, null, false);
            }

            CreateNewProductionTask(ProductionCapacity - (held - collected));

            BuilderSim.SimEventResourcesCollected(InstanceID, Proto.Id, collected.ToInt(), 0);
            if (BuilderSim.QuestManager != null && collected > FixedPointNumber.Zero)
            {
                BuilderSim.QuestManager.OnEventFired(new EventDescription("resource", "collect", ProtoBuilding.ResourceId.Name, collected.ToString()));
            }

            return collected;
        }

        #endregion

        #region Cards, expansions

        /// <summary>
        /// A card can be taken off when one is placed and its card allows removal.
        /// </summary>
        public bool IsRemovable
        {
            get
            {
                ProtoCard card = RuntimeCardReference.CardProto as ProtoCard;
                return AssociatedCard.IsNotNull && card != null && card.Removable;
            }
        }

        /// <summary>
        /// Buildings on foundations (and bare foundations) may trade places; walls and
        /// expansion land may not, nor buildings at work.
        /// </summary>
        public bool IsSwapable
        {
            get
            {
                if (ProtoBuilding == null || IsWall || IsExpansionBlocker || IsBusy)
                {
                    return false;
                }

                return ProtoBuilding.IsFoundation || !string.IsNullOrEmpty(ProtoBuilding.FoundationName);
            }
        }

        /// <summary>
        /// The price tier the next expansion clearing falls in.
        /// </summary>
        public ProtoId ExpansionTier
        {
            get
            {
                ProtoExpansionPriceTier tier = BuilderSim != null ? BuilderSim.GetNextExpansionPriceTier() : null;
                return tier != null ? tier.Id : ProtoId.Null;
            }
        }

        #endregion

        #region Interior walls

        public bool CanPlaceInteriorWallNorth(ref List<Vec2i16> usedCells)
        {
            Vec2i16 start = Position.ToVec2i16();
            start += (short)((ProtoBuilding.Footprint.y - RTSWallBuilder.ExpansionSpacing) / 2);
            start.x -= RTSWallBuilder.WallSpacing;
            start.y += RTSWallBuilder.ExpansionSpacing;
            return TryReserveWallLine(start, new Vec2i16(1, 0), ref usedCells);
        }

        public bool CanPlaceInteriorWallSouth(ref List<Vec2i16> usedCells)
        {
            Vec2i16 start = Position.ToVec2i16();
            start += (short)((ProtoBuilding.Footprint.y - RTSWallBuilder.ExpansionSpacing) / 2);
            start.x -= RTSWallBuilder.WallSpacing;
            start.y -= RTSWallBuilder.WallSpacing;
            return TryReserveWallLine(start, new Vec2i16(1, 0), ref usedCells);
        }

        public bool CanPlaceInteriorWallEast(ref List<Vec2i16> usedCells)
        {
            Vec2i16 start = Position.ToVec2i16();
            start += (short)((ProtoBuilding.Footprint.x - RTSWallBuilder.ExpansionSpacing) / 2);
            start.y -= RTSWallBuilder.WallSpacing;
            start.x += RTSWallBuilder.ExpansionSpacing;
            return TryReserveWallLine(start, new Vec2i16(0, 1), ref usedCells);
        }

        public bool CanPlaceInteriorWallWest(ref List<Vec2i16> usedCells)
        {
            Vec2i16 start = Position.ToVec2i16();
            start += (short)((ProtoBuilding.Footprint.x - RTSWallBuilder.ExpansionSpacing) / 2);
            start.y -= RTSWallBuilder.WallSpacing;
            start.x -= RTSWallBuilder.WallSpacing;
            return TryReserveWallLine(start, new Vec2i16(0, 1), ref usedCells);
        }

        /// <summary>
        /// The line runs from start over ExpansionSpacing + 2 * WallSpacing cells in step, as the
        /// wall builder lays interior walls. It fits when every cell is on the map, not taken by a
        /// line reserved before, and free of buildings other than walls and wall foundations; the
        /// cells are then reserved.
        /// </summary>
        private bool TryReserveWallLine(Vec2i16 start, Vec2i16 step, ref List<Vec2i16> usedCells)
        {
            if (BuilderSim == null)
            {
                return false;
            }

            if (usedCells == null)
            {
                usedCells = new List<Vec2i16>();
            }

            int length = RTSWallBuilder.ExpansionSpacing + RTSWallBuilder.WallSpacing * 2;
            List<Vec2i16> line = new List<Vec2i16>(length + 1);
            Vec2i16 cell = start;
            for (int i = 0; i <= length; i++)
            {
                MapGridCell gridCell = BuilderSim.Grid.GetCell(cell);
                if (gridCell == null || usedCells.Contains(cell))
                {
                    return false;
                }

                for (int layer = 0; layer < gridCell.Count; layer++)
                {
                    RTSSimObject obj = gridCell[layer];
                    bool wallPiece = obj.IsWall || (obj.ProtoBuilding != null && obj.ProtoBuilding.IsFoundation && obj.ProtoBuilding.Family.Contains("wall"));
                    if (obj != this && !wallPiece)
                    {
                        return false;
                    }
                }

                line.Add(cell);
                cell += step;
            }

            usedCells.AddRange(line);
            return true;
        }

        #endregion

        #region Serialization

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);
            writer.Write(cVersion);
            writer.Write(AssociatedCard);
            writer.Write(mProductionBase);
            writer.Write(mProductionStart);
            writer.Write(mProductionRatePerHour);
            writer.Write(SandboxUnitProto);
            writer.Write(SandboxUnitCount);
            writer.Write(InstanceNumberOfType);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);
            ushort version = reader.ReadVersion(cVersion);
            if (version >= 1)
            {
                AssociatedCard = reader.Read<ProtoId>();
                mProductionBase = reader.Read<FixedPointNumber>();
                mProductionStart = reader.ReadDateTime();
                mProductionRatePerHour = reader.Read<FixedPointNumber>();
                SandboxUnitProto = reader.Read<ProtoId>();
                SandboxUnitCount = reader.ReadInt32();
                InstanceNumberOfType = reader.ReadInt32();
            }
        }

        #endregion
    }
}
