using System.Collections.Generic;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Serialization;


namespace EVVONEX.PELMEVEL.RTS
{
	/// <summary>
	/// A payable amount checked with Evaluate before Apply takes it from the simulation.
	/// </summary>
	public abstract class Cost
	{
		/// <summary>
		/// Returns "true" if the cost can be payed, e.g. the playr has 5 energy
		/// for a cost of 5 energy.
		/// </summary>
		public abstract bool Evaluate(RTSSimulation sim, List<string> messages=null);
		public abstract void Apply(RTSSimulation sim);
	}

    static public class CostHelper
    {
        /// <summary>
        /// Evaluates all costs preventing them from being applied after the first one fails. 
        /// </summary>
        /// <returns>True if all costs pass which can be used to verify you have enough funds for a transaction.</returns>
        static public bool EvaluateAll<T>(this IEnumerable<T> costs, RTSSimulation sim, List<string> messages = null, List<T> failedCosts = null) where T : Cost
        {
            bool result = true;
            if (costs != null)
            {
                var e = costs.GetEnumerator();
                while (e.MoveNext())
                {
                    var cost = e.Current;

                    if (cost.Evaluate(sim, messages) == false)
                    {
                        result = false;
                        if(failedCosts != null) {
                            failedCosts.Add(cost);
                        }

                        //If we don't want messages or track failed costs, no need to check anymore.
                        if(messages == null && failedCosts == null) {
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Applies in order with no checks of its own; callers are expected to run EvaluateAll
        /// first.
        /// </summary>
        static public void ApplyAll(this IEnumerable<Cost> costs, RTSSimulation sim)
        {
            if (costs != null)
            {
                var e = costs.GetEnumerator();
                while (e.MoveNext())
                {
                    var cost = e.Current;
                    cost.Apply(sim);
                }
            }
        }
    }
}
