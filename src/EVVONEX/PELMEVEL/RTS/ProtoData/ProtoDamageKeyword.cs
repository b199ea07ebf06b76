/*
 * Defines the damage-keyword proto record and maps keywords to and from bit positions 0 to 31 by
 * their id index. The reverse lookup scans the loaded keyword instances.
 */
using System;
using EVVONEX.Core.Localization;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [ProtoDataCategoryName("damage_keywords")]
    public sealed class ProtoDamageKeyword : ProtoBase
    {
        public const int cMaxKeywords = 32;

        public LocalizedString DisplayName = LocalizedString.Uninitialized;
        public bool IsDistinct = false;
        public string Icon = string.Empty;

        /// <summary>
        /// Returns the id's index when it lies between 0 and cMaxKeywords - 1, and -1 otherwise; a
        /// null id also gives -1. For example, index 5 gives 5 and index 40 gives -1.
        /// </summary>
        public static int GetKeywordBitIndex(ProtoId dmgKeywordId)
        {
            if (dmgKeywordId.IsNull)
                return -1;

            var index = dmgKeywordId.Index;
            if (index < 0 || index >= cMaxKeywords)
                return -1;

            return index;
        }

        public static ProtoDamageKeyword GetProtoDamageKeywordForBitIndex(int index)
        {
            if (index < 0 || index >= cMaxKeywords)
                return null;

            // Scans the loaded keywords in order and returns the first whose id index matches, or
            // null when none does. RTSData.LoadedData must already be set.
            foreach (var pd in RTSData.LoadedData.GetProtoInstances<ProtoDamageKeyword>())
            {
                var dkeyword = pd as ProtoDamageKeyword;
                if (dkeyword.Id.Index == index)
                    return dkeyword;
            }

            return null;
        }

        public int KeywordBitIndex { get { return GetKeywordBitIndex(Id); } }

        /// <summary>
        /// The field order here must match the written data: base fields, display name, distinct
        /// flag, then icon.
        /// </summary>
        public override void Load(System.IO.BinaryReader reader)
        {
            base.Load(reader);
            DisplayName.Load(reader);
            IsDistinct = reader.ReadBoolean();
            Icon = reader.ReadStringOrEmpty();
        }
    }
}
