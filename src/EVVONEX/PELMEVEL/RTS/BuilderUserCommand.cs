using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Base of the town's player commands. The town checks a command's requirements and its
    /// resource costs (GetCosts), takes the costs, then runs BuilderExecute.
    /// </summary>
    public abstract class BuilderUserCommand : UserCommand
    {
        private const ushort cVersion = 1;

        /// <summary>
        /// The outcome of checking a command without running it, for the UI to explain a refusal.
        /// </summary>
        public sealed class EvalResult
        {
            public bool RequirementsPassed;
            public bool CostsPassed;
            public List<string> ErrorMessages = new List<string>();
            public List<BuilderResourceCost> FailedCosts = new List<BuilderResourceCost>();

            public bool Passed
            {
                get { return RequirementsPassed && CostsPassed; }
            }

            /// <summary>
            /// A result tests true when the command passed.
            /// </summary>
            public static implicit operator bool(EvalResult result)
            {
                return result != null && result.Passed;
            }

            public bool OnlyCostsFailed
            {
                get { return RequirementsPassed && !CostsPassed; }
            }

            public int FailedCostCount
            {
                get { return FailedCosts.Count; }
            }

            public bool ContainFailedResource(RTSResource resource)
            {
                for (int i = 0; i < FailedCosts.Count; i++)
                {
                    if (FailedCosts[i].Resource == resource)
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// The messages joined with the separator, or the fallback when there are none.
            /// </summary>
            public string GetJoinedErrorMessages(string separator = "\n", string fallback = "")
            {
                return ErrorMessages.Count > 0 ? string.Join(separator, ErrorMessages.ToArray()) : fallback;
            }
        }

        /// <summary>
        /// True for commands the server runs first (fetching data for them) before the client.
        /// </summary>
        public virtual bool IsServerFirst
        {
            get { return false; }
        }

        /// <summary>
        /// True when the command must be sent to the server at once instead of batched.
        /// </summary>
        public virtual bool FlushImmediately
        {
            get { return false; }
        }

        /// <summary>
        /// What the command takes from the player's resources; null for free.
        /// </summary>
        public virtual BuilderResourceCost[] GetCosts(RTSBuilderSim builderSim)
        {
            return null;
        }

        protected virtual bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            return true;
        }

        protected abstract void BuilderExecute(RTSBuilderSim builderSim);

        public override bool RequirementsMet(RTSSimulation sim, List<string> errors = null)
        {
            return RequirementsMet(sim, errors, null);
        }

        public override bool RequirementsMet(RTSSimulation sim, List<string> errors = null, List<string> requirementsError = null)
        {
            RTSBuilderSim builderSim = sim as RTSBuilderSim;
            if (builderSim == null)
            {
                errors.ConditionallyAdd("Builder commands need a RTSBuilderSim", true);
                return false;
            }

            return BuilderRequirementsMet(builderSim, errors, requirementsError);
        }

        protected override bool EvaluateCosts(RTSSimulation sim, List<string> errors = null)
        {
            RTSBuilderSim builderSim = sim as RTSBuilderSim;
            if (builderSim == null)
            {
                return false;
            }

            return CostHelper.EvaluateAll(GetCosts(builderSim), sim, errors);
        }

        protected override void ApplyCosts(RTSSimulation sim)
        {
            RTSBuilderSim builderSim = sim as RTSBuilderSim;
            if (builderSim != null)
            {
                CostHelper.ApplyAll(GetCosts(builderSim), sim);
            }
        }

        protected override void Execute(RTSSimulation sim)
        {
            BuilderExecute((RTSBuilderSim)sim);
        }

        /// <summary>
        /// Checks the requirements and then every cost, collecting all messages and the costs
        /// that fail. Costs are not looked at when the requirements fail, as in CanExecute.
        /// </summary>
        public EvalResult EvaluateExecute(RTSBuilderSim builderSim)
        {
            EvalResult result = new EvalResult();
            result.RequirementsPassed = RequirementsMet(builderSim, result.ErrorMessages, null);
            result.CostsPassed = result.RequirementsPassed
                && CostHelper.EvaluateAll(GetCosts(builderSim), builderSim, result.ErrorMessages, result.FailedCosts);
            return result;
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);
            writer.Write(cVersion);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);
            reader.ReadVersion(cVersion);
        }
    }
}
