using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// The chest slots: won chests wait there, one at a time unlocks, and an unlocked one is
    /// claimed for its rewards. A chest won with every slot full goes to the overflow.
    /// </summary>
    public sealed class RewardChestManager : IRegisteredSerializable
    {
        private const ushort cVersion = 1;

        public RTSBuilderSim mSimulation;

        /// <summary>
        /// The slots; an empty slot holds null.
        /// </summary>
        public List<RewardChest> RewardChestSlots = new List<RewardChest>();

        public RewardChest OverflowPVPChest;

        /// <summary>
        /// The chest a campaign win would have given with the slots full, shown by the client.
        /// </summary>
        public RewardChest UXChestForPVEOverflow;

        /// <summary>
        /// A chest went into a slot since the chest dialog was last shown (the dialog clears it).
        /// </summary>
        public bool HasnewUnseenChests;

        private int SlotLimit
        {
            get { return RTSData.ProtoGlobals != null ? RTSData.ProtoGlobals.RewardChestsLimit : 0; }
        }

        /// <summary>
        /// Puts a chest in the first empty slot; with none free it becomes the overflow chest.
        /// Returns the slot, or -1 for the overflow.
        /// </summary>
        public int AddChest(RewardChest chest)
        {
            int index = RewardChestSlots.IndexOf(null);
            if (index == -1 && RewardChestSlots.Count < SlotLimit)
            {
                RewardChestSlots.Add(null);
                index = RewardChestSlots.Count - 1;
            }

            if (index == -1)
            {
                OverflowPVPChest = chest;
                return -1;
            }

            RewardChestSlots[index] = chest;
            HasnewUnseenChests = true;
            return index;
        }

        public bool IsAnyChestUnlocking(DateTime now)
        {
            for (int i = 0; i < RewardChestSlots.Count; i++)
            {
                if (RewardChestSlots[i] != null && RewardChestSlots[i].IsUnlocking(now))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The slot whose chest is unlocking at now, or -1.
        /// </summary>
        public int GetCurrentUnlockingChestIdx(DateTime now)
        {
            for (int i = 0; i < RewardChestSlots.Count; i++)
            {
                if (RewardChestSlots[i] != null && RewardChestSlots[i].IsUnlocking(now))
                {
                    return i;
                }
            }

            return -1;
        }

        public bool IsAnyChestReadyToOpen(DateTime now)
        {
            for (int i = 0; i < RewardChestSlots.Count; i++)
            {
                if (RewardChestSlots[i] != null && RewardChestSlots[i].IsReadyToOpen(now))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// No slot holds a chest (one whose data was deleted counts as gone). Emptiness doesn't
        /// change with time; now is the caller's clock.
        /// </summary>
        public bool AreAllChestSlotsEmpty(DateTime now)
        {
            for (int i = 0; i < RewardChestSlots.Count; i++)
            {
                RewardChest chest = RewardChestSlots[i];
                if (chest != null && chest.Chest != null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Slots holding a chest.
        /// </summary>
        public int NumSlotsFull()
        {
            int count = 0;
            for (int i = 0; i < RewardChestSlots.Count; i++)
            {
                if (RewardChestSlots[i] != null)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Slots whose chest can be opened now.
        /// </summary>
        public int NumSlotsReadyForOpening()
        {
            int count = 0;
            for (int i = 0; i < RewardChestSlots.Count; i++)
            {
                if (RewardChestSlots[i] != null && RewardChestSlots[i].IsReadyToOpen(mSimulation.Now))
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Starts the slot's chest unlocking from now; false for an empty slot or one already
        /// started.
        /// </summary>
        public bool BeginUnlockingSlot(int index)
        {
            RewardChest chest = index >= 0 && index < RewardChestSlots.Count ? RewardChestSlots[index] : null;
            if (chest == null || chest.UnlockFinishTime != DateTime.MinValue)
            {
                return false;
            }

            chest.UnlockFinishTime = mSimulation.Now + TimeSpan.FromSeconds(chest.Chest.SecondsToUnlock);
            return true;
        }

        /// <summary>
        /// Grants the slot's rewards and empties it; unless paid with gems, only once it is ready.
        /// </summary>
        public bool ClaimUnlockedChest(int index, bool useGems)
        {
            RewardChest chest = index >= 0 && index < RewardChestSlots.Count ? RewardChestSlots[index] : null;
            if (chest == null || (!useGems && !chest.IsReadyToOpen(mSimulation.Now)))
            {
                return false;
            }

            Dictionary<RTSResource, FixedPointNumber> resourcesBefore = GetResourceAmounts();
            Dictionary<string, object> details = new Dictionary<string, object>();
            details.Add("category", RTSBuilderSim.transactionType.BattleRewardPVP);
            List<RandomItemResult> granted = new List<RandomItemResult>();
            for (int i = 0; i < chest.Rewards.Count; i++)
            {
                mSimulation.GrantItem(chest.Rewards[i], ref granted, details);
            }

            RewardChestSlots[index] = null;
            mSimulation.QuestManager.OnEventFired(new EventDescription("chest", "open", chest.Chest.Name, "1"));
            mSimulation.SimEventChestClaimed(chest.Rewards, chest.Chest.Id, null, null, resourcesBefore);
            return true;
        }

        /// <summary>
        /// Grants the overflow chest's rewards at once and clears it.
        /// </summary>
        public void ClaimOverflowPack()
        {
            RewardChest chest = OverflowPVPChest;
            if (chest == null)
            {
                return;
            }

            Dictionary<RTSResource, FixedPointNumber> resourcesBefore = GetResourceAmounts();
            Dictionary<string, object> details = new Dictionary<string, object>();
            details.Add("category", RTSBuilderSim.transactionType.BattleRewardPVP);
            List<RandomItemResult> granted = new List<RandomItemResult>();
            for (int i = 0; i < chest.Rewards.Count; i++)
            {
                mSimulation.GrantItem(chest.Rewards[i], ref granted, details);
            }

            OverflowPVPChest = null;
            mSimulation.SimEventChestClaimed(chest.Rewards, chest.Chest.Id, null, null, resourcesBefore);
        }

        /// <summary>
        /// The town's resources as they stand, taken before a claim so that its reveal counts up
        /// from them.
        /// </summary>
        private Dictionary<RTSResource, FixedPointNumber> GetResourceAmounts()
        {
            Dictionary<RTSResource, FixedPointNumber> amounts = new Dictionary<RTSResource, FixedPointNumber>();
            for (RTSResource resource = RTSResource.gold; resource < RTSResource.cMaxResources; resource++)
            {
                amounts[resource] = mSimulation.GetResourceAmount(resource);
            }
            return amounts;
        }

        /// <summary>
        /// Empties the slots whose chest was deleted from the data.
        /// </summary>
        public void UpdateDeletedChests(RTSBuilderSim sim)
        {
            for (int i = 0; i < RewardChestSlots.Count; i++)
            {
                if (RewardChestSlots[i] != null && (RewardChestSlots[i].Chest == null || RewardChestSlots[i].Chest.Deleted))
                {
                    RewardChestSlots[i] = null;
                }
            }
        }

        public void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            writer.Write(cVersion);
            registry.WriteList(writer, RewardChestSlots);
            registry.Write(writer, OverflowPVPChest);
        }

        public void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            ushort version = reader.ReadVersion(cVersion);
            if (version >= 1)
            {
                RewardChestSlots = registry.ReadList<RewardChest>(reader) ?? new List<RewardChest>();
                OverflowPVPChest = registry.Read<RewardChest>(reader);
            }
        }
    }
}
