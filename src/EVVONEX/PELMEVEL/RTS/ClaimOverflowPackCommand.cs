/*
 * Lets the player open the overflow PVP chest held by the reward chest manager, paying in gems.
 * GetCosts prices the chest from its full unlock time, the requirement check refuses when no
 * overflow chest exists, and execution hands the claim to the manager. The command serializes only
 * a version after the base data.
 */
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using static EVVONEX.PELMEVEL.RTS.ProtoData.RTSData;
using EVVONEX.PELMEVEL.RTS;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class ClaimOverflowPackCommand : BuilderUserCommand
    {
        private const ushort cVersion = 1;

        public ClaimOverflowPackCommand() : base() { }

        public override BuilderResourceCost[] GetCosts(RTSBuilderSim builderSim)
        {
            BuilderResourceCost[] retval = null;

            // With no overflow chest there is nothing to price, so null is returned as the cost
            // list.
            if (builderSim.mRewardChestManager.OverflowPVPChest == null)
            {
                return null;
            }

            // The chest's whole SecondsToUnlock is converted to a gem amount with the default
            // CostForTime setting.
            FixedPointNumber costInGems = builderSim.GetPremiumCostForTime(builderSim.mRewardChestManager.OverflowPVPChest.Chest.SecondsToUnlock.ToFixedPointNumber(), RTSBuilderSim.CostForTime.Default);

            Dictionary<string, object> metaData = null;
            metaData = new Dictionary<string, object>();
            // Tags the gem spend with the BattleRewardPVP transaction category; the dictionary
            // travels with the single gems cost entry.
            metaData.Add("category", RTSBuilderSim.transactionType.BattleRewardPVP);

            retval = new BuilderResourceCost[]
            {
                    new BuilderResourceCost(RTSResource.gems, costInGems, false, metaData),
            };

            return retval;
        }

        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            bool retval = true;

            // A missing overflow chest is the only failing case, and its message goes through
            // ConditionallyAdd on the errors list.
            if (builderSim.mRewardChestManager.OverflowPVPChest == null)
            {
                retval = false;
                errors.ConditionallyAdd("No Overflow pack to open");
                return retval;
            }

            return retval;
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            if (builderSim == null)
            {
                BFDebug.Assert("builderSim == null");
                return;
            }
            // The manager performs the claim; this command passes it no arguments.
            builderSim.mRewardChestManager.ClaimOverflowPack();
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);

            writer.Write(cVersion);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);

            reader.ReadVersion(cVersion, null);
        }
    }
}
