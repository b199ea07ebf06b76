using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Base of the town and battle simulations: the real clock and the game clock, the
    /// time-ordered command list, sim events for the UX, and the world (instances, grid, map and
    /// the seeded random stream).
    /// </summary>
    public abstract partial class RTSSimulation : IRegisteredSerializable
    {
        /// <summary>
        /// Stands for "no game time": commands of a real-time sim and timers that are not running.
        /// </summary>
        public static readonly TimeSpan cInvalidGameTime = TimeSpan.MinValue;

        private const ushort cVersion = 1;

        private readonly LinkedList<RTSSimCommand> mCommands = new LinkedList<RTSSimCommand>();
        private readonly List<RTSSimEvent> mQueuedEvents = new List<RTSSimEvent>();

        public static bool IsGameTimeValid(TimeSpan gameTime)
        {
            return gameTime != cInvalidGameTime;
        }

        public static bool IsGameTimeInvalid(TimeSpan gameTime)
        {
            return gameTime == cInvalidGameTime;
        }

        protected RTSSimulation()
        {
            CurrentGameTime = TimeSpan.Zero;
            CurrentFractionalGameTime = TimeSpan.Zero;
            GameTimeDelta = TimeSpan.Zero;
            InstanceTable = new InstanceTable();
        }

        #region Clocks

        /// <summary>
        /// The real (wall) clock of the sim. The town advances it in Update(now); while a queued
        /// command runs it reads that command's time.
        /// </summary>
        public DateTime Now { get; protected set; }

        /// <summary>
        /// The deterministic game clock, advanced in steps of GameTimeDelta by sims that use it.
        /// </summary>
        public TimeSpan CurrentGameTime { get; protected set; }

        public TimeSpan GameTimeDelta { get; protected set; }

        /// <summary>
        /// The game time between two steps, for smooth display; never behind CurrentGameTime.
        /// </summary>
        public TimeSpan CurrentFractionalGameTime { get; protected set; }

        /// <summary>
        /// The game time at which a timer of the given length started now runs out.
        /// </summary>
        public TimeSpan GameTimerCreate(TimeSpan duration)
        {
            return CurrentGameTime + duration;
        }

        /// <summary>
        /// True for sims ordered by game time (battles), false for sims on the real clock (town).
        /// </summary>
        public abstract bool UsesGameTime { get; }

        #endregion

        #region World

        public InstanceTable InstanceTable { get; protected set; }

        public MapGrid Grid { get; protected set; }

        /// <summary>
        /// The map the grid was built from.
        /// </summary>
        public ProtoMap Map
        {
            get { return Grid != null ? Grid.ProtoMap : null; }
        }

        public EVVONEX.Core.Random Rand { get; protected set; }

        /// <summary>
        /// The film the sim records its commands into, or null when not recording.
        /// </summary>
        public SimulationFilm FilmRecording { get; private set; }

        /// <summary>
        /// Starts recording into the film (null stops it). Attach it before the first command.
        /// </summary>
        public void SetFilmRecording(SimulationFilm film)
        {
            FilmRecording = film;
        }

        /// <summary>
        /// Adds a command that has just run to the film being recorded.
        /// </summary>
        protected void RecordCommand(RTSSimCommand command)
        {
            if (FilmRecording != null)
            {
                FilmRecording.Commands.Add(command);
            }
        }

        /// <summary>
        /// Set when a replay is left before its end, so the replay skips its result checks.
        /// </summary>
        public bool IsQuittingReplay { get; set; }

        /// <summary>
        /// Takes the object out of the instance table; its id is left for the caller.
        /// </summary>
        public void UnRegisterSimObject(RTSSimObject obj)
        {
            if (obj == null)
            {
                BFDebug.Assert("obj != null");
                return;
            }

            InstanceTable.Remove(obj.InstanceID);
        }

        #endregion

        #region Commands

        /// <summary>
        /// The commands waiting for their time, earliest first.
        /// </summary>
        public LinkedList<RTSSimCommand> Commands
        {
            get { return mCommands; }
        }

        /// <summary>
        /// Puts the command in time order. A command with no time gets the next step (game-time
        /// sims) or Now (real-time sims). Among commands of the same time it goes after them, or
        /// before them when prepend is set.
        /// </summary>
        public void QueueCommand(RTSSimCommand command, bool prepend = false)
        {
            if (command == null)
            {
                BFDebug.Assert("command != null");
                return;
            }

            if (UsesGameTime)
            {
                if (command.GameTimeIsInvalid)
                {
                    command.GameTime = CurrentGameTime + GameTimeDelta;
                }
            }
            else if (command.RealTime == default(DateTime))
            {
                command.RealTime = Now;
            }

            if (prepend)
            {
                LinkedListNode<RTSSimCommand> node = mCommands.First;
                while (node != null && node.Value.CompareTo(command) < 0)
                {
                    node = node.Next;
                }

                if (node == null)
                {
                    mCommands.AddLast(command);
                }
                else
                {
                    mCommands.AddBefore(node, command);
                }
            }
            else
            {
                LinkedListNode<RTSSimCommand> node = mCommands.Last;
                while (node != null && node.Value.CompareTo(command) > 0)
                {
                    node = node.Previous;
                }

                if (node == null)
                {
                    mCommands.AddFirst(command);
                }
                else
                {
                    mCommands.AddAfter(node, command);
                }
            }
        }

        /// <summary>
        /// Drops a queued command without running it. Returns false when it was not queued.
        /// </summary>
        public bool RemoveCommand(RTSSimCommand command)
        {
            if (command == null || !mCommands.Remove(command))
            {
                return false;
            }

            command.OnRemove(this);
            return true;
        }

        /// <summary>
        /// Takes the first queued command if isDue accepts it, or returns null.
        /// </summary>
        protected RTSSimCommand DequeueDueCommand(Predicate<RTSSimCommand> isDue)
        {
            LinkedListNode<RTSSimCommand> first = mCommands.First;
            if (first == null || !isDue(first.Value))
            {
                return null;
            }

            mCommands.RemoveFirst();
            return first.Value;
        }

        #endregion

        #region Events

        /// <summary>
        /// The UX listens here for everything the sim reports.
        /// </summary>
        public event Action<RTSSimEvent> OnSimEvent;

        public bool HasUxEventListener
        {
            get { return OnSimEvent != null; }
        }

        /// <summary>
        /// While true the sim is catching up: events are held back and no user command may run.
        /// </summary>
        public bool QueueSimEvents { get; protected set; }

        public void RaiseSimEvent(RTSSimEvent simEvent)
        {
            if (simEvent == null)
            {
                return;
            }

            if (QueueSimEvents)
            {
                mQueuedEvents.Add(simEvent);
                return;
            }

            Action<RTSSimEvent> handler = OnSimEvent;
            if (handler != null)
            {
                handler(simEvent);
            }
        }

        /// <summary>
        /// Ends the catching up and sends the held events in the order they were raised.
        /// </summary>
        protected void FlushQueuedSimEvents()
        {
            QueueSimEvents = false;

            List<RTSSimEvent> events = new List<RTSSimEvent>(mQueuedEvents);
            mQueuedEvents.Clear();
            for (int i = 0; i < events.Count; i++)
            {
                RaiseSimEvent(events[i]);
            }
        }

        #endregion

        #region Serialization

        public virtual void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            writer.Write(cVersion);
            writer.Write(Now);
            writer.Write(CurrentGameTime);
            writer.Write(GameTimeDelta);
            writer.Write(Rand != null);
            if (Rand != null)
            {
                writer.Write(Rand.CurrentSeed);
            }

            registry.Write(writer, InstanceTable);

            writer.WriteCount(mCommands.Count);
            foreach (RTSSimCommand command in mCommands)
            {
                registry.Write(writer, command);
            }
        }

        public virtual void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            ushort version = reader.ReadVersion(cVersion);
            if (version >= 1)
            {
                Now = reader.ReadDateTime();
                CurrentGameTime = reader.ReadGameTime();
                CurrentFractionalGameTime = CurrentGameTime;
                GameTimeDelta = reader.ReadTimeSpan();
                Rand = reader.ReadBoolean() ? new EVVONEX.Core.Random(reader.ReadInt64()) : null;

                InstanceTable = registry.Read<InstanceTable>(reader) ?? new InstanceTable();

                mCommands.Clear();
                int count = reader.ReadCount();
                for (int i = 0; i < count; i++)
                {
                    RTSSimCommand command = registry.Read<RTSSimCommand>(reader);
                    if (command != null)
                    {
                        mCommands.AddLast(command);
                    }
                }
            }
        }

        /// <summary>
        /// Lets every queued command relink itself to the loaded world.
        /// </summary>
        public virtual void PostDeserialize()
        {
            foreach (RTSSimCommand command in mCommands)
            {
                command.PostDeserialize(this);
            }
        }

        #endregion
    }
}
