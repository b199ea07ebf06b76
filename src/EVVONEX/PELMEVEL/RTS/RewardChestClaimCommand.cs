/*
 * Opens one of the reward chest slots, either after its unlock timer has run out or early by
 * paying gems. The slot index and a gems flag are the command's data; GetCosts prices an early
 * open from the time still left, the requirement check validates the index and readiness, and
 * execution asks the chest manager to claim the slot. Both fields are saved after the version.
 */
using System;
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
    public sealed class RewardChestClaimCommand : BuilderUserCommand
    {
        private const ushort cVersion = 1;

        /// <summary>
        /// Index into the manager's RewardChestSlots list, checked against the list's bounds in the
        /// requirement check.
        /// </summary>
        private int mChestIndex;
        /// <summary>
        /// False from the index constructor; callers set it through UseGems to pay for an early
        /// open.
        /// </summary>
        private bool mUseGems;

        public RewardChestClaimCommand() : base() { }

        public RewardChestClaimCommand(int chestIndex)
        {
            mChestIndex = chestIndex;
            mUseGems = false;
        }

        public bool UseGems { get { return mUseGems; } set { mUseGems = value; } }

        public override BuilderResourceCost[] GetCosts(RTSBuilderSim builderSim)
        {
            BuilderResourceCost[] retval = null;

            RewardChest chestSlot = builderSim.mRewardChestManager.RewardChestSlots[mChestIndex];

            Dictionary<string, object> metaData = null;

            // Without gems the claim costs nothing, so null is returned.
            if (mUseGems && builderSim != null)
            {
                FixedPointNumber unlockTime = FixedPointNumber.Zero;
                // An unlocking chest is priced by the seconds left. Example: if UnlockFinishTime
                // is 300 seconds after Now, unlockTime is 300 and that is what
                // GetPremiumCostForTime converts.
                if (chestSlot.IsUnlocking(builderSim.Now))
                {
                    unlockTime = (FixedPointNumber)(chestSlot.UnlockFinishTime - builderSim.Now).TotalSeconds;
                }
                else
                {
                    // A chest whose timer has not started is priced for its full SecondsToUnlock.
                    unlockTime = (FixedPointNumber)chestSlot.Chest.SecondsToUnlock;
                }

                FixedPointNumber costInGems = builderSim.GetPremiumCostForTime(unlockTime, RTSBuilderSim.CostForTime.Default);

                metaData = new Dictionary<string, object>();
                // Same BattleRewardPVP category tag the overflow claim uses.
                metaData.Add("category", RTSBuilderSim.transactionType.BattleRewardPVP);

                retval = new BuilderResourceCost[]
                {
                    new BuilderResourceCost(RTSResource.gems, costInGems, false, metaData),
                };
            }

            return retval;
        }

        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            bool retval = true;
            // Example: with four slots, indexes 0 through 3 pass, while -1 or 4 fail with the
            // out-of-bounds message.
            if (mChestIndex < 0 || mChestIndex >= builderSim.mRewardChestManager.RewardChestSlots.Count)
            {
                retval = false;
                errors.ConditionallyAdd("Reward chest index out of bounds: " + mChestIndex);
            }
            else if (builderSim.mRewardChestManager.RewardChestSlots[mChestIndex] == null)
            {
                retval = false;
                errors.ConditionallyAdd("No chest at index: " + mChestIndex);
            }
            else if (!builderSim.mRewardChestManager.RewardChestSlots[mChestIndex].IsReadyToOpen(builderSim.Now) && !UseGems)
            {
                // A chest not yet ready fails only when gems are not used; with gems the early
                // open is paid through GetCosts.
                retval = false;
                errors.ConditionallyAdd("Chest not ready to open: " + mChestIndex);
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
            // The manager also receives the gems flag; a false return raises a debug assertion
            // naming the index.
            bool success = builderSim.mRewardChestManager.ClaimUnlockedChest(mChestIndex, mUseGems);
            if (!success)
            {
                BFDebug.Assert("Error claiming chest {0}", mChestIndex);
                return;
            }
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);

            writer.Write(cVersion);
            // The index is written 7-bit encoded and then the flag; Load reads them in the same
            // order.
            writer.Write7BitEncodedInt32(mChestIndex);
            writer.Write(mUseGems);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);

            ushort version = reader.ReadVersion(cVersion, null);

            if (version >= 1)
            {
                mChestIndex = reader.Read7BitEncodedInt32();
                mUseGems = reader.ReadBoolean();
            }
        }
    }
}
