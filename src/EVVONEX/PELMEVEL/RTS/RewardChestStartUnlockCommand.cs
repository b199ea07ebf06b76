/*
 * Starts the unlock timer of one reward chest slot. The requirement check validates the index,
 * refuses an empty slot or one already ready to open, and allows only one timed unlock at a time;
 * execution asks the chest manager to begin unlocking the slot. FlushImmediately is true for this
 * command, and only the index is saved after the version.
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
    public sealed class RewardChestStartUnlockCommand : BuilderUserCommand
    {
        private const ushort cVersion = 1;

        private int mChestIndex;

        public RewardChestStartUnlockCommand() : base() { }

        public RewardChestStartUnlockCommand(int chestIndex)
        {
            mChestIndex = chestIndex;
        }

        /// <summary>
        /// Always true here; no other command in these files overrides it.
        /// </summary>
        public override bool FlushImmediately { get { return true; } }

        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            bool retval = true;
            // Same bounds rule as the claim command: an index must be at least 0 and below the
            // slot count.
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
            else if (builderSim.mRewardChestManager.RewardChestSlots[mChestIndex].IsReadyToOpen(builderSim.Now))
            {
                // A chest that is already ready to open has nothing left to unlock, so it is
                // refused.
                retval = false;
                errors.ConditionallyAdd("Chest already unlocked: " + mChestIndex);
            }
            else if (builderSim.mRewardChestManager.RewardChestSlots[mChestIndex].Chest.SecondsToUnlock != 0 && builderSim.mRewardChestManager.IsAnyChestUnlocking(builderSim.Now))
            {
                // The one-at-a-time limit applies only to chests that need time. Example: a chest
                // with SecondsToUnlock 0 may start while another chest is unlocking, while one
                // needing 3600 seconds is refused.
                retval = false;
                errors.ConditionallyAdd("Only one chest can unlock at a time.");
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
            // A false return from the manager raises a debug assertion naming the index.
            bool success = builderSim.mRewardChestManager.BeginUnlockingSlot(mChestIndex);
            if (!success)
            {
                BFDebug.Assert("Error starting unlock of chest {0}",  mChestIndex );
                return;
            }
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);

            writer.Write(cVersion);
            writer.Write7BitEncodedInt32(mChestIndex);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);

            ushort version = reader.ReadVersion(cVersion, null);

            if (version >= 1)
            {
                // Read only for version 1 and later, in the 7-bit encoded form Save wrote.
                mChestIndex = reader.Read7BitEncodedInt32();
            }
        }
    }
}
