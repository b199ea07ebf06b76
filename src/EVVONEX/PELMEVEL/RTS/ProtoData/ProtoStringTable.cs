/*
 * Holds a table of localized strings keyed by string and filled by Load. Table returns the live
 * dictionary, not a copy, so callers see entries added by later loads and can change it
 * themselves.
 */
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Localization;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Math;
using UnityEngine;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [ProtoDataCategoryName(ProtoDataCategories.Strings)]
    public sealed class ProtoStringTable : ProtoBase
    {
        /// <summary>
        /// Created once and never reassigned, so references taken through Table stay valid across
        /// loads.
        /// </summary>
        private Dictionary<string, LocalizedString> mTable = new Dictionary<string, LocalizedString>();

        public Dictionary<string, LocalizedString> Table
        {
            get { return mTable; }
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);
            // Entries are added to the existing table, which keeps its reference for anyone
            // holding it.
            reader.ReadDictionary(r => r.ReadString(), r => r.Read<LocalizedString>(), mTable);
        }
    }
}
