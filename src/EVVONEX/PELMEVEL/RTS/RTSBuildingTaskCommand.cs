using System;
using System.IO;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A building's timed task (production, construction, clearing, repair...). It waits in the
    /// town's command list with RealTime set to the moment the task ends, and finishes the task
    /// on the building when the town's clock reaches it.
    /// </summary>
    public sealed class RTSBuildingTaskCommand : RTSSimCommand
    {
        private const ushort cVersion = 1;

        public int BuildingId = RTSSimObject.cInvalidSimObjectID;

        public RTSBuildingTask Task = RTSBuildingTask.Idle;

        public DateTime StartTime;

        public RTSBuildingTaskCommand()
        {
        }

        public RTSBuildingTaskCommand(int buildingId, RTSBuildingTask task, DateTime startTime, TimeSpan duration)
        {
            BuildingId = buildingId;
            Task = task;
            StartTime = startTime;
            RealTime = startTime + duration;
        }

        public DateTime EndTime
        {
            get { return RealTime; }
        }

        public override void OnProcess(RTSSimulation sim)
        {
            RTSBuilderSim builderSim = sim as RTSBuilderSim;
            if (builderSim == null)
            {
                BFDebug.Assert("RTSBuildingTaskCommand needs a RTSBuilderSim");
                return;
            }

            RTSBuilderObject building = builderSim.InstanceTable.GetBuildingByInstanceID(BuildingId);
            if (building == null || building.TaskCommand != this)
            {
                // The building is gone or runs another task now.
                return;
            }

            building.CompleteTask(this);
            builderSim.RecentBuilderTaskCommandCompletions.Add(this);
            builderSim.SimEventBuildingTaskCompleted(BuildingId, Task);
        }

        /// <summary>
        /// Links the loaded task back to its building.
        /// </summary>
        public override void PostDeserialize(RTSSimulation sim)
        {
            RTSBuilderObject building = sim.InstanceTable.GetBuildingByInstanceID(BuildingId);
            if (building != null)
            {
                building.TaskCommand = this;
            }
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);
            writer.Write(cVersion);
            writer.Write(BuildingId);
            writer.Write((int)Task);
            writer.Write(StartTime);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);
            ushort version = reader.ReadVersion(cVersion);
            if (version >= 1)
            {
                BuildingId = reader.ReadInt32();
                Task = (RTSBuildingTask)reader.ReadInt32();
                StartTime = reader.ReadDateTime();
            }
        }
    }
}
