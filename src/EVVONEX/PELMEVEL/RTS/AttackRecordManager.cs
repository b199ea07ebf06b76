using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// The player's recent attacks and defenses, by record id.
    /// </summary>
    public sealed class AttackRecordManager : IRegisteredSerializable
    {
        private const ushort cVersion = 1;

        /// <summary>
        /// How many records are kept; older ones are dropped by CleanupAttackRecords.
        /// </summary>
        public const int cMaxAttackRecords = 50;

        public RTSBuilderSim mSimulation;

        /// <summary>
        /// The records by record id.
        /// </summary>
        public Dictionary<long, AttackRecord> AttackRecords = new Dictionary<long, AttackRecord>();

        /// <summary>
        /// The record a replay is being watched of (set by the client), or null.
        /// </summary>
        public AttackRecord CurrentReplayRecord;

        /// <summary>
        /// The player's tally of won and lost attacks and defenses.
        /// </summary>
        public sealed class PvPBattleRecord
        {
            public int AttacksWon;
            public int AttacksLost;
            public int DefendsWon;
            public int DefendsLost;
        }

        public AttackRecord GetRecord(long recordId)
        {
            AttackRecord record;
            return AttackRecords.TryGetValue(recordId, out record) ? record : null;
        }

        /// <summary>
        /// Id of the newest record, or -1 with none.
        /// </summary>
        public long LastRecordCreated
        {
            get
            {
                AttackRecord newest = null;
                foreach (AttackRecord record in AttackRecords.Values)
                {
                    if (newest == null || record.StartTime > newest.StartTime)
                    {
                        newest = record;
                    }
                }

                return newest != null ? newest.RecordId : -1L;
            }
        }

        /// <summary>
        /// Wins and losses over the kept records (first-time battles left out): an attack is won
        /// when the defender was beaten, a defense when it was not.
        /// </summary>
        public PvPBattleRecord BattleRecord
        {
            get
            {
                PvPBattleRecord tally = new PvPBattleRecord();
                long bfid = mSimulation != null ? mSimulation.BFID : -1L;
                foreach (AttackRecord record in AttackRecords.Values)
                {
                    if (record.IsFTUE)
                    {
                        continue;
                    }

                    if (record.IsOffenseRecord(bfid))
                    {
                        tally.AttacksWon += record.WasDefenderDefeated ? 1 : 0;
                        tally.AttacksLost += record.WasDefenderDefeated ? 0 : 1;
                    }
                    else if (record.IsDefenseRecord(bfid))
                    {
                        tally.DefendsLost += record.WasDefenderDefeated ? 1 : 0;
                        tally.DefendsWon += record.WasDefenderDefeated ? 0 : 1;
                    }
                }

                return tally;
            }
        }

        /// <summary>
        /// The player's defenses already applied to the town and not yet shown, oldest first.
        /// </summary>
        public List<AttackRecord> DefenseRecordsReadyToView()
        {
            List<AttackRecord> result = new List<AttackRecord>();
            long bfid = mSimulation != null ? mSimulation.BFID : -1L;
            foreach (AttackRecord record in AttackRecords.Values)
            {
                if (record.Processed && !record.Viewed && !record.IsFTUE && record.IsDefenseRecord(bfid))
                {
                    result.Add(record);
                }
            }

            result.Sort((a, b) => a.StartTime.CompareTo(b.StartTime));
            return result;
        }

        /// <summary>
        /// Keeps the newest cMaxAttackRecords, held newest first.
        /// </summary>
        public void CleanupAttackRecords()
        {
            List<AttackRecord> kept = new List<AttackRecord>(AttackRecords.Values);
            kept.RemoveAll(r => r == null);
            kept.Sort((a, b) => b.StartTime.CompareTo(a.StartTime));
            if (kept.Count > cMaxAttackRecords)
            {
                kept.RemoveRange(cMaxAttackRecords, kept.Count - cMaxAttackRecords);
            }

            AttackRecords.Clear();
            for (int i = 0; i < kept.Count; i++)
            {
                AttackRecords[kept[i].RecordId] = kept[i];
            }
        }

        public void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            writer.Write(cVersion);
            writer.WriteCount(AttackRecords.Count);
            foreach (AttackRecord record in AttackRecords.Values)
            {
                registry.Write(writer, record);
            }
        }

        public void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            ushort version = reader.ReadVersion(cVersion);
            AttackRecords.Clear();
            if (version >= 1)
            {
                int count = reader.ReadCount();
                for (int i = 0; i < count; i++)
                {
                    AttackRecord record = registry.Read<AttackRecord>(reader);
                    if (record != null)
                    {
                        AttackRecords[record.RecordId] = record;
                    }
                }
            }
        }
    }
}
