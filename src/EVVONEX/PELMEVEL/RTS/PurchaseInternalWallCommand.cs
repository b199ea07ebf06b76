/*
 * Buys one more interior wall slot. BuilderRequirementsMet refuses once the number bought reaches
 * the current temple level's cap. GetCosts prices the next wall in gold and wood from global
 * tables indexed by how many have been bought, and BuilderExecute increments that count.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Time;
using EVVONEX.Core;
using EVVONEX.Core.Serialization;
using System.Security.Cryptography;
using UnityEngine;

namespace EVVONEX.PELMEVEL.RTS
{
    // This command purchases an interior wall
    public sealed class PurchaseInternalWallCommand : BuilderUserCommand
    {
        #region Data

        /// <summary>
        /// Costs computed on the first GetCosts call with a non-null sim and returned unchanged
        /// afterwards, even if the purchase count later changes.
        /// </summary>
        BuilderResourceCost[] mCosts;

        #endregion

        #region Error Strings

        public static string cRankCapReached = "Upgrade your Temple to increase your Fortification capacity.";
        public const string cRankCapReachedKey = "rank_cap_reached";

        #endregion

        #region Construction / Destruction

        public PurchaseInternalWallCommand() : base() { }
        
        public PurchaseInternalWallCommand(RTSBuilderSim builderSim)
        {
            
        }

        #endregion

        #region Override methods

        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors, List<string> requirementErrors)
        {
            ProtoTempleLevel proto = builderSim.GetProtoTempleLevel();
            // With no temple level prototype the cap is not applied and the purchase is allowed.
            if(proto != null)
            {
                // With a cap of 3 and 3 bought the check fails; errors gets the English text and
                // requirementErrors the localized one.
                if(builderSim.NumInteriorWallsPurchased >= proto.InteriorWallCap)
                {
                    errors.ConditionallyAdd(cRankCapReached);
                    requirementErrors.ConditionallyAdd((string)RTSData.LocString(cRankCapReachedKey));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets an array of primary costs for this command.
        /// </summary>
        /// <returns>Array of primary costs for this command.</returns>
        /// <param name="builderSim">Builder sim.</param>
        public override BuilderResourceCost[] GetCosts(RTSBuilderSim builderSim)
        {
            // With a null sim and nothing cached, null is returned.
            if (mCosts == null && builderSim != null)
            {
                // The count bought so far indexes both tables: the first purchase reads entry 0,
                // the second entry 1.
                int t = builderSim.NumInteriorWallsPurchased;
                // Both costs carry this same data, tagging them as a BuyInternalWall transaction.
                var data = new Dictionary<string, object>
                {
                    { "category", RTSBuilderSim.transactionType.BuyInternalWall }
                };

                mCosts = new BuilderResourceCost[2];
                mCosts[0] = new BuilderResourceCost(RTSResource.gold, RTSData.ProtoGlobals.InteriorWallGoldCost[t], data);
                mCosts[1] = new BuilderResourceCost(RTSResource.wood, RTSData.ProtoGlobals.InteriorWallWoodCost[t], data);
            }
            return mCosts;
        }

        /// <summary>
        /// Override for perform the command logic.
        /// </summary>
        /// <param name="builderSim">The builder sim to operate on.</param>
        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            builderSim.NumInteriorWallsPurchased++;
        }

        #endregion
   }
}
