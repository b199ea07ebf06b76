/*
 * Defines a summon effect whose units come either from a random table referenced by SummonUnitId
 * or, when that id is null, from a dictionary mapping unit ids to quantities. Save writes a flag
 * to record which source is present and then only that source. SummonedUnit and SummonValues read
 * the first entry of whichever source is active. A quantity of cUseUnitSquadSizeCountSentinel
 * stands for the unit's own squad size, and an RTSSummonEffect is created at runtime.
 */
using EVVONEX.Core.Math;
using System.Collections.Generic;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ProtoAbilitySummonEffect : ProtoAbilityEffect
    {
        public const int cUseUnitSquadSizeCountSentinel = -1;

        public ProtoId SummonUnitId = ProtoId.Null;
        public bool SummonInGutter;

        /// <summary>
        /// Casts whatever proto the id resolves to, so a non-null id must name a ProtoRandomTable.
        /// </summary>
        public ProtoRandomTable SummonTable => (ProtoRandomTable)SummonUnitId.Proto;

        public FixedPointNumber UnitDelay = FixedPointNumber.Zero;
        public int WavesAllowedToSpawn = cUseUnitSquadSizeCountSentinel;

        /// <summary>
        /// Used only when there is no summon table. Load replaces this whole instance.
        /// </summary>
        private Dictionary<ProtoId, int> mSummonedUnits = new Dictionary<ProtoId, int>(ProtoId.Comparer);
        public ProtoUnit SummonedUnit
        {
            get
            {
                // Without a table this returns the first key the dictionary enumerator yields, or
                // null when the dictionary is empty. With a table it returns the first item of the
                // table.
                ProtoRandomTable summonTable = SummonTable;
                if (summonTable == null)
                {
                    using (var enumerator = mSummonedUnits.GetEnumerator())
                    {
                        if (!enumerator.MoveNext())
                            return null;

                        return (ProtoUnit)enumerator.Current.Key.Proto;
                    }
                }
                return (ProtoUnit)(summonTable.mItems[0].ProtoId.Proto);
            }
        }
        public KeyValuePair<ProtoUnit, int> SummonValues
        {
            get
            {
                ProtoRandomTable summonTable = SummonTable;
                if (summonTable == null)
                {
                    using (var enumerator = mSummonedUnits.GetEnumerator())
                    {
                        // An empty dictionary yields (null, int.MinValue).
                        if (!enumerator.MoveNext())
                            return new KeyValuePair<ProtoUnit, int>(null, int.MinValue);

                        ProtoUnit pu = (ProtoUnit)enumerator.Current.Key.Proto;
                        int qty = enumerator.Current.Value;
                        // For example, a stored quantity of -1 for a unit whose Size is 4 is
                        // reported as 4.
                        if (qty == cUseUnitSquadSizeCountSentinel) // If player selects "using unit squad size"
                        {
                            qty = pu.Size; // Set it in place
                        }
                        return new KeyValuePair<ProtoUnit, int>(pu, qty);
                    }
                }
                // In the table path the quantity is the maximum quantity of the first table item.
                return new KeyValuePair<ProtoUnit, int>((ProtoUnit)(summonTable.mItems[0].ProtoId.Proto), summonTable.mItems[0].ItemQtyMax);
            }
        }

        public Dictionary<ProtoId, int>.Enumerator SummonedUnits => mSummonedUnits.GetEnumerator();

        public override void Save(BinaryWriter writer)
        {
            base.Save(writer);
            writer.Write(UnitDelay);
            writer.Write(SummonInGutter);
            writer.Write(SummonUnitId.IsNotNull);
            if (SummonUnitId.IsNotNull)
            {
                writer.Write(SummonUnitId);
            }
            else
            {
                writer.WriteDictionary(mSummonedUnits);
            }

            // Written as a signed 7-bit value, so the -1 sentinel round-trips.
            writer.Write7BitEncodedInt32(WavesAllowedToSpawn);
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);

            UnitDelay = reader.Read<FixedPointNumber>();
            SummonInGutter = reader.ReadBoolean();

            if (reader.ReadBoolean())
            {
                SummonUnitId = reader.Read<ProtoId>();
            }
            else
            {
                reader.ReadDictionary(out mSummonedUnits);
            }

            WavesAllowedToSpawn = reader.Read7BitEncodedInt32();
        }

        public override RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
        {
            return new RTSSummonEffect(owner, this);
        }
    }
}
