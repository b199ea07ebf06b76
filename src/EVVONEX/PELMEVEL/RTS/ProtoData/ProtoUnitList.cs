/*
 * Holds a list of unit ids loaded from a stream and answers membership queries with a binary
 * search.
 */
#region

#endregion

using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [ProtoDataCategoryName("unit_lists")]
    public sealed class ProtoUnitList : ProtoBase 
    {
        public List<ProtoId> UnitIds { get; private set; }

        public ProtoUnitList()
        {
            UnitIds = new List<ProtoId>();
        }

        /// <summary>
        /// BinarySearch gives a non-negative index only on a hit, and it is correct only if UnitIds
        /// is sorted by ProtoId's default comparer. Load keeps the stream order as-is.
        /// </summary>
        public bool ContainsUnit(ProtoId queriedUnitId)
        {
            return UnitIds.BinarySearch(queriedUnitId) >= 0;
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);
            // Replaces the list created in the constructor with the one read from the stream.
            UnitIds = reader.ReadList<ProtoId>(null);
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    [System.Diagnostics.Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public sealed class ProtoUnitListReferenceAttribute : ProtoDataReferenceAttribute {}
}
