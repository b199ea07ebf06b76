using System;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed partial class RTSBuilderSim
    {
        #region Command loop

        /// <summary>
        /// The town runs on the real clock: commands are ordered by RealTime.
        /// </summary>
        public override bool UsesGameTime
        {
            get { return false; }
        }

        /// <summary>
        /// Server-side listeners of the actions the town raises: (name, data, independent of the
        /// simulation).
        /// </summary>
        public event Action<string, object, bool> ServerActions;

        /// <summary>
        /// The battle generated for the player to fight next, or null.
        /// </summary>
        public GeneratedBattle GeneratedBattle
        {
            get { return mGeneratedBattle; }
        }

        /// <summary>
        /// Runs one command at its time (Now when it has none or an earlier one): the town is first
        /// brought to that time, so every task due before it finishes first. A player command
        /// whose requirements or costs fail is refused. Returns whether the command ran.
        /// </summary>
        public bool ProcessCommand(RTSSimCommand command)
        {
            if (command == null)
            {
                BFDebug.Assert("command != null");
                return false;
            }

            if (command.RealTime > Now)
            {
                Update(command.RealTime);
            }
            else
            {
                command.RealTime = Now;
            }

            UserCommand userCommand = command as UserCommand;
            if (userCommand != null && !userCommand.CanExecute(this))
            {
                return false;
            }

            _processingFlagInternal = true;
            try
            {
                command.OnProcess(this);
            }
            finally
            {
                _processingFlagInternal = false;
            }

            RecordCommand(command);
            return true;
        }

        /// <summary>
        /// Moves the town's clock to now, running on the way, in time order and each at its own
        /// time, every queued command that falls due. Events raised meanwhile reach the UX after
        /// the catching up. The clock never goes back.
        /// </summary>
        public void Update(DateTime now)
        {
            if (now < Now)
            {
                return;
            }

            bool wasQueueing = QueueSimEvents;
            QueueSimEvents = true;

            RTSSimCommand command;
            while ((command = DequeueDueCommand(c => c.RealTime <= now)) != null)
            {
                if (command.RealTime > Now)
                {
                    Now = command.RealTime;
                }

                command.OnProcess(this);
            }

            Now = now;

            if (!wasQueueing)
            {
                FlushQueuedSimEvents();
            }
        }

        /// <summary>
        /// What the server fetched into this session under the key (for a server-first command,
        /// say), or defaultValue. remove drops it once read; only a command being processed may
        /// do that, so the data serves the one command it was fetched for.
        /// </summary>
        public T GetSessionData<T>(string key, bool remove = false, T defaultValue = default(T))
        {
            object value;
            if (SessionData == null || !SessionData.TryGetValue(key, out value) || !(value is T))
            {
                return defaultValue;
            }

            if (remove)
            {
                if (_processingFlagInternal)
                {
                    SessionData.Remove(key);
                }
                else
                {
                    BFDebug.Assert("GetSessionData: {0} is removed outside a command", key);
                }
            }

            return (T)value;
        }

        /// <summary>
        /// Finishes a queued command now instead of at its time (a task sped up with gems).
        /// </summary>
        public void UpdateCommandToCurrentRealTime(RTSSimCommand command)
        {
            if (command == null || !Commands.Remove(command))
            {
                return;
            }

            command.RealTime = Now;
            command.OnProcess(this);
        }

        /// <summary>
        /// Moves a queued task to another building, as when two buildings swap places; a
        /// producing task takes its production along.
        /// </summary>
        public void SetCommandId(RTSBuildingTaskCommand task, int buildingId)
        {
            if (task != null)
            {
                task.BuildingId = buildingId;
                RTSBuilderObject building = InstanceTable.GetBuildingByInstanceID(buildingId);
                if (building != null && task.Task == RTSBuildingTask.Producing)
                {
                    building.ResumeProduction(task);
                }
            }
        }

        #endregion
    }
}
