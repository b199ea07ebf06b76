/*
 * Settles every defense the player has not yet processed, by walking all records in
 * AttackRecordManager. Each defense record of this player removes its lost gold and wood, shifts
 * the trophy count, and is then marked processed so a later run skips it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Applies the defenses fought while the player was away: each unprocessed defense record
    /// takes its lost resources and moves the trophies (lost when the town was beaten, won when
    /// it held), then counts as processed.
    /// </summary>
    public sealed class ProcessPendingAttackRecordsCommand : BuilderUserCommand
    {
        private const ushort cVersion = 1;

        public ProcessPendingAttackRecordsCommand() { }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            Dictionary<string, object> details = new Dictionary<string, object>();
            // One details dictionary tags every resource change made in this run with the Other
            // category.
            details.Add("category", RTSBuilderSim.transactionType.Other);
            foreach (AttackRecord record in builderSim.AttackRecordManager.AttackRecords.Values)
            {
                // Records already processed, and records that are not defenses for this player's
                // BFID, are skipped.
                if (record.Processed || !record.IsDefenseRecord(builderSim.BFID))
                {
                    continue;
                }

                if (record.TotalResourcesLost != null)
                {
                    // The loss is capped at what the player holds: with 30 gold held and 50 lost,
                    // 30 is removed and the balance ends at 0.
                    builderSim.AddResource(RTSResource.gold, -FixedPointNumber.Min(record.TotalResourcesLost.Gold, builderSim.GetResourceAmount(RTSResource.gold)), details, true);
                    builderSim.AddResource(RTSResource.wood, -FixedPointNumber.Min(record.TotalResourcesLost.Wood, builderSim.GetResourceAmount(RTSResource.wood)), details, true);
                }

                int trophies = builderSim.GetResourceAmount(RTSResource.trophies).ToInt();
                // Defeat subtracts TrophyDelta and a held defense adds it; the sum is floored at
                // 0, so 10 trophies with a defeat delta of 15 ends at 0.
                int delta = record.WasDefenderDefeated ? -record.TrophyDelta : record.TrophyDelta;
                builderSim.DirectlySetResource(RTSResource.trophies, FixedPointNumber.Create(Math.Max(0, trophies + delta)));
                record.Processed = true;
            }
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);
            // The command has no payload beyond the version number.
            writer.Write(cVersion);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);
            reader.ReadVersion(cVersion);
        }
    }
}
