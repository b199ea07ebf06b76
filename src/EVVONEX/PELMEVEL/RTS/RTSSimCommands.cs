/*
 * Base types for commands the simulation runs, each stamped with a real time and a GameTime that
 * starts invalid until the command is mapped to simulation time. Commands sort by GameTime when
 * both sides have a valid one and by RealTime otherwise. Their timing fields and Type are saved
 * and restored in a versioned binary layout. UserCommand runs a fixed pipeline: requirements, then
 * costs, then ApplyCosts, then Execute, stopping at the first failed check.
 * InternalSimCommandAttribute is conditional, so it is kept on types only in builds that define
 * UNITY_EDITOR or BF_DEBUG.
 */
#define DEBUG

using System;
using System.Collections.Generic;
using System.Diagnostics;
using EVVONEX.Core;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public abstract class RTSSimCommand : IComparable<RTSSimCommand>, IRegisteredSerializable
    {
        /// <summary>
        /// Used only when ToString prints RealTime, for commands that have no valid GameTime.
        /// </summary>
        public const string cTimeFormat = "yyyy-MM-dd HH:mm:ss.fff";

        DateTime Time;
        public TimeSpan  GameTime;

        /// <summary>
        /// Starts at -1; Save and Load carry it with the timestamps.
        /// </summary>
        public int Type = -1;

        protected RTSSimCommand()
        {
            // Starting invalid makes GameTimeIsValid false, so CompareTo and ToString fall back to
            // RealTime until a real GameTime is assigned.
            this.GameTime = RTSSimulation.cInvalidGameTime;
        }

        public DateTime RealTime { get { return this.Time; } set { this.Time = value; } }

        /// Returns true if this event has been marked with a valid GameTime (mapped to the simulation time)
        public bool GameTimeIsValid { get { return RTSSimulation.IsGameTimeValid(this.GameTime); } }
        public bool GameTimeIsInvalid { get { return RTSSimulation.IsGameTimeInvalid(this.GameTime); } }

        /// Called when to be processed by the sim at the time index in the current command array
        public virtual void OnProcess(RTSSimulation sim) { }
        public virtual void OnRemove(RTSSimulation sim) { }
        public virtual void PostDeserialize(RTSSimulation sim) { }
        public override string ToString()
        {
            if (GameTimeIsValid)
                return string.Format("{0}: GameTime={1}", GetType(), GameTime);
            else
                return string.Format("{0}: RealTime={1}", GetType(), RealTime.ToString(cTimeFormat));
        }

        /// <summary>
        /// A valid GameTime is used only when both commands have one; a mixed pair, such as
        /// GameTime 5s against an invalid one, is ordered by RealTime.
        /// </summary>
        public int CompareTo(RTSSimCommand other)
        {
            if (GameTimeIsValid && other.GameTimeIsValid)
                return GameTime.CompareTo(other.GameTime);
            else
                return RealTime.CompareTo(other.RealTime);
        }

        const ushort cVersion = 3;
        public virtual void Save(SerializationTypeRegistry registry, System.IO.BinaryWriter writer)
        {
            // The write order here (version, RealTime, Type, GameTime) must match the read order
            // in Load.
            writer.Write(cVersion);
            writer.Write(RealTime);

            writer.Write(this.Type);
            writer.Write(GameTime);
        }

        public virtual void Load(SerializationTypeRegistry registry, System.IO.BinaryReader reader)
        {
            ushort version = reader.ReadVersion(cVersion);

            // Fields missing from older streams keep their current values; on a new instance that
            // is Type -1 and an invalid GameTime, as in a version-1 stream.
            if (version >= 1)
            {
                RealTime = reader.ReadDateTime();

                this.Type = reader.ReadInt32();
            }

            if (version >= 2)
            {
                GameTime = reader.ReadGameTime();
            }
        }
    }

    public abstract class UserCommand : RTSSimCommand
    {
        public abstract bool RequirementsMet(RTSSimulation sim, List<String> errors = null);

        /// <summary>
        /// Runs only from OnProcess, after both checks have passed and ApplyCosts has run.
        /// </summary>
        protected abstract void Execute(RTSSimulation sim);

        protected UserCommand()
            : base()
        { }

        public virtual bool RequirementsMet(RTSSimulation sim, List<String> errors = null, List<String> requirementsError = null)
        {
            return true;
        }

        /// <summary>
        /// Does this command execution fit into our resource "costs"
        /// </summary>
        /// <returns></returns>
        protected virtual bool EvaluateCosts(RTSSimulation sim, List<String> errors = null)
        {
            return true;
        }

        public bool CanExecute(RTSSimulation sim)
        {
            return CanExecute(sim, null);
        }

        public bool CanExecute(RTSSimulation sim, List<String> errors)
        {
            // Costs are evaluated only if requirements pass, because && short-circuits; while the
            // sim is queuing events, nothing can execute.
            bool canExecute = RequirementsMet(sim, errors);

            canExecute = canExecute && EvaluateCosts(sim, errors);

            // A null sim skips the queue check, so the result then depends only on requirements
            // and costs.
            if (sim != null)
            {
                canExecute = canExecute && !sim.QueueSimEvents;
            }

            return canExecute;
        }

        protected virtual void ApplyCosts(RTSSimulation sim)
        {
        }

        public override void OnProcess(RTSSimulation sim)
        {
            List<String> errors = new List<string>();
            // When a check fails, OnProcess asserts with the collected errors and returns before
            // ApplyCosts, so nothing is charged and Execute does not run.
            if (!RequirementsMet(sim, errors))
            {
                BFDebug.Assert("{0} : Requirements not met. {1}", GetType().Name, errors.Join("\n"));
                return;
            }

            if (!EvaluateCosts(sim, errors))
            {
                BFDebug.Assert("{0} : Costs not met. {1}", GetType().Name, errors.Join("\n"));
                return;
            }

            // Costs are applied before Execute, so Execute sees the simulation after the charge.
            ApplyCosts(sim);
            Execute(sim);
        }
    }

    //internal sim commands are used to fake follow ups for imported commands
    [Conditional("UNITY_EDITOR")]
    [Conditional("BF_DEBUG")]
    public sealed class InternalSimCommandAttribute : Attribute { }
}
