using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A won chest in a slot: its rewards, rolled when it was won, and when its unlocking ends.
    /// </summary>
    public sealed class RewardChest : IRegisteredSerializable
    {
        private const ushort cVersion = 1;

        private ProtoId mChestId = ProtoId.Null;
        public List<RandomItemResult> Rewards = new List<RandomItemResult>();

        /// <summary>
        /// When the unlocking ends; MinValue while it has not started.
        /// </summary>
        public DateTime UnlockFinishTime = DateTime.MinValue;

        public RewardChest()
        {
        }

        /// <summary>
        /// A chest with the given rewards, or with its table rolled now when none are given.
        /// </summary>
        public RewardChest(ProtoChest chest, List<RandomItemResult> rewards, RTSBuilderSim sim)
        {
            mChestId = chest.Id;
            if (rewards == null)
            {
                rewards = sim.Roll(chest.ChestTableId.Proto as ProtoRandomTable);
            }

            if (rewards != null)
            {
                Rewards.AddRange(rewards);
            }
        }

        public ProtoChest Chest
        {
            get { return mChestId.Proto as ProtoChest; }
        }

        public bool IsUnlocking(DateTime now)
        {
            return UnlockFinishTime != DateTime.MinValue && now < UnlockFinishTime;
        }

        /// <summary>
        /// A chest with no unlock time opens at once; others once their unlocking has ended.
        /// </summary>
        public bool IsReadyToOpen(DateTime now)
        {
            return Chest.SecondsToUnlock == 0 || (UnlockFinishTime != DateTime.MinValue && now >= UnlockFinishTime);
        }

        /// <summary>
        /// Cards among the rewards, counting each copy.
        /// </summary>
        public int GetTotalCardCount()
        {
            int count = 0;
            for (int i = 0; i < Rewards.Count; i++)
            {
                if (Rewards[i].Type == ProtoRandomItem.ItemType.card)
                {
                    count += Rewards[i].ItemQty;
                }
            }

            return count;
        }

        public int GetTotalGoldCount()
        {
            return GetTotalResourceCount(RTSResource.gold);
        }

        public int GetTotalWoodCount()
        {
            return GetTotalResourceCount(RTSResource.wood);
        }

        private int GetTotalResourceCount(RTSResource resource)
        {
            int count = 0;
            for (int i = 0; i < Rewards.Count; i++)
            {
                ProtoResource proto = Rewards[i].Type == ProtoRandomItem.ItemType.resource ? Rewards[i].ProtoId.Proto as ProtoResource : null;
                if (proto != null && proto.ResourceType == resource)
                {
                    count += Rewards[i].ItemQty;
                }
            }

            return count;
        }

        public void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            writer.Write(cVersion);
            writer.Write(mChestId);
            registry.WriteList(writer, Rewards);
            writer.Write(UnlockFinishTime);
        }

        public void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            ushort version = reader.ReadVersion(cVersion);
            if (version >= 1)
            {
                mChestId = reader.Read<ProtoId>();
                Rewards = registry.ReadList<RandomItemResult>(reader) ?? new List<RandomItemResult>();
                UnlockFinishTime = reader.ReadDateTime();
            }
        }
    }
}
