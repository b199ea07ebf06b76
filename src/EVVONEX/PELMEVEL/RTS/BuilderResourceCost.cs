/*
 * Models a charge of one resource against an RTSBuilderSim, where Evaluate checks affordability
 * and Apply deducts the charge. When UseGems is set and the resource is not aether, a shortfall
 * can be covered in gems. GetGemsNeeded converts the missing amount into a gem price for that
 * case. Evaluate and Apply both refresh cachedCurrentResourceAmount, and they set cachedGemsNeeded
 * only when the gem path runs.
 */
using System.Collections.Generic;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS
{
    public class BuilderResourceCost : Cost
    {
        public ProtoData.RTSResource Resource;

        public FixedPointNumber Amount;

        public bool UseGems;

        /// <summary>
        /// Passed unchanged to every AddResource call and to the gem cost built in Evaluate.
        /// </summary>
        public Dictionary<string, object> mInstigator;

        // Results cached by the last Evaluate or Apply call.
        public int cachedGemsNeeded;
        public FixedPointNumber cachedCurrentResourceAmount;


        public BuilderResourceCost()
        {
        }

        public BuilderResourceCost(ProtoData.RTSResource resource, FixedPointNumber amount, Dictionary<string, object> instigator = null)
        {
            BFDebug.Assert(amount >= FixedPointNumber.Zero, "amount < FixedPointNumber.Zero");

            Resource = resource;
            // A negative amount is clamped to zero, so a cost built here never holds a negative
            // Amount even when the assert does not stop execution.
            Amount = amount < FixedPointNumber.Zero ? FixedPointNumber.Zero : amount;
            UseGems = false;
            mInstigator = instigator;
        }

        public BuilderResourceCost(ProtoData.RTSResource resource, FixedPointNumber amount, bool useGems, Dictionary<string, object> instigator)
        {
            BFDebug.Assert(amount >= FixedPointNumber.Zero, "amount < FixedPointNumber.Zero");

            Resource = resource;
            Amount = amount < FixedPointNumber.Zero ? FixedPointNumber.Zero : amount;
            UseGems = useGems;
            mInstigator = instigator;
        }

        public override bool Evaluate(RTSSimulation sim, List<string> messages = null)
        {
            var simulation = sim as RTSBuilderSim;
            if (simulation == null)
            {
                messages.ConditionallyAdd("BuilderMaterialCost can only be applied against a RTSBuilderSim", true);
                return false;
            }

            if (Amount < FixedPointNumber.Zero)
            {
                BFDebug.Assert("Amount ({0}) < FixedPointNumber.Zero", Amount);
                return false;
            }

            var currentResourceAmount = simulation.GetResourceAmount(this.Resource);
            this.cachedCurrentResourceAmount = currentResourceAmount;
            var hasEnough = currentResourceAmount >= this.Amount;
            if (!hasEnough && messages != null)
            {
                // With gems allowed, the resource shortfall message is skipped, because the nested
                // gem evaluation below reports its own shortfall instead.
                if (!UseGems || this.Resource == ProtoData.RTSResource.aether)
                {
                    messages.Add(string.Format("Not enough {0}. ({1} / {2})", this.Resource, currentResourceAmount, this.Amount));
                    messages.ConditionallyAdd(this.Resource.ToString(), true);
                }
            }

            if (UseGems && !hasEnough && this.Resource != ProtoData.RTSResource.aether)
            {
                // not enough funds availble, check if we can swap with gems
                var gemsNeeded = this.GetGemsNeeded(sim);
                this.cachedGemsNeeded = gemsNeeded;
                var gemsNeededFp = FixedPointNumber.Create(gemsNeeded);
                // The nested cost uses the constructor that leaves UseGems false, so it cannot
                // recurse again. Its result depends only on whether the current gems cover
                // gemsNeeded.
                var gemCost = new BuilderResourceCost(ProtoData.RTSResource.gems, gemsNeededFp, this.mInstigator);
                return gemCost.Evaluate(sim, messages);
            }

            return hasEnough;
        }

        public override void Apply(RTSSimulation sim)
        {
            var simulation = sim as RTSBuilderSim;
            if (simulation == null)
            {
                BFDebug.Assert("BuilderSimCost can only apply costs against a RTSBuilderSim. sim = " + (sim != null ? sim.GetType().ToString() : "<null>"));
                return;
            }

            var currentResourceAmount = simulation.GetResourceAmount(this.Resource);
            this.cachedCurrentResourceAmount = currentResourceAmount;
            // With gems allowed this path runs only when the resource falls short of Amount;
            // callers are expected to reach it only after Evaluate succeeded.
            if (UseGems && this.Resource != ProtoData.RTSResource.aether && currentResourceAmount < this.Amount)
            {
                // The gem price covers only the shortfall. For example, with Amount 100 and 60
                // held, the gems for 40 are charged.
                var gemsNeeded = this.GetGemsNeeded(sim);
                this.cachedGemsNeeded = gemsNeeded;
                var gemsNeededFp = FixedPointNumber.Create(gemsNeeded);

                // warn if we don't have enough gems
                if (gemsNeededFp > simulation.GetResourceAmount(ProtoData.RTSResource.gems))
                {
                    BFDebug.Assert("BuilderResourceCost Apply - invalid amounts.  {0} > {1} gems", gemsNeededFp, simulation.GetResourceAmount(ProtoData.RTSResource.gems));
                }

                simulation.AddResource(ProtoData.RTSResource.gems, FixedPointNumber.NegativeOne * gemsNeededFp, this.mInstigator, false);
                // The resource is emptied by subtracting whatever is currently held, because the
                // gems paid for the rest. In the example above, the 60 held is removed.
                simulation.AddResource(this.Resource, FixedPointNumber.NegativeOne * simulation.GetResourceAmount(this.Resource), this.mInstigator, false);

                // stats tracking
                simulation.SimStats.StoreGemExpenditure(gemsNeeded);
            }
            else
            {
                if (Amount > currentResourceAmount)
                {
                    BFDebug.Assert("BuilderResourceCost Apply - invalid amounts.  {0} > {1} {2}", Amount, simulation.GetResourceAmount(this.Resource), this.Resource.ToString());
                }
                
                if (this.Resource == ProtoData.RTSResource.gems)
                {
                    // A direct gem charge is recorded as a whole number through ToInt. On the gem
                    // path, the already integer gemsNeeded is recorded instead.
                    simulation.SimStats.StoreGemExpenditure(Amount.ToInt());
                }

                simulation.AddResource(this.Resource, FixedPointNumber.NegativeOne * this.Amount, this.mInstigator, false);
            }

        }

        /// <summary>
        /// skipUseGemsCheck lets callers price the shortfall even when UseGems is false. Aether,
        /// and any resource other than gold, wood or keys, yields 0.
        /// </summary>
        public int GetGemsNeeded(RTSSimulation sim, bool skipUseGemsCheck = false)
        {
            var simulation = sim as RTSBuilderSim;
            if (simulation == null)
            {
                BFDebug.Assert("BuilderSimCost can only apply costs against a RTSBuilderSim. sim = " + (sim != null ? sim.GetType().ToString() : "<null>"));
                return 0;
            }

            var gemsNeeded = 0;
            var currentResourceAmount = simulation.GetResourceAmount(this.Resource);

            if (skipUseGemsCheck || UseGems)
            {
                if (this.Resource != ProtoData.RTSResource.aether)
                {
                    if (this.Resource == ProtoData.RTSResource.gold
                        || this.Resource == ProtoData.RTSResource.wood)
                    {
                        // Gold and wood are both priced through GetPremiumCostForGold. The
                        // argument is Amount minus the held amount, which is negative when the
                        // resource already covers the cost.
                        gemsNeeded = (sim as RTSBuilderSim).GetPremiumCostForGold(Amount - currentResourceAmount).ToInt();
                    }
                    else if (Resource == ProtoData.RTSResource.keys)
                    {
                        gemsNeeded = (sim as RTSBuilderSim).GetPremiumCostForKeys(Amount - currentResourceAmount).ToInt();
                    }
                }
            }
            
            return gemsNeeded;
        }
        
    }
}
