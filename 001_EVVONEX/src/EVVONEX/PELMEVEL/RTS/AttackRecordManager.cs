using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// The player's recent attacks and defenses, newest first.
    /// </summary>
    public sealed class AttackRecordManager : IRegisteredSerializable
    {
        private const ushort cVersion = 1;

        /// <summary>
        /// How many records are kept; older ones are dropped by CleanupAttackRecords.
        /// </summary>
        public const int cMaxAttackRecords = 50;

        public List<AttackRecord> AttackRecords = new List<AttackRecord>();

        /// <summary>
        /// Drops records met twice (same id) and keeps the newest cMaxAttackRecords, newest first.
        /// </summary>
        public void CleanupAttackRecords()
        {
            HashSet<long> seen = new HashSet<long>();
            List<AttackRecord> kept = new List<AttackRecord>(AttackRecords.Count);
            for (int i = 0; i < AttackRecords.Count; i++)
            {
                AttackRecord record = AttackRecords[i];
                if (record != null && seen.Add(record.RecordId))
                {
                    kept.Add(record);
                }
            }

            kept.Sort((a, b) => b.StartTime.CompareTo(a.StartTime));
            if (kept.Count > cMaxAttackRecords)
            {
                kept.RemoveRange(cMaxAttackRecords, kept.Count - cMaxAttackRecords);
            }

            AttackRecords = kept;
        }

        public void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            writer.Write(cVersion);
            writer.WriteCount(AttackRecords.Count);
            for (int i = 0; i < AttackRecords.Count; i++)
            {
                registry.Write(writer, AttackRecords[i]);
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
                    AttackRecords.Add(registry.Read<AttackRecord>(reader));
                }
            }
        }
    }
}
